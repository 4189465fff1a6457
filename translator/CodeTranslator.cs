/*
 * Turns a Shift_JIS source listing into output text in two reading passes over the same file.
 * dd_set reads marker lines (a '^' plus a second character) before the "procedure ... division"
 * header into the Hvar, Hsele, Hsele2, Hindex, Hascend and Hchild tables. pd_set collects the
 * lines after that header into Apro and joins "~<" ... ">~" spans into single lines.
 * open_read_parse then registers labels, rewrites subscripts through array_chk2 and array_set2,
 * and passes each line to ProgramState.proc_codegen; output lines go through Fwrite into Hout,
 * keyed by ProgramState.Pcnt, and Ftext reshapes them into def/end blocks with a generated Main.
 * Hvarsh is the shared lookup, and every call overwrites the static Level, Picture, _Ocurs_set and
 * related fields that callers read right after it.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;

	public static class CodeTranslator {
	//----------------------------------------------------------------------------------
		public static int LOG=0;
		/// <summary>
		/// Output mode. "hash" stores lines in Hout and "file" streams them to Out_F_file. With
		/// "mysql", Fread and Frewrite return without effect, and Fwrite returns 0 for any value
		/// other than "hash" or "file".
		/// </summary>
		private static string Out_F="hash";
		/// <summary>
		/// Set to 1 while Out_F_sw is open. Fwrite_f opens the writer on first use, and Ftext_f
		/// closes it before reading the work file back.
		/// </summary>
		private static int Out_F_open=0;
		private static string Out_F_file="cobtoc_work.txt";
		public static string Pg_name;
		public static string InputFile;
		/// <summary>
		/// Output lines keyed by their int position ProgramState.Pcnt. Fwrite_h returns that key so
		/// a caller can later Fread or Frewrite the same line; Ftext_h writes keys 0..Pcnt-1 in
		/// order.
		/// </summary>
		public static Hashtable Hout=new Hashtable();
		/// <summary>
		/// Second output store, written after all of Hout by Ftext_h, for keys 0..Hout3ix-1.
		/// </summary>
		public static Hashtable Hout3=new Hashtable();
		public static int Hout3ix=0;
		public static Hashtable Hsele=new Hashtable();
		public static Hashtable Hsele2=new Hashtable();
		/// <summary>
		/// Variable name to a '|'-separated ten-field record that Hvarsh splits into Level, Picture
		/// and the other static fields; Avar keeps the names in the order they were added.
		/// </summary>
		public static Hashtable Hvar=new Hashtable();
		public static Hashtable Hchild=new Hashtable();
		public static Hashtable Hindex=new Hashtable();
		/// <summary>
		/// Both tables are first filled with "" by open_read_parse to reject duplicate names, then
		/// proc_para replaces each value with the Fwrite result for the label line.
		/// </summary>
		public static Hashtable Hparag=new Hashtable();
		public static Hashtable Hsection=new Hashtable();
		public static Hashtable Hascend=new Hashtable();
		/// <summary>
		/// Fixed capacities: the 1001st variable or the 3001st procedure line throws
		/// IndexOutOfRangeException.
		/// </summary>
		public static string[] Avar=new string[1000];
		public static int Avar_ix=0;
		public static string[] Apro=new string[3000];
		public static int Apro_ix=0;
		private static StreamWriter Out_F_sw;
		private static int Array_set_sw=0;
		/// <summary>
		/// Set to 1 by pd_set when any stored line starts with "~&lt;", which turns on the
		/// multi-line merge.
		/// </summary>
		private static int Cr_rn=0;
		private static int Connec=0;
		/// <summary>
		/// Level through _Type hold the fields of the record found by the most recent Hvarsh call;
		/// each call first resets them to "" and -1, so a miss leaves them at those values.
		/// </summary>
		public static string Level;
		public static string Picture;
		public static string _Redf;
		public static string _Ocurs;
		public static string Parent;
		public static string _Ocurs_set;
		public static int _Offs;
		public static int _Keta;
		public static int Scale;
		public static int _Type;
	//----------------------------------------------------------------------------------
		public static void dd_set(string file){
			string ss="";
//----------------------------------------------------------------------------------
			StreamReader srd=new StreamReader(file, Encoding.GetEncoding("Shift_JIS"));
			while(true){
				ss=srd.ReadLine();
				if(ss==null){break;}
				// The header test runs before the marker dispatch, so the header itself is never
				// parsed, and pd_set starts collecting on the line after it.
				if(ss.IndexOf("procedure ")>=0 && ss.IndexOf(" division")>=0){break;}
				if(ss[0]=='^' && ss[1]=='_'){perl_var_val(ss);}
				else if(ss[0]=='^' && ss[1]=='*'){perl_select_file(ss);}
				else if(ss[0]=='^' && ss[1]=='?'){perl_select_file2(ss);}
				else if(ss[0]=='^' && ss[1]=='/'){perl_index_var(ss);}
				else if(ss[0]=='^' && ss[1]=='!'){perl_ascend_var(ss);}
				else if(ss[0]=='^' && ss[1]==':'){perl_child_list(ss);}
				else if(ss[0]=='^'){
					// "^+" sets Pg_name to the rest of the line after the two marker characters.
					// Other '^' lines, and all lines not starting with '^', are ignored.
					if(ss[1]=='+')
						{ss=ss.Remove(0, 2);CodeTranslator.Pg_name=ss;}
				}
			}
			srd.Close();
//----------------------------------------------------------------------------------
		}
		//----------------------------------------------------------------------------------
		public static void pd_set(string file){
			string ss="";
			int i=0,p=0;
			int flag=0;
//----------------------------------------------------------------------------------
			StreamReader srd=new StreamReader(file, Encoding.GetEncoding("Shift_JIS"));
			flag=0;
			while(true){
				ss=srd.ReadLine();
				if(ss==null){break;}
				if(ss.IndexOf("procedure ")>=0 && ss.IndexOf(" division")>=0){
					flag=1;
				} else if(flag!=0){
					if(ss==""){
						continue;
					}
					// A "~<" line must also have a second character; otherwise the index throws.
					if(ss[0]=='~' && ss[1]=='<'){
						Cr_rn=1; //----- 複数行
					}
					Apro[Apro_ix++]=ss;
				}
			}
			srd.Close();
//- 複数行
			if(Cr_rn==1){
				string syor="";
				string ss2="";
				int ix=0;
				for(i=0;i<Apro_ix;i++){
					syor=Apro[i];
					if(syor==""){continue;}
					if(! (syor[0]=='~' && syor[1]=='<')){continue;}
					ss2="";
					ix=0;
					for(p=i+1;p<Apro_ix;p++){
						ss=Apro[p];
						if(ss.IndexOf(">~")>=0){
							ss=ss.Replace(">~","");
							ss2+=" "+ss;
							Apro[p]="";
							// ix marks the closing line so the outer loop resumes after it. If no
							// line closes the span, ix stays 0 and the scan restarts at index 1;
							// the merged line no longer starts with "~<", so it is not merged
							// again.
							ix=p;
							break;
						}
						ss=ss.TrimEnd();
						ss2+=" "+ss;
						Apro[p]="";
					}
					syor+=ss2;
					syor=syor.Replace("~<","");
					syor=syor.Replace(">~","");
					Apro[i]=syor;
					i=ix;
					continue;
				}
			}
		//----------------------------------------------------------------------------------
		}
		//----------------------------------------------------------------------------------
		public static void ary_clear(){
			// Resets the first ProgramState.RTN entries of both ProgramState.Rtn and
			// ProgramState.Etn to "".
			for(int i=0;i<ProgramState.RTN;i++){
				ProgramState.Rtn[i]=ProgramState.Etn[i]="";
			}
		}
		//----------------------------------------------------------------------------------
		//----------------------------------------------------------------------------------
		//----------------------------------------------------------------------------------
		public static void open_read_parse(){
			string ss="";
			int i=0,p=0,x=0,j=0;
			int flag=0;
			string[] arr1;
			string[] arry;
			for(i=0;i<Apro_ix;i++){
				ss=Apro[i];
				if(ss==""){continue;}
				// A line starting with '_' is a label. If it contains " section", its second word
				// must be exactly "section" and the key is its first word. Example: "_A000
				// section" sets Hsection["_A000"] and Hparag["_A000"]. Because sections also go
				// into Hparag, a section and a paragraph cannot share a name.
				if(ss[0]=='_'){ //段落名, 節名
					if(ss.IndexOf(" section")>=0){
						arr1=ss.Split(' ');
						if(arr1[1]=="section"){
							ss=arr1[0];
							if(Hsection.ContainsKey(ss)){System.Console.WriteLine("open_read_parse 節名すでにあります？ "+ss); Environment.Exit(0);}
							Hsection[ss]="";
						}else{
							System.Console.WriteLine("open_read_parse 節、段落名？ "+ss); Environment.Exit(0);
						}
					}
					if(Hparag.ContainsKey(ss)){System.Console.WriteLine("open_read_parse 節、段落名すでにあります？ "+ss); Environment.Exit(0);}
					Hparag[ss]="";
				}
			}
//----------------------------------------------------------------------------------
			flag=0;
			for(i=0;i<Apro_ix;i++){
				ss=Apro[i];
				if(ss==""){continue;}
				// A '#' line becomes a "//#..." output line and skips proc_para and code
				// generation. Ftext_h later turns "//" lines back into '#' comments.
				if(ss[0]=='#'){
					ss="//"+ss+"\r\n";
					Fwrite("w01","",ss);
					continue;
				}
				if(Connec==0){
					Connec=1;
				}
				proc_para(ss);
				// Tracks whether each character is inside a "..." literal. If any literal contains
				// ( ) , + or -, the line is split at the quotes and only the pieces outside
				// literals are rewritten, each padded with a space on both sides, so that
				// subscript rewriting never changes literal text.
				if(ss.IndexOf("\"")>=0){
					x=0;
					j=0;
					for(p=0;p<ss.Length;p++){
						if(x==0 && ss[p]=='\"'){x=1;continue;}
						if(x==1 && ss[p]=='\"'){x=0;continue;}
						if(x==1){
							if(ss[p]=='(' || ss[p]==')' ||  ss[p]==',' ||  ss[p]=='+' ||  ss[p]=='-'){
								j=1;break;
							}
						}
					}
					if(j==0){
						array_chk2(ref ss);
					}else{
						// Empty pieces are kept, so even pieces stay outside quotes even with empty
						// literals ("") or a quote at either end of the line.
						arry=ss.Split(new Char[] { '\"' }, StringSplitOptions.None);
						for(x=0;x<arry.Length;x=x+2){
							array_chk2(ref arry[x]);
							arry[x]=' '+arry[x]+' ';
						}
						ss=string.Join("\"",arry);
					}
				}else{
					array_chk2(ref ss);
				}
				// flag is always 0 here.
				ProgramState.proc_codegen(flag,ss);
			}
		}
		//----------------------------------------------------------------------------------
		//----------------------------------------------------------------------------------
		private static void proc_para(string sx){
			string syor="";
			if(sx=="exit"){
				ProgramState.if_depth(0, ref syor, ProgramState.if_dep);
				syor=String.Format("{0}int exit; //{1}\r\n",ProgramState.dep0,sx);
				Fwrite("w01","",syor);
				return;
			}
			if(sx[0]=='_'){
				int ix=0;
				if(sx.IndexOf(" section")>=0){
					string[] arr1=sx.Split(' ');
					if(arr1[1]=="section"){
						sx=arr1[0];
						ix=1;
					}else{
						System.Console.WriteLine("proc_para 節、段落名？ "+sx); Environment.Exit(0);
					}
				}
				ProgramState.if_depth(0, ref syor, ProgramState.if_dep);
				syor=String.Format("{0}{1}:\r\n",ProgramState.dep0,sx);
				// kk is the key Fwrite returns: the Hout position in hash mode, or 1 in file mode.
				// It is stored in Hsection or Hparag and in Pa_ichi. Pa_kbn records 1 for a
				// section and 0 for a paragraph, and Pa_idx advances once per label.
				int kk=Fwrite("w01","",syor);
				if(ix==1){
					if(! Hsection.ContainsKey(sx)){
						System.Console.WriteLine("proc_para 節名ない？ "+sx); Environment.Exit(0);
					}
					Hsection[sx]=kk;
					ProgramState.Pa_kbn[ProgramState.Pa_idx]=1;
				}
				if(ix==0){
					ProgramState.Pa_kbn[ProgramState.Pa_idx]=0;
				}
				if(! Hparag.ContainsKey(sx)){
					System.Console.WriteLine("proc_para 節、段落名ない？ "+sx); Environment.Exit(0);
				}
				Hparag[sx]=kk;
				ProgramState.Para[ProgramState.Pa_idx]=sx;
				ProgramState.Pa_ichi[ProgramState.Pa_idx]=kk;
				ProgramState.Pa_idx++;
			}
		}
		//----------------------------------------------------------------------------------
		public static void suji_chk_arith(string pic, int type,ref string ss){
			if(type==10){
				System.Console.WriteLine("suji_chk_arith ER? type? return "+pic+" "+type);
				return;
			}
			int i=0,j=0,len=0,t=0,sw=0,kk=0;
			bool b;
			string s2="",ss2="";
			sw=0;
			if(pic.IndexOf("v")>=0){
				sw=2;
			}else{
				sw=1;
			}
			s2="";
			string[] arr=ss.Split(new Char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			len=arr.Length;
			for(j=0;j<len;j++){
				if(arr[j]=="+" ||  arr[j]=="-" || arr[j]=="*" || arr[j]=="/" || arr[j]=="%"){continue;}
				b=Hvarsh(arr[j],ref s2);
				if(sw==1){
					if(b){//-num
						if(Picture.IndexOf("v")>=0){return;}
					}else{//-sujichk
						t=0;
						kk=0;
						ss2=arr[j];
						i=CheckNumericLiteral(pic,type,ref t, ref kk,ref ss2);
						if(i==1 &&  kk>0){return;}
					}
				}
				if(sw==2 && ! b){
					t=0;
					kk=0;
					ss2=arr[j];
					i=CheckNumericLiteral(pic,type,ref t, ref kk,ref ss2);
					if(i==1 &&  kk>0){return;}
				}
			}
		}
		//----------------------------------------------------------------------------------
		//-数字チェック
		//----------------------------------------------------------------------------------
		public static int CheckNumericLiteral(string pic, int type,ref int sign,ref int kes,ref string xx){
			ruby_suji_chk(pic,type,ref sign,ref kes, ref xx);
			int x=1;
			int j=0;
			int ss=xx.Length-1;
			int flag2=0;
			int pnt=-1;
			int cn=0;
			sign=0;
			if(xx[0]=='-' || xx[0]=='+'){
				j=1;
				if(xx[0]=='-'){sign=1;}
				if(xx[0]=='+'){sign=2;}
			}
			// A trailing 'm' is excluded from the digit scan. When pic has no "v", it is removed
			// from xx, so "3m" becomes "3" with sign 10.
			if(xx[ss]=='m'){
				ss=xx.Length-2;
				flag2=1;
				sign+=10;
			}
			for(int i=j;i<=ss;i++){
				if(xx[i]=='.'){pnt=i;cn++;}
				if(xx[i]=='.'){continue;}
				if(xx[i]<'0' || xx[i]>'9'){x=0;break;}
			}
			if(x==0){return 0;}
			if(x==1){
				// With more than one '.', such as "1.2.3", kes is 0 but the token still counts as
				// numeric.
				if(cn==1 && j<=pnt && pnt<=ss){
					kes=ss-pnt;
				}else{
					kes=0;
				}
				if(pic.IndexOf("x")>=0 || pic.IndexOf("S")>=0){
					System.Console.WriteLine("suji_chk ER PIC? return=9 "+pic+" "+xx);
					return 9;
				}
				if(pic.IndexOf("v")<0 && flag2==1){
					xx=xx.Replace("m","");
				}
			}
			return x;
		}
		//----------------------------------------------------------------------------------
		private static void ruby_suji_chk(string pic, int type,ref int sign,ref int kes,ref string xx){
			int z,i;
			if(type==10){return;}
			int j=xx.Length;
			char[] a=new Char[j];
			for(z=0;z<j;z++){a[z]='y';}
			int k=0;
			if(xx[0]=='-' || xx[0]=='+'){
				k=1;
				if(j==2){return;}
			}else if(j==1){
				return;
			}
			if(xx[k]!='0'){return;}
			for(i=k;i<j-1;i++){
				if(i+1<j){
					if(xx[i]=='0' && xx[i+1]=='.'){break;}
				}
				if(xx[i]!='0'){break;}
				a[i]='N';
			}
			string s="";
			for(i=0;i<j;i++){
				if(a[i]=='y'){s+=xx[i];}
			}
			System.Console.WriteLine("ruby_suji_chk "+xx+" -> "+s);
			xx=s;
		}
		//----------------------------------------------------------------------------------
		//----------------------------------------------------------------------------------
		public static void array_chk2(ref string sx){
			string str="",str2="",syor="",str3="";
			string[] arr1,arr2;
			int i=0,cK=0,sw=0,st,ed;
			if(sx.IndexOf("(")<0 || sx.IndexOf(")")<0){
				if(sx.IndexOf("{")<0 || sx.IndexOf("}")<0){
					return;
				}
			}
			if(sx.IndexOf("(")>=0 && sx.IndexOf(")")>=0){
				sw=-1;
				syor=sx;
				for(;;){
					arr1=syor.Split(new Char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
					cK=arr1.Length;
					for(i=0;i<cK;i++){
						st=-1;
						ed=-1;
						sw=-1;
						str="";
						if(!(i-1<0) &&arr1[i]=="("){
							sw=i;
							st=i;
							// Hvarsh on the preceding token also sets _Ocurs_set, which is read in
							// the same condition. A name already rewritten, such as "tbl[i-1]", is
							// still found because Hvarsh looks up only the part before '['.
							if(CodeTranslator.Hvarsh(arr1[i-1],ref str)==true && CodeTranslator._Ocurs_set!="0"){
								int j=i+1;
								while(j<cK){
									if(arr1[j]=="("){break;}
									if(arr1[j]==")"){
										ed=j;break;
									}
									j=j+1;
								}
								// The span from "(" to the first ")" goes to array_set2, and the
								// result is joined to the name with no space. Example: "move tbl (
								// i )" becomes "move tbl[i-1]". The line is then split again and
								// scanned from the start.
								if(st>0 && ed>0){
									str3=str2=syor="";
									str2=String.Join(" ",arr1,0,st-1+1);
									syor=String.Join(" ",arr1,st,ed-st+1);
									if(ed<cK-1){
										str3=String.Join(" ",arr1,ed+1,cK-1-(ed+1)+1);
									}
									CodeTranslator.array_set2(CodeTranslator._Ocurs_set,ref syor);
									syor=str2+syor+" "+str3;
									break;
								}
							}
						}
					}
					if(sw<0){break;}
				}
				// array_set2 leaves multi-dimensional subscripts as "[a-1,b-1]". Turning every
				// comma left in the line into "][" gives "[a-1][b-1]".
				syor=syor.Replace(",","][");
				sx=syor;
			}
			if(sx.IndexOf("{")<0 || sx.IndexOf("}")<0){
				return;
			}
			// Between "{" and "}", tokens are concatenated with no spaces, ":" becomes "-1," (or
			// "-1" just before "}"), and "}" becomes ")". Example: "x { 3 : 2 }" builds "3-1,2)",
			// which splits into "3-1" and "2" and yields "x[3-1...3-1+2]". Blanked tokens leave
			// extra spaces in the joined line.
			int m=-1;
			arr1=sx.Split(new Char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			cK=arr1.Length;
			syor="";
			m=-1;
			for(i=0;i<cK;i++){
				if(arr1[i]=="{"){
					syor="";
					m=-1;
					arr1[i]="";
					int j=i+1;
					while(j<cK){
						if(arr1[j]==":"){
							if(j+1<cK && arr1[j+1]=="}"){
								arr1[j]="-1";
							}else{
								arr1[j]="-1,";
							}
						}
						if(arr1[j]=="}"){
							arr1[j]=")";
							m=j;
						}
						syor+=arr1[j];
						arr1[j]="";
						if(m>0){break;}
						j=j+1;
					}
					if(syor.IndexOf(",")>=0){
						str=syor;
						str=str.Replace("(","");
						str=str.Replace(")","");
						arr2=str.Split(new Char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
						syor="["+arr2[0]+"..."+arr2[0]+"+"+arr2[1]+"]";
					}
					arr1[i-1]=arr1[i-1]+syor;
				}
			}
			sx=String.Join(" ",arr1);
		}
		//----------------------------------------------------------------------------------
		public static bool IsDigitsOnly(string xx){
			bool b=true;
			int y=0;
			if(xx[0]=='+'){
				y=1;
			}else{
				y=0;
			}
			for(int i=y;i<xx.Length;i++){
				if(xx[i]<'0' || xx[i]>'9'){b=false;break;}
			}
			return b;
		}
		//----------------------------------------------------------------------------------
		public static void array_set2(string ocurs_set,ref string sx){
			string[] arr1;
			string syor="",syor2="";
			int i=0,len=0,ct=0,cK=0,num=0;
			if(sx.IndexOf("(")<0 || sx.IndexOf(")")<0){return;}
			bool w1, w2,w3;
			string syor3="";
			int ll=ocurs_set.Length-ocurs_set.Replace(":","").Length;
			syor=sx;
			if(ll>0){
				arr1=sx.Split(new Char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				len=arr1.Length;
				for(i=0;i<len;i++){
					if(arr1[i]=="("){continue;}
					if(arr1[i]==")"){continue;}
					w1=CodeTranslator.Hvarsh(arr1[i],ref syor3);
					w2=CodeTranslator.IsDigitsOnly(arr1[i]);
					// For a subscript followed by + or -, the separator goes after the offset. An
					// existing "," is skipped over; otherwise " ," is appended to the offset
					// token.
					if(w1==true || w2==true){
						w3=true;
						if(i+1<len && (arr1[i+1]=="+" || arr1[i+1]=="-")){
							w3=false;
							if(i+3<len && arr1[i+3]==","){
								ct=ct+1;i=i+3;
							}else if(i+2<len){
								arr1[i+2]=arr1[i+2]+" ,";
								ct=ct+1;i=i+2;
							}
							if(ct<ll){continue;}
							break;
						}
						if(w3==true){
							if(i+1<len){
								if(arr1[i+1]==","){
									ct=ct+1;i=i+1;
								}else if(CodeTranslator.Hvarsh(arr1[i+1],ref syor3)==true || CodeTranslator.IsDigitsOnly(arr1[i+1])==true){
									arr1[i]=arr1[i]+" ,";
									ct=ct+1;
								}
								if(ct>=ll){break;}
							}
						}
					}
				}
				// Finding fewer separators than ll prints a message and exits the process.
				if(ct<ll){
					System.Console.WriteLine("array_set2 ERR! 配列次元？ "+sx+" "+ll+" "+ct);
					Environment.Exit(0);
				}
				syor=String.Join(" ",arr1);
			}
			syor=syor.Replace("(","[");
			syor=syor.Replace(")","]");
			arr1=syor.Split(new Char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			len=arr1.Length;
			// Always makes the last subscript zero-based. A trailing "+n" or "-n" is folded: "( i
			// + 2 )" becomes "[i+1]". A plain number is decremented: "( 3 )" becomes "[2]".
			// Anything else gets "-1": "( k )" becomes "[k-1]".
			if(ll==0){
				i=len-1;
				if(i-2>=0 && (arr1[i-2]=="+" || arr1[i-2]=="-") && CodeTranslator.IsDigitsOnly(arr1[i-1])){
					syor2=arr1[i-2]+arr1[i-1];
					num=int.Parse(syor2);
					num-=1;
					if(num>=0){
						syor2="+"+num.ToString();
					}else{
						syor2=num.ToString();
					}
					arr1[i-1]=syor2;
					arr1[i-2]=" ";
				}else if(i-1>=0 && CodeTranslator.IsDigitsOnly(arr1[i-1])){
					num=int.Parse(arr1[i-1]);
					num-=1;
					syor2=num.ToString();
					arr1[i-1]=syor2;
				}else{
					arr1[i-1]=arr1[i-1]+"-1";
				}
			}else{
				i=len-1;
				if(i-2>=0 && (arr1[i-2]=="+" || arr1[i-2]=="-") && CodeTranslator.IsDigitsOnly(arr1[i-1])){
					syor2=arr1[i-2]+arr1[i-1];
					num=int.Parse(syor2);
					num-=1;
					if(num>=0){
						syor2="+"+num.ToString();
					}else{
						syor2=num.ToString();
					}
					arr1[i-1]=syor2;
					arr1[i-2]=" ";
				}else if(i-1>=0 && CodeTranslator.IsDigitsOnly(arr1[i-1])){
					num=int.Parse(arr1[i-1]);
					num-=1;
					syor2=num.ToString();
					arr1[i-1]=syor2;
				}else{
					arr1[i-1]=arr1[i-1]+"-1";
				}
				cK=0;
				// Adjusts the subscript before each of the first ll commas in the same way as the
				// last one, left to right.
				for(i=1;i<len;i++){
					if(arr1[i]==","){
						if(i-2>=0 && (arr1[i-2]=="+" || arr1[i-2]=="-") && CodeTranslator.IsDigitsOnly(arr1[i-1])){
							syor2=arr1[i-2]+arr1[i-1];
							num=int.Parse(syor2);
							num-=1;
							if(num>=0){
								syor2="+"+num.ToString();
							}else{
								syor2=num.ToString();
							}
							arr1[i-1]=syor2;
							arr1[i-2]=" ";
						}else if(CodeTranslator.IsDigitsOnly(arr1[i-1])){
							num=int.Parse(arr1[i-1]);
							num-=1;
							syor2=num.ToString();
							arr1[i-1]=syor2;
						}else{
							arr1[i-1]=arr1[i-1]+"-1";
						}
						cK=cK+1;
						if(cK>=ll){break;}
					}
				}
			}
			// Removing every space after the join merges the folded offset back into the name, for
			// example "[ i   +1 ]" becomes "[i+1]".
			syor=String.Join(" ",arr1);
			syor=syor.Replace("[ ","[");
			syor=syor.Replace(" ]","]");
			syor=syor.Replace(" , ",",");
			syor=syor.Replace(" ","");
			sx=syor;
		}
		//----------------------------------------------------------------------------------
		public static void array_set2_old(string ocurs_set,ref string sx){
			if(sx.IndexOf("(")<0 || sx.IndexOf(")")<0){return;}
			string[] arr1;
			string syor="",syor2="";
			int i=0,j=0,len=0,flag=0,kk=0,num=0;
			int ll=ocurs_set.Length-ocurs_set.Replace(":","").Length;
			syor=sx;
			syor=syor.Replace("( ","[");
			syor=syor.Replace(" )","]");
			syor=syor.Replace(" , ",",");
			syor=syor.Replace(" + ","+");
			syor=syor.Replace(" - ","-");
			syor=syor.Replace(" [","[");
			syor=syor.Replace("] ","]");
			syor=syor.Replace(" ",",");
			j=0;
			flag=0;
			for(i=0;i<syor.Length;i++){
				if(syor[i]=='['){flag++;}
				else if(syor[i]==']'){flag--;}
				else if(flag==1 && syor[i]==','){j++;}
			}
			if(j!=ll){
				System.Console.WriteLine("array_set2 配列次元？ ERR! "+syor+" "+ll+" "+j);
				Environment.Exit(0);
			}
			syor=syor.Replace("[","[ ");
			syor=syor.Replace("]"," ]");
			syor=syor.Replace(","," , ");
			syor=syor.Replace("+"," + ");
			syor=syor.Replace("-"," - ");
			arr1=syor.Split(new Char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			len=arr1.Length;
			flag=0;
			kk=0;
			// Walks the tokens from right to left. "]" raises the depth and any token containing
			// "[" lowers it. Each subscript just before a depth-1 "]" or "," is made zero-based
			// with the same +n, -n, number or "-1" rules as array_set2. kk counts the adjustments,
			// and a mismatch with j only prints a message.
			for(i=len-1;i>=0;i--){
				if(arr1[i]=="]"){
					flag++;
				}
				if(arr1[i]=="[" || arr1[i].IndexOf("[")>=0){
					flag--;
				}
				if(flag==1){
					if(arr1[i]=="]" || arr1[i]==","){
						if(i-2>=0){
							if(arr1[i-2]=="+" || arr1[i-2]=="-"){
								if(CodeTranslator.IsDigitsOnly(arr1[i-1])){
									syor2=arr1[i-2]+arr1[i-1];
									num=int.Parse(syor2);
									num-=1;
									if(num>=0){
										syor2="+"+num.ToString();
									}else{
										syor2=num.ToString();
									}
									arr1[i-1]=syor2;
									arr1[i-2]=" ";
									kk+=1;
									continue;
								}
							}
						}
						if(CodeTranslator.IsDigitsOnly(arr1[i-1])){
							num=int.Parse(arr1[i-1]);
							num-=1;
							syor2=num.ToString();
							arr1[i-1]=syor2;
							kk+=1;
						}else{
							arr1[i-1]=arr1[i-1]+"-1";
							kk+=1;
						}
					}
				}
			}
			if(j!=kk){
				System.Console.WriteLine("array_set2 ER? [n,m][n-1,m-1]..[-1]の数？? ci="+j+" cnt="+kk);
			}
			syor=String.Join(" ",arr1);
			syor=syor.Replace("[ ","[");
			syor=syor.Replace(" ]","]");
			syor=syor.Replace(" , ",",");
			syor=syor.Replace(" ","");
			sx=syor;
		}
		//----------------------------------------------------------------------------------
		//----------------------------------------------------------------------------------
		public static void perl_select_file2(string sx){
			sx=sx.Remove(0,2);
			string[] arr=sx.Split(' ');
			Hsele2[arr[0]]=arr[1];
		}
		//----------------------------------------------------------------------------------
		public static void perl_select_file(string sx){
			sx=sx.Remove(0,2);
			string[] arr=sx.Split(' ');
			Hsele[arr[0]]=arr[1];
		}
		//----------------------------------------------------------------------------------
		public static void perl_var_val(string sx){
			string str="",str2="";
			string[] arr;
			sx=sx.Remove(0,2);
			arr=sx.Split(' ');
			str=arr[0];
			str2="";
			if(sx.IndexOf("_^")>=0){
				str2=arr[1].Split(new string[]{"_^"}, StringSplitOptions.None)[0];
			}else{
				str2=arr[1];
			}
			if(Hvar.ContainsKey(str)){System.Console.WriteLine("perl_var_val Hvar ＶＡＲすでにあります。？ "+str); Environment.Exit(0);}
			Hvar[str]=str2;
			Avar[Avar_ix++]=str;
		}
		//----------------------------------------------------------------------------------
		public static void perl_index_var(string sx){
			sx=sx.Remove(0,2);
			string[] arr=sx.Split(' ');
			string val=arr[0];
			if(Hvar.ContainsKey(val)){System.Console.WriteLine("perl_index_var Hvar ＶＡＲすでにあります。？ "+val); Environment.Exit(0);}
			Hvar[val]="79|9(9)|0|0|+|0|0|9|0|20";
			Hindex[val]=arr[1];
			Avar[Avar_ix++]=val;
		}
		//----------------------------------------------------------------------------------
		public static void perl_ascend_var(string sx){
			sx=sx.Remove(0,2);
			string[] arr=sx.Split(' ');
			string val=arr[0];
			if(Hascend.ContainsKey(val)){System.Console.WriteLine("perl_ascend_var Hascend ＶＡＲすでにあります。？ "+val); Environment.Exit(0);}
			Hascend[val]=arr[1];
		}
		//----------------------------------------------------------------------------------
		public static void perl_child_list(string sx){
			sx=sx.Remove(0,2);
			string[] arr=sx.Split(' ');
			string val=arr[0];
			if(Hchild.ContainsKey(val)){System.Console.WriteLine("perl_child_list Hchild ＶＡＲすでにあります。？ "+val); Environment.Exit(0);}
			Hchild[val]=arr[1];
		}
		//----------------------------------------------------------------------------------
		public static void Ftext(string file,string kbn){
			if(Out_F=="file"){
				Ftext_f(file,kbn);
				return;
			}
			if(Out_F=="hash"){
				Ftext_h(file,kbn);
				return;
			}
		}
//------------------------------------------------------------------------------
		public static void Ftext_f(string file,string kbn){
			string ss="";
			if(Out_F_open==1){
				Out_F_sw.Close();
				Out_F_open=0;
			}
			StreamWriter sw=new StreamWriter(file, false, Encoding.GetEncoding("Shift_JIS"));
			StreamReader srd=new StreamReader(Out_F_file, Encoding.GetEncoding("Shift_JIS"));
			while(true){
				ss=srd.ReadLine();
				if(ss==null){break;}
				if(ss==""){continue;}
				sw.WriteLine(ss);
			}
			srd.Close();
			sw.Close();
		}
		//----------------------------------------------------------------------------------
		public static void Ftext_h(string file,string kbn){
			string ss="",syor="",syor2="";
			int i=0,j=0,x=0,cn=0,cn2=0;
			StreamWriter sw=new StreamWriter(file, false, Encoding.GetEncoding("Shift_JIS"));
			for(i=0;i<ProgramState.Pcnt;i++){
				syor=(String) Hout[i];
				if(syor==""){continue;}
				sw.Write(syor);
			}
			for(i=0;i<Hout3ix;i++){
				syor=(String) Hout3[i];
				if(syor==""){continue;}
				sw.Write(syor);
			}
			sw.Close();
			//---------------------------------------------------
			StreamReader srd=new StreamReader(file, Encoding.GetEncoding("Shift_JIS"));
			StreamWriter sw2=new StreamWriter("cobtophp_wot.txt", false, Encoding.GetEncoding("Shift_JIS"));
			sw2.WriteLine("# -*- coding: cp932 -*-");
			sw2.WriteLine("###################################################################");
			sw2.WriteLine("# "+file);
			sw2.WriteLine("###################################################################");
			sw2.WriteLine("load 'C_B.rb';");
			sw2.WriteLine("load 'P_D.rb';");
			sw2.WriteLine("load '"+file.Replace(".rb","")+"_dd.rb';");
			sw2.WriteLine(" ");
			sw2.WriteLine("######## _main_ ###################################################");
			string cstr="";
			while(true){
				ss=srd.ReadLine();
				if(ss==null){break;}
				if(ss[0]=='/' && ss[1]=='/'){
					ss=ss.Remove(0,2);
					if(ss[0]!='#'){
						ss='#'+ss;
					}
					sw2.WriteLine(ss);
					continue;
				}
				//--------------------------------------------------
				if(ss.IndexOf("static void")>=0){
					ss=ss.Replace("static void","def");
					ss=ss.TrimStart(null);
					sw2.WriteLine(ss);
					continue;
				}
				//--------------------------------------------------
				syor=ss.TrimStart();
				if(syor[0]=='i'){
					if(syor.IndexOf("//exit")>=0){
						sw2.WriteLine("   #exit");
						continue;
					}
				}
				//--------------------------------------------------
				if(ss.IndexOf("}")>=0){j--;}
				if(j<=0){
					j=0;
					cstr="";
				}else{
					cstr="".PadLeft(3*j,' ');
				}
				ss=ss.TrimStart(null);
				ss=cstr+ss;
				sw2.WriteLine(ss);
				if(ss.IndexOf("{")>=0){
					j++;
				}
			}
			sw2.Close();
			srd.Close();
			//--------------------------------------------------
			//--------------------------------------------------
			srd=new StreamReader("cobtophp_wot.txt", Encoding.GetEncoding("Shift_JIS"));
			var al=new Hashtable();
			while(true){
				ss=srd.ReadLine();
				if(ss==null){break;}
				al[cn++]=ss;
			}
			srd.Close();
			//--------------------------------------------------
			var hl1= new Hashtable();
			var hl2= new Hashtable();
			var h3=new Hashtable();
			string key3="";
			j=0;
			cstr="";
			for(i=0;i<cn;i++){
				ss=(String) al[i];
				if(ss==""){continue;}
				if(ss.IndexOf("BinarySearch (")>=0){
					al[i]=ss=ss.Replace("BinarySearch (","BinarySearch(");
				}
				// A line containing "def" and "()" starts a block named by the text between them.
				// The '#' lines directly above it are counted into the block, and hl1 keeps the
				// first of them. The block's "{" must be on the next non-empty line, because any
				// line that leaves the count at zero closes the block in hl2.
				if(ss.IndexOf("def")>=0 && ss.IndexOf("()")>=0){
					ss=ss.Replace("def ","");
					ss=ss.Trim();
					key3=ss.Replace("()","");
					j=i;
					for(x=i-1;x>=0;x--){
						cstr=(String) al[x];
						if(cstr[0]!='#'){break;}
						j=x;
					}
					hl1[key3]=j;
					j=0;
				}else{
					if(ss.IndexOf("{")>=0){
						j++;
					}
					if(ss.IndexOf("}")>=0){
						j--;
					}
					if(j<=0){
						j=0;
						if(key3!=""){
							hl2[key3]=i;
						}
						key3="";
					}
				}
			}
			//--------------------------------------------------
			var hc2=new Hashtable();
			cn2=0;
			int main=0;
			for(i=0;i<cn;i++){
				ss=(String) al[i];
				if(ss==""){continue;}
				// Only lines after the "_main_" banner that lie outside every def block are
				// collected. h3 keeps their order, and hc2 marks them so they are not written at
				// their original positions.
				if(ss[0]=='#' && ss.IndexOf(" _main_ ")>=0){
					main=1;
					continue;
				}
				j=0;
				foreach(string key4 in hl1.Keys){
					int st=(int) hl1[key4];
					int ed=(int) hl2[key4];
					if(st<=i && i<=ed){
						j=1;
					}
				}
				if(j==0 && main==1){
					h3[cn2++]=i;
					hc2[i]=ss;
				}
			}
			//--------------------------------------------------
			//--------------------------------------------------
			for(i=0;i<cn;i++){
				ss=(String) al[i];
				if(ss==""){continue;}
				syor=ss.Trim();
				if(syor==""){continue;}
				// A "_name:" label line becomes a '#' comment at the same indent. A lone "{"
				// becomes "#". A lone "}" becomes "end", unless the next line contains "else", in
				// which case it becomes "#" so the branch continues.
				if(syor[0]=='_' && syor[syor.Length-1]==':'){
					j=ss.IndexOf("_");
					cstr="".PadLeft(j,' ');
					ss=cstr+'#'+syor;
					al[i]=ss;
					continue;
				}
				if(syor=="{"){
					ss=ss.Replace("{","#");
					al[i]=ss;
					continue;
				}
				if(syor=="}" &&  i+1<cn){
					syor2=(String) al[i+1];
					if(syor2.IndexOf("else")>=0 || syor2.IndexOf("elsif")>=0){
						ss=ss.Replace("}","#");
						al[i]=ss;
						continue;
					}
					ss=ss.Replace("}","end");
					al[i]=ss;
					continue;
				}
				if(syor=="}"){
					ss=ss.Replace("}","end");
					al[i]=ss;
					continue;
				}
			}
			//--------------------------------------------------
			sw=new StreamWriter(file, false, Encoding.GetEncoding("Shift_JIS"));
			j=0;
			for(i=0;i<cn;i++){
				ss=(String) al[i];
				if(ss==""){continue;}
				if(!hc2.ContainsKey(i)){
					sw.WriteLine(ss);
				}
				// The banner itself is written, and Main is generated directly after it:
				// Value_set(), one assignment of the literal "table_name" for each
				// ProgramState.Htabl entry, and Connect()/UnConnect() only when at least one such
				// entry exists.
				if(ss[0]=='#' && ss.IndexOf(" _main_ ")>=0){
					sw.WriteLine("def Main()");
					sw.WriteLine("");
					sw.WriteLine("   Value_set();");
					sw.WriteLine("");
					foreach(string key4 in ProgramState.Htabl.Keys){
						if(j==0){
						sw.WriteLine("   #-DB テーブル名をセット");j=1;
						}
						syor=(String) ProgramState.Htabl[key4];
						sw.WriteLine("   "+syor+" = \"table_name\"; #-"+key4);
					}
					if(j==1){
						sw.WriteLine("   Connect(); #-DB");
						sw.WriteLine("");
					}
					// Each collected line is given at least three spaces of indent, and lines
					// containing "#-STOP RUN" are prefixed with '#'.
					for(x=0;x<cn2;x++){
						syor=(String) al[(int) h3[x]];
						if(syor[0]!=' '){
							syor="   "+syor;
						}
						if(syor.IndexOf("#-STOP RUN")>=0){
							syor="#"+syor;
						}
						sw.WriteLine(syor);
					}
					if(j==1){
						sw.WriteLine("   UnConnect(); #-DB");
					}
					sw.WriteLine("end");
					sw.WriteLine("###################################################################");
				}
			}
			sw.WriteLine("###################################################################");
			sw.WriteLine(" \r\nMain();");
			sw.Close();
			File.Delete("cobtophp_wot.txt");
		}
		//----------------------------------------------------------------------------------
		//----------------------------------------------------------------------------------
		public static void Fread(string kbn, int ix,ref string sx){
			if(Out_F=="file"){
System.Console.WriteLine("Fread ERR! "+sx);Environment.Exit(0);
				return;
			}
			if(Out_F=="mysql"){
				return;
			}
			sx=(String) Hout[ix];
		}
		//----------------------------------------------------------------------------------
		public static void Frewrite(string kbn,int ix, string sx){
			if(Out_F=="file"){
				System.Console.WriteLine("Frewrite ERR! "+sx);Environment.Exit(0);
				return;
			}
			if(Out_F=="mysql"){
				return;
			}
			Hout[ix]=sx;
		}
		//----------------------------------------------------------------------------------
		public static int Fwrite(string kbn,string kbn2, string sx){
			if(Out_F=="file"){
				return Fwrite_f(kbn,kbn2,sx);
			}
			if(Out_F=="hash"){
				return Fwrite_h(kbn,kbn2,sx);
			}
			return 0;
		}
		//----------------------------------------------------------------------------------
		public static int Fwrite_f(string kbn,string kbn2, string sx){
			if(Out_F_open==0){
				Out_F_sw=new StreamWriter(Out_F_file, false, Encoding.GetEncoding("Shift_JIS"));
				Out_F_open=1;
			}
			if(sx.IndexOf("\"")>=0){
				sx=sx.Replace("\"","\\\"");
			}
			if(sx.IndexOf("~")>=0){
				sx=sx.Replace("~"," ");
			}
			Out_F_sw.Write(sx+Out_F_sw.NewLine);
			return 1;
		}
		//----------------------------------------------------------------------------------
		public static int Fwrite_h(string kbn,string kbn2, string sx){
			if(sx.IndexOf("~")>=0){
				sx=sx.Replace("~"," ");
			}
			int kk=ProgramState.Pcnt;
			Hout[ProgramState.Pcnt]=sx;
			ProgramState.Pcnt++;
			return kk;
		}
		//----------------------------------------------------------------------------------
		public static bool Hvarsh(string key,ref string val){
			var str=key;
			_Ocurs_set=Parent=_Ocurs=_Redf=Picture=Level="";
			_Offs=-1;_Keta=-1;Scale=-1;_Type=-1;
			string[] arr;
			if(key[0]=='$'){
				key=key.Remove(0,1);
				str=key;
			}
			if(key.IndexOf("[")>=0 && key.IndexOf("]")>=0){
				arr=key.Split(new Char[] { '[' }, StringSplitOptions.RemoveEmptyEntries);
				str=arr[0];
			}
			if(Hvar.ContainsKey(str)==false){return false;}
			val= (String) Hvar[str];
			arr=val.Split('|');
			Level     =arr[0];
			Picture   =arr[1];
			_Redf    =arr[2];
			_Ocurs   =arr[3];
			Parent   =arr[4];
			_Ocurs_set=arr[5];
			_Offs    =int.Parse(arr[6]);
			_Keta    =int.Parse(arr[7]);
			Scale    =int.Parse(arr[8]);
			_Type    =int.Parse(arr[9]);
			return true;
		}
		//----------------------------------------------------------------------------------
	}
