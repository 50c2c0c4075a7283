/*
 * Builds two text files of per-customer amounts from a margin XML file, keeping only the accounts
 * found in RPSTPDETAIL, and records import statistics for each file. The method checks the
 * connection, the process bitness and its inputs, loads the margin rows, and queries the distinct
 * account numbers. It then writes the first file with formula type 1 or 3, and the second file
 * from either the safety property value (type 1) or a computed stock value (any other type). The
 * shared loLdcommon object carries the connection, the adapter and the result message, and every
 * call disposes its adapter and connection at the end.
 */
using System;
using System.Data;
using System.IO;
using Oracle.ManagedDataAccess.Client;
using System.Text.RegularExpressions;
using System.Reflection;


namespace riskdetails
{
    public partial class riskinfo : BLL.BllDisposable
    {

        /// <summary>
        /// On success tblFilename holds the configuration rows plus one row per written file, and
        /// gcErrormessage holds a completion message. On any early exit or exception tblFilename is
        /// null and gcErrormessage holds the reason, so callers should test the output for null.
        /// </summary>
        public void Symphonydirectdeposit(string tcFirmfilter, string tcFilepath, out DataTable tblFilename, Ldcommon.ldclasslibrary loLdcommon,
                                         string tcMarginfile, string tcDirectdepositfile, string tcVersioncontrol, DateTime tdTransactiondate,
                                         string tcMfstockfile, string tcFormulatype)
        {
            tblFilename = new DataTable();
            StreamWriter sw = null;
            string query = string.Empty;
            try
            {
                
                // The connection must already be open when the method is called, because nothing
                // here opens it.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    #region
                    loLdcommon.gcErrormessage = "Connection String attribute(s) incorrect.";
                    if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                    tblFilename = null;
                    return;
                    #endregion
                }
                // Rejects a 32-bit process running on a 64-bit operating system and stores a
                // Thai-language message.
                if (System.Environment.Is64BitOperatingSystem && !System.Environment.Is64BitProcess)
                {
                    #region
                    loLdcommon.gcErrormessage = "ระบบงานไม่รองรับการเรียกใช้ในแบบ x86";
                    if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                    tblFilename = null;
                    return;
                    #endregion
                }

                // Only the first output file name is checked here. A null or empty tcMfstockfile
                // is not caught until the second file is built.
                if (string.IsNullOrEmpty(tcDirectdepositfile))
                {
                    #region
                    loLdcommon.gcErrormessage = "ไม่ได้ระบุชื่อไฟล์ที่จะนำเข้า";
                    tblFilename = null;
                    if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                    return;
                    #endregion
                }


                DataTable tblMarginfile = new DataTable();
                // The XML rows must supply CACCNO, CUST_CODE and the numeric columns read below. A
                // DBNull or non-numeric value in any of them throws inside the loops and ends in
                // the catch block.
                tblMarginfile.ReadXml(tcMarginfile);
                if (tblMarginfile.Rows.Count == 0)
                {
                    #region
                    loLdcommon.gcErrormessage = "Invalid margin information file.";
                    tblFilename = null;
                    if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                    if (tblMarginfile != null) { tblMarginfile.Dispose(); tblMarginfile = null; }
                    if (tblFilename != null) { tblFilename.Dispose(); tblFilename = null; }
                    return;
                    #endregion
                }

                string query2 = "\nFROM " + tcFirmfilter.Replace("OTHERS.", "X2.") + "RPSTPDETAIL ";

                DataTable rs_Count = new DataTable();
                query += "\nSELECT COUNT(*) AS NCOUNT";
                query = query + " " + query2;
                loLdcommon.moDataadapter = new OracleDataAdapter(query, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(rs_Count);
                long lnCount = Convert.ToInt64(rs_Count.Rows[0]["NCOUNT"]);

                DataTable rs_RPSTPDETAIL = new DataTable();
                // The firm filter is a schema prefix in which "OTHERS." is replaced by "X1.",
                // giving the set of accounts whose margin rows may be written.
                string query3 = "\nFROM " + tcFirmfilter.Replace("OTHERS.", "X1.") + "RPSTPDETAIL ";
                query = "\nSELECT DISTINCT CACCNO" + query3 + "\nORDER BY CACCNO";

                loLdcommon.moDataadapter = new OracleDataAdapter(query, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(rs_RPSTPDETAIL);
                if (rs_RPSTPDETAIL.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "ไม่พบข้อมูลใน RPSTPDETAIL";
                    if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                    tblFilename = null;
                    if (rs_RPSTPDETAIL != null) { rs_RPSTPDETAIL.Dispose(); rs_RPSTPDETAIL = null; }
                    if (tblFilename != null) { tblFilename.Dispose(); tblFilename = null; }
                    if (rs_Count != null) { rs_Count.Dispose(); rs_Count = null; }
                    if (tblMarginfile != null) { tblMarginfile.Dispose(); tblMarginfile = null; }
                    return;
                }

                // Rows.Find below needs a primary key. Without this line every lookup would throw
                // instead of testing membership.
                rs_RPSTPDETAIL.PrimaryKey = new DataColumn[] { rs_RPSTPDETAIL.Columns["CACCNO"] };

                string tcFilepath2;
                // A blank or whitespace path falls back to the system temp folder. A null
                // tcFilepath throws here and is handled by the catch block.
                if (tcFilepath.Trim() == "")
                    tcFilepath2 = Path.GetTempPath();
                else
                    tcFilepath2 = tcFilepath.Trim();
                if (!Directory.Exists(tcFilepath2))
                    if (!loLdcommon.Createdirectory(tcFilepath2))
                    {
                        tblFilename = null;
                        return;
                    }
                // The path is joined with a backslash after a fixed prefix text is removed from
                // the file name. The same joining is used for the second file.
                string tcPath = tcFilepath2 + @"\" + tcDirectdepositfile.Replace("ไฟล์ภาษี ", "");
                query = @"SELECT name,datafield_value AS code,datafield_desc AS description,title AS title_final FROM directdeposit_config
                          WHERE type='file' AND NAME='รายละเอียดการตั้งหนี้' AND datafield_desc='1. DISPAYSTIPSEQ' ";

                loLdcommon.moDataadapter = new OracleDataAdapter(query, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(tblFilename);
                // The file rows carry their path and count beside the configuration columns.
                tblFilename.Columns.Add("Ph_Path", typeof(string));
                tblFilename.Columns.Add("Ph_Count", typeof(int));
                DataRow drFilename = tblFilename.NewRow();
                drFilename["Ph_Path"] = tcPath;
                drFilename["Ph_Count"] = 0;
                tblFilename.Rows.Add(drFilename);
                // StreamWriter truncates any existing file at this path.
                sw = new StreamWriter(tcPath);

                long li_nline = 0; long li_sline = 0;

                #region ข้อมูลส่วนต่างของเงินล่วงหน้า
                // li_nline counts every margin row read, and li_sline counts only the lines
                // written. Both go into the statistics call.
                for (int i = 0; i <= tblMarginfile.Rows.Count - 1; i++)
                {
                    li_nline += 1;
                    if (rs_RPSTPDETAIL.Rows.Find(tblMarginfile.Rows[i]["CACCNO"]) != null)
                    {
                        // "1. DISPAYSTIPSEQ" maps to "1", "3. MFSTOCK" maps to "3", and anything
                        // else maps to "2". Type "2" falls into default, so the first file is
                        // created but left empty.
                        string lcType = tcFormulatype.Trim() == "1. DISPAYSTIPSEQ" ? "1" : tcFormulatype.Trim() == "3. MFSTOCK" ? "3" : "2";
                        switch (lcType)
                        {
                            case "1":
                                if ((Convert.ToDouble(tblMarginfile.Rows[i]["MARGIN_AMT"]) - Convert.ToDouble(tblMarginfile.Rows[i]["DEPOSITANDDEBENTURE_VALUE"])) != 0)
                                {
                                    // MARGIN_AMT 1000 with DEPOSITANDDEBENTURE_VALUE 400 gives
                                    // (1000 - 400) * -1 = -600 and writes "C001D-600,". The number
                                    // is formatted with the current culture.
                                    sw.WriteLine(Convert.ToString(tblMarginfile.Rows[i]["CUST_CODE"]).Trim() + "D" + Convert.ToString((Convert.ToDouble(tblMarginfile.Rows[i]["MARGIN_AMT"]) - Convert.ToDouble(tblMarginfile.Rows[i]["DEPOSITANDDEBENTURE_VALUE"])) * -1) + ",");
                                    li_sline += 1;
                                }
                                break;
                            case "3":
                                if ((Convert.ToDouble(tblMarginfile.Rows[i]["TOTAL_VALUE"]) + Convert.ToDouble(tblMarginfile.Rows[i]["TOTAL_ASSET"]) != 0))
                                {
                                    // TOTAL_VALUE 300 plus TOTAL_ASSET 200 gives -500, written as
                                    // "C001D-500,". Rows whose sum is zero are skipped.
                                    sw.WriteLine(Convert.ToString(tblMarginfile.Rows[i]["CUST_CODE"]).Trim() + "D" + Convert.ToString((Convert.ToDouble(tblMarginfile.Rows[i]["TOTAL_VALUE"]) + Convert.ToDouble(tblMarginfile.Rows[i]["TOTAL_ASSET"])) * -1) + ",");
                                    li_sline += 1;
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }
                #endregion

                // The writer is closed before FileInfo reads the length, so the recorded size
                // includes all flushed lines.
                if (sw != null) sw.Close();
                loLdcommon.setUserImportFilesstat(tdTransactiondate,
                        "RISKCUSTRPSTPDETAIL", tcPath, "", "",
                        0, li_nline, li_sline,
                        (new FileInfo(tcPath)).Length, File.GetLastWriteTime(tcPath), 0, 0);
                // Both branches write to the tcMfstockfile path and record it as RISKCUSTMFSTOCK.
                // Only the line format and the amount differ.
                if (tcFormulatype.Trim() == "1. DISPAYSTIPSEQ")
                {
                    tcPath = tcFilepath2 + @"\" + tcMfstockfile.Replace("ไฟล์ภาษี ", "");
                    drFilename = tblFilename.NewRow();
                    drFilename["Ph_Path"] = tcPath;
                    drFilename["Ph_Count"] = 0;
                    tblFilename.Rows.Add(drFilename);
                    sw = new StreamWriter(tcPath);
                    li_nline = 0; li_sline = 0;
                    for (int i = 0; i <= tblMarginfile.Rows.Count - 1; i++)
                    {
                        li_nline += 1;
                        if (rs_RPSTPDETAIL.Rows.Find(tblMarginfile.Rows[i]["CACCNO"]) != null)
                        {
                            if (Convert.ToDouble(tblMarginfile.Rows[i]["SAFTYROPERTYVALUE"]) != 0)
                            {
                                // A SAFTYROPERTYVALUE of 250 writes "C001,250D". Zero values are
                                // skipped, while negative values are still written.
                                sw.WriteLine(Convert.ToString(tblMarginfile.Rows[i]["CUST_CODE"]).Trim() + "," + Convert.ToString(Convert.ToDouble(tblMarginfile.Rows[i]["SAFTYROPERTYVALUE"])) + "D");
                                li_sline += 1;
                            }
                        }
                    }

                    if (sw != null) sw.Close();
                    loLdcommon.setUserImportFilesstat(tdTransactiondate,
                        "RISKCUSTMFSTOCK", tcPath, "", "",
                        0, li_nline, li_sline,
                        (new FileInfo(tcPath)).Length, File.GetLastWriteTime(tcPath), 0, 0);
                }
                else
                {
                    tcPath = tcFilepath2 + @"\" + tcMfstockfile.Replace("ไฟล์ภาษี ", "");
                    drFilename = tblFilename.NewRow();
                    drFilename["Ph_Path"] = tcPath;
                    drFilename["Ph_Count"] = 0;
                    tblFilename.Rows.Add(drFilename);
                    sw = new StreamWriter(tcPath);
                    li_nline = 0; li_sline = 0;
                    #region
                    for (int i = 0; i <= tblMarginfile.Rows.Count - 1; i++)
                    {
                        li_nline += 1;
                        if (rs_RPSTPDETAIL.Rows.Find(tblMarginfile.Rows[i]["CACCNO"]) != null)
                        {
                            // TOTAL_VALUE 1000 with TOTAL_COST 1200 gives (1000 - 1200) * -1 =
                            // 200.
                            double valuestock = (Convert.ToDouble(tblMarginfile.Rows[i]["TOTAL_VALUE"]) - Convert.ToDouble(tblMarginfile.Rows[i]["TOTAL_COST"])) * -1;
                            if (Convert.ToInt16(tblMarginfile.Rows[i]["MORTGAGE"]) == 0)
                            {
                                // With no mortgage, a negative value is kept. A value no larger
                                // than MARGIN_VALUE is doubled, for example 200 with a margin of
                                // 500 becomes 400. A larger value gets MARGIN_VALUE added, so 200
                                // with a margin of 150 becomes 350.
                                valuestock = valuestock < 0 ? valuestock : valuestock <= Convert.ToDouble(tblMarginfile.Rows[i]["MARGIN_VALUE"]) ? valuestock * 2 : valuestock + Convert.ToDouble(tblMarginfile.Rows[i]["MARGIN_VALUE"]);
                            }
                            else
                            {
                                valuestock += Convert.ToDouble(tblMarginfile.Rows[i]["MARGIN_VALUE"]);
                            }

                            // A negative TOTAL_VALUE is added on top, which lowers the amount
                            // further.
                            if (Convert.ToDouble(tblMarginfile.Rows[i]["TOTAL_VALUE"]) < 0)
                            {
                                valuestock += Convert.ToDouble(tblMarginfile.Rows[i]["TOTAL_VALUE"]);
                            }
                            valuestock = Math.Round(valuestock, 2);

                            // After rounding to two decimals, only positive amounts are written,
                            // as "C001,400".
                            if (valuestock > 0)
                            {
                                sw.WriteLine(Convert.ToString(tblMarginfile.Rows[i]["CUST_CODE"]).Trim() + "," + Convert.ToString(valuestock));
                                li_sline += 1;
                            }
                        }
                    }
                    #endregion
                    if (sw != null) sw.Close();
                    loLdcommon.setUserImportFilesstat(tdTransactiondate,
                       "RISKCUSTMFSTOCK", tcPath, "", "",
                       0, li_nline, li_sline,
                       (new FileInfo(tcPath)).Length, File.GetLastWriteTime(tcPath), 0, 0);
                }

                // Both writers were already closed in their branches, so this Dispose releases
                // nothing more.
                if (sw != null) sw.Dispose();
                sw = null;
                
                if (rs_RPSTPDETAIL != null) rs_RPSTPDETAIL.Dispose();
                rs_RPSTPDETAIL = null;
                if (rs_Count != null) rs_Count.Dispose();
                rs_Count = null;
                drFilename = null;

                if (tblMarginfile != null) tblMarginfile.Dispose(); tblMarginfile = null;
                // The success text goes into the same field used for errors, so callers tell the
                // two apart by whether tblFilename is null.
                loLdcommon.gcErrormessage = "นำข้อมูลเข้าระบบเอกสารเสร็จ .";
                if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                return;
            }
            catch (Exception e)
            {
                int li_sline = 0;
                // The line number is taken only when the stack trace matches the pattern at a
                // position past its start. It is read from the text after the first ":line "
                // marker; otherwise it stays 0.
                if (Regex.IsMatch(e.StackTrace, @"...\..cs"))
                {
                    if (Regex.Match(e.StackTrace, @"...\..cs").Index > 0)
                        li_sline = Convert.ToInt32(e.StackTrace.Substring(e.StackTrace.IndexOf(@":line ", 0) + 6));
                }
                if (sw != null) sw.Close();
                if (sw != null) sw.Dispose();
                sw = null;
                // Returning null here matches the early exits, even though rows may already have
                // been added.
                tblFilename = null;
                loLdcommon.gcErrormessage = "Error in src [SlipLibrary13] - Method[Notsymphonydirectdeposit] :"
                  + e.Message + Environment.NewLine + "On Class[" + MethodBase.GetCurrentMethod().Name + "] at line: " + li_sline.ToString();

                // query holds the last SQL assigned before the failure, which identifies the
                // failing step in the log. The formula type is appended to it.
                loLdcommon.WriteToErrorLog("slip", e.StackTrace, loLdcommon.gcErrormessage, tcFirmfilter, "", query + " \n รหัสวิธีคำนวณ " + tcFormulatype);
                if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                return;
            }
            finally
            {
                // Runs after every return, including the early ones. The connection is disposed
                // and set to null on the shared object, so the caller must supply a new open
                // gcConn before calling again.
                loLdcommon.moDataadapter?.Dispose(); loLdcommon.moDataadapter = null;
                loLdcommon.gcConn?.Dispose(); loLdcommon.gcConn = null;
            }
        }
    }
}
