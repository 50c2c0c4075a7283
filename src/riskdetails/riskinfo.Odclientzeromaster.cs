/*
 * Assembles one Oracle query from many fixed text pieces held in StringTable, runs it through an
 * OracleDataAdapter and publishes the rows in odtClientzeromaster. Into that text it splices firm,
 * periodicity and financial-year fragments, plus pieces chosen by option flags. The shared
 * Ldcommon.ldclasslibrary object supplies the connection, firm number, financial year and
 * password. It also receives the adapter, the status or error text in gcErrormessage, and the
 * error-log entries. The caller must pass in an open connection. Exceptions raised while building
 * or running the query are caught, turned into gcErrormessage text and logged together with the
 * query text built so far, and the connection is then closed.
 */
using System;
using System.Data;
using System.Text.RegularExpressions;
using System.Reflection;
using Oracle.ManagedDataAccess.Client;


namespace riskdetails
{
    public partial class riskinfo : BLL.BllDisposable
    {
        // The result of Odclientzeromaster.
        public DataTable odtClientzeromaster;

        /// <summary>
        /// Returns nothing: on success the rows land in odtClientzeromaster and gcErrormessage
        /// carries a status that includes the row count. On an early return or an exception,
        /// odtClientzeromaster is not assigned and keeps whatever it held before.
        /// </summary>
        public void Odclientzeromaster(  string tcFirmFilter,Ldcommon.ldclasslibrary loLdcommon, DateTime tdTransactiondate, string tcPeriodicityselected,
            int tnLoginFirm, int tnIgnoreinactiveclient,int tnIpaddressfile)
        {
            // Declared outside the try block so the catch block can write the partly or fully
            // built query text to the error log.
            String lcsqlstr = String.Empty;
            try
            {
                // The connection is used here only as a precondition and as the source of the
                // connection string. If it is not open, the method sets the message and returns
                // before anything else happens.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = StringTable.Get(1);
                    return;
                }
                // A 32-bit process on a 64-bit OS is refused. The method sets the message, closes
                // the connection and leaves odtClientzeromaster untouched.
                if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
                {
                    loLdcommon.gcErrormessage = StringTable.Get(205);
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return;
                }
                // Each fragment starts empty, and every branch below appends to it exactly once,
                // so after the branches each fragment holds one prefix, one firm part and one
                // closing piece.
                string lcACCOUNTSTATUS = string.Empty;
                string filterCondition = string.Empty;
                string lcLedgerBalance = string.Empty;
                string lcClientDetail = string.Empty;
                string periodicityFilter = string.Empty;
                string lcIncome_And_Deductions = string.Empty;
                string lcmvgold_and_silv = string.Empty;
                string lcmvFZrows = string.Empty;
                string lcmvTrading_Summary = string.Empty;

                // Three cases: a non-blank filter with tnLoginFirm 0 uses the caller's filter
                // text; a non-blank filter with any other tnLoginFirm, or a blank filter, uses
                // loLdcommon.gcFirmnumber. A null tcFirmFilter throws at Trim and ends in the
                // catch block.
                if (!tcFirmFilter.Trim().Equals(String.Empty))
                {
                    if (tnLoginFirm == 0)
                    {
                        // Every occurrence of StringTable entry 1076 in the caller's filter is
                        // replaced by a different string for each fragment. The same caller list
                        // is therefore rewritten separately for every fragment, then wrapped
                        // between that fragment's prefix and closing piece 1126.
                        lcACCOUNTSTATUS = lcACCOUNTSTATUS + StringTable.Get(1507837) + tcFirmFilter.Replace(StringTable.Get(1076), StringTable.Get(1507912)) + StringTable.Get(1126);
                        lcLedgerBalance = lcLedgerBalance + StringTable.Get(446572) + tcFirmFilter.Replace(StringTable.Get(1076), StringTable.Get(446621)) + StringTable.Get(1126);
                        lcmvgold_and_silv = lcmvgold_and_silv + StringTable.Get(1507985) + tcFirmFilter.Replace(StringTable.Get(1076), StringTable.Get(1508050)) + StringTable.Get(1126);
                        lcmvFZrows = lcmvFZrows + StringTable.Get(1508111) + tcFirmFilter.Replace(StringTable.Get(1076), StringTable.Get(1508180)) + StringTable.Get(1126);
                        lcIncome_And_Deductions = lcIncome_And_Deductions + StringTable.Get(1508245) + tcFirmFilter.Replace(StringTable.Get(1076), StringTable.Get(1508322)) + StringTable.Get(1126);
                        lcmvTrading_Summary = lcmvTrading_Summary + StringTable.Get(1508393) + tcFirmFilter.Replace(StringTable.Get(1076), StringTable.Get(1508446)) + StringTable.Get(1126);
                        filterCondition = filterCondition + StringTable.Get(1508499) + tcFirmFilter.Replace(StringTable.Get(1076), StringTable.Get(1738)) + StringTable.Get(1126);
                        lcClientDetail = lcClientDetail + StringTable.Get(1508554) + tcFirmFilter.Replace(StringTable.Get(1076), StringTable.Get(1508615)) + StringTable.Get(1126);
                    }
                    else
                    {
                        //ACCOUNTSTATUS
                        lcACCOUNTSTATUS = lcACCOUNTSTATUS + StringTable.Get(1507837) + loLdcommon.gcFirmnumber + StringTable.Get(1126);
                        //ledger balnce
                        lcLedgerBalance = lcLedgerBalance + StringTable.Get(446572) + loLdcommon.gcFirmnumber + StringTable.Get(1126);
                        lcmvgold_and_silv = lcmvgold_and_silv + StringTable.Get(1507985) + loLdcommon.gcFirmnumber + StringTable.Get(1126);
                        lcmvFZrows = lcmvFZrows + StringTable.Get(1508111) + loLdcommon.gcFirmnumber + StringTable.Get(1126);
                        lcIncome_And_Deductions = lcIncome_And_Deductions + StringTable.Get(1508245) + loLdcommon.gcFirmnumber + StringTable.Get(1126);
                        lcmvTrading_Summary = lcmvTrading_Summary + StringTable.Get(1508393) + loLdcommon.gcFirmnumber + StringTable.Get(1126);
                        filterCondition = filterCondition + StringTable.Get(1508499) + loLdcommon.gcFirmnumber + StringTable.Get(1126);
                        lcClientDetail = lcClientDetail + StringTable.Get(1508554) + loLdcommon.gcFirmnumber + StringTable.Get(1126);
                    }
                }
                else
                {
                    //ACCOUNTSTATUS
                    lcACCOUNTSTATUS = lcACCOUNTSTATUS + StringTable.Get(1507837) + loLdcommon.gcFirmnumber + StringTable.Get(1126);
                    lcLedgerBalance = lcLedgerBalance + StringTable.Get(446572) + loLdcommon.gcFirmnumber + StringTable.Get(1126);
                    lcmvgold_and_silv = lcmvgold_and_silv + StringTable.Get(1507985) + loLdcommon.gcFirmnumber + StringTable.Get(1126);
                    lcmvFZrows = lcmvFZrows + StringTable.Get(1508111) + loLdcommon.gcFirmnumber + StringTable.Get(1126);
                    lcIncome_And_Deductions = lcIncome_And_Deductions + StringTable.Get(1508245) + loLdcommon.gcFirmnumber + StringTable.Get(1126);
                    lcmvTrading_Summary = lcmvTrading_Summary + StringTable.Get(1508393) + loLdcommon.gcFirmnumber + StringTable.Get(1126);
                    filterCondition = filterCondition + StringTable.Get(1508499) + loLdcommon.gcFirmnumber + StringTable.Get(1126);
                    lcClientDetail = lcClientDetail + StringTable.Get(1508554) + loLdcommon.gcFirmnumber + StringTable.Get(1126);
                }
                // Only a null or empty selection skips the filter. Whitespace is not trimmed, so a
                // value of spaces still produces a clause built from prefix 1508676, the value
                // with entry 1076 replaced, and closing piece 1165127.
                if (!string.IsNullOrEmpty(tcPeriodicityselected))
                {
                    periodicityFilter = StringTable.Get(1508676) + tcPeriodicityselected.Replace(StringTable.Get(1076), StringTable.Get(1508745)) + StringTable.Get(1165127);

                }
                // Filled by the adapter below and then handed over as the public result table.
                DataTable lodt = new DataTable();
                lcsqlstr = string.Empty;
                // The pieces are appended in a fixed order that forms the query text, so moving,
                // removing or duplicating a line changes the SQL that reaches Oracle. Several
                // entries, such as 1074868, 1533681, 7636, 502318 and 1533638, are used more than
                // once.
                lcsqlstr += StringTable.Get(1574224);
                lcsqlstr += StringTable.Get(1574271);
                lcsqlstr += StringTable.Get(1510204);
                lcsqlstr += StringTable.Get(1510299);
                lcsqlstr += StringTable.Get(1510416);
                lcsqlstr += StringTable.Get(1510592);
                lcsqlstr += StringTable.Get(1510760);
                lcsqlstr += StringTable.Get(1510912);
                lcsqlstr += StringTable.Get(1511068);
                lcsqlstr += StringTable.Get(1511240);
                lcsqlstr += StringTable.Get(1511396);
                lcsqlstr += StringTable.Get(1511564);
                lcsqlstr += StringTable.Get(1511712);
                lcsqlstr += StringTable.Get(1511884);
                lcsqlstr += StringTable.Get(1512048);
                lcsqlstr += StringTable.Get(1512196);
                lcsqlstr += StringTable.Get(1512323);
                lcsqlstr += StringTable.Get(1512499);
                lcsqlstr += StringTable.Get(1512622);
                lcsqlstr += StringTable.Get(1512745);
                lcsqlstr += StringTable.Get(1512897);
                lcsqlstr += StringTable.Get(1513065);
                lcsqlstr += StringTable.Get(1513209);
                lcsqlstr += StringTable.Get(1513361);
                lcsqlstr += StringTable.Get(1513513);
                lcsqlstr += StringTable.Get(1513665);
                lcsqlstr += StringTable.Get(1513829);
                lcsqlstr += StringTable.Get(1513993);
                lcsqlstr += StringTable.Get(1514153);
                lcsqlstr += StringTable.Get(1574401);
                lcsqlstr += StringTable.Get(1514457);
                lcsqlstr += StringTable.Get(1574533);
                lcsqlstr += StringTable.Get(1518686);
                lcsqlstr += StringTable.Get(1574638);
                // The ledger-balance firm fragment goes here, followed by piece 10812 and then the
                // periodicity clause. When no periodicity is selected, the clause is an empty
                // string and adds nothing.
                lcsqlstr += StringTable.Get(1518935) + lcLedgerBalance + StringTable.Get(10812) + periodicityFilter;
                lcsqlstr += StringTable.Get(1574693);
                lcsqlstr += StringTable.Get(36612);
                lcsqlstr += StringTable.Get(1519683);
                lcsqlstr += StringTable.Get(1574800);
                lcsqlstr += StringTable.Get(1519972);
                lcsqlstr += StringTable.Get(1520164);
                lcsqlstr += StringTable.Get(1520434);
                lcsqlstr += StringTable.Get(1520692);
                lcsqlstr += StringTable.Get(1520926);
                lcsqlstr += StringTable.Get(1521164);
                lcsqlstr += StringTable.Get(1521428);
                lcsqlstr += StringTable.Get(1521668);
                lcsqlstr += StringTable.Get(1521926);
                lcsqlstr += StringTable.Get(1522154);
                lcsqlstr += StringTable.Get(1522418);
                lcsqlstr += StringTable.Get(1522670);
                lcsqlstr += StringTable.Get(1522898);
                lcsqlstr += StringTable.Get(1523096);
                lcsqlstr += StringTable.Get(1523366);
                lcsqlstr += StringTable.Get(1523558);
                lcsqlstr += StringTable.Get(1523750);
                lcsqlstr += StringTable.Get(1523984);
                lcsqlstr += StringTable.Get(1524242);
                lcsqlstr += StringTable.Get(1524464);
                lcsqlstr += StringTable.Get(1524698);
                lcsqlstr += StringTable.Get(1524815);
                lcsqlstr += StringTable.Get(1525049);
                lcsqlstr += StringTable.Get(1525283);
                lcsqlstr += StringTable.Get(1525535);
                lcsqlstr += StringTable.Get(1525787);
                lcsqlstr += StringTable.Get(1526033);
                lcsqlstr += StringTable.Get(1575030);
                lcsqlstr += StringTable.Get(1575234);
                lcsqlstr += StringTable.Get(1575442);
                lcsqlstr += StringTable.Get(1531152);
                lcsqlstr += StringTable.Get(1531205);
                lcsqlstr += StringTable.Get(1531294);
                lcsqlstr += StringTable.Get(1531444);
                lcsqlstr += StringTable.Get(1531592);
                lcsqlstr += StringTable.Get(1531738);
                lcsqlstr += StringTable.Get(1531771);
                lcsqlstr += StringTable.Get(188170);
                lcsqlstr += StringTable.Get(1581813);
                lcsqlstr += StringTable.Get(1575659);
                lcsqlstr += StringTable.Get(1532014);
                lcsqlstr += StringTable.Get(1532156);
                lcsqlstr += StringTable.Get(1532296);
                lcsqlstr += StringTable.Get(1532397);
                lcsqlstr += StringTable.Get(1532607);
                lcsqlstr += StringTable.Get(1532676);
                lcsqlstr += StringTable.Get(1532769);
                lcsqlstr += StringTable.Get(1532870);
                lcsqlstr += StringTable.Get(1532951);
                lcsqlstr += StringTable.Get(1533046);
                lcsqlstr += StringTable.Get(1581862);
                lcsqlstr += StringTable.Get(1074868);
                lcsqlstr += StringTable.Get(1533141);
                lcsqlstr += StringTable.Get(1533224);
                lcsqlstr += StringTable.Get(1533267);
                lcsqlstr += StringTable.Get(1533362);
                lcsqlstr += StringTable.Get(1533405);
                lcsqlstr += StringTable.Get(1533498);
                lcsqlstr += StringTable.Get(1533541);
                lcsqlstr += StringTable.Get(1533638);
                lcsqlstr += StringTable.Get(1533681);
                lcsqlstr += StringTable.Get(1533808);
                lcsqlstr += StringTable.Get(502318);
                // Entries 1533681, 7636, 502318 and 1533638 reappear below in a different order,
                // so the order of these repeated pieces matters.
                lcsqlstr += StringTable.Get(7636);
                lcsqlstr += StringTable.Get(1533851);
                lcsqlstr += StringTable.Get(1074868);
                lcsqlstr += StringTable.Get(1533681);
                lcsqlstr += StringTable.Get(7636);
                lcsqlstr += StringTable.Get(502318);
                lcsqlstr += StringTable.Get(1533638);
                lcsqlstr += StringTable.Get(1533926);
                lcsqlstr += StringTable.Get(1534210);
                lcsqlstr += StringTable.Get(1534257);
                lcsqlstr += StringTable.Get(1534360);
                lcsqlstr += StringTable.Get(1534471);
                lcsqlstr += StringTable.Get(1534590);
                lcsqlstr += StringTable.Get(1534675);
                lcsqlstr += StringTable.Get(1534807);
                lcsqlstr += StringTable.Get(1534930);
                lcsqlstr += StringTable.Get(1535098);
                lcsqlstr += StringTable.Get(1535225);
                lcsqlstr += StringTable.Get(1535688);
                lcsqlstr += StringTable.Get(6545);
                lcsqlstr += StringTable.Get(1535832);
                lcsqlstr += StringTable.Get(1535968);
                lcsqlstr += StringTable.Get(1581969);
                lcsqlstr += StringTable.Get(1582012);
                lcsqlstr += StringTable.Get(1582087);
                lcsqlstr += StringTable.Get(1582188);
                lcsqlstr += StringTable.Get(1582285);
                lcsqlstr += StringTable.Get(1539035);
                lcsqlstr += StringTable.Get(1582392);
                lcsqlstr += StringTable.Get(1582503);
                lcsqlstr += StringTable.Get(1582550);
                lcsqlstr += StringTable.Get(1582700);
                // The account-status firm fragment is placed between piece 1582832 and piece
                // 10812.
                lcsqlstr += StringTable.Get(1582832) + lcACCOUNTSTATUS + StringTable.Get(10812);
                lcsqlstr += StringTable.Get(1539695);
                lcsqlstr += StringTable.Get(1539863);
                lcsqlstr += StringTable.Get(1539978);
                lcsqlstr += StringTable.Get(1540172);
                lcsqlstr += StringTable.Get(1582891);
                lcsqlstr += StringTable.Get(1582974);
                lcsqlstr += StringTable.Get(1583089);
                lcsqlstr += StringTable.Get(1583196);
                lcsqlstr += StringTable.Get(1583299);
                lcsqlstr += StringTable.Get(1148146);
                lcsqlstr += StringTable.Get(1583424);
                lcsqlstr += StringTable.Get(1583535);
                lcsqlstr += StringTable.Get(1149501);
                lcsqlstr += StringTable.Get(1583665);
                lcsqlstr += StringTable.Get(1583797);
                lcsqlstr += StringTable.Get(1148403);
                lcsqlstr += StringTable.Get(1583937);
                lcsqlstr += StringTable.Get(1584012);
                lcsqlstr += StringTable.Get(1584123);
                lcsqlstr += StringTable.Get(1584228);
                lcsqlstr += StringTable.Get(1584285);
                lcsqlstr += StringTable.Get(1584406);
                lcsqlstr += StringTable.Get(1543201);
                lcsqlstr += StringTable.Get(1584507);
                lcsqlstr += StringTable.Get(1584620);
                // The financial year is inserted as its plain ToString text, for example 2 becomes
                // "2", between pieces 1584780 and 10812.
                lcsqlstr += StringTable.Get(1584780) + loLdcommon.gnFinancialyear.ToString() + StringTable.Get(10812);
                lcsqlstr += StringTable.Get(1584887);
                // The trading-summary firm fragment is appended directly after its piece, with no
                // closing text added on this line.
                lcsqlstr += StringTable.Get(1585031) + lcmvTrading_Summary;
                lcsqlstr += StringTable.Get(1543925);
                lcsqlstr += StringTable.Get(1544036);
                lcsqlstr += StringTable.Get(1544141);
                // The ledger-balance fragment is used a second time here, so any change to how it
                // is built affects both places in the query.
                lcsqlstr += StringTable.Get(1544244) + lcLedgerBalance;
                // Only the value 1 adds the two extra pieces; 0 or any other value leaves them
                // out.
                if (tnIgnoreinactiveclient == 1)
                {
                    lcsqlstr += StringTable.Get(1544329);
                    lcsqlstr += StringTable.Get(1544388);
                }
                lcsqlstr += StringTable.Get(1544473);
                lcsqlstr += StringTable.Get(1045064);
                lcsqlstr += StringTable.Get(1585167);
                lcsqlstr += StringTable.Get(1576268);
                lcsqlstr += StringTable.Get(1576385);
                lcsqlstr += StringTable.Get(1576571);
                lcsqlstr += StringTable.Get(1576749);
                lcsqlstr += StringTable.Get(1576911);
                lcsqlstr += StringTable.Get(1577077);
                lcsqlstr += StringTable.Get(1577259);
                lcsqlstr += StringTable.Get(1577425);
                lcsqlstr += StringTable.Get(1577603);
                lcsqlstr += StringTable.Get(1577761);
                lcsqlstr += StringTable.Get(1577943);
                lcsqlstr += StringTable.Get(1578117);
                lcsqlstr += StringTable.Get(1578275);
                lcsqlstr += StringTable.Get(1578413);
                lcsqlstr += StringTable.Get(1578599);
                lcsqlstr += StringTable.Get(1578733);
                lcsqlstr += StringTable.Get(1578867);
                lcsqlstr += StringTable.Get(1579029);
                lcsqlstr += StringTable.Get(1579207);
                lcsqlstr += StringTable.Get(1579361);
                lcsqlstr += StringTable.Get(1579523);
                lcsqlstr += StringTable.Get(1579687);
                lcsqlstr += StringTable.Get(1579849);
                lcsqlstr += StringTable.Get(1580023);
                lcsqlstr += StringTable.Get(1580197);
                lcsqlstr += StringTable.Get(1580367);
                lcsqlstr += StringTable.Get(1580547);
                lcsqlstr += StringTable.Get(1580687);
                lcsqlstr += StringTable.Get(1580831);
                lcsqlstr += StringTable.Get(379124);
                lcsqlstr += StringTable.Get(1580946);
                lcsqlstr += StringTable.Get(379884);
                lcsqlstr += StringTable.Get(379853);
                lcsqlstr += StringTable.Get(1581104);
                lcsqlstr += StringTable.Get(1553347);
                lcsqlstr += StringTable.Get(1585232);
                lcsqlstr += StringTable.Get(1585329);
                lcsqlstr += StringTable.Get(1585410);
                // Only a gnSpecialnavigation value of exactly 1 on the shared object adds this
                // piece.
                if (loLdcommon.gnSpecialnavigation == 1)
                {
                    lcsqlstr += StringTable.Get(1581441);
                }
                // Both branches wrap their middle piece in the same entries 1581464 and 1581532.
                // Only the middle piece differs: 1585574 when tnIpaddressfile is 1, 1581571 for
                // every other value.
                if (tnIpaddressfile == 1)
                {
                    lcsqlstr += StringTable.Get(1581464);
                    lcsqlstr += StringTable.Get(1585574);
                    lcsqlstr += StringTable.Get(1581532);
                }
                else
                {
                    lcsqlstr += StringTable.Get(1581464);
                    lcsqlstr += StringTable.Get(1581571);
                    lcsqlstr += StringTable.Get(1581532);
                }
                // The adapter is built from the query text and a connection string, not from the
                // open gcConn object. That string is gcConn's ConnectionString with entry 1581620
                // and gcPassword appended. The adapter is stored on the shared object, replacing
                // any adapter it held before.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcsqlstr, loLdcommon.gcConn.ConnectionString + StringTable.Get(1581620) + loLdcommon.gcPassword);
                // Fill opens the adapter's own connection, loads every returned row into lodt and
                // closes that connection again. A query or connection error lands in the catch
                // block.
                loLdcommon.moDataadapter.Fill(lodt);
                // Once Fill has succeeded, the text is released; an exception after this point
                // logs a null query.
                lcsqlstr = null;
                // The field and lodt now refer to the same table object, so setting lodt to null
                // below does not clear the result.
                odtClientzeromaster = lodt;
                // If gcErrormessage already starts with StringTable entry 430210, it is kept and
                // no row count is reported. Otherwise it becomes entry 290137 followed by the
                // count, for example 250 rows gives that prefix plus "250".
                if (!loLdcommon.gcErrormessage.StartsWith(StringTable.Get(430210)))
                {
                    loLdcommon.gcErrormessage = StringTable.Get(290137) + lodt.Rows.Count.ToString();
                }
                lodt = null;
            }
            catch (Exception ex)
            {
                // Stays empty unless the stack trace contains the pattern below at a position
                // after its start.
                string lcDBErrMsg = string.Empty;
                // The pattern from entry 268344 must match, and the match must start past index 0.
                // A match at the very beginning leaves lcDBErrMsg empty.
                if (Regex.IsMatch(ex.StackTrace, StringTable.Get(268344)))
                {
                    if (Regex.Match(ex.StackTrace, StringTable.Get(268344)).Index > 0)
                    {
                        // The text is taken from the first occurrence of entry 268355 plus 6
                        // characters to the end of the trace. For example, if that entry is found
                        // at index 40, the copy starts at index 46.
                        lcDBErrMsg = ex.StackTrace.Substring(ex.StackTrace.IndexOf(StringTable.Get(268355), 0) + 6);
                    }
                }
                // The message combines a fixed heading, the exception message, a newline, the
                // current method's name from reflection ("Odclientzeromaster"), a separator and
                // the extracted detail.
                loLdcommon.gcErrormessage = StringTable.Get(268368) + ex.Message + Environment.NewLine + StringTable.Get(268415) + MethodBase.GetCurrentMethod().Name + StringTable.Get(430215) + lcDBErrMsg;
                // The first log entry records the outer exception's stack trace, the composed
                // message, the firm number and the query text built up to the failure.
                loLdcommon.WriteToErrorLog(StringTable.Get(1585619), ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, StringTable.Get(10812), lcsqlstr);
                // The second log entry records the inner exception. The null-conditional operators
                // pass null for its trace and message when there is no inner exception.
                loLdcommon.WriteToErrorLog(StringTable.Get(1585698), ex.InnerException?.StackTrace, ex.InnerException?.Message, loLdcommon.gcFirmnumber, StringTable.Get(10812), string.Empty);
                // The shared connection is closed on failure, so the caller must reopen it before
                // calling any method that requires it to be open.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
            }
        }
    }
}
