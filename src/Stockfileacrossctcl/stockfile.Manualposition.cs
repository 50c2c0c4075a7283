/*
 * Runs one very large Oracle query assembled from message-store fragments and turns the returned
 * stock rows into pairs of delimited text files, one pair per VSEC value, plus one more pair
 * spanning every group when tnIpaddress is 1. Manualposition first checks the connection, process
 * bitness and export file names. It then composes firm, branch and aging criteria strings and
 * splices them into the summary, POA and main queries. Each result row is filtered, given a
 * quantity and a margin rate from haircut and flag rules, and written to the first or second file.
 * loLdcommon is shared state throughout: it supplies the connection, message texts and branch
 * arrays, receives the status message, and has its adapter and connection disposed at the end.
 */
using System;
using System.Data;
using System.IO;
using Oracle.ManagedDataAccess.Client;
using System.Text.RegularExpressions;

namespace Stockfileacrossctcl
{
    public partial class stockfile : BLL.BllDisposable
    {
        /// <summary>
        /// Results come back through the three out tables and loLdcommon.gcErrormessage rather than
        /// a return value; exceptions are caught and reported, never rethrown. tblFilename receives
        /// one row per generated file with TXNFLAG 0 for first files and 1 for second files,
        /// tblErrorlog receives the error-code rows sorted by FILETYPE, and tblStockdetails
        /// receives the query result with adjusted quantities written back. Most tn parameters are
        /// switches compared with == 1 or == 0, so a value such as 2 behaves like whichever branch
        /// is the else.
        /// </summary>
        public void Manualposition(string tcDatacriteria, string tcFirmfilter, DateTime tdPoadate, string tcFirstexfile,
       string tcSecondexfile, string tcFilepath, string tcExportdatafor, int tnIgnoresales,
       int tnVarmargin, double tnCreditforsalehaircut, string tcVersioncontrol, out DataTable tblFilename, out DataTable tblErrorlog,
       int tnDeducttodayqty, int tnStocklogic, int tnCfshaircut, int tnIpaddress, out DataTable tblStockdetails,
       int tnLoginFirm, int tnSoftwareprovider, int tnActiveclients, int tnNricfs, Ldcommon.ldclasslibrary loLdcommon,
       int tnNriclearstocks, int tnIgnorePoabenefitflag, int tnIgnoreprovider, int tnPersonalhaircut,
       int tnIncludemarginstock, int tnIgnoreSebimtfmarginstock, int tnClearstocksfornonpoa, int tnAboveage,
       string tcExchangecode, string tcBooktypecode, string tcExchangeoperation, int tnDealermaster, int tnDealerfrontcode, int tnIgnoreofferforbuy, int tnIgnoreSebimtf)
        {
            // Every exit must assign the out parameters, so all three start as empty tables. The
            // early returns below then set tblErrorlog and tblFilename to null but leave
            // tblStockdetails as this empty table, and callers can use the null tables to tell
            // that the run stopped early.
            tblErrorlog = new DataTable();
            tblFilename = new DataTable();
            tblStockdetails = new DataTable();
            // This check and the bitness check come before the try block, so their returns skip
            // the finally block and leave loLdcommon.gcConn as it was. Every return from inside
            // the try block passes through finally, which disposes that connection.
            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                // Message key 1 becomes the caller-visible error text for a connection that is not
                // open; nothing is queried or written.
                loLdcommon.gcErrormessage = loLdcommon.gcMessages.GetMessage(1);
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                tblErrorlog = null;
                tblFilename = null;
                return;
            }
            // A 32-bit process running on a 64-bit operating system is refused with message 205
            // before any query runs.
            if (Environment.Is64BitOperatingSystem == true && Environment.Is64BitProcess == false)
            {
                loLdcommon.gcErrormessage = loLdcommon.gcMessages.GetMessage(205);
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                tblErrorlog = null;
                tblFilename = null;
                return;
            }
            int VfirstExchange;
            int VsecondExchange;
            // The exchange operation decides the number written as the second field of every
            // output line: 1 when tcExchangeoperation trims to STCEXCH, otherwise 8. Both
            // variables always hold the same value; VfirstExchange goes into first-file lines and
            // VsecondExchange into second-file lines. The same STCEXCH test later decides how rows
            // are split between the two files.
            if (tcExchangeoperation.Trim() == "STCEXCH")
            {
                VfirstExchange = 1;
                VsecondExchange = 1;
            }
            else
            {
                VfirstExchange = 8;
                VsecondExchange = 8;
            }

            // loTemp receives the summary row whose TOTLESSCOUNTER decides whether the POA
            // subquery is built. tblTrial starts empty and is only consulted through Rows.Find
            // inside the haircut logic, guarded by a check on its PrimaryKey.
            DataTable loTemp = new DataTable();
            DataTable tblTrial = new DataTable();
            // The four writers are declared outside the try block so the catch block can close
            // whichever ones were opened before a failure.
            StreamWriter loFirstwritetextfile = null;
            StreamWriter loSecondwritetextfile = null;
            StreamWriter loFirstIPwritetextfile = null;
            StreamWriter loSecondIPwritetextfile = null;
            // lcCloudsql always holds the statement currently being built or run, and the catch
            // block passes it to the error log, so a failed run records the last query text.
            string lcCloudsql = string.Empty;

            try
            {
                // Both export file names are required because they form the end of every generated
                // path. A missing first name sets message 326, a missing second name sets message
                // 407, and the method returns; finally then disposes the connection.
                if (String.IsNullOrEmpty(tcFirstexfile))
                {
                    loLdcommon.gcErrormessage = loLdcommon.gcMessages.GetMessage(326);
                    tblErrorlog = null;
                    tblFilename = null;
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return;
                }
                if (String.IsNullOrEmpty(tcSecondexfile))
                {
                    loLdcommon.gcErrormessage = loLdcommon.gcMessages.GetMessage(407);
                    tblErrorlog = null;
                    tblFilename = null;
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return;
                }

                // lcClientcriteria is seeded with a BENEFITFLAG comparison against Y, and a firm
                // filter, when given, is appended to it rather than replacing it. Every other
                // criterion string starts empty and stays empty without a firm filter, so each
                // splice point in the queries then adds nothing.
                string lcBenefitflag = "Y";
                string lcFirmcriteria = string.Empty;
                string lcFirmclienttablecriteria = string.Empty;
                string lcFirmholdingtablecriteria = string.Empty;
                string lcFirmdefaultcondition = string.Empty;
                string lcFirmpledgecondition = string.Empty;
                string lcClientcriteria = " AND (PARAMS.BENEFITFLAG = '" + lcBenefitflag + loLdcommon.gcMessages.GetMessage(560);

                string lcFirmoudpactcondition = string.Empty;
                string lcFirmoulipactcondition = string.Empty;
                string lcFirmoupactcondition = string.Empty;
                string lcFirmoucidpactcondition = string.Empty;
                string lcFirmoulidpcactcondition = string.Empty;
                string lcFirmoulinonpactcondition = string.Empty;
                string lcFirmsummarycondition = string.Empty;
                string lcFirmouclipactcondition = string.Empty;

                DataTable loHomeinfo = new DataTable();

                // The home-information query is keyed by gcFirmnumber. Like every query in this
                // method it runs by replacing loLdcommon.moDataadapter with a new adapter over the
                // same open connection and filling a table.
                lcCloudsql = loLdcommon.gcMessages.GetMessage(565);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(859);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(946) + loLdcommon.gcFirmnumber + loLdcommon.gcMessages.GetMessage(560);
                loLdcommon.moDataadapter = new OracleDataAdapter(lcCloudsql, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loHomeinfo);

                // A blank or whitespace-only tcFirmfilter skips all firm criteria. Otherwise each
                // criterion is built as prefix + adapted filter + closing text, where the adapted
                // filter is tcFirmfilter with message 1076 replaced by a criterion-specific
                // message, so one filter string yields a separate condition for each part of the
                // query. For example, lcFirmcriteria becomes message 1027, then the filter with
                // 1076 replaced by 1079, then message 1126.
                if (!String.IsNullOrEmpty(tcFirmfilter.Trim()))
                {
                    lcFirmcriteria += loLdcommon.gcMessages.GetMessage(1027) + tcFirmfilter.Replace(loLdcommon.gcMessages.GetMessage(1076), loLdcommon.gcMessages.GetMessage(1079)) + loLdcommon.gcMessages.GetMessage(1126);
                    lcFirmpledgecondition += loLdcommon.gcMessages.GetMessage(1133) + tcFirmfilter.Replace(loLdcommon.gcMessages.GetMessage(1076), loLdcommon.gcMessages.GetMessage(1192)) + loLdcommon.gcMessages.GetMessage(1126);
                    lcFirmclienttablecriteria += loLdcommon.gcMessages.GetMessage(1245) + tcFirmfilter.Replace(loLdcommon.gcMessages.GetMessage(1076), loLdcommon.gcMessages.GetMessage(1298)) + loLdcommon.gcMessages.GetMessage(1126);
                    lcFirmholdingtablecriteria += loLdcommon.gcMessages.GetMessage(1349) + tcFirmfilter.Replace(loLdcommon.gcMessages.GetMessage(1076), loLdcommon.gcMessages.GetMessage(1398)) + loLdcommon.gcMessages.GetMessage(1126);
                    lcFirmdefaultcondition += loLdcommon.gcMessages.GetMessage(1445) + tcFirmfilter.Replace(loLdcommon.gcMessages.GetMessage(1076), loLdcommon.gcMessages.GetMessage(1500)) + loLdcommon.gcMessages.GetMessage(1126);
                    lcClientcriteria += loLdcommon.gcMessages.GetMessage(1553) + tcFirmfilter.Replace(loLdcommon.gcMessages.GetMessage(1076), loLdcommon.gcMessages.GetMessage(1618)) + loLdcommon.gcMessages.GetMessage(1126);
                    lcFirmoudpactcondition += loLdcommon.gcMessages.GetMessage(1681) + tcFirmfilter.Replace(loLdcommon.gcMessages.GetMessage(1076), loLdcommon.gcMessages.GetMessage(1738)) + loLdcommon.gcMessages.GetMessage(1126);
                    lcFirmoulipactcondition += loLdcommon.gcMessages.GetMessage(2085) + tcFirmfilter.Replace(loLdcommon.gcMessages.GetMessage(1076), loLdcommon.gcMessages.GetMessage(2148)) + loLdcommon.gcMessages.GetMessage(1126);
                    lcFirmoulinonpactcondition += loLdcommon.gcMessages.GetMessage(2209) + tcFirmfilter.Replace(loLdcommon.gcMessages.GetMessage(1076), loLdcommon.gcMessages.GetMessage(2256)) + loLdcommon.gcMessages.GetMessage(1126);

                    // With tnLoginFirm 1 these four conditions ignore tcFirmfilter and compare
                    // against the logged-in gcFirmnumber, closing with message 560 instead of
                    // 1126. In the else branch they use the filter like the others, except that
                    // the fourth condition replaces message 3029 rather than 1076.
                    if (tnLoginFirm == 1)
                    {
                        lcFirmoupactcondition += loLdcommon.gcMessages.GetMessage(2301) + loLdcommon.gcFirmnumber + loLdcommon.gcMessages.GetMessage(560);
                        lcFirmoulidpcactcondition += loLdcommon.gcMessages.GetMessage(2403) + loLdcommon.gcFirmnumber + loLdcommon.gcMessages.GetMessage(560);
                        lcFirmoucidpactcondition += loLdcommon.gcMessages.GetMessage(2454) + loLdcommon.gcFirmnumber + loLdcommon.gcMessages.GetMessage(560);
                        lcFirmouclipactcondition += loLdcommon.gcMessages.GetMessage(2507) + loLdcommon.gcFirmnumber + loLdcommon.gcMessages.GetMessage(560);
                    }
                    else
                    {
                        lcFirmoupactcondition += loLdcommon.gcMessages.GetMessage(2564) + tcFirmfilter.Replace(loLdcommon.gcMessages.GetMessage(1076), loLdcommon.gcMessages.GetMessage(2619)) + loLdcommon.gcMessages.GetMessage(1126);
                        lcFirmoulidpcactcondition += loLdcommon.gcMessages.GetMessage(2764) + tcFirmfilter.Replace(loLdcommon.gcMessages.GetMessage(1076), loLdcommon.gcMessages.GetMessage(2817)) + loLdcommon.gcMessages.GetMessage(1126);
                        lcFirmoucidpactcondition += loLdcommon.gcMessages.GetMessage(2868) + tcFirmfilter.Replace(loLdcommon.gcMessages.GetMessage(1076), loLdcommon.gcMessages.GetMessage(2923)) + loLdcommon.gcMessages.GetMessage(1126);
                        lcFirmouclipactcondition += loLdcommon.gcMessages.GetMessage(2972) + tcFirmfilter.Replace(loLdcommon.gcMessages.GetMessage(3029), loLdcommon.gcMessages.GetMessage(3034)) + loLdcommon.gcMessages.GetMessage(1126);
                    }

                    // The summary condition is spliced only into the loTemp summary query below.
                    lcFirmsummarycondition += loLdcommon.gcMessages.GetMessage(3089) + tcFirmfilter.Replace(loLdcommon.gcMessages.GetMessage(1076), loLdcommon.gcMessages.GetMessage(3164)) + loLdcommon.gcMessages.GetMessage(1126);
                }

                // lcPoasubquery stays empty unless the summary counter is nonzero; it is spliced
                // into the main query in both cases.
                lcCloudsql = string.Empty;
                string lcPoasubquery = string.Empty;
                // Summary query: only the first row's TOTLESSCOUNTER is read afterwards, so the
                // statement must return at least one row or the later Rows[0] access throws into
                // the catch block.
                lcCloudsql += loLdcommon.gcMessages.GetMessage(4427);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(4442);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(4505);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(4580) + lcFirmsummarycondition;
                loLdcommon.moDataadapter = new OracleDataAdapter(lcCloudsql, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loTemp);

                // tblFilename is filled from the database before any file rows are added; the rows
                // added later set FILEPATH and TXNFLAG, so this result must supply those two
                // columns.
                lcCloudsql = loLdcommon.gcMessages.GetMessage(4661);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(4732);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(4775);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(4796);
                loLdcommon.moDataadapter = new OracleDataAdapter(lcCloudsql, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(tblFilename);

                // The error-code table gets a composite primary key on RC_FILE_TYPE and
                // RC_HEAD_CODE right after filling. The same statement runs again after the main
                // query, and because the key is then in place, that second Fill matches incoming
                // rows by key and updates them instead of appending duplicates.
                lcCloudsql = loLdcommon.gcMessages.GetMessage(4835);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(4906);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(4975);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(5048);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(5069);
                loLdcommon.moDataadapter = new OracleDataAdapter(lcCloudsql, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(tblErrorlog);
                tblErrorlog.PrimaryKey = new DataColumn[] { tblErrorlog.Columns["RC_FILE_TYPE"], tblErrorlog.Columns["RC_HEAD_CODE"] };

                // These five criteria start empty, so for branch ids that do not start with 1, or
                // that equal 14, the queries are not narrowed by branch or aging at all.
                string lcBranchclientcriteria = string.Empty;
                string lcBooktypecriteria = string.Empty;
                string lcAgingcondition = string.Empty;
                string lcBranchfirmcriteria = string.Empty;
                string lcExchangecriteria = string.Empty;
                // Branch restriction applies only when gcBranchid starts with the character 1 and
                // is not exactly 14; Substring(0, 1) needs gcBranchid to hold at least one
                // character.
                if (loLdcommon.gcBranchid.Substring(0, 1) == "1")
                {
                    if (loLdcommon.gcBranchid != "14")
                    {
                        // With gnSubho 1 the four branch criteria list every sub-branch from
                        // gaSubbranchho joined by OR; with any other value they compare against
                        // the single gcBranchcode.
                        if (loLdcommon.gnSubho == 1)
                        {
                            int i = 1;
                            lcExchangecriteria = "(";
                            lcBooktypecriteria = "(";
                            lcBranchclientcriteria = "(";
                            lcBranchfirmcriteria = "(";
                            // Each entry adds one fragment to each of the four criteria. After an
                            // entry, a non-blank next entry appends OR, while a blank next entry
                            // appends the closing text and stops the loop, so a blank entry marks
                            // the end of the list. Example: entries A, B and blank give an opening
                            // parenthesis, fragment for A, OR, fragment for B, then the closing
                            // text.
                            for (i = 0; i <= loLdcommon.gaSubbranchho.Length - 1; i++)
                            {
                                lcExchangecriteria += loLdcommon.gcMessages.GetMessage(5183) + loLdcommon.gaSubbranchho[i] + loLdcommon.gcMessages.GetMessage(560);
                                lcBooktypecriteria += loLdcommon.gcMessages.GetMessage(5214) + loLdcommon.gaSubbranchho[i] + loLdcommon.gcMessages.GetMessage(560);
                                lcBranchclientcriteria += loLdcommon.gcMessages.GetMessage(5245) + loLdcommon.gaSubbranchho[i] + loLdcommon.gcMessages.GetMessage(560);
                                lcBranchfirmcriteria += loLdcommon.gcMessages.GetMessage(5319) + loLdcommon.gaSubbranchho[i] + loLdcommon.gcMessages.GetMessage(560);
                                // The bound check keeps the look-ahead read of gaSubbranchho[i +
                                // 1] inside the array.
                                if (i + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                {
                                    if (!String.Equals(loLdcommon.gaSubbranchho[i + 1].Trim(), string.Empty))
                                    {
                                        lcExchangecriteria += " OR ";
                                        lcBooktypecriteria += " OR ";
                                        lcBranchclientcriteria += " OR ";
                                        lcBranchfirmcriteria += " OR ";
                                    }
                                    else
                                    {
                                        lcExchangecriteria += " )";
                                        lcBooktypecriteria += " )";
                                        lcBranchclientcriteria += " )";
                                        lcBranchfirmcriteria += " )";
                                        break;
                                    }
                                }
                            }

                            // The aging condition is built only when at least one of the seven
                            // client filters is on. It walks gaSubbranchcode with the same OR and
                            // blank-terminator rule, but each entry uses a single fragment chosen
                            // by the first flag set in this order: family, sub-family, dealer,
                            // current dealer, team leader, introducer, and otherwise the last
                            // fragment, which is reached when only the relationship filter is set.
                            if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1)
                            {
                                i = 0;
                                lcAgingcondition += "(";
                                for (i = 0; i <= loLdcommon.gaSubbranchcode.Length - 1; i++)
                                {
                                    if (loLdcommon.gnFamilyfilter == 1)
                                    {
                                        lcAgingcondition += loLdcommon.gcMessages.GetMessage(5444) + loLdcommon.gaSubbranchcode[i] + loLdcommon.gcMessages.GetMessage(560);
                                    }
                                    else if (loLdcommon.gnSubFamilyfilter == 1)
                                    {
                                        lcAgingcondition += loLdcommon.gcMessages.GetMessage(5477) + loLdcommon.gaSubbranchcode[i] + loLdcommon.gcMessages.GetMessage(560);
                                    }
                                    else if (loLdcommon.gnDealerfilter == 1)
                                    {
                                        lcAgingcondition += loLdcommon.gcMessages.GetMessage(5516) + loLdcommon.gaSubbranchcode[i] + loLdcommon.gcMessages.GetMessage(560);
                                    }
                                    else if (loLdcommon.gnCurDealerfilter == 1)
                                    {
                                        lcAgingcondition += loLdcommon.gcMessages.GetMessage(5557) + loLdcommon.gaSubbranchcode[i] + loLdcommon.gcMessages.GetMessage(560);
                                    }
                                    else if (loLdcommon.gnTeamleaderfilter == 1)
                                    {
                                        lcAgingcondition += loLdcommon.gcMessages.GetMessage(5606) + loLdcommon.gaSubbranchcode[i] + loLdcommon.gcMessages.GetMessage(560);
                                    }
                                    else if (loLdcommon.gnIntroducerfilter == 1)
                                    {
                                        lcAgingcondition += loLdcommon.gcMessages.GetMessage(5649) + loLdcommon.gaSubbranchcode[i] + loLdcommon.gcMessages.GetMessage(560);
                                    }
                                    else
                                    {
                                        lcAgingcondition += loLdcommon.gcMessages.GetMessage(5700) + loLdcommon.gaSubbranchcode[i] + loLdcommon.gcMessages.GetMessage(560);
                                    }
                                    if (i + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                    {
                                        if (!String.Equals(loLdcommon.gaSubbranchcode[i + 1].Trim(), string.Empty))
                                        {
                                            lcAgingcondition += " OR ";
                                        }
                                        else
                                        {
                                            lcAgingcondition += " )";
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Single-branch case: each of the four criteria compares against
                            // gcBranchcode, and lcAgingcondition stays empty because no sub-branch
                            // list is walked.
                            lcExchangecriteria = loLdcommon.gcMessages.GetMessage(5755) + loLdcommon.gcBranchcode + loLdcommon.gcMessages.GetMessage(560);
                            lcBooktypecriteria = loLdcommon.gcMessages.GetMessage(5794) + loLdcommon.gcBranchcode + loLdcommon.gcMessages.GetMessage(560);
                            lcBranchclientcriteria = loLdcommon.gcMessages.GetMessage(5833) + loLdcommon.gcBranchcode + loLdcommon.gcMessages.GetMessage(560);
                            lcBranchfirmcriteria = loLdcommon.gcMessages.GetMessage(5923) + loLdcommon.gcBranchcode + loLdcommon.gcMessages.GetMessage(560);
                        }
                    }
                }

                // A nonzero TOTLESSCOUNTER in the summary row builds the POA subquery from fixed
                // fragments; at zero, lcPoasubquery stays empty and the main query carries no POA
                // part.
                if (System.Convert.ToDouble(loTemp.Rows[0]["TOTLESSCOUNTER"]) != 0)
                {
                    lcPoasubquery += loLdcommon.gcMessages.GetMessage(6087);
                    lcPoasubquery += loLdcommon.gcMessages.GetMessage(6110);
                    lcPoasubquery += loLdcommon.gcMessages.GetMessage(6304);
                    lcPoasubquery += loLdcommon.gcMessages.GetMessage(6379);
                    lcPoasubquery += loLdcommon.gcMessages.GetMessage(6456);
                    lcPoasubquery += loLdcommon.gcMessages.GetMessage(6545);
                    lcPoasubquery += loLdcommon.gcMessages.GetMessage(6679);
                    lcPoasubquery += loLdcommon.gcMessages.GetMessage(6760);
                    // This provider switch recurs through every query part: tnSoftwareprovider 9
                    // or tnIgnoreprovider 1 selects one fragment, any other combination the
                    // alternative. tnIgnoreprovider 1 also turns off the per-row provider filter
                    // in the write loop.
                    if (tnSoftwareprovider == 9 || tnIgnoreprovider == 1)
                    {
                        lcPoasubquery += loLdcommon.gcMessages.GetMessage(6839);
                    }
                    else
                    {
                        lcPoasubquery += loLdcommon.gcMessages.GetMessage(268468);
                    }
                    lcPoasubquery += loLdcommon.gcMessages.GetMessage(7157);
                    lcPoasubquery += loLdcommon.gcMessages.GetMessage(7208);
                    lcPoasubquery += loLdcommon.gcMessages.GetMessage(7241);
                    lcPoasubquery += loLdcommon.gcMessages.GetMessage(7427);
                    lcPoasubquery += loLdcommon.gcMessages.GetMessage(7597);
                    lcPoasubquery += loLdcommon.gcMessages.GetMessage(7636);
                    lcPoasubquery += loLdcommon.gcMessages.GetMessage(7679);
                    lcPoasubquery += loLdcommon.gcMessages.GetMessage(7909);
                    lcPoasubquery += loLdcommon.gcMessages.GetMessage(7208);
                    lcPoasubquery += loLdcommon.gcMessages.GetMessage(7958);
                    lcPoasubquery += loLdcommon.gcMessages.GetMessage(7427);
                    lcPoasubquery += loLdcommon.gcMessages.GetMessage(7597);
                    lcPoasubquery += loLdcommon.gcMessages.GetMessage(7636);
                    lcPoasubquery += loLdcommon.gcMessages.GetMessage(8144);
                    lcPoasubquery += loLdcommon.gcMessages.GetMessage(8313);
                    lcPoasubquery += loLdcommon.gcMessages.GetMessage(8360);
                    lcPoasubquery += loLdcommon.gcMessages.GetMessage(8409);
                    lcPoasubquery += loLdcommon.gcMessages.GetMessage(8466);
                    lcPoasubquery += loLdcommon.gcMessages.GetMessage(8735);
                    lcPoasubquery += loLdcommon.gcMessages.GetMessage(268614);
                    lcPoasubquery += loLdcommon.gcMessages.GetMessage(268673);
                    lcPoasubquery += loLdcommon.gcMessages.GetMessage(268839);
                    lcPoasubquery += loLdcommon.gcMessages.GetMessage(268886);
                    lcPoasubquery += loLdcommon.gcMessages.GetMessage(268963);
                    lcPoasubquery += loLdcommon.gcMessages.GetMessage(269036);
                    lcPoasubquery += loLdcommon.gcMessages.GetMessage(269121);
                    lcPoasubquery += loLdcommon.gcMessages.GetMessage(269196);
                    lcPoasubquery += loLdcommon.gcMessages.GetMessage(269271);
                    lcPoasubquery += loLdcommon.gcMessages.GetMessage(269380);
                    lcPoasubquery += loLdcommon.gcMessages.GetMessage(269473);
                    // Apart from the provider switch, the only variable parts of the POA subquery
                    // are the client-table firm criterion here and the branch-firm criterion two
                    // fragments on.
                    lcPoasubquery += loLdcommon.gcMessages.GetMessage(10628) + lcFirmclienttablecriteria + loLdcommon.gcMessages.GetMessage(22884);
                    lcPoasubquery += loLdcommon.gcMessages.GetMessage(269611);
                    lcPoasubquery += loLdcommon.gcMessages.GetMessage(269738);
                    lcPoasubquery += loLdcommon.gcMessages.GetMessage(269817);
                    lcPoasubquery += loLdcommon.gcMessages.GetMessage(269922);
                    lcPoasubquery += loLdcommon.gcMessages.GetMessage(270023);
                    lcPoasubquery += loLdcommon.gcMessages.GetMessage(270142) + lcBranchfirmcriteria;
                    lcPoasubquery += loLdcommon.gcMessages.GetMessage(270247);
                    lcPoasubquery += loLdcommon.gcMessages.GetMessage(270354);
                    lcPoasubquery += loLdcommon.gcMessages.GetMessage(11011);
                    lcPoasubquery += loLdcommon.gcMessages.GetMessage(11030);
                    lcPoasubquery += loLdcommon.gcMessages.GetMessage(11128);
                    lcPoasubquery += loLdcommon.gcMessages.GetMessage(11177);
                    lcPoasubquery += loLdcommon.gcMessages.GetMessage(11226);
                }

                // Main query. It is assembled from fixed fragments with these variable splices:
                // the firm conditions, lcClientcriteria, gcFirmnumber, tdPoadate, the branch and
                // aging criteria, lcPoasubquery, and fragments switched by the tn flags. Values
                // are concatenated straight into the text, so each splice string must be a
                // complete condition that fits between the fragments around it, and an empty
                // splice must leave valid text.
                lcCloudsql = string.Empty;
                lcCloudsql += loLdcommon.gcMessages.GetMessage(11364);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(11409);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(11474);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(11539);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(11620) + lcFirmoupactcondition;
                lcCloudsql += loLdcommon.gcMessages.GetMessage(11671);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(11712);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(11775);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(11820);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(11887);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(11980);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(270467);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(12299);
                // The two conditions chosen by tnLoginFirm are spliced into this part, so with
                // tnLoginFirm 1 this part is restricted to the logged-in firm rather than to the
                // filter list.
                lcCloudsql += loLdcommon.gcMessages.GetMessage(12414) + lcFirmoucidpactcondition;
                lcCloudsql += loLdcommon.gcMessages.GetMessage(12813);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(12856);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(13576);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(13621);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(13751);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(13868);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(13923);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(14018) + lcFirmoulinonpactcondition + loLdcommon.gcMessages.GetMessage(10812);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(14045);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(14086);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(14149);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(15019);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(15066);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(15135);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(15226);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(15341);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(15442);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(260415);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(15764);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(270586);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(16182);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(16653) + lcFirmoulidpcactcondition + loLdcommon.gcMessages.GetMessage(10812);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(16750);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(16787);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(163905);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(15066);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(163968);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(164089);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(164249);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(164294);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(164440);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(164658);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(164900);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(165088);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(85116);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(85167);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(165270);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(164249);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(165333);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(165487);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(85116);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(85167);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(165542);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(165615);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(165718);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(165866);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(166034);
                // lcClientcriteria is reused here with message 166243 replaced by message 166268,
                // adapting the BENEFITFLAG comparison and any firm filter to this part of the
                // query.
                lcCloudsql += loLdcommon.gcMessages.GetMessage(166204) + lcClientcriteria.Replace(loLdcommon.gcMessages.GetMessage(166243), loLdcommon.gcMessages.GetMessage(166268)) + loLdcommon.gcMessages.GetMessage(10812);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(166305);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(166340);
                // tnStocklogic 1 selects a longer block that embeds gcFirmnumber and tdPoadate
                // twice each; any other value takes the shorter block with one of each. The
                // fragments after this branch are shared by both.
                if (tnStocklogic == 1)
                {
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(166435);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(166482);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(166626);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(166727);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(166844);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(166998);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(167150);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(167294);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(167325);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(167489);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(167608);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(167721);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(167869);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(168015);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(168155);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(168252) + loLdcommon.gcFirmnumber + loLdcommon.gcMessages.GetMessage(560);
                    // tdPoadate is formatted with the format string stored as message 23591 and
                    // wrapped by a fragment before and message 168497 after; the other date
                    // splices in the query use the same format.
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(168359) + tdPoadate.ToString(loLdcommon.gcMessages.GetMessage(23591)) + loLdcommon.gcMessages.GetMessage(168497);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(168532);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(168577);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(168719);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(168838);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(168949);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(169097);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(169241);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(169379);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(169502) + loLdcommon.gcFirmnumber + loLdcommon.gcMessages.GetMessage(560);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(169607) + tdPoadate.ToString(loLdcommon.gcMessages.GetMessage(23591)) + loLdcommon.gcMessages.GetMessage(168497);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(169743);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(169891);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(170057);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(170090);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(170165);
                }
                else
                {
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(170240);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(170295);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(170457);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(170574);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(170693);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(170778);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(170861);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(170940);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(171033) + loLdcommon.gcFirmnumber + loLdcommon.gcMessages.GetMessage(560);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(171136) + tdPoadate.ToString(loLdcommon.gcMessages.GetMessage(23591)) + loLdcommon.gcMessages.GetMessage(168497);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(171261);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(171304);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(171395);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(171482);
                }
                lcCloudsql += loLdcommon.gcMessages.GetMessage(171511);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(171558);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(171710);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(171817);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(171944);
                // gcFirmnumber and tdPoadate are embedded again here regardless of tnStocklogic.
                lcCloudsql += loLdcommon.gcMessages.GetMessage(172021) + loLdcommon.gcFirmnumber + loLdcommon.gcMessages.GetMessage(560);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(172114) + tdPoadate.ToString(loLdcommon.gcMessages.GetMessage(23591)) + loLdcommon.gcMessages.GetMessage(168497);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(172219);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(172264);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(172351);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(172438);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(172479);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(172629);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(172738);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(172815) + loLdcommon.gcFirmnumber + loLdcommon.gcMessages.GetMessage(172908);
                // Only tnStocklogic exactly 0 adds this fragment; 1 or any other value skips it,
                // unlike the branch above, where everything other than 1 shares the else block.
                if (tnStocklogic == 0)
                {
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(172921);
                }
                lcCloudsql += loLdcommon.gcMessages.GetMessage(172974) + tdPoadate.ToString(loLdcommon.gcMessages.GetMessage(23591)) + loLdcommon.gcMessages.GetMessage(168497);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(173081);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(174360);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(270703);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(174565);
                if (tnSoftwareprovider == 9 || tnIgnoreprovider == 1)
                {
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(174660);
                }
                else
                {
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(270839);
                }
                lcCloudsql += loLdcommon.gcMessages.GetMessage(271005);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(177362);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(177415);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(271191);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(271308);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(194504);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(194609);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(194728);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(178366);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(178441);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(178516);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(178603);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(178678) + lcFirmcriteria;
                lcCloudsql += loLdcommon.gcMessages.GetMessage(178751);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(179166);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(179247);
                // The date and lcExchangecriteria are appended together; lcExchangecriteria is an
                // empty string whenever the branch rules above did not apply.
                lcCloudsql += loLdcommon.gcMessages.GetMessage(180777) + tdPoadate.ToString(loLdcommon.gcMessages.GetMessage(23591)) + loLdcommon.gcMessages.GetMessage(168497) + lcExchangecriteria;
                // tnDeducttodayqty 0 adds one fragment and tnNriclearstocks 1 adds another; the
                // two are independent and only ever add text.
                if (tnDeducttodayqty == 0)
                {
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(271417);
                }
                if (tnNriclearstocks == 1)
                {
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(271450);
                }
                lcCloudsql += loLdcommon.gcMessages.GetMessage(179745);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(179782);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(179918);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(179979);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(180308);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(181277);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(181320);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(182944);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(183051);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(183160);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(271519);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(271594);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(271687);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(184904);
                // The login-firm-dependent condition chosen earlier is spliced here, after the
                // fixed fragments that precede it.
                lcCloudsql += loLdcommon.gcMessages.GetMessage(183378) + lcFirmouclipactcondition;
                lcCloudsql += loLdcommon.gcMessages.GetMessage(271817);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(271920);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(272021);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(272122);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(272223);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(272324);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(272425);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(272526);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(272627);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(272730);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(272986);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(273079);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(172219);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(185128);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(185209);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(185264);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(185343);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(185555);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(185723);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(185842);
                // The pledge condition appears twice; the second copy has message 186552 replaced
                // by 186569, so the same firm list applies to a second part of the query.
                lcCloudsql += loLdcommon.gcMessages.GetMessage(185959) + lcFirmpledgecondition + loLdcommon.gcMessages.GetMessage(10812);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(136260);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(186034);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(186125);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(186188);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(186338);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(186453) + lcFirmpledgecondition.Replace(loLdcommon.gcMessages.GetMessage(186552), loLdcommon.gcMessages.GetMessage(186569)) + loLdcommon.gcMessages.GetMessage(10812);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(23770);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(186600);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(186695);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(273263);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(186912);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(187007);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(187130);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(187189);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(187274);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(187391);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(187500);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(187607);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(187708) + loLdcommon.gcFirmnumber + loLdcommon.gcMessages.GetMessage(560);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(187783);
                // Another date splice using the same format and closing text as the others.
                lcCloudsql += loLdcommon.gcMessages.GetMessage(273366) + tdPoadate.ToString(loLdcommon.gcMessages.GetMessage(23591)) + loLdcommon.gcMessages.GetMessage(168497);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(172219);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(188028);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(188103);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(188170);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(188197);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(273475);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(188343);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(188440);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(188539);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(273562);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(273677);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(188650);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(188806);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(188905);
                if (tnSoftwareprovider == 9 || tnIgnoreprovider == 1)
                {
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(189002);
                }
                else
                {
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(273790);
                }
                lcCloudsql += loLdcommon.gcMessages.GetMessage(189386);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(189459);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(189706);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(189908);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(41501);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(189999);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(190070);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(190282);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(190478);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(190555);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(45704);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(190636);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(191418);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(189459);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(191489);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(191691);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(191788);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(189999);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(191851);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(190282);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(190478);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(190555);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(45704);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(192063);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(192326);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(192395);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(192466);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(192545);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(192924);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(273958);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(193303);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(32489);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(274039);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(274160);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(274273);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(274386);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(274522);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(274649);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(274762);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(274889);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(275023);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(275120);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(275239);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(22427);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(22518);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(22609);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(22712);
                // lcFirmcriteria is wrapped by two fixed fragments here; when no firm filter was
                // given, the two fragments stand next to each other.
                lcCloudsql += loLdcommon.gcMessages.GetMessage(22803) + lcFirmcriteria + loLdcommon.gcMessages.GetMessage(22884);
                // tnIgnoreofferforbuy 1 inserts one fragment here and another in the holdings part
                // further down.
                if (tnIgnoreofferforbuy == 1)
                {
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(23231);
                }
                lcCloudsql += loLdcommon.gcMessages.GetMessage(22895);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(23037);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(23134);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(23346);
                // This date splice closes with message 23612 instead of 168497, unlike the other
                // date splices.
                lcCloudsql += loLdcommon.gcMessages.GetMessage(23449) + tdPoadate.ToString(loLdcommon.gcMessages.GetMessage(23591)) + loLdcommon.gcMessages.GetMessage(23612);
                // Exchange, branch-client and aging criteria follow, in that order; each is empty
                // when the branch rules above did not apply.
                lcCloudsql += loLdcommon.gcMessages.GetMessage(10812) + lcExchangecriteria + lcBranchclientcriteria + lcAgingcondition;
                // tnIgnoreSebimtf 1 adds a fragment here and a different one in the holdings part
                // further down.
                if (tnIgnoreSebimtf == 1)
                {
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(23651);
                }
                lcCloudsql += loLdcommon.gcMessages.GetMessage(23770);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(195057);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(195128);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(23817);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(23890);
                // lcPoasubquery lands here; when TOTLESSCOUNTER was zero this appends an empty
                // string.
                lcCloudsql += lcPoasubquery;
                lcCloudsql += loLdcommon.gcMessages.GetMessage(23961);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(275354);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(195288);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(195387);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(195488);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(275443);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(275560);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(195601);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(24087);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(24194);
                if (tnSoftwareprovider == 9 || tnIgnoreprovider == 1)
                {
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(195759);
                }
                else
                {
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(275675);
                }
                lcCloudsql += loLdcommon.gcMessages.GetMessage(24293);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(24350);
                // tnIgnoreSebimtfmarginstock 1 adds message 24469 at each of the first four points
                // where the flag is tested and message 197666 at the fifth; with 0 the query omits
                // all five.
                if (tnIgnoreSebimtfmarginstock == 1)
                {
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(24469);
                }
                lcCloudsql += loLdcommon.gcMessages.GetMessage(24673);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(24835);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(24983);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(25233);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(25439);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(25502);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(25571);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(25658);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(24293);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(25729);
                if (tnIgnoreSebimtfmarginstock == 1)
                {
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(24469);
                }
                lcCloudsql += loLdcommon.gcMessages.GetMessage(24835);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(25887);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(26027);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(26154);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(26277);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(26404);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(26479);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(26637);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(26815);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(26922);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(27003);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(27088);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(25439);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(26404);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(27161);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(27003);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(26922);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(26815);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(27088);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(27411);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(27498);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(24293);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(27567);
                if (tnIgnoreSebimtfmarginstock == 1)
                {
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(24469);
                }
                lcCloudsql += loLdcommon.gcMessages.GetMessage(27729);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(27881);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(28025);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(28150);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(28275);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(26277);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(26404);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(28384);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(28600);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(28721);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(26922);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(27003);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(27088);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(25439);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(26404);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(28834);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(29014);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(29184);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(29348);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(29530);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(29732);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(26922);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(29847);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(29940);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(30162);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(30308);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(30411);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(30510);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(30642);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(27088);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(30733);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(24293);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(30818);
                if (tnIgnoreSebimtfmarginstock == 1)
                {
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(24469);
                }
                lcCloudsql += loLdcommon.gcMessages.GetMessage(30978);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(31128);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(31270);
                // tnClearstocksfornonpoa 1 adds one fragment here; the same flag later picks
                // between two larger blocks and adds two more fragments near the end of the
                // statement.
                if (tnClearstocksfornonpoa == 1)
                {
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(196548);
                }
                lcCloudsql += loLdcommon.gcMessages.GetMessage(31514);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(31656);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(25439);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(31775);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(196665);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(24293);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(30818);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(30978);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(31128);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(31270);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(31391);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(31514);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(31656);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(25439);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(31775);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(197182);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(197277);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(24293);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(30818);
                if (tnIgnoreSebimtfmarginstock == 1)
                {
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(197666);
                }
                lcCloudsql += loLdcommon.gcMessages.GetMessage(30978);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(31128);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(197796);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(31656);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(25439);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(31775);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(197938);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(275845);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(31929);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(31990);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(275936);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(276074);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(276199);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(32489);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(276318);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(276441);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(32816);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(276562);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(276700);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(274649);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(276836);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(276966);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(275023);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(277102);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(277223);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(33654);
                // Holdings part: narrowed by the holding-table firm criterion, then by the
                // offer-for-buy switch, then by book type, aging and branch-client criteria in
                // that order.
                lcCloudsql += loLdcommon.gcMessages.GetMessage(33737) + lcFirmholdingtablecriteria;
                lcCloudsql += loLdcommon.gcMessages.GetMessage(33828);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(33996);
                if (tnIgnoreofferforbuy == 1)
                {
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(34192);
                }
                lcCloudsql += loLdcommon.gcMessages.GetMessage(34095);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(34307);
                // The order here is book type, aging, branch-client, which differs from the
                // exchange, branch-client, aging order used in the earlier part.
                lcCloudsql += loLdcommon.gcMessages.GetMessage(34412) + lcBooktypecriteria + lcAgingcondition + lcBranchclientcriteria;
                if (tnIgnoreSebimtf == 1)
                {
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(34548);
                }
                lcCloudsql += loLdcommon.gcMessages.GetMessage(34742);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(34781);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(199215);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(199355);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(199418);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(199485);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(199524);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(199629);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(199722);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(199817);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(277340);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(277451);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(199924);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(200076);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(200179);
                if (tnSoftwareprovider == 9 || tnIgnoreprovider == 1)
                {
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(200280);
                }
                else
                {
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(277560);
                }
                lcCloudsql += loLdcommon.gcMessages.GetMessage(200652);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(200721);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(201009);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(201076);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(201285);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(201350);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(201417);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(277724);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(202077);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(277829);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(202489);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(202562);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(277959);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(278084);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(202891);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(203002);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(203144);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(278201);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(278310);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(278444);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(278586);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(278679);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(278796);
                // The date splice and the firm condition built with the OU DP prefix precede the
                // benefit-flag choice.
                lcCloudsql += loLdcommon.gcMessages.GetMessage(203632) + tdPoadate.ToString(loLdcommon.gcMessages.GetMessage(23591)) + loLdcommon.gcMessages.GetMessage(168497);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(10812) + lcFirmoudpactcondition;
                // tnIgnorePoabenefitflag 0 uses a dedicated fragment before the branch and aging
                // criteria; 1 uses message 203816, which the following block also uses under the
                // same flag.
                if (tnIgnorePoabenefitflag == 0)
                {
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(278909) + lcBranchclientcriteria + lcAgingcondition;
                }
                else
                {
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(203816) + lcBranchclientcriteria + lcAgingcondition;
                }
                lcCloudsql += loLdcommon.gcMessages.GetMessage(179745);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(203821);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(203892);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(203963);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(204024);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(199485);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(213842);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(199629);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(199722);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(199817);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(277340);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(277451);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(199924);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(213959);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(214068);
                if (tnSoftwareprovider == 9 || tnIgnoreprovider == 1)
                {
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(200280);
                }
                else
                {
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(277560);
                }
                lcCloudsql += loLdcommon.gcMessages.GetMessage(200652);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(200721);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(201009);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(201076);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(201285);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(201350);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(201417);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(214175);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(202077);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(279006);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(214365);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(202562);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(279083);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(279217);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(202891);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(279342);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(279490);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(278201);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(279630);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(279770);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(278586);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(279916);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(280031);
                // Second block of the same shape as the one above, differing in several fixed
                // fragments and in using the OULI firm condition.
                lcCloudsql += loLdcommon.gcMessages.GetMessage(215255) + tdPoadate.ToString(loLdcommon.gcMessages.GetMessage(23591)) + loLdcommon.gcMessages.GetMessage(168497);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(10812) + lcFirmoulipactcondition;
                if (tnIgnorePoabenefitflag == 0)
                {
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(215356) + lcBranchclientcriteria + lcAgingcondition;
                }
                else
                {
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(203816) + lcBranchclientcriteria + lcAgingcondition;
                }
                lcCloudsql += loLdcommon.gcMessages.GetMessage(179745);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(215459);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(215536);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(203963);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(204024);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(199485);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(217609);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(217682);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(217771);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(65429);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(280142);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(280249);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(217862);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(94052);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(218012);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(218146);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(40828);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(218227);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(218306);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(218375);
                // The provider switch again, here choosing between fragments 218470 and 280354.
                if (tnSoftwareprovider == 9 || tnIgnoreprovider == 1)
                {
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(218470);
                }
                else
                {
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(280354);
                }
                lcCloudsql += loLdcommon.gcMessages.GetMessage(218757);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(218822);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(94052);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(94091);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(219094);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(94763);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(219250);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(219319);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(219424);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(219501);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(219094);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(94763);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(219250);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(219319);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(45773);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(40828);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(36185);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(219564);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(219631);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(94052);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(94091);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(219828);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(94763);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(219250);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(219986);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(220101);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(219501);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(219828);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(94763);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(219250);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(219986);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(45773);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(40828);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(84412);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(220178);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(220243);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(220306);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(220377);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(220716);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(280431);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(280504);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(280567);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(280644);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(280763);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(222302);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(222446);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(19642);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(222537);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(280812);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(280895);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(281000);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(280763);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(222302);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(222446);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(19642);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(222537);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(281134);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(281233);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(281320);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(281431);
                // Firm default condition, branch-client criteria, message 10812 and the aging
                // condition are spliced together at this point.
                lcCloudsql += loLdcommon.gcMessages.GetMessage(281538) + lcFirmdefaultcondition + lcBranchclientcriteria + loLdcommon.gcMessages.GetMessage(10812) + lcAgingcondition;
                lcCloudsql += loLdcommon.gcMessages.GetMessage(172219);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(50060);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(222302);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(222446);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(19642);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(222537);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(222626);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(222675);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(222752);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(222821);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(4427);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(222896);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(281585);
                // tnDealermaster and tnIpaddress each swap one fragment for another; neither adds
                // or removes a clause.
                if (tnDealermaster == 1)
                {
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(281717);
                }
                else
                {
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(281991);
                }
                lcCloudsql += loLdcommon.gcMessages.GetMessage(223325);
                if (tnIpaddress == 1)
                {
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(282143);
                }
                else
                {
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(282283);
                }
                lcCloudsql += loLdcommon.gcMessages.GetMessage(223635);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(282360);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(282524);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(282639);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(224263);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(224401);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(224490);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(282750);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(282882);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(224989);
                // tnPersonalhaircut swaps two fragments in this area and, when 1, adds further
                // blocks later in the statement.
                if (tnPersonalhaircut == 1)
                {
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(282995);
                }
                else
                {
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(226262);
                }
                lcCloudsql += loLdcommon.gcMessages.GetMessage(226365);
                if (tnPersonalhaircut == 1)
                {
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(226484);
                }
                else
                {
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(283179);
                }
                lcCloudsql += loLdcommon.gcMessages.GetMessage(226789);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(283290);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(283401);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(283500);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(283607);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(227935);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(228058);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(228218);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(228370);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(228516);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(228627);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(228720);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(229017);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(229112);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(229302);
                // tnClearstocksfornonpoa 0 uses one block; 1 uses a longer block made of two
                // repeating groups that share several fragments with the 0 case.
                if (tnClearstocksfornonpoa == 0)
                {
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(93936);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(229705);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(283714);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(230119);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(283950);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(230519);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(230548);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(230581);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(230632);
                }
                else
                {
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(93936);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(229705);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(284172);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(230119);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(283950);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(231093);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(231341);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(230519);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(230548);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(230581);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(93936);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(231422);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(284568);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(230119);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(285010);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(230519);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(230548);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(232328);
                }
                lcCloudsql += loLdcommon.gcMessages.GetMessage(93936);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(229705);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(232387);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(230119);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(232514);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(230519);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(230548);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(232627);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(93936);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(229705);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(285284);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(230119);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(283950);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(230519);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(230548);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(233339);
                // tnPersonalhaircut 1 adds one more repeated group here and two more fragments
                // near the end.
                if (tnPersonalhaircut == 1)
                {
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(93936);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(229705);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(285520);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(285834);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(286024);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(286324);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(286558);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(230519);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(230548);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(235218);
                }
                lcCloudsql += loLdcommon.gcMessages.GetMessage(93936);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(235277);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(235447);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(230119);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(232514);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(230519);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(230548);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(235574);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(235693);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(235788);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(236241);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(236272);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(236395);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(106490);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(236440);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(236485);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(236546);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(236736);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(286685);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(237236);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(236736);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(286987);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(237687);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(237782);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(239203);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(239262);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(239315);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(239374);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(287287);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(287386);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(287530);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(287617);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(287728);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(287779);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(251449);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(251500);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(251599);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(251710);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(251799);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(252181);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(252274);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(252399);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(252496);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(252621);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(252746);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(252892);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(252991);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(253118);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(253201);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(253320);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(287838);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(254162);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(287986);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(288109);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(255089);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(255180);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(255299);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(255424);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(255564);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(255655);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(255778);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(255881);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(256011);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(256136);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(256251);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(256387);
                if (tnPersonalhaircut == 1)
                {
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(257695);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(257812);
                }
                lcCloudsql += loLdcommon.gcMessages.GetMessage(257939);
                // tnActiveclients 1 adds one fragment; 0 leaves the statement unchanged here.
                if (tnActiveclients == 1)
                {
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(257960);
                }
                lcCloudsql += loLdcommon.gcMessages.GetMessage(11011);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(258059);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(258118);
                // The last tnClearstocksfornonpoa switch: 1 appends two fragments before the
                // closing part of the statement.
                if (tnClearstocksfornonpoa == 1)
                {
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(258175);
                    lcCloudsql += loLdcommon.gcMessages.GetMessage(258234);
                }
                lcCloudsql += loLdcommon.gcMessages.GetMessage(288228);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(288321);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(288420);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(258354);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(288523);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(288608);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(288685);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(288766);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(288847);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(288928);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(289039);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(289138);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(289211);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(289294);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(289381);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(289468);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(289551);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(289614);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(258429);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(289679);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(258587);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(258602);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(289754);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(289900);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(64984);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(260032);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(258059);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(260170);
                // The assembled statement runs once, and all export rows come from
                // tblStockdetails. The write loop stores adjusted quantities back into this same
                // table, so the caller receives them.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcCloudsql, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(tblStockdetails);
                // No rows means nothing to export: message 260304 is set, every table including
                // the out parameters is disposed and set to null, and the method returns through
                // finally.
                if (tblStockdetails.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = loLdcommon.gcMessages.GetMessage(260304);
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    if (tblStockdetails != null) tblStockdetails.Dispose();
                    tblStockdetails = null;
                    if (tblTrial != null) tblTrial.Dispose();
                    tblTrial = null;
                    if (loTemp != null) loTemp.Dispose();
                    loTemp = null;
                    if (tblFilename != null) tblFilename.Dispose();
                    tblFilename = null;
                    if (tblErrorlog != null) tblErrorlog.Dispose();
                    tblErrorlog = null;
                    if (loHomeinfo != null) loHomeinfo.Dispose();
                    loHomeinfo = null;
                    return;
                }

                // Second fill of the error-code table with the same statement; the primary key
                // from the first fill makes Fill update matching rows in place. Setting the same
                // key again is accepted.
                lcCloudsql = loLdcommon.gcMessages.GetMessage(4835);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(4906);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(4975);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(5048);
                lcCloudsql += loLdcommon.gcMessages.GetMessage(5069);
                loLdcommon.moDataadapter = new OracleDataAdapter(lcCloudsql, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(tblErrorlog);
                tblErrorlog.PrimaryKey = new DataColumn[] { tblErrorlog.Columns["RC_FILE_TYPE"], tblErrorlog.Columns["RC_HEAD_CODE"] };

                string lcRiskfolder = string.Empty;
                // A blank tcFilepath sends output to the temp folder returned by Path.GetTempPath;
                // otherwise the trimmed path is used as given.
                if (tcFilepath.Trim() == "")
                {
                    lcRiskfolder = System.IO.Path.GetTempPath();
                }
                else
                {
                    lcRiskfolder = tcFilepath.Trim();
                }

                //*** Create folder if not exist
                if (!Directory.Exists(lcRiskfolder))
                {
                    // If the folder cannot be created the method returns at once, with tblFilename
                    // and tblErrorlog filled but no file rows added; finally still disposes the
                    // connection.
                    if (!loLdcommon.Createdirectory(lcRiskfolder))
                    {
                        return;
                    }
                }
                // lnTotalrowsForMD5 is the full row count of the result, including rows later
                // skipped, and is logged unchanged for every file. The four counters count lines
                // actually written: lnFirst and lnSecond restart at each VSEC change, while the IP
                // counters run over the whole export.
                long lnTotalrowsForMD5 = tblStockdetails.Rows.Count;
                long lnFirst = 0;
                long lnSecond = 0;
                long lnFirstIP = 0;
                long lnSecondIP = 0;
                // Rows[0] exists here because the empty result returned above; the first row's
                // VSEC names the first file pair.
                string lcCompareVsec = System.Convert.ToString(tblStockdetails.Rows[0]["VSEC"]);
                string lcPath = string.Empty;
                string lcPath1 = string.Empty;

                // Paths are folder, backslash, trimmed VSEC, message 265132, then the caller's
                // file name. Example: folder D:\exp, VSEC ABC and tcFirstexfile pos.txt give
                // D:\exp\ABC followed by message 265132 and pos.txt.
                lcPath = lcRiskfolder + "\\" + System.Convert.ToString(tblStockdetails.Rows[0]["VSEC"]).Trim() + loLdcommon.gcMessages.GetMessage(265132) + tcFirstexfile;
                lcPath1 = lcRiskfolder + "\\" + System.Convert.ToString(tblStockdetails.Rows[0]["VSEC"]).Trim() + loLdcommon.gcMessages.GetMessage(265132) + tcSecondexfile;

                // Each file pair is recorded in tblFilename with TXNFLAG 0 for the first file and
                // 1 for the second, so the caller gets one pair of rows per VSEC group.
                DataRow m_drow = tblFilename.NewRow();
                m_drow["FILEPATH"] = lcPath; m_drow["TXNFLAG"] = 0;
                tblFilename.Rows.Add(m_drow);

                m_drow = tblFilename.NewRow();
                m_drow["FILEPATH"] = lcPath1; m_drow["TXNFLAG"] = 1;
                tblFilename.Rows.Add(m_drow);

                string lcRiskpath1 = string.Empty;
                string lcRiskpath2 = string.Empty;
                // With tnIpaddress 1 an extra pair of files without the VSEC prefix is opened
                // once; it receives a copy of every written line from all groups, and its two rows
                // sit in tblFilename right after the first group's pair.
                if (tnIpaddress == 1)
                {
                    lcRiskpath1 = lcRiskfolder + "\\" + tcFirstexfile;
                    lcRiskpath2 = lcRiskfolder + "\\" + tcSecondexfile;

                    m_drow = tblFilename.NewRow();
                    m_drow["FILEPATH"] = lcRiskpath1; m_drow["TXNFLAG"] = 0;
                    tblFilename.Rows.Add(m_drow);

                    m_drow = tblFilename.NewRow();
                    m_drow["FILEPATH"] = lcRiskpath2; m_drow["TXNFLAG"] = 1;
                    tblFilename.Rows.Add(m_drow);

                    // new StreamWriter(path) creates the file or replaces an existing one, so an
                    // export over an earlier one of the same name overwrites it.
                    loFirstIPwritetextfile = new StreamWriter(lcRiskpath1);
                    loSecondIPwritetextfile = new StreamWriter(lcRiskpath2);
                }

                loFirstwritetextfile = new StreamWriter(lcPath);
                loSecondwritetextfile = new StreamWriter(lcPath1);

                int lnRow = 0;

                // These hold the current client's attributes, refreshed only when the
                // message-265713 column changes, so the loop expects all rows of one client to
                // arrive together.
                string lcLicode = string.Empty;
                string lcRSStatus = string.Empty;
                string lcPoaType = string.Empty;
                string lcReportstatus = string.Empty;
                bool lbLimatch = false;

                // Rows are processed in result order, and file rotation depends on it: rows must
                // be grouped by VSEC, because each change of VSEC closes the current pair and
                // opens a new pair named after the new value, and a VSEC seen again later would
                // reopen and replace its earlier files.
                for (lnRow = 0; lnRow <= tblStockdetails.Rows.Count - 1; lnRow++)
                {
                    if (lcCompareVsec != System.Convert.ToString(tblStockdetails.Rows[lnRow]["VSEC"]))
                    {
                        // The finished pair is closed before its length and write time are read,
                        // so the logged size includes all buffered output.
                        if (loFirstwritetextfile != null) loFirstwritetextfile.Close();
                        if (loSecondwritetextfile != null) loSecondwritetextfile.Close();

                        //***Update the Log
                        loLdcommon.setUserImportFilesstat(DateTime.Now, loLdcommon.gcMessages.GetMessage(289973),
                                  lcPath + loLdcommon.gcMessages.GetMessage(265433) + tcVersioncontrol + loLdcommon.gcMessages.GetMessage(265456) + tcExportdatafor,
                                  loLdcommon.gcMessages.GetMessage(10812), loLdcommon.gcMessages.GetMessage(10812), 0, lnTotalrowsForMD5, lnFirst, new FileInfo(lcPath).Length,
                                  File.GetLastWriteTime(lcPath), 0, 0);
                        // Each log call records the path with the version code and export mode
                        // appended, the total row count, the lines written to that file, and the
                        // file's size and last write time.
                        loLdcommon.setUserImportFilesstat(DateTime.Now, loLdcommon.gcMessages.GetMessage(289973),
                                  lcPath1 + loLdcommon.gcMessages.GetMessage(265433) + tcVersioncontrol + loLdcommon.gcMessages.GetMessage(265456) + tcExportdatafor,
                                  loLdcommon.gcMessages.GetMessage(10812), loLdcommon.gcMessages.GetMessage(10812), 0, lnTotalrowsForMD5, lnSecond, new FileInfo(lcPath1).Length,
                                  File.GetLastWriteTime(lcPath1), 0, 0);

                        // Per-group counters restart so the next pair's log shows only its own
                        // lines; lnTotalrowsForMD5 and the IP counters keep running.
                        lnSecond = 0;
                        lnFirst = 0;

                        // The comparison value moves to the new VSEC before the paths are rebuilt
                        // from it.
                        lcCompareVsec = System.Convert.ToString(tblStockdetails.Rows[lnRow]["VSEC"]);

                        lcPath = lcRiskfolder + "\\" + System.Convert.ToString(tblStockdetails.Rows[lnRow]["VSEC"]).Trim() + loLdcommon.gcMessages.GetMessage(265132) + tcFirstexfile;
                        lcPath1 = lcRiskfolder + "\\" + System.Convert.ToString(tblStockdetails.Rows[lnRow]["VSEC"]).Trim() + loLdcommon.gcMessages.GetMessage(265132) + tcSecondexfile;

                        // The new pair is opened and registered in tblFilename with the same
                        // TXNFLAG convention as the first pair.
                        loFirstwritetextfile = new StreamWriter(lcPath);
                        loSecondwritetextfile = new StreamWriter(lcPath1);

                        m_drow = tblFilename.NewRow();
                        m_drow["FILEPATH"] = lcPath; m_drow["TXNFLAG"] = 0;
                        tblFilename.Rows.Add(m_drow);

                        m_drow = tblFilename.NewRow();
                        m_drow["FILEPATH"] = lcPath1; m_drow["TXNFLAG"] = 1;
                        tblFilename.Rows.Add(m_drow);
                    }

                    // Rows whose five quantity columns are all zero are skipped before anything
                    // else, so they neither write a line nor refresh the client attributes below.
                    if ((System.Convert.ToDouble(tblStockdetails.Rows[lnRow]["VQUANTITY"]) == 0) && (System.Convert.ToDouble(tblStockdetails.Rows[lnRow]["HQUANTITY"]) == 0) && (System.Convert.ToDouble(tblStockdetails.Rows[lnRow]["SQUANTITY"]) == 0) && (System.Convert.ToDouble(tblStockdetails.Rows[lnRow]["PQUANTITY"]) == 0) && (System.Convert.ToDouble(tblStockdetails.Rows[lnRow][loLdcommon.gcMessages.GetMessage(265590)]) == 0))
                    {
                        continue;
                    }

                    // Client attributes change only with the message-265713 column. The report
                    // status falls back to the RS status when its own column converts to an empty
                    // string, and lbLimatch is true only when the message-265809 column equals
                    // message 83045.
                    if (lcLicode != tblStockdetails.Rows[lnRow][loLdcommon.gcMessages.GetMessage(265713)].ToString())
                    {
                        lcLicode = tblStockdetails.Rows[lnRow][loLdcommon.gcMessages.GetMessage(265713)].ToString();
                        lcRSStatus = tblStockdetails.Rows[lnRow][loLdcommon.gcMessages.GetMessage(265736)].ToString();
                        lcPoaType = tblStockdetails.Rows[lnRow][loLdcommon.gcMessages.GetMessage(265759)].ToString();
                        if (System.Convert.ToString(tblStockdetails.Rows[lnRow][loLdcommon.gcMessages.GetMessage(265778)]) != string.Empty)
                        {
                            lcReportstatus = tblStockdetails.Rows[lnRow][loLdcommon.gcMessages.GetMessage(265778)].ToString();
                        }
                        else
                        {
                            lcReportstatus = lcRSStatus;
                        }
                        lbLimatch = false;
                        if (System.Convert.ToString(tblStockdetails.Rows[lnRow][loLdcommon.gcMessages.GetMessage(265809)]) == loLdcommon.gcMessages.GetMessage(83045))
                        {
                            lbLimatch = true;
                        }
                    }

                    // lbProvidermatch is true only when the export mode admits the row and both
                    // PROVIDERFLAG and tnSoftwareprovider are 2. MARONL admits rows without a
                    // match flag, CLIONL admits every row, CLIONLWITHLIMATCH admits rows with the
                    // flag, and any other mode admits none.
                    bool lbProvidermatch = false;
                    if ((tcExportdatafor == "MARONL" && lbLimatch == false) || (tcExportdatafor == "CLIONL" || (tcExportdatafor == "CLIONLWITHLIMATCH" && lbLimatch != false)))
                    {
                        if (System.Convert.ToInt32(tblStockdetails.Rows[lnRow]["PROVIDERFLAG"]) == 2 && tnSoftwareprovider == 2)
                        {
                            lbProvidermatch = true;
                        }
                    }

                    // A row without a provider match is skipped unless tnSoftwareprovider is -1 or
                    // tnIgnoreprovider is 1, either of which lets every row through. Example:
                    // tnSoftwareprovider 2, mode CLIONL, PROVIDERFLAG 1 gives no match and the row
                    // is skipped; with PROVIDERFLAG 2 it is kept.
                    if (!lbProvidermatch && tnSoftwareprovider != -1 && tnIgnoreprovider != 1)
                    {
                        continue;
                    }

                    double VCMP;
                    // CMP is rounded to two decimals once and used both for the haircut and for
                    // the written value.
                    VCMP = Math.Round(System.Convert.ToDouble(tblStockdetails.Rows[lnRow]["CMP"]), 2);
                    double VNEPOQTY = 0;
                    double VQTY = 0;
                    double VPQUANTITY = 0;
                    double VMARGINRATE = 0;
                    // The base quantity is HQUANTITY plus SQUANTITY when VQUANTITY is zero and
                    // either the message-265590 column is zero or HQUANTITY is nonzero; otherwise
                    // it is VQUANTITY plus SQUANTITY. Example: V 0, H 40, S 10 gives 50; V 30, S 5
                    // gives 35; V 0, H 0, a nonzero 265590 column and S 5 gives 5 through the
                    // second formula.
                    if ((System.Convert.ToDouble(tblStockdetails.Rows[lnRow]["VQUANTITY"]) == 0) && ((System.Convert.ToDouble(tblStockdetails.Rows[lnRow][loLdcommon.gcMessages.GetMessage(265590)]) == 0) || (System.Convert.ToDouble(tblStockdetails.Rows[lnRow]["HQUANTITY"]) != 0)))
                    {
                        VQTY = System.Convert.ToDouble(tblStockdetails.Rows[lnRow]["HQUANTITY"]) + System.Convert.ToDouble(tblStockdetails.Rows[lnRow]["SQUANTITY"]);
                    }
                    else
                    {
                        VQTY = System.Convert.ToDouble(tblStockdetails.Rows[lnRow]["VQUANTITY"]) + System.Convert.ToDouble(tblStockdetails.Rows[lnRow]["SQUANTITY"]);
                    }
                    VPQUANTITY = System.Convert.ToDouble(tblStockdetails.Rows[lnRow]["PQUANTITY"]);
                    // lnHaircut stays 0 unless a haircut is derived below, and a zero haircut
                    // leaves the margin rate as the earlier steps set it.
                    double lnHaircut = 0;

                    // Stock logic 1 derives the haircut from required funds. Stock value is total
                    // quantity times CMP; the rate is REQUIREDFUNDVARRATE, or
                    // REQUIREDFUNDHAIRCUTRATE when that is zero; the required fund is rate times
                    // CMP, later multiplied by a factor read per row.
                    if (tnStocklogic == 1)
                    {
                        double lnVarhaircut = 0;
                        double lnLotsize = 0;
                        lnVarhaircut = Convert.ToDouble(tblStockdetails.Rows[lnRow]["VARLOTSIZE"]);
                        lnLotsize = Convert.ToDouble(tblStockdetails.Rows[lnRow]["LOTSIZE"]);
                        double lnStockvalue = (VQTY + VNEPOQTY + VPQUANTITY) * VCMP;
                        double lnRequiredfundrate, lnRequiredfund;
                        if (Convert.ToDouble(tblStockdetails.Rows[lnRow]["REQUIREDFUNDVARRATE"]) != 0)
                        {
                            lnRequiredfundrate = Convert.ToDouble(tblStockdetails.Rows[lnRow]["REQUIREDFUNDVARRATE"]);
                        }
                        else
                        {
                            lnRequiredfundrate = Convert.ToDouble(tblStockdetails.Rows[lnRow]["REQUIREDFUNDHAIRCUTRATE"]);
                        }
                        lnRequiredfund = lnRequiredfundrate * VCMP;
                        // Padding to ten characters lets Substring(0, 6) run on short scrip codes
                        // without throwing; codes starting with NSENCR take the first branch.
                        string lcScripcode = Convert.ToString(tblStockdetails.Rows[lnRow]["SCRIPCODE"]).PadRight(10);
                        double lnRbifvalue = 0, lnNcrrbifvalue = 0;

                        // Both branches use the same formula and differ only in which column is
                        // read from a found tblTrial row. A non-negative CURFUNDRBIFVALUE is used
                        // as the factor directly; a negative one falls back to the tblTrial row
                        // found by VARLOTSIZE, or to VARLOTSIZE itself.
                        if (lcScripcode.Substring(0, 6) == "NSENCR")
                        {
                            if (Convert.ToDouble(tblStockdetails.Rows[lnRow]["CURFUNDRBIFVALUE"]) >= 0)
                            {
                                lnNcrrbifvalue = Convert.ToDouble(tblStockdetails.Rows[lnRow]["CURFUNDRBIFVALUE"]);
                            }
                            else
                            {
                                // Rows.Find needs a primary key, so it is attempted only when
                                // tblTrial has one; otherwise the lookup counts as not found.
                                DataRow vrPrdrow = tblTrial.PrimaryKey.Length == 0 ? null : tblTrial.Rows.Find((new object[] { lnVarhaircut }));
                                if (vrPrdrow != null)
                                {
                                    lnNcrrbifvalue = Convert.ToDouble(vrPrdrow["CURFUNDRBIFVALUE"]);
                                }
                                else
                                {
                                    lnNcrrbifvalue = lnVarhaircut;
                                }
                            }
                            lnRequiredfund = lnRequiredfund * lnNcrrbifvalue;
                            if (lnStockvalue != 0)
                            {
                                // Haircut is 100 minus the required fund as a percentage of stock
                                // value, rounded to two decimals. Example: quantity 100, CMP 50,
                                // rate 20, factor 0.5 give stock value 5000, required fund 20 x 50
                                // x 0.5 = 500 and haircut 100 - 10 = 90. A zero stock value gives
                                // 0 instead of dividing by zero.
                                lnHaircut = (100 - Math.Round((lnRequiredfund / lnStockvalue) * 100, 2));
                            }
                            else
                            {
                                lnHaircut = 0;
                            }
                            // When total quantity does not exceed the required fund rate, the
                            // haircut becomes 100 minus the factor as a percentage. Example:
                            // quantity 10, rate 20, factor 0.5 give 50.
                            if (VQTY + VNEPOQTY + VPQUANTITY <= lnRequiredfundrate)
                            {
                                lnHaircut = 100 - (lnNcrrbifvalue * 100);
                            }
                        }
                        else
                        {
                            // Same factor rule as the NSENCR branch, with the fallback column read
                            // from a tblTrial row named by message 266500.
                            if (Convert.ToDouble(tblStockdetails.Rows[lnRow]["CURFUNDRBIFVALUE"]) >= 0)
                            {
                                lnRbifvalue = Convert.ToDouble(tblStockdetails.Rows[lnRow]["CURFUNDRBIFVALUE"]);
                            }
                            else
                            {
                                DataRow vrPrdrow = tblTrial.PrimaryKey.Length == 0 ? null : tblTrial.Rows.Find((new object[] { lnVarhaircut }));
                                if (vrPrdrow != null)
                                {
                                    lnRbifvalue = Convert.ToDouble(vrPrdrow[loLdcommon.gcMessages.GetMessage(266500)]);
                                }
                                else
                                {
                                    lnRbifvalue = lnVarhaircut;
                                }
                            }
                            lnRequiredfund = lnRequiredfund * lnRbifvalue;
                            if (lnStockvalue != 0)
                            {
                                lnHaircut = (100 - Math.Round((lnRequiredfund / lnStockvalue) * 100, 2));
                            }
                            else
                            {
                                lnHaircut = 0;
                            }
                            // Same small-quantity override as above, using lnRbifvalue.
                            if (VQTY + VNEPOQTY + VPQUANTITY <= lnRequiredfundrate)
                            {
                                lnHaircut = 100 - (lnRbifvalue * 100);
                            }
                        }
                        // With a lot size above 1 each quantity is cut down to whole lots, for
                        // example VQTY 105 with lot size 10 becomes 100. This runs after the
                        // haircut, which therefore used the unrounded quantities.
                        if (lnLotsize > 1)
                        {
                            VQTY = VQTY - (VQTY % lnLotsize);
                            VNEPOQTY = VNEPOQTY - (VNEPOQTY % lnLotsize);
                            VPQUANTITY = VPQUANTITY - (VPQUANTITY % lnLotsize);
                        }
                    }
                    else if (Convert.ToDouble(tblStockdetails.Rows[lnRow][loLdcommon.gcMessages.GetMessage(266531)]) != 0)
                    {
                        // Without stock logic 1, a nonzero message-266531 column gives the haircut
                        // as 100 minus that value times 100, rounded to two decimals; 0.75 gives
                        // 25. A zero value leaves the haircut at 0.
                        lnHaircut = Math.Round(100 - (Convert.ToDouble(tblStockdetails.Rows[lnRow][loLdcommon.gcMessages.GetMessage(266531)]) * 100), 2);
                    }
                    // NOOFDAYSQTY is subtracted after lot rounding, so VQTY can turn fractional or
                    // negative: VQTY 100 with NOOFDAYSQTY 30 gives 70, with 120 gives -20.
                    VQTY = VQTY - System.Convert.ToDouble(tblStockdetails.Rows[lnRow]["NOOFDAYSQTY"]);

                    // With tnIgnoresales 1 a negative quantity becomes 0, so the -20 above would
                    // become 0.
                    if (tnIgnoresales == 1)
                    {
                        VQTY = VQTY < 0 ? 0 : VQTY;
                    }

                    // A row continues only if a quantity or PLAQUANTITY is nonzero, and only rows
                    // with SCRIPFLAG 0 are written back and exported; all other rows stay as the
                    // query returned them.
                    if (VQTY != 0 || VPQUANTITY != 0 || VNEPOQTY != 0 || System.Convert.ToDouble(tblStockdetails.Rows[lnRow]["PLAQUANTITY"]) != 0)
                    {
                        if (System.Convert.ToInt16(tblStockdetails.Rows[lnRow]["SCRIPFLAG"]) == 0)
                        {
                            // The adjusted quantities go back into three message-named columns of
                            // the row, so tblStockdetails carries them to the caller even when no
                            // line is written for the row.
                            tblStockdetails.Rows[lnRow][loLdcommon.gcMessages.GetMessage(266629)] = VQTY;
                            tblStockdetails.Rows[lnRow][loLdcommon.gcMessages.GetMessage(266662)] = VPQUANTITY;
                            tblStockdetails.Rows[lnRow][loLdcommon.gcMessages.GetMessage(266695)] = VNEPOQTY;

                            // With tnIgnoresales 0 every row passes; with 1 a row also needs a
                            // positive quantity or a nonzero PLAQUANTITY.
                            if (tnIgnoresales == 0 || (tnIgnoresales == 1 && (VQTY > 0 || VNEPOQTY > 0 || VPQUANTITY > 0 || System.Convert.ToDouble(tblStockdetails.Rows[lnRow]["PLAQUANTITY"]) != 0)))
                            {
                                // The margin rate is settled in stages, each later stage
                                // overriding earlier ones: tnVarmargin 1 gives 0, otherwise
                                // MARGINRATE adjusted by the credit-for-sale settings and the NRI
                                // rate; then a nonzero haircut; then tnCfshaircut; then the aging
                                // rule.
                                if (tnVarmargin == 1)
                                {
                                    VMARGINRATE = 0;
                                }
                                else
                                {
                                    VMARGINRATE = System.Convert.ToDouble(tblStockdetails.Rows[lnRow]["MARGINRATE"]);

                                    // A nonzero tnCreditforsalehaircut overrides MARGINRATE: the
                                    // rate becomes 0 when tnCfshaircut is 1 or the value is
                                    // negative, and the value itself otherwise. Example: 12.5 with
                                    // tnCfshaircut 0 gives 12.5.
                                    if (tnCreditforsalehaircut != 0)
                                    {
                                        if (tnCfshaircut == 1)
                                        {
                                            VMARGINRATE = 0;
                                        }
                                        else if (tnCreditforsalehaircut < 0)
                                        {
                                            VMARGINRATE = 0;
                                        }
                                        else
                                        {
                                            VMARGINRATE = tnCreditforsalehaircut;
                                        }
                                    }
                                    // For REGIONCODE NRI a nonzero tnNricfs replaces the rate from
                                    // the steps before.
                                    if (System.Convert.ToString(tblStockdetails.Rows[lnRow]["REGIONCODE"]).Trim() == "NRI" && tnNricfs != 0)
                                    {
                                        VMARGINRATE = tnNricfs;
                                    }
                                }

                                // A nonzero haircut replaces the rate when tnStocklogic is 0 or 1;
                                // for any other tnStocklogic value the rate from the steps above
                                // is kept.
                                if (tnStocklogic == 1 && lnHaircut != 0)
                                {
                                    VMARGINRATE = lnHaircut;
                                }
                                else if (tnStocklogic == 0 && lnHaircut != 0)
                                {
                                    VMARGINRATE = lnHaircut;
                                }
                                // tnCfshaircut 1 overrides everything above, haircut included: NRI
                                // rows with a nonzero tnNricfs get that value and all other rows
                                // get 0.
                                if (tnCfshaircut == 1)
                                {
                                    if (System.Convert.ToString(tblStockdetails.Rows[lnRow]["REGIONCODE"]).Trim() == "NRI" && tnNricfs != 0)
                                    {
                                        VMARGINRATE = tnNricfs;
                                    }
                                    else
                                    {
                                        VMARGINRATE = 0;
                                    }
                                }
                                // Aging rule: with tnAboveage nonzero and AGING at or above it,
                                // rows whose EOQ is 0 get 99.99. Example: tnAboveage 30, AGING 45,
                                // EOQ 0 give 99.99; tnAboveage 0 turns the rule off.
                                if (System.Convert.ToInt32(tblStockdetails.Rows[lnRow]["AGING"]) >= tnAboveage && tnAboveage != 0)
                                {
                                    if ((System.Convert.ToInt16(tblStockdetails.Rows[lnRow]["EOQ"]) == 0))
                                    {
                                        VMARGINRATE = 99.99;
                                    }
                                }

                                // Lines are written only for these four version codes; for any
                                // other tcVersioncontrol the loop still adjusts quantities and
                                // rates, but the files stay empty.
                                if (tcVersioncontrol.Trim() == "VE1295" || tcVersioncontrol.Trim() == "VE1470" || tcVersioncontrol.Trim() == "VEBIG" || tcVersioncontrol.Trim() == "VE1776141322V")
                                {
                                    string str = string.Empty;
                                    // Only VE1776141322V ends every line with message 1076; for
                                    // the other three codes str stays empty, so lines end after
                                    // message 268209.
                                    if (tcVersioncontrol.Trim() == "VE1776141322V")
                                    {
                                        str = loLdcommon.gcMessages.GetMessage(1076);
                                    }
                                    // Routing between the two files: under STCEXCH a non-blank
                                    // OTHERPARTICIPANTCODE sends the row to the first file and a
                                    // blank one to the second; under any other operation a blank
                                    // CUSTODIANCODE sends it to the first file and a non-blank one
                                    // to the second.
                                    if (tcExchangeoperation.Trim() == "STCEXCH")
                                    {
                                        if (!string.IsNullOrEmpty(Convert.ToString(tblStockdetails.Rows[lnRow]["OTHERPARTICIPANTCODE"]).Trim()))
                                        {
                                            // Fields are joined by message separators: exchange
                                            // number, the message-290034 column, POA type, report
                                            // status, the message-268041, 268014 and 267521
                                            // columns, then quantity and value. Quantity is the
                                            // floor of VQTY plus VPQUANTITY when
                                            // tnIncludemarginstock is 1; value is that quantity
                                            // times CMP times the margin rate, or times 1 under
                                            // tnVarmargin 1. Example: VQTY 100.6, VPQUANTITY 20
                                            // included, CMP 50, rate 25 give quantity 120 and
                                            // value 150000.
                                            loFirstwritetextfile.WriteLine(
                                                loLdcommon.gcMessages.GetMessage(1076) + VfirstExchange + loLdcommon.gcMessages.GetMessage(1076) +
                                                Convert.ToString(tblStockdetails.Rows[lnRow][loLdcommon.gcMessages.GetMessage(290034)]) + loLdcommon.gcMessages.GetMessage(1076) +
                                                lcPoaType.Trim() + loLdcommon.gcMessages.GetMessage(1076) +
                                                lcReportstatus.Trim() + loLdcommon.gcMessages.GetMessage(1076) +
                                                Convert.ToString(tblStockdetails.Rows[lnRow][loLdcommon.gcMessages.GetMessage(268041)]).Trim() + loLdcommon.gcMessages.GetMessage(267004) +
                                                Convert.ToString(tblStockdetails.Rows[lnRow][loLdcommon.gcMessages.GetMessage(268014)]).Trim() + loLdcommon.gcMessages.GetMessage(1076) +
                                                Convert.ToString(tblStockdetails.Rows[lnRow][loLdcommon.gcMessages.GetMessage(267521)]) + loLdcommon.gcMessages.GetMessage(268209) +
                                                Math.Floor(VQTY + (tnIncludemarginstock == 1 ? VPQUANTITY : 0)) + loLdcommon.gcMessages.GetMessage(1076) +
                                                (Math.Floor(VQTY + (tnIncludemarginstock == 1 ? VPQUANTITY : 0)) * VCMP * (tnVarmargin == 1 ? 1 : VMARGINRATE)) + loLdcommon.gcMessages.GetMessage(268209) +
                                                str);
                                            // lnFirst counts lines in the current group's first
                                            // file and feeds its log entry.
                                            lnFirst = lnFirst + 1;
                                            if (tnIpaddress == 1)
                                            {
                                                // The IP file receives an identical copy of the
                                                // line, counted separately in lnFirstIP across all
                                                // groups.
                                                loFirstIPwritetextfile.WriteLine(
                                                    loLdcommon.gcMessages.GetMessage(1076) + VfirstExchange + loLdcommon.gcMessages.GetMessage(1076) +
                                                    Convert.ToString(tblStockdetails.Rows[lnRow][loLdcommon.gcMessages.GetMessage(290034)]) + loLdcommon.gcMessages.GetMessage(1076) +
                                                    lcPoaType.Trim() + loLdcommon.gcMessages.GetMessage(1076) +
                                                    lcReportstatus.Trim() + loLdcommon.gcMessages.GetMessage(1076) +
                                                    Convert.ToString(tblStockdetails.Rows[lnRow][loLdcommon.gcMessages.GetMessage(268041)]).Trim() + loLdcommon.gcMessages.GetMessage(267004) +
                                                    Convert.ToString(tblStockdetails.Rows[lnRow][loLdcommon.gcMessages.GetMessage(268014)]).Trim() + loLdcommon.gcMessages.GetMessage(1076) +
                                                    Convert.ToString(tblStockdetails.Rows[lnRow][loLdcommon.gcMessages.GetMessage(267521)]) + loLdcommon.gcMessages.GetMessage(268209) +
                                                    Math.Floor(VQTY + (tnIncludemarginstock == 1 ? VPQUANTITY : 0)) + loLdcommon.gcMessages.GetMessage(1076) +
                                                    (Math.Floor(VQTY + (tnIncludemarginstock == 1 ? VPQUANTITY : 0)) * VCMP * (tnVarmargin == 1 ? 1 : VMARGINRATE)) + loLdcommon.gcMessages.GetMessage(268209) +
                                                    str);
                                                lnFirstIP = lnFirstIP + 1;
                                            }
                                        }
                                        else
                                        {
                                            // Second-file lines use VsecondExchange and replace
                                            // the two trailing code columns with CUSTODIANCODE
                                            // followed by message 290073; quantity and value are
                                            // computed as in the first file.
                                            loSecondwritetextfile.WriteLine(
                                                loLdcommon.gcMessages.GetMessage(1076) + VsecondExchange + loLdcommon.gcMessages.GetMessage(1076) +
                                                Convert.ToString(tblStockdetails.Rows[lnRow][loLdcommon.gcMessages.GetMessage(290034)]) + loLdcommon.gcMessages.GetMessage(1076) +
                                                lcPoaType.Trim() + loLdcommon.gcMessages.GetMessage(1076) +
                                                lcReportstatus.Trim() + loLdcommon.gcMessages.GetMessage(1076) +
                                                Convert.ToString(tblStockdetails.Rows[lnRow][loLdcommon.gcMessages.GetMessage(268041)]).Trim() + loLdcommon.gcMessages.GetMessage(267004) +
                                                Convert.ToString(tblStockdetails.Rows[lnRow]["CUSTODIANCODE"]).Trim() + loLdcommon.gcMessages.GetMessage(290073) +
                                                Math.Floor(VQTY + (tnIncludemarginstock == 1 ? VPQUANTITY : 0)) + loLdcommon.gcMessages.GetMessage(1076) +
                                                (Math.Floor(VQTY + (tnIncludemarginstock == 1 ? VPQUANTITY : 0)) * VCMP * (tnVarmargin == 1 ? 1 : VMARGINRATE)) + loLdcommon.gcMessages.GetMessage(268209) +
                                                str);
                                            // lnSecond counts lines in the current group's second
                                            // file and resets at each VSEC change.
                                            lnSecond = lnSecond + 1;
                                            if (tnIpaddress == 1)
                                            {
                                                loSecondIPwritetextfile.WriteLine(
                                                    loLdcommon.gcMessages.GetMessage(1076) + VsecondExchange + loLdcommon.gcMessages.GetMessage(1076) +
                                                    Convert.ToString(tblStockdetails.Rows[lnRow][loLdcommon.gcMessages.GetMessage(290034)]) + loLdcommon.gcMessages.GetMessage(1076) +
                                                    lcPoaType.Trim() + loLdcommon.gcMessages.GetMessage(1076) +
                                                    lcReportstatus.Trim() + loLdcommon.gcMessages.GetMessage(1076) +
                                                    Convert.ToString(tblStockdetails.Rows[lnRow][loLdcommon.gcMessages.GetMessage(268041)]).Trim() + loLdcommon.gcMessages.GetMessage(267004) +
                                                    Convert.ToString(tblStockdetails.Rows[lnRow]["CUSTODIANCODE"]).Trim() + loLdcommon.gcMessages.GetMessage(290073) +
                                                    Math.Floor(VQTY + (tnIncludemarginstock == 1 ? VPQUANTITY : 0)) + loLdcommon.gcMessages.GetMessage(1076) +
                                                    (Math.Floor(VQTY + (tnIncludemarginstock == 1 ? VPQUANTITY : 0)) * VCMP * (tnVarmargin == 1 ? 1 : VMARGINRATE)) + loLdcommon.gcMessages.GetMessage(268209) +
                                                    str);
                                                lnSecondIP = lnSecondIP + 1;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // In this branch the first-file test is a blank
                                        // CUSTODIANCODE, so second-file lines written here always
                                        // carry a non-blank custodian code.
                                        if (string.IsNullOrEmpty(Convert.ToString(tblStockdetails.Rows[lnRow]["CUSTODIANCODE"]).Trim()))
                                        {
                                            loFirstwritetextfile.WriteLine(
                                                loLdcommon.gcMessages.GetMessage(1076) + VfirstExchange + loLdcommon.gcMessages.GetMessage(1076) +
                                                Convert.ToString(tblStockdetails.Rows[lnRow][loLdcommon.gcMessages.GetMessage(290034)]) + loLdcommon.gcMessages.GetMessage(1076) +
                                                lcPoaType.Trim() + loLdcommon.gcMessages.GetMessage(1076) +
                                                lcReportstatus.Trim() + loLdcommon.gcMessages.GetMessage(1076) +
                                                Convert.ToString(tblStockdetails.Rows[lnRow][loLdcommon.gcMessages.GetMessage(268041)]).Trim() + loLdcommon.gcMessages.GetMessage(267004) +
                                                Convert.ToString(tblStockdetails.Rows[lnRow][loLdcommon.gcMessages.GetMessage(268014)]).Trim() + loLdcommon.gcMessages.GetMessage(1076) +
                                                Convert.ToString(tblStockdetails.Rows[lnRow][loLdcommon.gcMessages.GetMessage(267521)]) + loLdcommon.gcMessages.GetMessage(268209) +
                                                Math.Floor(VQTY + (tnIncludemarginstock == 1 ? VPQUANTITY : 0)) + loLdcommon.gcMessages.GetMessage(1076) +
                                                (Math.Floor(VQTY + (tnIncludemarginstock == 1 ? VPQUANTITY : 0)) * VCMP * (tnVarmargin == 1 ? 1 : VMARGINRATE)) + loLdcommon.gcMessages.GetMessage(268209) +
                                                str);
                                            lnFirst = lnFirst + 1;
                                            if (tnIpaddress == 1)
                                            {
                                                loFirstIPwritetextfile.WriteLine(
                                                    loLdcommon.gcMessages.GetMessage(1076) + VfirstExchange + loLdcommon.gcMessages.GetMessage(1076) +
                                                    Convert.ToString(tblStockdetails.Rows[lnRow][loLdcommon.gcMessages.GetMessage(290034)]) + loLdcommon.gcMessages.GetMessage(1076) +
                                                    lcPoaType.Trim() + loLdcommon.gcMessages.GetMessage(1076) +
                                                    lcReportstatus.Trim() + loLdcommon.gcMessages.GetMessage(1076) +
                                                    Convert.ToString(tblStockdetails.Rows[lnRow][loLdcommon.gcMessages.GetMessage(268041)]).Trim() + loLdcommon.gcMessages.GetMessage(267004) +
                                                    Convert.ToString(tblStockdetails.Rows[lnRow][loLdcommon.gcMessages.GetMessage(268014)]).Trim() + loLdcommon.gcMessages.GetMessage(1076) +
                                                    Convert.ToString(tblStockdetails.Rows[lnRow][loLdcommon.gcMessages.GetMessage(267521)]) + loLdcommon.gcMessages.GetMessage(268209) +
                                                    Math.Floor(VQTY + (tnIncludemarginstock == 1 ? VPQUANTITY : 0)) + loLdcommon.gcMessages.GetMessage(1076) +
                                                    (Math.Floor(VQTY + (tnIncludemarginstock == 1 ? VPQUANTITY : 0)) * VCMP * (tnVarmargin == 1 ? 1 : VMARGINRATE)) + loLdcommon.gcMessages.GetMessage(268209) +
                                                    str);
                                                lnFirstIP = lnFirstIP + 1;
                                            }
                                        }
                                        else
                                        {
                                            loSecondwritetextfile.WriteLine(
                                                loLdcommon.gcMessages.GetMessage(1076) + VsecondExchange + loLdcommon.gcMessages.GetMessage(1076) +
                                                Convert.ToString(tblStockdetails.Rows[lnRow][loLdcommon.gcMessages.GetMessage(290034)]) + loLdcommon.gcMessages.GetMessage(1076) +
                                                lcPoaType.Trim() + loLdcommon.gcMessages.GetMessage(1076) +
                                                lcReportstatus.Trim() + loLdcommon.gcMessages.GetMessage(1076) +
                                                Convert.ToString(tblStockdetails.Rows[lnRow][loLdcommon.gcMessages.GetMessage(268041)]).Trim() + loLdcommon.gcMessages.GetMessage(267004) +
                                                Convert.ToString(tblStockdetails.Rows[lnRow]["CUSTODIANCODE"]).Trim() + loLdcommon.gcMessages.GetMessage(290073) +
                                                Math.Floor(VQTY + (tnIncludemarginstock == 1 ? VPQUANTITY : 0)) + loLdcommon.gcMessages.GetMessage(1076) +
                                                (Math.Floor(VQTY + (tnIncludemarginstock == 1 ? VPQUANTITY : 0)) * VCMP * (tnVarmargin == 1 ? 1 : VMARGINRATE)) + loLdcommon.gcMessages.GetMessage(268209) +
                                                str);
                                            lnSecond = lnSecond + 1;
                                            if (tnIpaddress == 1)
                                            {
                                                loSecondIPwritetextfile.WriteLine(
                                                    loLdcommon.gcMessages.GetMessage(1076) + VsecondExchange + loLdcommon.gcMessages.GetMessage(1076) +
                                                    Convert.ToString(tblStockdetails.Rows[lnRow][loLdcommon.gcMessages.GetMessage(290034)]) + loLdcommon.gcMessages.GetMessage(1076) +
                                                    lcPoaType.Trim() + loLdcommon.gcMessages.GetMessage(1076) +
                                                    lcReportstatus.Trim() + loLdcommon.gcMessages.GetMessage(1076) +
                                                    Convert.ToString(tblStockdetails.Rows[lnRow][loLdcommon.gcMessages.GetMessage(268041)]).Trim() + loLdcommon.gcMessages.GetMessage(267004) +
                                                    Convert.ToString(tblStockdetails.Rows[lnRow]["CUSTODIANCODE"]).Trim() + loLdcommon.gcMessages.GetMessage(290073) +
                                                    Math.Floor(VQTY + (tnIncludemarginstock == 1 ? VPQUANTITY : 0)) + loLdcommon.gcMessages.GetMessage(1076) +
                                                    (Math.Floor(VQTY + (tnIncludemarginstock == 1 ? VPQUANTITY : 0)) * VCMP * (tnVarmargin == 1 ? 1 : VMARGINRATE)) + loLdcommon.gcMessages.GetMessage(268209) +
                                                    str);
                                                lnSecondIP = lnSecondIP + 1;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // The last pair is closed before its size is read for the log; the IP writers are
                // closed here as well, since they stay open across all groups.
                if (loFirstwritetextfile != null) loFirstwritetextfile.Close();
                if (loSecondwritetextfile != null) loSecondwritetextfile.Close();

                if (loFirstIPwritetextfile != null) loFirstIPwritetextfile.Close();
                if (loSecondIPwritetextfile != null) loSecondIPwritetextfile.Close();

                //***Update the Log
                loLdcommon.setUserImportFilesstat(DateTime.Now, loLdcommon.gcMessages.GetMessage(289973),
                                  lcPath + loLdcommon.gcMessages.GetMessage(265433) + tcVersioncontrol + loLdcommon.gcMessages.GetMessage(265456) + tcExportdatafor,
                                  loLdcommon.gcMessages.GetMessage(10812), loLdcommon.gcMessages.GetMessage(10812), 0, lnTotalrowsForMD5, lnFirst, new FileInfo(lcPath).Length,
                                  File.GetLastWriteTime(lcPath), 0, 0);
                // The last group's pair is logged here, because the loop only logs a pair when the
                // next VSEC begins.
                loLdcommon.setUserImportFilesstat(DateTime.Now, loLdcommon.gcMessages.GetMessage(289973),
                                  lcPath1 + loLdcommon.gcMessages.GetMessage(265433) + tcVersioncontrol + loLdcommon.gcMessages.GetMessage(265456) + tcExportdatafor,
                                  loLdcommon.gcMessages.GetMessage(10812), loLdcommon.gcMessages.GetMessage(10812), 0, lnTotalrowsForMD5, lnSecond, new FileInfo(lcPath1).Length,
                                  File.GetLastWriteTime(lcPath1), 0, 0);
                // The IP files are logged once, with their cumulative line counts.
                if (tnIpaddress == 1)
                {
                    loLdcommon.setUserImportFilesstat(DateTime.Now, loLdcommon.gcMessages.GetMessage(289973),
                                  lcRiskpath1 + loLdcommon.gcMessages.GetMessage(265433) + tcVersioncontrol + loLdcommon.gcMessages.GetMessage(265456) + tcExportdatafor,
                                  loLdcommon.gcMessages.GetMessage(10812), loLdcommon.gcMessages.GetMessage(10812), 0, lnTotalrowsForMD5, lnFirstIP, new FileInfo(lcRiskpath1).Length,
                                  File.GetLastWriteTime(lcRiskpath1), 0, 0);
                    loLdcommon.setUserImportFilesstat(DateTime.Now, loLdcommon.gcMessages.GetMessage(289973),
                                  lcRiskpath2 + loLdcommon.gcMessages.GetMessage(265433) + tcVersioncontrol + loLdcommon.gcMessages.GetMessage(265456) + tcExportdatafor,
                                  loLdcommon.gcMessages.GetMessage(10812), loLdcommon.gcMessages.GetMessage(10812), 0, lnTotalrowsForMD5, lnSecondIP, new FileInfo(lcRiskpath2).Length,
                                  File.GetLastWriteTime(lcRiskpath2), 0, 0);
                }

                // tblErrorlog is replaced by a copy sorted by FILETYPE ascending, so the caller
                // receives the rows in that order.
                tblErrorlog.DefaultView.Sort = "FILETYPE ASC";
                tblErrorlog = tblErrorlog.DefaultView.ToTable();

                if (loFirstwritetextfile != null) loFirstwritetextfile.Close();
                if (loSecondwritetextfile != null) loSecondwritetextfile.Close();

                if (loFirstIPwritetextfile != null) loFirstIPwritetextfile.Close();
                if (loSecondIPwritetextfile != null) loSecondIPwritetextfile.Close();
                // The success text is a literal rather than a message-store entry and overwrites
                // any earlier message.
                loLdcommon.gcErrormessage = "File region is created sucessfully..";
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // Only locals are released; the out tables keep their contents for the caller.
                loFirstwritetextfile = null;
                loSecondwritetextfile = null;
                loFirstIPwritetextfile = null;
                loSecondIPwritetextfile = null;
                loTemp = null;
                loHomeinfo = null;

                return;
            }
            catch (Exception exp)
            {
                // The line number is taken from the stack trace: if the text contains line at a
                // position above 0, the first run of digits after the position of message 268355
                // plus six characters is used. Vline stays 0 when the trace has no such text.
                int Vline = 0;
                if (Regex.IsMatch(exp.StackTrace, "line"))
                {
                    if (Regex.Match(exp.StackTrace, "line").Index > 0)
                    {
                        string step = exp.StackTrace;
                        Vline = Convert.ToInt32(Regex.Match(step.Substring(exp.StackTrace.IndexOf(loLdcommon.gcMessages.GetMessage(268355), 0) + 6), @"\d+").Value);
                    }
                }
                // Writers opened before the failure are closed, releasing the files; lines already
                // written stay on disk.
                if (loFirstwritetextfile != null) loFirstwritetextfile.Close();
                if (loSecondwritetextfile != null) loSecondwritetextfile.Close();
                if (loFirstIPwritetextfile != null) loFirstIPwritetextfile.Close();
                if (loSecondIPwritetextfile != null) loSecondIPwritetextfile.Close();

                // The error text combines the exception message, the method name and the extracted
                // line number. It is also passed to WriteToErrorLog with the stack trace, the firm
                // filter and the last statement in lcCloudsql. The exception is not rethrown, so
                // callers learn of failure only through gcErrormessage and the out tables.
                loLdcommon.gcErrormessage = "Error in " + exp.Message + Environment.NewLine +
                "Method :" + System.Reflection.MethodBase.GetCurrentMethod().Name
                + ", Line no.:" + Vline.ToString();
                loLdcommon.WriteToErrorLog("Stockfile.cls:ManualSave", exp.StackTrace,
                loLdcommon.gcErrormessage, tcFirmfilter, loLdcommon.gcMessages.GetMessage(10812), lcCloudsql);

                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
            }
            finally
            {
                // finally runs for every exit from the try block, whether success, early return or
                // exception. It disposes the shared adapter and connection and sets both to null,
                // so loLdcommon needs a new connection before gcConn can be used again.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
