/*
 * Turns one procedure statement at a time into output lines in buffer w01. proc_codegen splits
 * each statement on spaces outside quotes into Rtn and keeps a rewritten copy of every token in
 * Etn, where data items get '$' and relational words become operators. It then dispatches on the
 * first word. if_dep and the Blk arrays track open blocks and set indentation. At_kbn links an "at
 * end" to the search or read before it. Labels fill header slots reserved earlier in the buffer,
 * and a final call with a nonzero flag closes the last routine.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;

	public static class ProgramState {
	//----------------------------------------------------------------------------------
		public static int Pcnt=0;
		/// <summary>
		/// Filled by open: the file's Hsele value, or the file name when it has none, maps to its
		/// $TBL_ variable.
		/// </summary>
		public static Hashtable Htabl=new Hashtable();
		/// <summary>
		/// Parallel label arrays filled elsewhere: the kind, the label text with its leading '_',
		/// and the w01 slot reserved for the routine header. A label is read at index Pa_idx-1.
		/// </summary>
		public static int[] Pa_kbn=new int[3000];
		public static int Pa_idx=0;
		public static string[] Para=new string[3000];
		public static int[] Pa_ichi=new int[3000];
		/// <summary>
		/// Current block depth, also the index into the Blk arrays. blk_open increments it before
		/// storing, so entry 0 is never filled.
		/// </summary>
		public static int if_dep=0;
		public static string dep0="";
		public const int RTN=500;
		/// <summary>
		/// Tokens of the current statement; a statement of more than RTN (500) tokens would run
		/// past the array.
		/// </summary>
		public static string[] Rtn=new string[RTN];
		public static string[] Etn=new string[RTN];
		// Blocks open at each if_dep: the kind (if, evaluate, search, search-at-end, read), its
		// value (evaluate subject, search index) and count (evaluate whens, search output slot).
		private static string[] Blk=new string[100];
		private static string[] Blk_val=new string[100];
		private static int[] Blk_cnt=new int[100];
		/// <summary>
		/// 1 while a routine header is written and its closing brace is not.
		/// </summary>
		private static int Rtn_open=0;
		// What the next "at end" belongs to: "search", or the record variable of the last read.
		private static string At_kbn="";
	//----------------------------------------------------------------------------------
		public static void if_depth(int kb,ref string syor,int dep){
			// Three spaces per level, so depth 2 gives six. With kb 0, only dep0 is set.
			dep0="".PadLeft(3*dep,' ');
			if(kb!=0){syor=dep0+syor;}
		}
		//----------------------------------------------------------------------------------
		private static string ln(string sx){
			if_depth(1, ref sx, if_dep);
			return sx+"\r\n";
		}
		private static void Fw(string sx){
			CodeTranslator.Fwrite("w01","",ln(sx));
		}
		//----------------------------------------------------------------------------------
		private static void blk_open(string kbn,string val,int cnt){
			// Depth rises after the caller has written the opening line and brace, so those stay
			// at the outer depth and only the block's body is indented.
			if_dep++;
			Blk[if_dep]=kbn;
			Blk_val[if_dep]=val;
			Blk_cnt[if_dep]=cnt;
		}
		//----------------------------------------------------------------------------------
		// Data items, also inside subscripts and reference modification, get '$'; quoted
		// literals and everything else stay as they are.
		private static string opnd(string sx){
			// A quoted literal passes through whole, so words inside it get no '$'.
			if(sx[0]=='"'){return sx;}
			if(sx=="="){return "==";}
			if(sx=="<>"){return "!=";}
			if(sx=="and"){return "&&";}
			if(sx=="or"){return "||";}
			if(sx=="not"){return "!";}
			// Each identifier-like run is checked separately, so tbl[i-1] becomes $tbl[$i-1] when
			// both are items. Numbers never match, because a match must start with a letter or
			// underscore.
			return Regex.Replace(sx,"[A-Za-z_][A-Za-z0-9_]*",new MatchEvaluator(opnd_var));
		}
		private static string opnd_var(Match m){
			string val="";
			// A true answer from Hvarsh marks a known data item; the value it looked up is not
			// used here.
			if(CodeTranslator.Hvarsh(m.Value,ref val)){return "$"+m.Value;}
			return m.Value;
		}
		//----------------------------------------------------------------------------------
		private static string cond(int st,int ed){
			string syor="";
			for(int i=st;i<ed;i++){
				string sx=Etn[i];
				// opnd turns "not =" into ! and ==, which are joined back here, so "cnt not = 5"
				// gives $cnt != 5.
				if(sx=="!" && i+1<ed && Etn[i+1]=="=="){sx="!=";i++;}
				syor+=(syor=="" ? "" : " ")+sx;
			}
			return syor;
		}
		//----------------------------------------------------------------------------------
		private static string rkey(Hashtable h,string val){
			// Reverse lookup that returns the first key whose value equals val, or "" when none
			// does. Hashtable order is unspecified, so with duplicate values any matching key may
			// come back.
			foreach(DictionaryEntry de in h){
				if((string) de.Value==val){return (string) de.Key;}
			}
			return "";
		}
		//----------------------------------------------------------------------------------
		public static void proc_codegen(int flag,string ss){
			string syor="",sx="";
			int i=0,n=0,q=0;
			if(flag!=0){
				// Closing call: a routine left open gets its brace.
				if(Rtn_open==1){CodeTranslator.Fwrite("w01","","}\r\n");Rtn_open=0;}
				return;
			}
			if(ss=="exit"){return;}
			if(ss[0]=='_'){
				// The first label starts Main; later sections, or paragraphs when there are no
				// sections, become routines whose label slot also closes the routine before.
				i=Pa_idx-1;
				// Writes nothing for the first label, which is the main flow, or for a paragraph
				// when there are sections.
				if(i==0 || (Pa_kbn[i]==0 && CodeTranslator.Hsection.Count>0)){return;}
				syor=Rtn_open==1 ? "}\r\n" : "";
				// The header overwrites the slot reserved at Pa_ichi[i], after the brace that
				// closes the previous routine. Remove(0,1) drops the '_'.
				CodeTranslator.Frewrite("w01",Pa_ichi[i],syor+"static void "+Para[i].Remove(0,1)+"()\r\n{\r\n");
				Rtn_open=1;
				return;
			}
			CodeTranslator.ary_clear();
			foreach(char c in ss){
				// q flips at each quote, so spaces inside a literal stay in one token.
				if(c=='"'){q=1-q;}
				if(c==' ' && q==0){
					if(sx!=""){Rtn[n++]=sx;sx="";}
					continue;
				}
				sx+=c;
			}
			if(sx!=""){Rtn[n++]=sx;}
			for(i=0;i<n;i++){Etn[i]=opnd(Rtn[i]);}
			switch(Rtn[0]){
			case "stop":
				// Only "stop run" is handled; any other stop falls through to the error line.
				if(Rtn[1]!="run"){break;}
				Fw("exit; #-STOP RUN");
				return;
			case "if":
				Fw("if ("+cond(1,n)+")");
				Fw("{");
				blk_open("if","",0);
				return;
			case "else":
				Fw("}");
				Fw("else");
				Fw("{");
				return;
			case "end-if":
				// Depth drops before the brace, so the brace lines up with its if.
				if_dep--;
				Fw("}");
				return;
			case "evaluate":
				blk_open("evaluate",cond(1,n),0);
				return;
			case "when":
				if(Blk[if_dep]=="evaluate"){
					// Blk_cnt counts the whens, and each when after the first closes the previous
					// branch.
					if(Blk_cnt[if_dep]++>0){Fw("}");}
					if(Rtn[1]=="other"){
						Fw("else");
					}else{
						// With "evaluate true", each when's condition is used as it stands.
						// Otherwise the subject is compared, so "evaluate cnt" with "when 2" gives
						// $cnt == 2.
						syor=Blk_val[if_dep]=="true" ? cond(1,n) : Blk_val[if_dep]+" == "+cond(1,n);
						Fw((Blk_cnt[if_dep]==1 ? "if (" : "elsif (")+syor+")");
					}
					Fw("{");
					return;
				}
				// SEARCH ALL: the search goes into the slot taken at "search all", now that the
				// value is known.
				for(i=1;i<n && Rtn[i]!="=";i++){}
				sx=Blk_val[if_dep];
				// Hindex gives the table searched by the index, and Hascend gives that table's key
				// array.
				syor=(string) CodeTranslator.Hascend[CodeTranslator.Hindex[sx]];
				// Blk_cnt holds the slot reserved at "search all", so the BinarySearch line lands
				// above the branches that follow.
				CodeTranslator.Frewrite("w01",Blk_cnt[if_dep],ln("$"+sx+" = BinarySearch($"+syor+", "+cond(i+1,n)+");"));
				// With "at end", the zero-index branch is already open and this when becomes its
				// else; without it, a found test is opened.
				if(Blk[if_dep]=="search-at-end"){
					Fw("}");
					Fw("else");
				}else{
					Fw("if ($"+sx+" > 0)");
				}
				Fw("{");
				return;
			case "end-evaluate":
				// Closes the last when branch only if one was opened.
				if(Blk_cnt[if_dep]>0){Fw("}");}
				if_dep--;
				return;
			case "perform":
				if(n==2){
					Fw(Rtn[1]+"();");
					return;
				}
				if(Rtn[2]=="varying"){
					// The form "perform P varying X from A by B until C" uses tokens 3, 5 and 7
					// for X, A and B and tokens 9 onward for C. So "varying i from 1 by 1 until i
					// > 3" gives $i = 1 and until ($i > 3), with $i = $i + 1 inside the loop.
					Fw(Etn[3]+" = "+Etn[5]+";");
					Fw("until ("+cond(9,n)+")");
				}else if(Rtn[2]=="until"){
					Fw("until ("+cond(3,n)+")");
				}else if(n==4 && Rtn[3]=="times"){
					Fw("("+Etn[2]+").times do");
				}else{
					// Any other perform form falls through to the error line.
					break;
				}
				Fw("{");
				Fw(Rtn[1]+"();");
				if(Rtn[2]=="varying"){Fw(Etn[3]+" = "+Etn[3]+" + "+Etn[7]+";");}
				Fw("}");
				return;
			case "move":
				// i stops at "to", and every target after it gets the same source.
				for(i=2;i<n && Rtn[i]!="to";i++){}
				for(q=i+1;q<n;q++){
					// The target is looked up first, because the reads of _Keta, _Type and Picture
					// below follow this call.
					CodeTranslator.Hvarsh(Rtn[q],ref syor);
					sx=Etn[1];
					if(Rtn[1]=="space" || Rtn[1]=="spaces"){
						// Spaces fill the target's length, so a 4-character field gives " " * 4.
						sx="\" \" * "+CodeTranslator._Keta;
					}else if(Rtn[1]=="zero" || Rtn[1]=="zeros" || Rtn[1]=="zeroes"){
						sx="0";
					}else if(sx==Rtn[1] && sx[0]!='"' && CodeTranslator._Type!=10){
						int sign=0,kes=0;
						CodeTranslator.CheckNumericLiteral(CodeTranslator.Picture,CodeTranslator._Type,ref sign,ref kes,ref sx);
					}
					Fw(Etn[q]+" = "+sx+";");
				}
				return;
			case "compute":
				CodeTranslator.Hvarsh(Rtn[1],ref syor);
				// For "compute X = expr", the expression starts at token 3.
				sx=String.Join(" ",Rtn,3,n-3);
				CodeTranslator.suji_chk_arith(CodeTranslator.Picture,CodeTranslator._Type,ref sx);
				Fw(Etn[1]+" = "+cond(3,n)+";");
				return;
			case "add":
			case "subtract":
			case "multiply":
			case "divide":
				// "add A to B [giving C]": the result goes to B, or to C with giving.
				q=n>5 && Rtn[4]=="giving" ? 5 : 3;
				CodeTranslator.Hvarsh(Rtn[q],ref syor);
				CodeTranslator.suji_chk_arith(CodeTranslator.Picture,CodeTranslator._Type,ref Rtn[1]);
				syor=Rtn[0]=="add" ? "+" : Rtn[0]=="subtract" ? "-" : Rtn[0]=="multiply" ? "*" : "/";
				// "divide A by B" gives A / B, while "divide A into B" gives B / A, so "divide 3
				// into total giving cnt" gives $cnt = $total / 3.
				if(Rtn[2]=="by" && Rtn[0]=="divide"){
					Fw(Etn[q]+" = "+Etn[1]+" / "+Etn[3]+";");
				}else{
					Fw(Etn[q]+" = "+Etn[3]+" "+syor+" "+Etn[1]+";");
				}
				return;
			case "display":
				Fw("puts ["+String.Join(", ",Etn,1,n-1)+"].join;");
				return;
			case "initialize":
				// A group listed in Hchild expands to its comma-separated children. Each child
				// gets spaces for type 10, or 0 otherwise.
				syor=CodeTranslator.Hchild.ContainsKey(Rtn[1]) ? (string) CodeTranslator.Hchild[Rtn[1]] : Rtn[1];
				foreach(string sc in syor.Split(',')){
					CodeTranslator.Hvarsh(sc,ref sx);
					Fw("$"+sc+" = "+(CodeTranslator._Type==10 ? "\" \" * "+CodeTranslator._Keta : "0")+";");
				}
				return;
			case "set":
				if(Rtn[2]=="to"){
					Fw(Etn[1]+" = "+Etn[3]+";");
				}else{
					// In "set X up by N" and "set X down by N", the amount N is token 4.
					Fw(Etn[1]+" = "+Etn[1]+(Rtn[2]=="up" ? " + " : " - ")+Etn[4]+";");
				}
				return;
			case "search":
				// The index is the one whose ^/ line names the table.
				blk_open("search",rkey(CodeTranslator.Hindex,Rtn[2]),CodeTranslator.Fwrite("w01","",""));
				At_kbn="search";
				return;
			case "at":
				if(At_kbn=="search"){
					// An index of zero means not found. The block is re-marked so that the when
					// writes an else.
					Fw("if ($"+Blk_val[if_dep]+" == 0)");
					Blk[if_dep]="search-at-end";
				}else{
					// After a read, At_kbn holds the record variable, and at end tests it for nil.
					Fw("if ("+At_kbn+" == nil)");
					blk_open("read","",0);
				}
				Fw("{");
				At_kbn="";
				return;
			case "end-search":
			case "end-read":
				// end-read closes only a block that its at end opened; end-search always closes
				// one.
				if(Blk[if_dep]=="read" || Rtn[0]=="end-search"){
					if_dep--;
					Fw("}");
				}
				return;
			case "open":
				for(i=2;i<n;i++){
					syor=CodeTranslator.Hsele.ContainsKey(Rtn[i]) ? (string) CodeTranslator.Hsele[Rtn[i]] : Rtn[i];
					// The key may come from Hsele, but the variable is always named after the file
					// token.
					Htabl[syor]="$TBL_"+Rtn[i];
					Fw("Open($TBL_"+Rtn[i]+", \""+Rtn[1]+"\");");
				}
				return;
			case "close":
				for(i=1;i<n;i++){Fw("Close($TBL_"+Rtn[i]+");");}
				return;
			case "read":
				// The record is found as the Hsele2 key whose value is this file.
				At_kbn="$"+rkey(CodeTranslator.Hsele2,Rtn[1]);
				Fw(At_kbn+" = Read($TBL_"+Rtn[1]+");");
				if(n>3 && Rtn[2]=="into"){Fw(Etn[3]+" = "+At_kbn+";");}
				return;
			case "write":
				if(n>3 && Rtn[2]=="from"){Fw("$"+Rtn[1]+" = "+Etn[3]+";");}
				// write names the record, and Hsele2 gives its file.
				Fw("Write($TBL_"+CodeTranslator.Hsele2[Rtn[1]]+", $"+Rtn[1]+");");
				return;
			}
			// A statement not handled above is reported and kept in the output as a // line.
			System.Console.WriteLine("proc_codegen ERR! 文？ "+ss);
			CodeTranslator.Fwrite("w01","","//"+ss+"\r\n");
		}
		//----------------------------------------------------------------------------------
	}
