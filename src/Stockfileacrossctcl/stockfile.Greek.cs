/*
 * Turns a table of position rows into comma-separated text files, one set of six files for each
 * run of rows that share a Code value, plus an optional second set of six "Local_" files that
 * gathers rows from every Code. Each row is filtered by segment, position sign, the cash-approved
 * flag and the version string, then routed by its SUBSCTYPE, SGMPCT and the exchange-operation
 * flag into the hedge, comparison, PC, PC-comparison or one of the two Hdg files. Every file path
 * created is appended to the caller's filename table. After a file set is closed, its size, write
 * time and line count are passed to setUserImportFilesstat. Any exception is logged through the
 * same helper object, and the writers are closed there.
 */
using System;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;

namespace Stockfileacrossctcl
{
    public partial class stockfile : BLL.BllDisposable
    {
        /// <summary>
        /// Expects tblGreekdetails to have at least one row and to be ordered so that rows with the
        /// same Code are adjacent, and tblGreekFilename to have "path" and "Filetype" columns. Rows
        /// are only read, never changed. An empty details table makes Rows[0] throw, so the catch
        /// block records a FATAL message and no file is created. On success, gcErrormessage becomes
        /// "SUCCESSFUL" unless it already starts with "IGNORE".
        /// </summary>
        public void Greekfilewrite(Ldcommon.ldclasslibrary loLdcommon, DataTable tblGreekdetails, String tcGreekversioncontrol, double tnAboveage, int tnIgnoreCashapprovedscrip, DateTime tdPoadate, int tnIpaddress, string tcPathname, string tcExportdatafor, ref DataTable tblGreekFilename, int tnFirstoperation, int tnSecondoperation, string tcMembercode, string tcExchangeOperation)
        {
            // The first six writers are reopened each time the Code changes, so at any moment they
            // belong to the current Code group only.
            StreamWriter loCompanyfile = null;
            StreamWriter loComparisonfile = null;
            StreamWriter loCmpcashapprovedfile = null;
            StreamWriter loComparisoncashapprovedfile = null;
            StreamWriter loCommoditysummaryfile = null;
            StreamWriter loCommoditydetailfile = null;
            // The six "Local_" writers are opened once, only when tnIpaddress is 1, and stay open
            // for the whole loop, so they collect lines from every Code group. When tnIpaddress is
            // not 1 they stay null, and the null checks further down skip them.
            StreamWriter loLocalcompanyfile = null;
            StreamWriter loLocalcomparisonfile = null;
            StreamWriter loLocalcmpcashapprovedfile = null;
            StreamWriter loLocalcomparisoncashapprovedfile = null;
            StreamWriter loLocalcommoditysummaryfile = null;
            StreamWriter loLocalcommoditydetailfile = null;
            // Any trimmed exchange operation other than "E" sets this flag. It then sends option
            // lines to the detail Hdg file instead of the summary Hdg file.
            Boolean lbPortclient = false;

            if (tcExchangeOperation.Trim() != "E")
            {
                lbPortclient = true;
            }

            try
            {
                // These six counters count the lines written to the current Code group's files.
                // They are reset whenever the Code changes, so each stats call reports one group's
                // lines only.
                long recordcount = 0;
                long clrecordcount = 0;
                long secordcount = 0;
                long otrecordcount = 0;
                long mtrecordcount = 0;
                // spstockslocal, otstocks, otstockslocal, adcldrecordcount, cursecordcount and
                // otrecoscount count lines in the matching Local_ files. They are never reset
                // because those files span all groups.
                long spstocks = 0;
                long spstockslocal = 0;
                long otstocks = 0;
                long otstockslocal = 0;

                long adcldrecordcount = 0;
                long cursecordcount = 0;
                long otrecoscount = 0;

                // This total row count of the whole input is passed as the same figure in every
                // stats call, whichever group or file that call reports on.
                long tsarowcount = tblGreekdetails.Rows.Count;
                String Lccompanyfilename = String.Empty;
                String Locomparisonfilename = String.Empty;
                String Lccmpcashapprovedfilename = String.Empty;
                String Lccomparisoncashapprovedfilename = String.Empty;
                String Lccommoditysummaryfilename = String.Empty;
                String Lccommoditydetailfilename = String.Empty;


                // ddMMyy gives six digits: two for the day, two for the month and two for the
                // year. The first group's hedge and comparison names have no Code prefix, while
                // the names built on a Code change below do have one.
                Lccompanyfilename = tcPathname + @"\Hedge_" + tdPoadate.ToString("ddMMyy") + @".txt";

                Locomparisonfilename = tcPathname + @"\Comparison_" + tdPoadate.ToString("ddMMyy") + @".txt";

                // The PC, PC-comparison and both Hdg names take the trimmed Code of row 0, because
                // the loop has not started yet and row 0 opens the first group.
                Lccmpcashapprovedfilename = tcPathname + @"\" + Convert.ToString(tblGreekdetails.Rows[0]["Code"]).Trim() + @"_PC_" + tdPoadate.ToString("ddMMyy") + @".txt";

                Lccomparisoncashapprovedfilename = tcPathname + @"\" + Convert.ToString(tblGreekdetails.Rows[0]["Code"]).Trim() + @"_PCComparison_" + tdPoadate.ToString("ddMMyy") + @".txt";

                // The two Hdg names differ only by the tnFirstoperation or tnSecondoperation
                // number. If both numbers are equal, the two paths are the same, and the second
                // StreamWriter would be opening a file the first one still holds.
                Lccommoditysummaryfilename = tcPathname + @"\" + Convert.ToString(tblGreekdetails.Rows[0]["Code"]).Trim() + @"_Hdg_" + tnFirstoperation.ToString() + "_" + tdPoadate.ToString("ddMMyy") + @".txt";
                Lccommoditydetailfilename = tcPathname + @"\" + Convert.ToString(tblGreekdetails.Rows[0]["Code"]).Trim() + @"_Hdg_" + tnSecondoperation.ToString() + "_" + tdPoadate.ToString("ddMMyy") + @".txt";


                // Registers the first group's six paths with the caller through the ref table,
                // before any writer is created. Filetype 0 marks the hedge file and 1 marks the
                // other five.
                DataRow myDataRow;
                myDataRow = tblGreekFilename.NewRow();
                myDataRow["path"] = Lccompanyfilename;
                myDataRow["Filetype"] = 0;
                tblGreekFilename.Rows.Add(myDataRow);
                myDataRow = tblGreekFilename.NewRow();
                myDataRow["path"] = Locomparisonfilename;
                myDataRow["Filetype"] = 1;
                tblGreekFilename.Rows.Add(myDataRow);
                myDataRow = tblGreekFilename.NewRow();
                myDataRow["path"] = Lccmpcashapprovedfilename;
                myDataRow["Filetype"] = 1;
                tblGreekFilename.Rows.Add(myDataRow);
                myDataRow = tblGreekFilename.NewRow();
                myDataRow["path"] = Lccomparisoncashapprovedfilename;
                myDataRow["Filetype"] = 1;
                tblGreekFilename.Rows.Add(myDataRow);
                myDataRow = tblGreekFilename.NewRow();
                myDataRow["path"] = Lccommoditysummaryfilename;
                myDataRow["Filetype"] = 1;
                tblGreekFilename.Rows.Add(myDataRow);
                myDataRow = tblGreekFilename.NewRow();
                myDataRow["path"] = Lccommoditydetailfilename;
                myDataRow["Filetype"] = 1;
                tblGreekFilename.Rows.Add(myDataRow);


                String Loclcompanyfilename = String.Empty;
                String Lococmparisonfilename = String.Empty;
                String Loclcmpcashapprovedfilename = String.Empty;
                String Lococomparisoncashapprovedfilename = String.Empty;
                String Locloccommoditysummaryfilename = String.Empty;
                String Loccommoditydetailfilename = String.Empty;

                // The Local_ names carry no Code, so there is exactly one Local_ file of each kind
                // per run and date.
                if (tnIpaddress == 1)
                {
                    Loclcompanyfilename = tcPathname + @"\Local_Hedge_" + tdPoadate.ToString("ddMMyy") + @".txt";

                    Lococmparisonfilename = tcPathname + @"\Local_Comparison_" + tdPoadate.ToString("ddMMyy") + @".txt";

                    Loclcmpcashapprovedfilename = tcPathname + @"\Local_PC_" + tdPoadate.ToString("ddMMyy") + @".txt";

                    Lococomparisoncashapprovedfilename = tcPathname + @"\Local_PCComparison_" + tdPoadate.ToString("ddMMyy") + @".txt";

                    Locloccommoditysummaryfilename = tcPathname + @"\Local_Hdg_" + tnFirstoperation.ToString() + "_" + tdPoadate.ToString("ddMMyy") + @".txt";
                    Loccommoditydetailfilename = tcPathname + @"\Local_Hdg_" + tnSecondoperation.ToString() + "_" + tdPoadate.ToString("ddMMyy") + @".txt";

                    myDataRow = tblGreekFilename.NewRow();
                    myDataRow["path"] = Loclcompanyfilename;
                    myDataRow["Filetype"] = 0;
                    tblGreekFilename.Rows.Add(myDataRow);
                    myDataRow = tblGreekFilename.NewRow();
                    myDataRow["path"] = Lococmparisonfilename;
                    myDataRow["Filetype"] = 1;
                    tblGreekFilename.Rows.Add(myDataRow);
                    myDataRow = tblGreekFilename.NewRow();
                    myDataRow["path"] = Loclcmpcashapprovedfilename;
                    myDataRow["Filetype"] = 1;
                    tblGreekFilename.Rows.Add(myDataRow);
                    myDataRow = tblGreekFilename.NewRow();
                    myDataRow["path"] = Lococomparisoncashapprovedfilename;
                    myDataRow["Filetype"] = 1;
                    tblGreekFilename.Rows.Add(myDataRow);

                    myDataRow = tblGreekFilename.NewRow();
                    myDataRow["path"] = Locloccommoditysummaryfilename;
                    myDataRow["Filetype"] = 1;
                    tblGreekFilename.Rows.Add(myDataRow);
                    myDataRow = tblGreekFilename.NewRow();
                    myDataRow["path"] = Loccommoditydetailfilename;
                    myDataRow["Filetype"] = 1;
                    tblGreekFilename.Rows.Add(myDataRow);



                    // new StreamWriter(path) creates the file, or truncates it if it exists, and
                    // each file starts with its own header row. The summary and detail Hdg files
                    // share one header.
                    loLocalcompanyfile = new StreamWriter(Loclcompanyfilename);
                    loLocalcompanyfile.WriteLine("Series,Tradingsymbol,ISIN,Date,Expiry date,Option Type,Strike Price,Delta,Dummy,UNDPC");

                    loLocalcomparisonfile = new StreamWriter(Lococmparisonfilename);
                    loLocalcomparisonfile.WriteLine("Series,Tradingsymbol,UI_Tradingsymbol,ISIN,UI_ISIN,Date,Dummy,Product,UI_Product,Expiry date,UI_Expiry date,Option Type,UI_Option Type,Strike Price,UI_Strike Price,Price,UI_Price,Move,Price Change,Days to Expiry,Client Cat,Delta,UI_Delta,Dummy,UI_Dummy,UNDPC,UI_UNDPC");

                    loLocalcmpcashapprovedfile = new StreamWriter(Loclcmpcashapprovedfilename);
                    loLocalcmpcashapprovedfile.WriteLine("Series,Tradingsymbol,ISIN,Date,Expiry date,Option Type,Strike Price,Delta,Dummy,UNDPC");

                    loLocalcomparisoncashapprovedfile = new StreamWriter(Lococomparisoncashapprovedfilename);
                    loLocalcomparisoncashapprovedfile.WriteLine("Series,Tradingsymbol,UI_Tradingsymbol,ISIN,UI_ISIN,Date,Dummy,Product,UI_Product,Expiry date,UI_Expiry date,Option Type,UI_Option Type,Strike Price,UI_Strike Price,Price,UI_Price,Move,Price Change,Days to Expiry,Client Cat,Delta,UI_Delta,Dummy,UI_Dummy,UNDPC,UI_UNDPC");

                    loLocalcommoditysummaryfile = new StreamWriter(Locloccommoditysummaryfilename);
                    loLocalcommoditysummaryfile.WriteLine("CCPNO,MEMBERCODE,CLIENTTYPE,CONTRACTDATE,INSTRUMENT TYPE,UNDERLYING,EXPIRE DATE,VALUES");

                    loLocalcommoditydetailfile = new StreamWriter(Loccommoditydetailfilename);
                    loLocalcommoditydetailfile.WriteLine("CCPNO,MEMBERCODE,CLIENTTYPE,CONTRACTDATE,INSTRUMENT TYPE,UNDERLYING,EXPIRE DATE,VALUES");

                }

                // The group writers are opened after the Local_ ones. If one of these constructors
                // throws, the catch block closes whatever was already opened, since all the
                // variables start as null.
                loCompanyfile = new StreamWriter(Lccompanyfilename);
                loCompanyfile.WriteLine("Series,Tradingsymbol,ISIN,Date,Expiry date,Option Type,Strike Price,Delta,Dummy,UNDPC");

                loComparisonfile = new StreamWriter(Locomparisonfilename);
                loComparisonfile.WriteLine("Series,Tradingsymbol,UI_Tradingsymbol,ISIN,UI_ISIN,Date,Dummy,Product,UI_Product,Expiry date,UI_Expiry date,Option Type,UI_Option Type,Strike Price,UI_Strike Price,Price,UI_Price,Move,Price Change,Days to Expiry,Client Cat,Delta,UI_Delta,Dummy,UI_Dummy,UNDPC,UI_UNDPC");

                loCmpcashapprovedfile = new StreamWriter(Lccmpcashapprovedfilename);
                loCmpcashapprovedfile.WriteLine("Series,Tradingsymbol,ISIN,Date,Expiry date,Option Type,Strike Price,Delta,Dummy,UNDPC");

                loComparisoncashapprovedfile = new StreamWriter(Lccomparisoncashapprovedfilename);
                loComparisoncashapprovedfile.WriteLine("Series,Tradingsymbol,UI_Tradingsymbol,ISIN,UI_ISIN,Date,Dummy,Product,UI_Product,Expiry date,UI_Expiry date,Option Type,UI_Option Type,Strike Price,UI_Strike Price,Price,UI_Price,Move,Price Change,Days to Expiry,Client Cat,Delta,UI_Delta,Dummy,UI_Dummy,UNDPC,UI_UNDPC");

                loCommoditysummaryfile = new StreamWriter(Lccommoditysummaryfilename);
                loCommoditysummaryfile.WriteLine("CCPNO,MEMBERCODE,CLIENTTYPE,CONTRACTDATE,INSTRUMENT TYPE,UNDERLYING,EXPIRE DATE,VALUES");

                loCommoditydetailfile = new StreamWriter(Lccommoditydetailfilename);
                loCommoditydetailfile.WriteLine("CCPNO,MEMBERCODE,CLIENTTYPE,CONTRACTDATE,INSTRUMENT TYPE,UNDERLYING,EXPIRE DATE,VALUES");


                // Holds the raw, untrimmed Code of the current group. A row whose Code differs
                // from it starts a new group. Codes that differ only by surrounding spaces count
                // as separate groups even though their trimmed file names match.
                String lsPartyToken = Convert.ToString(tblGreekdetails.Rows[0]["Code"]);

                // Rows are visited in table order. A Code that comes back after a different Code
                // reopens its files, and the StreamWriter constructor truncates them, so unsorted
                // input loses the earlier lines for that Code.
                for (int i = 0; i <= (tblGreekdetails.Rows.Count - 1); i++)
                {
                    String lsTOKEN = Convert.ToString(tblGreekdetails.Rows[i]["Code"]);

                    // Group boundary: the previous group's files are finished and reported before
                    // the new group's files replace them.
                    if (lsPartyToken != lsTOKEN)
                    {
                        // Closing first flushes the buffered text to disk. Without it, the
                        // FileInfo length and last-write time read in the stats calls below would
                        // not include the group's lines.
                        if (loCompanyfile != null)
                            loCompanyfile.Close();
                        if (loComparisonfile != null) loComparisonfile.Close();
                        if (loCmpcashapprovedfile != null) loCmpcashapprovedfile.Close();
                        if (loComparisoncashapprovedfile != null) loComparisoncashapprovedfile.Close();
                        if (loCommoditysummaryfile != null) loCommoditysummaryfile.Close();
                        if (loCommoditydetailfile != null) loCommoditydetailfile.Close();
                        // Reports a file's name with the version string added, the input row
                        // total, the lines written for this group, and the file's size and write
                        // time. The names used here still belong to the group that just ended.
                        loLdcommon.setUserImportFilesstat(System.DateTime.Now, "Wrote", Lccompanyfilename + @"_" + tcGreekversioncontrol + ".", "", "", 0, tsarowcount, recordcount, new FileInfo(Lccompanyfilename).Length, File.GetLastWriteTime(Lccompanyfilename), 0, 0);

                        loLdcommon.setUserImportFilesstat(System.DateTime.Now, "Wrote", Locomparisonfilename + @"_" + tcGreekversioncontrol + ".", "", "", 0, tsarowcount, clrecordcount, new FileInfo(Locomparisonfilename).Length, File.GetLastWriteTime(Locomparisonfilename), 0, 0);

                        loLdcommon.setUserImportFilesstat(System.DateTime.Now, "Wrote", Lccmpcashapprovedfilename + @"_" + tcGreekversioncontrol + ".", "", "", 0, tsarowcount, secordcount, new FileInfo(Lccmpcashapprovedfilename).Length, File.GetLastWriteTime(Lccmpcashapprovedfilename), 0, 0);

                        loLdcommon.setUserImportFilesstat(System.DateTime.Now, "Wrote", Lccomparisoncashapprovedfilename + @"_" + tcGreekversioncontrol + ".", "", "", 0, tsarowcount, otrecordcount, new FileInfo(Lccomparisoncashapprovedfilename).Length, File.GetLastWriteTime(Lccomparisoncashapprovedfilename), 0, 0);

                        loLdcommon.setUserImportFilesstat(System.DateTime.Now, "Wrote", Lccommoditysummaryfilename + @"_" + tcGreekversioncontrol + ".", "", "", 0, tsarowcount, mtrecordcount, new FileInfo(Lccommoditysummaryfilename).Length, File.GetLastWriteTime(Lccommoditysummaryfilename), 0, 0);
                        // The detail Hdg file is reported with spstocks, the counter that the
                        // detail branch increments.
                        loLdcommon.setUserImportFilesstat(System.DateTime.Now, "Wrote", Lccommoditydetailfilename + @"_" + tcGreekversioncontrol + ".", "", "", 0, tsarowcount, spstocks, new FileInfo(Lccommoditydetailfilename).Length, File.GetLastWriteTime(Lccommoditydetailfilename), 0, 0);

                        // The group variables are switched to the new row's Code only after the
                        // old group has been reported. Changing this order would report the new
                        // group's empty paths.
                        lsPartyToken = Convert.ToString(tblGreekdetails.Rows[i]["Code"]);
                        recordcount = 0;
                        clrecordcount = 0;
                        secordcount = 0;
                        otrecordcount = 0;
                        mtrecordcount = 0;
                        spstocks = 0;

                        // Unlike the first group, these hedge and comparison names include the
                        // trimmed Code as a prefix.
                        Lccompanyfilename = tcPathname + @"\" + Convert.ToString(tblGreekdetails.Rows[i]["Code"]).Trim() + @"_Hedge_" + tdPoadate.ToString("ddMMyy") + @".txt";
                        Locomparisonfilename = tcPathname + @"\" + Convert.ToString(tblGreekdetails.Rows[i]["Code"]).Trim() + @"_Comparison_" + tdPoadate.ToString("ddMMyy") + @".txt";

                        Lccmpcashapprovedfilename = tcPathname + @"\" + Convert.ToString(tblGreekdetails.Rows[i]["Code"]).Trim() + @"_PC_" + tdPoadate.ToString("ddMMyy") + @".txt";

                        Lccomparisoncashapprovedfilename = tcPathname + @"\" + Convert.ToString(tblGreekdetails.Rows[i]["Code"]).Trim() + @"_PCComparison_" + tdPoadate.ToString("ddMMyy") + @".txt";

                        Lccommoditysummaryfilename = tcPathname + @"\" + Convert.ToString(tblGreekdetails.Rows[i]["Code"]).Trim() + @"_Hdg_" + tnFirstoperation.ToString() + "_" + tdPoadate.ToString("ddMMyy") + @".txt";

                        Lccommoditydetailfilename = tcPathname + @"\" + Convert.ToString(tblGreekdetails.Rows[i]["Code"]).Trim() + @"_Hdg_" + tnSecondoperation.ToString() + "_" + tdPoadate.ToString("ddMMyy") + @".txt";

                        // Each writer is opened and its header written before the current row is
                        // processed, so the row's own output lands in the new group's files.
                        loCompanyfile = new StreamWriter(Lccompanyfilename);
                        loCompanyfile.WriteLine("Series,Tradingsymbol,ISIN,Date,Expiry date,Option Type,Strike Price,Delta,Dummy,UNDPC");

                        loComparisonfile = new StreamWriter(Locomparisonfilename);
                        loComparisonfile.WriteLine("Series,Tradingsymbol,UI_Tradingsymbol,ISIN,UI_ISIN,Date,Dummy,Product,UI_Product,Expiry date,UI_Expiry date,Option Type,UI_Option Type,Strike Price,UI_Strike Price,Price,UI_Price,Move,Price Change,Days to Expiry,Client Cat,Delta,UI_Delta,Dummy,UI_Dummy,UNDPC,UI_UNDPC");

                        loCmpcashapprovedfile = new StreamWriter(Lccmpcashapprovedfilename);
                        loCmpcashapprovedfile.WriteLine("Series,Tradingsymbol,ISIN,Date,Expiry date,Option Type,Strike Price,Delta,Dummy,UNDPC");

                        loComparisoncashapprovedfile = new StreamWriter(Lccomparisoncashapprovedfilename);
                        loComparisoncashapprovedfile.WriteLine("Series,Tradingsymbol,UI_Tradingsymbol,ISIN,UI_ISIN,Date,Dummy,Product,UI_Product,Expiry date,UI_Expiry date,Option Type,UI_Option Type,Strike Price,UI_Strike Price,Price,UI_Price,Move,Price Change,Days to Expiry,Client Cat,Delta,UI_Delta,Dummy,UI_Dummy,UNDPC,UI_UNDPC");

                        loCommoditysummaryfile = new StreamWriter(Lccommoditysummaryfilename);
                        loCommoditysummaryfile.WriteLine("CCPNO,MEMBERCODE,CLIENTTYPE,CONTRACTDATE,INSTRUMENT TYPE,UNDERLYING,EXPIRE DATE,VALUES");

                        loCommoditydetailfile = new StreamWriter(Lccommoditydetailfilename);
                        loCommoditydetailfile.WriteLine("CCPNO,MEMBERCODE,CLIENTTYPE,CONTRACTDATE,INSTRUMENT TYPE,UNDERLYING,EXPIRE DATE,VALUES");

                        // Each new group adds six more rows to the caller's filename table, in the
                        // same order and with the same Filetype pattern as the first group. The
                        // Local_ paths are not added again.
                        DataRow myDataR;
                        myDataR = tblGreekFilename.NewRow();
                        myDataR["path"] = Lccompanyfilename;
                        myDataR["Filetype"] = 0;
                        tblGreekFilename.Rows.Add(myDataR);
                        myDataR = tblGreekFilename.NewRow();
                        myDataR["path"] = Locomparisonfilename;
                        myDataR["Filetype"] = 1;
                        tblGreekFilename.Rows.Add(myDataR);
                        myDataR = tblGreekFilename.NewRow();
                        myDataR["path"] = Lccmpcashapprovedfilename;
                        myDataR["Filetype"] = 1;
                        tblGreekFilename.Rows.Add(myDataR);
                        myDataR = tblGreekFilename.NewRow();
                        myDataR["path"] = Lccomparisoncashapprovedfilename;
                        myDataR["Filetype"] = 1;
                        tblGreekFilename.Rows.Add(myDataR);
                        myDataR = tblGreekFilename.NewRow();
                        myDataR["path"] = Lccommoditysummaryfilename;
                        myDataR["Filetype"] = 1;
                        tblGreekFilename.Rows.Add(myDataR);
                        myDataR = tblGreekFilename.NewRow();
                        myDataR["path"] = Lccommoditydetailfilename;
                        myDataR["Filetype"] = 1;
                        tblGreekFilename.Rows.Add(myDataR);

                    }

                    // Only rows whose Exchange_segment converts to 15 produce output. All other
                    // rows add nothing to any file but still take part in group detection above.
                    if (Convert.ToInt16(tblGreekdetails.Rows[i]["Exchange_segment"]) == 15)
                    {
                        // Rows with a negative Totpos are skipped. Convert.ToInt64 rounds a
                        // fractional value to the nearest integer before the comparison.
                        if (Convert.ToInt64(tblGreekdetails.Rows[i]["Totpos"]) >= 0)
                        {
                            // tnIgnoreCashapprovedscrip = 0 keeps every row. A value of 1 keeps
                            // only rows whose CashApprovedScrip is 0. Any other value keeps no row
                            // at all.
                            if ((Convert.ToInt16(tblGreekdetails.Rows[i]["CashApprovedScrip"]) == 0 && tnIgnoreCashapprovedscrip == 1) || tnIgnoreCashapprovedscrip == 0)
                            {
                                // Lines are written only when the trimmed version string equals
                                // "GVaR_ECM" exactly. For any other version, the files hold only
                                // their headers.
                                if (tcGreekversioncontrol.Trim() == "GVaR_ECM")
                                {
                                    // Math.Round uses banker's rounding by default, so a midpoint
                                    // goes to the even digit. For example, 0.125 becomes 0.12 and
                                    // 0.135 becomes 0.14.
                                    double lnUNDHV = Math.Round(Convert.ToDouble(tblGreekdetails.Rows[i]["UNDHV"]), 2);

                                    // Rows whose SUBSCTYPE is exactly "E" go to the hedge and
                                    // comparison files. Every other value, including an empty one,
                                    // goes to the PC branch below.
                                    if (Convert.ToString(tblGreekdetails.Rows[i]["SUBSCTYPE"]) == "E")
                                    {
                                        // A hedge line is written when the floored Spos is
                                        // non-zero or uul is non-zero. For example, Spos 0.6 with
                                        // uul 0 floors to 0 and is skipped.
                                        if (Math.Floor(Convert.ToDouble(tblGreekdetails.Rows[i]["Spos"])) != 0 || Convert.ToDouble(tblGreekdetails.Rows[i]["uul"]) != 0)
                                        {
                                            // The fields are: Tokenid twice, "EQ", floored Spos,
                                            // the rounded UNDHV, BPV, then uul twice, with "XX"
                                            // placeholders between them and a trailing comma.
                                            String lcHedgeline = tblGreekdetails.Rows[i]["Tokenid"].ToString().Trim() + "," + tblGreekdetails.Rows[i]["Tokenid"].ToString().Trim() + ",EQ," + Math.Floor(Convert.ToDouble(tblGreekdetails.Rows[i]["Spos"])).ToString() + ",XX," + Convert.ToString(lnUNDHV) + "," + Convert.ToString(tblGreekdetails.Rows[i]["BPV"]) + ",XX," + Convert.ToString(Convert.ToDouble(tblGreekdetails.Rows[i]["uul"])) + ",XX," + Convert.ToString(Convert.ToDouble(tblGreekdetails.Rows[i]["uul"])) + ",XX,";

                                            loCompanyfile.WriteLine(lcHedgeline);

                                            recordcount++;

                                            // The same text goes to the Local_ hedge file, which
                                            // is counted separately from the per-group counter.
                                            if (tnIpaddress == 1)
                                            {
                                                loLocalcompanyfile.WriteLine(lcHedgeline);

                                                spstockslocal++;
                                            }
                                        }

                                        // Each quantity is floored on its own before adding, so
                                        // negative fractions move down. For example, Buy_Qty 10.7
                                        // and Sell_Qty -4.2 give 10 + (-5) = 5, and Dly_qty 3.9
                                        // then makes the net position 8.
                                        double lnSpos = Math.Floor(Convert.ToDouble(tblGreekdetails.Rows[i]["Buy_Qty"])) + Math.Floor(Convert.ToDouble(tblGreekdetails.Rows[i]["Sell_Qty"]));
                                        double lnNetpos = lnSpos + Math.Floor(Convert.ToDouble(tblGreekdetails.Rows[i]["Dly_qty"]));

                                        // The comparison line is decided separately from the hedge
                                        // line, so a row can appear in either file, in both, or in
                                        // neither.
                                        if (lnNetpos != 0)
                                        {
                                            // The net position appears twice, as the fourth and
                                            // last field, around "EQ-UI", the rounded UNDHV and
                                            // BPV.
                                            String lcComparisonline = tblGreekdetails.Rows[i]["Tokenid"].ToString().Trim() + "," + tblGreekdetails.Rows[i]["Tokenid"].ToString().Trim() + ",EQ," + Convert.ToString(lnNetpos) + ",EQ-UI," + Convert.ToString(lnUNDHV) + "," + Convert.ToString(tblGreekdetails.Rows[i]["BPV"]) + "," + Convert.ToString(lnNetpos);

                                            loComparisonfile.WriteLine(lcComparisonline);

                                            clrecordcount++;

                                            if (tnIpaddress == 1)
                                            {
                                                loLocalcomparisonfile.WriteLine(lcComparisonline);

                                                otstocks++;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // lnuul stays 0 unless the row passes the Spos/uul test
                                        // and its SGMPCT is not "L". In that case it takes the
                                        // unfloored Spos, which only affects the PC-comparison
                                        // test below.
                                        double lnuul = 0;
                                        if (Math.Floor(Convert.ToDouble(tblGreekdetails.Rows[i]["Spos"])) != 0 || Convert.ToDouble(tblGreekdetails.Rows[i]["uul"]) != 0)
                                        {
                                            // Only rows whose SGMPCT is exactly "L" produce a PC
                                            // line, and that line has the same layout as the hedge
                                            // line.
                                            if (Convert.ToString(tblGreekdetails.Rows[i]["SGMPCT"]) == "L")
                                            {
                                                String lcCashline = tblGreekdetails.Rows[i]["Tokenid"].ToString().Trim() + "," + tblGreekdetails.Rows[i]["Tokenid"].ToString().Trim() + ",EQ," + Math.Floor(Convert.ToDouble(tblGreekdetails.Rows[i]["Spos"])).ToString() + ",XX," + Convert.ToString(lnUNDHV) + "," + Convert.ToString(tblGreekdetails.Rows[i]["BPV"]) + ",XX," + Convert.ToString(Convert.ToDouble(tblGreekdetails.Rows[i]["uul"])) + ",XX," + Convert.ToString(Convert.ToDouble(tblGreekdetails.Rows[i]["uul"])) + ",XX,";

                                                loCmpcashapprovedfile.WriteLine(lcCashline);

                                                secordcount++;

                                                if (tnIpaddress == 1)
                                                {
                                                    loLocalcmpcashapprovedfile.WriteLine(lcCashline);

                                                    otstockslocal++;
                                                }
                                            }
                                            else
                                            {
                                                // Example: with Spos 2.5 and a net position of 0,
                                                // lnuul becomes 2.5. The sum is then non-zero, so a
                                                // PC-comparison line is written showing a net
                                                // position of 0.
                                                lnuul = Convert.ToDouble(tblGreekdetails.Rows[i]["Spos"]);
                                            }
                                        }

                                        // The net position uses the same per-column flooring as in
                                        // the "E" branch above.
                                        double lnSpos = Math.Floor(Convert.ToDouble(tblGreekdetails.Rows[i]["Buy_Qty"])) + Math.Floor(Convert.ToDouble(tblGreekdetails.Rows[i]["Sell_Qty"]));
                                        double lnNetpos = lnSpos + Math.Floor(Convert.ToDouble(tblGreekdetails.Rows[i]["Dly_qty"]));

                                        // Unlike the "E" branch, the test adds lnuul. A non-"L"
                                        // row with a non-zero Spos can therefore produce a
                                        // comparison line even when its net position is zero.
                                        if (lnNetpos + lnuul != 0)
                                        {
                                            // The text written is the same as an "E" comparison
                                            // line, using only lnNetpos and never lnuul.
                                            String lcCashcomparisonline = tblGreekdetails.Rows[i]["Tokenid"].ToString().Trim() + "," + tblGreekdetails.Rows[i]["Tokenid"].ToString().Trim() + ",EQ," + Convert.ToString(lnNetpos) + ",EQ-UI," + Convert.ToString(lnUNDHV) + "," + Convert.ToString(tblGreekdetails.Rows[i]["BPV"]) + "," + Convert.ToString(lnNetpos);

                                            loComparisoncashapprovedfile.WriteLine(lcCashcomparisonline);

                                            otrecordcount++;

                                            if (tnIpaddress == 1)
                                            {
                                                loLocalcomparisoncashapprovedfile.WriteLine(lcCashcomparisonline);

                                                adcldrecordcount++;
                                            }
                                        }
                                    }

                                    // The option check runs for every row that passed the version
                                    // filter, whichever SUBSCTYPE branch was taken, and it uses
                                    // only the floored OpSpos.
                                    if (Math.Floor(Convert.ToDouble(tblGreekdetails.Rows[i]["OpSpos"])) != 0)
                                    {
                                        // The contract date is filled in only when ExpiryDate_CCP
                                        // is non-blank. The expiry field prefers the trimmed
                                        // ExpiryDate_CCP and falls back to the trimmed Expirydate.
                                        // The line ends with a fixed instrument text, a fixed name
                                        // field, the floored OpSpos and the floored Marketlot.
                                        String lcOptionline = tblGreekdetails.Rows[i]["Tokenid"].ToString().Trim() + ",AINSTK," + tblGreekdetails.Rows[i]["Tokenid"].ToString().Trim() + "," + (!string.IsNullOrEmpty(Convert.ToString(tblGreekdetails.Rows[i]["ExpiryDate_CCP"]).Trim()) ? Convert.ToString(tblGreekdetails.Rows[i]["ContractDate"]) : "") + "," + (!string.IsNullOrEmpty(Convert.ToString(tblGreekdetails.Rows[i]["ExpiryDate_CCP"]).Trim()) ? Convert.ToString(tblGreekdetails.Rows[i]["ExpiryDate_CCP"]).Trim() : Convert.ToString(tblGreekdetails.Rows[i]["Expirydate"]).Trim()) + ",VANILLA OPTION,ALEX MORGAN," + Math.Floor(Convert.ToDouble(tblGreekdetails.Rows[i]["OpSpos"])).ToString() + "," + Math.Floor(Convert.ToDouble(tblGreekdetails.Rows[i]["Marketlot"])).ToString();

                                        // When the exchange operation is "E", the line goes to the
                                        // summary Hdg file with the fixed name field and the
                                        // member code added. Otherwise it goes to the detail Hdg
                                        // file with "XX" and the member code.
                                        if (lbPortclient == false)
                                        {
                                            loCommoditysummaryfile.WriteLine(lcOptionline + ",ALEX MORGAN," + tcMembercode);
                                            mtrecordcount++;

                                            if (tnIpaddress == 1)
                                            {
                                                loLocalcommoditysummaryfile.WriteLine(lcOptionline + ",ALEX MORGAN," + tcMembercode);
                                                cursecordcount++;
                                            }
                                        }
                                        else
                                        {
                                            // spstocks counts the detail Hdg lines, and both stats
                                            // blocks report the detail file using this counter.
                                            loCommoditydetailfile.WriteLine(lcOptionline + ",XX," + tcMembercode);
                                            spstocks++;

                                            if (tnIpaddress == 1)
                                            {
                                                loLocalcommoditydetailfile.WriteLine(lcOptionline + ",XX," + tcMembercode);
                                                otrecoscount++;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // After the loop, the last group's writers and all Local_ writers are closed. This
                // flushes them so the stats calls below read their final size and write time.
                if (loCompanyfile != null)
                    loCompanyfile.Close();
                if (loLocalcompanyfile != null)
                    loLocalcompanyfile.Close();
                if (loComparisonfile != null)
                    loComparisonfile.Close();
                if (loLocalcomparisonfile != null)
                    loLocalcomparisonfile.Close();
                if (loCmpcashapprovedfile != null)
                    loCmpcashapprovedfile.Close();
                if (loLocalcmpcashapprovedfile != null)
                    loLocalcmpcashapprovedfile.Close();
                if (loComparisoncashapprovedfile != null)
                    loComparisoncashapprovedfile.Close();
                if (loLocalcomparisoncashapprovedfile != null)
                    loLocalcomparisoncashapprovedfile.Close();
                if (loCommoditysummaryfile != null)
                    loCommoditysummaryfile.Close();
                if (loLocalcommoditysummaryfile != null)
                    loLocalcommoditysummaryfile.Close();
                if (loCommoditydetailfile != null)
                    loCommoditydetailfile.Close();
                if (loLocalcommoditydetailfile != null)
                    loLocalcommoditydetailfile.Close();
                // These six calls report the last group, which the boundary code inside the loop
                // never reaches, because that code runs only when a new Code begins.
                loLdcommon.setUserImportFilesstat(System.DateTime.Now, "Wrote", Lccompanyfilename + @"_" + tcGreekversioncontrol + ".", "", "", 0, tsarowcount, recordcount, new FileInfo(Lccompanyfilename).Length, File.GetLastWriteTime(Lccompanyfilename), 0, 0);

                loLdcommon.setUserImportFilesstat(System.DateTime.Now, "Wrote", Locomparisonfilename + @"_" + tcGreekversioncontrol + ".", "", "", 0, tsarowcount, clrecordcount, new FileInfo(Locomparisonfilename).Length, File.GetLastWriteTime(Locomparisonfilename), 0, 0);

                loLdcommon.setUserImportFilesstat(System.DateTime.Now, "Wrote", Lccmpcashapprovedfilename + @"_" + tcGreekversioncontrol + ".", "", "", 0, tsarowcount, secordcount, new FileInfo(Lccmpcashapprovedfilename).Length, File.GetLastWriteTime(Lccmpcashapprovedfilename), 0, 0);

                loLdcommon.setUserImportFilesstat(System.DateTime.Now, "Wrote", Lccomparisoncashapprovedfilename + @"_" + tcGreekversioncontrol + ".", "", "", 0, tsarowcount, otrecordcount, new FileInfo(Lccomparisoncashapprovedfilename).Length, File.GetLastWriteTime(Lccomparisoncashapprovedfilename), 0, 0);

                loLdcommon.setUserImportFilesstat(System.DateTime.Now, "Wrote", Lccommoditysummaryfilename + @"_" + tcGreekversioncontrol + ".", "", "", 0, tsarowcount, mtrecordcount, new FileInfo(Lccommoditysummaryfilename).Length, File.GetLastWriteTime(Lccommoditysummaryfilename), 0, 0);
                loLdcommon.setUserImportFilesstat(System.DateTime.Now, "Wrote", Lccommoditydetailfilename + @"_" + tcGreekversioncontrol + ".", "", "", 0, tsarowcount, spstocks, new FileInfo(Lccommoditydetailfilename).Length, File.GetLastWriteTime(Lccommoditydetailfilename), 0, 0);

                // Each Local_ file is reported once, with the running totals it gathered across
                // all groups.
                if (tnIpaddress == 1)
                {
                    loLdcommon.setUserImportFilesstat(System.DateTime.Now, "Wrote", Loclcompanyfilename + @"_" + tcGreekversioncontrol + ".", "", "", 0, tsarowcount, spstockslocal, new FileInfo(Loclcompanyfilename).Length, File.GetLastWriteTime(Loclcompanyfilename), 0, 0);

                    loLdcommon.setUserImportFilesstat(System.DateTime.Now, "Wrote", Lococmparisonfilename + @"_" + tcGreekversioncontrol + ".", "", "", 0, tsarowcount, otstocks, new FileInfo(Lococmparisonfilename).Length, File.GetLastWriteTime(Lococmparisonfilename), 0, 0);

                    loLdcommon.setUserImportFilesstat(System.DateTime.Now, "Wrote", Loclcmpcashapprovedfilename + @"_" + tcGreekversioncontrol + ".", "", "", 0, tsarowcount, otstockslocal, new FileInfo(Loclcmpcashapprovedfilename).Length, File.GetLastWriteTime(Loclcmpcashapprovedfilename), 0, 0);

                    loLdcommon.setUserImportFilesstat(System.DateTime.Now, "Wrote", Lococomparisoncashapprovedfilename + @"_" + tcGreekversioncontrol + ".", "", "", 0, tsarowcount, adcldrecordcount, new FileInfo(Lococomparisoncashapprovedfilename).Length, File.GetLastWriteTime(Lococomparisoncashapprovedfilename), 0, 0);

                    loLdcommon.setUserImportFilesstat(System.DateTime.Now, "Wrote", Locloccommoditysummaryfilename + @"_" + tcGreekversioncontrol + ".", "", "", 0, tsarowcount, cursecordcount, new FileInfo(Locloccommoditysummaryfilename).Length, File.GetLastWriteTime(Locloccommoditysummaryfilename), 0, 0);
                    loLdcommon.setUserImportFilesstat(System.DateTime.Now, "Wrote", Loccommoditydetailfilename + @"_" + tcGreekversioncontrol + ".", "", "", 0, tsarowcount, otrecoscount, new FileInfo(Loccommoditydetailfilename).Length, File.GetLastWriteTime(Loccommoditydetailfilename), 0, 0);
                }

                // Dispose runs after Close, which a StreamWriter allows. Setting the variables to
                // null afterwards leaves nothing for later code to reuse.
                if (loCompanyfile != null)
                {
                    loCompanyfile.Dispose();
                    loCompanyfile = null;
                }
                if (loLocalcompanyfile != null)
                {
                    loLocalcompanyfile.Dispose();
                    loLocalcompanyfile = null;
                }
                if (loComparisonfile != null)
                {
                    loComparisonfile.Dispose();
                    loComparisonfile = null;
                }
                if (loLocalcomparisonfile != null)
                {
                    loLocalcomparisonfile.Dispose();
                    loLocalcomparisonfile = null;
                }
                if (loCmpcashapprovedfile != null)
                {
                    loCmpcashapprovedfile.Dispose();
                    loCmpcashapprovedfile = null;
                }
                if (loLocalcmpcashapprovedfile != null)
                {
                    loLocalcmpcashapprovedfile.Dispose();
                    loLocalcmpcashapprovedfile = null;
                }
                if (loComparisoncashapprovedfile != null)
                {
                    loComparisoncashapprovedfile.Dispose();
                    loComparisoncashapprovedfile = null;
                }
                if (loLocalcomparisoncashapprovedfile != null)
                {
                    loLocalcomparisoncashapprovedfile.Dispose();
                    loLocalcomparisoncashapprovedfile = null;
                }
                if (loCommoditysummaryfile != null)
                {
                    loCommoditysummaryfile.Dispose();
                    loCommoditysummaryfile = null;
                }
                if (loLocalcommoditysummaryfile != null)
                {
                    loLocalcommoditysummaryfile.Dispose();
                    loLocalcommoditysummaryfile = null;
                }
                if (loCommoditydetailfile != null)
                {
                    loCommoditydetailfile.Dispose();
                    loCommoditydetailfile = null;
                }
                if (loLocalcommoditydetailfile != null)
                {
                    loLocalcommoditydetailfile.Dispose();
                    loLocalcommoditydetailfile = null;
                }
                // Setting the parameter to null only clears this method's copy of the reference.
                // The caller's table is left unchanged.
                tblGreekdetails = null;

                // A message starting with "IGNORE", set before this method was called, is kept as
                // it is. Any other earlier message is replaced with "SUCCESSFUL".
                if (loLdcommon.gcErrormessage.StartsWith("IGNORE") == false)
                {
                    loLdcommon.gcErrormessage = "SUCCESSFUL";
                }
            }
            catch (Exception errorname)
            {
                // lcErrorMethn is added to the error text and holds a slice of the stack trace. It
                // stays empty when the trace does not end in a "name.cs:line N" entry, or when
                // that entry is at position 0.
                String lcErrorMethn = String.Empty;

                if (Regex.IsMatch(errorname.StackTrace, @"\w+.cs:line \d+$"))
                {
                    if (Regex.Match(errorname.StackTrace, @"\w+.cs:line \d+$").Index > 0)
                    {
                        // Takes the trace text starting six characters after the first occurrence
                        // of a double quote followed by " :". If that sequence is absent, IndexOf
                        // returns -1, so the slice starts at index 5.
                        lcErrorMethn = errorname.StackTrace.Substring(errorname.StackTrace.IndexOf(@""" :", 0) + 6);
                    }
                }
                // The message starts with "FATAL :", followed by the exception text and this
                // method's name obtained by reflection. It overwrites any earlier gcErrormessage,
                // including one that starts with "IGNORE".
                loLdcommon.gcErrormessage = "FATAL :" + errorname.Message + System.Environment.NewLine + "Error occurred at " +
                    System.Reflection.MethodBase.GetCurrentMethod().Name + " " + lcErrorMethn;
                // The error is logged with the firm number held by the helper object, and the full
                // stack trace is passed alongside the composed message.
                loLdcommon.WriteToErrorLog("FUNCTIONERROR", errorname.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, "", "");

                // Whichever writers had been opened when the failure happened are closed here.
                // Writers never created are still null and are skipped, so a failure partway
                // through the open sequence is handled.
                if (loCompanyfile != null)
                {
                    loCompanyfile.Close();
                }
                if (loLocalcompanyfile != null)
                {
                    loLocalcompanyfile.Close();
                }
                if (loComparisonfile != null)
                {
                    loComparisonfile.Close();
                }
                if (loLocalcomparisonfile != null)
                {
                    loLocalcomparisonfile.Close();
                }
                if (loCmpcashapprovedfile != null)
                {
                    loCmpcashapprovedfile.Close();
                }
                if (loLocalcmpcashapprovedfile != null)
                {
                    loLocalcmpcashapprovedfile.Close();
                }
                if (loComparisoncashapprovedfile != null)
                {
                    loComparisoncashapprovedfile.Close();
                }
                if (loLocalcomparisoncashapprovedfile != null)
                {
                    loLocalcomparisoncashapprovedfile.Close();
                }
                if (loCommoditysummaryfile != null)
                {
                    loCommoditysummaryfile.Close();
                }
                if (loLocalcommoditysummaryfile != null)
                {
                    loLocalcommoditysummaryfile.Close();
                }
                if (loCommoditydetailfile != null)
                {
                    loCommoditydetailfile.Close();
                }
                if (loLocalcommoditydetailfile != null)
                {
                    loLocalcommoditydetailfile.Close();
                }
                // The Dispose calls repeat the cleanup after Close. Unlike the success path, these
                // variables are not set to null afterwards.
                if (loCompanyfile != null)

                    loCompanyfile.Dispose();
                if (loLocalcompanyfile != null)
                    loLocalcompanyfile.Dispose();

                if (loComparisonfile != null)
                    loComparisonfile.Dispose();
                if (loLocalcomparisonfile != null)
                    loLocalcomparisonfile.Dispose();

                if (loCmpcashapprovedfile != null)
                    loCmpcashapprovedfile.Dispose();
                if (loLocalcmpcashapprovedfile != null)
                    loLocalcmpcashapprovedfile.Dispose();
                if (loComparisoncashapprovedfile != null)
                    loComparisoncashapprovedfile.Dispose();
                if (loLocalcomparisoncashapprovedfile != null)
                    loLocalcomparisoncashapprovedfile.Dispose();

                if (loCommoditysummaryfile != null)
                    loCommoditysummaryfile.Dispose();
                if (loLocalcommoditysummaryfile != null)
                    loLocalcommoditysummaryfile.Dispose();

                if (loCommoditydetailfile != null)
                    loCommoditydetailfile.Dispose();
                if (loLocalcommoditydetailfile != null)
                    loLocalcommoditydetailfile.Dispose();
                // On failure, the helper object's shared database connection is closed if it is
                // open, so this method changes connection state that other callers of loLdcommon
                // rely on.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
            }

        }
    }
}
