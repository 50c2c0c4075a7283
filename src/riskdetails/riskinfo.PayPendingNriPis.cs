/*
 * Marks quotes as payment-pending from an XML file, and extracts new-business policies for one
 * transaction date into a CSV file. Both public methods work through the shared ldclasslibrary
 * object and need its gcConn open on entry; neither opens it. Each method's finally block disposes
 * and nulls both gcConn and moDataadapter, so the caller must supply a new connection before the
 * next call. The extract turns its firm filter into numbered bind parameters through
 * BuildFirmInList. Failures are reported through gcErrormessage and WriteToErrorLog, with false or
 * null as the return value.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Reflection;
using System.IO;
using System.Linq;
using BLL;
using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;

namespace riskdetails
{
    public partial class riskinfo : BllDisposable
    {
        /// <summary>
        /// Sets paypending to 1, the due date from the file and the current sysdate on each quote
        /// matching a file row's firm, customer number and quote uid. All rows go through one
        /// array-bound command inside one transaction. Returns true after commit; on any exception
        /// it rolls back, logs and returns false.
        /// </summary>
        public bool UpdatePayPending(Ldcommon.ldclasslibrary loLdcommon, string tcPaypendingfile)
        {
            string lcSql = string.Empty;
            // Declared outside the try so the catch can roll back; it is still null when the
            // failure comes before BeginTransaction, and then no rollback is attempted.
            OracleTransaction loTrans = null;
            try
            {
                // The finally block still disposes and nulls gcConn on this early return.
                if(loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Connection is not open";
                    return false;
                }
                // A 32-bit process on a 64-bit OS stops here with a message; on a 32-bit OS the
                // check is skipped.
                if(Environment.Is64BitOperatingSystem)
                {
                    if (Environment.Is64BitProcess == false) 
                    {
                        loLdcommon.gcErrormessage = "Please run it as x64 application and try again";
                        if(loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return false;
                    }
                }

                DataTable tblPayPending = new DataTable();
                tblPayPending.ReadXml(tcPaypendingfile);

                // Parallel lists where index i describes file row i; they become the array-bound
                // parameter values. Companies repeats gcFirmnumber once per row because every
                // array-bound parameter needs ArrayBindCount elements.
                List<string> CustNumbers = new List<string>();
                List<long> Policyhistoryuids = new List<long>();
                List<DateTime> PayPendingDueDates = new List<DateTime>();
                List<string> Companies = new List<string>();

                for (int i = 0; i <= tblPayPending.Rows.Count - 1; i++) 
                {
                    CustNumbers.Add(Convert.ToString(tblPayPending.Rows[i]["CustNumber"]));
                    // Convert.ToInt64 and Convert.ToDateTime throw on DBNull or unparsable text,
                    // which aborts the whole upload before any update is sent.
                    Policyhistoryuids.Add(Convert.ToInt64(tblPayPending.Rows[i]["Policyhistoryuid"]));
                    PayPendingDueDates.Add(Convert.ToDateTime(tblPayPending.Rows[i]["PayPendingDate"]));
                    Companies.Add(Convert.ToString(loLdcommon.gcFirmnumber));
                }

                OracleCommand loCommand = loLdcommon.gcConn.CreateCommand();
                loCommand.CommandType = CommandType.Text;
                loTrans = loLdcommon.gcConn.BeginTransaction();
                loCommand.Transaction = loTrans;

                lcSql = "Update quote set paypending = 1, paypendingdue = :PayPendingDueDates, paypendingdate = sysdate ";
                lcSql += "WHERE COMPANIES = :Companies And custnumber = :CustNumbers ";
                lcSql += "And quoteuid = :Policyhistoryuids ";
                loCommand.CommandText = lcSql;
                loCommand.CommandType = CommandType.Text;
                // Needed because parameters are added in a different order from their
                // placeholders: PayPendingDueDates is first in the SQL but third in the
                // collection.
                loCommand.BindByName = true;

                // With ArrayBindCount set, one ExecuteNonQuery runs the statement once per
                // element; three file rows give three executions, each with row i's values.
                loCommand.ArrayBindCount = Convert.ToInt32(CustNumbers.Count());

                OracleParameter paramCustNumbers = new OracleParameter(":CustNumbers", OracleDbType.Varchar2, 10, ParameterDirection.Input);
                OracleParameter paramPolicyhistoryuids = new OracleParameter(":Policyhistoryuids", OracleDbType.Int64, ParameterDirection.Input);
                OracleParameter paramPayPendingDueDates = new OracleParameter(":PayPendingDueDates", OracleDbType.Date);
                OracleParameter paramCompanies = new OracleParameter(":Companies", OracleDbType.Varchar2, ParameterDirection.Input);

                paramCustNumbers.Value = CustNumbers.ToArray();
                paramPolicyhistoryuids.Value = Policyhistoryuids.ToArray();
                paramPayPendingDueDates.Value = PayPendingDueDates.ToArray();
                paramCompanies.Value = Companies.ToArray();

                loCommand.Parameters.Clear();
                loCommand.Parameters.Add(paramCustNumbers);
                loCommand.Parameters.Add(paramPolicyhistoryuids);
                loCommand.Parameters.Add(paramPayPendingDueDates);
                loCommand.Parameters.Add(paramCompanies);

                // The affected-row count is discarded, so file rows that match no quote are not
                // reported.
                loCommand.ExecuteNonQuery();

                // Commit is reached only after every array element has executed; a failure in any
                // element goes to the catch and rolls everything back.
                loTrans.Commit();
                if (loTrans != null) { loTrans.Dispose(); loTrans = null; }

                loCommand.Parameters.Clear(); loCommand.Dispose(); paramCustNumbers.Dispose(); paramPayPendingDueDates.Dispose(); paramPolicyhistoryuids.Dispose(); paramCompanies.Dispose();
                lcSql = null; CustNumbers.Clear(); PayPendingDueDates.Clear(); Policyhistoryuids.Clear(); Companies.Clear();
                tblPayPending.Dispose(); tblPayPending = null; CustNumbers = null; PayPendingDueDates = null; Policyhistoryuids = null; Companies = null;
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                return true;
            }
            catch (Exception e)
            {
                string lcErrorLine1 = string.Empty;
                if (Regex.IsMatch(e.StackTrace, @":line [0-9]+"))
                    if (Regex.Match(e.StackTrace, @":line [0-9]+").Index > 0)
                        lcErrorLine1 = e.StackTrace.Substring(e.StackTrace.IndexOf(@":line", 0) + 6);

                loLdcommon.gcErrormessage = "1000: " + e.Message + Environment.NewLine + "Program: " + MethodBase.GetCurrentMethod().Name + "---" + lcErrorLine1;

                // lcSql is passed so the log records the statement text, or an empty string if the
                // failure came before it was built.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, e.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, "", lcSql);
                if (loTrans != null)
                    loTrans.Rollback();
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return false;
            }
            finally
            {
                // Runs after every return, including the early ones.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
        /// <summary>
        /// Selects up to 200 distinct policies with cartype NEW and transaction type NEW on
        /// tdTransactiondate for the firm filter, writes them to a CSV and returns the rows.
        /// tblFilename receives the configured filename rows plus the generated CSV path. Returns
        /// null when no rows are found, the folder cannot be created, or an exception occurs.
        /// </summary>
        public DataTable NriPisUpload(DateTime tdTransactiondate,int tnIgnoreinactiveclient, string tcFilepath, string tcFirmFilter, Ldcommon.ldclasslibrary loLdcommon, out System.Data.DataTable tblFilename)
        {
            string lcsql = string.Empty;
            // The out parameter is set at once because every return path must assign it.
            StreamWriter sw = null; tblFilename = null;
            try
            {
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Connection is not open";
                    return null;
                }
                if (Environment.Is64BitOperatingSystem)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loLdcommon.gcErrormessage = "Please run it as x64 application and try again";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }
                string lcFirmFilter = string.Empty;
                List<OracleParameter> loFirmParameters = new List<OracleParameter>();
                // A blank filter falls back to the caller's own firm number. Asterisks become %
                // before splitting. "01,'A'" yields " AND Quote.companies IN (:firm0, :firm1)". A
                // null tcFirmFilter throws at Trim, which the catch turns into a null result.
                if((tcFirmFilter.Trim() != string.Empty))
                {
                    lcFirmFilter += " AND Quote.companies IN (" + BuildFirmInList(tcFirmFilter.Replace(@"*", @"%"), loFirmParameters) + @")";
                }
                else
                {
                    lcFirmFilter += " AND Quote.companies IN (" + BuildFirmInList(Convert.ToString(loLdcommon.gcFirmnumber), loFirmParameters) + @")";
                }
                
                tblFilename=new System.Data.DataTable();

                // Filename rows configured for this program name and firm are loaded into
                // tblFilename. The generated CSV path is appended to the same table later.
                lcsql = @"SELECT filename FROM WEBQRYSCREENS WHERE QUERYID = (SELECT QUERYID FROM QCONTROL WHERE programname=:programname AND companies=:companies)"; 
                loLdcommon.moDataadapter = new OracleDataAdapter(lcsql, loLdcommon.gcConn);
                loLdcommon.moDataadapter.SelectCommand.Parameters.Clear();
                loLdcommon.moDataadapter.SelectCommand.Parameters.Add(":programname", OracleDbType.Varchar2).Value = "riskdetails.NriPisUpload";
                loLdcommon.moDataadapter.SelectCommand.Parameters.Add(":companies", OracleDbType.Varchar2).Value = loLdcommon.gcFirmnumber; 
                loLdcommon.moDataadapter.Fill(tblFilename);

                DataTable tblNri = new DataTable();

                lcsql = string.Empty;
                // Several columns come back as a fixed prefix joined to the stored code; because
                // the WHERE clause keeps only cartype NEW, cartype always returns 'CARTYPES.NEW'.
                lcsql += @"SELECT DISTINCT Quote.policyno AS PolicyNumber, 'CARTYPES.' || CarEndorse.cartype AS cartype, ";
                lcsql += @"Quote.previnsuname AS PreviousInsurerName, QuoteVehicle.engineno AS EngineNumber, ";
                lcsql += @"QuoteVehicle.chassisno AS ChassisNumber, QuoteVehicle.vehregno AS RegistrationNumber, ";
                lcsql += @"Customer.firstname AS FirstName, Customer.lastname AS LastName, ";
                lcsql += @"Customer.address1 AS Address1, Customer.address2 AS Address2, 'USING.' || QuoteVehicle.usingspcl AS UsingSpecial,";
                lcsql += @"'PLATETYPES.'  || QuoteVehicle.platetype AS PlateType, ";
                lcsql += @"'VEHICLESTATUS.' || CarEndorse.vehiclestatus AS VehicleStatus, 'CITIES.' || custaddr.city AS City, ";
                lcsql += @"'COUNTRIES.' || Customer.country AS Country, Customer.zip AS Zip, B.Name AS AgencyName, Quote.agencycode AS Agency, ";
                lcsql += @"Quote.agencyuid AS AgencyCode,'RGROUPS.' || Quote.producer AS Producer,";
                lcsql += @"Quote.polstartdate AS PolicyStart, Quote.polenddate AS PolicyEnd, ";
                lcsql += @"Customer.telephone1 AS Tel1, Customer.telephone2 AS Tel2, Customer.mobileno AS Mobile,";
                lcsql += @"Quote.policyextension AS Extension, ";
                lcsql += @"'FIRMS.' || Quote.companies AS Firms ";
                lcsql += @"FROM Customer ";
                lcsql += @" INNER JOIN Quote ON ";
                lcsql += @" Customer.quoteuid = Quote.quoteuid ";
                lcsql += @" INNER JOIN Custaddr ON ";
                lcsql += @" Customer.quoteuid = Custaddr.quoteuid ";
                lcsql += @" INNER JOIN Risk ON ";
                lcsql += @" Customer.quoteuid = Risk.quoteuid ";
                lcsql += @" INNER JOIN CarEndorse ON ";
                lcsql += @" Customer.quoteuid = CarEndorse.quoteuid ";
                lcsql += @" INNER JOIN QuoteVehicle ON ";
                lcsql += @" Customer.quoteuid = QuoteVehicle.quoteuid ";
                // A left join, so policies with no matching agency still appear, with a null
                // AgencyName.
                lcsql += @" LEFT OUTER JOIN agency B ON ";
                lcsql += @" Quote.agencyuid = B.uniquenum";
                lcsql += @" WHERE CarEndorse.cartype='NEW'";
                // Only the date part of tdTransactiondate is used, written with a two-digit year
                // and read back by to_date with the matching mask.
                lcsql = lcsql + " and Risk.transactiondate = to_date('" + tdTransactiondate.ToString(@"MM/dd/yy")+ @"','mm/dd/yy') ";
                lcsql += @"AND Risk.transactiontype = 'NEW'";
                lcsql += lcFirmFilter;

                // A value of 1 drops quotes whose INFORCE is '0' or 'N'. Under SQL comparison
                // rules, rows with a null INFORCE are also dropped. Any other value keeps every
                // row.
                if (tnIgnoreinactiveclient == 1)
                {
                    lcsql += @" AND QUOTE.INFORCE <> '0'";
                    lcsql += @" AND QUOTE.INFORCE <> 'N'";
                }
                // ORDER BY comes before the row limit, so the 200 rows kept are the ones that sort
                // first by policy number.
                lcsql += @"  ORDER BY Quote.policyno";
                lcsql += @"  Fetch First 200 rows only";

                loLdcommon.moDataadapter = new OracleDataAdapter(lcsql, loLdcommon.gcConn);
                loLdcommon.moDataadapter.SelectCommand.Parameters.Clear();
                // The parameters were named :firm0, :firm1 and so on in the order they appear in
                // the IN list, so binding also lines up by position.
                foreach (OracleParameter loFirmParameter in loFirmParameters)
                {
                    loLdcommon.moDataadapter.SelectCommand.Parameters.Add(loFirmParameter);
                }
                loLdcommon.moDataadapter.Fill(tblNri); 

                // "No data found" returns the same null as an error, so callers tell them apart
                // only through gcErrormessage. tblFilename is disposed and returned as null here.
                if (tblNri.Rows.Count == 0)
                 {
                    loLdcommon.gcErrormessage = @"No data found";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    if (sw != null) { sw.Dispose(); sw = null; }
                    if (tblFilename != null) { tblFilename.Dispose(); tblFilename = null; }
                    if (tblNri != null) { tblNri.Dispose(); tblNri = null; }
                    lcsql = null;
                    return null;
                }

                string FilePathName;
                // A blank path writes to the user's temp folder.
                if (tcFilepath.Trim() == "") { FilePathName = System.IO.Path.GetTempPath(); }
                else { FilePathName = tcFilepath.Trim(); }

                // The nested try gives a failed folder creation its own path-specific message
                // instead of the generic 1000 message.
                if (!System.IO.Directory.Exists(FilePathName))
                {
                    try
                    {
                        System.IO.Directory.CreateDirectory(FilePathName);
                    }
                    catch (Exception e)
                    {
                        string lcErrorLine1 = string.Empty;
                        if (Regex.IsMatch(e.StackTrace, @":line [0-9]+"))
                            if (Regex.Match(e.StackTrace, @":line [0-9]+").Index > 0)
                                lcErrorLine1 = e.StackTrace.Substring(e.StackTrace.IndexOf(@":line", 0) + 6);

                        loLdcommon.gcErrormessage = "Could not find path : " + FilePathName + " and unable to create one";

                        loLdcommon.WriteToErrorLog("riskdetails.FleetPisUpload", e.StackTrace, loLdcommon.gcErrormessage, "", "", lcsql);

                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }

                DataRow tblrow = null;

                // The name is the prefix, then month, day, four-digit year and a 12-hour hour,
                // then minutes and seconds separated by dots, then .csv. It is joined to the
                // folder with a backslash.
                string lcFileName = @"NewApplicationExtract" + DateTime.Now.ToString("MMddyyyyhh.mm.ss") + @".csv";
                lcFileName = FilePathName +@"\" + lcFileName;

                // The full path is recorded so the caller learns where the file was written.
                tblrow = tblFilename.NewRow();
                tblrow["filename"] = lcFileName;
                tblFilename.Rows.Add(tblrow);

                // StreamWriter creates or overwrites the file and writes UTF-8 by default.
                sw = new StreamWriter(lcFileName);
               
                for (int i = 0; i <= tblNri.Rows.Count - 1; i++)
                {
                    // No header row is written. Each line has the quoted policy number, the quoted
                    // cartype and the premium rounded to two places, unquoted. Policy P1 with
                    // premium 123.456 gives "P1","CARTYPES.NEW",123.46.
                    sw.WriteLine(@"""" + tblNri.Rows[i]["PolicyNumber"]?.ToString() + @""",""" + tblNri.Rows[i]["cartype"]?.ToString()
                        + @"""," + System.Convert.ToString(System.Math.Round(System.Convert.ToDouble(tblNri.Rows[i]["premium"]), 2)));

                }
                if(sw != null)
                { sw.Close(); }

                if (sw != null) { sw.Dispose(); sw = null; }
                lcsql = null;
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // The DataTable stays usable after the connection closes, because Fill has already
                // copied all rows into it.
                return tblNri;
            }
            catch (Exception e)
            {
                string lcErrorLine1 = string.Empty;
                if (Regex.IsMatch(e.StackTrace, @":line [0-9]+"))
                    if (Regex.Match(e.StackTrace, @":line [0-9]+").Index > 0)
                        lcErrorLine1 = e.StackTrace.Substring(e.StackTrace.IndexOf(@":line", 0) + 6);

                loLdcommon.gcErrormessage = "1000: " + e.Message + Environment.NewLine + "Program: " + MethodBase.GetCurrentMethod().Name + "---" + lcErrorLine1;

                loLdcommon.WriteToErrorLog("riskdetails.FleetPisUpload", e.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, "", lcsql);
                // Closing releases the file handle. The partly written file and its tblFilename
                // entry are left in place.
                if (sw != null)
                {
                    sw.Close();
                }
                if (sw != null) { sw.Dispose(); sw = null; }
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return null;
            }
            finally
            {
                // Runs on every exit; the shared adapter and connection are both gone afterwards.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }

        /// <summary>
        /// Splits tcFirms on commas and adds one parameter per trimmed item. Each name is ":firm"
        /// plus the current count of toParameters, so numbering continues from any parameters
        /// already in the list. Returns the names joined by ", ". "12, 'X''Y', ab" gives ":firm0,
        /// :firm1, :firm2" with the values 12 (Decimal), X'Y and ab. Null or empty input still
        /// produces one parameter holding an empty string.
        /// </summary>
        private static string BuildFirmInList(string tcFirms, List<OracleParameter> toParameters)
        {
            List<string> loNames = new List<string>();
            foreach (string lcItem in (tcFirms ?? string.Empty).Split(','))
            {
                string lcValue = lcItem.Trim();
                string lcName = ":firm" + toParameters.Count;
                OracleParameter loParameter;
                decimal lnValue;
                // An item wrapped in single quotes is bound as text without the outer quotes, and
                // doubled quotes inside it collapse to one.
                if (lcValue.Length >= 2 && lcValue.StartsWith("'") && lcValue.EndsWith("'"))
                {
                    loParameter = new OracleParameter(lcName, OracleDbType.Varchar2);
                    loParameter.Value = lcValue.Substring(1, lcValue.Length - 2).Replace("''", "'");
                }
                else if (decimal.TryParse(lcValue, NumberStyles.Float, CultureInfo.InvariantCulture, out lnValue))
                {
                    loParameter = new OracleParameter(lcName, OracleDbType.Decimal);
                    loParameter.Value = lnValue;
                }
                else
                {
                    loParameter = new OracleParameter(lcName, OracleDbType.Varchar2);
                    loParameter.Value = lcValue;
                }
                toParameters.Add(loParameter);
                loNames.Add(lcName);
            }
            return string.Join(", ", loNames);
        }
    }
}
