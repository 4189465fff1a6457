/*
 * Drives C_B from the command line: loads the file named first, then, for each further NAME or
 * NAME=SUBSCRIPTS, prints Get_offset's answer and one Get_pos line per counted entry.
 */
using System;
using cob_to_php_cb_com;

	// Does a COM client's part: C_B is created and called directly.
	public static class Program {
	//----------------------------------------------------------------------------------
		public static void Main(string[] args){
			if(args.Length<1){
				System.Console.WriteLine("usage: example FILE [NAME|NAME=SUBSCRIPTS ...]");
				return;
			}
			C_B cb=new C_B();
			System.Console.WriteLine("Set_offset "+args[0]+" "+cb.Set_offset(args[0]));
			for(int i=1;i<args.Length;i++){
				string[] arr=args[i].Split('=');
				string rt=cb.Get_offset(arr[0],arr.Length>1 ? arr[1] : "");
				System.Console.WriteLine("Get_offset "+args[i]+" "+rt);
				// The fourth '|' field of Get_offset's answer is the entry count.
				int cn=Int32.Parse(rt.Split('|')[3]);
				for(int j=0;j<cn;j++){
					// j is zero-padded to seven digits, so the keys run 0000000, 0000001 and so
					// on.
					System.Console.WriteLine("   Get_pos "+cb.Get_pos(string.Format("{0:D7}",j)));
				}
			}
		}
	}
