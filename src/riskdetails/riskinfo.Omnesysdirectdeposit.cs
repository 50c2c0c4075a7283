/*
 * Turns margin rows read from an XML file into a semicolon-separated text file for direct deposit,
 * keeping only rows whose PTYCODE matches a firm code queried from Oracle. The method first checks
 * the connection state, the process bitness and the output file name. It then queries the firms,
 * creates the output directory if needed, writes a header and one line per matching row shaped by
 * the formula type, and finally reports row counts, file size and write time through
 * loLdcommon.setUserImportFilesstat. All queries share loLdcommon's connection and adapter, and
 * gcErrormessage is the only outcome signal besides tblFilename.
 */
namespace riskdetails
{
    using System;
    using System.Data;
    using System.IO;
    using System.Reflection;
    using System.Text.RegularExpressions;
    using BLL;
    using Ldcommon;

    public partial class riskinfo : BllDisposable
    {
        /// <summary>
        /// Writes the direct-deposit file for the margin rows whose PTYCODE belongs to an active
        /// firm in tcFirmfilter, then records import statistics. On success tblFilename holds one
        /// row with the file path and STATUS 0. On a validation failure or an error it is null
        /// and gcErrormessage says why. The connection and adapter on loLdcommon are disposed on every
        /// path, so each call needs a new connection.
        /// </summary>
        public void Omnesysdirectdeposit(string tcFirmfilter, string tcFilepath, out DataTable tblFilename, ldclasslibrary loLdcommon, string tcMarginfile, string tcDirectdepositfile, string tcFormulatype, System.DateTime tdTransactiondate)
        {
            // Assigned first so the out parameter always has a value. Every failure branch below
            // replaces it with null.
            tblFilename = new DataTable();
            StreamWriter loFile = null;
            // Declared outside the try so the catch block can log whichever SQL text was built
            // last.
            string lcCmd = string.Empty;
            try
            {
                // A connection that is not open ends the call with a message and a null table,
                // without touching any file.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Database connection is not open.";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    tblFilename = null;
                }
                else
                {
                    // On a 64-bit OS a 32-bit process is rejected. On a 32-bit OS the check is
                    // skipped and the export goes ahead.
                    if (Environment.Is64BitOperatingSystem)
                    {
                        if (!Environment.Is64BitProcess)
                        {
                            loLdcommon.gcErrormessage = "Application must run as a 64-bit process.";
                            if (loLdcommon.gcConn.State == ConnectionState.Open)
                            {
                                loLdcommon.gcConn.Close();
                            }
                            tblFilename = null;
                            return;
                        }
                    }
                    if (string.IsNullOrEmpty(tcDirectdepositfile))
                    {
                        loLdcommon.gcErrormessage = "Direct deposit file name is empty.";
                        tblFilename = null;
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                    }
                    else
                    {
                        DataTable ltblMargin = new DataTable();
                        // DataTable.ReadXml does not infer a schema, so the margin XML must carry
                        // its own inline schema or this throws into the catch block.
                        ltblMargin.ReadXml(tcMarginfile);
                        // Doubles single quotes, then turns each comma into a quoted separator, so
                        // the filter A,B becomes the list ('A','B').
                        string lcfirmcsv = "('" + tcFirmfilter.Replace("'", "''").Replace(",", "','") + "')";
                        DataTable ltblCompany = new DataTable();
                        // KODE_PIALANG is only an alias for EXCDEFAULTCOMPANY. The filled table is
                        // not read after the conversion below.
                        lcCmd += "SELECT EXCDEFAULTCOMPANY AS KODE_PIALANG FROM EXCHG ";
                        lcCmd = lcCmd + "WHERE EXCDEFAULTCOMPANY IN " + lcfirmcsv;
                        loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcCmd, loLdcommon.gcConn);
                        loLdcommon.moDataadapter.Fill(ltblCompany);
                        Convert.ToInt16(ltblCompany.Rows[0]["KODE_PIALANG"]);
                        DataTable ltblFirm = new DataTable();
                        // This opening parenthesis is closed by the one appended after it. The
                        // space after each comma only pads the literals' separators.
                        string ssql = "(SELECT PTYCODE FROM PARTYROLE WHERE PARTYROLE = 'C' AND PTYCODE IN ('" + tcFirmfilter.Replace("'", "''").Replace(",", "', '") + "')";
                        // Keeps PARTY rows of type 'B' whose code also appears in PARTYROLE with
                        // role 'C' and in the filter. The filter X,Y yields IN ('X', 'Y').
                        lcCmd = "SELECT PTYCODE";
                        lcCmd += "  FROM PARTY";
                        lcCmd += " WHERE PTYTYPE = 'B'";
                        lcCmd += "   AND PTYCODE IN ";
                        lcCmd += ssql;
                        lcCmd += ")";
                        loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcCmd, loLdcommon.gcConn);
                        loLdcommon.moDataadapter.Fill(ltblFirm);
                        if (ltblFirm.Rows.Count == 0)
                        {
                            loLdcommon.gcErrormessage = "No active firm found for the selected filter.";
                            if (loLdcommon.gcConn.State == ConnectionState.Open)
                            {
                                loLdcommon.gcConn.Close();
                            }
                            tblFilename = null;
                            return;
                        }
                        // Rows.Find in the loop below needs this primary key, so it must be set
                        // before the loop.
                        ltblFirm.PrimaryKey = new DataColumn[] { ltblFirm.Columns["PTYCODE"] };
                        string lcpath;
                        // A blank path falls back to the system temp folder.
                        if (tcFilepath.Trim() == "")
                        {
                            lcpath = Path.GetTempPath();
                        }
                        else
                        {
                            lcpath = tcFilepath.Trim();
                        }
                        // Createdirectory runs only when the directory is missing. If it reports
                        // failure, the method returns a null table, and this code itself sets no
                        // message.
                        if (!Directory.Exists(lcpath) && !loLdcommon.Createdirectory(lcpath))
                        {
                            tblFilename = null;
                            return;
                        }
                        // Joins with a literal backslash, so C:\out and dd.txt give C:\out\dd.txt.
                        string lcfile = lcpath + "\\" + tcDirectdepositfile;
                        // The WHERE 1 = 0 query returns no rows. Fill uses it only to create the
                        // FILENAME and STATUS columns in tblFilename.
                        lcCmd = "SELECT CAST(NULL AS VARCHAR2(500)) AS FILENAME,";
                        lcCmd += "       0 AS STATUS";
                        lcCmd += "  FROM DUAL";
                        lcCmd += " WHERE 1 = 0";
                        loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcCmd, loLdcommon.gcConn);
                        loLdcommon.moDataadapter.Fill(tblFilename);
                        DataRow dr = tblFilename.NewRow();
                        dr["FILENAME"] = lcfile;
                        dr["STATUS"] = 0;
                        tblFilename.Rows.Add(dr);
                        // Creates the file or overwrites an existing file of the same name.
                        loFile = new StreamWriter(lcfile);
                        // Only WITHDRAW gets the three-column header. Every other formula type,
                        // including unknown ones, gets the two-column header.
                        if (tcFormulatype.Trim() == "WITHDRAW")
                        {
                            loFile.WriteLine("ACCOUNT;AMOUNT;REMARK");
                        }
                        else
                        {
                            loFile.WriteLine("ACCOUNT;AMOUNT");
                        }
                        // lntotal counts every margin row read. linsert counts only the lines
                        // written after the header, and both go to the statistics call.
                        long lntotal = 0L;
                        long linsert = 0L;
                        int i = 0;
                        while (i <= (ltblMargin.Rows.Count - 1))
                        {
                            lntotal += 1L;
                            // Rows.Find relies on the PTYCODE primary key set above. Rows with no
                            // matching firm are counted in lntotal but never written.
                            if (ltblFirm.Rows.Find(new object[] { ltblMargin.Rows[i]["PTYCODE"] }) != null)
                            {
                                string lcformula = tcFormulatype.Trim();
                                if (lcformula == "TOTAL")
                                {
                                    // TOTAL adds ledger balance, unrealized P/L and premium, and
                                    // skips a zero sum. For 100, -30 and 5 the line is ACC;75.
                                    if (((Convert.ToDouble(ltblMargin.Rows[i]["LEDGERBALANCE"]) + Convert.ToDouble(ltblMargin.Rows[i]["UNREALIZEDPL"])) + Convert.ToDouble(ltblMargin.Rows[i]["PREMIUM"])) != 0.0)
                                    {
                                        loFile.WriteLine(Convert.ToString(ltblMargin.Rows[i]["DDB_ACCOUNTCODE"]).Trim() + ";" + Convert.ToString((Convert.ToDouble(ltblMargin.Rows[i]["LEDGERBALANCE"]) + Convert.ToDouble(ltblMargin.Rows[i]["UNREALIZEDPL"])) + Convert.ToDouble(ltblMargin.Rows[i]["PREMIUM"])));
                                        linsert += 1L;
                                    }
                                }
                                else if (lcformula == "CASH")
                                {
                                    // CASH writes the cash balance as is, zero included.
                                    loFile.WriteLine(Convert.ToString(ltblMargin.Rows[i]["DDB_ACCOUNTCODE"]).Trim() + ";" + Convert.ToString(Convert.ToDouble(ltblMargin.Rows[i]["CASHBALANCE"])));
                                    linsert += 1L;
                                }
                                else if (lcformula == "WITHDRAW")
                                {
                                    // WITHDRAW negates the initial plus added amount and writes
                                    // account, comma, amount, semicolon. Init 200 and add 50 give
                                    // ACC,-250;.
                                    loFile.WriteLine(Convert.ToString(ltblMargin.Rows[i]["DDB_ACCOUNTCODE"]).Trim() + "," + Convert.ToString((Convert.ToDouble(ltblMargin.Rows[i]["DDB_AMOUNTINIT"]) + Convert.ToDouble(ltblMargin.Rows[i]["DDB_AMOUNTADD"])) * -1.0) + ";");
                                    linsert += 1L;
                                }
                                else if (lcformula == "COLLATERAL")
                                {
                                    // When the margin table has no COLLATERALVALUE column, no row
                                    // is written and linsert stays 0.
                                    if (ltblMargin.Columns.Contains("COLLATERALVALUE"))
                                    {
                                        loFile.WriteLine(Convert.ToString(ltblMargin.Rows[i]["DDB_ACCOUNTCODE"]).Trim() + ";" + Convert.ToString(Convert.ToDouble(ltblMargin.Rows[i]["COLLATERALVALUE"])));
                                        linsert += 1L;
                                    }
                                }
                                else if (lcformula == "NET")
                                {
                                    // NET is NETLIQUIDITY - INITIALMARGIN - MAINTENANCEMARGIN +
                                    // EXPOSURE, skipped when zero and written negated. 1000, 300,
                                    // 200 and 50 give 550, written as -550.
                                    if ((Convert.ToDouble(ltblMargin.Rows[i]["NETLIQUIDITY"]) + (Convert.ToDouble(ltblMargin.Rows[i]["INITIALMARGIN"]) * -1.0) + (Convert.ToDouble(ltblMargin.Rows[i]["MAINTENANCEMARGIN"]) * -1.0) + Convert.ToDouble(ltblMargin.Rows[i]["EXPOSURE"])) != 0.0)
                                    {
                                        loFile.WriteLine(Convert.ToString(ltblMargin.Rows[i]["DDB_ACCOUNTCODE"]).Trim() + ";" + Convert.ToString((Convert.ToDouble(ltblMargin.Rows[i]["NETLIQUIDITY"]) + (Convert.ToDouble(ltblMargin.Rows[i]["INITIALMARGIN"]) * -1.0) + (Convert.ToDouble(ltblMargin.Rows[i]["MAINTENANCEMARGIN"]) * -1.0) + Convert.ToDouble(ltblMargin.Rows[i]["EXPOSURE"])) * -1.0));
                                        linsert += 1L;
                                    }
                                }
                                else if (lcformula == "DETAIL")
                                {
                                    // For example, a total of 500 and an added amount of 120 give
                                    // 380, which becomes the seventh field.
                                    double lnsummargin = Convert.ToDouble(ltblMargin.Rows[i]["DDB_TOTALAMOUNT"]) - Convert.ToDouble(ltblMargin.Rows[i]["DDB_AMOUNTADD"]);
                                    // DETAIL writes seven fields: the account, Y when ACTIVE is 1
                                    // or else empty, the negated initial amount, the limit, the
                                    // remarks, equity minus exposure, and the sum above. Numbers
                                    // use the current culture's format.
                                    loFile.WriteLine(Convert.ToString(ltblMargin.Rows[i]["DDB_ACCOUNTCODE"]).Trim() + ";" + ((Convert.ToDouble(ltblMargin.Rows[i]["ACTIVE"]) == 1.0) ? "Y" : "") + ";" + Convert.ToString(Convert.ToDouble(ltblMargin.Rows[i]["DDB_AMOUNTINIT"]) * -1.0) + ";" + Convert.ToString(Convert.ToDouble(ltblMargin.Rows[i]["LIMIT"])) + ";" + Convert.ToString(ltblMargin.Rows[i]["REMARKS"]) + ";" + Convert.ToString(Convert.ToDouble(ltblMargin.Rows[i]["EQUITY"]) - Convert.ToDouble(ltblMargin.Rows[i]["EXPOSURE"])) + ";" + Convert.ToString(lnsummargin) + ";");
                                    linsert += 1L;
                                }
                            }
                            i++;
                        }
                        // The writer is closed before the statistics call so that FileInfo.Length
                        // and the last write time reflect the fully flushed file.
                        if (loFile != null)
                        {
                            loFile.Close();
                        }
                        loLdcommon.setUserImportFilesstat(tdTransactiondate, "OmnesysDirectdeposit", lcfile, "", "", 0, lntotal, linsert, new FileInfo(lcfile).Length, File.GetLastWriteTime(lcfile), 0, 0d);
                        if (loFile != null)
                        {
                            loFile.Dispose();
                        }
                        loFile = null;
                        if (ltblFirm != null)
                        {
                            ltblFirm.Dispose();
                        }
                        ltblFirm = null;
                        if (ltblCompany != null)
                        {
                            ltblCompany.Dispose();
                        }
                        ltblCompany = null;
                        dr = null;
                        if (ltblMargin != null)
                        {
                            ltblMargin.Dispose();
                        }
                        ltblMargin = null;
                        // An empty message marks success to the caller, together with the one-row
                        // tblFilename.
                        loLdcommon.gcErrormessage = "";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                int lnposition = 0;
                // Takes the number after the first ":line " as the position for the message. It
                // stays 0 when the trace's last frame carries no line information.
                if (Regex.IsMatch(ex.StackTrace, @":line \d+$"))
                {
                    if (Regex.Match(ex.StackTrace, @":line \d+$").Index > 0)
                    {
                        lnposition = Convert.ToInt32(Regex.Match(ex.StackTrace, @":line (\d+)").Groups[1].Value);
                    }
                }
                // Closing releases the file handle. A partly written file is left on disk.
                if (loFile != null)
                {
                    loFile.Close();
                }
                if (loFile != null)
                {
                    loFile.Dispose();
                }
                loFile = null;
                tblFilename = null;
                // The message reads, for example, "Error : <message>", a newline, then "Method:
                // Omnesysdirectdeposit : 144", where 144 is the parsed position.
                loLdcommon.gcErrormessage = "Error : " + ex.Message + Environment.NewLine + "Method: " + MethodBase.GetCurrentMethod().Name + " : " + lnposition.ToString();
                // lcCmd holds the last query built before the failure, which helps locate the
                // failing step.
                loLdcommon.WriteToErrorLog("Omnesysdirectdeposit", ex.StackTrace, loLdcommon.gcErrormessage, tcFirmfilter, "", lcCmd);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
            }
            finally
            {
                // The null-conditional is there because the adapter may never have been assigned
                // when an early check returned.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                // gcConn is left null afterwards, so the caller must assign a fresh connection
                // before using loLdcommon again.
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
