// Stand-ins for the outside master-data libraries. LdAddon.ldclasslibrary is only handed on (no
// member of it is called). Ldmasters.ldclasslibrary reads the bank master and the cheque books
// of the database stand-in, with the extra condition its caller gives.
using System;
using System.Data;
using Oracle.ManagedDataAccess.Client;

namespace LdAddon
{
    public class ldclasslibrary
    {
    }
}

namespace Ldmasters
{
    public class ldclasslibrary
    {
        /// <summary>The rows of banks that meet tcCondition (an " and ..." clause on banks).</summary>
        public DataTable getBankmaster(int tnActive, int tnAllfirms, string tcCondition, string tcOrderby, string tcFirmfilter,
            int tnWithaccount, Ldcommon.ldclasslibrary loLdcommon)
        {
            return Read("select * from banks where 1 = 1 " + tcCondition, loLdcommon);
        }

        /// <summary>The rows of chqbook that meet tcCondition (an " and ..." clause on chqbook).</summary>
        public DataTable getChqbook(int tnActive, int tnAllfirms, string tcCondition, string tcOrderby, string tcFirmfilter,
            Ldcommon.ldclasslibrary loLdcommon)
        {
            return Read("select * from chqbook where 1 = 1 " + tcCondition, loLdcommon);
        }

        private static DataTable Read(string tcSql, Ldcommon.ldclasslibrary loLdcommon)
        {
            DataTable loTable = new DataTable();
            try
            {
                new OracleDataAdapter(tcSql, loLdcommon.gcConn).Fill(loTable);
            }
            catch (Exception ex)
            {
                loLdcommon.gcErrormessage = "Error: " + ex.Message;
            }
            return loTable;
        }
    }
}
