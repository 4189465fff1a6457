/*
 * Checks C_B's exact answer strings, once for fields loaded from sample.txt and once for fields
 * registered one at a time with Set_hdd_offset.
 */
using System;
using System.Runtime.Loader;
using Xunit;

	// C_B keeps its tables in static fields; each test loads the library afresh so that it
	// starts from none, and calls C_B late-bound as a COM client does.
	public class C_BTests {
		static dynamic New_C_B(){
			AssemblyLoadContext alc=new AssemblyLoadContext(null,true);
			// The collectible context loads a second copy of the assembly from the same path, with
			// statics of its own, and the type is looked up by name in that copy.
			return Activator.CreateInstance(alc.LoadFromAssemblyPath(typeof(cob_to_php_cb_com.C_B).Assembly.Location).GetType("cob_to_php_cb_com.C_B"));
		}

		[Fact]
		public void Set_offsetAnswersPlainRedefinedAndRepeatedFields(){
			dynamic cb=New_C_B();
			Assert.Equal("OK",cb.Set_offset("sample.txt"));
			// A second Set_offset on the same instance answers ERROR.
			Assert.Equal("ERROR",cb.Set_offset("sample.txt"));
			Assert.Equal("ws_rec|0|9|0000000",cb.Get_offset("ws_name",""));
			Assert.Equal("ws_rec|10|12|0000001",cb.Get_offset("ws_num",""));
			// Get_pos keys index the entries counted by the last Get_offset: after ws_num's count
			// of 1, entry 0000000 is ws_code at 10 to 13.
			Assert.Equal("ws_code|00000010|00000013",cb.Get_pos("0000000"));
			// With subscript 2, tent gives two entries, tkey=2 and tval=2, and a key past the
			// count answers an empty string.
			Assert.Equal("tbl|10|14|0000002",cb.Get_offset("tent","2"));
			Assert.Equal("tkey=2|00000010|00000012",cb.Get_pos("0000000"));
			Assert.Equal("tval=2|00000013|00000014",cb.Get_pos("0000001"));
			Assert.Equal("",cb.Get_pos("0000002"));
		}

		[Fact]
		public void Set_hdd_offsetRegistersAndHashBuilds(){
			dynamic cb=New_C_B();
			// Each registration answers a five-digit running number that starts at 00000.
			Assert.Equal("00000",cb.Set_hdd_offset("grp","01|x(6)|0|0|*|0|0|6|0"));
			Assert.Equal("00001",cb.Set_hdd_offset("fa","05|x(2)|0|0|grp|0|0|2|0"));
			cb.Set_hdd_offset("fb","05|9(4)|0|0|grp|0|2|4|0");
			cb.Set_hdd_offset("fc","05|x(4)|fb|0|grp|0|2|4|0");
			// After four registrations, the name "#" answers 00004, and the lookups below depend
			// on this call.
			Assert.Equal("00004",cb.Set_hdd_offset("#",""));
			Assert.Equal("grp|2|5|0000001",cb.Get_offset("fc",""));
			Assert.Equal("fb|00000002|00000005",cb.Get_pos("0000000"));
			// Once fields are registered this way, Set_offset answers ERROR.
			Assert.Equal("ERROR",cb.Set_offset("sample.txt"));
		}
	}
