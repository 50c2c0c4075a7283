// Stand-in for the outside ageing engine. Its analyses are not part of these sources and would
// outgrow all their callers: both return an empty table of the shape their caller keys on
// (Clientcode), with no error text.
using System;
using System.Data;

namespace Ageing
{
    public class Ageingdetails
    {
        public DataTable Debtcredanalysis(int tnDatasessionid, DateTime tdAgeingdate, string tcAlias, int tnAgeing, int tnOption1,
            int tnOption2, string tcYesno, int tnAgeingmethod, double tnLimit, string tcLedger, int tnWhereclause, string tcOrder,
            string tcWherecond, int tnOption3, int tnOption4, int tnOption5, string tcFirmfilter, Ldcommon.ldclasslibrary loLdcommon,
            out string tcError)
        {
            tcError = "";
            return Empty();
        }

        public DataTable Ageingacrossyear(int tnDatasessionid, DateTime tdAgeingdate, string tcAlias, int tnAgeing, int tnOption1,
            int tnOption2, string tcYesno, int tnAgeingmethod, double tnLimit, string tcLedger, int tnWhereclause, string tcOrder,
            string tcWherecond, int tnOption3, int tnOption4, int tnOption5, DateTime tdMarketdate, DateTime tdTransactiondate,
            string tcFirmfilter, Ldcommon.ldclasslibrary loLdcommon, int tnFlag1, int tnFlag2, int tnFlag3, int tnFlag4, int tnFlag5,
            int tnFlag6, int tnFlag7, int tnIgnorebounced, int tnFlag8, int tnFlag9, int tnFlag10, int tnFlag11,
            out string tcClientledgerdataHeading, out string tcClientfundingdataHeading, int tnFlag12, int tnFlag13, string tcText,
            int tnFlag14, out string tcError, int tnFlag15, int tnTransfermodeclearance, int tnFlag16, int tnFlag17, int tnFlag18,
            int tnFlag19, int tnFlag20)
        {
            tcClientledgerdataHeading = "";
            tcClientfundingdataHeading = "";
            tcError = "";
            return Empty();
        }

        private static DataTable Empty()
        {
            DataTable loTable = new DataTable();
            loTable.Columns.Add("Clientcode", typeof(string));
            return loTable;
        }
    }
}
