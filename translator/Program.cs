/*
 * Runs CodeTranslator's dd_set, pd_set and open_read_parse on the input file in that order, closes
 * any routine still open through proc_codegen, then writes buffer w01 to the output path.
 */
using System;
using System.Text;

	public static class Program {
	//----------------------------------------------------------------------------------
		public static void Main(string[] args){
			if(args.Length<2){
				System.Console.WriteLine("usage: translator INPUT OUTPUT.rb");
				return;
			}
			Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
			CodeTranslator.InputFile=args[0];
			CodeTranslator.dd_set(args[0]);
			CodeTranslator.pd_set(args[0]);
			CodeTranslator.open_read_parse();
			ProgramState.proc_codegen(1,"");
			CodeTranslator.Ftext(args[1],"w01");
		}
	}
