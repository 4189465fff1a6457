/*
 * Unit-tests CodeTranslator's rewriting of subscripts, reference modification and numeric literals
 * against items placed directly in its static Hvar table.
 */
using System;
using Xunit;

	public class RuleTests {
		/// <summary>
		/// Runs once before any test. The sixth '|' field of tbl and mat, "3" and "3:4", is the
		/// same string the subscript cases pass to array_set2.
		/// </summary>
		static RuleTests(){
			CodeTranslator.Hvar["i"]="01|9(2)|0|0|*|0|0|2|0|0";
			CodeTranslator.Hvar["tbl"]="05|x(5)|0|3|top|3|0|5|0|10";
			CodeTranslator.Hvar["mat"]="05|x(5)|0|3|top|3:4|0|5|0|10";
		}

		[Fact]
		public void SubscriptsBecomeZeroBased(){
			// Each row holds that field, the spaced subscript text and the result. A literal drops
			// by one (3 gives [2]), and so does a constant after a name (i + 1 gives i+0).
			string[,] cases={
				{"3","( 3 )","[2]"},
				{"3","( i )","[i-1]"},
				{"3","( i + 1 )","[i+0]"},
				{"3","( i - 2 )","[i-3]"},
				{"3:4","( i , 2 )","[i-1,1]"},
				{"3:4","( 2 i + 1 )","[1,i+0]"},
			};
			for(int k=0;k<cases.GetLength(0);k++){
				string sx=cases[k,1];
				CodeTranslator.array_set2(cases[k,0],ref sx);
				Assert.Equal(cases[k,2],sx);
			}
		}

		[Fact]
		public void ReferenceModificationAndSubscriptsInALine(){
			// { 2 : 3 } becomes the exclusive range 2-1...2-1+3, and the literal subscript 4
			// becomes 3.
			string sx="move tbl ( i ) { 2 : 3 } to mat ( i , 4 )";
			CodeTranslator.array_chk2(ref sx);
			// Runs of spaces are collapsed before comparing, so only the tokens and their order
			// are checked.
			Assert.Equal("move tbl[i-1][2-1...2-1+3] to mat[i-1][3]",String.Join(" ",sx.Split(' ',StringSplitOptions.RemoveEmptyEntries)));
		}

		[Fact]
		public void NumericLiterals(){
			int sign=0,kes=0;
			string xx="007";
			// Leading zeros go: 007 becomes 7.
			Assert.Equal(1,CodeTranslator.CheckNumericLiteral("9(3)",0,ref sign,ref kes,ref xx));
			Assert.Equal("7",xx);
			// With a v99 picture, "-00.50" becomes "-0.50", with sign 1 and kes 2.
			xx="-00.50";
			Assert.Equal(1,CodeTranslator.CheckNumericLiteral("9(3)v99",0,ref sign,ref kes,ref xx));
			Assert.Equal("-0.50",xx);
			Assert.Equal(1,sign);
			Assert.Equal(2,kes);
			xx="+12m";
			// For "+12m" the answer is 1, sign is set to 12 and the m is dropped.
			Assert.Equal(1,CodeTranslator.CheckNumericLiteral("9(3)",0,ref sign,ref kes,ref xx));
			Assert.Equal(12,sign);
			Assert.Equal("+12",xx);
			xx="12a";
			// A letter among the digits answers 0, and type 10 with an x picture answers 9.
			Assert.Equal(0,CodeTranslator.CheckNumericLiteral("9(3)",0,ref sign,ref kes,ref xx));
			xx="12";
			Assert.Equal(9,CodeTranslator.CheckNumericLiteral("x(3)",10,ref sign,ref kes,ref xx));
		}
	}
