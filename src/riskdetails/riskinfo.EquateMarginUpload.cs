/*
 * Builds margin text files with the .CIH extension for client accounts and returns the tables
 * behind them. EquateMarginUpload validates its inputs and builds firm, periodicity and branch SQL
 * filters, with BuildInList turning '&'-separated lists into named bind parameters. It then loads
 * client rows, a funding table from MarginFundingriskfactor or RelMarginFundingriskfactor, and
 * optional ageing rows. Each funding row is tried at depths 1 to 276. Matched depths take settings
 * from a client row, a firm-level row or the sorted toPeriodicity table and become output lines,
 * with a new file for each periodicity name or IP address. Failures set loLdcommon.gcErrormessage
 * and return null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using BLL;

namespace riskdetails
{
    public partial class riskinfo : BllDisposable
    {
        /// <summary>
        /// Turns a list of values separated by '&amp;' into named Oracle bind parameters and
        /// returns the placeholder list for an SQL IN clause. Each value becomes a parameter named
        /// tcPrefix plus its index and is appended to toParameters. The caller later attaches that
        /// list to one command, so every call that shares the list needs its own prefix. Example:
        /// "'A&amp;B''C'" with prefix "firmcode" adds firmcode0 = "A" and firmcode1 = "B'C" and
        /// returns ":firmcode0,:firmcode1".
        /// </summary>
        private static string BuildInList(string tcValues, string tcPrefix, List<Oracle.ManagedDataAccess.Client.OracleParameter> toParameters)
        {
            // Trimming first means spaces outside the surrounding quotes do not stop the quotes
            // from being found.
            string lcValues = tcValues.Trim();
            // At most one single quote is stripped from each end, so "'A&B'" and "A&B" give the
            // same values.
            if (lcValues.StartsWith("'")) { lcValues = lcValues.Substring(1); }
            if (lcValues.EndsWith("'")) { lcValues = lcValues.Substring(0, lcValues.Length - 1); }
            // Only the whole string was trimmed, so spaces next to an '&' stay part of the
            // neighbouring values.
            string[] laValues = lcValues.Split('&');
            string[] laNames = new string[laValues.Length];
            for (int lnI = 0; lnI < laValues.Length; lnI++)
            {
                string lcName = tcPrefix + lnI.ToString();
                // Doubled single quotes are reduced to one because the value is bound as a
                // parameter rather than placed in the SQL text.
                toParameters.Add(new Oracle.ManagedDataAccess.Client.OracleParameter(lcName, laValues[lnI].Replace("''", "'")));
                laNames[lnI] = ":" + lcName;
            }
            return string.Join(",", laNames);
        }
        /// <summary>
        /// Returns a DataSet whose tables are, in order: the written file names, the client rows,
        /// the funding rows, the ageing rows and the skipped-client messages. On failure it returns
        /// null after setting loLdcommon.gcErrormessage. loLdcommon.gcConn must be open on entry
        /// and is disposed and set to null on every exit, so the caller needs a fresh connection
        /// before the next call. tnIpaddressfile switches files from per-periodicity to
        /// per-IP-address. tnDirectdeposit selects the short line format. The long format is
        /// written only when tcVersioncontrol is RiskBasket1 or RiskBasket2.
        /// </summary>
        public DataSet EquateMarginUpload(
             string tcVersioncontrol
            , DateTime tdTransactiondate
            , DateTime tdFopayindate
            , DateTime tdCashpayindate
            , double tnLosspercent
            , double tnProfitpercent
            , double tnHaircut
            , double tnOssalespercent
            , double tnLimitforNetmarginzero
            , double tnGrossmultiplier
            , int tnIgnoremastersetting
            , int tnRegionwisefilecreation
            , int tnClientsegactivate
            , int tnIgnoreinstitution
            , int tnClearstocks
            , int tnPanexposure
            , int tnCombinedlimit
            , int tnIgnoreinactiveclient
            , int tnIgnoreHaircut
            , int tnStock2times
            , int tnNegativeexposure
            , int tnDailyorSettlementlimit
            , int tnIgnorespan
            , int tnLasclient
            , int tnDirectdeposit
            , int tnClearbalance
            , int tnSeperateInternetfile
            , int tnIncrementalfile
            , int tnDealerfrontendcode
            , int tnNegativemargin
            , int tnAgeing
            , double tnAgeingamount
            , int tnChequebouncetimes
            , int tnIpaddressfile
            , int tnOnlyfinance
            , int tnIgnoremax
            , int tnEntirefirm
            , string tcFirmFilter
            , int tnFinancedrrestrict
            , int tnEntireexchange
            , string tcExchangeFilter
            , string tcPeriodicityselected
            , int tnBalancemargin
            , int tnProductgroup
            , string tcFilepath
            , string tcPositionfile
            , DataTable toPeriodicity, Ldcommon.ldclasslibrary loLdcommon
            , int tnClitypeusd, int tnProdtypeusd, int tnBdrcodeusd, int tnClicatusd
            , int tnChargeInterest, int tnCreditInterest, DateTime tdIntstartdate, DateTime tdIntenddate, int tnExcludefo, int tnSetoff
            , string tcExchangecode, double tnChargeabove, int tnIncludemargin
            , DateTime tdCommoditydate, string tcComFirmnumber, double tnSchemeper, int tnFinanceplusbg
            , int tnDelaypaycharges, int tnDpcharges, DateTime tdDpstartdate, DateTime tdDpenddate
            , double tnBentopoolcharge, double tnIntercharge, double tnOffmarket, DateTime tdMarketdate
                , int tnInpercentage
                , int tnBothside
                , int tnPerscriponlyonce
                , string tcDematfilter
                , int tnExcludepoa
                , LdAddon.ldclasslibrary loLdaddon, Ageing.Ageingdetails loAgeing
                , int tnLoginfirm, int tnSpanchargecode, int tnFuturerceipt
                , int tnExcludeSuspendedscrip, DateTime tdSpandate
                , int tnIgnoreprovider
                , int tnAgeingRunningbalance
                , int tnIgnorePoabenefitflag
                , int tnIgnorebounced
                , int tnTransfermodeclearance

                , int tnIgnorecusaaccount
                , int tnAboveage
                , int tnIgnorePoavaluation
                , int tnDeducttodayqty
                , DateTime tdPoadate

                , int tnIgnoreFundedstocks
                , int tnFastmethod
                , int tnIntradaymargin
                , int tnInterestNetMethod
                , int tnInterest505mtf
            )
        {


            // Declared outside the try so the catch block can log the last SQL text that was
            // built.
            string lcSql = string.Empty;
            // Collects every bind parameter produced by BuildInList for the firm and periodicity
            // filters. All of them are attached to the client query just before it is filled, the
            // only command whose text contains these placeholders.
            var laFilterparameters = new List<Oracle.ManagedDataAccess.Client.OracleParameter>();
            string lcWherecond, lcFilter, lcFirmfilter, lcEntireexchangeperiodicity, lcExinfileperiod;
            string lcExchangefilter;
            double lnNetamount, lnTimesequating, lnMultiplier, lnActdebit, lnActdebitperc;
            double lnW_exposure, lnW_curbalqty, lnW_hldqty, lnAvlmarginlimit, lnMtmloss, lnInitalmarginperc, lnW_payable, lnW_netmargin;
            double lnSblactdebit, lnCreditmoratarium, lnOldcreditmoratarium, lnMoratarium, lnNetmargin, lnMastermultiplier, lnNetbalanceperc, lnHaircutper;
            double lnAgeamount, lnFinanceloss, lnMtmlosspayinto, lnBalmargin;
            double lnDefaulfcontractsizes, lnContractsize2, lnContractsize3, lnContractsize4, lnContractsize5;
            double lnW_payblefdg, lnBalmarginamt, lnNetbalance, lnLessthanhaircut;
            // Holds the eighteen slab values read from columns cp_slab1 to cp_slab18 of a stored
            // client or firm row; they are written near the end of each long output line.
            double[] laSlab;
            string lcFilename;
            string lcPath;
            // Current depth, 1 to 276 in the main loop. It also serves as the periodicity code in
            // lotable lookups, and minus one as the row index into toPeriodicity.
            int lnW_currdepth;
            // Set to 9 below; the client query keeps only accounts whose group code, with null
            // read as 0, is at most this value.
            int lnProvidergroup;
            string lcBranchfilter;
            DataTable Mtmtable, loAgeingdata, loFundingdtaa;
            DataTable lotable; DataTable loOuttable;
            DataTable loOperatingsystemdata;
            DataSet loVar;
            // True when the firm has at least one active funding lot; it changes how the
            // finance-plus-BG branch computes W_netmargin_bf_mtm and Tag_bg.
            bool llfundinglot;

            try
            {

                // The method never opens the connection itself; it must arrive open. Returning
                // here still passes through the finally block, which disposes it.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = loLdcommon.setLabelTag(1);
                    return null;
                }


                //Check the Operating system is 64 bit or not
                if ((Environment.Is64BitOperatingSystem) && (!Environment.Is64BitProcess))
                {
                    // A 32-bit process on a 64-bit operating system is rejected before any query
                    // runs.
                    loLdcommon.gcErrormessage = loLdcommon.setLabelTag(205);
                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    return null;
                }



                // Sorting by pc_PeriodicityCode and copying the view makes row positions follow
                // code order. The depth loop relies on this when it reads toPeriodicity.Rows[depth
                // - 1]; depth 3, for example, reads the row with the third-lowest code. Because
                // the parameter is reassigned to the copy, the caller's own table keeps its row
                // order.
                toPeriodicity.DefaultView.Sort = "pc_PeriodicityCode";
                toPeriodicity = toPeriodicity.DefaultView.ToTable();

                lcWherecond = string.Empty;
                lcFilter = string.Empty;
                lcFirmfilter = string.Empty;
                lcEntireexchangeperiodicity = string.Empty;
                lcExinfileperiod = string.Empty;
                lnNetamount = 0;
                lcFilename = string.Empty;
                lnTimesequating = 0;
                lnMultiplier = 0;
                lnActdebit = 0;
                lnActdebitperc = 0;
                lnW_exposure = 0;
                lnW_curbalqty = 0;
                lnW_hldqty = 0;
                lnAvlmarginlimit = 0;
                lnMtmloss = 0;
                lnInitalmarginperc = 0;
                lnW_payable = 0;
                lnW_netmargin = 0;
                lnSblactdebit = 0;
                lnCreditmoratarium = 0;
                lnOldcreditmoratarium = 0;
                lnMoratarium = 0;
                lnNetmargin = 0;
                lnMastermultiplier = 0;
                lnNetbalanceperc = 0;
                lnHaircutper = 0;
                lnAgeamount = 0;
                lnFinanceloss = 0;
                lnMtmlosspayinto = 0;
                lnBalmargin = 0;
                lnDefaulfcontractsizes = 0;
                lnContractsize2 = 0;
                lnContractsize3 = 0;
                lnContractsize4 = 0;
                lnContractsize5 = 0;
                lnW_payblefdg = 0;
                lnBalmarginamt = 0;
                lnNetbalance = 0;
                lnLessthanhaircut = 0;
                laSlab = new double[18];
                lcExchangefilter = string.Empty;
                // Depth starts at 1 so that depth minus one is a valid index into toPeriodicity.
                lnW_currdepth = 1;

                // Builds two matching firm restrictions: lcFirmfilter for the ledger alias a, and
                // lcWherecond for the client address alias sfcladdress. A non-blank firm filter is
                // used only when tnLoginfirm is 0. Otherwise, and whenever the filter is blank,
                // both restrict to the logged-in firm in loLdcommon.gcFirmnumber.
                if (tcFirmFilter.Trim() != string.Empty)
                {
                    if (tnLoginfirm == 0)
                    {
                        // Each subquery calls BuildInList with its own prefix. The same codes are
                        // therefore bound twice under different names, firmcode0 onward and
                        // addrfirmcode0 onward, and no name enters the parameter list twice.
                        lcFirmfilter = lcFirmfilter + " and a.Firmnumber in (Select Firmnumber FROM RMIS2_Master.T_FIRMMASTER where Firmcode in (" + BuildInList(tcFirmFilter, "firmcode", laFilterparameters) + "))";
                        lcWherecond = lcWherecond + " and sfcladdress.Firmnumber in (Select Firmnumber FROM RMIS2_Master.T_FIRMMASTER where Firmcode in (" + BuildInList(tcFirmFilter, "addrfirmcode", laFilterparameters) + "))";
                    }
                    else
                    {
                        lcFirmfilter = lcFirmfilter + " and a.Firmnumber ='" + loLdcommon.gcFirmnumber + "'";
                        lcWherecond = lcWherecond + " and sfcladdress.Firmnumber ='" + loLdcommon.gcFirmnumber + "'";
                    }
                }
                else
                {
                    lcFirmfilter = lcFirmfilter + " and a.Firmnumber ='" + loLdcommon.gcFirmnumber + "'";
                    lcWherecond = lcWherecond + " and sfcladdress.Firmnumber ='" + loLdcommon.gcFirmnumber + "'";
                }

                // Selected periodicity short names become an IN list of bound parameters matched
                // through the periodicity master; with none selected, the ledger subquery has no
                // periodicity condition.
                if (!string.IsNullOrEmpty(tcPeriodicityselected))
                {
                    lcEntireexchangeperiodicity = " and sft.Periodicitycode in (Select Periodicitycode from DMS_MASTER.T_PERIODICITYMASTER where Periodicityshortname in (" + BuildInList(tcPeriodicityselected, "periodname", laFilterparameters) + "))";
                }

                // The input limits are checked after the filters are built but before any query
                // runs. Each failing check sets its message, closes the connection and returns
                // null, so the first failing check in this order decides the message.
                if (tnLosspercent < 0)
                {
                    loLdcommon.gcErrormessage = loLdcommon.setLabelTag(1508810); /* Loss cannot be negative */
                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    return null;

                }

                if (tnLimitforNetmarginzero < 0)
                {
                    loLdcommon.gcErrormessage = loLdcommon.setLabelTag(1508909); /* Net Margin multiplier cannot be negative */
                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    return null;
                }

                // The absolute value is tested, so any value from -100 to 100 inclusive passes,
                // while 150 and -150 are both rejected.
                if (Math.Abs(tnOssalespercent) > 100)
                {
                    loLdcommon.gcErrormessage = loLdcommon.setLabelTag(1509043);
                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    return null;
                }

                if (tnGrossmultiplier < 0)
                {
                    loLdcommon.gcErrormessage = loLdcommon.setLabelTag(1509150);
                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    return null;
                }
                if (tnProfitpercent < 0)
                {
                    loLdcommon.gcErrormessage = loLdcommon.setLabelTag(1509239);
                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    return null;
                }
                if (tnHaircut < 0)
                {
                    loLdcommon.gcErrormessage = loLdcommon.setLabelTag(1509342);
                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    return null;
                }

                lotable = new DataTable();
                Mtmtable = new DataTable();
                loOuttable = new DataTable();
                loFundingdtaa = new DataTable();
                loVar = new DataSet();

                // The always-false condition 1=2 returns no rows but gives Mtmtable a single text
                // column, clientipaddress. That column later receives one row per output file
                // name.
                lcSql = "Select '' as clientipaddress from dual where 1=2";
                loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSql, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(Mtmtable);

                // The same empty-result query gives loOuttable a w_clients column for messages
                // about clients skipped in the loop.
                lcSql = "Select '' as w_clients from dual where 1=2";
                loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSql, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loOuttable);

                loOperatingsystemdata = new DataTable();
                llfundinglot = false;
                // Counts the firm's active funding lots; any non-zero count sets llfundinglot.
                lcSql = "Select Count(*) as Fundinglot";
                lcSql += " from RMS_MASTER.T_FUNDINGLOT";
                lcSql += " where Inactive=0";
                lcSql = lcSql + " and Firmnumber='" + loLdcommon.gcFirmnumber + "'";
                loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSql, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loOperatingsystemdata);
                if (Convert.ToDouble(loOperatingsystemdata.Rows[0]["Fundinglot"]) != 0)
                {
                    llfundinglot = true;
                }
                // Clear drops the count row but keeps the table object, so the same table can be
                // filled again below.
                loOperatingsystemdata?.Clear();

                // Loads the firm's active lot size rows. Every output line uses the Lotsize of the
                // first row returned.
                lcSql = "Select Lotsize,Segmentcode,Rate,Basket,Basketcode,Diff1,Diff2,Diff3,Diff4 from RMS_master.t_Lotsize where INactive=0";
                lcSql = lcSql + " and Firmnumber='" + loLdcommon.gcFirmnumber + "'";
                loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSql, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loOperatingsystemdata);

                lnProvidergroup = 9;
                // lcBranchfilter stays empty for users whose branch id does not start with B, or
                // is BHO, which leaves the client query unrestricted by branch.
                lcBranchfilter = string.Empty;
                // gcBranchid must be non-empty here, since its first character is read.
                if (loLdcommon.gcBranchid.Substring(0, 1) == "B")
                {
                    if (loLdcommon.gcBranchid != "BHO")
                    {
                        // With gnSubho set, the filter is an OR over the codes in gaSubbranchho,
                        // ending at the first blank entry, which closes the parenthesis. Example:
                        // {"B1","B2",""} gives " and ( Coamaster.Branchcode='B1' or
                        // Coamaster.Branchcode='B2')". At B1 the next entry is non-blank, so " or"
                        // is added; at B2 the next entry is blank, so ")" is added and the loop
                        // breaks.
                        if (loLdcommon.gnSubho == 1)
                        {
                            lcBranchfilter = " and (";
                            for (int lnB = 0; lnB <= loLdcommon.gaSubbranchho.Length - 1; lnB++)
                            {
                                lcBranchfilter = lcBranchfilter + " Coamaster.Branchcode='" + loLdcommon.gaSubbranchho[lnB] + "'";
                                if (lnB + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                {
                                    if (loLdcommon.gaSubbranchho[lnB + 1].Trim() != string.Empty)
                                    {
                                        lcBranchfilter += " or";
                                    }
                                    else
                                    {
                                        lcBranchfilter += ")";
                                        break;
                                    }
                                }
                            }
                            // A second OR group over gaSubbranchcode is appended when any
                            // hierarchy flag is set. For each entry, the column compared is chosen
                            // by the first set flag in the else-if chain: family, subfamily,
                            // dealer, current dealer, team leader, introducer, and relationship as
                            // the fallback. The group ends the same way as the branch group, at
                            // the first blank entry.
                            if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1)
                            {
                                lcBranchfilter += " and (";
                                for (int lnC = 0; lnC <= loLdcommon.gaSubbranchcode.Length - 1; lnC++)
                                {
                                    if (loLdcommon.gnFamilyfilter == 1)
                                    {
                                        lcBranchfilter = lcBranchfilter + " Coamaster.Familycode='" + loLdcommon.gaSubbranchcode[lnC] + "'";
                                    }
                                    else if (loLdcommon.gnSubFamilyfilter == 1)
                                    {
                                        lcBranchfilter = lcBranchfilter + " Coamaster.Subfamilycode='" + loLdcommon.gaSubbranchcode[lnC] + "'";
                                    }
                                    else if (loLdcommon.gnDealerfilter == 1)
                                    {
                                        lcBranchfilter = lcBranchfilter + " Coamaster.Dealercode='" + loLdcommon.gaSubbranchcode[lnC] + "'";
                                    }
                                    else if (loLdcommon.gnCurDealerfilter == 1)
                                    {
                                        lcBranchfilter = lcBranchfilter + " Coamaster.Curdealercode='" + loLdcommon.gaSubbranchcode[lnC] + "'";
                                    }
                                    else if (loLdcommon.gnTeamleaderfilter == 1)
                                    {
                                        lcBranchfilter = lcBranchfilter + " Coamaster.Teamleadercode='" + loLdcommon.gaSubbranchcode[lnC] + "'";
                                    }
                                    else if (loLdcommon.gnIntroducerfilter == 1)
                                    {
                                        lcBranchfilter = lcBranchfilter + " Coamaster.Introducercode='" + loLdcommon.gaSubbranchcode[lnC] + "'";
                                    }
                                    else
                                    {
                                        // Reached when none of the six earlier flags is set, which
                                        // inside this block means gnRelationshipfilter is 1.
                                        lcBranchfilter = lcBranchfilter + " Coamaster.Relationshipcode='" + loLdcommon.gaSubbranchcode[lnC] + "'";
                                    }
                                    if (lnC + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchcode[lnC + 1].Trim() != string.Empty)
                                        {
                                            lcBranchfilter += " or";
                                        }
                                        else
                                        {
                                            lcBranchfilter += ")";
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Without gnSubho, a branch user sees only the single branch in
                            // gcBranchcode.
                            lcBranchfilter = " and Coamaster.Branchcode='" + loLdcommon.gcBranchcode + "'";
                        }
                    }
                }

                // The main client query joins collateral details, standing balances, the future
                // cash ledger, the chart of accounts and the client table. It substitutes
                // defaults: an Initalmargin of 0 or 100 becomes 50, a Mtmpayinto of 0 becomes 90,
                // an Exmarginfactor of 0 becomes 100, and a Moratariumgraceperiod of 0 becomes 10.
                // A Couponrate strictly between 0 and 100 becomes its complement, so 25 gives
                // round((1 - 0.25) * 100, 2) = 75; any other rate gives 0.
                lcSql = "Select LTRIM(RTRIM(UPPER(CLIENT1)),' ') AS Client_Code,SF_INSTCATEGORY,SF_LASCLIENT,NVL(pn_clientstatus,0) as cp_status,Title,Firstname,Middlename,Lastname,case when Dis.Ifsccode = '' when Dis.Ifsccode is null then sbl.Ifsccode else Dis.Ifsccode end as Ifsccode,Substr(Dis.Micrcode,1,3)||Substr(Dis.Micrcode,5,3) as Micrcode,Case when Initalmargin=0 or Initalmargin=100 Then 50 Else Initalmargin End as Initalmargin,Case when Mtmpayinto=0 Then 90 Else Mtmpayinto End as Mtmpayinto,Case when Exmarginfactor=0 Then 100 else exmarginfactor End as exmarginfactor,Case when Couponrate<100 And Couponrate>0 Then Round((1-(COUPONRATE/100))*100,2) Else 0 End as COUPONRATE,Case when Moratariumgraceperiod=0 then 10 else Moratariumgraceperiod end as Moratariumgraceperiod,Coacode,Micrcode as Cmicrcode,Accountnumber from RMS_TRANSACTION.T_SBLCOLLATERALDETAILS sbl,RMS_TRANSACTION.T_STANDINGBALANCE,RMS_TRANSACTION.T_FUTURECASHLEDGER,RMS_MASTER.T_COA coamaster,RMS_MASTER.T_CLIENT where sbl.clientcode=CLIENT1 and Sbl.Collateralcategory=1 and Sb_Segmentcode=sbl.Segmentcode and Sb_Clientcode=Client1 and Sb_Balancetypecode=Sl_Balancetype and T_coamaster.COAMASTERACCOUNT=T_FUTURECASHLEDGER.CLIENT1 and Coamaster.Firmnumber=T_FUTURECASHLEDGER.Firmnumber  and Sf_Segmentcode=Sb_Segmentcode and Coamaster.Firmnumber=T_STANDINGBALANCE.Firmnumber and Sf_Clientcode=Coamaster.COAMASTERACCOUNT and Sb_Balancetypecode='BALANCE2'";
                // Keeps only collateral of category 1 with positive quantity and value, zero
                // today-fund and pay-in amounts, a series other than 'IT', an My1003code that is
                // null, '19' or '22', and class name 'SNP'.
                lcSql += " and Sb_Firmnumber=Sf_Firmnumber and coamaster.Firmnumber=T_STANDINGBALANCE.Firmnumber and Sbl.Firmnumber=CoaMaster.Firmnumber and SBL.COLLATERALQUANTITY > 0 and SBL.COLLATERALQUANTITY*settlementprice>0 and sf_fundtodaytemp=0 and SF_PAYINAMOUNT=0 and SP_SERIES!='IT'  and (My1003code is null or My1003code='19'  or My1003code='22') and Classname='SNP'";
                // Pins the account, ledger and standing-balance rows to the logged-in firm; the
                // selectable firm filter enters only through the two exists subqueries.
                lcSql = lcSql + " and Coamaster.Firmnumber='" + loLdcommon.gcFirmnumber + "' ";
                lcSql = lcSql + " and T_FUTURECASHLEDGER.Firmnumber='" + loLdcommon.gcFirmnumber + "'";
                // lcBranchfilter either starts with " and" or is empty.
                lcSql = lcSql + " " + lcBranchfilter;
                lcSql = lcSql + " and NVL(Coamaster.Groupcode,0)<=" + lnProvidergroup.ToString() + " ";
                lcSql = lcSql + " and T_STANDINGBALANCE.Firmnumber='" + loLdcommon.gcFirmnumber + "'";
                // Standing balances are limited to the current financial year held in loLdcommon.
                lcSql = lcSql + " and T_STANDINGBALANCE.Financialyear=" + loLdcommon.gnFinancialyear.ToString();
                // The first exists subquery requires a client address row that passes the firm
                // restriction in lcWherecond.
                lcSql = lcSql + " and exists (Select 1 from RMIS2_Master.T_CLIENTADDRESS sfcladdress where sfcladdress.Clientcode=CLIENT1" + lcWherecond;
                lcSql += ")";
                // The second exists subquery requires a ledger row that passes the firm filter and
                // the optional periodicity filter. When tnIgnoreprovider is 0, it also demands,
                // from inside the subquery, that the outer account's group code is exactly 9,
                // which narrows the earlier at-most-9 condition.
                lcSql = lcSql + " and exists (Select 1 from RMS_TRANSACTION.T_FUTURECASHLEDGER a, DMS_MASTER.T_PERIODICITYMASTER sft where a.Clientcode=CLIENT1" + lcFirmfilter + lcEntireexchangeperiodicity;
                if (tnIgnoreprovider == 0)
                {
                    lcSql += " and NVL(Coamaster.Groupcode,0)=9";
                }
                lcSql += ")";
                // With IP address files, rows are ordered by IP address first, matching the
                // grouping used for the output files.
                if (tnIpaddressfile == 1)
                {
                    lcSql += " order by";
                    lcSql += " Clientipaddress,Client_Code";
                }
                else
                {
                    lcSql += " order by";
                    lcSql += " Client_Code";
                    lcSql += ",pc_PeriodicityCode";
                }
                loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSql, loLdcommon.gcConn);
                // Named binding makes Oracle match placeholders such as :firmcode0 by name rather
                // than by position. The firm-filter parameters were added before the address ones,
                // but the address placeholders come first in the SQL text, so positional binding
                // would pair the wrong values.
                loLdcommon.moDataadapter.SelectCommand.BindByName = true;
                // Every parameter gathered for the firm and periodicity filters is added to this
                // command and to no other.
                foreach (var loParameter in laFilterparameters)
                {
                    loLdcommon.moDataadapter.SelectCommand.Parameters.Add(loParameter);
                }
                loLdcommon.moDataadapter.Fill(lotable);
                // No client rows means there is nothing to equate: the message is set and the
                // working tables are disposed before returning null.
                if (lotable.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = loLdcommon.setLabelTag(1112514);
                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    loFundingdtaa?.Dispose();
                    loFundingdtaa = null;
                    loOuttable?.Dispose();
                    loOuttable = null;
                    Mtmtable?.Dispose();
                    Mtmtable = null;
                    loOperatingsystemdata?.Dispose();
                    loOperatingsystemdata = null;
                    lcSql = null;
                    return null;
                }
                // Composite key of client code and periodicity code, used by every Rows.Find in
                // the depth loop.
                lotable.PrimaryKey = new DataColumn[2] { lotable.Columns["Clientcode"], lotable.Columns["pc_PeriodicityCode"] };
                loAgeingdata = new DataTable();

                // tnIgnoremax chooses which funding routine builds the per-client funding table.
                // Both receive the same haircut, loss, profit, dates and clearing settings, and
                // both report their outcome through loLdcommon.gcErrormessage.
                if (tnIgnoremax == 1)
                {
                    loFundingdtaa = MarginFundingriskfactor("L", 0, "T_cust", tnHaircut, tdTransactiondate, tnLosspercent, tnProfitpercent, 0, 1, tdCashpayindate, tdFopayindate, "", "", false, tnIgnorespan, tnClearbalance, tnOssalespercent, tnClearstocks, tcFirmFilter, "", "", loLdcommon.gcFirmnumber, tnBalancemargin, tnProductgroup, loLdcommon, tnLoginfirm, 0, tnFuturerceipt, tnExcludeSuspendedscrip, tdSpandate, tnIgnorePoabenefitflag, tnChargeInterest, tnCreditInterest, tdIntstartdate, tdIntenddate, tnExcludefo, tnSetoff, tcExchangecode, tnChargeabove, tnIncludemargin, tnTransfermodeclearance, false, 0, 1, false, "", tnIgnorecusaaccount, tnAboveage, tnIgnorePoavaluation, tnDeducttodayqty, tdPoadate, 0, 0, tnFastmethod, tnIgnoreFundedstocks, tnIntradaymargin,1,1,1,1, tnInterestNetMethod,false, tnInterest505mtf);
                }
                else
                {
                    loFundingdtaa = RelMarginFundingriskfactor("L", 0, "T_cust", tnHaircut, tdTransactiondate, tnLosspercent, tnProfitpercent, 0, 1, tdCashpayindate, tdFopayindate, "", "", false, tnIgnorespan, tnClearbalance, tnOssalespercent, tnClearstocks, tcFirmFilter, "", "", loLdcommon.gcFirmnumber, tnBalancemargin, tnProductgroup, tnClitypeusd, tnProdtypeusd, tnBdrcodeusd, tnClicatusd, tnChargeInterest, tnCreditInterest, tdIntstartdate, tdIntenddate, tnExcludefo, tnSetoff, tcExchangecode, tnChargeabove, tnIncludemargin, tdCommoditydate, tcComFirmnumber, tnSchemeper, loLdcommon, tnDelaypaycharges, tnDpcharges, tdDpstartdate, tdDpenddate, tnBentopoolcharge, tnIntercharge, tnOffmarket, tdMarketdate, tnInpercentage, tnBothside, tnPerscriponlyonce, tcDematfilter, tnExcludepoa, 0, tnLoginfirm, false, tnSpanchargecode, tnFuturerceipt, tdSpandate, "", tnIgnorecusaaccount, tnIgnorePoabenefitflag, tnAboveage, tnDeducttodayqty, tdPoadate, tnIgnoreFundedstocks, 0, tnFastmethod, tnIntradaymargin);
                }
                // Work continues only when gcErrormessage begins with "-2". Any other prefix is
                // treated as the callee's error: its message is kept, and the tables are released
                // before returning null.
                if (loLdcommon.gcErrormessage.Substring(0, 2) != "-2")
                {
                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    loFundingdtaa?.Dispose();
                    loFundingdtaa = null;
                    loOuttable?.Dispose();
                    loOuttable = null;
                    Mtmtable?.Dispose();
                    Mtmtable = null;
                    loAgeingdata?.Dispose();
                    loAgeingdata = null;
                    loOperatingsystemdata?.Dispose();
                    loOperatingsystemdata = null;
                    return null;
                }

                // An empty funding table gets its own message, since the file-naming step below
                // reads row 0.
                if (loFundingdtaa.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = loLdcommon.setLabelTag(1564536);
                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    loFundingdtaa?.Dispose();
                    loFundingdtaa = null;
                    loOuttable?.Dispose();
                    loOuttable = null;
                    Mtmtable?.Dispose();
                    Mtmtable = null;
                    loAgeingdata?.Dispose();
                    loAgeingdata = null;
                    loOperatingsystemdata?.Dispose();
                    loOperatingsystemdata = null;
                    return null;
                }


                // Ageing is loaded only when tnAgeing is non-zero. The where-clause switch is 0
                // for the entire firm and 1 otherwise, and the method code is 4 for
                // running-balance ageing and 2 otherwise. Running-balance ageing calls
                // Ageingacrossyear with the market and transaction dates; otherwise
                // Debtcredanalysis is called.
                if (tnAgeing != 0)
                {
                    lcWherecond = "";
                    int Lwhereclause = (tnEntirefirm == 1) ? 0 : 1;
                    double Limit = 0;
                    int lnAgeingmethod = 2;
                    string LclientledgerdataHeading = string.Empty;
                    string LclientfundingdataHeading = string.Empty;
                    string LcError = string.Empty;
                    lnAgeingmethod = (tnAgeingRunningbalance == 1) ? 4 : 2;

                    if (tnAgeingRunningbalance == 0)
                    {
                        loAgeingdata = loAgeing.Debtcredanalysis(0, tdCashpayindate, "", tnAgeing, 0, 0, "N", lnAgeingmethod, Limit, "L", Lwhereclause, "", lcWherecond, 0, 0, 0, tcFirmFilter, loLdcommon, out LcError);
                    }
                    else
                    {
                        loAgeingdata = loAgeing.Ageingacrossyear(0, tdCashpayindate, "", tnAgeing, 0, 0, "N", lnAgeingmethod, Limit, "L", Lwhereclause, "", lcWherecond, 0, 0, 0, tdMarketdate, tdTransactiondate,
                            tcFirmFilter,
                            loLdcommon, 0, 0, 0, 0, 0, 0, 0, tnIgnorebounced, 0, 0, 0, 0, out LclientledgerdataHeading, out LclientfundingdataHeading, 0, 0, "", 0, out LcError,
                            0, tnTransfermodeclearance, 1, 1, 1, 1, 1);
                    }
                    // Same "-2" success test as after the funding call.
                    if (loLdcommon.gcErrormessage.Substring(0, 2) != "-2")
                    {
                        if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                        loFundingdtaa?.Dispose();
                        loFundingdtaa = null;
                        loOuttable?.Dispose();
                        loOuttable = null;
                        Mtmtable?.Dispose();
                        Mtmtable = null;
                        loAgeingdata?.Dispose();
                        loAgeingdata = null;
                        loOperatingsystemdata?.Dispose();
                        loOperatingsystemdata = null;
                        return null;
                    }
                    // Keyed by client code alone, for the single lookup per depth that may zero a
                    // client's margins.
                    loAgeingdata.PrimaryKey = new DataColumn[1] { loAgeingdata.Columns["Clientcode"] };
                }
                StreamWriter lobjStreamWriter = null;
                string lcDefaultexportpath;

                // A blank export path falls back to the system temporary path.
                if (tcFilepath.Trim() == "")
                { lcDefaultexportpath = Path.GetTempPath(); }
                else { lcDefaultexportpath = tcFilepath.Trim(); }
                // A missing folder is created. If creation throws, the error is logged under the
                // label SaveEntireRisk and null is returned.
                if (!Directory.Exists(lcDefaultexportpath))
                {
                    try
                    {
                        DirectoryInfo loDirectoryinfo = Directory.CreateDirectory(lcDefaultexportpath);

                    }
                    catch (Exception Loex)
                    {
                        loLdcommon.gcErrormessage = "Given directory path does not exist." + lcDefaultexportpath + " does not exist.";
                        loLdcommon.WriteToErrorLog("SaveEntireRisk", Loex.StackTrace, loLdcommon.gcErrormessage, "", "", lcSql);
                        if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                        return null;
                    }
                }

                // Sorting groups rows by periodicity name, or by IP address with exposure type
                // descending and then client code, so each output file's rows are contiguous. The
                // loop opens a new writer whenever the group value changes, and StreamWriter(path)
                // overwrites an existing file. A group split into two runs would therefore lose
                // its first part.
                if (tnIpaddressfile == 0)
                { loFundingdtaa.DefaultView.Sort = "Periodicityshortname"; }
                else
                {
                    loFundingdtaa.DefaultView.Sort = "Clientipaddress,Exposuretype desc,Clientcode";
                }

                // Copying the sorted view makes Rows[index] follow that sort order.
                loFundingdtaa = loFundingdtaa.DefaultView.ToTable();


                // Gives the sorted periodicity copy a composite key; the loop below still reads it
                // by position.
                toPeriodicity.PrimaryKey = new DataColumn[2] { toPeriodicity.Columns["Clientcode"], toPeriodicity.Columns["pc_PeriodicityCode"] };

                // Divisor applied to W_actdebit when a client's net amount is positive.
                double Inmultiplier = tnGrossmultiplier;

                string lcOldperiod;
                string lcOldfilepath;

                // The first file is named from row 0, using the run's local date. In periodicity
                // mode the name is <yyMMdd>_<periodicity>.CIH; in IP mode it is
                // IR_<yyMMdd>_<IP>.CIH. Both old-group variables are set in either mode, so the
                // change test below works whichever mode is active.
                if (tnIpaddressfile == 0)
                {

                    lcOldperiod = Convert.ToString(loFundingdtaa.Rows[0]["Periodicityshortname"]);
                    lcOldfilepath = Convert.ToString(loFundingdtaa.Rows[0]["clientipaddress"]);
                    lcFilename = string.Empty;

                    lcPath = DateTime.Now.ToString("yyMMdd") + "_" + lcOldperiod.Trim() + ".CIH";
                    // Folder and name are joined with a literal "//". Each opened file name is
                    // added to Mtmtable, so its row count equals the number of files written and
                    // is reported at the end.
                    lcFilename = lcDefaultexportpath + "//" + lcPath;
                    DataRow loNewrow = Mtmtable.NewRow();
                    loNewrow["clientipaddress"] = lcFilename;
                    Mtmtable.Rows.Add(loNewrow);
                }
                else
                {
                    lcOldperiod = Convert.ToString(loFundingdtaa.Rows[0]["Periodicityshortname"]);
                    lcOldfilepath = Convert.ToString(loFundingdtaa.Rows[0]["clientipaddress"]);
                    lcFilename = string.Empty;

                    lcPath = "IR_" + DateTime.Now.ToString("yyMMdd") + "_" + lcOldfilepath.Trim() + ".CIH";
                    lcFilename = lcDefaultexportpath + "//" + lcPath;
                    DataRow loNewrow = Mtmtable.NewRow();
                    loNewrow["clientipaddress"] = lcFilename;
                    Mtmtable.Rows.Add(loNewrow);
                }

                // Opening the writer truncates any existing file of this name.
                lobjStreamWriter = new StreamWriter(lcFilename);

                // Processes every funding row in sort order; each row can write up to 276 lines,
                // one per matching depth.
                for (int lnJ = 0; lnJ <= loFundingdtaa.Rows.Count - 1; lnJ++)
                {
                    // W_netmargin_bf_mtm starts as the plain net margin when the haircut is
                    // ignored, and as W_dcnetmargin otherwise. Later blocks may overwrite it
                    // before it becomes lnNetamount.
                    if (tnIgnoreHaircut == 1)
                    {
                        loFundingdtaa.Rows[lnJ]["W_netmargin_bf_mtm"] = loFundingdtaa.Rows[lnJ]["w_netmargin"];
                    }
                    else
                    {
                        loFundingdtaa.Rows[lnJ]["W_netmargin_bf_mtm"] = loFundingdtaa.Rows[lnJ]["W_dcnetmargin"];
                    }
                    // A change of periodicity name in periodicity mode, or of IP address in IP
                    // mode, closes the current file, opens the next and records its name in
                    // Mtmtable.
                    if ((lcOldperiod != Convert.ToString(loFundingdtaa.Rows[lnJ]["Periodicityshortname"]) && (tnIpaddressfile == 0)) || (lcOldfilepath != Convert.ToString(loFundingdtaa.Rows[lnJ]["clientipaddress"]) && (tnIpaddressfile == 1)))
                    {
                        // The previous writer is closed before the group values and writer are
                        // replaced, so its buffered lines reach disk.
                        lobjStreamWriter.Close();
                        lcOldperiod = Convert.ToString(loFundingdtaa.Rows[lnJ]["Periodicityshortname"]);
                        lcOldfilepath = Convert.ToString(loFundingdtaa.Rows[lnJ]["clientipaddress"]);
                        if (tnIpaddressfile == 0)
                        {
                            lcPath = DateTime.Now.ToString("yyMMdd") + "_" + lcOldperiod.Trim() + ".CIH";
                            lcFilename = lcDefaultexportpath + "//" + lcPath;
                            DataRow loNewrow = Mtmtable.NewRow();
                            loNewrow["clientipaddress"] = lcFilename;
                            Mtmtable.Rows.Add(loNewrow);
                        }
                        else
                        {
                            lcPath = "IR_" + DateTime.Now.ToString("yyMMdd") + "_" + lcOldfilepath.Trim() + ".CIH";
                            lcFilename = lcDefaultexportpath + "//" + lcPath;
                            DataRow loNewrow = Mtmtable.NewRow();
                            loNewrow["clientipaddress"] = lcFilename;
                            Mtmtable.Rows.Add(loNewrow);
                        }
                        lobjStreamWriter = new StreamWriter(lcFilename);
                    }
                    // With tnStock2times set, let S = W_netmargin - w_ossales. If S >= 0,
                    // W_netmargin_2times is W_netmargin_bf_mtm less three charges: W_finalccvalue,
                    // w_mtmloss and w_intercharge when tnHaircut is 0, otherwise W_cashpart,
                    // W_npocharge and w_ebpcharge. If S is negative but |S| is below w_intercharge
                    // + w_mtmloss + W_finalccvalue, |S| is added back. Example: W_netmargin 100
                    // and w_ossales 150 give S = -50, and charges totalling 60 exceed 50.
                    // Otherwise the field is unchanged.
                    if (tnStock2times == 1)
                    {
                        if (Convert.ToDouble(loFundingdtaa.Rows[lnJ]["W_netmargin"]) + (Convert.ToDouble(loFundingdtaa.Rows[lnJ]["w_ossales"]) * (-1)) >= 0)
                        {
                            if (tnHaircut == 0)
                            {
                                loFundingdtaa.Rows[lnJ]["W_netmargin_2times"] = (Convert.ToDouble(loFundingdtaa.Rows[lnJ]["W_netmargin_bf_mtm"])) - (Convert.ToDouble(loFundingdtaa.Rows[lnJ]["W_finalccvalue"])) - (Convert.ToDouble(loFundingdtaa.Rows[lnJ]["w_mtmloss"])) - (Convert.ToDouble(loFundingdtaa.Rows[lnJ]["w_intercharge"]));
                            }
                            else
                            {
                                loFundingdtaa.Rows[lnJ]["W_netmargin_2times"] = (Convert.ToDouble(loFundingdtaa.Rows[lnJ]["W_netmargin_bf_mtm"])) - (Convert.ToDouble(loFundingdtaa.Rows[lnJ]["W_cashpart"])) - (Convert.ToDouble(loFundingdtaa.Rows[lnJ]["W_npocharge"])) - (Convert.ToDouble(loFundingdtaa.Rows[lnJ]["w_ebpcharge"]));
                            }
                            // FIN2TIMES joins the W_auto_sq trail, which collects a tag from each
                            // rule that adjusted the row.
                            loFundingdtaa.Rows[lnJ]["W_auto_sq"] = Convert.ToString(loFundingdtaa.Rows[lnJ]["W_auto_sq"]).Trim() + " FIN2TIMES ";
                        }
                        else if (Math.Abs(Convert.ToDouble(loFundingdtaa.Rows[lnJ]["W_netmargin"]) + (Convert.ToDouble(loFundingdtaa.Rows[lnJ]["w_ossales"]) * (-1))) < Convert.ToDouble(loFundingdtaa.Rows[lnJ]["w_intercharge"]) + Convert.ToDouble(loFundingdtaa.Rows[lnJ]["w_mtmloss"]) + Convert.ToDouble(loFundingdtaa.Rows[lnJ]["W_finalccvalue"]))
                        {
                            if (tnHaircut == 0)
                            {

                                loFundingdtaa.Rows[lnJ]["W_netmargin_2times"] = (Convert.ToDouble(loFundingdtaa.Rows[lnJ]["W_netmargin_bf_mtm"])) - (Convert.ToDouble(loFundingdtaa.Rows[lnJ]["W_finalccvalue"])) - (Convert.ToDouble(loFundingdtaa.Rows[lnJ]["w_mtmloss"])) - (Convert.ToDouble(loFundingdtaa.Rows[lnJ]["w_intercharge"])) + Math.Abs(Convert.ToDouble(loFundingdtaa.Rows[lnJ]["W_netmargin"]) + (Convert.ToDouble(loFundingdtaa.Rows[lnJ]["w_ossales"]) * (-1)));
                            }
                            else
                            {
                                loFundingdtaa.Rows[lnJ]["W_netmargin_2times"] = (Convert.ToDouble(loFundingdtaa.Rows[lnJ]["W_netmargin_bf_mtm"])) - (Convert.ToDouble(loFundingdtaa.Rows[lnJ]["W_cashpart"])) - (Convert.ToDouble(loFundingdtaa.Rows[lnJ]["W_npocharge"])) - (Convert.ToDouble(loFundingdtaa.Rows[lnJ]["w_ebpcharge"])) + Math.Abs(Convert.ToDouble(loFundingdtaa.Rows[lnJ]["W_netmargin"]) + (Convert.ToDouble(loFundingdtaa.Rows[lnJ]["w_ossales"]) * (-1)));
                            }
                            loFundingdtaa.Rows[lnJ]["W_auto_sq"] = Convert.ToString(loFundingdtaa.Rows[lnJ]["W_auto_sq"]).Trim() + " FIN2TIMES ";
                        }
                    }
                    // Finance-plus-BG recomputes W_netmargin_bf_mtm as the negated net margin
                    // after removing sales and, depending on the case, other amounts. W_cur_prmg
                    // always becomes -(W_netmargin - w_ossales). A span bypass (W_diffcode 1 or
                    // status BYPSPAN) removes only sales: W_netmargin 500 and w_ossales 200 give
                    // -300, with Tag_bg 0. A W_finaldiffcode of 1 also removes W_auto_fosall and
                    // stores it in Tag_bg.
                    if (tnFinanceplusbg == 1)
                    {
                        if (Convert.ToInt16(loFundingdtaa.Rows[lnJ]["W_diffcode"]) == 1 || Convert.ToString(loFundingdtaa.Rows[lnJ]["W_spanstatus"]).Trim() == "BYPSPAN")
                        {
                            loFundingdtaa.Rows[lnJ]["W_netmargin_bf_mtm"] = (Convert.ToDouble(loFundingdtaa.Rows[lnJ]["W_netmargin"]) - Convert.ToDouble(loFundingdtaa.Rows[lnJ]["w_ossales"])) * (-1);
                            loFundingdtaa.Rows[lnJ]["W_cur_prmg"] = (Convert.ToDouble(loFundingdtaa.Rows[lnJ]["W_netmargin"]) - Convert.ToDouble(loFundingdtaa.Rows[lnJ]["w_ossales"])) * (-1);
                            loFundingdtaa.Rows[lnJ]["Tag_bg"] = 0;
                            loFundingdtaa.Rows[lnJ]["W_auto_sq"] = Convert.ToString(loFundingdtaa.Rows[lnJ]["W_auto_sq"]).Trim() + " SPANBYP ";
                        }
                        else if (Convert.ToInt16(loFundingdtaa.Rows[lnJ]["W_finaldiffcode"]) == 1)
                        {
                            loFundingdtaa.Rows[lnJ]["W_netmargin_bf_mtm"] = ((Convert.ToDouble(loFundingdtaa.Rows[lnJ]["W_netmargin"]) - Convert.ToDouble(loFundingdtaa.Rows[lnJ]["W_auto_fosall"]) - Convert.ToDouble(loFundingdtaa.Rows[lnJ]["w_ossales"])) * (-1));
                            loFundingdtaa.Rows[lnJ]["W_cur_prmg"] = ((Convert.ToDouble(loFundingdtaa.Rows[lnJ]["W_netmargin"]) - Convert.ToDouble(loFundingdtaa.Rows[lnJ]["w_ossales"])) * (-1));
                            loFundingdtaa.Rows[lnJ]["Tag_bg"] = Convert.ToDouble(loFundingdtaa.Rows[lnJ]["W_auto_fosall"]);
                            loFundingdtaa.Rows[lnJ]["W_auto_sq"] = Convert.ToString(loFundingdtaa.Rows[lnJ]["W_auto_sq"]).Trim() + " FINALDIFF ";
                        }
                        else
                        {
                            // Otherwise W_diffamount4 and W_diffamount5 are removed, and without
                            // active funding lots W_auto_fosall is removed as well. Tag_bg records
                            // the removed amounts, with W_auto_fosall counted negatively.
                            if (llfundinglot)
                            {
                                loFundingdtaa.Rows[lnJ]["W_netmargin_bf_mtm"] = ((Convert.ToDouble(loFundingdtaa.Rows[lnJ]["W_netmargin"]) - Convert.ToDouble(loFundingdtaa.Rows[lnJ]["W_diffamount4"])
                                    - Convert.ToDouble(loFundingdtaa.Rows[lnJ]["W_diffamount5"]) - Convert.ToDouble(loFundingdtaa.Rows[lnJ]["w_ossales"])) * (-1));
                                loFundingdtaa.Rows[lnJ]["W_cur_prmg"] = ((Convert.ToDouble(loFundingdtaa.Rows[lnJ]["W_netmargin"]) - Convert.ToDouble(loFundingdtaa.Rows[lnJ]["w_ossales"])) * (-1));
                                loFundingdtaa.Rows[lnJ]["Tag_bg"] = Convert.ToDouble(loFundingdtaa.Rows[lnJ]["W_diffamount4"]) + Convert.ToDouble(loFundingdtaa.Rows[lnJ]["W_diffamount5"]);
                            }
                            else
                            {
                                loFundingdtaa.Rows[lnJ]["W_netmargin_bf_mtm"] = ((Convert.ToDouble(loFundingdtaa.Rows[lnJ]["W_netmargin"]) - Convert.ToDouble(loFundingdtaa.Rows[lnJ]["W_auto_fosall"])
                                    - Convert.ToDouble(loFundingdtaa.Rows[lnJ]["W_diffamount4"]) - Convert.ToDouble(loFundingdtaa.Rows[lnJ]["W_diffamount5"])
                                    - Convert.ToDouble(loFundingdtaa.Rows[lnJ]["w_ossales"])) * (-1));
                                loFundingdtaa.Rows[lnJ]["W_cur_prmg"] = ((Convert.ToDouble(loFundingdtaa.Rows[lnJ]["W_netmargin"]) - Convert.ToDouble(loFundingdtaa.Rows[lnJ]["w_ossales"])) * (-1));
                                loFundingdtaa.Rows[lnJ]["Tag_bg"] = (-1) * Convert.ToDouble(loFundingdtaa.Rows[lnJ]["W_auto_fosall"]) + Convert.ToDouble(loFundingdtaa.Rows[lnJ]["W_diffamount4"])
                                                        + Convert.ToDouble(loFundingdtaa.Rows[lnJ]["W_diffamount5"]);
                            }
                            loFundingdtaa.Rows[lnJ]["W_auto_sq"] = Convert.ToString(loFundingdtaa.Rows[lnJ]["W_auto_sq"]).Trim() + " FUNDLOT ";
                        }
                        // Non-zero results with a magnitude under 1 are pushed to 1 or -1,
                        // together with W_cur_prmg, so 0.4 becomes 1 and -0.3 becomes -1. Exactly
                        // 0 is left as it is.
                        if (Convert.ToDouble(loFundingdtaa.Rows[lnJ]["W_netmargin_bf_mtm"]) > 0)
                        {
                            if ((Convert.ToDouble(loFundingdtaa.Rows[lnJ]["W_netmargin_bf_mtm"]) < 1))
                            {
                                loFundingdtaa.Rows[lnJ]["W_netmargin_bf_mtm"] = 1;
                                loFundingdtaa.Rows[lnJ]["W_cur_prmg"] = 1;
                            }
                        }
                        if (Convert.ToDouble(loFundingdtaa.Rows[lnJ]["W_netmargin_bf_mtm"]) < 0)
                        {
                            if ((Convert.ToDouble(loFundingdtaa.Rows[lnJ]["W_netmargin_bf_mtm"]) > -1))
                            {
                                loFundingdtaa.Rows[lnJ]["W_netmargin_bf_mtm"] = -1;
                                loFundingdtaa.Rows[lnJ]["W_cur_prmg"] = -1;
                            }
                        }
                    }

                    // A non-zero tnFinancedrrestrict acts as a threshold. A net margin at or above
                    // it freezes the row (W_frozen = 1) and adds "FDT : " plus the threshold to
                    // the tag trail. With a threshold of 5000, a net margin of 5000 is frozen and
                    // 4999 is not.
                    if (tnFinancedrrestrict != 0)
                    {
                        if (Convert.ToDouble(loFundingdtaa.Rows[lnJ]["W_netmargin"]) >= tnFinancedrrestrict)
                        {
                            loFundingdtaa.Rows[lnJ]["W_frozen"] = 1;
                            loFundingdtaa.Rows[lnJ]["W_auto_sq"] = Convert.ToString(loFundingdtaa.Rows[lnJ]["W_auto_sq"]).Trim() + "FDT : " + tnFinancedrrestrict.ToString() + " ";
                        }
                    }

                    // lnNetamount drives every depth for this row, and tnOnlyfinance replaces it
                    // with the negated W_netmargin, bypassing the adjustments above. Changes made
                    // to it inside the depth loop carry into later depths of the same row.
                    lnNetamount = Convert.ToDouble(loFundingdtaa.Rows[lnJ]["W_netmargin_bf_mtm"]);
                    if (tnOnlyfinance == 1)
                    {
                        lnNetamount = (Convert.ToDouble(loFundingdtaa.Rows[lnJ]["W_netmargin"]) * (-1));
                    }

                    // Lets the cheque-bounce check run only at the first matching depth of each
                    // funding row.
                    bool llgross = true;
                    // Tries each depth from 1 to 276; a depth counts only if lotable holds a row
                    // for this client with that periodicity code.
                    for (int lnK = 0; lnK < 276; lnK++)
                    {
                        lnW_currdepth = lnK + 1;

                        var loTemprowmtm = lotable.Rows.Find(new object[2] { loFundingdtaa.Rows[lnJ]["Clientcode"], lnW_currdepth });
                        if (loTemprowmtm != null)
                        {
                            // Only provider group 9 accounts are processed, unless
                            // tnIgnoreprovider is 1.
                            if ((Convert.ToInt16(loTemprowmtm["W_groupcode"]) == 9) || tnIgnoreprovider == 1)
                            {
                                // Small negative amounts are replaced: when |lnNetamount| is at
                                // most ca_lessthaneqmarginamt, it becomes ca_lessthaneqmarginperc.
                                // llLessthan then stops the positive check from replacing it again
                                // in the same pass. Example: -200 with a limit of 500 and a
                                // percentage of 10 becomes 10.
                                bool llLessthan = false;
                                if (lnNetamount < 0)
                                {
                                    if ((Math.Abs(lnNetamount) <= Convert.ToDouble(loTemprowmtm["ca_lessthaneqmarginamt"])))
                                    {
                                        lnNetamount = Convert.ToDouble(loTemprowmtm["ca_lessthaneqmarginperc"]);
                                        loFundingdtaa.Rows[lnJ]["W_auto_sq"] = Convert.ToString(loFundingdtaa.Rows[lnJ]["W_auto_sq"]).Trim() + "  LESSTHAN>";
                                        llLessthan = true;
                                    }
                                }
                                // Likewise, a positive amount at or below ca_greaterthanamt
                                // becomes ca_greaterthanperc; both cases add the same LESSTHAN>
                                // tag.
                                if (!llLessthan && lnNetamount > 0)
                                {
                                    if ((lnNetamount <= Convert.ToDouble(loTemprowmtm["ca_greaterthanamt"])))
                                    {
                                        lnNetamount = Convert.ToDouble(loTemprowmtm["ca_greaterthanperc"]);
                                        loFundingdtaa.Rows[lnJ]["W_auto_sq"] = Convert.ToString(loFundingdtaa.Rows[lnJ]["W_auto_sq"]).Trim() + "  LESSTHAN>";
                                    }
                                }


                                // A funding row with no periodicity name and no account number
                                // adds "<firm>-<client> Already taken" to loOuttable for each
                                // matching depth, and that depth is skipped.
                                if (Convert.ToString(loFundingdtaa.Rows[lnJ]["Periodicityshortname"]) == string.Empty)
                                { if (Convert.ToString(loFundingdtaa.Rows[lnJ]["W_accountnumber"]) == string.Empty) { var loNewrow = loOuttable.NewRow(); loNewrow["w_clients"] = Convert.ToString(loFundingdtaa.Rows[lnJ]["w_firmnumber"]) + "-" + Convert.ToString(loFundingdtaa.Rows[lnJ]["Clientcode"]) + " Already taken"; loOuttable.Rows.Add(loNewrow); continue; } }
                                // The depth's toPeriodicity row, at index depth - 1, supplies
                                // pc_TimesEquating, which decides below whether any line is
                                // produced.
                                lnTimesequating = Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["pc_TimesEquating"]);
                                // llTrue starts true and is cleared by any exclusion rule; a
                                // cleared flag means no line for this depth.
                                bool llTrue = true;
                                var loTemprow = lotable.Rows.Find(new object[2] { loFundingdtaa.Rows[lnJ]["Clientcode"], lnW_currdepth });
                                if (loTemprow != null)
                                {
                                    // A tnChequebouncetimes of -1 turns the bounce rule off.
                                    // Otherwise, at the first matching depth only, a client with
                                    // at least that many defaulted cheques has W_ExAmt2 taken off
                                    // lnNetamount, and later depths use the reduced value. llgross
                                    // is cleared whether or not the deduction happened.
                                    if (tnChequebouncetimes != -1)
                                    {
                                        if (llgross)
                                        {
                                            if ((Convert.ToInt32(loTemprow["W_cheque_default_cnt"]) >= tnChequebouncetimes))
                                            {
                                                lnNetamount = lnNetamount - (Convert.ToDouble(loFundingdtaa.Rows[lnJ]["W_ExAmt2"]));
                                                loFundingdtaa.Rows[lnJ]["W_auto_sq"] = Convert.ToString(loFundingdtaa.Rows[lnJ]["W_auto_sq"]).Trim() + "  BOUNCE ";

                                            }
                                            llgross = false;
                                        }
                                    }
                                    // The exclusions are: institution, mutual-fund or insurance
                                    // fields equal to INS2000 when tnIgnoreinstitution is set; a
                                    // CL_ACTIVE of "1" when tnIgnoreinactiveclient is set; an
                                    // SF_LASCLIENT of "1" when tnLasclient is set; and any group
                                    // code other than 9 unless providers are ignored.
                                    if (tnIgnoreinstitution == 1)
                                    {
                                        if ((Convert.ToString(loTemprow["SF_ins_institution"]) == "INS2000") || (Convert.ToString(loTemprow["SF_ins_mutual"]) == "INS2000") || (Convert.ToString(loTemprow["SF_ins_insurance"]) == "INS2000"))
                                        {
                                            llTrue = false;
                                        }
                                    }
                                    if (tnIgnoreinactiveclient == 1)
                                    {
                                        if (Convert.ToString(loTemprow["CL_ACTIVE"]) == "1")
                                        {
                                            llTrue = false;
                                        }
                                    }
                                    if (tnLasclient == 1)
                                    {
                                        if (Convert.ToString(loTemprow["SF_LASCLIENT"]) == "1")
                                        {
                                            llTrue = false;
                                        }
                                    }
                                    if (Convert.ToInt32(loTemprow["W_groupcode"]) != 9 && tnIgnoreprovider != 1)
                                    {
                                        llTrue = false;
                                    }
                                }

                                // Only depths whose periodicity row has a pc_TimesEquating of
                                // exactly 1, and whose client passed the exclusions, reach the
                                // calculation and output.
                                if (lnTimesequating == 1)
                                {
                                    if (llTrue == true)
                                    {
                                        // When tnIgnoremastersetting is 0, a client row with
                                        // cp_initalmarginflag 1 supplies its own stored settings.
                                        // Otherwise the depth's toPeriodicity row supplies them,
                                        // and they are written back onto the client row, so the
                                        // returned lotable shows the values actually used.
                                        DataRow loLottemprow = lotable.Rows.Find(new object[] { loFundingdtaa.Rows[lnJ]["Clientcode"], lnW_currdepth });
                                        if (loLottemprow != null && tnIgnoremastersetting == 0)
                                        {
                                            if (Convert.ToInt32(loLottemprow["cp_initalmarginflag"]) == 1)
                                            {
                                                lnW_exposure = Convert.ToDouble(loLottemprow["exposure"]);
                                                lnW_curbalqty = Convert.ToDouble(loLottemprow["curbalqty"]);
                                                lnW_hldqty = Convert.ToDouble(loLottemprow["hldqty"]);
                                                lnAvlmarginlimit = Convert.ToDouble(loLottemprow["cp_initalmarginlimit"]);
                                                lnMtmloss = Convert.ToDouble(loLottemprow["cp_mtmloss"]);
                                                lnInitalmarginperc = Convert.ToDouble(loLottemprow["cp_initalmarginperc"]);
                                                lnW_payable = Convert.ToDouble(loLottemprow["Payable"]);
                                                lnW_netmargin = ((lnNetamount > 0) ? lnNetamount : 0) * lnW_exposure;
                                                lnW_netmargin = Math.Round(((lnW_netmargin < 0) ? 0 : lnW_netmargin), 0);
                                                lnSblactdebit = Convert.ToDouble(loLottemprow["cp_sblactdebit"]);
                                                lnCreditmoratarium = Convert.ToDouble(loLottemprow["cp_cmexemptionamt"]);
                                                lnOldcreditmoratarium = Convert.ToDouble(loLottemprow["ex_curbalcmamount"]);
                                                lnMoratarium = Convert.ToDouble(loLottemprow["Moratarium"]);
                                                lnNetmargin = Convert.ToDouble(loLottemprow["cp_netmargin"]);
                                                lnMastermultiplier = Convert.ToDouble(loLottemprow["cp_multiplier"]);
                                                lnNetbalanceperc = Convert.ToDouble(loLottemprow["cp_netbalance"]);
                                                lnHaircutper = Convert.ToDouble(loLottemprow["haircutperc"]);
                                                lnAgeamount = Convert.ToDouble(loLottemprow["cp_ageamount"]);
                                                lnFinanceloss = Convert.ToDouble(loLottemprow["cp_financeloss"]);
                                                lnMtmlosspayinto = Convert.ToDouble(loLottemprow["cp_mtmlosspayinto"]);
                                                lnActdebitperc = Math.Round(Convert.ToDouble(loLottemprow["cp_actdebitperc"]), 2);
                                                lcExchangefilter = Convert.ToString(loLottemprow["Exchange"]);
                                                // The eighteen slab values are read only from a
                                                // stored client or firm row.
                                                for (int lnS = 0; lnS < laSlab.Length; lnS++)
                                                {
                                                    laSlab[lnS] = Convert.ToDouble(loLottemprow["cp_slab" + (lnS + 1).ToString()]);
                                                }
                                                lnDefaulfcontractsizes = Convert.ToDouble(loLottemprow["cp_contractsize1"]);
                                                lnContractsize2 = Convert.ToDouble(loLottemprow["cp_contractsize2"]);
                                                lnContractsize3 = Convert.ToDouble(loLottemprow["cp_contractsize3"]);
                                                lnContractsize4 = Convert.ToDouble(loLottemprow["cp_contractsize4"]);
                                                lnContractsize5 = Convert.ToDouble(loLottemprow["cp_contractsize5"]);
                                                // The periodicity text written near the end of the
                                                // line is upper-cased from the stored row; the
                                                // toPeriodicity paths write it as empty.
                                                lcExinfileperiod = Convert.ToString(loLottemprow["cp_periodicity"]).ToUpperInvariant();
                                                lnBalmargin = Convert.ToDouble(loLottemprow["cp_initalmarginfixed"]);
                                            }
                                            else
                                            {
                                                lnW_exposure = Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["pc_Exposure"]);
                                                lnW_curbalqty = Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["pc_clbalqtyTimes"]);
                                                lnW_hldqty = Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["hldqty"]);
                                                lnAvlmarginlimit = Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["cp_initalmarginlimit"]);
                                                lnMtmloss = Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["pc_mtmloss"]);
                                                lnInitalmarginperc = Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["pc_initalmarginperc"]);
                                                lnW_payable = Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["pc_payabletmultiplier"]);
                                                lnW_netmargin = ((lnNetamount > 0) ? lnNetamount : 0) * lnW_exposure;
                                                lnW_netmargin = Math.Round(((lnW_netmargin < 0) ? 0 : lnW_netmargin), 0);
                                                lnSblactdebit = Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["pc_sblactdebit"]);
                                                lnCreditmoratarium = Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["pc_CreditmoratariumPerc"]);
                                                lnOldcreditmoratarium = Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["pc_OldCreditmoratariumPerc"]);
                                                lnMoratarium = Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["Moratarium"]);
                                                lnNetmargin = Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["cp_netmargin"]);
                                                // The master multiplier is forced to 0 for a client
                                                // whose SF_INSTCATEGORY is INS2000 and whose group
                                                // code is 9; other clients take cp_multiplier from
                                                // the periodicity row.
                                                lnMastermultiplier = ((Convert.ToString(loTemprow["SF_INSTCATEGORY"]) == "INS2000") && Convert.ToInt32(loTemprow["W_groupcode"]) == 9) ? 0 : Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["cp_multiplier"]);
                                                lnNetbalanceperc = Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["cp_netbalance"]);
                                                lnHaircutper = Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["haircutperc"]);
                                                lnAgeamount = Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["cp_ageamount"]);
                                                lnFinanceloss = Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["cp_financeloss"]);
                                                lnMtmlosspayinto = Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["cp_mtmlosspayinto"]);
                                                lnDefaulfcontractsizes = Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["cp_contractsize1"]);
                                                lnContractsize2 = Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["cp_contractsize2"]);
                                                lnContractsize3 = Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["cp_contractsize3"]);
                                                lnContractsize4 = Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["cp_contractsize4"]);
                                                lnContractsize5 = Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["cp_contractsize5"]);
                                                lcExinfileperiod = string.Empty;
                                                lnBalmargin = Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["cp_initalmarginfixed"]);
                                                lcExchangefilter = Convert.ToString(toPeriodicity.Rows[lnW_currdepth - 1]["Exchange"]);
                                                lnActdebitperc = Math.Round(Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["cp_actdebitperc"]), 2);
                                                // Copies each periodicity setting onto the client
                                                // row, field by field.
                                                loLottemprow["exposure"] = lnW_exposure;
                                                loLottemprow["curbalqty"] = lnW_curbalqty;
                                                loLottemprow["hldqty"] = lnW_hldqty;
                                                loLottemprow["cp_initalmarginlimit"] = lnAvlmarginlimit;
                                                loLottemprow["cp_mtmloss"] = lnMtmloss;
                                                loLottemprow["cp_initalmarginperc"] = lnInitalmarginperc;
                                                loLottemprow["Payable"] = lnW_payable;
                                                loLottemprow["cp_sblactdebit"] = lnSblactdebit;
                                                loLottemprow["cp_cmexemptionamt"] = lnCreditmoratarium;
                                                loLottemprow["ex_curbalcmamount"] = lnOldcreditmoratarium;
                                                loLottemprow["Moratarium"] = lnMoratarium;
                                                loLottemprow["cp_netmargin"] = lnNetmargin;
                                                loLottemprow["cp_multiplier"] = lnMastermultiplier;
                                                loLottemprow["cp_netbalance"] = lnNetbalanceperc;
                                                loLottemprow["haircutperc"] = lnHaircutper;
                                                loLottemprow["cp_ageamount"] = lnAgeamount;
                                                loLottemprow["cp_financeloss"] = lnFinanceloss;
                                                loLottemprow["cp_mtmlosspayinto"] = lnMtmlosspayinto;
                                                loLottemprow["cp_contractsize1"] = lnDefaulfcontractsizes;
                                                loLottemprow["cp_contractsize2"] = lnContractsize2;
                                                loLottemprow["cp_contractsize3"] = lnContractsize3;
                                                loLottemprow["cp_contractsize4"] = lnContractsize4;
                                                loLottemprow["cp_contractsize5"] = lnContractsize5;
                                                loLottemprow["cp_initalmarginfixed"] = lnBalmargin;
                                                loLottemprow["Exchange"] = lcExchangefilter;
                                                loLottemprow["cp_actdebitperc"] = lnActdebitperc;
                                            }
                                        }
                                        else
                                        {
                                            // Without a usable client row, a firm-level row is
                                            // looked up whose client-code key is the firm number
                                            // padded with spaces to 10 characters, so "F1" is
                                            // searched as "F1" followed by eight spaces. That row
                                            // supplies settings under the same cp_initalmarginflag
                                            // rule.
                                            loLottemprow = lotable.Rows.Find(new object[] { Convert.ToString(loFundingdtaa.Rows[lnJ]["w_firmnumber"]).PadRight(10, ' '), lnW_currdepth });
                                            if (loLottemprow != null && tnIgnoremastersetting == 0)
                                            {
                                                if (Convert.ToInt32(loLottemprow["cp_initalmarginflag"]) == 1)
                                                {
                                                    lnW_exposure = Convert.ToDouble(loLottemprow["exposure"]);
                                                    lnW_curbalqty = Convert.ToDouble(loLottemprow["curbalqty"]);
                                                    lnW_hldqty = Convert.ToDouble(loLottemprow["hldqty"]);
                                                    lnAvlmarginlimit = Convert.ToDouble(loLottemprow["cp_initalmarginlimit"]);
                                                    lnMtmloss = Convert.ToDouble(loLottemprow["cp_mtmloss"]);
                                                    lnInitalmarginperc = Convert.ToDouble(loLottemprow["cp_initalmarginperc"]);
                                                    lnW_payable = Convert.ToDouble(loLottemprow["Payable"]);
                                                    lnW_netmargin = ((lnNetamount > 0) ? lnNetamount : 0) * lnW_exposure;
                                                    lnW_netmargin = Math.Round(((lnW_netmargin < 0) ? 0 : lnW_netmargin), 0);
                                                    lnSblactdebit = Convert.ToDouble(loLottemprow["cp_sblactdebit"]);
                                                    lnCreditmoratarium = Convert.ToDouble(loLottemprow["cp_cmexemptionamt"]);
                                                    lnOldcreditmoratarium = Convert.ToDouble(loLottemprow["ex_curbalcmamount"]);
                                                    lnMoratarium = Convert.ToDouble(loLottemprow["Moratarium"]);
                                                    lnNetmargin = Convert.ToDouble(loLottemprow["cp_netmargin"]);
                                                    lnMastermultiplier = Convert.ToDouble(loLottemprow["cp_multiplier"]);
                                                    lnNetbalanceperc = Convert.ToDouble(loLottemprow["cp_netbalance"]);
                                                    lnHaircutper = Convert.ToDouble(loLottemprow["haircutperc"]);
                                                    lnAgeamount = Convert.ToDouble(loLottemprow["cp_ageamount"]);
                                                    lnFinanceloss = Convert.ToDouble(loLottemprow["cp_financeloss"]);
                                                    lnMtmlosspayinto = Convert.ToDouble(loLottemprow["cp_mtmlosspayinto"]);
                                                    lnActdebitperc = Math.Round(Convert.ToDouble(loLottemprow["actdebitperc"]), 2);
                                                    lcExchangefilter = Convert.ToString(loLottemprow["Exchange"]);
                                                    for (int lnS = 0; lnS < laSlab.Length; lnS++)
                                                    {
                                                        laSlab[lnS] = Convert.ToDouble(loLottemprow["cp_slab" + (lnS + 1).ToString()]);
                                                    }
                                                    lnDefaulfcontractsizes = Convert.ToDouble(loLottemprow["cp_contractsize1"]);
                                                    lnContractsize2 = Convert.ToDouble(loLottemprow["cp_contractsize2"]);
                                                    lnContractsize3 = Convert.ToDouble(loLottemprow["cp_contractsize3"]);
                                                    lnContractsize4 = Convert.ToDouble(loLottemprow["cp_contractsize4"]);
                                                    lnContractsize5 = Convert.ToDouble(loLottemprow["cp_contractsize5"]);
                                                    lcExinfileperiod = Convert.ToString(loLottemprow["cp_periodicity"]).ToUpperInvariant();
                                                    lnBalmargin = Convert.ToDouble(loLottemprow["cp_initalmarginfixed"]);
                                                }
                                                else
                                                {
                                                    lnW_exposure = Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["pc_Exposure"]);
                                                    lnW_curbalqty = Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["pc_clbalqtyTimes"]);
                                                    lnW_hldqty = Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["hldqty"]);
                                                    lnAvlmarginlimit = Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["cp_initalmarginlimit"]);
                                                    lnMtmloss = Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["pc_mtmloss"]);
                                                    lnInitalmarginperc = Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["pc_initalmarginperc"]);
                                                    lnW_payable = Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["pc_payabletmultiplier"]);
                                                    lnW_netmargin = ((lnNetamount > 0) ? lnNetamount : 0) * lnW_exposure;
                                                    lnW_netmargin = Math.Round(((lnW_netmargin < 0) ? 0 : lnW_netmargin), 0);
                                                    lnSblactdebit = Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["pc_sblactdebit"]);
                                                    lnCreditmoratarium = Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["pc_CreditmoratariumPerc"]);
                                                    lnOldcreditmoratarium = Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["pc_OldCreditmoratariumPerc"]);
                                                    lnMoratarium = Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["Moratarium"]);
                                                    lnNetmargin = Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["cp_netmargin"]);
                                                    lnMastermultiplier = ((Convert.ToString(loTemprow["SF_INSTCATEGORY"]) == "INS2000") && Convert.ToInt32(loTemprow["W_groupcode"]) == 9) ? 0 : Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["cp_multiplier"]);
                                                    lnNetbalanceperc = Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["cp_netbalance"]);
                                                    lnHaircutper = Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["haircutperc"]);
                                                    lnAgeamount = Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["cp_ageamount"]);
                                                    lnFinanceloss = Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["cp_financeloss"]);
                                                    lnMtmlosspayinto = Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["cp_mtmlosspayinto"]);
                                                    lnDefaulfcontractsizes = Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["cp_contractsize1"]);
                                                    lnContractsize2 = Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["cp_contractsize2"]);
                                                    lnContractsize3 = Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["cp_contractsize3"]);
                                                    lnContractsize4 = Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["cp_contractsize4"]);
                                                    lnContractsize5 = Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["cp_contractsize5"]);
                                                    lcExinfileperiod = string.Empty;
                                                    lnBalmargin = Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["cp_initalmarginfixed"]);
                                                    lcExchangefilter = Convert.ToString(toPeriodicity.Rows[lnW_currdepth - 1]["Exchange"]);
                                                    // When the firm row exists, the periodicity values
                                                    // are written back onto it, as for the client row
                                                    // above.
                                                    if (loLottemprow != null)
                                                    {
                                                        loLottemprow["exposure"] = lnW_exposure;
                                                        loLottemprow["curbalqty"] = lnW_curbalqty;
                                                        loLottemprow["hldqty"] = lnW_hldqty;
                                                        loLottemprow["cp_initalmarginlimit"] = lnAvlmarginlimit;
                                                        loLottemprow["cp_mtmloss"] = lnMtmloss;
                                                        loLottemprow["cp_initalmarginperc"] = lnInitalmarginperc;
                                                        loLottemprow["Payable"] = lnW_payable;
                                                        loLottemprow["cp_sblactdebit"] = lnSblactdebit;
                                                        loLottemprow["cp_cmexemptionamt"] = lnCreditmoratarium;
                                                        loLottemprow["ex_curbalcmamount"] = lnOldcreditmoratarium;
                                                        loLottemprow["Moratarium"] = lnMoratarium;
                                                        loLottemprow["cp_netmargin"] = lnNetmargin;
                                                        loLottemprow["cp_multiplier"] = lnMastermultiplier;
                                                        loLottemprow["cp_netbalance"] = lnNetbalanceperc;
                                                        loLottemprow["haircutperc"] = lnHaircutper;
                                                        loLottemprow["cp_ageamount"] = lnAgeamount;
                                                        loLottemprow["cp_financeloss"] = lnFinanceloss;
                                                        loLottemprow["cp_mtmlosspayinto"] = lnMtmlosspayinto;
                                                        loLottemprow["cp_contractsize1"] = lnDefaulfcontractsizes;
                                                        loLottemprow["cp_contractsize2"] = lnContractsize2;
                                                        loLottemprow["cp_contractsize3"] = lnContractsize3;
                                                        loLottemprow["cp_contractsize4"] = lnContractsize4;
                                                        loLottemprow["cp_contractsize5"] = lnContractsize5;
                                                        loLottemprow["cp_initalmarginfixed"] = lnBalmargin;
                                                        loLottemprow["Exchange"] = lcExchangefilter;
                                                        loLottemprow["cp_actdebitperc"] = lnActdebitperc;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // With no firm row, or when master settings are
                                                // ignored, the depth's toPeriodicity row supplies
                                                // everything; the write-back below runs only if a
                                                // firm row was found.
                                                lnW_exposure = Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["pc_Exposure"]);
                                                lnW_curbalqty = Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["pc_clbalqtyTimes"]);
                                                lnW_hldqty = Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["hldqty"]);
                                                lnAvlmarginlimit = Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["cp_initalmarginlimit"]);
                                                lnMtmloss = Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["pc_mtmloss"]);
                                                lnInitalmarginperc = Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["pc_initalmarginperc"]);
                                                lnW_payable = Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["pc_payabletmultiplier"]);
                                                lnW_netmargin = ((lnNetamount > 0) ? lnNetamount : 0) * lnW_exposure;
                                                lnW_netmargin = Math.Round(((lnW_netmargin < 0) ? 0 : lnW_netmargin), 0);
                                                lnSblactdebit = Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["pc_sblactdebit"]);
                                                lnCreditmoratarium = Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["pc_CreditmoratariumPerc"]);
                                                lnOldcreditmoratarium = Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["pc_OldCreditmoratariumPerc"]);
                                                lnMoratarium = Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["Moratarium"]);
                                                lnNetmargin = Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["cp_netmargin"]);
                                                lnMastermultiplier = (Convert.ToString(loTemprow["SF_INSTCATEGORY"]) == "INS2000") && Convert.ToInt32(loTemprow["W_groupcode"]) == 9 ? 0 : Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["cp_multiplier"]);
                                                lnNetbalanceperc = Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["cp_netbalance"]);
                                                lnHaircutper = Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["haircutperc"]);
                                                lnAgeamount = Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["cp_ageamount"]);
                                                lnFinanceloss = Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["cp_financeloss"]);
                                                lnMtmlosspayinto = Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["cp_mtmlosspayinto"]);
                                                lnDefaulfcontractsizes = Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["cp_contractsize1"]);
                                                lcExinfileperiod = string.Empty;
                                                lnContractsize2 = Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["cp_contractsize2"]);
                                                lnContractsize3 = Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["cp_contractsize3"]);
                                                lnContractsize4 = Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["cp_contractsize4"]);
                                                lnContractsize5 = Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["cp_contractsize5"]);
                                                lnBalmargin = Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["cp_initalmarginfixed"]);
                                                lcExchangefilter = Convert.ToString(toPeriodicity.Rows[lnW_currdepth - 1]["Exchange"]);
                                                lnActdebitperc = Math.Round(Convert.ToDouble(toPeriodicity.Rows[lnW_currdepth - 1]["cp_actdebitperc"]), 2);
                                                if (loLottemprow != null)
                                                {
                                                    loLottemprow["exposure"] = lnW_exposure;
                                                    loLottemprow["curbalqty"] = lnW_curbalqty;
                                                    loLottemprow["hldqty"] = lnW_hldqty;
                                                    loLottemprow["cp_initalmarginlimit"] = lnAvlmarginlimit;
                                                    loLottemprow["cp_mtmloss"] = lnMtmloss;
                                                    loLottemprow["cp_initalmarginperc"] = lnInitalmarginperc;
                                                    loLottemprow["Payable"] = lnW_payable;
                                                    loLottemprow["cp_sblactdebit"] = lnSblactdebit;
                                                    loLottemprow["cp_cmexemptionamt"] = lnCreditmoratarium;
                                                    loLottemprow["ex_curbalcmamount"] = lnOldcreditmoratarium;
                                                    loLottemprow["Moratarium"] = lnMoratarium;
                                                    loLottemprow["cp_netmargin"] = lnNetmargin;
                                                    loLottemprow["cp_multiplier"] = lnMastermultiplier;
                                                    loLottemprow["cp_netbalance"] = lnNetbalanceperc;
                                                    loLottemprow["haircutperc"] = lnHaircutper;
                                                    loLottemprow["cp_ageamount"] = lnAgeamount;
                                                    loLottemprow["cp_financeloss"] = lnFinanceloss;
                                                    loLottemprow["cp_mtmlosspayinto"] = lnMtmlosspayinto;
                                                    loLottemprow["cp_contractsize1"] = lnDefaulfcontractsizes;
                                                    loLottemprow["cp_contractsize2"] = lnContractsize2;
                                                    loLottemprow["cp_contractsize3"] = lnContractsize3;
                                                    loLottemprow["cp_contractsize4"] = lnContractsize4;
                                                    loLottemprow["cp_contractsize5"] = lnContractsize5;
                                                    loLottemprow["cp_initalmarginfixed"] = lnBalmargin;
                                                    loLottemprow["Exchange"] = lcExchangefilter;
                                                    loLottemprow["cp_actdebitperc"] = lnActdebitperc;
                                                }
                                            }
                                        }

                                        // An aged amount at or above tnAgeingamount zeroes
                                        // W_dcnetmargin and w_netmargin on the funding row.
                                        // lnNetamount was taken before the depth loop, so the
                                        // zeroing shows in the returned funding table but does not
                                        // change this row's multiplier.
                                        if (tnAgeing != 0)
                                        {
                                            var loAgingtemprow = loAgeingdata.Rows.Find(new object[] { loFundingdtaa.Rows[lnJ]["Clientcode"] });
                                            if (loAgingtemprow != null)
                                            {
                                                if ((Convert.ToDouble(loAgingtemprow["w_age_amount"]) >= tnAgeingamount))
                                                {
                                                    loFundingdtaa.Rows[lnJ]["W_dcnetmargin"] = 0;
                                                    loFundingdtaa.Rows[lnJ]["w_netmargin"] = 0;
                                                }
                                            }
                                        }

                                        // For a positive net amount, the multiplier is the
                                        // client's SF_INITAILMARGINPERC when non-zero, else
                                        // lnNetamount, then raised to at least
                                        // tnLimitforNetmarginzero. Example: 3 with a limit of 5
                                        // gives 5, and an exposure of 4 then gives a net margin of
                                        // 20. lnActdebit is W_actdebit divided by the gross
                                        // multiplier.
                                        if (lnNetamount > 0)
                                        {
                                            if (loTemprow != null)
                                            {
                                                if ((Convert.ToDouble(loTemprow["SF_INITAILMARGINPERC"]) != 0))
                                                {
                                                    lnMultiplier = Convert.ToDouble(loTemprow["SF_INITAILMARGINPERC"]);
                                                }
                                                else
                                                {
                                                    lnMultiplier = lnNetamount;
                                                }
                                            }
                                            else
                                            {
                                                lnMultiplier = lnNetamount;
                                            }
                                            lnActdebit = Convert.ToDouble(loFundingdtaa.Rows[lnJ]["W_actdebit"]) / Inmultiplier;
                                            lnMultiplier = lnMultiplier > tnLimitforNetmarginzero ? (lnMultiplier) : tnLimitforNetmarginzero;
                                            lnW_netmargin = lnMultiplier * lnW_exposure;
                                            // Within the positive case, tnPanexposure gives a
                                            // client with a blank PANCATEGORY an exposure of 5 and
                                            // a multiplier of 1, hence a net margin of 5,
                                            // overriding the values above.
                                            if (tnPanexposure == 1)
                                            {
                                                if (Convert.ToString(loTemprow["PANCATEGORY"]).Trim() == string.Empty)
                                                {
                                                    lnW_exposure = 5;
                                                    lnMultiplier = 1;
                                                    lnW_netmargin = lnMultiplier * lnW_exposure;
                                                }
                                            }
                                        }
                                        else if (lnNetamount == 0)
                                        {
                                            if (loTemprow != null)
                                            {
                                                if ((Convert.ToDouble(loTemprow["SF_INITAILMARGINPERC"]) != 0))
                                                {
                                                    lnMultiplier = Convert.ToDouble(loTemprow["SF_INITAILMARGINPERC"]);
                                                }
                                                else
                                                {
                                                    lnMultiplier = tnLimitforNetmarginzero;
                                                }
                                            }
                                            else
                                            {
                                                lnMultiplier = tnLimitforNetmarginzero;
                                            }
                                            lnActdebit = lnMultiplier;
                                            lnW_netmargin = lnMultiplier * lnW_exposure;
                                            lnW_netmargin = Math.Round(((lnW_netmargin < 0) ? 0 : lnW_netmargin), 0);
                                        }
                                        else
                                        {
                                            // For a negative net amount with tnNegativemargin 0,
                                            // the negative amount itself is the multiplier unless
                                            // SF_INITAILMARGINPERC is non-zero, so -4 with an
                                            // exposure of 2 gives -8. With tnNegativemargin set,
                                            // the fallback multiplier is 1.
                                            if (tnNegativemargin == 0)
                                            {
                                                if (loTemprow != null)
                                                {
                                                    if ((Convert.ToDouble(loTemprow["SF_INITAILMARGINPERC"]) != 0))
                                                    {
                                                        lnMultiplier = Convert.ToDouble(loTemprow["SF_INITAILMARGINPERC"]);
                                                    }
                                                    else
                                                    {
                                                        lnMultiplier = lnNetamount;
                                                    }
                                                }
                                                else
                                                {
                                                    lnMultiplier = lnNetamount;
                                                }
                                                lnActdebit = lnMultiplier;
                                                lnW_netmargin = lnMultiplier * lnW_exposure;
                                            }
                                            else
                                            {
                                                if (loTemprow != null)
                                                {
                                                    if ((Convert.ToDouble(loTemprow["SF_INITAILMARGINPERC"]) != 0))
                                                    {
                                                        lnMultiplier = Convert.ToDouble(loTemprow["SF_INITAILMARGINPERC"]);
                                                    }
                                                    else
                                                    {
                                                        lnMultiplier = 1;
                                                    }
                                                }
                                                else
                                                {
                                                    lnMultiplier = 1;
                                                }
                                                lnActdebit = lnMultiplier;
                                                lnW_netmargin = lnMultiplier * lnW_exposure;
                                            }
                                        }

                                        // An exposure of -1 is passed through to the net margin as
                                        // -1 instead of the product.
                                        if (lnW_exposure == -1)
                                        { lnW_netmargin = -1; }

                                        // In negative-exposure mode with a negative amount, the
                                        // quantity factor becomes 1 and the net balance 0.
                                        // Otherwise the net balance is max(multiplier, 0) times
                                        // lnW_curbalqty, rounded. A result of 0 or less becomes -1
                                        // from depth 4 upward and 0 below it, so a multiplier of
                                        // -2 gives -1 at depth 5 and 0 at depth 2.
                                        if ((tnNegativeexposure == 1) && (lnNetamount < 0))
                                        {
                                            lnW_curbalqty = 1;
                                            lnNetbalance = 0;
                                        }
                                        else
                                        {
                                            lnNetbalance = ((lnMultiplier > 0) ? lnMultiplier : 0) * lnW_curbalqty;
                                            lnNetbalance = Math.Round(((lnNetbalance <= 0) ? ((lnW_currdepth >= 4) ? -1 : 0) : lnNetbalance), 0);
                                        }
                                        // A curbalqty of -1 passes through as -1.
                                        if (lnW_curbalqty == -1)
                                        { lnNetbalance = -1; }
                                        // The same rule applies with hldqty: a non-positive result
                                        // becomes -1 at depth 4 or higher and 0 otherwise, and an
                                        // hldqty of -1 passes through.
                                        lnLessthanhaircut = ((lnMultiplier > 0) ? lnMultiplier : 0) * lnW_hldqty;
                                        lnLessthanhaircut = Math.Round(((lnLessthanhaircut <= 0) ? ((lnW_currdepth >= 4) ? -1 : 0) : lnLessthanhaircut), 0);

                                        if (lnW_hldqty == -1)
                                        { lnLessthanhaircut = -1; }

                                        // The payable figure is max(multiplier, 0) times
                                        // lnW_payable. A payable of -1 passes through, and any
                                        // other result at or below 0 becomes 1, so a multiplier of
                                        // 0 gives 1.
                                        lnW_payblefdg = ((lnMultiplier > 0) ? lnMultiplier : 0) * lnW_payable;
                                        if (lnW_payable == -1)
                                        { lnW_payblefdg = -1; }
                                        else
                                        { lnW_payblefdg = (lnW_payblefdg <= 0) ? 1 : lnW_payblefdg; }

                                        // The balance margin amount is the limit times the
                                        // multiplier, rounded, with a limit of -1 passed through;
                                        // a limit of 1000 and a multiplier of 3 give 3000.
                                        lnBalmarginamt = Math.Round(((lnAvlmarginlimit == -1) ? -1 : lnAvlmarginlimit * lnMultiplier));

                                        // Direct deposit writes a short line of client code,
                                        // depth, rounded multiplier and the first lot size,
                                        // separated by four spaces. Math.Round rounds halves to
                                        // even, so 2.5 is written as 2.
                                        if (tnDirectdeposit == 1)
                                        {
                                            lcFilter = Convert.ToString(lnW_currdepth);
                                            lobjStreamWriter.WriteLine(loTemprow["w_code"].ToString().Trim() + "    " + lcFilter + "    " + Math.Round(lnMultiplier, 0) + "    " + Convert.ToString(loOperatingsystemdata.Rows[0]["Lotsize"]));
                                        }
                                        else
                                        {
                                            lcFilter = Convert.ToString(lnW_currdepth);

                                            // The long format is written only for these two
                                            // version codes. For any other code, continue moves to
                                            // the next depth and no line is written.
                                            if ((tcVersioncontrol != "RiskBasket1") && (tcVersioncontrol != "RiskBasket2"))
                                            {
                                                continue;
                                            }
                                            string lcSlabtext = string.Empty;
                                            // Slabs 1 to 15 come from this loop and slabs 16 to 18
                                            // are appended after it, so all eighteen appear in
                                            // order, each after four spaces.
                                            for (int lnS = 0; lnS < laSlab.Length - 3; lnS++)
                                            {
                                                lcSlabtext = lcSlabtext + "    " + laSlab[lnS];
                                            }
                                            lcSlabtext = lcSlabtext + "    " + laSlab[15] + "    " + laSlab[16] + "    " + laSlab[17];
                                            // Fields in order: client code; depth; multiplier;
                                            // multiplier times contract size 1; net margin;
                                            // payable figure; net balance; balance margin amount;
                                            // rounded multiplier times rounded act-debit
                                            // percentage; haircut figure; lnBalmargin three times;
                                            // old and new credit moratorium; exposure; payable
                                            // factor; curbalqty; margin limit; act-debit
                                            // percentage; hldqty; exchange; slabs; periodicity;
                                            // lot size; and the five contract sizes. Separators
                                            // vary from three to six spaces.
                                            lobjStreamWriter.WriteLine("    " + loTemprow["w_code"].ToString().Trim() + "    " + lnW_currdepth.ToString().Trim() + "    " + Math.Round(lnMultiplier, 0) + "     " + Math.Round(lnMultiplier * lnDefaulfcontractsizes, 0) + "      " + Math.Round(lnW_netmargin, 0) + "    " + Math.Round(lnW_payblefdg, 0) + "    " + Math.Round(lnNetbalance, 0) + "    " + Math.Round(lnBalmarginamt, 0) + "    " + Math.Round(lnMultiplier, 0) * Math.Round(lnActdebitperc, 0) + "    " + lnLessthanhaircut + "    " + lnBalmargin + "    " + lnBalmargin + "    " + lnBalmargin + "    " + lnOldcreditmoratarium + "    " + lnCreditmoratarium + "    " + Math.Round(lnW_exposure, 2) + "    " + lnW_payable + "    " + Math.Round(lnW_curbalqty, 2) + "    " + Math.Round(lnAvlmarginlimit, 2) + "    " + Math.Round(lnActdebitperc, 2) + "    " + Math.Round(lnW_hldqty, 2) + "    " + lcExchangefilter + lcSlabtext + "   " + lcExinfileperiod + "    " + Convert.ToString(loOperatingsystemdata.Rows[0]["Lotsize"]) + "    " + lnDefaulfcontractsizes + "    " + lnContractsize2 + "    " + lnContractsize3 + "    " + lnContractsize4 + "    " + lnContractsize5 + "    ");
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Closes the last group's writer; earlier writers were closed at each group
                // change.
                lobjStreamWriter.Close();
                // The success message is the label text followed by the number of files opened.
                loLdcommon.gcErrormessage = loLdcommon.setLabelTag(290137) + Mtmtable.Rows.Count.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                lobjStreamWriter?.Dispose();
                lobjStreamWriter = null;
                lcSql = null;
                // The table order is the contract with the caller: 0 file names, 1 client rows
                // with written-back settings, 2 funding rows with the adjustments above, 3 ageing
                // rows (an empty table when ageing was off), 4 skipped-client messages.
                loVar.Tables.Add(Mtmtable);
                loVar.Tables.Add(lotable);
                loVar.Tables.Add(loFundingdtaa);
                loVar.Tables.Add(loAgeingdata);
                loVar.Tables.Add(loOuttable);
                return loVar;
            }
            catch (Exception Ex)
            {
                var matchContent1 = string.Empty;
                if (System.Text.RegularExpressions.Regex.IsMatch(Ex.StackTrace, "\\) in "))
                {
                    if (System.Text.RegularExpressions.Regex.Match(Ex.StackTrace, "\\) in ").Index > 0)
                    {
                        matchContent1 = Ex.StackTrace.Substring(Ex.StackTrace.IndexOf(") in ", 0) + 5);
                    }
                }
                loLdcommon.gcErrormessage = "Error:" + Ex.Message + Environment.NewLine + "Function:" + System.Reflection.MethodBase.GetCurrentMethod().Name + "(line no: " + matchContent1;
                // The message and stack trace are logged with the firm number and the last SQL
                // text built.
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, Ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, "", lcSql);

                // The catch path closes the connection itself; the finally block then disposes it.
                if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                return null;
            }
            finally
            {
                // Runs on every exit: the adapter and the connection are disposed and both fields
                // set to null, so loLdcommon needs a new connection before it is used again.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
