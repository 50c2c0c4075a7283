/*
 * Writes margin allocation export files for one firm. It reads per-stock margin results from an
 * XML file and loads the firm's open positions from Oracle, keyed by stock code. Each margin row
 * whose stock code matches a position becomes a line in one or two deposit files; the line format
 * depends on the formula type. For formula types other than CUMBALLVAD it then writes a
 * derivatives holding file and a stock holding file. Every generated path is added to the returned
 * file table and registered with read and write counts. Whatever the outcome, the shared data
 * adapter and connection on the common object are disposed and cleared.
 */
using System;
using System.Data;
using Oracle.ManagedDataAccess.Client;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;

namespace riskdetails
{
    public partial class riskinfo : BLL.BllDisposable
    {
        /// <summary>
        /// Returns the generated file list through tblFilename, which holds the IMPORTFILES rows
        /// plus one row per file written. tblFilename is null after any validation failure, empty
        /// result or exception. Status text is left in loLdcommon.gcErrormessage. The connection in
        /// loLdcommon must already be open on entry.
        /// </summary>
        public void Cumballadirectdeposit(string tcFirmfilter, string tcFilepath, out DataTable tblFilename, Ldcommon.ldclasslibrary loLdcommon, string tcMarginfile,
                                          string tcDirectdepositfile, string tcFormulatype, DateTime tdTransactiondate, string tcDerivativesdepositfile,string tcComDerivativesdepositfile)
        {
            // Assigned at once so the out parameter has a value before any early return.
            tblFilename = new DataTable();
            // The writers are declared outside the try so the catch block can close any file that
            // is still open.
            StreamWriter sw = null;
            StreamWriter sw2 = null;
            // Kept outside the try so the catch can pass the last SQL text to the error log.
            string lcSQL = string.Empty;
            try
            {
                // An unopened connection stops the run with message 1 before any file or query is
                // touched.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = Messagelbl.Message(1);
                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    tblFilename = null;
                    return;
                }

                // A 32-bit process on a 64-bit OS is rejected with message 205.
                if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
                {
                    loLdcommon.gcErrormessage = Messagelbl.Message(205);
                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    tblFilename = null;
                    return;
                }

                // The deposit file name is checked before any input is read, so a missing name
                // leaves no files behind.
                if (string.IsNullOrEmpty(tcDirectdepositfile))
                {
                    loLdcommon.gcErrormessage = Messagelbl.Message(1112092);
                    tblFilename = null;
                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    return;
                }

                var loMarginexcelresult = new DataTable();
                // DataTable.ReadXml needs the file to carry its own schema. A read or schema error
                // goes to the catch block.
                loMarginexcelresult.ReadXml(tcMarginfile);

                var lcWhere = string.Empty;
                // The caller's filter is rewritten by swapping the column name
                // ColumnNameFirmnumber for Accfirmnumber. It is then wrapped with the
                // Accfirmnumber prefix and the Orderby suffix and concatenated into the SQL as
                // text.
                lcWhere = Valuelbl.Accfirmnumber + tcFirmfilter.Replace(Valuelbl.ColumnNameFirmnumber, Valuelbl.Accfirmnumber) + Valuelbl.Orderby;

                var lotemptable = new DataTable();

                lcSQL += " SELECT   POSITION_REQ_VALUE AS VALUE_PRICE  ";
                lcSQL += " FROM   GTPARAMS WHERE POLICY_CODE = '01' " + lcWhere;

                loLdcommon.moDataadapter = new OracleDataAdapter(lcSQL, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(lotemptable);

                var lcFileName = string.Empty;

                // Only the first row is read, so an empty result throws and goes to the catch
                // block. A value outside the short range throws OverflowException.
                short lnBase = Convert.ToInt16(lotemptable.Rows[0][Valuelbl.Col_valueprice]);

                // Same filter as above, but the column name is replaced with Accmemberfirmnumber
                // for the strategy branch.
                var lcFirmwhere = Valuelbl.Accfirmnumber + tcFirmfilter.Replace(Valuelbl.ColumnNameFirmnumber, Valuelbl.Accmemberfirmnumber) + Valuelbl.Orderby;

                lcSQL = string.Empty;
                // Both UNION ALL branches return the same 16 columns in the same order, so the
                // constant placeholder columns must be kept in step when either branch changes.
                lcSQL += " SELECT   trans_code, stock_code, BOURSE_CODE, due_date, expiry_price AS PRICE, side, contract AS QUANTITY, 0 AS BALANCE, 'S' AS RISKCALLPUT, 0 AS A54, 0 AS TARGETPRICE, ORDER_TYPE ";
                lcSQL += " , 0 AS A55, 0 AS PREV_UNDERLYING_PRICE, 0 AS VOLATILITY, TRUNC(SYSDATE) AS POSITION_DATE ";
                lcSQL += " FROM   PORTFOLIO  ";
                lcSQL += " WHERE    (refer_number IS NULL OR refer_number = 0)    and firm_number NOT IN ( shelterfundaccnum) AND  ";
                lcSQL += " firm_number = :firmnumber ";

                lcSQL += " UNION ALL ";
                // Strategy positions use the structure code as trans_code, a zero price and an
                // absolute quantity. The Oracle (+) outer join keeps positions that have no risk
                // parameters, with those columns null.
                lcSQL += " SELECT    structure_code AS trans_code, stock_code, DERIVATIVE_TYPE AS BOURSE_CODE, due_date, 0 AS PRICE, side, ABS(COMPOSITE_QUANTITY) AS QUANTITY, 0 AS BALANCE ,'S' AS RISKCALLPUT, 0 AS A54, 0 AS TARGETPRICE, ORDER_TYPE ";
                lcSQL += " ,A.A55 AS A55 ,B.PREV_UNDERLYING_PRICE, B.VOLATILITY,TRUNC(SYSDATE) AS POSITION_DATE ";
                lcSQL += " FROM   RISK_STRATEGY_PORTFOLIO A, RISK_PARAMETERS B  ";
                lcSQL += " WHERE trans_code = 'N' AND A.STOCK_CODE = B.STOCK_CODE(+)  AND   firm_number NOT IN ( SELECT SETT_FIRM_ID FROM ACCOUNTS where classlevel = '3')  ";
                lcSQL += " AND  ";
                lcSQL += lcFirmwhere;
                lcSQL += " ORDER BY BOURSE_CODE, stock_code ,due_date, RISKCALLPUT ,price,side ";

                loLdcommon.moDataadapter = new OracleDataAdapter(lcSQL, loLdcommon.gcConn);
                // Only the first branch's :firmnumber placeholder is bound. The second branch is
                // limited by the text filter lcFirmwhere.
                loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("firmnumber", loLdcommon.gcFirmnumber));

                var lotempexcelcumball = new DataTable();
                loLdcommon.moDataadapter.Fill(lotempexcelcumball);

                // No positions stops the run with message 1112514, before any file is created.
                if (lotempexcelcumball.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = Messagelbl.Message(1112514);
                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    tblFilename = null;
                    return;
                }

                // Keying on stock code lets Rows.Find match margin rows below. If any stock code
                // appears twice or is null, setting the key throws and the run ends in the catch.
                lotempexcelcumball.PrimaryKey = new DataColumn[] { lotempexcelcumball.Columns[Valuelbl.Col_stockcode] };

                // A blank or whitespace path falls back to the system temp folder.
                if (tcFilepath.Trim() == "")
                {
                    lcFileName = Path.GetTempPath();
                }
                else
                {
                    lcFileName = tcFilepath.Trim();
                }

                if (System.IO.Directory.Exists(lcFileName) == false)
                {
                    // If directory creation fails, the method returns a null table without setting
                    // a message here.
                    if (loLdcommon.Createdirectory(lcFileName) == false)
                    {
                        tblFilename = null;
                        return;
                    }
                }

                // The two output paths differ only in the separator constant, Slash or Slash_1.
                var lcOutputfile = lcFileName + Valuelbl.Slash + tcDirectdepositfile;
                var lcOutputfile2 = lcFileName + Valuelbl.Slash_1 + tcDirectdepositfile;

                lcSQL = string.Empty;
                // IMPORTFILES is read without a filter, so the returned table starts with every
                // registered file. The generated paths are appended after them.
                lcSQL += " SELECT FILENAME, RELID, IMPORTFILE_STAT, part AS ypart ,   PG_CVL_COMMON.getAccName('FIRM', B.firm_number) AS Company   ";
                lcSQL += " FROM   IMPORTFILES A,  FIRM_GROUP B  ";
                lcSQL += " WHERE  A.firm_number = B.firm_number(+)  ";

                loLdcommon.moDataadapter = new OracleDataAdapter(lcSQL, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(tblFilename);

                DataRow loRow;
                // Added rows set only FILENAME and RELIDD. All other columns stay DBNull.
                loRow = tblFilename.NewRow();
                loRow[Valuelbl.Col_FILENAME] = lcOutputfile;
                loRow[Valuelbl.Col_RELIDD] = 0;
                tblFilename.Rows.Add(loRow);

                // A second deposit file is listed only for CUMBALLVAD, which splits its output
                // across two files.
                if (tcFormulatype.Trim() == "CUMBALLVAD")
                {
                    loRow = tblFilename.NewRow();
                    loRow[Valuelbl.Col_FILENAME] = lcOutputfile2;
                    loRow[Valuelbl.Col_RELIDD] = 0;
                    tblFilename.Rows.Add(loRow);
                }


                // StreamWriter replaces any existing file. CUMBALLVD gets the option output
                // header; every other formula type gets the holdings header.
                sw = new StreamWriter(lcOutputfile);
                if (tcFormulatype.Trim() == "CUMBALLVD")
                {
                    sw.WriteLine(Valuelbl.HeaderCumballOptoput);
                }
                else
                {
                    sw.WriteLine(Valuelbl.HeaderCumballvDholdings);
                }


                if (tcFormulatype.Trim() == "CUMBALLVAD")
                {
                    // sw2 exists only for CUMBALLVAD, which is also the only case below that
                    // writes to it.
                    sw2 = new StreamWriter(lcOutputfile2);
                    sw2.WriteLine(Valuelbl.HeaderCumballvDholdings);
                }

                // lnReadRow counts every margin row. lnWriteRow counts written lines, and under
                // CUMBALLVAD it covers both files.
                long lnReadRow = 0;
                long lnWriteRow = 0;

                int liRow = 0;
                while (liRow <= loMarginexcelresult.Rows.Count - 1)
                {
                    lnReadRow = lnReadRow + 1;

                    // Margin rows with no matching position are counted as read but produce no
                    // output.
                    var loRows = lotempexcelcumball.Rows.Find(loMarginexcelresult.Rows[liRow][Valuelbl.Col_stockcode]);

                    if (loRows != null)
                    {
                        switch (tcFormulatype.Trim())
                        {
                            case "CUMBALLOPTION":
                                // CUMBALLOPTION writes the negated sum of cum1 to cum6. For
                                // example, 10, 0, -5, 2, 0 and 3 sum to 10, and "-10" is written
                                // after the export code.
                                var lnOutput = Convert.ToDouble(loMarginexcelresult.Rows[liRow][Valuelbl.Col_cum1])
                                                + Convert.ToDouble(loMarginexcelresult.Rows[liRow][Valuelbl.Col_cum2])
                                                + Convert.ToDouble(loMarginexcelresult.Rows[liRow][Valuelbl.Col_cum3])
                                                + Convert.ToDouble(loMarginexcelresult.Rows[liRow][Valuelbl.Col_cum4])
                                                + Convert.ToDouble(loMarginexcelresult.Rows[liRow][Valuelbl.Col_cum5])
                                                + Convert.ToDouble(loMarginexcelresult.Rows[liRow][Valuelbl.Col_cum6]);
                                sw.WriteLine(Convert.ToString(loMarginexcelresult.Rows[liRow][Valuelbl.Col_export1]).Trim()
                                            + Valuelbl.Comma + Convert.ToString(lnOutput * -1)
                                            + Valuelbl.Comma_1);
                                lnWriteRow = lnWriteRow + 1;

                                break;
                            case "CUMBALLVD":

                                // When cum7 is non-zero the value is cum6 plus cum9; otherwise it
                                // is cum1. For example, cum7=1, cum6=4 and cum9=6 give 10 and
                                // write -10, while cum7=0 and cum1=7 write -7.
                                var lnWCVD = Convert.ToInt32(loMarginexcelresult.Rows[liRow][Valuelbl.Col_cum7])
                                            != 0
                                            ? Convert.ToDouble(loMarginexcelresult.Rows[liRow][Valuelbl.Col_cum6])
                                                + Convert.ToDouble(loMarginexcelresult.Rows[liRow][Valuelbl.Col_cum9])
                                            : Convert.ToDouble(loMarginexcelresult.Rows[liRow][Valuelbl.Col_cum1]);

                                // The same sequence of separators is written whatever cum7 holds;
                                // only the field text changes. When cum7 is zero, the payoff text
                                // comes from cum8: ORDER_BUY selects the long-position wording and
                                // anything else selects the short-position wording.
                                sw.WriteLine(Convert.ToString(loMarginexcelresult.Rows[liRow][Valuelbl.Col_export1]).Trim()
                                            + Valuelbl.Comma + (Convert.ToInt32(loMarginexcelresult.Rows[liRow][Valuelbl.Col_cum7]) != 0 ? Valuelbl.Hyphen : "")
                                            + Valuelbl.Comma + Convert.ToString((lnWCVD) * -1)
                                            + Valuelbl.Comma + (Convert.ToInt32(loMarginexcelresult.Rows[liRow][Valuelbl.Col_cum7]) == 0 ? Valuelbl.BlankMissMatchMBDMM : "")
                                            + Valuelbl.Comma + (Convert.ToInt32(loMarginexcelresult.Rows[liRow][Valuelbl.Col_cum7]) == 0 ? Valuelbl.blankSpace : "")
                                            + Valuelbl.Comma + (Convert.ToInt32(loMarginexcelresult.Rows[liRow][Valuelbl.Col_cum7]) != 0 ? Valuelbl.Hyphen2 : "")
                                            + Valuelbl.Comma + (Convert.ToInt32(loMarginexcelresult.Rows[liRow][Valuelbl.Col_cum7]) != 0 ? Valuelbl.Hyphen : (Convert.ToString(loMarginexcelresult.Rows[liRow][Valuelbl.Col_cum8]) == Valuelbl.ORDER_BUY
                                                                                                                                        ? Valuelbl.MISFORMATIVE_payoff_on_Long_position
                                                                                                                                          : Valuelbl.MISFORMATIVE_payoff_on_Short_position))

                                            + Valuelbl.Comma + (Convert.ToInt32(loMarginexcelresult.Rows[liRow][Valuelbl.Col_cum7]) != 0 ? "" : Valuelbl.C_1_year_holding_period)
                                            + Valuelbl.Comma + (Convert.ToInt32(loMarginexcelresult.Rows[liRow][Valuelbl.Col_cum7]) != 0 ? "" : Valuelbl.Hyphen2)
                                            + Valuelbl.Comma + (Convert.ToInt32(loMarginexcelresult.Rows[liRow][Valuelbl.Col_cum7]) != 0 ? "" : Valuelbl.Hyphen2)
                                            + Valuelbl.Comma + (Convert.ToInt32(loMarginexcelresult.Rows[liRow][Valuelbl.Col_cum7]) != 0 ? "" : Valuelbl.segregated_2year_haircut)
                                            + Valuelbl.Comma + (Convert.ToInt32(loMarginexcelresult.Rows[liRow][Valuelbl.Col_cum7]) != 0 ? "" : Valuelbl.Other_haircut)
                                            + Valuelbl.Comma_1);

                                lnWriteRow = lnWriteRow + 1;

                                break;


                            case "CUMBALLVAD":

                                // The first file gets cum1 minus cum6 plus cum4. For example, 100,
                                // 30 and 5 give 75, written as -75, and a zero result writes no
                                // line.
                                var lnWCVAD = System.Convert.ToDouble(loMarginexcelresult.Rows[liRow][Valuelbl.Col_cum1]) -
                                              Convert.ToDouble(loMarginexcelresult.Rows[liRow][Valuelbl.Col_cum6]) + Convert.ToDouble(loMarginexcelresult.Rows[liRow][Valuelbl.Col_cum4]);

                                if (lnWCVAD != 0)
                                {
                                    sw.WriteLine(Convert.ToString(loMarginexcelresult.Rows[liRow][Valuelbl.Col_export1]).Trim()
                                                + Valuelbl.Comma + Convert.ToString((lnWCVAD) * -1)
                                                + Valuelbl.Comma_1);
                                    lnWriteRow = lnWriteRow + 1;

                                }

                                // The second file gets cum6 on its own, negated; with cum6=30 it
                                // writes -30. Zero is skipped independently of the first file.
                                lnWCVAD = Convert.ToDouble(loMarginexcelresult.Rows[liRow][Valuelbl.Col_cum6]);
                                if (lnWCVAD != 0)
                                {
                                    sw2.WriteLine(Convert.ToString(loMarginexcelresult.Rows[liRow][Valuelbl.Col_export1]).Trim()
                                                + Valuelbl.Comma + Convert.ToString((lnWCVAD) * -1)
                                                + Valuelbl.Comma_2);
                                    lnWriteRow = lnWriteRow + 1;
                                }

                                break;
                        }
                    }

                    liRow = liRow + 1;
                }

                // The writers are closed before registration so that the file length and last
                // write time include all flushed lines.
                if (sw != null) { sw.Close(); }
                if (sw2 != null) { sw2.Close(); }

                // The first output is registered with the transaction date, the row counts, its
                // size on disk and its timestamp.
                loLdcommon.setUserImportFilesstat(tdTransactiondate,
                                        OtpCommon.FileType.CMB_margin_allocation.ToString("g")
                                        , lcOutputfile
                                        , Valuelbl.blanks
                                        , Valuelbl.blanks
                                        , 0, lnReadRow, lnWriteRow, new System.IO.FileInfo(lcOutputfile).Length, System.IO.File.GetLastWriteTime(lcOutputfile), 0, 0);

                if (tcFormulatype.Trim() == "CUMBALLVAD")
                {
                    // Under CUMBALLVAD the second file is registered with the same combined read
                    // and write counts as the first.
                    loLdcommon.setUserImportFilesstat(tdTransactiondate,
                                            OtpCommon.FileType.CMB_margin_allocation.ToString("g")
                                            , lcOutputfile2
                                            , Valuelbl.blanks
                                            , Valuelbl.blanks
                                            , 0, lnReadRow, lnWriteRow, new System.IO.FileInfo(lcOutputfile2).Length, System.IO.File.GetLastWriteTime(lcOutputfile2), 0, 0);
                }


                // Creating Derivative holding files

                if (tcFormulatype.Trim() != "CUMBALLVAD")
                {
                    // The path variable and writer are reused for the derivatives holding file.
                    // The earlier writer was closed above, so reassigning it is safe.
                    lcOutputfile = lcFileName + Valuelbl.Slash + tcDerivativesdepositfile;
                    loRow = tblFilename.NewRow();
                    loRow[Valuelbl.Col_FILENAME] = lcOutputfile;
                    loRow[Valuelbl.Col_RELIDD] = 0;
                    tblFilename.Rows.Add(loRow);

                    sw = new StreamWriter(lcOutputfile);
                    sw.WriteLine(Valuelbl.HeaderCumballvDholdings);

                    // The counters restart so this file is registered with its own totals.
                    lnReadRow = 0;
                    lnWriteRow = 0;
                    for (liRow = 0; liRow <= loMarginexcelresult.Rows.Count - 1; liRow++)
                    {
                        lnReadRow = lnReadRow + 1;

                        var loRows = lotempexcelcumball.Rows.Find(loMarginexcelresult.Rows[liRow][Valuelbl.Col_stockcode]);

                        if (loRows != null)
                        {
                            // Only positions whose HEDGE_FUND_FLAG value equals ORDER_BUY are
                            // considered.
                            if (Convert.ToString(loRows[Valuelbl.Col_HEDGE_FUND_FLAG]) == Valuelbl.ORDER_BUY)
                            {

                                // Only CUMBALLOPTION writes lines here. For other formula types
                                // this file holds just the header, and each matched row is counted
                                // only as read.
                                if (tcFormulatype.Trim() == OtpCommon.SimulationType.CUMBALLOPTION.ToString("g"))
                                {
                                    double lnWritedata = 0;
                                    // For a negative cum1, the magnitude plus interest cost is
                                    // taken. When the realised loss is non-zero, the smaller of
                                    // that figure and the realised loss is added, and the total is
                                    // negated. For example, cum1=-50, interest 5 and realised loss
                                    // 20 give 55+20=75, stored as -75 and written as 75.
                                    if (System.Convert.ToDouble(loMarginexcelresult.Rows[liRow][Valuelbl.Col_cum1]) < 0)
                                    {
                                        lnWritedata = Math.Abs(Convert.ToDouble(loMarginexcelresult.Rows[liRow][Valuelbl.Col_cum1])) + Convert.ToDouble(loMarginexcelresult.Rows[liRow][Valuelbl.Col_interestcostloss]);
                                        if (Convert.ToDouble(loMarginexcelresult.Rows[liRow][Valuelbl.Col_vadrealisedloss]) != 0)
                                        {
                                            lnWritedata = lnWritedata + (lnWritedata < Convert.ToDouble(loMarginexcelresult.Rows[liRow][Valuelbl.Col_vadrealisedloss]) ? lnWritedata : Convert.ToDouble(loMarginexcelresult.Rows[liRow][Valuelbl.Col_vadrealisedloss]));
                                        }
                                        lnWritedata = lnWritedata * -1;
                                    }
                                    else
                                    {
                                        // For cum1 at or above zero, interest cost is subtracted.
                                        // A negative result with a non-zero realised loss is
                                        // turned positive and raised by the smaller of the two.
                                        // For example, cum1=10, interest 25 and loss 40 give -15,
                                        // then 15+15=30, written as -30. A non-negative result
                                        // such as 25 is written as -25.
                                        lnWritedata = Convert.ToDouble(loMarginexcelresult.Rows[liRow][Valuelbl.Col_cum1]) - Convert.ToDouble(loMarginexcelresult.Rows[liRow][Valuelbl.Col_interestcostloss]);
                                        if (Convert.ToDouble(loMarginexcelresult.Rows[liRow][Valuelbl.Col_vadrealisedloss]) != 0
                                            && lnWritedata < 0)
                                        {
                                            lnWritedata = Math.Abs(lnWritedata);
                                            lnWritedata = lnWritedata + (lnWritedata < Convert.ToDouble(loMarginexcelresult.Rows[liRow][Valuelbl.Col_vadrealisedloss]) ? lnWritedata : Convert.ToDouble(loMarginexcelresult.Rows[liRow][Valuelbl.Col_vadrealisedloss]));
                                        }
                                    }
                                    // The holding files use their own separator constants, Comma_3
                                    // and Comma_4, rather than those of the deposit files.
                                    sw.WriteLine(Convert.ToString(loMarginexcelresult.Rows[liRow][Valuelbl.Col_export1]).Trim()
                                                + Valuelbl.Comma_3 + Convert.ToString((lnWritedata) * -1)
                                                + Valuelbl.Comma_4);
                                    lnWriteRow = lnWriteRow + 1;

                                }
                            }
                        }
                    }

                    if (sw != null) { sw.Close(); }

                    // The derivatives holding file is registered with counts from its own loop
                    // only.
                    loLdcommon.setUserImportFilesstat(tdTransactiondate,
                                                OtpCommon.FileType.CMB_margin_allocation.ToString("g")
                                                , lcOutputfile
                                                , Valuelbl.blanks
                                                , Valuelbl.blanks
                                                , 0, lnReadRow, lnWriteRow, new System.IO.FileInfo(lcOutputfile).Length, System.IO.File.GetLastWriteTime(lcOutputfile), 0, 0);

                    #region "Open Stock holding files"
                    // The stock holding file follows the same pattern but filters on
                    // STOCK_HOLD_FLAG and writes cum1 negated with no adjustments.
                    lcOutputfile = lcFileName + Valuelbl.Slash + tcComDerivativesdepositfile;
                    loRow = tblFilename.NewRow();
                    loRow[Valuelbl.Col_FILENAME] = lcOutputfile;
                    loRow[Valuelbl.Col_RELIDD] = 0;
                    tblFilename.Rows.Add(loRow);

                    sw = new StreamWriter(lcOutputfile);
                    sw.WriteLine(Valuelbl.HeaderCumballvDholdings);

                    lnReadRow = 0;
                    lnWriteRow = 0;
                    for (liRow = 0; liRow <= loMarginexcelresult.Rows.Count - 1; liRow++)
                    {
                        lnReadRow = lnReadRow + 1;

                        var loRows = lotempexcelcumball.Rows.Find(loMarginexcelresult.Rows[liRow][Valuelbl.Col_stockcode]);

                        if (loRows != null)
                        {
                            // Positions whose STOCK_HOLD_FLAG value is not ORDER_BUY are skipped
                            // even when the stock matches.
                            if (Convert.ToString(loRows[Valuelbl.Col_STOCK_HOLD_FLAG]) == Valuelbl.ORDER_BUY)
                            {
                                if (tcFormulatype.Trim() == OtpCommon.SimulationType.CUMBALLOPTION.ToString("g"))
                                {
                                    double lnWritedata = System.Convert.ToDouble(loMarginexcelresult.Rows[liRow][Valuelbl.Col_cum1]);

                                    sw.WriteLine(Convert.ToString(loMarginexcelresult.Rows[liRow][Valuelbl.Col_export1]).Trim()
                                                + Valuelbl.Comma_5 + Convert.ToString(lnWritedata * -1)
                                                + Valuelbl.Comma_6);
                                    lnWriteRow = lnWriteRow + 1;

                                }
                            }
                        }
                    }

                    if (sw != null) { sw.Close(); }

                    loLdcommon.setUserImportFilesstat(tdTransactiondate,
                                                OtpCommon.FileType.CMB_margin_allocation.ToString("g")
                                                , lcOutputfile
                                                , Valuelbl.blanks
                                                , Valuelbl.blanks
                                                , 0, lnReadRow, lnWriteRow, new System.IO.FileInfo(lcOutputfile).Length, System.IO.File.GetLastWriteTime(lcOutputfile), 0, 0);

                    #endregion
                }

                // Success message 268337 is set only on this path, after every file has been
                // written and registered.
                loLdcommon.gcErrormessage = Messagelbl.Message(268337);
                if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }

                // The writers were already closed above. Disposing them again does nothing, and
                // clearing the references keeps later code from using them.
                if (sw != null) { sw.Dispose(); }
                sw = null;
                if (sw2 != null) { sw2.Dispose(); }
                sw2 = null;

                if (lotempexcelcumball != null) { lotempexcelcumball.Dispose(); }
                lotempexcelcumball = null;
                loRow = null;
                lcSQL = null;

                if (loMarginexcelresult != null) { loMarginexcelresult.Dispose(); }
                loMarginexcelresult = null;
                return;
            }

            catch (Exception a)
            {
                int liRow55 = 0;
                // A number is recovered from the stack trace for the error text. It is the first
                // run of digits found six characters past where column_i appears. If the pattern
                // is missing or matches at position 0, the number stays 0.
                if (Regex.IsMatch(a.StackTrace, Valuelbl.regex_column_i))
                {
                    if (Regex.Match(a.StackTrace, Valuelbl.regex_column_i).Index > 0)
                    {
                        liRow55 = Convert.ToInt32(Regex.Match(a.StackTrace.Substring(a.StackTrace.IndexOf(Valuelbl.column_i, 0) + 6), @"\d+").Value);
                    }
                }

                // Open writers are closed so the partially written files are released.
                if (sw != null)
                { sw.Close(); }

                if (sw != null) { sw.Dispose(); }
                sw = null;
                if (sw2 != null) { sw2.Close(); }
                if (sw2 != null) { sw2.Dispose(); }
                sw2 = null;
                // A null table tells the caller the run failed, even if some files were already
                // written.
                tblFilename = null;

                // The error text combines the exception message, this method's name and the number
                // recovered from the stack trace.
                loLdcommon.gcErrormessage = Messagelbl.MessageException + a.Message + Environment.NewLine
                                            + Messagelbl.MessageStacktrace + MethodBase.GetCurrentMethod().Name + " Line :" + liRow55.ToString();
                // The log entry includes the caller's firm filter and the last SQL text built
                // before the failure.
                loLdcommon.WriteToErrorLog(Valuelbl.ValueE, a.StackTrace, loLdcommon.gcErrormessage
                                            , tcFirmfilter, Valuelbl.blanks, lcSQL);
                if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
            }
            finally
            {
                // This runs on every exit, including early returns. The caller's adapter and
                // connection are disposed and gcConn is set to null, so a new connection must be
                // assigned before the next call.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }

    }
}
