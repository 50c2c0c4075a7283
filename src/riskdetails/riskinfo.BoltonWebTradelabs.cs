/*
 * Writes a per-client text export from margin rows in two variants that share one shape, and fills
 * a narration template. Each export method first checks that the shared connection is open and
 * that the process is 64-bit. It then reads margin rows from an XML file and loads a keyed client
 * table from Oracle through loLdcommon's adapter. One line is written for each margin row whose
 * key is found when the formula type matches, file statistics are recorded, and the written path
 * is returned in tblFilename. Results and errors travel through loLdcommon.gcErrormessage, and
 * every exit ends in a finally block that disposes the adapter and the connection and sets both to
 * null.
 */
using System;
using System.Data;
using Ldcommon;
using StnDLL;
using System.Reflection;
using System.Text.RegularExpressions;
using System.IO;
using Oracle.ManagedDataAccess.Client;

namespace riskdetails
{
    public partial class riskinfo : BLL.BllDisposable
    {
        /// <summary>
        /// Uses the formula selected by text 1117786. On success tblFilename holds the filled
        /// file-name table plus one added row with the written path; on any failure it is null and
        /// the reason is in gcErrormessage.
        /// </summary>
        public void BoltonWebdirectdeposit(string tcFirmfilter, string tcFilepath, out DataTable tblFilename, ldclasslibrary loLdcommon, string tcMarginfile,string tcDirectdepositfile, string tcFormulatype, DateTime tdTransactiondate,double tnOssalespercent)
        {
            tblFilename = new DataTable();
            string lcString = string.Empty;
            StreamWriter loOutput1 = null;

            try
            {
                // The method never opens the connection itself: it needs an open one and fails
                // early otherwise, and the finally block still disposes it.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = clstext.gcTextFor(1);
                    if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                    tblFilename = null;
                    return;

                }
                // Rejects a 32-bit process on a 64-bit operating system; a 32-bit process on a
                // 32-bit system passes.
                if (Environment.Is64BitOperatingSystem == true)
                {
                    if (!Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = clstext.gcTextFor(205);
                        if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                        tblFilename = null;
                        return;
                    }
                }
                // An empty or null output file name ends the run before any query or file work.
                if (String.IsNullOrEmpty(tcDirectdepositfile))
                {
                    
                    loLdcommon.gcErrormessage = clstext.gcTextFor(1112092);
                    
               
                    tblFilename = null; 
                    if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                    return;
                }
                
                DataTable tblMarginnew = new DataTable();
                // Loads the margin rows from the XML file; the returned read mode is not used
                // afterwards.
                XmlReadMode loXmlreadmode = tblMarginnew.ReadXml(tcMarginfile);
                // The firm filter is rewritten by replacing one text with another and wrapping the
                // result in prefix and suffix texts, giving a clause appended to the query below.
                string lcFirmfilter = clstext.gcTextFor(3089) +tcFirmfilter.Replace(clstext.gcTextFor(1076), clstext.gcTextFor(3164)) + clstext.gcTextFor(1126);
                DataTable tblUser = new DataTable();
               
                lcString += clstext.gcTextFor(449833);
                lcString = lcString + clstext.gcTextFor(449987) + lcFirmfilter;
                loLdcommon.moDataadapter = new OracleDataAdapter(lcString, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(tblUser);
              
                // Reads the first row of the user query; an empty result makes Rows[0] throw,
                // which lands in the catch block.
                short tnGlidlength = Convert.ToInt16(tblUser.Rows[0][clstext.gcTextFor(6060)]);
                DataTable tblsetup = new DataTable();
                string lcFirmfilter2 = clstext.gcTextFor(446330) + tcFirmfilter.Replace(clstext.gcTextFor(1076), clstext.gcTextFor(446395)) + clstext.gcTextFor(1126);
                lcString = clstext.gcTextFor(1112191);
                lcString += clstext.gcTextFor(1112224);
                lcString += clstext.gcTextFor(1112313);
                lcString += clstext.gcTextFor(1112384);
                lcString += lcFirmfilter2;
                lcString = lcString + clstext.gcTextFor(1117689);
                loLdcommon.moDataadapter = new OracleDataAdapter(lcString, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(tblsetup);
                // An empty setup table ends the run before the output file is created, so no empty
                // file is left behind.
                if (tblsetup.Rows.Count == 0)
                {
                    //No client's selected to list
                    loLdcommon.gcErrormessage = clstext.gcTextFor(1112514);
                    if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                    tblFilename = null;
                    return;
                }
                // Keys the setup table on the same column the loop uses to look up margin rows.
                // Rows.Find needs this key, and duplicate values in that column make this
                // assignment throw.
                tblsetup.PrimaryKey = new DataColumn[] { tblsetup.Columns[clstext.gcTextFor(265713)] };
                string lcFilepath;
                // A blank path falls back to the system temp folder; a null path throws at Trim
                // and goes to the catch block.
                if (tcFilepath.Trim() == string.Empty)
                    lcFilepath = Path.GetTempPath();
                else
                    lcFilepath = tcFilepath.Trim();
                if (!Directory.Exists(lcFilepath))
                {
                    // If the folder cannot be created the method returns with tblFilename null;
                    // the finally block still runs and disposes the connection.
                    if (!loLdcommon.Createdirectory(lcFilepath))
                    {
                        tblFilename = null;
                        return;
                    }
                }
                // The full path is the folder and the given file name joined by text 265129.
                string lcFilenamepath = lcFilepath + clstext.gcTextFor(265129) + tcDirectdepositfile;
                lcString = clstext.gcTextFor(4661);
                lcString +=clstext.gcTextFor(4732);
                lcString += clstext.gcTextFor(4775);
                lcString += clstext.gcTextFor(4796);
                loLdcommon.moDataadapter = new OracleDataAdapter(lcString, loLdcommon.gcConn);
                // The filled table supplies the column layout; the row added next relies on it
                // having the two columns named below.
                loLdcommon.moDataadapter.Fill(tblFilename);
                DataRow loDataRow = tblFilename.NewRow();
                loDataRow[clstext.gcTextFor(265192)] = lcFilenamepath;
                loDataRow[clstext.gcTextFor(265211)] = 0;
                tblFilename.Rows.Add(loDataRow);

                // StreamWriter creates the file at this path, or overwrites it if it exists.
                loOutput1 = new StreamWriter(lcFilenamepath);
                long tnTotalCount = 0;
                long tnExportcount = 0;
                // tnTotalCount counts every margin row read, while tnExportcount counts only rows
                // written. The two differ by the rows whose key is missing from the setup table or
                // whose formula type does not match.
                for (int lncounter = 0; lncounter <= tblMarginnew.Rows.Count - 1; lncounter++)
                {
                    tnTotalCount = tnTotalCount + 1;
                    DataRow loDataRow1 = tblsetup.Rows.Find(tblMarginnew.Rows[lncounter][clstext.gcTextFor(265713)]);
                    if (loDataRow1 != null)
                    {
                        // tcFormulatype is the same for every row, so a non-matching type yields
                        // an empty file with an export count of zero.
                        if (tcFormulatype.Trim() == clstext.gcTextFor(1117786))
                        {
                            double tnMarginshortage = (Convert.ToDouble(tblMarginnew.Rows[lncounter][clstext.gcTextFor(1113002)]) *(-1)) - (Convert.ToDouble(tblMarginnew.Rows[lncounter][clstext.gcTextFor(1006488)]) - (Math.Round((Convert.ToDouble(tblMarginnew.Rows[lncounter][clstext.gcTextFor(1006488)]) * tnOssalespercent) / 100, 2))) + Convert.ToDouble(tblMarginnew.Rows[lncounter][clstext.gcTextFor(1117823)]) + Convert.ToDouble(tblMarginnew.Rows[lncounter][clstext.gcTextFor(1113025)])+ Convert.ToDouble(tblMarginnew.Rows[lncounter][clstext.gcTextFor(267197)]);
                            // Each line is the trimmed key value, a separator text, the shortage
                            // formatted with the current culture, and a closing text.
                            loOutput1.WriteLine(Convert.ToString(tblMarginnew.Rows[lncounter][clstext.gcTextFor(265759)]).Trim() + clstext.gcTextFor(268209)
                                   + Convert.ToString(tnMarginshortage) + clstext.gcTextFor(1117848));
                            tnExportcount = tnExportcount + 1;
                        }




                    }

                }

                // The writer is closed before the statistics call so that FileInfo.Length and the
                // last write time reflect the fully flushed file.
                if (loOutput1 != null) loOutput1.Close();
                // Records the run with the total and exported counts, the file size and its last
                // write time.
                loLdcommon.setUserImportFilesstat(tdTransactiondate, clstext.gcTextFor(1113424), lcFilenamepath, clstext.gcTextFor(10812), clstext.gcTextFor(10812), 0, tnTotalCount, tnExportcount, new FileInfo(lcFilenamepath).Length, File.GetLastWriteTime(lcFilenamepath), 0, 0);

                // gcErrormessage also carries the completion text on success, so callers read it
                // after every call.
                loLdcommon.gcErrormessage = clstext.gcTextFor(268337);
                if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                if (loOutput1 != null) loOutput1.Dispose();
                loOutput1 = null;

                tblsetup?.Dispose();
                tblsetup = null;
                tblUser?.Dispose();
                tblUser = null;
                tblMarginnew?.Dispose();
                tblMarginnew = null;
                lcString = null;
                return;
            }

            catch (Exception erException)
            {
                // lnRetVal stays 0 unless the stack trace contains the pattern from text 268344
                // somewhere after its very start.
                int lnRetVal = 0;

                //Regular expression
                if (Regex.IsMatch(erException.StackTrace, clstext.gcTextFor(268344)))
                {
                    // Takes the stack trace from six characters past the first occurrence of text
                    // 268355 and parses its first run of digits into lnRetVal.
                    if (Regex.Match(erException.StackTrace, clstext.gcTextFor(268344)).Index > 0)
                        lnRetVal = Convert.ToInt32(Regex.Match(erException.StackTrace.Substring(((erException.StackTrace.IndexOf(clstext.gcTextFor(268355), 0))) + 6), @"\d+").Value);
                }
                // The partly written file is closed to release its handle; the file itself stays
                // on disk.
                if (loOutput1 != null) loOutput1.Close();
                loOutput1?.Dispose();
                loOutput1 = null;
                tblFilename = null;
                // The message joins the exception text, the method name and lnRetVal, with label
                // texts between them.
                loLdcommon.gcErrormessage = clstext.gcTextFor(268368) + erException.Message +
                    Environment.NewLine
                    + clstext.gcTextFor(268415)
                    + MethodBase.GetCurrentMethod().Name
                    + clstext.gcTextFor(268434)
                    + lnRetVal.ToString();
                // lcString is logged with the error, so the log shows whichever query text was
                // built last before the failure.
                loLdcommon.WriteToErrorLog(clstext.gcTextFor(1117893), erException.StackTrace, loLdcommon.gcErrormessage, tcFirmfilter, clstext.gcTextFor(10812), lcString);
                if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                return;

            }
            finally
            {
                // Runs after every return and after the catch, so loLdcommon leaves each call
                // without an adapter or a connection.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                // gcConn ends up null, so a new open connection must be assigned to loLdcommon
                // before either export method is called again.
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }

        }
        /// <summary>
        /// Same flow as BoltonWebdirectdeposit, with a single keyed client query, the formula
        /// selected by text 1117938, and output lines that have no closing text.
        /// </summary>
        public void Tradelabsdirectdeposit(string tcFirmfilter, string tcFilepath, out DataTable tblFilename, ldclasslibrary loLdcommon, string tcMarginfile, string tcDirectdepositfile, string tcFormulatype, DateTime tdTransactiondate,double tnOssalespercent)
        {
            tblFilename = new DataTable();
            string lcString = string.Empty;
            StreamWriter loOutput1 = null;

            try
            {
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = clstext.gcTextFor(1);
                    if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                    tblFilename = null;
                    return;

                }
                if (Environment.Is64BitOperatingSystem == true)
                {
                    if (!Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = clstext.gcTextFor(205);
                        if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                        tblFilename = null;
                        return;
                    }
                }
                if (String.IsNullOrEmpty(tcDirectdepositfile))
                {

                    loLdcommon.gcErrormessage = clstext.gcTextFor(1112092);


                    tblFilename = null;
                    if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                    return;
                }

                DataTable tblMarginnew = new DataTable();
                XmlReadMode loXmlreadmode = tblMarginnew.ReadXml(tcMarginfile);
                string lcFirmfilter = clstext.gcTextFor(3089) + tcFirmfilter.Replace(clstext.gcTextFor(1076), clstext.gcTextFor(3164)) + clstext.gcTextFor(1126);
                DataTable tblUser = new DataTable();

                // This query fills tblUser, which serves as the keyed lookup table for the loop.
                // It is built like the other method's setup query but ends with a different
                // closing text.
                string lcFirmfilter1 = clstext.gcTextFor(446330) + tcFirmfilter.Replace(clstext.gcTextFor(1076), clstext.gcTextFor(446395)) + clstext.gcTextFor(1126);
                lcString = clstext.gcTextFor(1112191);

                lcString = lcString + clstext.gcTextFor(1112224);

                lcString = lcString + clstext.gcTextFor(1112313);

                lcString = lcString + clstext.gcTextFor(1112384) + lcFirmfilter1;
                lcString = lcString + clstext.gcTextFor(1117500);
                loLdcommon.moDataadapter = new OracleDataAdapter(lcString, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(tblUser);
                // No separate user query runs here, so an empty client table is the only data
                // check before the file is created.
                if (tblUser.Rows.Count == 0)
                {
                    //No client's selected to list
                    loLdcommon.gcErrormessage = clstext.gcTextFor(1112514);
                    if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                    tblFilename = null;
                    return;
                }
                tblUser.PrimaryKey = new DataColumn[] { tblUser.Columns[clstext.gcTextFor(265713)] };
                string lcFilepath;
                if (tcFilepath.Trim() == string.Empty)
                    lcFilepath = Path.GetTempPath();
                else
                    lcFilepath = tcFilepath.Trim();
                if (!Directory.Exists(lcFilepath))
                {
                    if (!loLdcommon.Createdirectory(lcFilepath))
                    {
                        tblFilename = null;
                        return;
                    }
                }
                string lcFilenamepath = lcFilepath + clstext.gcTextFor(265129) + tcDirectdepositfile;
                lcString = clstext.gcTextFor(4661);
                lcString += clstext.gcTextFor(4732);
                lcString += clstext.gcTextFor(4775);
                lcString += clstext.gcTextFor(4796);
                loLdcommon.moDataadapter = new OracleDataAdapter(lcString, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(tblFilename);
                DataRow loDataRow = tblFilename.NewRow();
                loDataRow[clstext.gcTextFor(265192)] = lcFilenamepath;
                loDataRow[clstext.gcTextFor(265211)] = 0;
                tblFilename.Rows.Add(loDataRow);

                loOutput1 = new StreamWriter(lcFilenamepath);
                long tnTotalCount = 0;
                long tnExportcount = 0;
                for (int lncounter = 0; lncounter <= tblMarginnew.Rows.Count - 1; lncounter++)
                {
                    tnTotalCount = tnTotalCount + 1;
                    DataRow loDataRow1 = tblUser.Rows.Find(tblMarginnew.Rows[lncounter][clstext.gcTextFor(265713)]);
                    if (loDataRow1 != null)
                    {
                        if (tcFormulatype.Trim() == clstext.gcTextFor(1117938))
                        {
                    
                            // Shortage is the negated first column, minus the second column less
                            // its rounded percentage share, plus one column, minus another, plus
                            // two more. Example: first 1000, second 500 and percent 20 give 400 as
                            // before. With the next columns at 50, 30, 5 and 10, the result is
                            // -1000 - 400 + 50 - 30 + 5 + 10 = -1365.
                            double tnMarginshortage = Convert.ToDouble(tblMarginnew.Rows[lncounter][clstext.gcTextFor(1118011)]) * (-1) -(Convert.ToDouble(tblMarginnew.Rows[lncounter][clstext.gcTextFor(1006488)]) - (Math.Round((Convert.ToDouble(tblMarginnew.Rows[lncounter][clstext.gcTextFor(1006488)]) * tnOssalespercent) / 100, 2))) + Convert.ToDouble(tblMarginnew.Rows[lncounter][clstext.gcTextFor(1113050)]) + Convert.ToDouble(tblMarginnew.Rows[lncounter][clstext.gcTextFor(1118046)]) * (-1) + Convert.ToDouble(tblMarginnew.Rows[lncounter][clstext.gcTextFor(1118071)])+ Convert.ToDouble(tblMarginnew.Rows[lncounter][clstext.gcTextFor(267197)]);
                            // Each line is the trimmed key value, a separator text and the
                            // shortage formatted with the current culture.
                            loOutput1.WriteLine(Convert.ToString(tblMarginnew.Rows[lncounter][clstext.gcTextFor(265759)]).Trim() + clstext.gcTextFor(267070)
                                   + Convert.ToString(tnMarginshortage));
                            tnExportcount = tnExportcount + 1;
                        }




                    }

                }

                // Closed before the statistics call so that the recorded file size and write time
                // are final.
                if (loOutput1 != null) loOutput1.Close();
                loOutput1?.Dispose();
                loOutput1 = null;
                
                loLdcommon.setUserImportFilesstat(tdTransactiondate, clstext.gcTextFor(1113424), lcFilenamepath, clstext.gcTextFor(10812), clstext.gcTextFor(10812), 0, tnTotalCount, tnExportcount, new FileInfo(lcFilenamepath).Length, File.GetLastWriteTime(lcFilenamepath), 0, 0);

                tblMarginnew?.Dispose();
                tblMarginnew = null;
                tblUser?.Dispose();
                tblUser = null;
                lcString = null;


                loLdcommon.gcErrormessage = clstext.gcTextFor(268337);
                if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
              
                return;
            }

            catch (Exception erException)
            {
                int lnRetVal = 0;

                //Regular expression
                if (Regex.IsMatch(erException.StackTrace, clstext.gcTextFor(268344)))
                {
                    if (Regex.Match(erException.StackTrace, clstext.gcTextFor(268344)).Index > 0)
                        lnRetVal = Convert.ToInt32(Regex.Match(erException.StackTrace.Substring(((erException.StackTrace.IndexOf(clstext.gcTextFor(268355), 0))) + 6), @"\d+").Value);
                }
                if (loOutput1 != null) loOutput1.Close();
                loOutput1?.Dispose();
                loOutput1 = null;
                tblFilename = null;
                loLdcommon.gcErrormessage = clstext.gcTextFor(268368) + erException.Message +
                    Environment.NewLine
                    + clstext.gcTextFor(268415)
                    + MethodBase.GetCurrentMethod().Name
                    + clstext.gcTextFor(268434)
                    + lnRetVal.ToString();
                // Logged under a text different from the first method's, alongside the last built
                // query text.
                loLdcommon.WriteToErrorLog(clstext.gcTextFor(1118106), erException.StackTrace, loLdcommon.gcErrormessage, tcFirmfilter, clstext.gcTextFor(10812), lcString);
                if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                return;

            }
            finally
            {
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }


        }
        /// <summary>
        /// Fills a narration template by replacing six placeholder texts with trimmed values; every
        /// occurrence of each placeholder is replaced. A null argument throws at its Trim call.
        /// </summary>
        public string PaymentnarrationLegend(string tcMainstring,string tcClientbankname,string tcBankacctno,string tcIfsccode,string tcTokennumber, string tcChequenumber,string tcClientcode)
        {
            // The replacements run in this fixed order, so a value that itself contains a later
            // placeholder text gets replaced again by the later step.
            tcMainstring = tcMainstring.Replace(clstext.gcTextFor(1006647), tcClientbankname.Trim());
            tcMainstring = tcMainstring.Replace(clstext.gcTextFor(1006652), tcBankacctno.Trim());
            tcMainstring = tcMainstring.Replace(clstext.gcTextFor(1006657), tcIfsccode.Trim());
            tcMainstring = tcMainstring.Replace(clstext.gcTextFor(1006662), tcTokennumber.Trim());
            tcMainstring = tcMainstring.Replace(clstext.gcTextFor(1006667), tcChequenumber.Trim());
            tcMainstring = tcMainstring.Replace(clstext.gcTextFor(1006672), tcClientcode.Trim());
            return tcMainstring;
        }
    }
}
