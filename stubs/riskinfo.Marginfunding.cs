// Stand-in for riskinfo's margin-funding engine (MarginFundingriskfactor and
// RelMarginFundingriskfactor), a part of riskinfo that is not in these sources and would outgrow
// all its callers. This partial file is compiled into riskdetails. Both return an empty table of
// the shape their callers key on and sort by, with no error text.
using System;
using System.Data;

namespace riskdetails
{
    public partial class riskinfo
    {
        public DataTable MarginFundingriskfactor(string tcBackend, int tnDatasessionid, string tcDbfalias, double tnHaircut,
            DateTime tdStartdate, double tnlosspercentage, double tnProfitpercentage, int tnExcludevb, int tnAngleselection,
            DateTime tdCashpayindate, DateTime tdFopayindate, string tcMainstring, string tcSubstring, bool tlCategoryclient,
            int tnIgnorespan, int tnClearbalance, double tnOssalesper, int tnClearStocks, string tcFirmFilter,
            string tcExchangeFilter, string tcDatacriteria, string tcFirmnumber, int tnBalancemargin, int tnProductgroup,
            Ldcommon.ldclasslibrary loLdcommon, int tnLoginfirm, int tnOption1, int tnFuturereceipt, int tnExcludesuspendedscrip,
            DateTime tdSpandate, int tnIgnorePoabenefitflag, int tnChargeInterest, int tnCreditInterest, DateTime tdIntstartdate,
            DateTime tdIntenddate, int tnExcludefo, int tnSetoff, string tcExchangecode, double tnChargeabove,
            int tnIncludemargin, int tnTransfermodeclearance, bool tlOption2, int tnIgnoreAdhoc, int tnOption3, bool tlOption4,
            string tcOption5, int tnIgnorecusaaccount, double tnAboveage, int tnIgnorePoavaluation, int tnDeducttodayqty,
            DateTime tdPoadate, int tnIgnoreCashvarmargin, int tnExcludeSebimtfledgerbalance, int tnFastmethod,
            int tnIgnoreFundedstocks, int tnIntradaymargin, int tnOption6, int tnOption7, int tnOption8, int tnOption9,
            int tnInterestNetmethod, bool tlUpdaterelease, int tnInterest5050mtf)
        {
            return EmptyFunding();
        }

        public DataTable RelMarginFundingriskfactor(string tcBackend, int tnDatasessionid, string tcDbfalias, double tnHaircut,
            DateTime tdStartdate, double tnlosspercentage, double tnProfitpercentage, int tnExcludevb, int tnAngleselection,
            DateTime tdCashpayindate, DateTime tdFopayindate, string tcSubstring, string tcMainstring, bool tlCategoryclient,
            int tnIgnorespan, int tnClearbalance, double tnOssalesper, int tnClearStocks, string tcFirmFilter,
            string tcExchangeFilter, string tcDatacriteria, string tcFirmnumber, int tnBalancemargin, int tnProductgroup,
            int tnClitypeusd, int tnProdtypeusd, int tnBdrcodeusd, int tnClicatusd, int tnChargeInterest, int tnCreditInterest,
            DateTime tdIntstartdate, DateTime tdIntenddate, int tnExcludefo, int tnSetoff, string tcExchangecode,
            double tnChargeabove, int tnIncludemargin, DateTime tdCommoditydate, string tcComFirmnumber, double tnSchemeper,
            Ldcommon.ldclasslibrary loLdcommon, int tnDelayedpaycharges, int tnDpcharges, DateTime tdDpstartdate,
            DateTime tdDpenddate, double tnBentopoolcharge, double tnIntercharge, double tnOffmarket, DateTime tdMarketdate,
            int tnInpercentage, int tnBothside, int tnPerscriponlyonce, string tcDematfilter, int tnExcludepoa, int tnOption1,
            int tnLoginfirm, bool tlOption2, int tnSpanchargecode, int tnFuturereceipt, DateTime tdSpandate, string tcOption3,
            int tnIgnorecusaaccount, int tnIgnorePoabenefitflag, double tnAboveage, int tnDeducttodayqty, DateTime tdPoadate,
            int tnIgnoreFundedstocks, int tnExcludeSebimtfledgerbalance, int tnFastmethod, int tnIntradaymargin)
        {
            return EmptyFunding();
        }

        private static DataTable EmptyFunding()
        {
            DataTable loTable = new DataTable();
            foreach (string lcColumn in new[] { "Clientcode", "Periodicityshortname", "Clientipaddress", "Exposuretype" })
                loTable.Columns.Add(lcColumn, typeof(string));
            return loTable;
        }
    }
}
