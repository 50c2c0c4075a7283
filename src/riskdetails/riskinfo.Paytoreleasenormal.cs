/*
 * Builds a payout (release) proposal for clients from risk figures and records how each payout is
 * to be paid. First it checks the connection and the process bitness. It then checks the bank
 * voucher XML against cheque-book ranges, loads the pay and transfer-mode XML files, and fills
 * several lookup tables through Oracle queries on the shared loLdcommon connection. Ledger
 * balances are written through array-bound statements inside one transaction. The work then passes
 * to one of two risk-factor calculations, and each returned row is trimmed, capped and paired with
 * a new beneficiary row. On success it returns a DataSet of the risk rows, the beneficiary rows
 * and the bank details; on failure it returns null with the reason in gcErrormessage.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using BLL;
using System.Text.RegularExpressions;
using System.Reflection;
using Oracle.ManagedDataAccess.Client;

using static riskdetails.HiddenStrings;

namespace riskdetails
{
    public partial class riskinfo : BllDisposable

    {

        /// <summary>
        /// Many parameters are only passed through to whichever risk-factor calculation
        /// tnIgnoremaxlogic selects. On success, gcErrormessage is set to a status prefix followed
        /// by the number of risk rows kept. The finally block disposes loLdcommon.gcConn and sets
        /// it to null on every path, so each call needs a freshly opened connection.
        /// </summary>
        public DataSet Paytoreleasenormal(string tcBackend, int tnDatasessionid, string tcDbfalias, double tnHaircut, DateTime tdStartdate, double tnlosspercentage, double tnProfitpercentage, int tnExcludevb, int tnAngleselection, DateTime tdCashpayindate, DateTime tdFopayindate, string tcMainstring, string tcSubstring, bool tlCategoryclient, int tnIgnorespan, int tnClearbalance, double tnOssalesper, int tnClearStocks, string tcFirmFilter, string tcExchangeFilter, string tcDatacriteria, string tcFirmnumber, int tnBalancemargin, int tnProductgroup, Ldcommon.ldclasslibrary loLdcommon, int tnLoginfirm, string tcSeries, int tnClitypeusd, int tnProdtypeusd, int tnBdrcodeusd, int tnClicatusd, int tnChargeInterest, int tnCreditInterest, DateTime tdIntstartdate, DateTime tdIntenddate, int tnExcludefo, int tnSetoff, string tcExchangecode, double tnChargeabove, int tnIncludemargin, DateTime tdCommoditydate, string tcComFirmnumber, double tnSchemeper, int tnDelayedpaycharges, int tnDpcharges, DateTime tdDpstartdate, DateTime tdDpenddate, double tnBentopoolcharge, double tnIntercharge, double tnOffmarket, DateTime tdMarketdate, int tnInpercentage, int tnBothside, int tnPerscriponlyonce, string tcDematfilter, int tnIgnoremaxlogic, int tnRtgsgeneratechequeno, string tcBankvouchxmlfile, string tcRtgsseries, int tnExcludepoa, LdAddon.ldclasslibrary loLdAddon, Ldmasters.ldclasslibrary loLdmasters, string tcPayxmlfile, string tcPaytrfxmlfile, int tnOnlyIntraday, int tnSpanchargecode, int tnFuturereceipt, int tnExcludesuspendedscrip, DateTime tdSpandate, int tnIgnorePoabenefitflag, int tnTransfermodeclearance, int tnIgnoreAdhoc, int tnIgnorecusaaccount, int tnAboveage, int tnIgnoreNriclient, int tnIgnorePoavaluation, int tnDeducttodayqty, DateTime tdPoadate, int tnIgnoreCashvarmargin, int tnIgnoreFundedstocks, int tnExcludeSebimtfledgerbalance, int tnFastmethod, int tnIntradaymargin, int tnMembernetMargin, int tnInterestNetmethod, int tnInterest5050mtf)
        {
            // lcSql is declared outside the try block so the catch can write the last SQL text
            // built to the error log.
            string lcSql = string.Empty;
            DataTable loDt = new DataTable();
            DataSet loDs = new DataSet();
            DataTable loBankdetails = new DataTable();
            // loTrans stays null until the staging transaction begins and is reset to null once
            // committed, so the catch only rolls back work that is still open.
            OracleTransaction loTrans = null;

            try
            {
                // The caller must open the connection first. Nothing is closed on this path
                // because the connection is not open.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = CFS(1);
                    return null;
                }

                // A 32-bit process on a 64-bit operating system is rejected before any query runs.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (!Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = CFS(205);
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }



                // getChqbook reports its status through gcErrormessage. Success is judged by the
                // first two characters of that message matching a fixed code, the same test
                // applied after the risk-factor calculation.
                DataTable loChqbook = loLdmasters.getChqbook(1, 1, CFS(1131198), "", "", loLdcommon);
                if (loLdcommon.gcErrormessage.Substring(0, 2) != CFS(290137))
                {
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

                // Each bank voucher row must have a non-empty value in the bank-charges column and
                // a non-zero amount that falls inside one of the cheque-book ranges for its
                // account. The first bad row aborts the method.
                loBankdetails.ReadXml(tcBankvouchxmlfile);
                for (int ln = 0; ln <= loBankdetails.Rows.Count - 1; ln++)
                {
                    if (string.IsNullOrEmpty(Convert.ToString(loBankdetails.Rows[ln][CFS(1129856)])))
                    {
                        loLdcommon.gcErrormessage = CFS(1131213);
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }

                    // For a non-zero amount, the cheque-book rows for the same account are
                    // searched for a range whose lower bound is at most the amount and whose upper
                    // bound is at least the amount. Example: amount 5000 with ranges 1–1000 and
                    // 1001–10000 matches the second range and clears the flag. If no cheque-book
                    // rows exist for the account, the flag stays set and the method fails.
                    if (Convert.ToInt64(loBankdetails.Rows[ln][CFS(1128925)]) != 0)
                    {
                        bool llConfigamount = true;
                        DataRow[] bloResult = loChqbook.Select(CFS(1128954) + loBankdetails.Rows[ln][CFS(1128877)]?.ToString() + CFS(560));
                        for (int lnCnt = 0; lnCnt <= bloResult.Length - 1; lnCnt++)
                        {
                            if (Convert.ToDouble(loBankdetails.Rows[ln][CFS(1128925)]) >= Convert.ToDouble(bloResult[lnCnt][CFS(1131300)]))
                            {
                                if (Convert.ToDouble(loBankdetails.Rows[ln][CFS(1128925)]) <= Convert.ToDouble(bloResult[lnCnt][CFS(1131329)]))
                                {
                                    llConfigamount = false;
                                    break;
                                }
                            }
                        }

                        if (llConfigamount)
                        {
                            loLdcommon.gcErrormessage = CFS(1131354);
                            if (loLdcommon.gcConn.State == ConnectionState.Open)
                            {
                                loLdcommon.gcConn.Close();
                            }
                            return null;
                        }
                    }
                    else
                    {
                        // This branch is reached only when the amount is zero, so the inner test
                        // always holds and a zero amount always aborts with its own message.
                        if (Convert.ToInt64(loBankdetails.Rows[ln][CFS(1128925)]) == 0)
                        {
                            loLdcommon.gcErrormessage = CFS(1131479);
                            if (loLdcommon.gcConn.State == ConnectionState.Open)
                            {
                                loLdcommon.gcConn.Close();
                            }
                            return null;
                        }
                    }

                    // Once a row passes validation, its amount is copied into a second column, so
                    // the returned bank table carries the value in both columns.
                    loBankdetails.Rows[ln][CFS(1131586)] = loBankdetails.Rows[ln][CFS(1128925)];
                }
                // The account column becomes the primary key so that Rows.Find can resolve a
                // ledger row's account to its bank charges later in the method.
                loBankdetails.PrimaryKey = new DataColumn[] { loBankdetails.Columns[CFS(1128877)] };


                DataTable loPayconfig = new DataTable();
                loPayconfig.ReadXml(tcPayxmlfile);
                // Exactly two pay-configuration rows are required, because the payment-mode logic
                // picks row 0 for two specific transfer types and row 1 for all others. The error
                // message includes the actual row count.
                if (loPayconfig.Rows.Count != 2)
                {
                    loLdcommon.gcErrormessage = CFS(1131619) + Convert.ToString(loPayconfig.Rows.Count);
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

                // The transfer-mode file has no row-count check. Its rows are used both for the
                // per-account lookup of charges and limits and for the account match that forces a
                // fixed transfer type.
                DataTable loTransfermode = new DataTable();
                loTransfermode.ReadXml(tcPaytrfxmlfile);

                DataTable loClients = new DataTable();
                // The client query is assembled from fixed fragments. The firm number from
                // loLdcommon is inserted as text between fragments in several places.
                lcSql += CFS(1120533);

                lcSql += CFS(1131863);
                lcSql += CFS(1120708);
                lcSql += CFS(1120813);
                lcSql += CFS(1120906);

                lcSql += CFS(1121100) + loLdcommon.gcFirmnumber + CFS(560);

                lcSql += CFS(1121177);
                lcSql += CFS(1121280);
                lcSql += CFS(1121412);
                lcSql += CFS(1121535);
                lcSql += CFS(1121644);
                lcSql += CFS(1121771);
                lcSql += CFS(1121890);
                lcSql += CFS(1122015);
                lcSql += CFS(1122130);
                lcSql += CFS(1122239);
                lcSql += CFS(1131995);
                lcSql += CFS(1122438);
                lcSql += CFS(1122570);
                lcSql += CFS(1122683);
                lcSql += CFS(1122780);
                lcSql += CFS(1122877);
                lcSql += CFS(1122960);

                lcSql += CFS(1123037) + loLdcommon.gcFirmnumber + CFS(560);
                lcSql += CFS(1123128);
                lcSql += CFS(1123251);
                lcSql += CFS(1123393);
                lcSql += CFS(1123529);
                lcSql += CFS(1123689);
                lcSql += CFS(1123849);
                lcSql += CFS(1123979);
                lcSql += CFS(1124115);
                lcSql += CFS(1124259);

                lcSql += CFS(1132153);
                lcSql += CFS(1124472);
                lcSql += CFS(1124597);
                lcSql += CFS(1132317);
                lcSql += CFS(1132481);
                lcSql += CFS(1124886);
                lcSql += CFS(1124987);
                lcSql += CFS(1125088);
                lcSql += CFS(1125175);

                lcSql += CFS(1125250) + loLdcommon.gcFirmnumber + CFS(560);
                lcSql += CFS(1125345);
                lcSql += CFS(1125464);

                lcSql += CFS(1125602);
                // The intraday-only option adds one extra fragment; the ledger query below adds
                // the same fragment under the same option.
                if (tnOnlyIntraday == 1)
                {
                    lcSql += CFS(1132600);
                }

                lcSql += CFS(1125734);
                lcSql += CFS(1125890);
                lcSql += CFS(1126046);
                lcSql += CFS(1126171);
                lcSql += CFS(1126303);
                lcSql += CFS(1126523);
                lcSql += CFS(1126614);
                lcSql += CFS(1126705);
                lcSql += CFS(1126802);
                lcSql += CFS(1132681);
                lcSql += CFS(1132768);
                lcSql += CFS(1132867);
                lcSql += CFS(1126984);
                lcSql += CFS(1127089);
                lcSql += CFS(1127221);
                lcSql += CFS(1127258);
                lcSql += CFS(1127339);
                lcSql += CFS(1127432);
                lcSql += CFS(1127543);
                lcSql += CFS(371186);
                lcSql += CFS(1127654);
                lcSql += CFS(1127804);
                lcSql += CFS(1127873);
                lcSql += CFS(1127920);
                lcSql += CFS(1132926);
                lcSql += CFS(1132999);
                lcSql += CFS(1133082);

                lcSql += CFS(1128080);
                lcSql += CFS(1128214);
                lcSql += CFS(1128358);

                lcSql += CFS(1128477) + loLdcommon.gcFirmnumber + CFS(560);

                // The shared adapter on loLdcommon is replaced for each query. Only the last
                // adapter assigned is disposed in the finally block.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loClients);

                // The beneficiary query fills a table that this method later extends with one row
                // per kept risk row, and that table is returned as the second table of the
                // DataSet.
                DataTable loGetbeneficiaryaccount = new DataTable();
                lcSql = CFS(1133185);
                lcSql += CFS(1133258);
                lcSql += CFS(1133329);
                lcSql += CFS(1133392);
                lcSql += CFS(1133467);
                lcSql += CFS(1133542);
                lcSql += CFS(1133615);
                lcSql += CFS(1133690);
                lcSql += CFS(1133769);
                lcSql += CFS(1133846);
                lcSql += CFS(1133921);
                lcSql += CFS(1133986);
                lcSql += CFS(1134053);
                lcSql += CFS(878926);
                lcSql += CFS(1134132);
                lcSql += CFS(1134205);
                lcSql += CFS(1134278);
                lcSql += CFS(5048);
                lcSql += CFS(5069);

                loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loGetbeneficiaryaccount);
                loGetbeneficiaryaccount.TableName = CFS(1134325);

                DataTable loClientdetails = new DataTable();
                // The two product-group branches differ only in a few fragments. Both filter by
                // firm number and by the start date formatted with a fixed format string.
                if (tnProductgroup == 1)
                {
                    lcSql = CFS(1134350);
                    lcSql += CFS(1134447);
                    lcSql += CFS(1134564);
                    lcSql += CFS(1134661);
                    lcSql += CFS(1134724) + loLdcommon.gcFirmnumber + CFS(172908);
                    lcSql += CFS(1134799) + tdStartdate.ToString(CFS(23591)) + CFS(168497);
                    lcSql += CFS(11011);
                    lcSql += CFS(1134892);
                    lcSql += CFS(1134959);
                }
                else
                {
                    lcSql = CFS(1134350);
                    lcSql += CFS(1134447);
                    lcSql += CFS(1135026);
                    lcSql += CFS(1134661);
                    lcSql += CFS(1134724) + loLdcommon.gcFirmnumber + CFS(172908);
                    lcSql += CFS(1134799) + tdStartdate.ToString(CFS(23591)) + CFS(168497);
                    lcSql += CFS(11011);
                    lcSql += CFS(1135075);
                }

                loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loClientdetails);
                // The two-column key matches the composite lookup done for each risk row, which
                // copies one field from these client details.
                loClientdetails.PrimaryKey = new DataColumn[] { loClientdetails.Columns[CFS(265713)], loClientdetails.Columns[CFS(267878)] };

                // The ledger query supplies each client's payable amount, account, transfer type
                // and ledger date. When NRI clients are to be ignored, extra fragments are added,
                // and they include another firm-number filter.
                DataTable loFtrcgdet = new DataTable();
                lcSql = CFS(1135140);
                lcSql += CFS(1135233);
                lcSql += CFS(1135354);
                lcSql += CFS(1135465);
                lcSql += CFS(1135576);
                lcSql += CFS(1135675);
                lcSql += CFS(1135774);
                lcSql += CFS(1135881);
                lcSql += CFS(1136021);
                lcSql += CFS(1136157);
                lcSql += CFS(1136256);
                lcSql += CFS(1136379);
                lcSql += CFS(1136480);
                lcSql += CFS(1136589);
                lcSql += CFS(1136656);
                lcSql += CFS(1136745) + loLdcommon.gcFirmnumber + CFS(560);
                lcSql += CFS(1136822);
                lcSql += CFS(1136952);
                lcSql += CFS(1137086);
                lcSql += CFS(1137173);
                lcSql += CFS(1137292);
                lcSql += CFS(1137407);
                lcSql += CFS(1137522);
                if (tnIgnoreNriclient == 1)
                {
                    lcSql += CFS(1137674);
                    lcSql += CFS(1137735);
                    lcSql += CFS(1137842);
                    lcSql += CFS(1137945);
                    lcSql += CFS(1138004);
                    lcSql += CFS(1138105) + loLdcommon.gcFirmnumber + CFS(560);
                    lcSql += CFS(1138184);
                    lcSql += CFS(1138314);
                }
                lcSql += CFS(1138431) + loLdcommon.gcFirmnumber + CFS(560);
                lcSql += CFS(1138508);
                if (tnOnlyIntraday == 1)
                {
                    lcSql += CFS(1132600);
                }
                lcSql += CFS(11011);
                lcSql += CFS(1138603);
                lcSql += CFS(1138670);

                loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loFtrcgdet);

                // These three lists are filled in parallel, one entry per ledger row, and are
                // array-bound together below. laClientid holds the same client ids without
                // duplicates.
                List<string> laDpclientid = new List<string>();
                List<long> laLedgeramount = new List<long>();
                List<DateTime> laLedgerdate = new List<DateTime>();
                List<string> laClientid = new List<string>();

                // The composite key lets each risk row find its ledger row by client and the
                // second key column.
                loFtrcgdet.PrimaryKey = new DataColumn[] { loFtrcgdet.Columns[CFS(1138737)], loFtrcgdet.Columns[CFS(267878)] };

                for (int ln = 0; ln <= loFtrcgdet.Rows.Count - 1; ln++)
                {
                    laDpclientid.Add(Convert.ToString(loFtrcgdet.Rows[ln][CFS(1138737)]));
                    // Convert.ToInt64 rounds the ledger amount to a whole number before it is
                    // staged.
                    laLedgeramount.Add(Convert.ToInt64(loFtrcgdet.Rows[ln][CFS(1131017)]));
                    laLedgerdate.Add(Convert.ToDateTime(loFtrcgdet.Rows[ln][CFS(1138754)]));
                    if (laClientid.IndexOf(Convert.ToString(loFtrcgdet.Rows[ln][CFS(1138737)])) < 0)
                    {
                        laClientid.Add(Convert.ToString(loFtrcgdet.Rows[ln][CFS(1138737)]));
                    }
                }

                // When there are no ledger rows the method stops here, before any transaction is
                // opened.
                if (laClientid.Count() == 0)
                {
                    loLdcommon.gcErrormessage = CFS(1138779);
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }



                // The three staging statements below share this command and this transaction until
                // the commit.
                OracleCommand loCmd = loLdcommon.gcConn.CreateCommand();
                loCmd.CommandType = CommandType.Text;
                loTrans = loLdcommon.gcConn.BeginTransaction();
                loCmd.Transaction = loTrans;


                lcSql = CFS(1138858);
                lcSql += CFS(1138951) + loLdcommon.gcFirmnumber + CFS(560);
                lcSql += CFS(1139030);
                lcSql += CFS(1139135);
                lcSql += CFS(1139244);

                loCmd.CommandText = lcSql;
                loCmd.CommandType = CommandType.Text;
                loCmd.BindByName = true;
                // With array binding, a single ExecuteNonQuery runs the statement once for each
                // element, and every bound array must have ArrayBindCount elements. Example: three
                // ledger rows give a count of 3 and three executions.
                loCmd.ArrayBindCount = Convert.ToInt32(laDpclientid.Count());

                // Client ids are bound as fixed-length Char of size 10. The three parameter names
                // must match the placeholders in the statement, because BindByName is on.
                OracleParameter loClient_id = new OracleParameter(CFS(1139353), OracleDbType.Char, 10, ParameterDirection.Input);
                OracleParameter loBalamt = new OracleParameter(CFS(1139380), OracleDbType.Double, 1, ParameterDirection.Input);
                OracleParameter loLedgerdate = new OracleParameter(CFS(1139409), OracleDbType.Date);

                loClient_id.Value = laDpclientid.ToArray();
                loBalamt.Value = laLedgeramount.ToArray();
                loLedgerdate.Value = laLedgerdate.ToArray();

                loCmd.Parameters?.Clear();
                loCmd.Parameters.Add(loClient_id);
                loCmd.Parameters.Add(loBalamt);
                loCmd.Parameters.Add(loLedgerdate);

                loCmd.ExecuteNonQuery();

                loCmd.Parameters?.Clear();
                // After execution the parameters are cleared from the command and disposed so the
                // next statement starts with an empty parameter list.
                loClient_id?.Dispose(); loBalamt?.Dispose(); loLedgerdate?.Dispose();
                loClient_id = null; loBalamt = null; loLedgerdate = null;

                // This condition always holds here, because an empty client list already returned
                // earlier.
                if (laClientid.Count > 0)
                {
                    OracleParameter loClientparam = new OracleParameter(CFS(1139353), OracleDbType.Char, 10, ParameterDirection.Input);
                    loClientparam.Value = laClientid.ToArray();

                    // The second statement runs once for each distinct client id, since
                    // ArrayBindCount is set to the length of the deduplicated list.
                    lcSql = CFS(1139438);
                    loCmd.CommandText = lcSql;
                    loCmd.CommandType = CommandType.Text;
                    loCmd.BindByName = true; loCmd.ArrayBindCount = Convert.ToInt32(laClientid.Count());

                    loCmd.Parameters?.Clear();
                    loCmd.Parameters.Add(loClientparam);

                    loCmd.ExecuteNonQuery();

                    // The third statement takes no parameters. Resetting ArrayBindCount to 0 makes
                    // it run once instead of once per client.
                    loCmd.CommandText = CFS(1139574);
                    loCmd.Parameters?.Clear();
                    loCmd.ArrayBindCount = 0;
                    loCmd.CommandType = CommandType.Text;
                    loCmd.ExecuteNonQuery();

                    // Setting loTrans to null after the commit stops the catch block from trying
                    // to roll back work that is already committed.
                    loTrans.Commit();
                    loTrans = null;
                    loCmd.Parameters?.Clear();
                    loClientparam?.Dispose(); loClientparam = null;
                }



                // llUpdaterelease is true only when at most one distinct client was staged, or at
                // most 1000 for the one firm number compared below. Example: 500 clients gives
                // false normally and true for that firm. It is passed only to
                // MarginFundingriskfactor.
                bool llUpdaterelease = laClientid.Count <= 1;
                if(loLdcommon.gcFirmnumber == CFS(1139685))
                {
                    llUpdaterelease = laClientid.Count <= 1000;
                }
                    // The staging lists are no longer needed after this point and are cleared and
                    // released.
                    laDpclientid?.Clear(); laLedgeramount?.Clear();laLedgerdate?.Clear();laClientid?.Clear();
                    laDpclientid = null; laLedgeramount = null; laLedgerdate = null;laClientid = null;

                // For that one firm number, two more statements run on a new command with no
                // transaction, so they are not covered by any rollback.
                if (loLdcommon.gcFirmnumber == CFS(1139685))
                {
                    loCmd = loLdcommon.gcConn.CreateCommand();
                    loTrans = null;
                    loCmd.CommandText = CFS(1139706);
                    loCmd.CommandText += CFS(1139721);
                    loCmd.CommandText += CFS(1139790);
                    loCmd.CommandType = CommandType.Text;
                    loCmd.ExecuteNonQuery();

                    loCmd.CommandText = CFS(1139797);
                    loCmd.CommandType = CommandType.Text;
                    loCmd.ExecuteNonQuery();
                }


                // tnIgnoremaxlogic selects the calculation. The alternative receives fixed backend
                // and alias texts and takes the firm number from loLdcommon instead of
                // tcFirmnumber.
                if (tnIgnoremaxlogic == 1)
                {
                    loDt = MarginFundingriskfactor(tcBackend, tnDatasessionid, tcDbfalias, tnHaircut, tdStartdate, tnlosspercentage, tnProfitpercentage, tnExcludevb, tnAngleselection, tdCashpayindate, tdFopayindate, tcMainstring, tcSubstring, tlCategoryclient, tnIgnorespan, tnClearbalance, tnOssalesper, tnClearStocks, tcFirmFilter, tcExchangeFilter, tcDatacriteria, tcFirmnumber, tnBalancemargin, tnProductgroup, loLdcommon, tnLoginfirm, 0, tnFuturereceipt, tnExcludesuspendedscrip, tdSpandate, tnIgnorePoabenefitflag, tnChargeInterest, tnCreditInterest, tdIntstartdate, tdIntenddate, tnExcludefo, tnSetoff, tcExchangecode, tnChargeabove, tnIncludemargin, tnTransfermodeclearance, true, tnIgnoreAdhoc, 0, false, "", tnIgnorecusaaccount, tnAboveage, tnIgnorePoavaluation, tnDeducttodayqty, tdPoadate, tnIgnoreCashvarmargin, tnExcludeSebimtfledgerbalance, tnFastmethod, tnIgnoreFundedstocks, tnIntradaymargin, 1, 1, 1, 1, tnInterestNetmethod, llUpdaterelease, tnInterest5050mtf);
                }
                else
                {
                    loDt = RelMarginFundingriskfactor(CFS(290124), 0, CFS(1139858), tnHaircut, tdStartdate, tnlosspercentage, tnProfitpercentage, tnExcludevb, 1, tdCashpayindate, tdFopayindate, "", tcMainstring, false, tnIgnorespan, tnClearbalance, tnOssalesper, tnClearStocks, tcFirmFilter, "", "", loLdcommon.gcFirmnumber, tnBalancemargin, tnProductgroup, tnClitypeusd, tnProdtypeusd, tnBdrcodeusd, tnClicatusd, tnChargeInterest, tnCreditInterest, tdIntstartdate, tdIntenddate, tnExcludefo, tnSetoff, tcExchangecode, tnChargeabove, tnIncludemargin, tdCommoditydate, tcComFirmnumber, tnSchemeper, loLdcommon, tnDelayedpaycharges, tnDpcharges, tdDpstartdate, tdDpenddate, tnBentopoolcharge, tnIntercharge, tnOffmarket, tdMarketdate, tnInpercentage, tnBothside, tnPerscriponlyonce, tcDematfilter, tnExcludepoa, 0, tnLoginfirm, true, tnSpanchargecode, tnFuturereceipt, tdSpandate, "", tnIgnorecusaaccount, tnIgnorePoabenefitflag, tnAboveage, tnDeducttodayqty, tdPoadate, tnIgnoreFundedstocks, tnExcludeSebimtfledgerbalance, tnFastmethod, tnIntradaymargin);
                }
                // The connection is closed as soon as the calculation returns. Everything after
                // this point works only on in-memory tables.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                // A failed calculation leaves its own message in gcErrormessage, and the method
                // returns null without building a DataSet.
                if (loLdcommon.gcErrormessage.Substring(0, 2) != CFS(290137))
                {
                    return null;
                }

                // Rows are walked from last to first because a row may be deleted inside the loop.
                // Walking backwards keeps the lower indices valid whether Delete removes the row
                // at once or only marks it.
                for (int ln = loDt.Rows.Count - 1; ln >= 0; ln--)
                {
                    DataRow bloResult = loClientdetails.Rows.Find(new object[] { loDt.Rows[ln][CFS(265713)], loDt.Rows[ln][CFS(267878)] });
                    if (bloResult != null)
                        loDt.Rows[ln][CFS(1139871)] = bloResult[CFS(1139871)];

                    // bloResult is reused here and from now on holds the matching ledger row, or
                    // null. Every payment decision below depends on it.
                    bloResult = loFtrcgdet.Rows.Find(new object[] { loDt.Rows[ln][CFS(265713)], loDt.Rows[ln][CFS(267878)] });
                    if (bloResult != null)
                    {
                        loDt.Rows[ln][CFS(1139892)] = bloResult[CFS(1139915)];
                        loDt.Rows[ln][CFS(1139942)] = bloResult[CFS(1139942)];
                        loDt.Rows[ln][CFS(1138754)] = bloResult[CFS(1138754)];
                    }

                    // The margin is grossed up by the outstanding-sales percentage. Example:
                    // margin 1000 with tnOssalesper 10 gives 1100.
                    double lnOssmargin = Convert.ToDouble(loDt.Rows[ln][CFS(1006488)]) + Convert.ToDouble(loDt.Rows[ln][CFS(1006488)]) * tnOssalesper / 100;

                    // The stored value is the first column minus the grossed-up margin minus a
                    // third column. Example: 5000 − 1100 − 400 = 3500.
                    loDt.Rows[ln][CFS(1139967)] = Convert.ToDouble(loDt.Rows[ln][CFS(1006442)]) - lnOssmargin - Convert.ToDouble(loDt.Rows[ln][CFS(1113735)]);

                    double lnTemp = 0;

                    // lnTemp changes only when both values are negative. It takes the one closer
                    // to zero and adds a further column, and a negative result is stored as its
                    // absolute value. Example: −800 and −500 give −500, adding 100 gives −400, and
                    // 400 is stored.
                    if (Convert.ToDouble(loDt.Rows[ln][CFS(1139988)]) < 0)
                    {
                        if (Convert.ToDouble(loDt.Rows[ln][CFS(1139967)]) < 0)
                        {
                            lnTemp = Convert.ToDouble(loDt.Rows[ln][CFS(1139988)]) < Convert.ToDouble(loDt.Rows[ln][CFS(1139967)]) ? Convert.ToDouble(loDt.Rows[ln][CFS(1139967)]) : Convert.ToDouble(loDt.Rows[ln][CFS(1139988)]);
                            lnTemp += Convert.ToDouble(loDt.Rows[ln][CFS(1140009)]);
                        }
                    }
                    if (lnTemp < 0)
                    {
                        loDt.Rows[ln][CFS(1140030)] = Math.Abs(lnTemp);
                    }



                    double lnBalance = 0;
                    double lnMaxMarPO = 0;
                    // When net member margin is off, the payout is the smaller of the ledger
                    // amount and that stored value, capped so the remaining first column does not
                    // drop below lnMaxMarPO. Example: 20000 × 50 / 100 gives lnMaxMarPO 10000;
                    // with a column value of 12000 and lnTemp 4000, 8000 < 10000, so lnTemp
                    // becomes 2000.
                    if (tnMembernetMargin == 0)
                    {
                        lnTemp = Convert.ToDouble(loDt.Rows[ln][CFS(1139892)]) < Convert.ToDouble(loDt.Rows[ln][CFS(1140030)]) ? Convert.ToDouble(loDt.Rows[ln][CFS(1139892)]) : Convert.ToDouble(loDt.Rows[ln][CFS(1140030)]);
                        lnMaxMarPO = Convert.ToDouble(loDt.Rows[ln][CFS(1140055)]) * Convert.ToDouble(loDt.Rows[ln][CFS(1140084)]) / 100;
                        if (tnOssalesper > 0)
                        {
                            lnMaxMarPO += -(Convert.ToDouble(loDt.Rows[ln][CFS(1006488)]) * Convert.ToDouble(loDt.Rows[ln][CFS(1140084)]) / 100);
                        }
                        lnBalance = lnTemp;
                        if (Convert.ToDouble(loDt.Rows[ln][CFS(1006338)]) - lnTemp < lnMaxMarPO)
                        {
                            if (Convert.ToDouble(loDt.Rows[ln][CFS(1006338)]) > lnMaxMarPO)
                            {
                                lnTemp = Convert.ToDouble(loDt.Rows[ln][CFS(1006338)]) - lnMaxMarPO;
                            }
                            else
                            {
                                // When the column value is itself no more than lnMaxMarPO, nothing
                                // can be released and the payout is zero.
                                lnTemp = 0;
                            }
                        }
                    }
                    else
                    {
                        // With net member margin on, the payout is the negated difference of two
                        // columns, limited by two further columns and floored at zero. Example:
                        // (1000 − 4000) × −1 = 3000, then min with 2500 and 5000 gives 2500.
                        // lnBalance and lnMaxMarPO stay 0 on this path.
                        lnTemp = Math.Min((Convert.ToDouble(loDt.Rows[ln][CFS(1140115)]) - Convert.ToDouble(loDt.Rows[ln][CFS(1116146)])) * -1, Convert.ToDouble(loDt.Rows[ln][CFS(1140142)]));
                        lnTemp = Math.Min(lnTemp, Convert.ToDouble(loDt.Rows[ln][CFS(1140175)]));
                        lnTemp = lnTemp < 0 ? 0 : lnTemp;
                    }

                    loDt.Rows[ln][CFS(1128675)] = lnTemp;

                    // The balance is capped the same way, with one extra column added to the base
                    // value. Example: 12000 + 1000 − 4000 = 9000 < 10000 and 13000 > 10000, so
                    // lnBalance becomes 3000. On the net-margin path both lnBalance and the cap
                    // are 0, so lnBalance becomes 0 or the extra column.
                    if (Convert.ToDouble(loDt.Rows[ln][CFS(1006338)]) + Convert.ToDouble(loDt.Rows[ln][CFS(1116119)]) - lnBalance < lnMaxMarPO)
                    {
                        if (Convert.ToDouble(loDt.Rows[ln][CFS(1006338)]) + Convert.ToDouble(loDt.Rows[ln][CFS(1116119)]) > lnMaxMarPO)
                        {
                            lnBalance = Convert.ToDouble(loDt.Rows[ln][CFS(1006338)]) + Convert.ToDouble(loDt.Rows[ln][CFS(1116119)]) - lnMaxMarPO;
                        }
                        else
                        {
                            lnBalance = 0;
                        }
                    }
                    else
                    {
                        lnBalance = lnBalance >= 0 ? lnBalance + Convert.ToDouble(loDt.Rows[ln][CFS(1116119)]) : 0;
                    }

                    loDt.Rows[ln][CFS(1140208)] = lnBalance;

                    if (bloResult != null)
                    {
                        loDt.Rows[ln][CFS(1140255)] = bloResult[CFS(1140294)];
                    }

                    // The default transfer limit is 200000. Only a transfer-mode row found for the
                    // client's account replaces it.
                    double lnLimitamount = 200000;
                    // Rows whose copied ledger amount is zero are deleted rather than paired with
                    // a beneficiary row.
                    if (Convert.ToDouble(loDt.Rows[ln][CFS(1139892)]) != 0)
                    {
                        string lcBankcharges = string.Empty;
                        string lcPayableaccount = string.Empty;
                        string lcTransfermode = string.Empty;
                        if (bloResult != null)
                        {
                            // One transfer type, or three others when tnRtgsgeneratechequeno is 1
                            // and the payout is non-zero, takes its bank charges from tcRtgsseries
                            // when that is set and the type is one of the three, else from the
                            // first bank row, else a fixed default. Any other case uses the bank
                            // row for the ledger's account.
                            if (Convert.ToString(bloResult[CFS(1140255)]).Trim() == CFS(1128864) || ((Convert.ToString(bloResult[CFS(1140255)]).Trim() == CFS(1128771) || (Convert.ToString(bloResult[CFS(1140255)]).Trim() == CFS(1128762) || Convert.ToString(bloResult[CFS(1140255)]).Trim() == CFS(1128753))) && tnRtgsgeneratechequeno == 1 && Convert.ToDouble(loDt.Rows[ln][CFS(1128675)]) != 0))
                            {
                                if ((Convert.ToString(bloResult[CFS(1140255)]).Trim() == CFS(1128762) || (Convert.ToString(bloResult[CFS(1140255)]).Trim() == CFS(1128753) || Convert.ToString(bloResult[CFS(1140255)]).Trim() == CFS(1128771))) && !string.IsNullOrEmpty(tcRtgsseries))
                                {
                                    lcBankcharges = tcRtgsseries;
                                }
                                else if (loBankdetails.Rows.Count != 0)
                                {
                                    lcBankcharges = Convert.ToString(loBankdetails.Rows[0][CFS(1129856)]);
                                }
                                else
                                {
                                    lcBankcharges = CFS(10812);

                                }
                            }
                            else
                            {
                                DataRow loBankrow = loBankdetails.Rows.Find(bloResult[CFS(1140333)]);
                                if (loBankrow != null)
                                {
                                    lcBankcharges = Convert.ToString(loBankrow[CFS(1129856)]);
                                }
                            }

                            // When the ledger row has no account of its own, the payable account
                            // is derived. Clients are matched by client id and transfer type. With
                            // no match, or for two specific types, the account comes from
                            // pay-configuration row 0 for those two types and from row 1
                            // otherwise. A matched client supplies its own account plus the
                            // charges and limit of that account's transfer-mode row.
                            if (string.IsNullOrEmpty(Convert.ToString(bloResult[CFS(1140333)])) || string.IsNullOrWhiteSpace(Convert.ToString(bloResult[CFS(1140333)])))
                            {
                                DataRow[] laClientrows = loClients.Select(CFS(1128788) + Convert.ToString(loDt.Rows[ln][CFS(265713)]) + CFS(1128815) + Convert.ToString(loDt.Rows[ln][CFS(1140294)]) + CFS(560));

                                if (laClientrows.Length == 0 || (Convert.ToString(loDt.Rows[ln][CFS(1140294)]).Trim() == CFS(1128753) || Convert.ToString(loDt.Rows[ln][CFS(1140294)]).Trim() == CFS(1128762)))
                                {
                                    if (Convert.ToString(loDt.Rows[ln][CFS(1140294)]).Trim() == CFS(1128753) || Convert.ToString(loDt.Rows[ln][CFS(1140294)]).Trim() == CFS(1128762))
                                    {
                                        lcPayableaccount = Convert.ToString(loPayconfig.Rows[0][CFS(1128877)]);
                                        lcBankcharges = Convert.ToString(loPayconfig.Rows[0][CFS(1128896)]);
                                    }
                                    else
                                    {
                                        lcPayableaccount = Convert.ToString(loPayconfig.Rows[1][CFS(1128877)]);
                                        lcBankcharges = Convert.ToString(loPayconfig.Rows[1][CFS(1128896)]);

                                    }
                                    lnLimitamount = 200000;
                                }
                                else
                                {
                                    lcPayableaccount = Convert.ToString(laClientrows[0][CFS(1128877)]);
                                    DataRow[] laModerows = loTransfermode.Select(CFS(1128954) + Convert.ToString(laClientrows[0][CFS(1128877)]) + CFS(560));
                                    if (laModerows.Length != 0)
                                    {
                                        lcBankcharges = Convert.ToString(laModerows[0][CFS(1128896)]);
                                        lnLimitamount = Convert.ToDouble(laModerows[0][CFS(1140352)]);
                                    }
                                }
                            }
                        }

                        // If the ledger account appears in the transfer-mode file, the transfer
                        // type is forced to one fixed code, both on the risk row and for the
                        // beneficiary row.
                        string lctransferconfig = string.Empty;
                        if (bloResult != null)
                        {
                            lctransferconfig = Convert.ToString(bloResult[CFS(1140375)]);
                            for (int lnMode = 0; lnMode <= loTransfermode.Rows.Count - 1; lnMode++)
                            {
                                if (Convert.ToString(bloResult[CFS(1128877)]).Trim() == Convert.ToString(loTransfermode.Rows[lnMode][CFS(1140414)]).Trim())
                                {
                                    loDt.Rows[ln][CFS(1140255)] = CFS(1128771);
                                    lctransferconfig = CFS(1128771);
                                    break;
                                }
                            }
                        }

                        // Each kept risk row gets one beneficiary row carrying the client, the
                        // computed payout and the chosen payment details.
                        DataRow loBeneficiaryrow = loGetbeneficiaryaccount.NewRow();
                        loBeneficiaryrow[CFS(265713)] = loDt.Rows[ln][CFS(265713)];
                        loBeneficiaryrow[CFS(440066)] = loDt.Rows[ln][CFS(440066)];
                        loBeneficiaryrow[CFS(1140437)] = lnTemp;

                        // The flag column records whether the account came from the ledger row (1)
                        // or was derived from client or pay configuration (0).
                        if (bloResult != null && !string.IsNullOrEmpty(Convert.ToString(bloResult[CFS(1140333)])) && !string.IsNullOrWhiteSpace(Convert.ToString(bloResult[CFS(1140333)])))
                        {
                            loBeneficiaryrow[CFS(1129829)] = bloResult[CFS(1140333)];
                            loBeneficiaryrow[CFS(1128703)] = 1;
                        }
                        else
                        {
                            loBeneficiaryrow[CFS(1129829)] = lcPayableaccount;
                            loBeneficiaryrow[CFS(1128703)] = 0;
                        }

                        // The type is switched by amount against lnLimitamount. With the default
                        // limit of 200000, a payout of 250000 moves from the first code to the
                        // second, and 150000 moves from the second code back to the first. The
                        // forced code set from the transfer-mode file is never changed.
                        if (Convert.ToString(bloResult[CFS(1140375)]).Trim() == CFS(1128753) && lnTemp > lnLimitamount)
                        {
                            if (lctransferconfig != CFS(1128771))
                            {
                                lctransferconfig = CFS(1128762);
                            }
                        }
                        if (Convert.ToString(bloResult[CFS(1140375)]).Trim() == CFS(1128762) && lnTemp <= lnLimitamount)
                        {
                            if (lctransferconfig != CFS(1128771))
                            {
                                lctransferconfig = CFS(1128753);
                            }
                        }

                        // Fields taken from the ledger fall back to a fixed default text, or 0 for
                        // the amount, when no ledger row matched.
                        loBeneficiaryrow[CFS(1140468)] = bloResult != null ? bloResult[CFS(1140375)] : CFS(10812);
                        loBeneficiaryrow[CFS(1128726)] = lctransferconfig;
                        loBeneficiaryrow[CFS(1129856)] = lcBankcharges;
                        loBeneficiaryrow[CFS(1131042)] = lcTransfermode;
                        loBeneficiaryrow[CFS(1140495)] = bloResult != null ? bloResult[CFS(1128877)] : CFS(10812);
                        loBeneficiaryrow[CFS(1140526)] = bloResult != null ? bloResult[CFS(1130961)] : CFS(10812);
                        loBeneficiaryrow[CFS(1131017)] = bloResult != null ? bloResult[CFS(1131017)] : 0;
                        loBeneficiaryrow[CFS(1130998)] = bloResult != null ? bloResult[CFS(1130998)] : CFS(10812);
                        // The same ledger fields are also written back onto the risk row so both
                        // returned tables agree.
                        loDt.Rows[ln][CFS(1130998)] = bloResult != null ? bloResult[CFS(1130998)] : CFS(10812);
                        loDt.Rows[ln][CFS(1131017)] = bloResult != null ? bloResult[CFS(1131017)] : 0;
                        loDt.Rows[ln][CFS(1131042)] = string.IsNullOrEmpty(lcTransfermode) ? CFS(10812) : lcTransfermode;
                        loBeneficiaryrow[CFS(1140555)] = bloResult != null ? bloResult[CFS(1140555)] : CFS(10812);
                        loBeneficiaryrow[CFS(267878)] = loDt.Rows[ln][CFS(267878)];
                        loBeneficiaryrow[CFS(1140586)] = bloResult != null ? bloResult[CFS(1138754)] : CFS(10812);

                        loGetbeneficiaryaccount.Rows.Add(loBeneficiaryrow);
                    }
                    else
                        loDt.Rows[ln].Delete();
                }

                // AcceptChanges removes the deleted rows, so the returned table and the reported
                // count hold only rows with a non-zero ledger amount.
                loDt.AcceptChanges();

                // The DataSet holds three tables in this order: the risk rows, the beneficiary
                // rows and the validated bank details.
                loDs.Tables.Add(loDt);
                loDs.Tables.Add(loGetbeneficiaryaccount);
                loDs.Tables.Add(loBankdetails);

                // Intermediate tables are released here. loTrans is normally already null after
                // the commit, so its disposal does nothing.
                lcSql = null;
                loClients?.Dispose();
                loClients = null;
                loChqbook?.Dispose();
                loChqbook = null;
                loFtrcgdet?.Dispose();
                loFtrcgdet = null;
                loPayconfig?.Dispose();
                loPayconfig = null;
                loTransfermode?.Dispose();
                loTransfermode = null;
                loClientdetails?.Dispose();
                loClientdetails = null;
                loTrans?.Dispose();
                loTrans = null;
                loLdcommon.gcErrormessage = CFS(268337) + loDt.Rows.Count.ToString();
                return loDs;
            }
            catch (Exception lo)
            {
                // The method name is taken from the stack trace only when the marker pattern is
                // found after its first character. The text is read from a fixed offset past the
                // marker.
                string lcMethodName = string.Empty;
                if (Regex.IsMatch(lo.StackTrace, CFS(268344)))
                {
                    if (Regex.Match(lo.StackTrace, CFS(268344)).Index > 0)
                        lcMethodName = lo.StackTrace.Substring(lo.StackTrace.IndexOf(CFS(268355), 0) + 6);

                }
                // The message combines the exception text, this method's name and the extracted
                // caller name. It is logged with the firm number and the last SQL text that was
                // built.
                loLdcommon.gcErrormessage = CFS(268368) + lo.Message + Environment.NewLine + CFS(268415) + MethodBase.GetCurrentMethod().Name + CFS(430215) + lcMethodName;
                loLdcommon.WriteToErrorLog(CFS(1140611), lo.StackTrace, loLdcommon.gcErrormessage, tcFirmnumber, CFS(10812), lcSql);

                // The rollback runs only if the staging transaction was opened and never
                // committed.
                if (loTrans != null)
                {
                    loTrans.Rollback();
                }
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return null;
            }
            finally
            {
                // This runs after every return, successful or not, and leaves loLdcommon with no
                // adapter and no connection.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
