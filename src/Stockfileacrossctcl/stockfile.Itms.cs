/*
 * Writes comma-separated stock export files from the rows of tblItmsdetails, one set of three
 * files (main, minus, pre) for each run of rows sharing the same Assetmgt value. When tnIpaddress
 * is 1, a second set of three files is written that collects the same lines across all groups.
 * Every file path is appended to tblItmsFilename as it is chosen, so the caller receives the full
 * list through the ref table. After each file is closed, its size, write time and line count are
 * recorded through loLdcommon.setUserImportFilesstat. Success or failure is reported through
 * loLdcommon.gcErrormessage rather than by a return value or exception.
 */
using Ldcommon;
using System;
using System.Data;
using System.IO;

namespace Stockfileacrossctcl
{    
    public partial class stockfile : BLL.BllDisposable
    {
        /// <summary>
        /// Rows with the same Assetmgt must be adjacent in tblItmsdetails, because a group ends at
        /// the first row whose Assetmgt differs. A later run with an earlier Assetmgt reopens the
        /// same path, and the new StreamWriter replaces that file's content. An empty table throws
        /// on Rows[0], which lands in the catch block and sets an error message. tblItmsFilename
        /// must already have the Filename and Utility columns.
        /// </summary>
        public void Itmsfilewrite(ldclasslibrary loLdcommon, DataTable tblItmsdetails, string tcItmsversioncontrol, double tnAboveage, int tnIgnoreCashapprovedscrip, DateTime tdTransactiondate, DateTime tdPoadate, int tnIpaddress, string tcPathname, string tcExportdatafor, ref DataTable tblItmsFilename)
        {
            // The writers are declared outside the try so the catch block can still close
            // whichever of them were opened before a failure.
            StreamWriter loItmsMaintmc_file = null;
            StreamWriter loItmsUatstkminusmtrm_file = null; //EPO
            StreamWriter loItmsUatstkpremtrm_file = null; //EPO
            StreamWriter loStkmain_file = null;
            StreamWriter loStkminus_file = null; //EPO
            StreamWriter loStkpre_file = null; //EPO

            try
            {
                // The first three counters count lines in the current group's files and are reset
                // at each group change. The three mtrm counters count lines in the IP files and
                // run across all groups.
                long lnStkmainCount = 0;
                long lnStkminusCount = 0;
                long lnStkpreCount = 0;
                long lnItmsMainmtrmCount = 0;
                long lnItmsMinusmtrmCount = 0;
                long lnItmsPremtrmCount = 0;
                String lcMaintmc_file = string.Empty;
                string lcStkminusmtrm_file = string.Empty;
                string lcStkpremtrm_file = string.Empty;

                // For example, tcPathname "C:/out" and Assetmgt " AB " give
                // "C:/out/ItmsABMAINITMSddMMyy.dat", with the POA date in six-digit ddMMyy form.
                // Only the Assetmgt part changes between groups.
                lcMaintmc_file = tcPathname + @"/Itms" + Convert.ToString(tblItmsdetails.Rows[0]["Assetmgt"]).Trim() + "MAINITMS" + tdPoadate.ToString("ddMMyy") + ".dat";
                lcStkminusmtrm_file = tcPathname + @"/Itms" + Convert.ToString(tblItmsdetails.Rows[0]["Assetmgt"]).Trim() + "MINUSUAT" + tdPoadate.ToString("ddMMyy") + ".dat";
                lcStkpremtrm_file = tcPathname + @"/Itms" + Convert.ToString(tblItmsdetails.Rows[0]["Assetmgt"]).Trim() + "PREUAT" + tdPoadate.ToString("ddMMyy") + ".dat";

                DataRow tlDrtable = null;
                // Utility is 0 for main files and 1 for the minus and pre files. These rows are
                // added before any writer opens, so a failure while opening still leaves the names
                // in the list.
                tlDrtable = tblItmsFilename.NewRow();
                tlDrtable["Filename"] = lcMaintmc_file;
                tlDrtable["Utility"] = 0;
                tblItmsFilename.Rows.Add(tlDrtable);

                tlDrtable = tblItmsFilename.NewRow();
                tlDrtable["Filename"] = lcStkminusmtrm_file;
                tlDrtable["Utility"] = 1;
                tblItmsFilename.Rows.Add(tlDrtable);

                tlDrtable = tblItmsFilename.NewRow();
                tlDrtable["Filename"] = lcStkpremtrm_file;
                tlDrtable["Utility"] = 1;
                tblItmsFilename.Rows.Add(tlDrtable);

                string lcStkmain_file = string.Empty;
                string lcStkminus_file = string.Empty;
                string lcStkpre_file = string.Empty;
                // The IP file names carry no Assetmgt, so only one IP set exists per call, and it
                // receives lines from every group.
                if (tnIpaddress == 1)
                {
                    lcStkmain_file = tcPathname + @"/IPMAINSTK" + tdPoadate.ToString("ddMMyy") + ".dat";
                    lcStkminus_file = tcPathname + @"/IPMINUSSTK" + tdPoadate.ToString("ddMMyy") + ".dat";
                    lcStkpre_file = tcPathname + @"/IPPRESTK" + tdPoadate.ToString("ddMMyy") + ".dat";
                    tlDrtable = tblItmsFilename.NewRow();
                    tlDrtable["Filename"] = lcStkmain_file;
                    tlDrtable["Utility"] = 0;
                    tblItmsFilename.Rows.Add(tlDrtable);

                    tlDrtable = tblItmsFilename.NewRow();
                    tlDrtable["Filename"] = lcStkminus_file;
                    tlDrtable["Utility"] = 1;
                    tblItmsFilename.Rows.Add(tlDrtable);

                    tlDrtable = tblItmsFilename.NewRow();
                    tlDrtable["Filename"] = lcStkpre_file;
                    tlDrtable["Utility"] = 1;
                    tblItmsFilename.Rows.Add(tlDrtable);

                    // StreamWriter(path) creates the file or overwrites an existing one with the
                    // same name.
                    loStkmain_file = new StreamWriter(lcStkmain_file);
                    loStkminus_file = new StreamWriter(lcStkminus_file);
                    loStkpre_file = new StreamWriter(lcStkpre_file);
                }

                loItmsMaintmc_file = new StreamWriter(lcMaintmc_file);
                loItmsUatstkminusmtrm_file = new StreamWriter(lcStkminusmtrm_file);
                loItmsUatstkpremtrm_file = new StreamWriter(lcStkpremtrm_file);

                // lnCount is the total row count of the table, not the size of a group. It is
                // passed unchanged to every stats call.
                long lnCount = tblItmsdetails.Rows.Count;
                // The group key is compared untrimmed, while file names use the trimmed value.
                String lcAssetmgt = Convert.ToString(tblItmsdetails.Rows[0]["Assetmgt"]);

                for (int lnRow = 0; lnRow <= (tblItmsdetails.Rows.Count - 1); lnRow++)
                {
                    // On a group change, the finished group's files are closed first so that
                    // buffered text is flushed before FileInfo.Length and the last write time are
                    // read. Then their stats are logged, the counters are reset, and the new
                    // group's three writers are opened and listed.
                    if (lcAssetmgt != Convert.ToString(tblItmsdetails.Rows[lnRow]["Assetmgt"]))
                    {
                        if (loItmsMaintmc_file != null)
                        {
                            loItmsMaintmc_file.Close();
                        }
                        if (loItmsUatstkminusmtrm_file != null)
                        {
                            loItmsUatstkminusmtrm_file.Close(); //EPO
                        }
                        if (loItmsUatstkpremtrm_file != null)
                        {
                            loItmsUatstkpremtrm_file.Close(); //EPO
                        }
                        // Each stats call passes the path with the version tag appended, the
                        // table's row count and the line count written to that file.
                        loLdcommon.setUserImportFilesstat(DateTime.Now, "FRONT OFFICE", lcMaintmc_file + " " + tcItmsversioncontrol + "-", " ", " ", 0, lnCount, lnStkmainCount, new FileInfo(lcMaintmc_file).Length, File.GetLastWriteTime(lcMaintmc_file), 0, 0);
                        loLdcommon.setUserImportFilesstat(DateTime.Now, "FRONT OFFICE", lcStkminusmtrm_file + " " + tcItmsversioncontrol + "-", " ", " ", 0, lnCount, lnStkminusCount, new FileInfo(lcStkminusmtrm_file).Length, File.GetLastWriteTime(lcStkminusmtrm_file), 0, 0); //EPO
                        loLdcommon.setUserImportFilesstat(DateTime.Now, "FRONT OFFICE", lcStkpremtrm_file + " " + tcItmsversioncontrol + "-", " ", " ", 0, lnCount, lnStkpreCount, new FileInfo(lcStkpremtrm_file).Length, File.GetLastWriteTime(lcStkpremtrm_file), 0, 0); //EPO


                        lnStkmainCount = 0;
                        lnStkminusCount = 0;
                        lnStkpreCount = 0;
                        // The key is updated from the current row so this row and the following
                        // ones with the same value go to the new files.
                        lcAssetmgt = Convert.ToString(tblItmsdetails.Rows[lnRow]["Assetmgt"]);
                        lcMaintmc_file = tcPathname + @"/Itms" + Convert.ToString(tblItmsdetails.Rows[lnRow]["Assetmgt"]).Trim() + "MAINITMS" + tdPoadate.ToString("ddMMyy") + ".dat";
                        lcStkminusmtrm_file = tcPathname + @"/Itms" + Convert.ToString(tblItmsdetails.Rows[lnRow]["Assetmgt"]).Trim() + "MINUSUAT" + tdPoadate.ToString("ddMMyy") + ".dat";
                        lcStkpremtrm_file = tcPathname + @"/Itms" + Convert.ToString(tblItmsdetails.Rows[lnRow]["Assetmgt"]).Trim() + "PREUAT" + tdPoadate.ToString("ddMMyy") + ".dat";

                        loItmsMaintmc_file = new StreamWriter(lcMaintmc_file);
                        loItmsUatstkminusmtrm_file = new StreamWriter(lcStkminusmtrm_file);
                        loItmsUatstkpremtrm_file = new StreamWriter(lcStkpremtrm_file);

                        tlDrtable = tblItmsFilename.NewRow();
                        tlDrtable["Filename"] = lcMaintmc_file;
                        tlDrtable["Utility"] = 0;
                        tblItmsFilename.Rows.Add(tlDrtable);

                        tlDrtable = tblItmsFilename.NewRow();
                        tlDrtable["Filename"] = lcStkminusmtrm_file;
                        tlDrtable["Utility"] = 1;
                        tblItmsFilename.Rows.Add(tlDrtable);

                        tlDrtable = tblItmsFilename.NewRow();
                        tlDrtable["Filename"] = lcStkpremtrm_file;
                        tlDrtable["Utility"] = 1;
                        tblItmsFilename.Rows.Add(tlDrtable);
                    }

                    // Only rows with Itmsass 16 and a non-negative Balance are exported. Other
                    // rows still take part in group changes, so a group made only of such rows
                    // gets empty files and zero-count stats.
                    if (Convert.ToInt16(tblItmsdetails.Rows[lnRow]["Itmsass"]) == 16 && Convert.ToInt64(tblItmsdetails.Rows[lnRow]["Balance"]) >= 0)
                    {
                        // When tnIgnoreCashapprovedscrip is 1, only rows with Depo_flag 0 pass.
                        // When it is 0, all rows pass. Any other value lets no row through.
                        if ((Convert.ToInt16(tblItmsdetails.Rows[lnRow]["Depo_flag"]) == 0 && tnIgnoreCashapprovedscrip == 1) || tnIgnoreCashapprovedscrip == 0)
                        {
                            // Lines are written only when the trimmed version string equals
                            // "ItmsEPO_2901" exactly. With any other version, the files are still
                            // created and logged but stay empty.
                            if (tcItmsversioncontrol.Trim() == "ItmsEPO_2901")
                            {
                                double lnSecuritymargin = Convert.ToDouble(tblItmsdetails.Rows[lnRow]["Security_marginadditional"]);
                                double lnMargin;
                                if (Convert.ToInt32(tblItmsdetails.Rows[lnRow]["Ageing"]) >= tnAboveage && tnAboveage != 0)
                                {
                                    if (Convert.ToInt16(tblItmsdetails.Rows[lnRow]["Reglarflg"]) == 0)
                                    {
                                        lnMargin = Math.Round(5.4 - 5.39, 2);
                                    }
                                    else
                                    {
                                        lnMargin = Math.Round(1 - Convert.ToDouble(tblItmsdetails.Rows[lnRow]["Security_margin"]), 2);
                                    }
                                }
                                else
                                {
                                    lnMargin = Math.Round(1 - Convert.ToDouble(tblItmsdetails.Rows[lnRow]["Security_margin"]), 2);
                                }

                                // A main line is written when the floored Dpstk is non-zero, or
                                // MarketPrice is non-zero, or the floored Double1, Double2 and
                                // Double3 do not sum to zero. Values that cancel out, such as 4
                                // and -4, count as zero.
                                if ((Math.Floor(Convert.ToDouble(tblItmsdetails.Rows[lnRow]["Dpstk"])) != 0 || (Convert.ToDouble(tblItmsdetails.Rows[lnRow]["MarketPrice"]) != 0) || (Math.Floor(Convert.ToDouble(tblItmsdetails.Rows[lnRow]["Double1"])) + Math.Floor(Convert.ToDouble(tblItmsdetails.Rows[lnRow]["Double2"])) + Math.Floor(Convert.ToDouble(tblItmsdetails.Rows[lnRow]["Double3"])) != 0)))
                                {
                                    // Each main line has the fields Certno, Itmslocid, quantity,
                                    // MarketPrice and the transaction date as ddMMyy. The quantity
                                    // is floor(Double1) + floor(Dpstk) + floor(Double2), plus
                                    // floor(Double3) only when neither Flag1 nor Flag2 is 1. For
                                    // example, Double1 10.7, Dpstk 5, Double2 2.2 and Double3 3.9
                                    // give 10+5+2+3 = 20 with both flags 0, or 17 if Flag1 is 1.
                                    // The numbers are formatted with the current culture.
                                    loItmsMaintmc_file.WriteLine(tblItmsdetails.Rows[lnRow]["Certno"].ToString().Trim() + "," + Convert.ToString(tblItmsdetails.Rows[lnRow]["Itmslocid"]) + "," + Convert.ToString(Math.Floor(Convert.ToDouble(tblItmsdetails.Rows[lnRow]["Double1"])) + Math.Floor(Convert.ToDouble(tblItmsdetails.Rows[lnRow]["Dpstk"])) + Math.Floor(Convert.ToDouble(tblItmsdetails.Rows[lnRow]["Double2"])) + ((Convert.ToInt16(tblItmsdetails.Rows[lnRow]["Flag1"]) != 1 && Convert.ToInt16(tblItmsdetails.Rows[lnRow]["Flag2"]) != 1) ? Math.Floor(Convert.ToDouble(tblItmsdetails.Rows[lnRow]["Double3"])) : 0)) + "," + Convert.ToString(Convert.ToDouble(tblItmsdetails.Rows[lnRow]["MarketPrice"])) + "," + tdTransactiondate.ToString("ddMMyy"));
                                    lnStkmainCount = lnStkmainCount + 1;
                                    // The IP main file gets the same line as the per-group main
                                    // file, and its count is kept separately.
                                    if (tnIpaddress == 1)
                                    {
                                        loStkmain_file.WriteLine(tblItmsdetails.Rows[lnRow]["Certno"].ToString().Trim() + "," + Convert.ToString(tblItmsdetails.Rows[lnRow]["Itmslocid"]) + "," + Convert.ToString(Math.Floor(Convert.ToDouble(tblItmsdetails.Rows[lnRow]["Double1"])) + Math.Floor(Convert.ToDouble(tblItmsdetails.Rows[lnRow]["Dpstk"])) + Math.Floor(Convert.ToDouble(tblItmsdetails.Rows[lnRow]["Double2"])) + ((Convert.ToInt16(tblItmsdetails.Rows[lnRow]["Flag1"]) != 1 && Convert.ToInt16(tblItmsdetails.Rows[lnRow]["Flag2"]) != 1) ? Math.Floor(Convert.ToDouble(tblItmsdetails.Rows[lnRow]["Double3"])) : 0)) + "," + Convert.ToString(Convert.ToDouble(tblItmsdetails.Rows[lnRow]["MarketPrice"])) + "," + tdTransactiondate.ToString("ddMMyy")); //EPO
                                        lnItmsMainmtrmCount = lnItmsMainmtrmCount + 1;
                                    }
                                }
                                // Math.Floor rounds toward negative infinity, so a Double4 of -2.5
                                // writes -3, while 0.4 floors to 0 and is skipped. The minus line
                                // has the fields Certno, Itmslocid, floor(Double4),
                                // floor(Double1rep) and the transaction date.
                                if (Math.Floor(Convert.ToDouble(tblItmsdetails.Rows[lnRow]["Double4"])) != 0)
                                {
                                    loItmsUatstkminusmtrm_file.WriteLine(tblItmsdetails.Rows[lnRow]["Certno"].ToString().Trim() + "," + Convert.ToString(tblItmsdetails.Rows[lnRow]["Itmslocid"]) + "," + Math.Floor(Convert.ToDouble(tblItmsdetails.Rows[lnRow]["Double4"])).ToString() + "," + Math.Floor(Convert.ToDouble(tblItmsdetails.Rows[lnRow]["Double1rep"])).ToString() + "," + tdTransactiondate.ToString("ddMMyy"));
                                    lnStkminusCount = lnStkminusCount + 1;
                                    if (tnIpaddress == 1)
                                    {
                                        loStkminus_file.WriteLine(tblItmsdetails.Rows[lnRow]["Certno"].ToString().Trim() + "," + Convert.ToString(tblItmsdetails.Rows[lnRow]["Itmslocid"]) + "," + Math.Floor(Convert.ToDouble(tblItmsdetails.Rows[lnRow]["Double4"])).ToString() + "," + Math.Floor(Convert.ToDouble(tblItmsdetails.Rows[lnRow]["Double1rep"])).ToString() + "," + tdTransactiondate.ToString("ddMMyy")); //EPO
                                        lnItmsMinusmtrmCount = lnItmsMinusmtrmCount + 1;
                                    }
                                }
                                // The pre file takes rows whose floored Double2 is non-zero. Its
                                // lines have four fields: Certno, Itmslocid, floor(Double2) and
                                // the date.
                                if (Math.Floor(Convert.ToDouble(tblItmsdetails.Rows[lnRow]["Double2"])) != 0)
                                {
                                    loItmsUatstkpremtrm_file.WriteLine(tblItmsdetails.Rows[lnRow]["Certno"].ToString().Trim() + "," + Convert.ToString(tblItmsdetails.Rows[lnRow]["Itmslocid"]) + "," + Math.Floor(Convert.ToDouble(tblItmsdetails.Rows[lnRow]["Double2"])).ToString() + "," + tdTransactiondate.ToString("ddMMyy"));
                                    lnStkpreCount = lnStkpreCount + 1;
                                    if (tnIpaddress == 1)
                                    {
                                        loStkpre_file.WriteLine(tblItmsdetails.Rows[lnRow]["Certno"].ToString().Trim() + "," + Convert.ToString(tblItmsdetails.Rows[lnRow]["Itmslocid"]) + "," + Math.Floor(Convert.ToDouble(tblItmsdetails.Rows[lnRow]["Double2"])).ToString() + "," + tdTransactiondate.ToString("ddMMyy")); //EPO
                                        lnItmsPremtrmCount = lnItmsPremtrmCount + 1;
                                    }
                                }
                            }
                        }
                    }
                }

                // Closing here flushes the last group's files and the IP files, so the stats calls
                // below read their final sizes.
                if (loItmsMaintmc_file != null)
                {
                    loItmsMaintmc_file.Close();
                }
                if (loStkmain_file != null)
                {
                    loStkmain_file.Close(); //EPO
                }

                if (loItmsUatstkminusmtrm_file != null)
                {
                    loItmsUatstkminusmtrm_file.Close(); //EPO
                }

                if (loStkminus_file != null)
                {
                    loStkminus_file.Close(); //EPO
                }

                if (loItmsUatstkpremtrm_file != null)
                {
                    loItmsUatstkpremtrm_file.Close(); //EPO
                }
                if (loStkpre_file != null)
                {
                    loStkpre_file.Close(); //EPO
                }
                // The last group is never logged inside the loop, because logging there happens
                // only on a key change. Its three files are logged here.
                loLdcommon.setUserImportFilesstat(DateTime.Now, "FRONT OFFICE", lcMaintmc_file + " " + tcItmsversioncontrol + "-", " ", " ", 0, lnCount, lnStkmainCount, new FileInfo(lcMaintmc_file).Length, File.GetLastWriteTime(lcMaintmc_file), 0, 0); //EPO
                loLdcommon.setUserImportFilesstat(DateTime.Now, "FRONT OFFICE", lcStkminusmtrm_file + " " + tcItmsversioncontrol + "-", " ", " ", 0, lnCount, lnStkminusCount, new FileInfo(lcStkminusmtrm_file).Length, File.GetLastWriteTime(lcStkminusmtrm_file), 0, 0); //EPO
                loLdcommon.setUserImportFilesstat(DateTime.Now, "FRONT OFFICE", lcStkpremtrm_file + " " + tcItmsversioncontrol + "-", " ", " ", 0, lnCount, lnStkpreCount, new FileInfo(lcStkpremtrm_file).Length, File.GetLastWriteTime(lcStkpremtrm_file), 0, 0); //EPO

                //EPO
                if (tnIpaddress == 1)
                {
                    // The IP files are logged with the cumulative counts gathered across all
                    // groups.
                    loLdcommon.setUserImportFilesstat(DateTime.Now, "FRONT OFFICE", lcStkmain_file + " " + tcItmsversioncontrol + "-", " ", " ", 0, lnCount, lnItmsMainmtrmCount, new FileInfo(lcStkmain_file).Length, File.GetLastWriteTime(lcStkmain_file), 0, 0);
                    loLdcommon.setUserImportFilesstat(DateTime.Now, "FRONT OFFICE", lcStkminus_file + " " + tcItmsversioncontrol + "-", " ", " ", 0, lnCount, lnItmsMinusmtrmCount, new FileInfo(lcStkminus_file).Length, File.GetLastWriteTime(lcStkminus_file), 0, 0);
                    loLdcommon.setUserImportFilesstat(DateTime.Now, "FRONT OFFICE", lcStkpre_file + " " + tcItmsversioncontrol + "-", " ", " ", 0, lnCount, lnItmsPremtrmCount, new FileInfo(lcStkpre_file).Length, File.GetLastWriteTime(lcStkpre_file), 0, 0);
                }
                // Dispose after Close has no further effect on a StreamWriter. Setting the
                // references to null leaves nothing open for later code in the method.
                loItmsMaintmc_file?.Dispose();
                loStkmain_file?.Dispose();
                loItmsUatstkminusmtrm_file?.Dispose();
                loStkminus_file?.Dispose();
                loItmsUatstkpremtrm_file?.Dispose();
                loStkpre_file?.Dispose();
                loItmsMaintmc_file = null;
                loStkmain_file = null;
                loItmsUatstkminusmtrm_file = null;
                loStkminus_file = null;
                loItmsUatstkpremtrm_file = null;
                loStkpre_file = null;
                tblItmsdetails = null;
                // A message that already begins with "Data" is left for the caller to see. Any
                // other message is replaced with the success text.
                if (!loLdcommon.gcErrormessage.StartsWith("Data"))
                {
                    loLdcommon.gcErrormessage = "NO ERROR!";
                    return;
                }
            }
            catch (Exception ex)
            {
                string tcErrorPara = string.Empty;
                // Takes the text after the first "line " in the stack trace for the error message.
                // It is left empty when the trace has no digit, or when its first digit is at the
                // very start.
                tcErrorPara = System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, @"(\d+)") == true ? (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, @"(\d+)").Index) > 0 ? ex.StackTrace.Substring(ex.StackTrace.IndexOf("line ", 0) + 5) : "" : "";
                // The writers are closed before the message is built, so any lines already written
                // are flushed. Files created before the failure remain on disk and stay listed in
                // tblItmsFilename.
                if (loItmsMaintmc_file != null)
                {
                    loItmsMaintmc_file.Close();
                }
                if (loStkmain_file != null)
                {
                    loStkmain_file.Close(); //EPO
                }
                if (loItmsUatstkminusmtrm_file != null)
                {
                    loItmsUatstkminusmtrm_file.Close(); //EPO
                }
                if (loStkminus_file != null)
                {
                    loStkminus_file.Close(); //EPO
                }
                if (loItmsUatstkpremtrm_file != null)
                {
                    loItmsUatstkpremtrm_file.Close(); //EPO
                }
                if (loStkpre_file != null)
                {
                    loStkpre_file.Close(); //EPO
                }

                loItmsMaintmc_file?.Dispose();
                loStkmain_file?.Dispose();
                loItmsUatstkminusmtrm_file?.Dispose();
                loStkminus_file?.Dispose();
                loItmsUatstkpremtrm_file?.Dispose();
                loStkpre_file?.Dispose();


                // The message combines the exception text, the current method name from
                // reflection, and the extracted line text.
                loLdcommon.gcErrormessage = "Error while exporting!" + ex.Message + Environment.NewLine + "Error in function: " + System.Reflection.MethodBase.GetCurrentMethod().Name + @" at line " + tcErrorPara;
                loLdcommon.WriteToErrorLog("Export Order File", ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, " ", "");

                // The connection held by loLdcommon is closed if it is open, so later callers find
                // it closed after a failed export.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
            }
        }
    }
}
