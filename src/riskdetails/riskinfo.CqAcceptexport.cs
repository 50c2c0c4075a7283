/*
 * Returns a DataTable of checkview rows for the current financial year, optionally narrowed by a
 * firm-name pattern. The shared loLdcommon object supplies the open connection, firm number and
 * financial year, and carries back the error message. A first query reads the firm's current
 * financial year from currentfinyear, and that year is embedded into the location joins of the
 * main query. Every failure path sets gcErrormessage and returns null. The finally block always
 * disposes the adapter and connection and sets gcConn to null, so each call needs a freshly opened
 * connection.
 */
using System;
using System.Data;
using BLL;
using Ldcommon;
using System.Text.RegularExpressions;
using System.Reflection;
using Oracle.ManagedDataAccess.Client;

namespace riskdetails
{
    public partial class riskinfo : BllDisposable
    {
        public DataTable CqAcceptexport(string tcFirmFilter, ldclasslibrary loLdcommon)
        {
            try
            {
                // The caller must open gcConn beforehand; this method never opens it.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Connection String Can not be 'null' or ''.";
                    return null;
                }
                // A 64-bit OS running a 32-bit process returns null with the provider message,
                // unless the connection check inside replaces it.
                if (Environment.Is64BitOperatingSystem == true && Environment.Is64BitProcess == false)
                {
                    loLdcommon.gcErrormessage = "Failed While Opening the OLE DB Provider ADODB.Connection Use the regasm 32 bit utility to regsiter and then use it.";
                    if (loLdcommon.gcConn.State != ConnectionState.Open)
                    {
                        loLdcommon.gcErrormessage = "Connection String Can not be 'null' or ''.";
                        return null;
                    }

                    return null;
                }

                string lccondition = string.Empty;
                // A null filter throws here, so the catch block logs it and the method returns
                // null; blank or whitespace-only filters add no condition.
                if (tcFirmFilter.Trim() != string.Empty)
                {
                    lccondition = lccondition + " and Firm_nameR LIKE :tcFirmFilter";
                }

                DataTable dtCURR_FINYR = new DataTable();
                string lcSql = string.Empty;
                lcSql = "select * from currentfinyear";
                lcSql = lcSql + " where finyear = ";
                // The subquery picks the firm's current financial year, so at most one year's row
                // is expected; its finyear value feeds the location joins below.
                lcSql = lcSql + " (select curr_finyear from systbl_Firm where firm_number=" + loLdcommon.gcFirmnumber + ")";
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(dtCURR_FINYR);
                // Without a current-year row there is no year for the location joins, so the
                // method stops here; the finally block still disposes the connection.
                if (dtCURR_FINYR.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "'Apply Financial year process after that continue' ";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }

                    return null;
                }

                DataTable dtCq = new DataTable();
                lcSql = string.Empty;
                lcSql = lcSql + " select";
                lcSql = lcSql + " checkview.chkvu_number,import.import_date,im.id_number,im.ID_NUMBER_fr, ";
                lcSql = lcSql + " chkvu_NOOFCONTAINERS,location1.LOCATION_NAME as LOCATION_NAME1,acc.ACCNT_NAME , ";
                lcSql = lcSql + " custbuyer.ACCNT_NARRATION,PORTS.PORTS_NAME,usrpro_unit.UNIT_NAME,importclg.importclgcond_NAME, ";
                lcSql = lcSql + " checkview.chkvu_RATEPERUNIT as chkvu_RATEPERUNIT,checkview.chkvu_TOTALAMOUNT as chkvu_TOTALAMOUNT,checkview.chkvu_TOTALQTY as chkvu_TOTALQTY, ";
                lcSql = lcSql + " location.LOCATION_NAME as LOCATION_NAME,location2.LOCATION_NAME as LOCATION_NAME2,FINYEARONLY, ";
                lcSql = lcSql + " AGENTOFBIDDER.ACCNT_NAME as AGENTOFBIDDER,chkvu_QTYOFCONTAINER,usrpro_quantunit.QUNIT_UNIT as QUNIT_UNIT, ";
                lcSql = lcSql + " totalbidderseats";
                lcSql = lcSql + " From checkview";
                lcSql = lcSql + " left outer join acccode on acccode.accd_id = checkview.chkvu_etbabdmin and acccode.accd_number = 0 ";
                lcSql = lcSql + " left outer join import on import.import_number = checkview.chkvu_number and import.import_FINYEAR = checkview.chkvu_FINYEAR";
                lcSql = lcSql + " left outer join systbl_firm on systbl_firm.firm_number = checkview.FIRM_NUMBER";
                lcSql = lcSql + " left outer join importclg on importclg.IMPORTCLG_NO = checkview.chkvu_IMPORTCLGNO and importclg.IMPORTCLG_FINYEAR = checkview.chkvu_FINYEAR";
                lcSql = lcSql + " left outer join accnt on accnt.accnt_id = checkview.chkvu_accntid and accnt.accnt_number=0";
                lcSql = lcSql + " left outer join accnt acc on acc.accnt_id = checkview.chkvu_USER_ID and acc.accnt_number=0";
                lcSql = lcSql + " left outer join accnt custbuyer ON custbuyer.accnt_id = checkview.chkvu_CUSTBUYERID and custbuyer.accnt_number=0";
                lcSql = lcSql + " left outer join PORTS on PORTS.PORTS_noR = checkview.chkvu_PORT and PORTS.PORTS_finyear = checkview.chkvu_FINYEAR";
                lcSql = lcSql + " left outer join location location on location.LOCATION_NO = substr(usrpro_location.loca_no_ceiling,1,5) and location.LOCATION_FINYEAR = " + Convert.ToDouble(dtCURR_FINYR.Rows[0]["finyear"]).ToString() + "";
                lcSql = lcSql + " left outer join usrpro_unit on usrpro_unit.UNIT_ID = checkview.CHKVU_UNIT and usrpro_unit.UNIT_NUMBER = checkview.FIRM_NUMBER";
                lcSql = lcSql + " left outer join location location1 on location1.LOCATION_NO = substr(checkview.chkvu_LOCATIONID,1,5) and location1.LOCATION_FINYEAR = " + Convert.ToDouble(dtCURR_FINYR.Rows[0]["finyear"]).ToString() + "";
                // location2 takes the first five characters of the first match among location1 in
                // category 9 or 3, location in 9 or 3, location2 itself in 7 or 2, and location1
                // in 7 or 2. An empty choice compares against ''.
                lcSql = lcSql + " left outer join location location2 on location2.LOCATION_NO = case when case when location1.LOCATION_CATG in ('9','3') then location1.LOCATION_NO when location.LOCATION_CATG in ('9','3') then location.LOCATION_NO when location.LOCATION_CATG in ('7','2') then location2.LOCATION_NO when location1.LOCATION_CATG in ('7','2') then location1.LOCATION_NO else '' end = '' then '' else substr(case when location1.LOCATION_CATG in ('9','3') then location1.LOCATION_NO when location.LOCATION_CATG in ('9','3') then location.LOCATION_NO when location.LOCATION_CATG in ('7','2') then location2.LOCATION_NO when location1.LOCATION_CATG in ('7','2') then location1.LOCATION_NO else '' end,1,5) end and location2.LOCATION_FINYEAR = " + Convert.ToDouble(dtCURR_FINYR.Rows[0]["finyear"]).ToString() + "";
                lcSql = lcSql + " left outer join accnt AGENTOFBIDDER on AGENTOFBIDDER.ACCNT_ID = chkvu_AGENTOFBIDDERID and AGENTOFBIDDER.accnt_number=0";
                lcSql = lcSql + " left outer join usrpro_quantunit on usrpro_quantunit.QUNIT_UNIT = chkvu_QTYOFCONTAINER and usrpro_quantunit.QUNIT_NUMBER = checkview.firm_number";
                // Only rows with no stock type, TKTYPE 'VAT', outside the two excluded ids and not
                // lock status 'P' are returned.
                lcSql = lcSql + " where checkview.chkvu_stocktype is null and checkview.chkvu_TKTYPE='VAT' ";
                lcSql = lcSql + " and checkview.CHKVU_ACCD_ID != '1520357' and checkview.chkvu_accntid != '1520352' ";
                lcSql = lcSql + lccondition;
                // This year comes from gnFinancialyear, not from the finyear read above, so the
                // two can differ.
                lcSql = lcSql + " and checkview.CHKVU_FINYEAR=" + loLdcommon.gnFinancialyear.ToString() + " and checkview.CHKVU_LOCKSTATUS <> 'P'";
                // Sorting starts on the last four characters of chkvu_BENIDNO. TO_NUMBER on a
                // stock place that is not numeric makes Oracle raise an error, which the catch
                // block turns into a null result.
                lcSql = lcSql + "  Order By substr(checkview.chkvu_BENIDNO,-4) asc,import.import_date asc, checkview.accd_id asc, checkview.USERPRO_ACC_CODE asc,To_Number(TRIM(checkview.chkvu_STOCKPLACE)),chkvu_HOUSENO ";

                OracleDataAdapter loAdapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                if (lccondition != string.Empty)
                {
                    // ODP.NET binds parameters by position unless BindByName is set; this ensures
                    // :tcFirmFilter is matched by its name.
                    loAdapter.SelectCommand.BindByName = true;
                    // Asterisks become SQL wildcards, so "AB*" is sent as "AB%" and matches names
                    // starting with AB.
                    loAdapter.SelectCommand.Parameters.Add(new OracleParameter("tcFirmFilter", tcFirmFilter.Replace("*", "%")));
                }

                // Storing the adapter on loLdcommon lets the finally block dispose it on every
                // path.
                loLdcommon.moDataadapter = loAdapter;
                loLdcommon.moDataadapter.Fill(dtCq);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                // The year table is disposed once its value is embedded in the SQL text; only dtCq
                // is handed back to the caller.
                lcSql = null;
                if (dtCURR_FINYR != null)
                    dtCURR_FINYR.Dispose();
                dtCURR_FINYR = null;
                return dtCq;
            }
            catch (Exception e)
            {
                int nLineNumber = 0;
                // The line number stays 0 unless the pattern matches past the start of the stack
                // trace; then the text six characters after the first "line" is converted.
                if (Regex.IsMatch(e.StackTrace, "line *\\d* *\\r?\\n?[a-c]{3}\\Spath:"))
                {
                    if (Regex.Match(e.StackTrace, "line *\\d* *\\r?\\n?[a-c]{3}\\Spath:").Index > 0)
                    {
                        nLineNumber = Convert.ToInt32(e.StackTrace.Substring(e.StackTrace.IndexOf("line", 0) + 6));
                    }
                }

                // The message combines the exception text, this method's name and the parsed line
                // number, e.g. "Error : ... Error in CqAcceptexport at Line Number : 0".
                loLdcommon.gcErrormessage = "Error : " + e.Message + Environment.NewLine + "Error in " + MethodBase.GetCurrentMethod().Name + " at Line Number : " + nLineNumber;
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                // The log entry is tagged CQ_ACCEPTEXPORT, and the user id and login IP address
                // are joined into one value.
                loLdcommon.WriteToErrorLog("CQ_ACCEPTEXPORT", e.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, "");
                return null;
            }
            finally
            {
                // The finally block runs after every return, including the early ones, so the
                // adapter is disposed and cleared whichever path ran.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                // gcConn is disposed and set to null even when it was never opened here; later
                // calls on loLdcommon need a new connection assigned first.
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
