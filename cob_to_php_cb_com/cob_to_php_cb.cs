/*
 * Builds a byte-position map of record variables and reports which variables overlap a given one,
 * for COM clients through a dual interface. Each variable record holds nine pipe-separated fields:
 * field four names its parent ("*" at top level), field five lists its occurs dimensions, and
 * fields six and seven hold an offset and a byte length. Records come from "^_" lines of a
 * Shift_JIS source, or one at a time through Set_hdd_offset. oya01_offset then walks each variable
 * up to its top-level record and indexes every byte to the variables covering it. Get_offset lists
 * the variables overlapping one variable, and Get_pos reads that list entry by entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;

namespace cob_to_php_cb_com
{
    /// <summary>
    /// Call order is: load variables (Set_offset, or Set_hdd_offset per variable then
    /// Set_hdd_offset("#")), then Get_offset, then Get_pos for each index below the count
    /// Get_offset reported.
    /// </summary>
    [Guid("C580C0D7-5DBE-4acf-AE4E-76E65A374DE3")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IC_B
    {
        //dllは
        //gacutil -u cob_to_php_cb_com
        //gacutil -i cob_to_php_cb_com.dll と
        //regasm /codebase /tlb cob_to_php_cb_com.dll
        //にします.
        //VB6における FlushDLL、RebuildDLLは
        //gacutil -u COB_TO_PHP_CB_COM
        //regasm COB_TO_PHP_CB_COM.dll /tlb:COB_TO_PHP_CB_COM.tlb /codebase
        //にします.

        string Set_offset(string fnam);
        /// <summary>
        /// var "#" is a command, not a name: it builds the tables from everything registered so far
        /// and returns the variable count as five digits, e.g. "00042".
        /// </summary>
        string Set_hdd_offset(string var,string val);
        /// <summary>
        /// occ is the colon-separated, zero-based subscript list, outermost first, used only when
        /// var lies inside an occurs.
        /// </summary>
        string Get_offset(string var, string occ);
        /// <summary>
        /// ixs must be a seven-digit index such as "0000000", below the count the latest Get_offset
        /// returned.
        /// </summary>
        string Get_pos(string ixs);
    }
    /// <summary>
    /// All fields are static, so every COM instance shares one set of tables and one build flag.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("cob_to_php_cb_com.C_B")]
    [Guid("7B0131D4-232D-4580-9898-E7A6D1A9BE8C")]
	[ComDefaultInterface(typeof(IC_B))]

    [ComVisible(true)]

   public class C_B : IC_B
    {
        //よく使いので、グローバルして使います.
        static string _Lev,_Pic,_Redf,_Ocurs,_Oya,_Ocurs_set;
        /// <summary>
        /// These are -1 until a record has been parsed.
        /// </summary>
        static int _Offs,_Keta,_Kes;
        static string Rt_val;
        /// <summary>
        /// Parses var_name's record into the shared underscore fields, overwriting the previous
        /// record, so a caller needing two records must copy the first before loading the second.
        /// An unknown name ends the whole process.
        /// </summary>
        void Hdd_con_get(string var_name)
        {
            // Reset first so no field keeps a value from an earlier record.
            _Ocurs_set = _Oya = _Ocurs = _Redf = _Pic = _Lev = "";
            _Kes = _Keta = _Offs = -1;

            if (!(Hdd.ContainsKey(var_name)))
            {
                Console.WriteLine("~.dll Hdd_con_get ERR! Hddない？ " + var_name);
                Environment.Exit(0);
            }
            string sx = (string)Hdd[var_name];
            // Fields six to eight must parse as integers.
            string[] ix = sx.Split('|');
            _Lev = ix[0];
            _Pic = ix[1];
            _Redf = ix[2];
            _Ocurs = ix[3];
            _Oya = ix[4];
            _Ocurs_set = ix[5];
            _Offs = Int32.Parse(ix[6]);
            _Keta = Int32.Parse(ix[7]);
            _Kes = Int32.Parse(ix[8]);

            return;
        }
        /// <summary>
        /// Returns a variable's start position inside its top-level record by climbing the parent
        /// chain, and puts the top-level name in oya. At each step the child's offset is added; if
        /// the child has its own occurs set that differs from its parent's, its length times the
        /// last subscript is added too. Example: offset 5, length 10, occ "2:3" adds 5+10*3=35 and
        /// leaves "2" for the levels above.
        /// </summary>
        int oya01_offset_calc(string inp,ref string oya,string occ)
        {
            string  l1,o,oc;
            int i,j;
            string[] ar;
            string w1, w;
            string[] ar2;
            int j2;
            int offs;

            w1 = occ;
            l1 = inp;
            offs = 0;
            while (true)
            {
                Hdd_con_get(l1);
                // Copy the child's fields now, because loading the parent below overwrites them.
                o = _Oya;
                oc = _Ocurs_set;
                i = _Offs;
                j = _Keta;

                // A top-level record's own offset is never added.
                if (o == "*")
                {
                    oya = l1;
                    break;
                }

                Hdd_con_get(o);

                // Outside any occurs, no subscript applies and any left over is dropped.
                if (oc == "0")
                {
                    offs += i;
                    w1 = "";
                }
                else if (oc == _Ocurs_set)
                {
                    // Same occurs set as the parent: the subscript belongs to the parent's level,
                    // so only the offset is added here.
                    offs += i;
                }
                else
                {
                    string v = "";
                    // With several subscripts, the last (innermost) one belongs to this level.
                    if (w1.IndexOf(":") < 0)
                    {
                        j2 = 1;
                        v = w1;
                    }
                    else
                    {
                        ar = w1.Split(':');
                        j2 = ar.Length;
                        v = ar[j2 - 1];
                    }
                    offs = offs + i + j * (Int32.Parse(v));
                    // If the parent is also inside an occurs, the used subscript is removed so the
                    // next level reads the one before it.
                    if (_Ocurs_set != "0")
                    {
                        ar2 = w1.Split(':');
                        j2 = ar2.Length;
                        w = "";
                        for (int ix = 0; ix < j2 - 1; ix++)
                        {
                            if (w == "")
                            {
                                w = ar2[ix];
                            }
                            else
                            {
                                w = w + ":" + ar2[ix];
                            }
                        }
                        w1 = w;
                    }
                    else
                    {
                        w1 = "";
                    }
                }
                l1 = o;
            }

            return offs;
        }
        /// <summary>
        /// Converts between a subscript list and a row-major element number over the dimension
        /// counts in ocx, and sets mx to their product. kb 1 adds to ni2 the element number of ocy:
        /// ocx "3:4", ocy "1:2" gives 1*4+2=6. kb 2 turns ni2 back into ocy: 6 gives "1:2", leaving
        /// ni2 unchanged. The arrays hold up to seven dimensions.
        /// </summary>
        void occurs_calc(int kb,string ocx,ref string ocy,ref int mx,ref int ni2)
        {
            int ni1;
            int[] aa = new int[7];
            int i1, i2, i5;
            string[] ac;
            int nix;
            int[] ai = new int[7];
            int[] av = new int[7];
            int i0;
            string[] aj;
            int l,m;
            string[] zb;

            ni1 = ni2;
            if (kb == 1)
            {
                i1 = 0;
                if (ocx.IndexOf(':') >= 0)
                {
                    ac = ocx.Split(':');
                    nix = 1;
                    foreach (string s in ac)
                    {
                        aa[i1] = (Int32.Parse(s));
                        nix *= aa[i1];
                        i1++;
                    }
                    mx = nix;
                }
                else
                {
                    mx = aa[i1++] = Int32.Parse(ocx);
                }

                i0 = 0;
                if (ocy.IndexOf(':') >= 0)
                {
                    aj = ocy.Split(':');
                    foreach (string s1 in aj)
                    {
                        ai[i0++] = (Int32.Parse(s1));
                    }
                }
                else
                {
                    ai[i0++] = Int32.Parse(ocy);
                }
                // Subscript count must equal dimension count, or the process ends.
                if (i1 != i0)
                {
                    Console.WriteLine("occurs_calc ERR! 配列レベル？ " + ocx + " " + ocy);
                    Environment.Exit(0);
                }
                for (i2 = 0; i2 < i0; i2++)
                {
                    // l becomes the product of the sizes after position i2, that subscript's
                    // stride.
                    l = 1;
                    for (m = i2 + 1; m < i0; m++)
                    {
                        l *= aa[m];
                    }
                    ni1 = ni1 + ai[i2] * l;
                }
                ni2 = ni1;
            }
            //if(kb==2) ocx:max,ocy : offset_val occ位置
            if (kb == 2)
            {
                i5 = 0;
                if (ocx.IndexOf(':') >= 0)
                {
                    zb = ocx.Split(':');
                    nix = 1;
                    foreach (string s in zb)
                    {
                        aa[i5] = (Int32.Parse(s));
                        nix *= aa[i5];
                        i5++;
                    }
                    mx = nix;
                }
                else
                {
                    mx = aa[i5++] = Int32.Parse(ocx);
                }
                for (i2 = 0; i2 < i5; i2++)
                {
                    nix = 1;
                    for (m = i2 + 1; m < i5; m++)
                    {
                        nix *= aa[m];
                    }
                    // av starts at zero, so a stride larger than the remainder leaves that
                    // subscript 0.
                    if (ni1 >= nix)
                    {
                        av[i2] = ni1 / nix;
                        ni1 -= av[i2] * nix;
                    }
                }
                // ocy is rebuilt from scratch, so its incoming value is ignored for kb 2.
                ocy = "";
                for (i2 = 0; i2 < i5; i2++)
                {
                    if (ocy == "")
                    {
                        ocy = av[i2].ToString();
                    }
                    else
                    {
                        ocy = ocy+":" + av[i2].ToString();
                    }
                }
            }
            return;
        }
        /// <summary>
        /// For each loaded variable, or each element "name=subscripts" of one inside an occurs,
        /// Hoya01 stores "top|start|end|key" with eight-digit positions, Loya01 keeps the same
        /// strings in order, and Hoya00 maps every covered "top|position" to the pipe-joined keys
        /// on that byte.
        /// </summary>
        void oya01_offset()
        {
            string avarix, vdata;
            int i, i1, Keta;
            string blk, Ocurs_set, var_name;
            int offs;
            string occix;
            int vx, vy, vz;
            string ocy;

            for (i = 0; i < Aix; i++)
            {
                avarix = Avar[i];
                Hdd_con_get(avarix);
                offs = 0;
                blk = "";
                Ocurs_set = _Ocurs_set;
                Keta = _Keta;
                // Records whose _Lev contains "01" get no entry; Get_offset computes their range
                // directly.
                if (_Lev.IndexOf("01") >= 0) continue;
                if (Ocurs_set == "0")
                {
                    offs = oya01_offset_calc(avarix, ref blk, "");
                    vdata = string.Format("{0}|{1:D8}|{2:D8}|{3}", blk, offs, offs + Keta - 1, avarix);
                    Hoya01[avarix] = vdata;
                    Loya01.Add(vdata);
                    // The end is offs+Keta-1, so length 8 at offset 4 marks positions 4 to 11.
                    for (i1 = offs; i1 < offs + Keta; i1++)
                    {
                        var_name = string.Format("{0}|{1:D8}",blk, i1);
                        if (!Hoya00.ContainsKey(var_name))
                        {
                            Hoya00[var_name] = avarix;
                        }
                        else
                        {
                            Hoya00[var_name] = Hoya00[var_name] + "|" + avarix;
                        }
                    }
                }
                else
                {
                    vx = vy = 0;
                    occix = "";
                    // This call only yields vy, the element count: "2:3" gives 6.
                    occurs_calc(2, Ocurs_set, ref occix, ref vy, ref vx);

                    for (vx = 0; vx < vy; vx++)
                    {
                        occix = "";
                        vz = vx;
                        // Element number vx becomes its subscripts: 4 under "2:3" gives "1:1" and
                        // key "name=1:1".
                        occurs_calc(2, Ocurs_set, ref occix, ref vz, ref vx);
                        offs = oya01_offset_calc(avarix, ref blk, occix);
                        //vxにocc値がわかる.
                        ocy = avarix + "=" + occix;
                        vdata = string.Format("{0}|{1:D8}|{2:D8}|{3}", blk, offs, offs + Keta - 1, ocy);
                        Hoya01[ocy] = vdata;
                        Loya01.Add(vdata);
                        for (i1 = offs; i1 < offs + Keta; i1++)
                        {
                            var_name = string.Format("{0}|{1:D8}", blk, i1);
                            if (!Hoya00.ContainsKey(var_name))
                            {
                                Hoya00[var_name] = ocy;
                            }
                            else
                            {
                                Hoya00[var_name] = Hoya00[var_name] + "|" + ocy;
                            }
                        }
                    }
                }
            }

            Value_set_SW = 1;
        }
        static Hashtable Hdd = new Hashtable();
        static Hashtable Hval = new Hashtable();
        /// <summary>
        /// Reads the source up to the first line containing both "procedure " and " division"; only
        /// lines starting "^_" are parsed. The reader closes even if parsing throws.
        /// </summary>
        void finp(string fnam)
        {
            StreamReader sr = new StreamReader(fnam, Encoding.GetEncoding("Shift_JIS"));
            string sx;
            try
            {
                while ((sx = sr.ReadLine()) != null)
                {
                    if ((sx.IndexOf("procedure ") >= 0) && (sx.IndexOf(" division") >= 0)) break;
                    if (sx.Length > 1 && sx[0] == '^')
                    {
                        if (sx[1] == '_')
                        {
                            perl_var_val(sx);
                            continue;
                        }
                    }
                }
            }
            finally
            {
                sr.Close();
            }
            return;
        }
        /// <summary>
        /// Names in load order, at most 1000; Aix counts them.
        /// </summary>
        static string[] Avar = new string[1000];
        static int Aix = 0;
        /// <summary>
        /// From a line "^_name record", strips the marker, keys the record by the first word and
        /// keeps the second word up to "_^". A repeated name ends the process.
        /// </summary>
        void perl_var_val(string sx)
        {
            sx = sx.Remove(0, 2);
            string[] x = sx.Split(' ');
            string i1 = x[0];
            string l1 = sx.IndexOf("_^") < 0 ? x[1] : x[1].Split(new[] { "_^" }, StringSplitOptions.None)[0];
            if ((Hdd.ContainsKey(i1)))
            {
                Console.WriteLine("perl_var_val Hdd ＶＡＲすでにあります。？ " + i1);
                Environment.Exit(0);
            }
            Hdd[i1] = l1;

            Avar[Aix++] = i1;

            return;
        }
        /// <summary>
        /// Hoya01 maps a key to its range string; Hoya00 maps a block position to the keys covering
        /// it.
        /// </summary>
        static Hashtable Hoya01 = new Hashtable();
        static Hashtable Hoya00 = new Hashtable();
        static List<string> Loya01 = new List<string>();
        static List<string> Loya02 = new List<string>();
        public string Set_hdd_offset(string var, string val)
        {
            if (var == "#")
            {
                oya01_offset();
                return string.Format("{0:D5}", Aix);
            }
            if (Hdd.ContainsKey(var))
            {
                Console.WriteLine("Set_hdd_offset Hdd ＶＡＲすでにあります。？ " + var);
                Environment.Exit(0);
            }
            Hdd[var] = val;
            int ap = Aix;
            Avar[Aix++] = var;

            // Returns the position the variable took, before the count was raised.
            return string.Format("{0:D5}", ap);

        }

        /// <summary>
        /// Returns "ERROR" when the tables are already built or the file yields no variables, else
        /// "OK".
        /// </summary>
        public string Set_offset(string fnam)
        {
            if (Value_set_SW == 1) return "ERROR";
            finp(fnam);
            if (Aix == 0) return ("ERROR");

            oya01_offset();
            Value_set_SW = 1;
            return ("OK");
        }
        /// <summary>
        /// Results of the latest Get_offset, read by Get_pos; each Get_offset call replaces them.
        /// </summary>
        static int Rix = 0;
        static Hashtable Hvars_set = new Hashtable();
        /// <summary>
        /// Returns "block|start|end|count" for var, positions unpadded and count seven digits, e.g.
        /// "REC|4|11|0000002", after collecting every other key sharing a byte with it. Ends the
        /// process if the tables are unbuilt or var is unknown.
        /// </summary>
        public string Get_offset(string var, string occ)
        {
            if (Value_set_SW == 0)
            {
                Console.WriteLine("Get_offset ERR! Set_hdd_offset 完了できていない！");
                Environment.Exit(0);
            }
            Rt_val = "";
            Rix = 0;
            Hvars_set.Clear();
            Hdd_con_get(var);
            string Oya = _Oya;
            string Ocurs_set = _Ocurs_set;
            int offsf,offst;
            int Keta = _Keta;
            string[] xar;
            string blk;
            if (Oya != "*")
            {
                if (Ocurs_set != "0")
                {
                    // Builds the same key form oya01_offset stored, e.g. "A=1:1".
                    var = var + "=" + occ;
                }
                if (!Hoya01.ContainsKey(var))
                {
                    Console.WriteLine("Get_offset ERR! Hoya01ない？ " + var);
                    Environment.Exit(0);
                }
                string vx = (string)Hoya01[var];
                xar = vx.Split('|');
                blk = xar[0];
                offsf = Int32.Parse(xar[1]);
                offst = Int32.Parse(xar[2]);
                if (var != xar[3])
                {
                    Console.WriteLine("Get_offset ERR! Hoya01内変数名不一致？ " + var + " <-> " + xar[3]);
                    Environment.Exit(0);
                }
            }
            else
            {
                // A top-level record is its own block, spanning 0 to its length minus one.
                offsf = 0;
                offst = Keta - 1;
                blk = var;
            }
            
            Hashtable h1 = new Hashtable();
            // h1 keeps each overlapping key once however many bytes it shares, stored as
            // "key|start|end" under seven-digit indexes from 0.
            for (int i = offsf; i <= offst; i++)
            {
                string va = string.Format("{0}|{1:D8}",blk, i);
                if (Hoya00.ContainsKey(va))
                {
                    string ix = (string)Hoya00[va];
                    foreach(string vb in ix.Split('|'))
                    {
                        // Only the exact key is skipped, so for an occurs element other elements
                        // of the same variable would be listed if they overlapped.
                        if(vb != var){
                            if (!h1.ContainsKey(vb))
                            {
                                if (!Hoya01.ContainsKey(vb))
                                {
                                    Console.WriteLine("Get_offset ERR! Hoya01ない？ " + vb);
                                    Environment.Exit(0);
                                }
                                ix = (string)Hoya01[vb];
                                string[] ao = ix.Split('|');
                                h1[vb] = "";
                                string ixs = string.Format("{0:D7}",Rix);
                                Hvars_set[ixs] = vb+"|"+ao[1]+"|"+ao[2];
                                Rix++;
                            }
                        }
                    }
                }
            }
            string rixs = string.Format("{0:D7}",Rix);

            return blk +"|"+offsf+"|"+offst +"|"+rixs;
        }

        /// <summary>
        /// Returns the stored "key|start|end" for ixs, or an empty string for an index not stored.
        /// </summary>
        public string Get_pos(string ixs)
        {
            if (Value_set_SW == 0)
            {
                Console.WriteLine("Get_pos ERR! Set_hdd_offset 完了できていない！");
                Environment.Exit(0);
            }
            string rt = "";
            if (Hvars_set.ContainsKey(ixs))
            {
                rt = (string)Hvars_set[ixs];
            }
            return (rt);
        }

        /// <summary>
        /// Set to 1 once tables are built and never reset here.
        /// </summary>
        static int Value_set_SW = 0;

        /// <summary>
        /// Registers the code-page provider so the Shift_JIS encoding in finp resolves on runtimes
        /// lacking it by default.
        /// </summary>
        public C_B()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            return;
        }
    }
}
