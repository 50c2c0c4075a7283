/*
 * Writes Cumballa export text files from a table of position rows: one set of six comma-separated
 * files for each run of rows sharing a FIRMCODE and, when tnIpaddress is 1, one combined set of
 * six under a fixed prefix. Cumballafilewrite opens the first firm's files and walks the rows in
 * table order. On each change of FIRMCODE it closes the current set, logs each file's record
 * count, size and write time through setUserImportFilesstat, and opens the next firm's set. Only
 * rows whose VALTYPE is 17 produce data lines, and tcCumballaversioncontrol (GENERIC, NEW or
 * NEWCL) decides which lines are written and how their fields are built. Every file path is also
 * appended to the caller's tblCumballaFilename table, and an exception inside the main block is
 * caught and reported through loLdcommon.gcErrormessage and its error log.
 */
using System;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using BLL;
using Ldcommon;

namespace Stockfileacrossctcl
{
    public partial class stockfile : BllDisposable
    {
        #region" cumballafile "

        // Header lines of the Cumballa files: the names of the fields that the lines written
        // under each carry, in their order.
        private const string cgOldcumballaheader = "FIRMCODE,ACATYPE,QUANTITY,CP_FLAG,FANDO_BUYQTY,MARKUP,PS_FOCQTY,REBATEDELTA,FANDO_ARGQTY,AEXERATE,INSTYPE,EXPIRYDATE";
        /// <summary>
        /// Header of the detail file for NEW and NEWCL. Its trailing comma matches the comma those
        /// versions write after EXPIRYDATE on each detail line. The old header above is used for
        /// any other version, GENERIC included, and has twelve names with no trailing comma.
        /// </summary>
        private const string cgCumballaheader = "FIRMCODE,ACATYPE,QUANTITY,P_FLAG,C_FLAG,MARKUP,PS_FOCQTY,REBATEDELTA,AEXERATE,INSTYPE,EXPIRYDATE,";
        /// <summary>
        /// Header of every bill file. GENERIC and NEW bill lines fill all nine names, while NEWCL
        /// bill lines leave out the rebate delta and carry eight fields.
        /// </summary>
        private const string cgBillheader = "FIRMCODE,ACATYPE,ARGQTY,A_FLAG,MARKUP,REBATEDELTA,AEXERATE,INSTYPE,EXPIRYDATE";
        /// <summary>
        /// Header of the arbitrage file for every version except NEWCL. NETQTY is named twice
        /// because the FLAG 1 lines of GENERIC and NEW write the floored net quantity in both the
        /// third and the sixth field.
        /// </summary>
        private const string cgArgmntheader = "FIRMCODE,ACATYPE,NETQTY,CP_FLAG,MARKUP,NETQTY,REBATEDELTA,INSTYPE,EXPIRYDATE";
        /// <summary>
        /// Header of the NEWCL arbitrage file, whose lines come only from HOSTFLAG 1 rows and have
        /// exactly these five fields.
        /// </summary>
        private const string cgClsummaryheader = "FIRMCODE,ACATYPE,FULLPROFIT,MARKUP,INTRADAYARG";
        /// <summary>
        /// Header of the scrip summary file. Its trailing comma matches the comma that every scrip
        /// line ends with after the rebate delta.
        /// </summary>
        private const string cgScripsummaryheader = "FIRMCODE,ACATYPE,N_FLAG,MARKUP,HOSTNOTIONAL,REBATEDELTA,";
        /// <summary>
        /// Header of the first breakup file. TURNOVER is written floored, BROKFULL with two
        /// decimals, and BROKERAGERATE as BROKFULL divided by the unfloored turnover.
        /// </summary>
        private const string cgCumsummaryheader = "FIRMCODE,ACATYPE,FIRMNAME,TURNOVER,BROKFULL,BROKERAGERATE";
        /// <summary>
        /// The notional breakup file shares the summary header because the turnover lines sent to
        /// either breakup file are built by the same expression.
        /// </summary>
        private const string cgNotionalheader = cgCumsummaryheader;

        /// <summary>
        /// Preconditions: tblCumballadetails needs at least one row, since the first firm's paths
        /// come from Rows[0]. With no rows, Rows[0] throws and control reaches the catch block
        /// before any file is opened. tblCumballaFilename must already have filename and fileno
        /// columns; rows are only appended to it, never cleared. tcExchangeOperation is trimmed
        /// before the try block, so a null there throws straight to the caller. Columns read by
        /// name must exist in the table and hold values that Convert can turn into numbers.
        /// </summary>
        public void Cumballafilewrite(ldclasslibrary loLdcommon, System.Data.DataTable tblCumballadetails, string tcCumballaversioncontrol, double tnAboveage, int tnIgnoreCashapprovedscrip, DateTime tdPoadate, int tnIpaddress, string tcPathname, string tcExportdatafor, ref System.Data.DataTable tblCumballaFilename, int tnProductbreakup, string tcExchangeOperation, int tnFirstoperation, int tnSecondoperation)
        {
            // The twelve writers are declared outside the try block so the catch block can close
            // whichever of them were opened before a failure. The six _Cloud writers stay null
            // unless tnIpaddress is 1.
            StreamWriter loSw_Cumballadetail = null;
            StreamWriter loSw_Billdetail = null;
            StreamWriter loSw_Argdetail = null;
            StreamWriter loSw_Scripdetail = null;
            StreamWriter loSw_Cummarybreakup = null;
            StreamWriter loSw_Notionalbreakup = null;
            StreamWriter loSw_Cumballadetail_Cloud = null;
            StreamWriter loSw_Billdetail_Cloud = null;
            StreamWriter loSw_Argdetail_Cloud = null;
            StreamWriter loSw_Scripdetail_Cloud = null;
            StreamWriter loSw_Cummarybreakup_Cloud = null;
            StreamWriter loSw_Notionalbreakup_Cloud = null;
            // Read only by the turnover branches of NEW and NEWCL. GENERIC never writes turnover
            // lines, and neither does an unknown version, so their breakup files hold just their
            // headers.
            bool llIncNotional = false;

            // The value is trimmed, so padding spaces do not matter. The comparison is still
            // case-sensitive: nsefo counts as another exchange and sets llIncNotional to true.
            if (tcExchangeOperation.Trim() != "NSEFO")
            {
                llIncNotional = true;
            }

            // Everything from building paths to the final logging runs inside this block. A
            // failure at any step, including a column value that Convert cannot turn into a
            // number, ends in the catch block, where the writers are closed.
            try
            {
                // Per-firm record counters, one for each of the six per-firm files. They are reset
                // at every change of firm and passed to setUserImportFilesstat as the number of
                // data lines written. lnTradeCount counts the lines of the first breakup file, and
                // lnNotionalRecCount those of the second.
                long lnCumDetailRecCount = 0;
                long lnBillDetailRecCount = 0;
                long lnArgDetailRecCount = 0;
                long lnScripSummaryRecCount = 0;
                long lnNotionalRecCount = 0;
                long lnTradeCount = 0;
                // The _Cl counters belong to the combined files, which span all firms. Unlike the
                // per-firm counters, they are never reset inside the loop.
                long lnCumDetailRecCount_Cl = 0;
                long lnBillDetailRecCount_Cl = 0;
                long lnArgDetailRecCount_Cl = 0;
                long lnScripSummaryRecCount_Cl = 0;
                long lnNotionalRecCount_Cl = 0;
                long lnTradeCount_Cl = 0;

                // These path variables outlive each firm group. After a change of firm they hold
                // the new firm's names, and after the loop they still hold the last firm's names,
                // which the final stats calls rely on.
                string lcCumballadetailpath = "";
                string lcBilldetailpath = "";
                string lcArgdetailpath = "";
                string lcScripdetailpath = "";
                string lcCummarybreakuppath = "";
                string lcNotionalbreakuppath = "";

                // Per-firm names are tcPathname, a backslash, the trimmed FIRMCODE, a fixed tag,
                // then the date as two-digit year, month and day, and .txt. For example,
                // tcPathname exp and FIRMCODE " F01 " give exp\F01_Cumdtl_ followed by six date
                // digits and .txt.
                lcCumballadetailpath = tcPathname + @"\" + Convert.ToString(tblCumballadetails.Rows[0]["FIRMCODE"]).Trim() + "_Cumdtl_"+ tdPoadate.ToString("yyMMdd") + ".txt";
                lcBilldetailpath = tcPathname + @"\" + Convert.ToString(tblCumballadetails.Rows[0]["FIRMCODE"]).Trim() + "_Biltrd_"+ tdPoadate.ToString("yyMMdd") + ".txt";
                lcArgdetailpath = tcPathname + @"\" + Convert.ToString(tblCumballadetails.Rows[0]["FIRMCODE"]).Trim() + "_Argmnt_"+ tdPoadate.ToString("yyMMdd") + ".txt";
                lcScripdetailpath = tcPathname + @"\" + Convert.ToString(tblCumballadetails.Rows[0]["FIRMCODE"]).Trim() + "_Scrsum_" + tdPoadate.ToString("yyMMdd") + ".txt";
                // The two breakup files differ only in the number after _bkcmsm_, e.g. 1 and 2
                // give F01_bkcmsm_1_ and F01_bkcmsm_2_ names. If tnFirstoperation equals
                // tnSecondoperation, both writers target one path, and opening the second fails
                // with an IOException while the first holds the file.
                lcCummarybreakuppath = tcPathname + @"\" + Convert.ToString(tblCumballadetails.Rows[0]["FIRMCODE"]).Trim() + "_bkcmsm_" + tnFirstoperation.ToString() + "_" + tdPoadate.ToString("yyMMdd") + ".txt";
                lcNotionalbreakuppath = tcPathname + @"\" + Convert.ToString(tblCumballadetails.Rows[0]["FIRMCODE"]).Trim() + "_bkcmsm_" + tnSecondoperation.ToString() + "_" + tdPoadate.ToString("yyMMdd") + ".txt";

                System.Data.DataRow loRows;

                // Each file is listed in tblCumballaFilename, with fileno 0 for a detail file and
                // 1 for the other five; the same holds for later firms and for the combined set.
                // The first firm's rows are added before its files are opened, so after a failure
                // the table can name files that were never created or were left partial.
                loRows = tblCumballaFilename.NewRow();
                loRows["filename"] = lcCumballadetailpath;
                loRows["fileno"] = 0;

                tblCumballaFilename.Rows.Add(loRows);

                loRows = tblCumballaFilename.NewRow();
                loRows["filename"] = lcBilldetailpath;
                loRows["fileno"] = 1;

                tblCumballaFilename.Rows.Add(loRows);

                loRows = tblCumballaFilename.NewRow();
                loRows["filename"] = lcArgdetailpath;
                loRows["fileno"] = 1;

                tblCumballaFilename.Rows.Add(loRows);

                loRows = tblCumballaFilename.NewRow();
                loRows["filename"] = lcScripdetailpath;
                loRows["fileno"] = 1;

                tblCumballaFilename.Rows.Add(loRows);

                loRows = tblCumballaFilename.NewRow();
                loRows["filename"] = lcCummarybreakuppath;
                loRows["fileno"] = 1;

                tblCumballaFilename.Rows.Add(loRows);

                loRows = tblCumballaFilename.NewRow();
                loRows["filename"] = lcNotionalbreakuppath;
                loRows["fileno"] = 1;

                tblCumballaFilename.Rows.Add(loRows);

                // These stay empty when tnIpaddress is not 1. The final stats calls read them only
                // under the same test.
                string lcCumballadetailpath_Cloud = "";
                string lcBilldetailpath_Cloud = "";
                string lcArgdetailpath_Cloud = "";
                string lcScripdetailpath_Cloud = "";
                string lcCummarybreakuppath_Cloud = "";
                string lcNotionalbreakuppath_Cloud = "";

                // With tnIpaddress 1, a second, combined set of six files is written in the same
                // folder under the fixed BSECDSL_ prefix. These files are opened once, receive
                // every firm's lines, and are closed only after the loop.
                if (tnIpaddress == 1)
                {
                    // The combined names carry no firm code, so only the date and, for the breakup
                    // files, the operation numbers set them apart. Another call for the same
                    // folder and date recreates and overwrites them.
                    lcCumballadetailpath_Cloud = tcPathname + @"\BSECDSL_Cumdtl_" + tdPoadate.ToString("yyMMdd") + ".txt";
                    lcBilldetailpath_Cloud = tcPathname + @"\BSECDSL_Biltrd_" + tdPoadate.ToString("yyMMdd") + ".txt";
                    lcArgdetailpath_Cloud = tcPathname + @"\BSECDSL_Argmnt_" + tdPoadate.ToString("yyMMdd") + ".txt";
                    lcScripdetailpath_Cloud = tcPathname + @"\BSECDSL_Scrsum_" + tdPoadate.ToString("yyMMdd") + ".txt";
                    lcCummarybreakuppath_Cloud = tcPathname + @"\BSECDSL_bkcmsm_" + tnFirstoperation.ToString() + "_" + tdPoadate.ToString("yyMMdd") + ".txt";
                    lcNotionalbreakuppath_Cloud = tcPathname + @"\BSECDSL_bkcmsm_" + tnSecondoperation.ToString() + "_" + tdPoadate.ToString("yyMMdd") + ".txt";

                    loRows = tblCumballaFilename.NewRow();
                    loRows["filename"] = lcCumballadetailpath_Cloud;
                    loRows["fileno"] = 0;
                    tblCumballaFilename.Rows.Add(loRows);

                    loRows = tblCumballaFilename.NewRow();
                    loRows["filename"] = lcBilldetailpath_Cloud;
                    loRows["fileno"] = 1;
                    tblCumballaFilename.Rows.Add(loRows);

                    loRows = tblCumballaFilename.NewRow();
                    loRows["filename"] = lcArgdetailpath_Cloud;
                    loRows["fileno"] = 1;
                    tblCumballaFilename.Rows.Add(loRows);

                    loRows = tblCumballaFilename.NewRow();
                    loRows["filename"] = lcScripdetailpath_Cloud;
                    loRows["fileno"] = 1;
                    tblCumballaFilename.Rows.Add(loRows);

                    loRows = tblCumballaFilename.NewRow();
                    loRows["filename"] = lcCummarybreakuppath_Cloud;
                    loRows["fileno"] = 1;
                    tblCumballaFilename.Rows.Add(loRows);

                    loRows = tblCumballaFilename.NewRow();
                    loRows["filename"] = lcNotionalbreakuppath_Cloud;
                    loRows["fileno"] = 1;
                    tblCumballaFilename.Rows.Add(loRows);

                    // The combined detail file gets the same header choice as the per-firm files:
                    // cgCumballaheader for NEW and NEWCL, and cgOldcumballaheader for any other
                    // value, GENERIC included.
                    loSw_Cumballadetail_Cloud = new StreamWriter(lcCumballadetailpath_Cloud);
                    if (tcCumballaversioncontrol.Trim() == "NEW" || tcCumballaversioncontrol.Trim() == "NEWCL")
                    {
                        loSw_Cumballadetail_Cloud.WriteLine(cgCumballaheader);
                    }
                    else
                    {
                        loSw_Cumballadetail_Cloud.WriteLine(cgOldcumballaheader);
                    }
                    // The bill, scrip and both breakup headers do not depend on the version.
                    loSw_Billdetail_Cloud = new StreamWriter(lcBilldetailpath_Cloud);
                    loSw_Billdetail_Cloud.WriteLine(cgBillheader);
                    loSw_Argdetail_Cloud = new StreamWriter(lcArgdetailpath_Cloud);
                    // Only NEWCL switches the arbitrage header to the five-column summary. Every
                    // other version, unknown values included, keeps cgArgmntheader.
                    loSw_Argdetail_Cloud.WriteLine(tcCumballaversioncontrol.Trim() == "NEWCL" ? cgClsummaryheader : cgArgmntheader);
                    loSw_Scripdetail_Cloud = new StreamWriter(lcScripdetailpath_Cloud);
                    loSw_Scripdetail_Cloud.WriteLine(cgScripsummaryheader);
                    // Both combined breakup files are always created with a header, even though
                    // one call routes turnover lines to just one of them.
                    loSw_Cummarybreakup_Cloud = new StreamWriter(lcCummarybreakuppath_Cloud);
                    loSw_Cummarybreakup_Cloud.WriteLine(cgCumsummaryheader);
                    loSw_Notionalbreakup_Cloud = new StreamWriter(lcNotionalbreakuppath_Cloud);
                    loSw_Notionalbreakup_Cloud.WriteLine(cgNotionalheader);
                }

                // StreamWriter on a path creates the file or truncates an existing one. Rerunning
                // the export for the same firm and date therefore replaces earlier output instead
                // of appending to it.
                loSw_Cumballadetail = new StreamWriter(lcCumballadetailpath);
                if (tcCumballaversioncontrol.Trim() == "NEW" || tcCumballaversioncontrol.Trim() == "NEWCL")
                {
                    loSw_Cumballadetail.WriteLine(cgCumballaheader);
                }
                else
                {
                    loSw_Cumballadetail.WriteLine(cgOldcumballaheader);
                }
                loSw_Billdetail = new StreamWriter(lcBilldetailpath);
                loSw_Billdetail.WriteLine(cgBillheader);
                loSw_Argdetail = new StreamWriter(lcArgdetailpath);
                if (tcCumballaversioncontrol.Trim() == "NEWCL")
                {
                    loSw_Argdetail.WriteLine(cgClsummaryheader);
                }
                else
                {
                    loSw_Argdetail.WriteLine(cgArgmntheader);
                }
                loSw_Scripdetail = new StreamWriter(lcScripdetailpath);
                loSw_Scripdetail.WriteLine(cgScripsummaryheader);
                loSw_Cummarybreakup = new StreamWriter(lcCummarybreakuppath);
                loSw_Cummarybreakup.WriteLine(cgCumsummaryheader);
                loSw_Notionalbreakup = new StreamWriter(lcNotionalbreakuppath);
                loSw_Notionalbreakup.WriteLine(cgNotionalheader);

                // lnTradenorow is the row count of the whole table, not of one firm. Every
                // setUserImportFilesstat call reports it as the input total.
                long lnTradenorow = tblCumballadetails.Rows.Count;
                // lcPartycode holds the untrimmed FIRMCODE of the group being written. The change
                // test below compares raw values, while the paths use the trimmed code.
                string lcPartycode = Convert.ToString(tblCumballadetails.Rows[0]["FIRMCODE"]);
                // Each iteration first handles a possible change of firm and then writes the row's
                // lines, so the first row of a new firm already lands in the new firm's files.
                for (int lnCtrow = 0; lnCtrow <= tblCumballadetails.Rows.Count - 1; lnCtrow++)
                {
                    // An unsorted table would reopen, and so overwrite, an earlier firm's files
                    // when that firm appears again.
                    if (lcPartycode !=Convert.ToString(tblCumballadetails.Rows[lnCtrow]["FIRMCODE"]))
                    {
                        // On a change of firm, the six per-firm writers are closed first, which
                        // flushes their buffers. The file sizes and write times read just below
                        // therefore come from the finished files. The combined writers stay open.
                        if (loSw_Cumballadetail != null)
                        {
                            loSw_Cumballadetail.Close();
                        }

                        if (loSw_Billdetail != null)
                        {
                            loSw_Billdetail.Close();
                        }

                        if (loSw_Argdetail != null)
                        {
                            loSw_Argdetail.Close();
                        }

                        if (loSw_Scripdetail != null)
                        {
                            loSw_Scripdetail.Close();
                        }

                        if (loSw_Cummarybreakup != null)
                        {
                            loSw_Cummarybreakup.Close();
                        }

                        if (loSw_Notionalbreakup != null)
                        {
                            loSw_Notionalbreakup.Close();
                        }

                        // Stats are logged under the previous firm's paths and counters, so these
                        // calls must run before the paths and counters are reassigned below. Each
                        // call passes the path with the version and a completion label, the
                        // table's total row count, the lines written to that file, its length in
                        // bytes and its last write time.
                        loLdcommon.setUserImportFilesstat(System.DateTime.Now, "Cumballa_Export", lcCumballadetailpath + "-" + tcCumballaversioncontrol + " %Completed", "", "", 0, lnTradenorow, lnCumDetailRecCount, new FileInfo(lcCumballadetailpath).Length, File.GetLastWriteTime(lcCumballadetailpath), 0, 0);
                        loLdcommon.setUserImportFilesstat(System.DateTime.Now, "Cumballa_Export", lcBilldetailpath + "-" + tcCumballaversioncontrol + " %Completed", "", "", 0, lnTradenorow, lnBillDetailRecCount, new FileInfo(lcBilldetailpath).Length, File.GetLastWriteTime(lcBilldetailpath), 0, 0);
                        loLdcommon.setUserImportFilesstat(System.DateTime.Now, "Cumballa_Export", lcArgdetailpath + "-" + tcCumballaversioncontrol + " %Completed", "", "", 0, lnTradenorow, lnArgDetailRecCount, new FileInfo(lcArgdetailpath).Length, File.GetLastWriteTime(lcArgdetailpath), 0, 0);
                        loLdcommon.setUserImportFilesstat(System.DateTime.Now, "Cumballa_Export", lcScripdetailpath + "-" + tcCumballaversioncontrol + " %Completed", "", "", 0, lnTradenorow, lnScripSummaryRecCount, new FileInfo(lcScripdetailpath).Length, File.GetLastWriteTime(lcScripdetailpath), 0, 0);
                        // The first breakup file reports lnTradeCount and the second reports
                        // lnNotionalRecCount. A file that received only its header logs a count of
                        // 0 and the byte length of its header.
                        loLdcommon.setUserImportFilesstat(System.DateTime.Now, "Cumballa_Export", lcCummarybreakuppath + "-" + tcCumballaversioncontrol + " %Completed", "", "", 0, lnTradenorow, lnTradeCount, new FileInfo(lcCummarybreakuppath).Length, File.GetLastWriteTime(lcCummarybreakuppath), 0, 0);
                        loLdcommon.setUserImportFilesstat(System.DateTime.Now, "Cumballa_Export", lcNotionalbreakuppath + "-" + tcCumballaversioncontrol + " %Completed", "", "", 0, lnTradenorow, lnNotionalRecCount, new FileInfo(lcNotionalbreakuppath).Length, File.GetLastWriteTime(lcNotionalbreakuppath), 0, 0);

                        // The new firm code becomes the current group, and the counters restart at
                        // zero so that each logged count covers only that firm's file.
                        lcPartycode = Convert.ToString(tblCumballadetails.Rows[lnCtrow]["FIRMCODE"]);

                        lnCumDetailRecCount = 0;
                        lnBillDetailRecCount = 0;
                        lnArgDetailRecCount = 0;
                        lnScripSummaryRecCount = 0;
                        lnNotionalRecCount = 0;
                        lnTradeCount = 0;

                        // Same naming as for the first firm, built from the current row, which is
                        // the first row of the new group.
                        lcCumballadetailpath = tcPathname + @"\" + Convert.ToString(tblCumballadetails.Rows[lnCtrow]["FIRMCODE"]).Trim() + "_Cumdtl_" + tdPoadate.ToString("yyMMdd") + ".txt";
                        lcBilldetailpath = tcPathname + @"\" + Convert.ToString(tblCumballadetails.Rows[lnCtrow]["FIRMCODE"]).Trim() + "_Biltrd_" + tdPoadate.ToString("yyMMdd") + ".txt";
                        lcArgdetailpath = tcPathname + @"\" + Convert.ToString(tblCumballadetails.Rows[lnCtrow]["FIRMCODE"]).Trim() + "_Argmnt_" + tdPoadate.ToString("yyMMdd") + ".txt";
                        lcScripdetailpath = tcPathname + @"\" + Convert.ToString(tblCumballadetails.Rows[lnCtrow]["FIRMCODE"]).Trim() + "_Scrsum_" + tdPoadate.ToString("yyMMdd") + ".txt";
                        lcCummarybreakuppath = tcPathname + @"\" + Convert.ToString(tblCumballadetails.Rows[lnCtrow]["FIRMCODE"]).Trim() + "_bkcmsm_" + tnFirstoperation.ToString() + "_" + tdPoadate.ToString("yyMMdd") + ".txt";
                        lcNotionalbreakuppath = tcPathname + @"\" + Convert.ToString(tblCumballadetails.Rows[lnCtrow]["FIRMCODE"]).Trim() + "_bkcmsm_" + tnSecondoperation.ToString() + "_" + tdPoadate.ToString("yyMMdd") + ".txt";

                        // The writers are reopened before any of the new firm's lines; those lines
                        // are written further down in this same iteration.
                        loSw_Cumballadetail = new StreamWriter(lcCumballadetailpath);
                        // The headers are chosen as for the first firm's files, further up.
                        if (tcCumballaversioncontrol.Trim() == "NEW" || tcCumballaversioncontrol.Trim() == "NEWCL")
                        {
                            loSw_Cumballadetail.WriteLine(cgCumballaheader);
                        }
                        else
                        {
                            loSw_Cumballadetail.WriteLine(cgOldcumballaheader);
                        }
                        loSw_Billdetail = new StreamWriter(lcBilldetailpath);
                        loSw_Billdetail.WriteLine(cgBillheader);
                        loSw_Argdetail = new StreamWriter(lcArgdetailpath);
                        loSw_Argdetail.WriteLine(tcCumballaversioncontrol.Trim() == "NEWCL" ? cgClsummaryheader : cgArgmntheader);
                        loSw_Scripdetail = new StreamWriter(lcScripdetailpath);
                        loSw_Scripdetail.WriteLine(cgScripsummaryheader);
                        loSw_Cummarybreakup = new StreamWriter(lcCummarybreakuppath);
                        loSw_Cummarybreakup.WriteLine(cgCumsummaryheader);
                        loSw_Notionalbreakup = new StreamWriter(lcNotionalbreakuppath);
                        loSw_Notionalbreakup.WriteLine(cgNotionalheader);

                        // The new firm's paths are listed after its files are opened, in the same
                        // order and with the same fileno values as the first firm's.
                        System.Data.DataRow loFilenameRows;
                        loFilenameRows = tblCumballaFilename.NewRow();
                        loFilenameRows["filename"] = lcCumballadetailpath;
                        loFilenameRows["fileno"] = 0;
                        tblCumballaFilename.Rows.Add(loFilenameRows);

                        loFilenameRows = tblCumballaFilename.NewRow();
                        loFilenameRows["filename"] = lcBilldetailpath;
                        loFilenameRows["fileno"] = 1;
                        tblCumballaFilename.Rows.Add(loFilenameRows);

                        loFilenameRows = tblCumballaFilename.NewRow();
                        loFilenameRows["filename"] = lcArgdetailpath;
                        loFilenameRows["fileno"] = 1;
                        tblCumballaFilename.Rows.Add(loFilenameRows);

                        loFilenameRows = tblCumballaFilename.NewRow();
                        loFilenameRows["filename"] = lcScripdetailpath;
                        loFilenameRows["fileno"] = 1;
                        tblCumballaFilename.Rows.Add(loFilenameRows);

                        loFilenameRows = tblCumballaFilename.NewRow();
                        loFilenameRows["filename"] = lcCummarybreakuppath;
                        loFilenameRows["fileno"] = 1;
                        tblCumballaFilename.Rows.Add(loFilenameRows);

                        loFilenameRows = tblCumballaFilename.NewRow();
                        loFilenameRows["filename"] = lcNotionalbreakuppath;
                        loFilenameRows["fileno"] = 1;
                        tblCumballaFilename.Rows.Add(loFilenameRows);
                    }

                    // Rows whose VALTYPE is not 17 write nothing, but they still take part in the
                    // firm-change test above. A firm whose rows all have another VALTYPE still
                    // gets six header-only files. Convert.ToInt16 throws on DBNull or on an
                    // out-of-range value, which ends the export through the catch block.
                    if (Convert.ToInt16(tblCumballadetails.Rows[lnCtrow]["VALTYPE"]) == 17)
                    {
                        // Version strings are trimmed and compared case-sensitively. A value other
                        // than GENERIC, NEW or NEWCL writes no data lines at all, only headers.
                        if (tcCumballaversioncontrol.Trim() == "GENERIC")
                        {
                            Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["TRADEPRICE"]);

                            double lnMarkupValue = 0;
                            double lnRebatedelta = 0;

                            // The rebate delta is REBLIMIT rounded to two decimals. Math.Round
                            // rounds halves to even by default, so 0.125 becomes 0.12, not 0.13.
                            lnRebatedelta = Math.Round(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["REBLIMIT"]), 2);
                            // The markup is a flat 0.01 when WADAYS is at least tnAboveage,
                            // tnAboveage is not 0 and CALCONTYPE is 0; otherwise it is 1 minus
                            // RVALUE, rounded. With tnAboveage 30, WADAYS 45 and CALCONTYPE 0 give
                            // 0.01. WADAYS 10 with RVALUE 0.875 gives 1 - 0.875 = 0.125, which
                            // rounds to 0.12. A tnAboveage of 0 switches the flat markup off.
                            if (Convert.ToInt32(tblCumballadetails.Rows[lnCtrow]["WADAYS"]) >= tnAboveage && tnAboveage != 0 && Convert.ToInt16(tblCumballadetails.Rows[lnCtrow]["CALCONTYPE"]) == 0)
                            {
                                lnMarkupValue = Math.Round(0.01, 2);
                            }
                            else
                            {
                                lnMarkupValue = Math.Round(1 - Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["RVALUE"]), 2);
                            }

                            // A detail line is written when the floored NETQTY, BUYQTY, SELLQTY or
                            // FANDO_ARGQTY is nonzero, or when FANDO_BUYQTY is nonzero before
                            // flooring. Math.Floor rounds toward minus infinity, so 0.4 counts as
                            // zero while -0.4 floors to -1 and passes the test.
                            if (Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["NETQTY"])) != 0 || Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["FANDO_BUYQTY"]) != 0 || Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["BUYQTY"])) != 0 || Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["SELLQTY"])) != 0 || Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["FANDO_ARGQTY"])) != 0)
                            {
                                // Fields follow cgOldcumballaheader, the header GENERIC always
                                // gets. QUANTITY is floor(BUYQTY) plus floor(NETQTY), and the flag
                                // is C only when floor(NETQTY) is above zero. BUYQTY 10.7 and
                                // NETQTY -3.2 give 10 + (-4) = 6 with P, and a net of zero also
                                // gives P. SELLQTY decides whether the line is written but is not
                                // one of its fields. Numbers are turned into text with the current
                                // culture's formatting.
                                loSw_Cumballadetail.WriteLine(tblCumballadetails.Rows[lnCtrow]["FIRMCODE"].ToString().Trim() + "," +
                                Convert.ToString(tblCumballadetails.Rows[lnCtrow]["ACATYPE"]) + "," +
                                Convert.ToString(Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["BUYQTY"])) + Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["NETQTY"]))) + "," +
                                (Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["NETQTY"])) > 0 ? "C" : "P") + "," +
                                Convert.ToString(Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["FANDO_BUYQTY"]))) + "," +
                                Convert.ToString(lnMarkupValue) + "," +
                                Convert.ToString(Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["PS_FOCQTY"]))) + "," +
                                Convert.ToString(lnRebatedelta) + "," +
                                Convert.ToString(Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["FANDO_ARGQTY"]))) + "," +
                                Convert.ToString(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["AEXERATE"])) + "," +
                                Convert.ToString(tblCumballadetails.Rows[lnCtrow]["INSTYPE"]) + "," +
                                Convert.ToString(tblCumballadetails.Rows[lnCtrow]["EXPIRYDATE"]));
                                // Counting is per file, so the stats logged at a change of firm
                                // and at the end report how many data lines each file received,
                                // not how many rows were read.
                                lnCumDetailRecCount = lnCumDetailRecCount + 1;

                                // The combined file receives the same text as the per-firm file. A
                                // change to one expression must be made in both copies for them to
                                // stay identical.
                                if (tnIpaddress == 1)
                                {
                                    loSw_Cumballadetail_Cloud.WriteLine(tblCumballadetails.Rows[lnCtrow]["FIRMCODE"].ToString().Trim() + "," +
                                    Convert.ToString(tblCumballadetails.Rows[lnCtrow]["ACATYPE"]) + "," +
                                    Convert.ToString(Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["BUYQTY"])) + Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["NETQTY"]))) + "," +
                                    (Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["NETQTY"])) > 0 ? "C" : "P") + "," +
                                    Convert.ToString(Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["FANDO_BUYQTY"]))) + "," +
                                    Convert.ToString(lnMarkupValue) + "," +
                                    Convert.ToString(Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["PS_FOCQTY"]))) + "," +
                                    Convert.ToString(lnRebatedelta) + "," +
                                    Convert.ToString(Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["FANDO_ARGQTY"]))) + "," +
                                    Convert.ToString(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["AEXERATE"])) + "," +
                                    Convert.ToString(tblCumballadetails.Rows[lnCtrow]["INSTYPE"]) + "," +
                                    Convert.ToString(tblCumballadetails.Rows[lnCtrow]["EXPIRYDATE"]));
                                    lnCumDetailRecCount_Cl = lnCumDetailRecCount_Cl + 1;
                                }
                            }

                            // A bill line needs a nonzero floored ARGQTY. The fixed A fills
                            // A_FLAG, and the nine fields follow cgBillheader.
                            if (Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["ARGQTY"])) != 0)
                            {
                                loSw_Billdetail.WriteLine(tblCumballadetails.Rows[lnCtrow]["FIRMCODE"].ToString().Trim() + "," +
                                Convert.ToString(tblCumballadetails.Rows[lnCtrow]["ACATYPE"]) + "," +
                                Convert.ToString(Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["ARGQTY"]))) + ",A," +
                                Convert.ToString(lnMarkupValue) + "," +
                                Convert.ToString(lnRebatedelta) + "," +
                                Convert.ToString(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["AEXERATE"])) + "," +
                                Convert.ToString(tblCumballadetails.Rows[lnCtrow]["INSTYPE"]) + "," +
                                Convert.ToString(tblCumballadetails.Rows[lnCtrow]["EXPIRYDATE"]));
                                lnBillDetailRecCount = lnBillDetailRecCount + 1;

                                if (tnIpaddress == 1)
                                {
                                    loSw_Billdetail_Cloud.WriteLine(tblCumballadetails.Rows[lnCtrow]["FIRMCODE"].ToString().Trim() + "," +
                                    Convert.ToString(tblCumballadetails.Rows[lnCtrow]["ACATYPE"]) + "," +
                                    Convert.ToString(Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["ARGQTY"]))) + ",A," +
                                    Convert.ToString(lnMarkupValue) + "," +
                                    Convert.ToString(lnRebatedelta) + "," +
                                    Convert.ToString(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["AEXERATE"])) + "," +
                                    Convert.ToString(tblCumballadetails.Rows[lnCtrow]["INSTYPE"]) + "," +
                                    Convert.ToString(tblCumballadetails.Rows[lnCtrow]["EXPIRYDATE"]));
                                    lnBillDetailRecCount_Cl = lnBillDetailRecCount_Cl + 1;
                                }
                            }

                            // Only FLAG 1 writes an arbitrage line. C marks a positive floored net
                            // and P marks zero or negative, so NETQTY 5.9 gives 5 with C, and -0.1
                            // gives -1 with P.
                            if (Convert.ToInt16(tblCumballadetails.Rows[lnCtrow]["FLAG"]) == 1)
                            {
                                loSw_Argdetail.WriteLine(tblCumballadetails.Rows[lnCtrow]["FIRMCODE"].ToString().Trim() + "," +
                                Convert.ToString(tblCumballadetails.Rows[lnCtrow]["ACATYPE"]) + "," +
                                Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["NETQTY"])).ToString() + "," +
                                (Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["NETQTY"])) > 0 ? "C" : "P") + "," +
                                Convert.ToString(lnMarkupValue) + "," +
                                Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["NETQTY"])).ToString() + "," +
                                Convert.ToString(lnRebatedelta) + "," +
                                Convert.ToString(tblCumballadetails.Rows[lnCtrow]["INSTYPE"]) + "," +
                                Convert.ToString(tblCumballadetails.Rows[lnCtrow]["EXPIRYDATE"]));
                                lnArgDetailRecCount = lnArgDetailRecCount + 1;

                                if (tnIpaddress == 1)
                                {
                                    loSw_Argdetail_Cloud.WriteLine(tblCumballadetails.Rows[lnCtrow]["FIRMCODE"].ToString().Trim() + "," +
                                    Convert.ToString(tblCumballadetails.Rows[lnCtrow]["ACATYPE"]) + "," +
                                    Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["NETQTY"])).ToString() + "," +
                                    (Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["NETQTY"])) > 0 ? "C" : "P") + "," +
                                    Convert.ToString(lnMarkupValue) + "," +
                                    Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["NETQTY"])).ToString() + "," +
                                    Convert.ToString(lnRebatedelta) + "," +
                                    Convert.ToString(tblCumballadetails.Rows[lnCtrow]["INSTYPE"]) + "," +
                                    Convert.ToString(tblCumballadetails.Rows[lnCtrow]["EXPIRYDATE"]));
                                    lnArgDetailRecCount_Cl = lnArgDetailRecCount_Cl + 1;
                                }
                            }

                            // The scrip test uses the raw HOSTNOTIONAL, so 0.3 passes the test yet
                            // is written as its floor, 0. The literal N fills N_FLAG.
                            if (Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["HOSTNOTIONAL"]) != 0)
                            {
                                loSw_Scripdetail.WriteLine(tblCumballadetails.Rows[lnCtrow]["FIRMCODE"].ToString().Trim() + "," +
                                Convert.ToString(tblCumballadetails.Rows[lnCtrow]["ACATYPE"]) + ",N," +
                                Convert.ToString(lnMarkupValue) + "," +
                                Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["HOSTNOTIONAL"])).ToString() + "," +
                                Convert.ToString(lnRebatedelta) + ",");
                                lnScripSummaryRecCount = lnScripSummaryRecCount + 1;

                                if (tnIpaddress == 1)
                                {
                                    loSw_Scripdetail_Cloud.WriteLine(tblCumballadetails.Rows[lnCtrow]["FIRMCODE"].ToString().Trim() + "," +
                                    Convert.ToString(tblCumballadetails.Rows[lnCtrow]["ACATYPE"]) + ",N," +
                                    Convert.ToString(lnMarkupValue) + "," +
                                    Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["HOSTNOTIONAL"])).ToString() + "," +
                                    Convert.ToString(lnRebatedelta) + ",");
                                    lnScripSummaryRecCount_Cl = lnScripSummaryRecCount_Cl + 1;
                                }
                            }
                        }

                        else if (tcCumballaversioncontrol.Trim() == "NEW")
                        {
                            Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["TRADEPRICE"]);

                            double lnMarkupValue = 0;
                            double lnRebatedelta = 0;

                            // NEW derives the rebate delta and markup by the same rule as GENERIC
                            // and NEWCL. A change to that rule must be repeated in all three
                            // version branches.
                            lnRebatedelta = Math.Round(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["REBLIMIT"]), 2);
                            if (Convert.ToInt32(tblCumballadetails.Rows[lnCtrow]["WADAYS"]) >= tnAboveage && tnAboveage != 0 && Convert.ToInt16(tblCumballadetails.Rows[lnCtrow]["CALCONTYPE"]) == 0)
                            {
                                lnMarkupValue = Math.Round(0.01, 2);
                            }
                            else
                            {
                                lnMarkupValue = Math.Round(1 - Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["RVALUE"]), 2);
                            }

                            // NEW's detail test checks FANDO instead of FANDO_BUYQTY and drops
                            // FANDO_ARGQTY. FANDO is compared before flooring, the quantities
                            // after it.
                            if (Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["NETQTY"])) != 0 || Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["FANDO"]) != 0 || Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["BUYQTY"])) != 0 || Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["SELLQTY"])) != 0)
                            {
                                // QUANTITY is floor(BUYQTY) alone when EXPIRYDATE, passed through
                                // the {0:0.00} format (which leaves a string value unchanged),
                                // equals NSEFO. Otherwise it is floor(BUYQTY) + floor(FANDO) -
                                // floor(SHORTQTY), e.g. 20 + 5 - 8 = 17. P and C are fixed
                                // literals, and PS_FOCQTY is floored and then shown with two
                                // decimals, so 4.9 prints as 4.00.
                                loSw_Cumballadetail.WriteLine(tblCumballadetails.Rows[lnCtrow]["FIRMCODE"].ToString().Trim() + "," +
                                Convert.ToString(tblCumballadetails.Rows[lnCtrow]["ACATYPE"]) + "," +
                                (string.Format("{0:0.00}", tblCumballadetails.Rows[lnCtrow]["EXPIRYDATE"]) == "NSEFO" ? Convert.ToString(Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["BUYQTY"]))) : Convert.ToString(Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["BUYQTY"])) + Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["FANDO"])) - Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["SHORTQTY"])))) + ",P,C," +
                                Convert.ToString(lnMarkupValue) + "," +
                                string.Format("{0:0.00}", Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["PS_FOCQTY"]))) + "," +
                                Convert.ToString(lnRebatedelta) + "," +
                                Convert.ToString(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["AEXERATE"])) + "," +
                                Convert.ToString(tblCumballadetails.Rows[lnCtrow]["INSTYPE"]) + "," +
                                Convert.ToString(tblCumballadetails.Rows[lnCtrow]["EXPIRYDATE"]) + ",");
                                lnCumDetailRecCount = lnCumDetailRecCount + 1;

                                if (tnIpaddress == 1)
                                {
                                    loSw_Cumballadetail_Cloud.WriteLine(tblCumballadetails.Rows[lnCtrow]["FIRMCODE"].ToString().Trim() + "," +
                                    Convert.ToString(tblCumballadetails.Rows[lnCtrow]["ACATYPE"]) + "," +
                                    (string.Format("{0:0.00}", tblCumballadetails.Rows[lnCtrow]["EXPIRYDATE"]) == "NSEFO" ? Convert.ToString(Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["BUYQTY"]))) : Convert.ToString(Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["BUYQTY"])) + Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["FANDO"])) - Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["SHORTQTY"])))) + ",P,C," +
                                    Convert.ToString(lnMarkupValue) + "," +
                                    string.Format("{0:0.00}", Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["PS_FOCQTY"]))) + "," +
                                    Convert.ToString(lnRebatedelta) + "," +
                                    Convert.ToString(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["AEXERATE"])) + "," +
                                    Convert.ToString(tblCumballadetails.Rows[lnCtrow]["INSTYPE"]) + "," +
                                    Convert.ToString(tblCumballadetails.Rows[lnCtrow]["EXPIRYDATE"]) + ",");
                                    lnCumDetailRecCount_Cl = lnCumDetailRecCount_Cl + 1;
                                }
                            }

                            // A nonzero floored SHORTQTY adds a second detail line for the same
                            // row, with the short quantity in both QUANTITY and PS_FOCQTY. Outside
                            // the NSEFO case the first line subtracts floor(SHORTQTY), so the two
                            // quantities add back up: 17 + 8 = 25 = 20 + 5. This line is written
                            // even when the first one is not, and it counts toward
                            // lnCumDetailRecCount like any other.
                            if (Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["SHORTQTY"])) != 0)
                            {
                                loSw_Cumballadetail.WriteLine(tblCumballadetails.Rows[lnCtrow]["FIRMCODE"].ToString().Trim() + "," +
                                Convert.ToString(tblCumballadetails.Rows[lnCtrow]["ACATYPE"]) + "," +
                                Convert.ToString(Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["SHORTQTY"]))) + ",P,C," +
                                Convert.ToString(lnMarkupValue) + "," +
                                Convert.ToString(Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["SHORTQTY"]))) + "," +
                                Convert.ToString(lnRebatedelta) + "," +
                                Convert.ToString(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["AEXERATE"])) + "," +
                                Convert.ToString(tblCumballadetails.Rows[lnCtrow]["INSTYPE"]) + "," +
                                Convert.ToString(tblCumballadetails.Rows[lnCtrow]["EXPIRYDATE"]) + ",");
                                lnCumDetailRecCount = lnCumDetailRecCount + 1;

                                if (tnIpaddress == 1)
                                {
                                    loSw_Cumballadetail_Cloud.WriteLine(tblCumballadetails.Rows[lnCtrow]["FIRMCODE"].ToString().Trim() + "," +
                                    Convert.ToString(tblCumballadetails.Rows[lnCtrow]["ACATYPE"]) + "," +
                                    Convert.ToString(Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["SHORTQTY"]))) + ",P,C," +
                                    Convert.ToString(lnMarkupValue) + "," +
                                    Convert.ToString(Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["SHORTQTY"]))) + "," +
                                    Convert.ToString(lnRebatedelta) + "," +
                                    Convert.ToString(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["AEXERATE"])) + "," +
                                    Convert.ToString(tblCumballadetails.Rows[lnCtrow]["INSTYPE"]) + "," +
                                    Convert.ToString(tblCumballadetails.Rows[lnCtrow]["EXPIRYDATE"]) + ",");
                                    lnCumDetailRecCount_Cl = lnCumDetailRecCount_Cl + 1;
                                }
                            }

                            // The bill quantity is the sum of the floored ARGQTY and FANDO_ARGQTY,
                            // and either one being nonzero is enough: 3.7 and 2.2 give 3 + 2 = 5.
                            // Values that cancel, such as 4 and -4, still write a line with 0.
                            if (Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["ARGQTY"])) != 0 || Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["FANDO_ARGQTY"])) != 0)
                            {
                                loSw_Billdetail.WriteLine(tblCumballadetails.Rows[lnCtrow]["FIRMCODE"].ToString().Trim() + "," +
                                Convert.ToString(tblCumballadetails.Rows[lnCtrow]["ACATYPE"]) + "," +
                                Convert.ToString(Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["ARGQTY"])) + Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["FANDO_ARGQTY"]))) + ",A," +
                                Convert.ToString(lnMarkupValue) + "," +
                                Convert.ToString(lnRebatedelta) + "," +
                                Convert.ToString(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["AEXERATE"])) + "," +
                                Convert.ToString(tblCumballadetails.Rows[lnCtrow]["INSTYPE"]) + "," +
                                Convert.ToString(tblCumballadetails.Rows[lnCtrow]["EXPIRYDATE"]));
                                lnBillDetailRecCount = lnBillDetailRecCount + 1;

                                if (tnIpaddress == 1)
                                {
                                    loSw_Billdetail_Cloud.WriteLine(tblCumballadetails.Rows[lnCtrow]["FIRMCODE"].ToString().Trim() + "," +
                                    Convert.ToString(tblCumballadetails.Rows[lnCtrow]["ACATYPE"]) + "," +
                                    Convert.ToString(Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["ARGQTY"])) + Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["FANDO_ARGQTY"]))) + ",A," +
                                    Convert.ToString(lnMarkupValue) + "," +
                                    Convert.ToString(lnRebatedelta) + "," +
                                    Convert.ToString(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["AEXERATE"])) + "," +
                                    Convert.ToString(tblCumballadetails.Rows[lnCtrow]["INSTYPE"]) + "," +
                                    Convert.ToString(tblCumballadetails.Rows[lnCtrow]["EXPIRYDATE"]));
                                    lnBillDetailRecCount_Cl = lnBillDetailRecCount_Cl + 1;
                                }
                            }

                            // NEW writes the same arbitrage and scrip lines as GENERIC, under
                            // cgArgmntheader and cgScripsummaryheader.
                            if (Convert.ToInt16(tblCumballadetails.Rows[lnCtrow]["FLAG"]) == 1)
                            {
                                loSw_Argdetail.WriteLine(tblCumballadetails.Rows[lnCtrow]["FIRMCODE"].ToString().Trim() + "," +
                                Convert.ToString(tblCumballadetails.Rows[lnCtrow]["ACATYPE"]) + "," +
                                Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["NETQTY"])).ToString() + "," +
                                (Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["NETQTY"])) > 0 ? "C" : "P") + "," +
                                Convert.ToString(lnMarkupValue) + "," +
                                Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["NETQTY"])).ToString() + "," +
                                Convert.ToString(lnRebatedelta) + "," +
                                Convert.ToString(tblCumballadetails.Rows[lnCtrow]["INSTYPE"]) + "," +
                                Convert.ToString(tblCumballadetails.Rows[lnCtrow]["EXPIRYDATE"]));
                                lnArgDetailRecCount = lnArgDetailRecCount + 1;

                                if (tnIpaddress == 1)
                                {
                                    loSw_Argdetail_Cloud.WriteLine(tblCumballadetails.Rows[lnCtrow]["FIRMCODE"].ToString().Trim() + "," +
                                    Convert.ToString(tblCumballadetails.Rows[lnCtrow]["ACATYPE"]) + "," +
                                    Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["NETQTY"])).ToString() + "," +
                                    (Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["NETQTY"])) > 0 ? "C" : "P") + "," +
                                    Convert.ToString(lnMarkupValue) + "," +
                                    Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["NETQTY"])).ToString() + "," +
                                    Convert.ToString(lnRebatedelta) + "," +
                                    Convert.ToString(tblCumballadetails.Rows[lnCtrow]["INSTYPE"]) + "," +
                                    Convert.ToString(tblCumballadetails.Rows[lnCtrow]["EXPIRYDATE"]));
                                    lnArgDetailRecCount_Cl = lnArgDetailRecCount_Cl + 1;
                                }
                            }

                            if (Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["HOSTNOTIONAL"]) != 0)
                            {
                                loSw_Scripdetail.WriteLine(tblCumballadetails.Rows[lnCtrow]["FIRMCODE"].ToString().Trim() + "," +
                                Convert.ToString(tblCumballadetails.Rows[lnCtrow]["ACATYPE"]) + ",N," +
                                Convert.ToString(lnMarkupValue) + "," +
                                Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["HOSTNOTIONAL"])).ToString() + "," +
                                Convert.ToString(lnRebatedelta) + ",");
                                lnScripSummaryRecCount = lnScripSummaryRecCount + 1;

                                if (tnIpaddress == 1)
                                {
                                    loSw_Scripdetail_Cloud.WriteLine(tblCumballadetails.Rows[lnCtrow]["FIRMCODE"].ToString().Trim() + "," +
                                    Convert.ToString(tblCumballadetails.Rows[lnCtrow]["ACATYPE"]) + ",N," +
                                    Convert.ToString(lnMarkupValue) + "," +
                                    Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["HOSTNOTIONAL"])).ToString() + "," +
                                    Convert.ToString(lnRebatedelta) + ",");
                                    lnScripSummaryRecCount_Cl = lnScripSummaryRecCount_Cl + 1;
                                }
                            }

                            // Turnover lines go to the first breakup file (tnFirstoperation) only
                            // when tcExchangeOperation is NSEFO. For any other exchange they go to
                            // the second breakup file (tnSecondoperation). llIncNotional is fixed
                            // for the whole call.
                            if (Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["TURNOVER"])) != 0)
                            {
                                if (!llIncNotional)
                                {
                                    // The account column is CP_ACATYPE when it has any non-blank
                                    // text, otherwise ACATYPE; a DBNull converts to an empty
                                    // string and so falls back to ACATYPE. FIRMNAME is written
                                    // only alongside a CP_ACATYPE. The rate divides the raw
                                    // BROKFULL by the raw TURNOVER, so 1000.6 and 2.5 give 1000,
                                    // 2.50 and about 0.0025.
                                    loSw_Cummarybreakup.WriteLine(tblCumballadetails.Rows[lnCtrow]["FIRMCODE"].ToString().Trim() + "," +
                                    (string.IsNullOrEmpty(Convert.ToString(tblCumballadetails.Rows[lnCtrow]["CP_ACATYPE"]).Trim()) ? Convert.ToString(tblCumballadetails.Rows[lnCtrow]["ACATYPE"]).Trim() : Convert.ToString(tblCumballadetails.Rows[lnCtrow]["CP_ACATYPE"]).Trim()) + "," +
                                    (string.IsNullOrEmpty(Convert.ToString(tblCumballadetails.Rows[lnCtrow]["CP_ACATYPE"]).Trim()) ? "" : Convert.ToString(tblCumballadetails.Rows[lnCtrow]["FIRMNAME"])) + "," +
                                    Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["TURNOVER"])).ToString() + "," +
                                    string.Format("{0:0.00}", Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["BROKFULL"])) + "," +
                                    Convert.ToString(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["TURNOVER"]) == 0 ? 0 : (Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["BROKFULL"]) / Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["TURNOVER"]))));
                                    // lnTradeCount grows only for the first breakup file. Turnover
                                    // lines routed to the second file count in lnNotionalRecCount
                                    // instead.
                                    lnTradeCount = lnTradeCount + 1;

                                    if (tnIpaddress == 1)
                                    {
                                        // Combined copy of the summary line, counted in
                                        // lnTradeCount_Cl across all firms.
                                        loSw_Cummarybreakup_Cloud.WriteLine(tblCumballadetails.Rows[lnCtrow]["FIRMCODE"].ToString().Trim() + "," +
                                        (string.IsNullOrEmpty(Convert.ToString(tblCumballadetails.Rows[lnCtrow]["CP_ACATYPE"]).Trim()) ? Convert.ToString(tblCumballadetails.Rows[lnCtrow]["ACATYPE"]).Trim() : Convert.ToString(tblCumballadetails.Rows[lnCtrow]["CP_ACATYPE"]).Trim()) + "," +
                                        (string.IsNullOrEmpty(Convert.ToString(tblCumballadetails.Rows[lnCtrow]["CP_ACATYPE"]).Trim()) ? "" : Convert.ToString(tblCumballadetails.Rows[lnCtrow]["FIRMNAME"])) + "," +
                                        Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["TURNOVER"])).ToString() + "," +
                                        string.Format("{0:0.00}", Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["BROKFULL"])) + "," +
                                        Convert.ToString(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["TURNOVER"]) == 0 ? 0 : (Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["BROKFULL"]) / Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["TURNOVER"]))));
                                        lnTradeCount_Cl = lnTradeCount_Cl + 1;
                                    }
                                }
                                else
                                {
                                    // The notional line is built exactly like the summary line
                                    // above; only the target writer and the counter differ.
                                    loSw_Notionalbreakup.WriteLine(tblCumballadetails.Rows[lnCtrow]["FIRMCODE"].ToString().Trim() + "," +
                                    (string.IsNullOrEmpty(Convert.ToString(tblCumballadetails.Rows[lnCtrow]["CP_ACATYPE"]).Trim()) ? Convert.ToString(tblCumballadetails.Rows[lnCtrow]["ACATYPE"]).Trim() : Convert.ToString(tblCumballadetails.Rows[lnCtrow]["CP_ACATYPE"]).Trim()) + "," +
                                    (string.IsNullOrEmpty(Convert.ToString(tblCumballadetails.Rows[lnCtrow]["CP_ACATYPE"]).Trim()) ? "" : Convert.ToString(tblCumballadetails.Rows[lnCtrow]["FIRMNAME"])) + "," +
                                    Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["TURNOVER"])).ToString() + "," +
                                    string.Format("{0:0.00}", Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["BROKFULL"])) + "," +
                                    Convert.ToString(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["TURNOVER"]) == 0 ? 0 : (Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["BROKFULL"]) / Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["TURNOVER"]))));
                                    lnNotionalRecCount = lnNotionalRecCount + 1;

                                    if (tnIpaddress == 1)
                                    {
                                        loSw_Notionalbreakup_Cloud.WriteLine(tblCumballadetails.Rows[lnCtrow]["FIRMCODE"].ToString().Trim() + "," +
                                        (string.IsNullOrEmpty(Convert.ToString(tblCumballadetails.Rows[lnCtrow]["CP_ACATYPE"]).Trim()) ? Convert.ToString(tblCumballadetails.Rows[lnCtrow]["ACATYPE"]).Trim() : Convert.ToString(tblCumballadetails.Rows[lnCtrow]["CP_ACATYPE"]).Trim()) + "," +
                                        (string.IsNullOrEmpty(Convert.ToString(tblCumballadetails.Rows[lnCtrow]["CP_ACATYPE"]).Trim()) ? "" : Convert.ToString(tblCumballadetails.Rows[lnCtrow]["FIRMNAME"])) + "," +
                                        Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["TURNOVER"])).ToString() + "," +
                                        string.Format("{0:0.00}", Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["BROKFULL"])) + "," +
                                        Convert.ToString(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["TURNOVER"]) == 0 ? 0 : (Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["BROKFULL"]) / Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["TURNOVER"]))));
                                        lnNotionalRecCount_Cl = lnNotionalRecCount_Cl + 1;
                                    }
                                }
                            }
                        }
                        else if (tcCumballaversioncontrol.Trim() == "NEWCL")
                        {
                            Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["TRADEPRICE"]);


                            // NEWCL writes no scrip summary lines, so for this version every scrip
                            // file, per firm and combined, holds only cgScripsummaryheader.
                            double lnMarkupValue = 0;
                            double lnRebatedelta = 0;

                            lnRebatedelta = Math.Round(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["REBLIMIT"]), 2);

                            if (Convert.ToInt32(tblCumballadetails.Rows[lnCtrow]["WADAYS"]) >= tnAboveage && tnAboveage != 0 && Convert.ToInt16(tblCumballadetails.Rows[lnCtrow]["CALCONTYPE"])== 0)
                            {
                                lnMarkupValue = Math.Round(0.01, 2);
                            }
                            else
                            {
                                lnMarkupValue = Math.Round(1 - Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["RVALUE"]), 2);
                            }

                            // This test uses NETQTYFULL and unfloored SHORTQTY. Only HOSTFLAG 0
                            // rows reach the per-firm and the combined detail files.
                            if (Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["NETQTYFULL"])) != 0 || Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["SHORTQTY"]) != 0 || Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["BUYQTY"])) != 0)
                            {
                                if (Convert.ToInt32(tblCumballadetails.Rows[lnCtrow]["HOSTFLAG"]) == 0)
                                {
                                    // Fields of the NEWCL detail line: the floored BUYQTY; the raw
                                    // SHORTQTY when EXPIRYDATE converts to the text NSEFO and
                                    // PRODCODE is 0, otherwise 0; the markup; DC_SYMBOL; the raw
                                    // SHORTQTY again; N when PRODCODE is 0, otherwise Y. Then come
                                    // AEXERATE, INSTYPE, EXPIRYDATE and a trailing comma. On an
                                    // NSEFO row with SHORTQTY 3.5, PRODCODE 0 gives 3.5, 3.5 and
                                    // N, while PRODCODE 2 gives 0, 3.5 and Y.
                                    loSw_Cumballadetail.WriteLine(tblCumballadetails.Rows[lnCtrow]["FIRMCODE"].ToString().Trim() + "," +
                                    Convert.ToString(tblCumballadetails.Rows[lnCtrow]["ACATYPE"]) + "," +
                                    Convert.ToString(Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["BUYQTY"]))) + "," +
                                    Convert.ToString(Convert.ToString(tblCumballadetails.Rows[lnCtrow]["EXPIRYDATE"]) == "NSEFO" && Convert.ToInt32(tblCumballadetails.Rows[lnCtrow]["PRODCODE"]) == 0 ? Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["SHORTQTY"]) : 0) + "," +
                                    Convert.ToString(lnMarkupValue) + "," +
                                    Convert.ToString(tblCumballadetails.Rows[lnCtrow]["DC_SYMBOL"]) + "," +
                                    Convert.ToString(tblCumballadetails.Rows[lnCtrow]["SHORTQTY"]) + "," +
                                    (Convert.ToInt32(tblCumballadetails.Rows[lnCtrow]["PRODCODE"]) == 0 ? "N" : "Y") + "," +
                                    Convert.ToString(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["AEXERATE"])) + "," +
                                    Convert.ToString(tblCumballadetails.Rows[lnCtrow]["INSTYPE"]) + "," +
                                    Convert.ToString(tblCumballadetails.Rows[lnCtrow]["EXPIRYDATE"]) + ",");
                                    lnCumDetailRecCount = lnCumDetailRecCount + 1;

                                    if (tnIpaddress == 1)
                                    {
                                        loSw_Cumballadetail_Cloud.WriteLine(tblCumballadetails.Rows[lnCtrow]["FIRMCODE"].ToString().Trim() + "," +
                                        Convert.ToString(tblCumballadetails.Rows[lnCtrow]["ACATYPE"]) + "," +
                                        Convert.ToString(Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["BUYQTY"]))) + "," +
                                        Convert.ToString(Convert.ToString(tblCumballadetails.Rows[lnCtrow]["EXPIRYDATE"]) == "NSEFO" && Convert.ToInt32(tblCumballadetails.Rows[lnCtrow]["PRODCODE"]) == 0 ? Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["SHORTQTY"]) : 0) + "," +
                                        Convert.ToString(lnMarkupValue) + "," +
                                        Convert.ToString(tblCumballadetails.Rows[lnCtrow]["DC_SYMBOL"]) + "," +
                                        Convert.ToString(tblCumballadetails.Rows[lnCtrow]["SHORTQTY"]) + "," +
                                        (Convert.ToInt32(tblCumballadetails.Rows[lnCtrow]["PRODCODE"]) == 0 ? "N" : "Y") + "," +
                                        Convert.ToString(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["AEXERATE"])) + "," +
                                        Convert.ToString(tblCumballadetails.Rows[lnCtrow]["INSTYPE"]) + "," +
                                        Convert.ToString(tblCumballadetails.Rows[lnCtrow]["EXPIRYDATE"]) + ",");
                                        lnCumDetailRecCount_Cl = lnCumDetailRecCount_Cl + 1;
                                    }
                                }
                            }

                            // NEWCL bill lines come only from HOSTFLAG 0 rows. Unlike GENERIC and
                            // NEW, they carry eight fields, with no rebate delta between the
                            // markup and AEXERATE.
                            if (Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["ARGQTY"])) != 0 || Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["FANDO_ARGQTY"])) != 0)
                            {
                                if (Convert.ToInt32(tblCumballadetails.Rows[lnCtrow]["HOSTFLAG"]) == 0)
                                {
                                    loSw_Billdetail.WriteLine(tblCumballadetails.Rows[lnCtrow]["FIRMCODE"].ToString().Trim() + "," +
                                    Convert.ToString(tblCumballadetails.Rows[lnCtrow]["ACATYPE"]) + "," +
                                    Convert.ToString(Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["ARGQTY"])) + Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["FANDO_ARGQTY"]))) + ",A," +
                                    Convert.ToString(lnMarkupValue) + "," +
                                    Convert.ToString(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["AEXERATE"])) + "," +
                                    Convert.ToString(tblCumballadetails.Rows[lnCtrow]["INSTYPE"]) + "," +
                                    Convert.ToString(tblCumballadetails.Rows[lnCtrow]["EXPIRYDATE"]));
                                    lnBillDetailRecCount = lnBillDetailRecCount + 1;

                                    if (tnIpaddress == 1)
                                    {
                                        loSw_Billdetail_Cloud.WriteLine(tblCumballadetails.Rows[lnCtrow]["FIRMCODE"].ToString().Trim() + "," +
                                        Convert.ToString(tblCumballadetails.Rows[lnCtrow]["ACATYPE"]) + "," +
                                        Convert.ToString(Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["ARGQTY"])) + Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["FANDO_ARGQTY"]))) + ",A," +
                                        Convert.ToString(lnMarkupValue) + "," +
                                        Convert.ToString(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["AEXERATE"])) + "," +
                                        Convert.ToString(tblCumballadetails.Rows[lnCtrow]["INSTYPE"]) + "," +
                                        Convert.ToString(tblCumballadetails.Rows[lnCtrow]["EXPIRYDATE"]));
                                        lnBillDetailRecCount_Cl = lnBillDetailRecCount_Cl + 1;
                                    }
                                }
                            }

                            // HOSTFLAG 1 rows go only to the arbitrage file, as a five-column line
                            // of raw FULLPROFIT, markup and raw INTRADAYARG. This matches
                            // cgClsummaryheader, the header of every NEWCL arbitrage file.
                            if (Convert.ToInt16(tblCumballadetails.Rows[lnCtrow]["HOSTFLAG"]) == 1)
                            {
                                // FULLPROFIT or INTRADAYARG being nonzero before any flooring is
                                // enough. FULLPROFIT 0 with INTRADAYARG -12.5 still writes a line
                                // that ends in -12.5.
                                if (Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["FULLPROFIT"]) != 0 || Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["INTRADAYARG"]) != 0)
                                {
                                    loSw_Argdetail.WriteLine(tblCumballadetails.Rows[lnCtrow]["FIRMCODE"].ToString().Trim() + "," +
                                    Convert.ToString(tblCumballadetails.Rows[lnCtrow]["ACATYPE"]) + "," +
                                    Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["FULLPROFIT"]).ToString() + "," +
                                    Convert.ToString(lnMarkupValue) + "," +
                                    Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["INTRADAYARG"]).ToString());
                                    // For NEWCL, arbitrage lines come from HOSTFLAG 1 rows while
                                    // detail and bill lines come from HOSTFLAG 0 rows, so one row
                                    // adds to lnArgDetailRecCount or to the other two counters,
                                    // never to both.
                                    lnArgDetailRecCount = lnArgDetailRecCount + 1;

                                    if (tnIpaddress == 1)
                                    {
                                        loSw_Argdetail_Cloud.WriteLine(tblCumballadetails.Rows[lnCtrow]["FIRMCODE"].ToString().Trim() + "," +
                                        Convert.ToString(tblCumballadetails.Rows[lnCtrow]["ACATYPE"]) + "," +
                                        Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["FULLPROFIT"]).ToString() + "," +
                                        Convert.ToString(lnMarkupValue) + "," +
                                        Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["INTRADAYARG"]).ToString());
                                        lnArgDetailRecCount_Cl = lnArgDetailRecCount_Cl + 1;
                                    }
                                }
                            }

                            // NEWCL turnover lines are the same as NEW's. They are written for
                            // every VALTYPE 17 row with a nonzero floored TURNOVER, whatever its
                            // HOSTFLAG.
                            if (Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["TURNOVER"])) != 0)
                            {
                                if (!llIncNotional)
                                {
                                    loSw_Cummarybreakup.WriteLine(tblCumballadetails.Rows[lnCtrow]["FIRMCODE"].ToString().Trim() + "," +
                                    (string.IsNullOrEmpty(Convert.ToString(tblCumballadetails.Rows[lnCtrow]["CP_ACATYPE"]).Trim()) ? Convert.ToString(tblCumballadetails.Rows[lnCtrow]["ACATYPE"]).Trim() : Convert.ToString(tblCumballadetails.Rows[lnCtrow]["CP_ACATYPE"]).Trim()) + "," +
                                    (string.IsNullOrEmpty(Convert.ToString(tblCumballadetails.Rows[lnCtrow]["CP_ACATYPE"]).Trim()) ? "" : Convert.ToString(tblCumballadetails.Rows[lnCtrow]["FIRMNAME"])) + "," +
                                    Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["TURNOVER"])).ToString() + "," +
                                    string.Format("{0:0.00}", Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["BROKFULL"])) + "," +
                                    Convert.ToString(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["TURNOVER"]) == 0 ? 0 : (Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["BROKFULL"]) / Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["TURNOVER"]))));
                                    lnTradeCount = lnTradeCount + 1;

                                    if (tnIpaddress == 1)
                                    {
                                        loSw_Cummarybreakup_Cloud.WriteLine(tblCumballadetails.Rows[lnCtrow]["FIRMCODE"].ToString().Trim() + "," +
                                        (string.IsNullOrEmpty(Convert.ToString(tblCumballadetails.Rows[lnCtrow]["CP_ACATYPE"]).Trim()) ? Convert.ToString(tblCumballadetails.Rows[lnCtrow]["ACATYPE"]).Trim() : Convert.ToString(tblCumballadetails.Rows[lnCtrow]["CP_ACATYPE"]).Trim()) + "," +
                                        (string.IsNullOrEmpty(Convert.ToString(tblCumballadetails.Rows[lnCtrow]["CP_ACATYPE"]).Trim()) ? "" : Convert.ToString(tblCumballadetails.Rows[lnCtrow]["FIRMNAME"])) + "," +
                                        Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["TURNOVER"])).ToString() + "," +
                                        string.Format("{0:0.00}", Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["BROKFULL"])) + "," +
                                        Convert.ToString(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["TURNOVER"]) == 0 ? 0 : (Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["BROKFULL"]) / Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["TURNOVER"]))));
                                        lnTradeCount_Cl = lnTradeCount_Cl + 1;
                                    }
                                }
                                else
                                {
                                    loSw_Notionalbreakup.WriteLine(tblCumballadetails.Rows[lnCtrow]["FIRMCODE"].ToString().Trim() + "," +
                                    (string.IsNullOrEmpty(Convert.ToString(tblCumballadetails.Rows[lnCtrow]["CP_ACATYPE"]).Trim()) ? Convert.ToString(tblCumballadetails.Rows[lnCtrow]["ACATYPE"]).Trim() : Convert.ToString(tblCumballadetails.Rows[lnCtrow]["CP_ACATYPE"]).Trim()) + "," +
                                    (string.IsNullOrEmpty(Convert.ToString(tblCumballadetails.Rows[lnCtrow]["CP_ACATYPE"]).Trim()) ? "" : Convert.ToString(tblCumballadetails.Rows[lnCtrow]["FIRMNAME"])) + "," +
                                    Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["TURNOVER"])).ToString() + "," +
                                    string.Format("{0:0.00}", Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["BROKFULL"])) + "," +
                                    Convert.ToString(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["TURNOVER"]) == 0 ? 0 : (Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["BROKFULL"]) / Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["TURNOVER"]))));
                                    lnNotionalRecCount = lnNotionalRecCount + 1;

                                    if (tnIpaddress == 1)
                                    {
                                        loSw_Notionalbreakup_Cloud.WriteLine(tblCumballadetails.Rows[lnCtrow]["FIRMCODE"].ToString().Trim() + "," +
                                        (string.IsNullOrEmpty(Convert.ToString(tblCumballadetails.Rows[lnCtrow]["CP_ACATYPE"]).Trim()) ? Convert.ToString(tblCumballadetails.Rows[lnCtrow]["ACATYPE"]).Trim() : Convert.ToString(tblCumballadetails.Rows[lnCtrow]["CP_ACATYPE"]).Trim()) + "," +
                                        (string.IsNullOrEmpty(Convert.ToString(tblCumballadetails.Rows[lnCtrow]["CP_ACATYPE"]).Trim()) ? "" : Convert.ToString(tblCumballadetails.Rows[lnCtrow]["FIRMNAME"])) + "," +
                                        Math.Floor(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["TURNOVER"])).ToString() + "," +
                                        string.Format("{0:0.00}", Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["BROKFULL"])) + "," +
                                        Convert.ToString(Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["TURNOVER"]) == 0 ? 0 : (Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["BROKFULL"]) / Convert.ToDouble(tblCumballadetails.Rows[lnCtrow]["TURNOVER"]))));
                                        lnNotionalRecCount_Cl = lnNotionalRecCount_Cl + 1;
                                    }
                                }
                            }
                        }
                    }
                }

                // After the last row, the current firm's writers and the combined writers are
                // closed, which flushes them before their sizes are read for the final stats
                // below.
                if (loSw_Cumballadetail != null)
                {
                    loSw_Cumballadetail.Close();
                }

                // The combined writers exist only when tnIpaddress is 1, which is why each close
                // is guarded by a null check.
                if (loSw_Cumballadetail_Cloud != null)
                {
                    loSw_Cumballadetail_Cloud.Close();
                }

                if (loSw_Billdetail != null)
                {
                    loSw_Billdetail.Close();
                }

                if (loSw_Billdetail_Cloud != null)
                {
                    loSw_Billdetail_Cloud.Close();
                }

                if (loSw_Argdetail != null)
                {
                    loSw_Argdetail.Close();
                }

                if (loSw_Argdetail_Cloud != null)
                {
                    loSw_Argdetail_Cloud.Close();
                }

                if (loSw_Scripdetail != null)
                {
                    loSw_Scripdetail.Close();
                }

                if (loSw_Scripdetail_Cloud != null)
                {
                    loSw_Scripdetail_Cloud.Close();
                }

                if (loSw_Cummarybreakup != null)
                {
                    loSw_Cummarybreakup.Close();
                }

                if (loSw_Cummarybreakup_Cloud != null)
                {
                    loSw_Cummarybreakup_Cloud.Close();
                }

                if (loSw_Notionalbreakup != null)
                {
                    loSw_Notionalbreakup.Close();
                }

                if (loSw_Notionalbreakup_Cloud != null)
                {
                    loSw_Notionalbreakup_Cloud.Close();
                }

                // These six calls log the last firm's files. The loop logs a firm only when the
                // next one starts, so it never reaches the last one. With a single firm in the
                // table, these are the only per-firm stats logged.
                loLdcommon.setUserImportFilesstat(System.DateTime.Now, "Cumballa_Export", lcCumballadetailpath + "-" + tcCumballaversioncontrol + " %Completed", "", "", 0, lnTradenorow, lnCumDetailRecCount, new FileInfo(lcCumballadetailpath).Length, File.GetLastWriteTime(lcCumballadetailpath), 0, 0);
                loLdcommon.setUserImportFilesstat(System.DateTime.Now, "Cumballa_Export", lcBilldetailpath + "-" + tcCumballaversioncontrol + " %Completed", "", "", 0, lnTradenorow, lnBillDetailRecCount, new FileInfo(lcBilldetailpath).Length, File.GetLastWriteTime(lcBilldetailpath), 0, 0);
                loLdcommon.setUserImportFilesstat(System.DateTime.Now, "Cumballa_Export", lcArgdetailpath + "-" + tcCumballaversioncontrol + " %Completed", "", "", 0, lnTradenorow, lnArgDetailRecCount, new FileInfo(lcArgdetailpath).Length, File.GetLastWriteTime(lcArgdetailpath), 0, 0);
                loLdcommon.setUserImportFilesstat(System.DateTime.Now, "Cumballa_Export", lcScripdetailpath + "-" + tcCumballaversioncontrol + " %Completed", "", "", 0, lnTradenorow, lnScripSummaryRecCount, new FileInfo(lcScripdetailpath).Length, File.GetLastWriteTime(lcScripdetailpath), 0, 0);
                loLdcommon.setUserImportFilesstat(System.DateTime.Now, "Cumballa_Export", lcCummarybreakuppath + "-" + tcCumballaversioncontrol + " %Completed", "", "", 0, lnTradenorow, lnTradeCount, new FileInfo(lcCummarybreakuppath).Length, File.GetLastWriteTime(lcCummarybreakuppath), 0, 0);
                loLdcommon.setUserImportFilesstat(System.DateTime.Now, "Cumballa_Export", lcNotionalbreakuppath + "-" + tcCumballaversioncontrol + " %Completed", "", "", 0, lnTradenorow, lnNotionalRecCount, new FileInfo(lcNotionalbreakuppath).Length, File.GetLastWriteTime(lcNotionalbreakuppath), 0, 0);


                // The combined files are logged once, with counters that ran across all firms.
                if (tnIpaddress == 1)
                {
                    loLdcommon.setUserImportFilesstat(System.DateTime.Now, "Cumballa_Export", lcCumballadetailpath_Cloud + "-" + tcCumballaversioncontrol + " %Completed", "", "", 0, lnTradenorow, lnCumDetailRecCount_Cl, new FileInfo(lcCumballadetailpath_Cloud).Length, File.GetLastWriteTime(lcCumballadetailpath_Cloud), 0, 0);
                    loLdcommon.setUserImportFilesstat(System.DateTime.Now, "Cumballa_Export", lcBilldetailpath_Cloud + "-" + tcCumballaversioncontrol + " %Completed", "", "", 0, lnTradenorow, lnBillDetailRecCount_Cl, new FileInfo(lcBilldetailpath_Cloud).Length, File.GetLastWriteTime(lcBilldetailpath_Cloud), 0, 0);
                    loLdcommon.setUserImportFilesstat(System.DateTime.Now, "Cumballa_Export", lcArgdetailpath_Cloud + "-" + tcCumballaversioncontrol + " %Completed", "", "", 0, lnTradenorow, lnArgDetailRecCount_Cl, new FileInfo(lcArgdetailpath_Cloud).Length, File.GetLastWriteTime(lcArgdetailpath_Cloud), 0, 0);
                    loLdcommon.setUserImportFilesstat(System.DateTime.Now, "Cumballa_Export", lcScripdetailpath_Cloud + "-" + tcCumballaversioncontrol + " %Completed", "", "", 0, lnTradenorow, lnScripSummaryRecCount_Cl, new FileInfo(lcScripdetailpath_Cloud).Length, File.GetLastWriteTime(lcScripdetailpath_Cloud), 0, 0);
                    loLdcommon.setUserImportFilesstat(System.DateTime.Now, "Cumballa_Export", lcCummarybreakuppath_Cloud + "-" + tcCumballaversioncontrol + " %Completed", "", "", 0, lnTradenorow, lnTradeCount_Cl, new FileInfo(lcCummarybreakuppath_Cloud).Length, File.GetLastWriteTime(lcCummarybreakuppath_Cloud), 0, 0);
                    loLdcommon.setUserImportFilesstat(System.DateTime.Now, "Cumballa_Export", lcNotionalbreakuppath_Cloud + "-" + tcCumballaversioncontrol + " %Completed", "", "", 0, lnTradenorow, lnNotionalRecCount_Cl, new FileInfo(lcNotionalbreakuppath_Cloud).Length, File.GetLastWriteTime(lcNotionalbreakuppath_Cloud), 0, 0);
                }

                loSw_Cumballadetail?.Dispose();
                loSw_Cumballadetail_Cloud?.Dispose();
                loSw_Billdetail?.Dispose();
                loSw_Billdetail_Cloud?.Dispose();
                loSw_Argdetail?.Dispose();
                loSw_Argdetail_Cloud?.Dispose();
                loSw_Scripdetail?.Dispose();
                loSw_Scripdetail_Cloud?.Dispose();
                loSw_Cummarybreakup?.Dispose();
                loSw_Cummarybreakup_Cloud?.Dispose();
                loSw_Notionalbreakup?.Dispose();
                loSw_Notionalbreakup_Cloud?.Dispose();

                loSw_Cumballadetail = null;
                loSw_Cumballadetail_Cloud = null;
                loSw_Billdetail = null;
                loSw_Billdetail_Cloud = null;
                loSw_Argdetail = null;
                loSw_Argdetail_Cloud = null;
                loSw_Scripdetail = null;
                loSw_Scripdetail_Cloud = null;
                loSw_Cummarybreakup = null;
                loSw_Cummarybreakup_Cloud = null;
                loSw_Notionalbreakup = null;
                loSw_Notionalbreakup_Cloud = null;

                tblCumballadetails = null;

                // A gcErrormessage that already starts with Saved Sucessfully is kept. The
                // comparison is exact and case-sensitive, so the spelling must match. Any other
                // value, including one left by an earlier error, is replaced with the export
                // success text. A null gcErrormessage makes StartsWith throw, which sends control
                // to the catch block after the files are written.
                if (!(loLdcommon.gcErrormessage.StartsWith("Saved Sucessfully")))
                { loLdcommon.gcErrormessage = "File Exported Successfully"; }
            }
            catch (Exception ex)
            {
                string lcErrmsg = string.Empty;
                if (Regex.IsMatch(ex.StackTrace, @"\sat .+"))
                {
                    Match loMatch = Regex.Match(ex.StackTrace, @"\sat .+");
                    if (loMatch.Index > 0)
                    {
                        lcErrmsg = Convert.ToString(ex.StackTrace).Substring(ex.StackTrace.IndexOf(": line ", 0) + 6);
                    }
                }

                // Any writer still open at the failure is closed, which flushes it and releases
                // the file. Lines written so far stay in the files, and rows already added to
                // tblCumballaFilename stay in the table.
                if (loSw_Cumballadetail != null)
                { loSw_Cumballadetail.Close(); }

                if (loSw_Cumballadetail_Cloud != null)
                { loSw_Cumballadetail_Cloud.Close(); }

                if (loSw_Billdetail != null)
                { loSw_Billdetail.Close(); }

                if (loSw_Billdetail_Cloud != null)
                { loSw_Billdetail_Cloud.Close(); }

                if (loSw_Argdetail != null)
                { loSw_Argdetail.Close(); }

                if (loSw_Argdetail_Cloud != null)
                { loSw_Argdetail_Cloud.Close(); }

                if (loSw_Scripdetail != null)
                { loSw_Scripdetail.Close(); }

                if (loSw_Scripdetail_Cloud != null)
                { loSw_Scripdetail_Cloud.Close(); }

                if (loSw_Cummarybreakup != null)
                { loSw_Cummarybreakup.Close(); }

                if (loSw_Cummarybreakup_Cloud != null)
                { loSw_Cummarybreakup_Cloud.Close(); }

                if (loSw_Notionalbreakup != null)
                { loSw_Notionalbreakup.Close(); }

                if (loSw_Notionalbreakup_Cloud != null)
                { loSw_Notionalbreakup_Cloud.Close(); }

                loSw_Cumballadetail?.Dispose();
                loSw_Cumballadetail_Cloud?.Dispose();
                loSw_Billdetail?.Dispose();
                loSw_Billdetail_Cloud?.Dispose();
                loSw_Argdetail?.Dispose();
                loSw_Argdetail_Cloud?.Dispose();
                loSw_Scripdetail?.Dispose();
                loSw_Scripdetail_Cloud?.Dispose();
                loSw_Cummarybreakup?.Dispose();
                loSw_Cummarybreakup_Cloud?.Dispose();
                loSw_Notionalbreakup?.Dispose();
                loSw_Notionalbreakup_Cloud?.Dispose();


                // The message joins the exception text, the method's name read through reflection
                // at run time, and the line text taken from the stack trace above.
                loLdcommon.gcErrormessage = "Error : " + ex.Message + Environment.NewLine + "An error occured while running " + System.Reflection.MethodBase.GetCurrentMethod().Name + " process for :" + lcErrmsg;

                // The error log entry records the assembly version, the full stack trace, the
                // message just built and gcFirmnumber.
                loLdcommon.WriteToErrorLog(this.GetType().Assembly.GetName().Version.ToString(), ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, "", "");

                // gcConn is closed if it is open, so a failed export leaves loLdcommon's shared
                // connection closed for the caller.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                { loLdcommon.gcConn.Close(); }
            }
        }
        #endregion
    }
}
