/*
 * Builds direct-deposit export files for the firms picked by a filter, by matching rows of an XML
 * margin file against segregation records read from Oracle. Each public method checks the
 * connection, process bitness and output name, then loads the margin XML into a DataTable. It
 * looks up which firms have a qualifying segregation record and writes one text line for each
 * matching margin row whose CLEARING_ORG is 0. Odindirectdeposit writes two files for formula type
 * CEG, a plain one and a repledge one scaled by tnRepledgevar, while Greekdirectdeposit writes one
 * file for SSEG_MTM. Results come back through the out table of file names and through
 * loLdcommon.gcErrormessage, which holds "Success" or the error text. On every exit the finally
 * block disposes loLdcommon's adapter and connection and sets them to null, so each call needs its
 * own open connection.
 */
using System;
using System.Data;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;

#pragma warning disable CA1416
namespace riskdetails
{
    public partial class riskinfo : BLL.BllDisposable
    {
        /// <summary>
        /// Returns a table of written file paths in tblFilename, or null when a check fails or an
        /// exception is caught; the caller reads loLdcommon.gcErrormessage to tell which.
        /// tcFirmfilter must start with a comparison that can follow FIRM_ID directly, with "{"
        /// standing for "&lt;&gt;", so "{'F1'" gives FIRM_ID&lt;&gt;'F1'.
        /// </summary>
        public void Odindirectdeposit(string tcFirmfilter, string tcFilepath, out DataTable tblFilename, Ldcommon.ldclasslibrary loLdcommon,string tcMarginfile, string tcDirectdepositfile, string tcFormulatype, DateTime tdTransactiondate, double tnRepledgevar)
        {
            // Assigned first so the out parameter is set on every path, including the early
            // returns that later replace it with null.
            tblFilename = new DataTable();
            StreamWriter file1 = null;
            var lcSqlcommand = string.Empty;

            try
            {
                // An unopened connection ends the call here, but the finally block still disposes
                // it and clears gcConn.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    #region Connection is closed
                    //ErrorNumber.vb 1 Connection Closed
                    /*MgrConn (8)  */
                    loLdcommon.gcErrormessage = "Connection Closed";
                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    tblFilename = null;
                    return;
                    #endregion
                }

                // Only a 32-bit process on a 64-bit OS is refused; on a 32-bit OS the call goes
                // on.
                if (Environment.Is64BitOperatingSystem)
                {

                    if (!(Environment.Is64BitProcess))
                    {
                        #region Process is x86

                        loLdcommon.gcErrormessage = "Running x86 please run Service x64";
                        if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                        tblFilename = null;
                        return;
                        #endregion
                    }

                }

                // The direct-deposit file name is the only input checked here; the margin path and
                // filter are used as given.
                if (string.IsNullOrEmpty(tcDirectdepositfile))
                {
                    loLdcommon.gcErrormessage = "File Name Required!Invalid Input Parameter";
                    tblFilename = null;

                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    //ErrorHelpNumber.cs 1112092 File Name Required!Invalid Input Parameter
                    //MgrConn (23) 1112092
                    return;
                }


                DataTable tblMarginfile = new DataTable();

                // The XML file must carry its own schema or inferable columns: REP_FIRM_ID,
                // FIRM_ID, CLEARING_ORG and CD_EXCESS_OR_SHORTFALL are read below.
                tblMarginfile.ReadXml(tcMarginfile);

                // The first matching row is enough, so rownum=1 limits the query to a single row.
                var strSql = string.Concat("  where FIRM_ID ", tcFirmfilter.Replace("{", "<>"), " AND rownum=1");
                DataTable tblPRovider = new DataTable();
                lcSqlcommand = string.Concat(lcSqlcommand, "Select PROVIDER from ");
                // The table name is the margin file's name without folder or extension, so
                // "C:\in\MARGIN_X.xml" queries table MARGIN_X.
                lcSqlcommand = lcSqlcommand + Path.GetFileNameWithoutExtension(tcMarginfile) + strSql;
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlcommand, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(tblPRovider);

                // If the query returns no row, Rows[0] throws and the catch block records the
                // error, so a firm with no row in the margin table stops the whole export.
                short lnProviderCode = Convert.ToInt16(tblPRovider.Rows[0]["PROVIDER"]);

                DataTable tblFirmdirectdepositlog = new DataTable();
                // With no space after FIRM_ID, the filter text supplies the operator, e.g. "='F1'"
                // gives "WHERE FIRM_ID='F1' AND ...". Only records where a firm is its own
                // REP_FIRM_ID are kept.
                var lcSqlwhere = "WHERE FIRM_ID" + tcFirmfilter.Replace("{", "<>") + " AND SEGREGATION_TYPE='4' AND SEGREGATION_SUBTYPE='2' AND REP_FIRM_ID=FIRM_ID";
                lcSqlcommand = "SELECT DISTINCT REP_FIRM_ID,  SEGREGATION_AMOUNT AS AMOUNT FROM LFSEG_SEGGREGATION ";
                lcSqlcommand = lcSqlcommand + lcSqlwhere;

                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlcommand, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(tblFirmdirectdepositlog);

                if (tblFirmdirectdepositlog.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "No Direct Deposit Account!Verify LFSEG_MONEY_ACCT";
                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    tblFilename = null;
                    return;
                }
                // The key makes Rows.Find below a lookup by REP_FIRM_ID. Because DISTINCT runs
                // over both columns, a firm with two different amounts yields two rows, and
                // setting the key then throws into the catch block.
                tblFirmdirectdepositlog.PrimaryKey = new DataColumn[] { tblFirmdirectdepositlog.Columns["REP_FIRM_ID"] };



                //// i.e., set file path for generating file. 
                string lcFilepath;
                /* this will try to create or check if directory exist*/
                if (tcFilepath.Trim() == "") { lcFilepath = Path.GetTempPath(); } else { lcFilepath = tcFilepath.Trim(); }
                // A blank tcFilepath falls back to the system temp folder. If creating a missing
                // folder fails, the method returns null without setting gcErrormessage itself.
                if (!(Directory.Exists(lcFilepath)))
                {
                    if (!(loLdcommon.Createdirectory(lcFilepath)))
                    {
                        tblFilename = null;
                        return;
                    }
                }

                // The folder and name are joined with a backslash, e.g. "D:\out" and "dd.txt" give
                // "D:\out\dd.txt".
                var lcFilename = lcFilepath + @"\" + tcDirectdepositfile;
                // Filling from DUAL gives tblFilename its FILENAME and NROWS columns. It also adds
                // the single DUAL row (NULL name, 0 rows), which stays ahead of the rows added
                // below.
                lcSqlcommand = "SELECT ''";
                lcSqlcommand = lcSqlcommand + " AS FILENAME";
                lcSqlcommand = lcSqlcommand + ", 0 AS NROWS";
                lcSqlcommand = lcSqlcommand + " FROM DUAL";

                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlcommand, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(tblFilename);

                // NROWS is stored as 0 and never updated; the real counts go only to
                // setUserImportFilesstat.
                DataRow dr = tblFilename.NewRow();
                dr["FILENAME"] = lcFilename;
                dr["NROWS"] = 0;
                tblFilename.Rows.Add(dr);

                // StreamWriter creates the file or overwrites an existing one with the same name.
                file1 = new StreamWriter(lcFilename);

                Int64 lnReccount = 0;
                Int64 lnFilecount = 0;

                // lnReccount counts every margin row read, and lnFilecount counts only lines
                // written. For example, 5 margin rows with 3 matching give 5 and 3.
                for (int i = 0; i <= tblMarginfile.Rows.Count - 1; i++)
                {

                    lnReccount = lnReccount + 1;
                    // Margin rows whose REP_FIRM_ID has no segregation record are skipped but
                    // still counted in lnReccount.
                    var loFirmdirectdepositRow = tblFirmdirectdepositlog.Rows.Find(tblMarginfile.Rows[i]["REP_FIRM_ID"]);

                    if (!(loFirmdirectdepositRow == null))
                    {

                        // Any other formula type, or a margin table without
                        // CD_EXCESS_OR_SHORTFALL, still leaves an empty file that is logged with a
                        // line count of 0.
                        if (tcFormulatype.Trim() == "CEG")
                        {
                            if (tblMarginfile.Columns.Contains("CD_EXCESS_OR_SHORTFALL"))
                            {
                                // Each written line is FIRM_ID, a semicolon and the
                                // excess/shortfall value formatted in the current culture, e.g.
                                // "F1;1250.5".
                                if (Convert.ToInt32(tblMarginfile.Rows[i]["CLEARING_ORG"]) == 0)
                                {
                                    file1.WriteLine(Convert.ToString(tblMarginfile.Rows[i]["FIRM_ID"]) + ";" + Convert.ToString(Convert.ToDouble(tblMarginfile.Rows[i]["CD_EXCESS_OR_SHORTFALL"])));
                                    lnFilecount = lnFilecount + 1;
                                }
                            }
                        }


                    }
                }

                // The writer is closed before the stats call so buffered text is on disk and
                // FileInfo.Length reports the real size.
                if (!(file1 == null)) { file1.Close(); }
                loLdcommon.setUserImportFilesstat(tdTransactiondate, "0", lcFilename, "", "", 0, lnReccount, lnFilecount,
                new FileInfo(lcFilename).Length, File.GetLastWriteTime(lcFilename), 0, 0);

                // The second file has the same name with "repledge_" in front, in the same folder,
                // e.g. "D:\out\repledge_dd.txt".
                lcFilename = lcFilepath + @"\repledge_";
                lcFilename = lcFilename + tcDirectdepositfile;


                dr = tblFilename.NewRow();
                dr["FILENAME"] = lcFilename;
                dr["NROWS"] = 0;
                tblFilename.Rows.Add(dr);

                file1 = new StreamWriter(lcFilename);

                lnReccount = 0;
                lnFilecount = 0;

                // The second pass rereads the same margin rows with fresh counters and the same
                // firm and CLEARING_ORG rules as the first file.
                for (int i = 0; i <= tblMarginfile.Rows.Count - 1; i++)
                {
                    lnReccount = lnReccount + 1;

                    var loFirmdirectdepositRow = tblFirmdirectdepositlog.Rows.Find(tblMarginfile.Rows[i]["REP_FIRM_ID"]);

                    if (!(loFirmdirectdepositRow == null))
                    {

                        if (tcFormulatype.Trim() == "CEG")
                        {
                            if (tblMarginfile.Columns.Contains("CD_EXCESS_OR_SHORTFALL"))
                            {
                                if (Convert.ToInt32(tblMarginfile.Rows[i]["CLEARING_ORG"]) == 0)   // 07/01/2009;
                                {
                                    // Rows where CD and LD excess/shortfall cancel out to exactly
                                    // 0 are left out of the repledge file, but they still count in
                                    // lnReccount.
                                    if (Convert.ToDouble(tblMarginfile.Rows[i]["CD_EXCESS_OR_SHORTFALL"]) + Convert.ToDouble(tblMarginfile.Rows[i]["LD_EXCESS_OR_SHORTFALL"]) != 0)
                                    {
                                        // The value is (CD + LD) times tnRepledgevar, rounded to 2
                                        // places, after a fixed prefix glued to FIRM_ID. For
                                        // example, CD 1000, LD -250 and factor 0.5 give 375.
                                        file1.WriteLine("RRCD3331" + Convert.ToString(tblMarginfile.Rows[i]["FIRM_ID"]) + ";" + Convert.ToString(Math.Round((Convert.ToDouble(tblMarginfile.Rows[i]["CD_EXCESS_OR_SHORTFALL"]) + Convert.ToDouble(tblMarginfile.Rows[i]["LD_EXCESS_OR_SHORTFALL"])) * tnRepledgevar, 2)));
                                        lnFilecount = lnFilecount + 1;
                                    }


                                }
                            }
                        }

                    }
                }



                // Closed before logging for the same reason as the first file.
                if (!(file1 == null)) { file1.Close(); }

                loLdcommon.setUserImportFilesstat(tdTransactiondate, "0", lcFilename, "", "", 0, lnReccount, lnFilecount,
                new FileInfo(lcFilename).Length, File.GetLastWriteTime(lcFilename), 0, 0);

                // "Success" is set only after both files are written and logged, so any earlier
                // throw leaves the catch block's error text instead.
                loLdcommon.gcErrormessage = "Success";
                if ((loLdcommon.gcConn.State == ConnectionState.Open)) { loLdcommon.gcConn.Close(); }

                #region All disposing code.

                if (file1 != null)
                {
                    file1.Dispose();
                    file1 = null;
                }
                if (tblFirmdirectdepositlog != null)
                {
                    tblFirmdirectdepositlog.Dispose();
                    tblFirmdirectdepositlog = null;
                }
                if (tblMarginfile != null)
                {
                    tblMarginfile.Dispose();
                    tblMarginfile = null;
                }

                #endregion

                return;

            }
            catch (Exception ex)
            {
                int lnLine = 0;
                // Only the first ":line N" in the stack trace is used, which is the innermost
                // frame with line information. lnLine stays 0 when the trace has none.
                if (Regex.IsMatch(ex.StackTrace, @":line\s+\d+"))
                {
                    Match match = Regex.Match(ex.StackTrace, @":line\s+\d+");

                    if (match.Index > 0)
                    {
                        lnLine = Convert.ToInt32(match.ToString().Substring(6));
                    }
                }

                if (file1 != null)
                {
                    file1.Close();
                }
                if (file1 != null)
                {
                    file1.Dispose();
                    file1 = null;
                }
                tblFilename = null;

                // The text mixes a newline with an HTML break, so it is read both as plain text
                // and in a page.
                loLdcommon.gcErrormessage = "Error:" + ex.Message + Environment.NewLine + "Method:" + MethodBase.GetCurrentMethod().Name + "<br>Line:" + lnLine.ToString();

                // The last SQL text built before the throw is logged, which tells which query step
                // failed.
                loLdcommon.WriteToErrorLog("RISKINFO_ODINDIRECTDEPOSIT", ex.StackTrace, loLdcommon.gcErrormessage, tcFirmfilter, "", lcSqlcommand);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                return;

            }
            finally
            {
                // These steps run on every exit, including the early returns and the catch path,
                // so loLdcommon always ends with no adapter and no connection.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }

        }

        /// <summary>
        /// Follows the same checks, queries and return rules as Odindirectdeposit, but for formula
        /// type SSEG_MTM. It writes a single file and no repledge file.
        /// </summary>
        public void Greekdirectdeposit(string tcFirmfilter, string tcFilepath, out DataTable tblFilename, Ldcommon.ldclasslibrary loLdcommon,string tcMarginfile, string tcDirectdepositfile, string tcFormulatype, DateTime tdTransactiondate, double tnRepledgevar)
        {

            tblFilename = new DataTable();
            StreamWriter file1 = null;
            var lcSqlcommand = string.Empty;

            try
            {
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    #region Connection is closed
                    //ErrorNumber.vb 1 Connection Closed
                    /*MgrConn (8)  */
                    loLdcommon.gcErrormessage = "Connection Closed";
                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    tblFilename = null;
                    return;
                    #endregion
                }

                if (Environment.Is64BitOperatingSystem)
                {

                    if (!(Environment.Is64BitProcess))
                    {
                        #region Process is x86

                        loLdcommon.gcErrormessage = "Running x86 please run Service x64";
                        if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                        tblFilename = null;
                        return;
                        #endregion
                    }

                }

                if (string.IsNullOrEmpty(tcDirectdepositfile))
                {
                    loLdcommon.gcErrormessage = "File Name Required!Invalid Input Parameter";
                    tblFilename = null;

                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    //ErrorHelpNumber.cs 1112092 File Name Required!Invalid Input Parameter
                    //MgrConn (23) 1112092
                    return;
                }


                DataTable tblMarginfile = new DataTable();

                tblMarginfile.ReadXml(tcMarginfile);

                var strSql = string.Concat("  where FIRM_ID ", tcFirmfilter.Replace("{", "<>"), " AND rownum=1");
                DataTable tblPRovider = new DataTable();
                lcSqlcommand = string.Concat(lcSqlcommand, "Select PROVIDER from ");
                lcSqlcommand = lcSqlcommand + Path.GetFileNameWithoutExtension(tcMarginfile) + strSql;
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlcommand, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(tblPRovider);

                short lnProviderCode = Convert.ToInt16(tblPRovider.Rows[0]["PROVIDER"]);

                DataTable tblFirmdirectdepositlog = new DataTable();
                var lcSqlwhere = "WHERE FIRM_ID" + tcFirmfilter.Replace("{", "<>") + " AND SEGREGATION_TYPE='4' AND SEGREGATION_SUBTYPE='2' AND REP_FIRM_ID=FIRM_ID";
                // This query differs from Odindirectdeposit by taking SEGREGATION_MONEY_AMT as
                // AMOUNT. The filter and the REP_FIRM_ID=FIRM_ID rule are the same.
                lcSqlcommand = "SELECT DISTINCT REP_FIRM_ID,SEGREGATION_MONEY_AMT AS AMOUNT FROM LFSEG_SEGGREGATION ";
                lcSqlcommand = lcSqlcommand + lcSqlwhere;

                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlcommand, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(tblFirmdirectdepositlog);

                if (tblFirmdirectdepositlog.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "No Direct Deposit Account!Verify LFSEG_MONEY_ACCT";
                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    tblFilename = null;
                    return;
                }
                // As above, a REP_FIRM_ID that appears with two amounts makes this key assignment
                // throw.
                tblFirmdirectdepositlog.PrimaryKey = new DataColumn[] { tblFirmdirectdepositlog.Columns["REP_FIRM_ID"] };



                //// i.e., set file path for generating file. 
                string lcFilepath;
                /* this will try to create or check if directory exist*/
                if (tcFilepath.Trim() == "") { lcFilepath = Path.GetTempPath(); } else { lcFilepath = tcFilepath.Trim(); }
                if (!(Directory.Exists(lcFilepath)))
                {
                    if (!(loLdcommon.Createdirectory(lcFilepath)))
                    {
                        tblFilename = null;
                        return;
                    }
                }

                var lcFilename = lcFilepath + @"\" + tcDirectdepositfile;
                lcSqlcommand = "SELECT ''";
                lcSqlcommand = lcSqlcommand + " AS FILENAME";
                lcSqlcommand = lcSqlcommand + ", 0 AS NROWS";
                lcSqlcommand = lcSqlcommand + " FROM DUAL";

                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlcommand, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(tblFilename);

                DataRow dr = tblFilename.NewRow();
                dr["FILENAME"] = lcFilename;
                dr["NROWS"] = 0;
                tblFilename.Rows.Add(dr);

                file1 = new StreamWriter(lcFilename);

                Int64 lnReccount = 0;
                Int64 lnFilecount = 0;

                // Counting works the same way here: every margin row goes into lnReccount, and
                // only written lines go into lnFilecount.
                for (int i = 0; i <= tblMarginfile.Rows.Count - 1; i++)
                {

                    lnReccount = lnReccount + 1;

                    var loFirmdirectdepositRow = tblFirmdirectdepositlog.Rows.Find(tblMarginfile.Rows[i]["REP_FIRM_ID"]);

                    if (!(loFirmdirectdepositRow == null))
                    {

                        // With any other formula type the file is still created empty and logged.
                        if (tcFormulatype.Trim() == "SSEG_MTM")
                        {
                            if (tblMarginfile.Columns.Contains("CD_EXCESS_OR_SHORTFALL"))
                            {
                                if (Convert.ToInt32(tblMarginfile.Rows[i]["CLEARING_ORG"]) == 0)    // 07/01/2009;
                                {
                                    
                                    // The line has the same FIRM_ID;value layout as the first Odin
                                    // file, with no scaling or rounding.
                                    file1.WriteLine(Convert.ToString(tblMarginfile.Rows[i]["FIRM_ID"]) + ";" + Convert.ToString(Convert.ToDouble(tblMarginfile.Rows[i]["CD_EXCESS_OR_SHORTFALL"])));
                                    lnFilecount = lnFilecount + 1;

                                }
                            }
                        }


                    }
                }

                // Closing flushes the writer so the logged length and write time match the
                // finished file.
                if (!(file1 == null)) { file1.Close(); }
                loLdcommon.setUserImportFilesstat(tdTransactiondate, "0", lcFilename, "", "", 0, lnReccount, lnFilecount,
                new FileInfo(lcFilename).Length, File.GetLastWriteTime(lcFilename), 0, 0);

                // This single logged file is the only output before "Success" is set here.
                loLdcommon.gcErrormessage = "Success";
                if ((loLdcommon.gcConn.State == ConnectionState.Open)) { loLdcommon.gcConn.Close(); }

                #region All disposing code.

                if (file1 != null)
                {
                    file1.Dispose();
                    file1 = null;
                }
                if (tblFirmdirectdepositlog != null)
                {
                    tblFirmdirectdepositlog.Dispose();
                    tblFirmdirectdepositlog = null;
                }
                if (tblMarginfile != null)
                {
                    tblMarginfile.Dispose();
                    tblMarginfile = null;
                }

                #endregion

                return;

            }
            catch (Exception ex)
            {
                // Line-number extraction works the same way as in Odindirectdeposit, and 0 is used
                // when the trace has no ":line" entry.
                int lnLine = 0;
                if (Regex.IsMatch(ex.StackTrace, @":line\s+\d+"))
                {
                    Match match = Regex.Match(ex.StackTrace, @":line\s+\d+");

                    if (match.Index > 0)
                    {
                        lnLine = Convert.ToInt32(match.ToString().Substring(6));
                    }
                }

                if (file1 != null)
                {
                    file1.Close();
                }
                if (file1 != null)
                {
                    file1.Dispose();
                    file1 = null;
                }
                tblFilename = null;

                loLdcommon.gcErrormessage = "Error:" + ex.Message + Environment.NewLine + "Method:" + MethodBase.GetCurrentMethod().Name + "<br>Line:" + lnLine.ToString();

                loLdcommon.WriteToErrorLog("RISKINFO_GREEKDIRECTDEPOSIT", ex.StackTrace, loLdcommon.gcErrormessage, tcFirmfilter, "", lcSqlcommand);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                return;

            }
            finally
            {
                // The connection is disposed and cleared here even on success, so the caller must
                // open a new one before any further call.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
#pragma warning restore CA1416
