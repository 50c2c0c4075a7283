/*
 * Writes one batch of position rows from a DataTable to a dot-separated UTF-8 text file and
 * records the file's name, batch counter and statistics. Positionfilewrite first builds the file
 * name and adds it to the caller's tblPositionFilename, then opens the file, writes an optional
 * header and one line per row, and closes the writer. After closing, it passes the row and line
 * counts, the file size and the last write time to setUserImportFilesstat. Failures are caught and
 * reported through gcErrormessage and WriteToErrorLog, and the shared connection is closed;
 * nothing is rethrown, so callers learn of an error only from gcErrormessage.
 */
using System;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using Ldcommon;
using System.Reflection;


namespace Stockfileacrossctcl
{
public partial class stockfile : BLL.BllDisposable
    {
    /// <summary>
    /// tblPositionFilename must have "filename" and "refno" columns, and tblPositiondetails must
    /// have every column read in the data line below. A missing column throws inside the try and
    /// ends up in gcErrormessage. The method reads tnRefcounter but does not change it, and it adds
    /// rows to tblPositionFilename but does not replace that table.
    /// </summary>
    public void Positionfilewrite(ldclasslibrary loLdcommon, DataTable tblPositiondetails, String tcPathname, ref DataTable tblPositionFilename, ref short tnRefcounter)
    {
        // Declared outside the try so the catch block can close a writer that was opened before
        // the failure.
        StreamWriter loSW = null;

        try
        {

            // Taken before any writing and later reported next to numCounter, so a run that
            // completes reports two equal counts.
            long numRows = tblPositiondetails.Rows.Count;
            // Counts data lines actually written; the header line is not included.
            long numCounter = 0;

            string stockfilename = string.Empty;

            // tcPathname is joined as is, so it must end with a path separator. For counter 3 this
            // gives "PS_3_<yyyyMMddHHmmss>.txt". Two calls with the same counter in the same
            // second get the same name.
            stockfilename = tcPathname + "PS_" + tnRefcounter.ToString() + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".txt";

            DataRow dr = null;

            // The name is added before the file is opened, so it stays in tblPositionFilename even
            // when opening or writing the file throws.
            dr = tblPositionFilename.NewRow();

            dr["filename"] = stockfilename;
            dr["refno"] = tnRefcounter;

            tblPositionFilename.Rows.Add(dr);

            // A 256 KB write buffer, so a large batch is written to disk in fewer, larger chunks.
            int fileCacheSize = 256 * 1024;
            // The true argument makes the writer emit a byte order mark, so every batch file
            // starts with one, including files without the header.
            System.Text.Encoding utfWithBom = new System.Text.UTF8Encoding(true);

            // Passing false for append truncates any existing file that has the same name.
            loSW = new StreamWriter(stockfilename, false, utfWithBom, fileCacheSize);


            // Only the batch with counter 1 gets the header row. Later batches hold data rows
            // only, so they can be joined after the first. The header names the data row's fields
            // in their order; the unnamed columns (29, 56 to 90, 100 to 103) stay empty.
            if (tnRefcounter == 1)
                loSW.WriteLine("A1REFER" + "." + "MOVEMENT" + "." + "ACCOUNT:" + "." + "MOVEMENT-REF" + "." + "MOVEMENT-DATE" + "." + "MOVEMENT-VALUE" + "." + "CCYR" + "." + "A1BOOK-TYPE" + "." + "A1CASE-NO" + "." + "MOVEMENTFCY" + "." + "MOVEMENTSGD" + "." + "INVDATE" + "." + "A1ST-AFTER-PRD" + "." + "A1INSTRUMENT-TYP" + "." + "TDSOURCE" + "." + "TDSOURCEPOS" + "." + "A1FROM-MATUR-DT" + "." + "A1AGEING-BASIS" + "." + "TDYEARBASIS" + "." + "A1POST-AFTER-AUD" + "." + "A1TO-MATUR-DT" + "." + "TDBASECCY" + "." + "FXSOURCE" + "." + "FXRATE" + "." + "MOVEMENT-TYPE" + "." + "AUD-INIT" + "." + "AUD-OP" + "." + "AUD-IN" + new string('.', 2) + "MOVEMENT-NOTES" + "." + "MOVEMENT-CP" + "." + "UDDATE" + "." + "UDDATE-PERIOD" + "." + "UPREVOL" + "." + "UPREFCY" + "." + "UPREFCCY" + "." + "JVSRCCCY" + "." + "JVAMOUNT" + "." + "JVUAMTCCY" + "." + "JVUSRCCY" + "." + "JVSCODEID" + "." + "JVDCODEID" + "." + "JVTXDATE" + "." + "JVKEYID" + "." + "JVREFCODE" + "." + "TXREFER" + "." + "TXCCY" + "." + "TXAMOUNT" + "." + "TXTRANDATE" + "." + "TXVALDATE" + "." + "TXDEPTCAD" + "." + "TXCODE" + "." + "TXSCODE" + "." + "TXTYPE" + "." + "TXSCODEDESC" + new string('.', 36) + "TXPAYREC" + "." + "TXDCODE" + "." + "TXDCODEDESC" + "." + "TXNOTES" + "." + "TXKEYID" + "." + "TXJVNO" + "." + "TXJVORIGNO" + "." + "TXJVLINE" + "." + "TXIBTREFER" + new string('.', 4));

            // Runs once per row; with zero rows the file holds only the byte order mark, plus the
            // header when the counter is 1.
            for (int countRows = 0; countRows <= tblPositiondetails.Rows.Count - 1; countRows++)
            {
                // Fields are joined with "." in the header's order, 103 fields per line. For the
                // flag fields (MOVEMENTFCY, MOVEMENTSGD, INVDATE, AUD-INIT, AUD-OP, AUD-IN,
                // COLUMN29, TXPAYREC), the value is converted to a number: 1 gives "YES", and any
                // other number, such as 0 or 2, gives "NO". A DBNull in a flag field throws
                // InvalidCastException, while a DBNull in any other field is written as an empty
                // string. BOOK-TYPE fills the A1BOOK-TYPE position, and only MOVEMENT-REF and
                // TXJVORIGNO are trimmed.
                loSW.WriteLine(Convert.ToString(tblPositiondetails.Rows[countRows]["A1REFER"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["MOVEMENT"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["ACCOUNT"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["MOVEMENT-REF"]).Trim() + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["MOVEMENT-DATE"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["MOVEMENT-VALUE"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["CCYR"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["BOOK-TYPE"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["A1CASE-NO"]) + "." + Convert.ToString((Convert.ToInt32(tblPositiondetails.Rows[countRows]["MOVEMENTFCY"]) == 1) ? "YES" : "NO") + "." + Convert.ToString((Convert.ToInt32(tblPositiondetails.Rows[countRows]["MOVEMENTSGD"]) == 1) ? "YES" : "NO") + "." + Convert.ToString((Convert.ToInt32(tblPositiondetails.Rows[countRows]["INVDATE"]) == 1) ? "YES" : "NO") + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["A1ST-AFTER-PRD"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["A1INSTRUMENT-TYP"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["TDSOURCE"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["TDSOURCEPOS"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["A1FROM-MATUR-DT"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["A1AGEING-BASIS"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["TDYEARBASIS"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["A1POST-AFTER-AUD"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["A1TO-MATUR-DT"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["TDBASECCY"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["FXSOURCE"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["FXRATE"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["MOVEMENT-TYPE"]) + "." + Convert.ToString((Convert.ToInt16(tblPositiondetails.Rows[countRows]["AUD-INIT"]) == 1) ? "YES" : "NO") + "." + Convert.ToString((Convert.ToInt16(tblPositiondetails.Rows[countRows]["AUD-OP"]) == 1) ? "YES" : "NO") + "." + Convert.ToString((Convert.ToInt16(tblPositiondetails.Rows[countRows]["AUD-IN"]) == 1) ? "YES" : "NO") + "." + Convert.ToString((Convert.ToInt16(tblPositiondetails.Rows[countRows]["COLUMN29"]) == 1) ? "YES" : "NO") + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["MOVEMENT-NOTES"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["MOVEMENT-CP"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["UDDATE"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["UDDATE-PERIOD"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["UPREVOL"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["UPREFCY"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["UPREFCCY"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["JVSRCCCY"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["JVAMOUNT"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["JVUAMTCCY"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["JVUSRCCY"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["JVSCODEID"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["JVDCODEID"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["JVTXDATE"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["JVKEYID"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["JVREFCODE"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["TXREFER"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["TXCCY"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["TXAMOUNT"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["TXTRANDATE"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["TXVALDATE"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["TXDEPTCAD"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["TXCODE"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["TXSCODE"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["TXTYPE"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["TXSCODEDESC"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["COLUMN56"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["COLUMN57"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["COLUMN58"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["COLUMN59"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["COLUMN60"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["COLUMN61"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["COLUMN62"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["COLUMN63"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["COLUMN64"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["COLUMN65"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["COLUMN66"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["COLUMN67"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["COLUMN68"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["COLUMN69"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["COLUMN70"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["COLUMN71"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["COLUMN72"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["COLUMN73"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["COLUMN74"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["COLUMN75"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["COLUMN76"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["COLUMN77"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["COLUMN78"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["COLUMN79"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["COLUMN80"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["COLUMN81"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["COLUMN82"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["COLUMN83"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["COLUMN84"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["COLUMN85"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["COLUMN86"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["COLUMN87"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["COLUMN88"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["COLUMN89"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["COLUMN90"]) + "." + Convert.ToString((Convert.ToInt16(tblPositiondetails.Rows[countRows]["TXPAYREC"]) == 1) ? "YES" : "NO") + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["TXDCODE"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["TXDCODEDESC"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["TXNOTES"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["TXKEYID"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["TXJVNO"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["TXJVORIGNO"]).Trim() + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["TXJVLINE"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["TXIBTREFER"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["COLUMN100"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["COLUMN101"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["COLUMN102"]) + "." + Convert.ToString(tblPositiondetails.Rows[countRows]["COLUMN103"]));
                // Incremented only after WriteLine returns, so after a failure it holds the number
                // of lines already written.
                numCounter = numCounter + 1;
            }

            // Closing flushes the 256 KB buffer, so the FileInfo length and write time read below
            // describe the finished file.
            if (loSW != null)
            {
                loSW.Close();
            }

            // The file name is passed with a trailing "|"; numRows and numCounter go in as the
            // expected and written counts. The size and last write time are read back from disk.
            loLdcommon.setUserImportFilesstat(DateTime.Now, "C", stockfilename + "|", "", "", 0, numRows, numCounter,
                new System.IO.FileInfo(stockfilename).Length,
                File.GetLastWriteTime(stockfilename), 0, 0);

            // Dispose after Close adds nothing to the writer's state, since Close already released
            // the file.
            if (loSW != null)
                loSW.Dispose();
            // Cleared so that if a later step throws, the catch block skips the writer that is
            // already closed.
            loSW = null;
            // Only the local parameter is cleared; the caller's DataTable and its rows are
            // untouched.
            tblPositiondetails = null;
            // A message that begins with "Files found :" is kept for the caller; any other earlier
            // message is replaced by "No error found".
            if (!loLdcommon.gcErrormessage.StartsWith("Files found :"))
            {
                loLdcommon.gcErrormessage = "No error found";
            }
        }

    

        catch (Exception ex)
        {
            // Holds the stack trace text that follows a "c:\" path ending in ".cs", and stays
            // empty when the trace contains no such path.
            string filename = string.Empty;
            // The pattern is case-sensitive, so a trace whose paths start with "C:\" leaves
            // filename empty.
            if (Regex.IsMatch(ex.StackTrace, @"c:\\.*\.cs"))
            {
                // A match at index 0 is skipped, so the text is taken only when the path appears
                // after the start of the trace.
                if (Regex.Match(ex.StackTrace, @"c:\\.*\.cs").Index > 0)
                {
                    filename = ex.StackTrace.Substring(ex.StackTrace.IndexOf("c:\\", 0) + 6);
                }
            }
            // The writer is null when the failure happened before the file was opened, or after
            // the writer was cleared following the successful close.
            if (loSW != null)
            {
                loSW.Close();
            }
            if (loSW != null)
                loSW.Dispose();
            //Errors
            loLdcommon.gcErrormessage = "Error : " + ex.Message + System.Environment.NewLine + "Class, Method Name :" + MethodBase.GetCurrentMethod().Name + "<CCSFILEGEN>" + filename; 
            // The error is logged under "RISK-MOVEMENT" with the full stack trace and the message
            // built just above.
            loLdcommon.WriteToErrorLog("RISK-MOVEMENT", ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, "", ""); ;

            // The shared connection on loLdcommon is closed only on this failure path and only if
            // it is open; a run that succeeds leaves it as it was.
            if (loLdcommon.gcConn.State == ConnectionState.Open)
            {
                loLdcommon.gcConn.Close();
            }

        }


    }
    }
}
