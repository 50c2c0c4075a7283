/*
 * Writes pipe-delimited trade detail text files from the rows of tblRupeeseeddetails and records
 * statistics for each file through the passed Ldcommon object. Rows are grouped by uamc_code, and
 * each group gets four files under tcPathname for the tdPoadate date: main, short, unrecon and
 * scripadvance. When tnIpaddress is 1, a second set of four ICWAAS files is opened once and
 * receives copies of the same lines for all codes together. Each chosen file name is appended to
 * the caller's tblRupeeseedFilename table, and each written line increments a counter that is
 * reported after its file is closed. Failures are caught, the open writers are closed, and the
 * message is stored in gcErrormessage instead of being rethrown.
 */
using System;
using System.Data;
using System.Text.RegularExpressions;
using System.IO;

namespace Stockfileacrossctcl
{
    public partial class stockfile:BLL.BllDisposable
    {
        /// <summary>
        /// Preconditions: tblRupeeseeddetails must hold at least one row, and its rows must be
        /// grouped by uamc_code. tblRupeeseedFilename must have file_name and file_type columns.
        /// tnAboveage is an age threshold compared with doc_age, and 0 switches that rule off.
        /// tnIgnoreCashapprovedscrip controls the cash_shorttrd filter. The four price flags choose
        /// exp_rate over cost_rate when any of them is 1.
        /// </summary>
        public void Rupeeseedfilewrite(Ldcommon.ldclasslibrary loLdcommon, DataTable tblRupeeseeddetails, String tcRupeeseedversioncontrol, double tnAboveage, int tnIgnoreCashapprovedscrip, DateTime tdPoadate, Int32 tnIpaddress, string tcPathname, string tcExportdatafor, ref DataTable tblRupeeseedFilename, int tnCostaverageprice, int tnGlobalaverageprice, int tnPortfolioprice, int tnGlobalnetaverage)
        {
            // sw, stw, utw and stw_scripadvance belong to the current uamc_code and are reopened
            // for every new code. sw_icwa, stw_icwa, utw_icwa and utw_scripadvance form the ICWAAS
            // set, which is opened once and shared by all codes. Despite its prefix,
            // utw_scripadvance is the ICWAAS partner of stw_scripadvance.
            System.IO.StreamWriter sw;
            System.IO.StreamWriter sw_icwa;
            System.IO.StreamWriter stw, stw_icwa;
            System.IO.StreamWriter utw_icwa;
            System.IO.StreamWriter utw;
            System.IO.StreamWriter stw_scripadvance,utw_scripadvance;

            // All writers start as null so the close and dispose steps, above all in the catch
            // block, can tell which ones were actually opened before a failure.
            sw = null; sw_icwa = null; stw = null; stw_icwa = null; utw_icwa = null; utw = null;stw_scripadvance=null;utw_scripadvance=null;
            try
            {
                // This is the total number of input rows, and the same total is passed with every
                // file's statistics, including the per-code files. The counters below count only
                // lines written to one file.
                long lnRecordcount = tblRupeeseeddetails.Rows.Count;
                // The per-code counters are reset to zero whenever uamc_code changes. The _icwa
                // counters are never reset, because their files span every code.
                long lnInteriorrecordcount = 0;
                long lnShortexcessrecordcount = 0;
                long lnUnreconrecordcount = 0;
                long lnScripadvancecount = 0;
                long lnInteriorrecordcount_icwa = 0;
                long lnShortexcessrecordcount_icwa = 0;
                long lnUnreconrecordcount_icwa = 0;
                long lnScripadvancecount_icwa = 0;
                string lcFilename = string.Empty;
                string lcFilename_shortexcess = string.Empty;
                string lcFilename_unrecon = string.Empty;
                string lcFilename_scripadvance = string.Empty;
                /* to create a new text file*/

                lcFilename = tcPathname + @"\TRADEDETAILS" + System.Convert.ToString(tblRupeeseeddetails.Rows[0]["uamc_code"]).Trim() + "_" + tdPoadate.ToString("yyyyMMdd") + ".txt";
                // Names are built from TRADEDETAILS, the trimmed code of the first row, a suffix
                // and the date as yyyyMMdd. For code "AB " this gives
                // TRADEDETAILSABshort_yyyyMMdd.txt. With an empty table, Rows[0] throws here,
                // before any writer opens, and the catch block records the error.
                lcFilename_shortexcess = tcPathname + @"\TRADEDETAILS" + System.Convert.ToString(tblRupeeseeddetails.Rows[0]["uamc_code"]).Trim() + "short" + "_" + tdPoadate.ToString("yyyyMMdd") + ".txt";
                lcFilename_unrecon = tcPathname + @"\TRADEDETAILS" + System.Convert.ToString(tblRupeeseeddetails.Rows[0]["uamc_code"]).Trim() + "unrecon" + "_" + tdPoadate.ToString("yyyyMMdd") + ".txt";
                lcFilename_scripadvance = tcPathname + @"\TRADEDETAILS" + System.Convert.ToString(tblRupeeseeddetails.Rows[0]["uamc_code"]).Trim() + "scripadvance" + "_" + tdPoadate.ToString("yyyyMMdd") + ".txt";                
                DataRow lorow = null;
                // Each name is listed with file_type 0 for the main file and 1 for the short,
                // unrecon and scripadvance files. The rows are added before the files are opened,
                // so a name is already listed if opening fails.
                lorow = tblRupeeseedFilename.NewRow();
                lorow["file_name"] = lcFilename;
                lorow["file_type"] = 0;
                tblRupeeseedFilename.Rows.Add(lorow);
                lorow = tblRupeeseedFilename.NewRow();
                lorow["file_name"] = lcFilename_shortexcess;
                lorow["file_type"] = 1;
                tblRupeeseedFilename.Rows.Add(lorow);
                lorow = tblRupeeseedFilename.NewRow();
                lorow["file_name"] = lcFilename_unrecon;
                lorow["file_type"] = 1;
                tblRupeeseedFilename.Rows.Add(lorow);
                lorow = tblRupeeseedFilename.NewRow();
                lorow["file_name"] = lcFilename_scripadvance;
                lorow["file_type"] = 1;
                tblRupeeseedFilename.Rows.Add(lorow);                
                /* To create the text files for the second server */
                string lcFilename_icwa = string.Empty;
                string lcFilename_shortexcess_icwa = string.Empty;
                string lcFilename_unrecon_icwa = string.Empty;
                string lcFilename_scripadvance_icwa=string.Empty;
                // The ICWAAS names carry no uamc_code, so only one set exists per call. Those
                // files gather lines from every code group.
                if (tnIpaddress == 1)
                {
                    lcFilename_icwa = tcPathname + @"\ICWAASTRADEDETAILS" + "_" + tdPoadate.ToString("yyyyMMdd") + ".txt";
                    lcFilename_shortexcess_icwa = tcPathname + @"\ICWAASTRADEDETAILS" + "short" + "_" + tdPoadate.ToString("yyyyMMdd") + ".txt";
                    lcFilename_unrecon_icwa = tcPathname + @"\ICWAASTRADEDETAILS" + "unrecon" + "_" + tdPoadate.ToString("yyyyMMdd") + ".txt";
                    lcFilename_scripadvance_icwa=tcPathname+@"\ICWAASTRADEDETAILS"+"scripadvance"+"_"+tdPoadate.ToString("yyyyMMdd")+".txt";
                    lorow = tblRupeeseedFilename.NewRow();
                    lorow["file_name"] = lcFilename_icwa;
                    lorow["file_type"] = 0;
                    tblRupeeseedFilename.Rows.Add(lorow);
                    lorow = tblRupeeseedFilename.NewRow();
                    lorow["file_name"] = lcFilename_shortexcess_icwa;
                    lorow["file_type"] = 1;
                    tblRupeeseedFilename.Rows.Add(lorow);
                    lorow = tblRupeeseedFilename.NewRow();
                    lorow["file_name"] = lcFilename_unrecon_icwa;
                    lorow["file_type"] = 1;
                    tblRupeeseedFilename.Rows.Add(lorow);
                    lorow=tblRupeeseedFilename.NewRow();
                    lorow["file_name"]=lcFilename_scripadvance_icwa;
                    lorow["file_type"]=1;
                    tblRupeeseedFilename.Rows.Add(lorow);

                    // StreamWriter(path) creates the file or overwrites an existing one. The main
                    // and unrecon headers have the date appended directly after COST, while the
                    // short and scripadvance headers carry no date.
                    sw_icwa = new System.IO.StreamWriter(lcFilename_icwa);
                    sw_icwa.WriteLine("CODE|DATE|FACE|COST" + tdPoadate.ToString("yyyyMMdd"));
                    stw_icwa = new System.IO.StreamWriter(lcFilename_shortexcess_icwa);
                    stw_icwa.WriteLine("CODE|DATE|FACE|COST");
                    utw_icwa = new System.IO.StreamWriter(lcFilename_unrecon_icwa);
                    utw_icwa.WriteLine("CODE|DATE|FACE|COST" + tdPoadate.ToString("yyyyMMdd"));
                    utw_scripadvance=new System.IO.StreamWriter(lcFilename_scripadvance_icwa);
                    utw_scripadvance.WriteLine("CODE|DATE|FACE|COST");
                    
                }

                // These are the writers for the first code group. They are replaced each time
                // uamc_code changes.
                sw = new System.IO.StreamWriter(lcFilename);
                sw.WriteLine("CODE|DATE|FACE|COST" + tdPoadate.ToString("yyyyMMdd"));
                stw = new System.IO.StreamWriter(lcFilename_shortexcess);
                stw.WriteLine("CODE|DATE|FACE|COST");
                utw = new System.IO.StreamWriter(lcFilename_unrecon);
                utw.WriteLine("CODE|DATE|FACE|COST" + tdPoadate.ToString("yyyyMMdd"));
                stw_scripadvance=new System.IO.StreamWriter(lcFilename_scripadvance);
                stw_scripadvance.WriteLine("CODE|DATE|FACE|COST");
                
                // This code is the current group key. A code that reappears after a different code
                // reopens its files through StreamWriter, which overwrites the lines written
                // earlier for it; that is why the rows must be grouped.
                string lcUamccode_old = System.Convert.ToString(tblRupeeseeddetails.Rows[0]["uamc_code"]);
                int lni = 0;
                // Each row index from 0 to Count - 1 is visited once, and the group switch below
                // runs before the row is filtered and written.
                while (lni <= tblRupeeseeddetails.Rows.Count - 1)
                {
                    // A change is detected only by comparing against the previous group's code,
                    // untrimmed, so each run of equal codes forms one group.
                    if (lcUamccode_old != System.Convert.ToString(tblRupeeseeddetails.Rows[lni]["uamc_code"]))
                    {
                        /* Close the streamwriters and open new streamwriters*/
                        if (sw != null) { sw.Close(); }
                        if (stw != null) { stw.Close(); }
                        if (utw != null) { utw.Close(); }
                        if(stw_scripadvance !=null) {stw_scripadvance.Close();}

                        // Statistics for the finished group pass its path plus a backslash, the
                        // version string and a space, then the total row count, that file's line
                        // count, its size and its last write time. The writers were closed first
                        // so buffered text is flushed and FileInfo sees the full length.
                        loLdcommon.setUserImportFilesstat(DateTime.Now, Common.variables.connection.gcUsercode, lcFilename + @"\" + tcRupeeseedversioncontrol + " ", "", "", 0, lnRecordcount, lnInteriorrecordcount, (new FileInfo(lcFilename).Length), File.GetLastWriteTime(lcFilename));
                        
                        loLdcommon.setUserImportFilesstat(DateTime.Now, Common.variables.connection.gcUsercode, lcFilename_shortexcess + @"\" + tcRupeeseedversioncontrol + " ", "", "", 0, lnRecordcount, lnShortexcessrecordcount, (new FileInfo(lcFilename_shortexcess).Length), File.GetLastWriteTime(lcFilename_shortexcess));

                        loLdcommon.setUserImportFilesstat(DateTime.Now, Common.variables.connection.gcUsercode, lcFilename_unrecon + @"\" + tcRupeeseedversioncontrol + " ", "", "", 0, lnRecordcount, lnUnreconrecordcount, (new FileInfo(lcFilename_unrecon).Length), File.GetLastWriteTime(lcFilename_unrecon));
                        loLdcommon.setUserImportFilesstat(DateTime.Now, Common.variables.connection.gcUsercode, lcFilename_scripadvance + @"\" + tcRupeeseedversioncontrol + " ", "", "", 0, lnRecordcount, lnScripadvancecount, (new FileInfo(lcFilename_scripadvance).Length), File.GetLastWriteTime(lcFilename_scripadvance));
                        // The new code becomes the group key. Only then are the counters reset and
                        // the names rebuilt from this row.
                        lcUamccode_old = System.Convert.ToString(tblRupeeseeddetails.Rows[lni]["uamc_code"]);

                        lnInteriorrecordcount = 0;
                        lnShortexcessrecordcount = 0;
                        lnUnreconrecordcount = 0;
                        lnScripadvancecount = 0;

                        lcFilename = tcPathname + @"\TRADEDETAILS" + System.Convert.ToString(tblRupeeseeddetails.Rows[lni]["uamc_code"]).Trim() + "_" + tdPoadate.ToString("yyyyMMdd") + ".txt";
                        lcFilename_shortexcess = tcPathname + @"\TRADEDETAILS" + System.Convert.ToString(tblRupeeseeddetails.Rows[lni]["uamc_code"]).Trim() + "short" + "_" + tdPoadate.ToString("yyyyMMdd") + ".txt";
                        lcFilename_unrecon = tcPathname + @"\TRADEDETAILS" + System.Convert.ToString(tblRupeeseeddetails.Rows[lni]["uamc_code"]).Trim() + "unrecon" + "_" + tdPoadate.ToString("yyyyMMdd") + ".txt";
                        lcFilename_scripadvance = tcPathname + @"\TRADEDETAILS" + System.Convert.ToString(tblRupeeseeddetails.Rows[lni]["uamc_code"]).Trim() + "scripadvance" + "_" + tdPoadate.ToString("yyyyMMdd") + ".txt";
                        // The new group's four writers overwrite any existing files of the same
                        // name and get the same headers as the first group.
                        sw = new System.IO.StreamWriter(lcFilename);
                        sw.WriteLine("CODE|DATE|FACE|COST" + tdPoadate.ToString("yyyyMMdd"));
                        stw = new System.IO.StreamWriter(lcFilename_shortexcess);
                        stw.WriteLine("CODE|DATE|FACE|COST");
                        utw = new System.IO.StreamWriter(lcFilename_unrecon);
                        utw.WriteLine("CODE|DATE|FACE|COST" + tdPoadate.ToString("yyyyMMdd"));
                        stw_scripadvance = new System.IO.StreamWriter(lcFilename_scripadvance);
                        stw_scripadvance.WriteLine("CODE|DATE|FACE|COST");

                        // The new group's names are appended with the same file_type values, so
                        // the table holds four rows per code plus four ICWAAS rows when
                        // tnIpaddress is 1.
                        lorow = tblRupeeseedFilename.NewRow();
                        lorow["file_name"] = lcFilename;
                        lorow["file_type"] = 0;
                        tblRupeeseedFilename.Rows.Add(lorow);
                        lorow = tblRupeeseedFilename.NewRow();
                        lorow["file_name"] = lcFilename_shortexcess;
                        lorow["file_type"] = 1;
                        tblRupeeseedFilename.Rows.Add(lorow);
                        lorow = tblRupeeseedFilename.NewRow();
                        lorow["file_name"] = lcFilename_unrecon;
                        lorow["file_type"] = 1;
                        tblRupeeseedFilename.Rows.Add(lorow);
                        lorow = tblRupeeseedFilename.NewRow();
                        lorow["file_name"] = lcFilename_scripadvance;
                        lorow["file_type"] = 1;
                        tblRupeeseedFilename.Rows.Add(lorow);
                    }
                    // Only rows with record_type 14 and a non-negative open_verifieddays are
                    // considered for any file.
                    if (System.Convert.ToInt16(tblRupeeseeddetails.Rows[lni]["record_type"]) == 14)
                    {
                        if (System.Convert.ToInt64(tblRupeeseeddetails.Rows[lni]["open_verifieddays"]) >= 0)
                        {
                            // When tnIgnoreCashapprovedscrip is 1, only rows with cash_shorttrd 0
                            // pass. When it is 0, every row passes. Any other value of the flag
                            // rejects every row.
                            if ((System.Convert.ToInt16(tblRupeeseeddetails.Rows[lni]["cash_shorttrd"]) == 0 && tnIgnoreCashapprovedscrip == 1) || tnIgnoreCashapprovedscrip == 0)
                            {
                                // The trimmed version string must equal the literal including its
                                // single quotes. For any other version, rows are read but no line
                                // is written, so the files hold only headers and all counts stay
                                // 0.
                                if (tcRupeeseedversioncontrol.Trim() == "'ADVANTAGESENSIBLE'")
                                {
                                    double lnCostrate_new = System.Convert.ToDouble(tblRupeeseeddetails.Rows[lni]["cost_rateupdated"]);
                                    // cost_rate is rounded to two places, so 12.3456 becomes
                                    // 12.35. It is used as the rate column whenever none of the
                                    // four price flags is 1.
                                    double lnCostrate_old = System.Math.Round(System.Convert.ToDouble(tblRupeeseeddetails.Rows[lni]["cost_rate"]), 2);
                                    double lnAmext = 0;
                                    // The age rule applies only when tnAboveage is non-zero. For
                                    // example, with tnAboveage 30 and doc_age 45, int_judge 0
                                    // forces amext to 100 and any other int_judge keeps the row's
                                    // amext. With doc_age 10 the row's amext is used.
                                    if (System.Convert.ToInt32(tblRupeeseeddetails.Rows[lni]["doc_age"]) >= tnAboveage && tnAboveage != 0)
                                    {
                                        if (System.Convert.ToInt16(tblRupeeseeddetails.Rows[lni]["int_judge"]) == 0)
                                        {
                                            lnAmext = 100;
                                        }
                                        else
                                        {
                                            lnAmext = System.Convert.ToDouble(tblRupeeseeddetails.Rows[lni]["amext"]);
                                        }
                                    }
                                    else
                                    {
                                        lnAmext = System.Convert.ToDouble(tblRupeeseeddetails.Rows[lni]["amext"]);
                                    }
                                    /* only the interior records should go to tradeid.txt*/
                                    if (System.Math.Floor(System.Convert.ToDouble(tblRupeeseeddetails.Rows[lni]["int_qty"])) != 0 || System.Convert.ToDouble(tblRupeeseeddetails.Rows[lni]["int_verifiedrdemqty"]) != 0)
                                    {
                                        // A main line is written when the floor of int_qty is
                                        // non-zero or int_verifiedrdemqty is non-zero. Its fields
                                        // are instrad_code, cli_bank, floored int_qty, unfloored
                                        // int_qty, amext and the rate, so int_qty 10.6 gives
                                        // 10|10.6. A row with int_qty 0.4 and a verified quantity
                                        // appears with 0 in the first quantity.
                                        sw.WriteLine((tblRupeeseeddetails.Rows[lni]["instrad_code"].ToString()).Trim() + "|" + System.Convert.ToString(tblRupeeseeddetails.Rows[lni]["cli_bank"]) + "|" + System.Math.Floor(System.Convert.ToDouble(tblRupeeseeddetails.Rows[lni]["int_qty"])).ToString() + "|" + System.Convert.ToString(System.Convert.ToDouble(tblRupeeseeddetails.Rows[lni]["int_qty"])) + "|" + System.Convert.ToString(lnAmext) + "|" + ((tnCostaverageprice == 1 || tnGlobalaverageprice == 1 || tnPortfolioprice == 1 || tnGlobalnetaverage == 1) ? System.Convert.ToString(tblRupeeseeddetails.Rows[lni]["exp_rate"]) : System.Convert.ToString(lnCostrate_old)));
                                        lnInteriorrecordcount = lnInteriorrecordcount + 1;
                                        // New file : to pass ip address with text to seek the file from other system
                                        if (tnIpaddress == 1)
                                        {
                                            // The ICWAAS copy is identical. sw_icwa is non-null
                                            // here because it is opened under the same tnIpaddress
                                            // == 1 test.
                                            sw_icwa.WriteLine((tblRupeeseeddetails.Rows[lni]["instrad_code"].ToString()).Trim() + "|" + System.Convert.ToString(tblRupeeseeddetails.Rows[lni]["cli_bank"]) + "|" + System.Math.Floor(System.Convert.ToDouble(tblRupeeseeddetails.Rows[lni]["int_qty"])).ToString() + "|" + System.Convert.ToString(System.Convert.ToDouble(tblRupeeseeddetails.Rows[lni]["int_qty"])) + "|" + System.Convert.ToString(lnAmext) + "|" + ((tnCostaverageprice == 1 || tnGlobalaverageprice == 1 || tnPortfolioprice == 1 || tnGlobalnetaverage == 1) ? System.Convert.ToString(tblRupeeseeddetails.Rows[lni]["exp_rate"]) : System.Convert.ToString(lnCostrate_old)));
                                            lnInteriorrecordcount_icwa++;
                                        }
                                    }
                                    /* records of shortexcess in probing and judgement should go to tradeidshort.txt*/
                                    if ((System.Math.Floor(System.Convert.ToDouble(tblRupeeseeddetails.Rows[lni]["ext_cash_qty"])) + System.Math.Floor(System.Convert.ToDouble(tblRupeeseeddetails.Rows[lni]["cash_rdem"]))) != 0)
                                    {
                                        // A short line has five fields and a single quantity, the
                                        // floored sum tested above. The rate uses the same
                                        // exp_rate or rounded cost_rate choice as the main line.
                                        stw.WriteLine((tblRupeeseeddetails.Rows[lni]["instrad_code"].ToString()).Trim() + "|" + System.Convert.ToString(tblRupeeseeddetails.Rows[lni]["cli_bank"]) + "|" + (System.Math.Floor(System.Convert.ToDouble(tblRupeeseeddetails.Rows[lni]["ext_cash_qty"])) + System.Math.Floor(System.Convert.ToDouble(tblRupeeseeddetails.Rows[lni]["cash_rdem"]))).ToString() + "|" + System.Convert.ToString(lnAmext) + "|" + ((tnCostaverageprice == 1 || tnGlobalaverageprice == 1 || tnPortfolioprice == 1 || tnGlobalnetaverage == 1) ? System.Convert.ToString(tblRupeeseeddetails.Rows[lni]["exp_rate"]) : System.Convert.ToString(lnCostrate_old)));
                                        lnShortexcessrecordcount = lnShortexcessrecordcount + 1;
                                        // New record for passing ip address with others
                                        if (tnIpaddress == 1)
                                        {
                                            stw_icwa.WriteLine((tblRupeeseeddetails.Rows[lni]["instrad_code"].ToString()).Trim() + "|" + System.Convert.ToString(tblRupeeseeddetails.Rows[lni]["cli_bank"]) + "|" + (System.Math.Floor(System.Convert.ToDouble(tblRupeeseeddetails.Rows[lni]["ext_cash_qty"])) + System.Math.Floor(System.Convert.ToDouble(tblRupeeseeddetails.Rows[lni]["cash_rdem"]))).ToString() + "|" + System.Convert.ToString(lnAmext) + "|" + ((tnCostaverageprice == 1 || tnGlobalaverageprice == 1 || tnPortfolioprice == 1 || tnGlobalnetaverage == 1) ? System.Convert.ToString(tblRupeeseeddetails.Rows[lni]["exp_rate"]) : System.Convert.ToString(lnCostrate_old)));
                                            lnShortexcessrecordcount_icwa = lnShortexcessrecordcount_icwa + 1;
                                        }
                                    }
                                    /* records of unreconciled in probing and judgement should go to TRADEDETAILSunrecon_yyyymmdd*/
                                    if (System.Math.Floor(System.Convert.ToDouble(tblRupeeseeddetails.Rows[lni]["break_qty"])) != 0)
                                    {
                                        // An unrecon line has the same five-field layout as a
                                        // short line, with floored break_qty as its quantity.
                                        utw.WriteLine((tblRupeeseeddetails.Rows[lni]["instrad_code"].ToString()).Trim() + "|" + System.Convert.ToString(tblRupeeseeddetails.Rows[lni]["cli_bank"]) + "|" + System.Math.Floor(System.Convert.ToDouble(tblRupeeseeddetails.Rows[lni]["break_qty"])).ToString() + "|" + System.Convert.ToString(lnAmext) + "|" + ((tnCostaverageprice == 1 || tnGlobalaverageprice == 1 || tnPortfolioprice == 1 || tnGlobalnetaverage == 1) ? System.Convert.ToString(tblRupeeseeddetails.Rows[lni]["exp_rate"]) : System.Convert.ToString(lnCostrate_old)));
                                        lnUnreconrecordcount = lnUnreconrecordcount + 1;
                                        // New record for passing ip address with others
                                        if (tnIpaddress == 1)
                                        {
                                            utw_icwa.WriteLine((tblRupeeseeddetails.Rows[lni]["instrad_code"].ToString()).Trim() + "|" + System.Convert.ToString(tblRupeeseeddetails.Rows[lni]["cli_bank"]) + "|" + System.Math.Floor(System.Convert.ToDouble(tblRupeeseeddetails.Rows[lni]["break_qty"])).ToString() + "|" + System.Convert.ToString(lnAmext) + "|" + ((tnCostaverageprice == 1 || tnGlobalaverageprice == 1 || tnPortfolioprice == 1 || tnGlobalnetaverage == 1) ? System.Convert.ToString(tblRupeeseeddetails.Rows[lni]["exp_rate"]) : System.Convert.ToString(lnCostrate_old)));
                                            lnUnreconrecordcount_icwa = lnUnreconrecordcount_icwa + 1;
                                        }
                                    }
                                    //SCRIP ADVANCE ADDED
                                    if (System.Math.Floor(System.Convert.ToDouble(tblRupeeseeddetails.Rows[lni]["int_scripqty"]))!=0)
                                    {
                                        stw_scripadvance.WriteLine(tblRupeeseeddetails.Rows[lni]["instrad_code"].ToString().Trim() + "|" + System.Convert.ToString(tblRupeeseeddetails.Rows[lni]["cli_bank"]) + "|" + (System.Math.Floor(System.Convert.ToDouble(tblRupeeseeddetails.Rows[lni]["int_scripqty"])).ToString()) + "|" + System.Convert.ToString(lnAmext) + "|" + System.Convert.ToString(tblRupeeseeddetails.Rows[lni]["scrip_rate"]));

                                        lnScripadvancecount = lnScripadvancecount + 1;
                                        // New record for passing ip address with others
                                        if (tnIpaddress == 1)
                                        {
                                            // The ICWAAS copy goes to utw_scripadvance, the shared
                                            // writer, and its count accumulates across all codes.
                                            utw_scripadvance.WriteLine(tblRupeeseeddetails.Rows[lni]["instrad_code"].ToString().Trim() + "|" + System.Convert.ToString(tblRupeeseeddetails.Rows[lni]["cli_bank"]) + "|" + (System.Math.Floor(System.Convert.ToDouble(tblRupeeseeddetails.Rows[lni]["int_scripqty"])).ToString()) + "|" + System.Convert.ToString(lnAmext) + "|" + System.Convert.ToString(tblRupeeseeddetails.Rows[lni]["scrip_rate"]));

                                            lnScripadvancecount_icwa++;
                                        }
                                    }

                                }
                            }
                        }
                    }
                    // The index advances here for every row, whether or not it passed the filters.
                    lni = lni + 1;
                }                

                // All eight writers are closed before statistics are read, so the last group's and
                // the ICWAAS files are flushed to disk.
                if (sw != null) { sw.Close(); }
                if (sw_icwa != null) { sw_icwa.Close(); }
                if (stw != null) { stw.Close(); }
                if (stw_icwa != null) { stw_icwa.Close(); }
                if (utw != null) { utw.Close(); }
                if (utw_icwa != null) { utw_icwa.Close(); }
                if (utw_scripadvance != null) { utw_scripadvance.Close(); }
                if(stw_scripadvance!=null){stw_scripadvance.Close();}
                // The last group's statistics are recorded here, because the loop records a group
                // only when it sees the next code. These four calls always run, even when every
                // count is 0.
                loLdcommon.setUserImportFilesstat(DateTime.Now, Common.variables.connection.gcUsercode, lcFilename + @"\" + tcRupeeseedversioncontrol + " ", "", "", 0, lnRecordcount, lnInteriorrecordcount, (new FileInfo(lcFilename).Length), File.GetLastWriteTime(lcFilename));
                loLdcommon.setUserImportFilesstat(DateTime.Now, Common.variables.connection.gcUsercode, lcFilename_shortexcess + @"\" + tcRupeeseedversioncontrol + " ", "", "", 0, lnRecordcount, lnShortexcessrecordcount, (new FileInfo(lcFilename_shortexcess).Length), File.GetLastWriteTime(lcFilename_shortexcess));
                loLdcommon.setUserImportFilesstat(DateTime.Now, Common.variables.connection.gcUsercode, lcFilename_unrecon + @"\" + tcRupeeseedversioncontrol + " ", "", "", 0, lnRecordcount, lnUnreconrecordcount, (new FileInfo(lcFilename_unrecon).Length), File.GetLastWriteTime(lcFilename_unrecon));
                loLdcommon.setUserImportFilesstat(DateTime.Now, Common.variables.connection.gcUsercode, lcFilename_scripadvance + @"\" + tcRupeeseedversioncontrol + " ", "", "", 0, lnRecordcount, lnScripadvancecount, (new FileInfo(lcFilename_scripadvance).Length), File.GetLastWriteTime(lcFilename_scripadvance));
                // The ICWAAS statistics use counts covering all code groups, and are recorded only
                // when those files were opened.
                if (tnIpaddress == 1)
                {
                    loLdcommon.setUserImportFilesstat(DateTime.Now, Common.variables.connection.gcUsercode, lcFilename_icwa + @"\" + tcRupeeseedversioncontrol + " ", "", "", 0, lnRecordcount, lnInteriorrecordcount_icwa, (new FileInfo(lcFilename_icwa).Length), File.GetLastWriteTime(lcFilename_icwa));
                    
                    loLdcommon.setUserImportFilesstat(DateTime.Now, Common.variables.connection.gcUsercode, lcFilename_shortexcess_icwa + @"\" + tcRupeeseedversioncontrol + " ", "", "", 0, lnRecordcount, lnShortexcessrecordcount_icwa, (new FileInfo(lcFilename_shortexcess_icwa).Length), File.GetLastWriteTime(lcFilename_shortexcess_icwa));
                    
                    loLdcommon.setUserImportFilesstat(DateTime.Now, Common.variables.connection.gcUsercode, lcFilename_unrecon_icwa + @"\" + tcRupeeseedversioncontrol + " ", "", "", 0, lnRecordcount, lnUnreconrecordcount_icwa, (new FileInfo(lcFilename_unrecon_icwa).Length), File.GetLastWriteTime(lcFilename_unrecon_icwa));
                    loLdcommon.setUserImportFilesstat(DateTime.Now, Common.variables.connection.gcUsercode, lcFilename_scripadvance_icwa + @"\" + tcRupeeseedversioncontrol + " ", "", "", 0, lnRecordcount, lnScripadvancecount_icwa, (new FileInfo(lcFilename_scripadvance_icwa).Length), File.GetLastWriteTime(lcFilename_scripadvance_icwa));
                }
                if (sw != null) { sw.Dispose(); }
                if (sw_icwa != null) { sw_icwa.Dispose(); }
                if (stw != null) { stw.Dispose(); }
                if (stw_icwa != null) { stw_icwa.Dispose(); }
                if (utw != null) { utw.Dispose(); }
                if (utw_icwa != null) { utw_icwa.Dispose(); }
                if (utw_scripadvance != null) { utw_scripadvance.Dispose(); }
                if (stw_scripadvance != null) { stw_scripadvance.Dispose(); }

                sw = null; sw_icwa = null; stw = null; stw_icwa = null; utw = null; utw_icwa = null; utw_scripadvance = null;stw_scripadvance=null;
                tblRupeeseeddetails = null;
                // The success message is set only when gcErrormessage does not start with "Query
                // returned", so that earlier message is kept.
                if (!(loLdcommon.gcErrormessage.StartsWith("Query returned")))
                {
                    loLdcommon.gcErrormessage = "STKFILE:Tradeid File written successfully";
                }
            }
            catch (Exception ex)
            {
                // This holds text from the stack trace that is appended after the method name and
                // "@" in the stored error message.
                string scode = string.Empty;
                if (Regex.IsMatch(ex.StackTrace, @"^[a-z_]"))
                {
                    if ((Regex.Match(ex.StackTrace, @"^[a-z_]")).Index > 0)
                    {
                        scode = ex.StackTrace.Substring(ex.StackTrace.IndexOf(@"l", 0) + 6);
                    }
                }
                // Any subset of writers may be open depending on where the failure happened, for
                // example none after an empty table. That is why each writer is checked before
                // closing, so the file handles are released.
                if (sw != null) { sw.Close(); }
                if (sw_icwa != null) { sw_icwa.Close(); }
                if (stw != null) { stw.Close(); }
                if (stw_icwa != null) { stw_icwa.Close(); }
                if (utw != null) { utw.Close(); }
                if (utw_icwa != null) { utw_icwa.Close(); }
                if (utw_scripadvance != null) { utw_scripadvance.Close(); }
                if (stw_scripadvance != null) { stw_scripadvance.Close();}


                if (sw != null) { sw.Dispose(); }
                if (sw_icwa != null) { sw_icwa.Dispose(); }
                if (stw != null) { stw.Dispose(); }
                if (stw_icwa != null) { stw_icwa.Dispose(); }
                if (utw != null) { utw.Dispose(); }
                if (utw_icwa != null) { utw_icwa.Dispose(); }
                if (utw_scripadvance != null) { utw_scripadvance.Dispose(); }
                if (stw_scripadvance != null) { stw_scripadvance.Dispose(); }
                // No file statistics are recorded on this path. Names already appended to
                // tblRupeeseedFilename stay in the caller's table, and the error is reported only
                // through gcErrormessage and the log call.
                loLdcommon.gcErrormessage = "STKFILE:Tradeid File Error : " + ex.Message + System.Environment.NewLine + "Function Name : " + System.Reflection.MethodBase.GetCurrentMethod().Name + "@" + scode;
                loLdcommon.WriteToErrorLog("STKFILE:Tradeid File Error", ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber);
                {
                    // On failure, the shared gcConn connection is closed if it is open. The
                    // success path leaves the connection as it was.
                    if ((loLdcommon.gcConn.State == ConnectionState.Open))
                    {
                        loLdcommon.gcConn.Close();
                    }
                }
            }
        }
    }
}
