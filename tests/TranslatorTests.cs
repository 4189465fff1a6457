/*
 * Tests the translator end to end. Each Translation writes its input text to a fresh temporary
 * directory, runs the built translator assembly there with dotnet, and keeps what it printed plus
 * the trimmed non-empty lines of out.rb. Tests then assert that given runs of lines appear one
 * after another. TranslatorTests shares a single translation of sample.txt across its facts
 * through an xunit class fixture, while ParagraphTests translates a small program of its own.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

	// Runs the built translator as a user does, each run in a working directory of its own.
	public class Translation {
		public string Stdout;
		public string[] Lines;
		/// <summary>
		/// The input is always named in.txt and the output out.rb, both relative to the working
		/// directory.
		/// </summary>
		internal Translation(string text){
			string dir=Directory.CreateTempSubdirectory().FullName;
			File.WriteAllText(Path.Combine(dir,"in.txt"),text);
			ProcessStartInfo ps=new ProcessStartInfo("dotnet");
			ps.ArgumentList.Add(typeof(CodeTranslator).Assembly.Location);
			ps.ArgumentList.Add("in.txt");
			ps.ArgumentList.Add("out.rb");
			ps.WorkingDirectory=dir;
			ps.RedirectStandardOutput=true;
			Process p=Process.Start(ps);
			// Standard output is read to the end before WaitForExit, so the child cannot block on
			// a full pipe.
			Stdout=p.StandardOutput.ReadToEnd();
			p.WaitForExit();
			// Trimming removes indentation, so the expectations do not depend on nesting depth.
			Lines=File.ReadAllLines(Path.Combine(dir,"out.rb")).Select(l => l.Trim()).Where(l => l!="").ToArray();
		}
		/// <summary>
		/// The fixture uses this constructor, so sample.txt is read from the test run's working
		/// directory.
		/// </summary>
		public Translation() : this(File.ReadAllText("sample.txt")){}
		// The lines stand in the output one after another.
		public void Seq(params string[] want){
			// Tries every start position where the whole sequence still fits. An empty sequence
			// matches at once.
			for(int i=0;i+want.Length<=Lines.Length;i++){
				int j=0;
				while(j<want.Length && Lines[i+j]==want[j]){j++;}
				if(j==want.Length){return;}
			}
			Assert.Fail("missing:\n"+string.Join("\n",want)+"\nin:\n"+string.Join("\n",Lines));
		}
	}

	public class TranslatorTests : IClassFixture<Translation> {
		/// <summary>
		/// All facts in this class share this single translation, because the fixture is built
		/// once.
		/// </summary>
		Translation T;
		public TranslatorTests(Translation t){T=t;}

		[Fact]
		public void ControlFlow(){
			T.Seq("def Main()","Value_set();");
			T.Seq("Connect(); #-DB","#_main:","# main flow");
			T.Seq("calc();","(3).times do","#","calc();","end","until ($cnt > 12)","#","calc();","end",
				"$i = 1;","until ($i > 3)","#","fill();","$i = $i + 1;","end");
			T.Seq("if ($tval[1] == 2 && ! ( $cnt == 0 ))","#","puts [\"second \", $tkey[1]].join;","#","else","#","puts [\"no\"].join;","end",
				"if ($cnt == 1)","#","puts [\"one\"].join;","#","elsif ($cnt == 2)","#","puts [\"two\"].join;","#","else","#","puts [\"many\"].join;","end",
				"if ($total > 100 || $cnt != 5 && $cnt != 6)","#","puts [\"big\"].join;","end");
			T.Seq("#accept cnt","#   exit; #-STOP RUN","UnConnect(); #-DB","end");
			T.Seq("def calc()","#","$cnt = $cnt + 1;","end",
				"def fill()","#","#_fill_body:","$tval[$i-1] = $i;","#_fill_exit:","#exit","end");
			// sample.txt holds at least one statement that proc_codegen does not handle, and the
			// error is printed to stdout.
			Assert.Contains("proc_codegen ERR! ",T.Stdout);
		}

		[Fact]
		public void DataStatements(){
			T.Seq("$ws_name = \" \" * 10;","$ws_code = \" \" * 4;","$ws_amt = 0;","$ws_name = \"TARO\";",
				"$cnt = 7;","$ws_num = 7;","$ws_code = \" \" * 4;","$total = 0;","$i = 0;");
			T.Seq("$total = $total + $cnt * 2;","$total = $total + 5;","$cnt = $total - 1;","$total = $total * 2;",
				"$total = $total / 4;","$cnt = $total / 3;",
				"puts [\"TOTAL \", $total, \" CNT \", $cnt].join;","puts [$ws_name[1-1...1-1+4]].join;");
		}

		[Fact]
		public void IndexAndSearchAll(){
			T.Seq("$ti = 1;","$ti = $ti + 1;","$ti = $ti - 1;",
				"$ti = BinarySearch($tkey, \"BBB\");","if ($ti == 0)","#","puts [\"missing\"].join;","#","else","#","puts [\"found \", $tval[$ti-1]].join;","end",
				"$ti = BinarySearch($tkey, \"CCC\");","if ($ti > 0)","#","puts [\"found \", $ti].join;","end");
		}

		[Fact]
		public void FileStatements(){
			// Htabl is a Hashtable, so the assignments come out in no fixed order.
			T.Seq("$TBL_infile = \"table_name\"; #-INDATA");
			T.Seq("$TBL_outfile = \"table_name\"; #-OUTDATA");
			T.Seq("Open($TBL_infile, \"input\");","Open($TBL_outfile, \"output\");",
				"$inrec = Read($TBL_infile);","$ws_rec = $inrec;","if ($inrec == nil)","#","puts [\"empty\"].join;","end",
				"$outrec = $ws_rec;","Write($TBL_outfile, $outrec);","Close($TBL_infile);","Close($TBL_outfile);");
		}
	}

	public class ParagraphTests {
		[Fact]
		public void WithoutSectionsEveryLaterParagraphIsARoutine(){
			// The program has no sections, so the later paragraphs _p1 and _p2 each become a
			// routine, while _start stays in the main flow.
			Translation t=new Translation("^_n 01|9(2)|0|0|*|0|0|2|0|0\nprocedure division\n_start\nperform p1\nstop run\n_p1\ndisplay n\n_p2\ndisplay \"p2\"\n");
			t.Seq("#_start:","p1();","#   exit; #-STOP RUN");
			t.Seq("def p1()","#","puts [$n].join;","end","def p2()","#","puts [\"p2\"].join;","end");
		}
	}
