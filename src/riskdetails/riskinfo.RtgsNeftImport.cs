/*
 * Reads a tab-separated RTGS/NEFT file into a DataTable whose columns come from an empty Oracle
 * query, and writes a comma-separated copy of the accepted rows to a time-stamped text file. The
 * method first checks the connection, the process bitness and the input file; any failure sets
 * gcErrormessage on the shared ldclasslibrary and returns null. On success, tcFiletoimport
 * receives the copy's path and gcErrormessage carries the row count. On every exit, the finally
 * block disposes the shared adapter and connection and sets them to null, so the caller must
 * supply a new gcConn before the next call.
 */
using System;
using System.IO;
using System.Data;
using BLL;
using Ldcommon;
using System.Text.RegularExpressions;
using System.Reflection;
using Oracle.ManagedDataAccess.Client;



namespace riskdetails {
	public partial class riskinfo : BllDisposable {

		/// <summary>
		/// Returns the filled table, or null on any failure; gcErrormessage says which failure
		/// occurred.
		/// </summary>
		public DataTable RtgsNeftImport(int tnDatasessionid, ldclasslibrary loLdcommon, string tcRtgsNeftfile, string tcFilepath,
			out string tcFiletoimport) {
			// An out parameter must be assigned on every path, and null marks failure.
			tcFiletoimport = null;

			StreamWriter loNeftFile = null;
			StreamReader myFile = null;
			string lcSql = string.Empty;
			string lcFilepath;
			DataTable ltInputfile;

			string lcFileattachment = null;
			bool llRecord;
			char delimiter;
			try
			{
				// This branch leaves the connection as it is, but the finally block still disposes
				// it.
				if (loLdcommon.gcConn.State != ConnectionState.Open)
				{
					loLdcommon.gcErrormessage = "Network Connection is/are not available. Please Retry !!!";
					return null;
				}

				if (System.Environment.Is64BitOperatingSystem && !System.Environment.Is64BitProcess)
				{
					loLdcommon.gcErrormessage =
						"System Error! \r\nOperating System is 64-bit, but the DataConnect Client is running in 32-bit mode! \r\nPlease use the DataConnect Launcher to re-start the application and try again.";
					if (loLdcommon.gcConn.State == ConnectionState.Open)
					{
						loLdcommon.gcConn.Close();
					}

					return null;
				}

				if (string.IsNullOrEmpty(tcRtgsNeftfile))
				{
					loLdcommon.gcErrormessage = "File Name is Empty.";
					if (loLdcommon.gcConn.State == ConnectionState.Open)
					{
						loLdcommon.gcConn.Close();
					}

					return null;
				}

				if (!File.Exists(tcRtgsNeftfile))
				{
					loLdcommon.gcErrormessage = "File '" + tcRtgsNeftfile + "' not Found.";
					if (loLdcommon.gcConn.State == ConnectionState.Open)
					{
						loLdcommon.gcConn.Close();
					}

					return null;
				}


				lcFilepath = string.Empty;
				// A blank or all-space path falls back to the system temp folder.
				if (tcFilepath.Trim() == "")
				{
					lcFilepath = Path.GetTempPath();
				}
				else
				{
					lcFilepath = tcFilepath.Trim();
				}

				if (!Directory.Exists(lcFilepath))
				{
					// If Createdirectory fails, the method returns null without setting a message
					// here.
					if (!loLdcommon.Createdirectory(lcFilepath))
					{
						return null;
					}
				}

				// Get  TT Input file Temptable 

				lcSql = string.Empty;

				lcSql = "SELECT rownum as LINE_NO,";
				lcSql = lcSql + " transactiondescription transactiondescription,";
				lcSql = lcSql + " transactiontype TRANSACTIONTYPE,";
				lcSql = lcSql + " transactionmode TRANSACTIONMODE,";
				lcSql = lcSql + " networkreferencenumber NEFTREFNO,";
				lcSql = lcSql + " transactiondate, ";
				lcSql = lcSql + " transactiontime, ";
				lcSql = lcSql + " beneficiaryaccountnumber, ";
				lcSql = lcSql + " beneficiaryifsccode, ";
				lcSql = lcSql + " transactionamount";
				lcSql = lcSql + " FROM tnailnftsssrisk";
				// Because 1 = 2 is never true, Fill returns no rows but builds the columns with
				// their names and Oracle types. The table therefore holds only the rows parsed
				// below.
				lcSql = lcSql + " WHERE 1 = 2";


				ltInputfile = new DataTable();

				loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
				loLdcommon.moDataadapter.Fill(ltInputfile);


				// For example, user "ab" at 2024-01-02 03:04:05 gives
				// "<dir>/ab_2024-01-02-03-04-05_Neft_Input_txt_Import.txt".
				lcFileattachment = (lcFilepath + "/" + loLdcommon.gcUserid.Trim() + "_" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss") +
				                    "_Neft_Input_txt_Import.txt");

				loNeftFile = new StreamWriter(lcFileattachment);
				llRecord = false;
				delimiter = Convert.ToChar(9);   // ASC(9)
				myFile = File.OpenText(tcRtgsNeftfile);
				while (myFile.Peek() != -1)
				{
					string sLine = myFile.ReadLine();
					string[] arrColumn = sLine.Split(delimiter);

					// Only lines that split into exactly ten fields, which means nine tabs, are
					// kept. A line with a trailing tab splits into eleven fields and is skipped
					// without a message.
					if (arrColumn.Length == 10)
					{
						DataRow drRow = ltInputfile.NewRow();
						drRow["transactiondescription"] = arrColumn[0];
						drRow["TRANSACTIONTYPE"] = arrColumn[1];
						drRow["TRANSACTIONMODE"] = arrColumn[2];
						drRow["NEFTREFNO"] = arrColumn[3];
						drRow["transactiondate"] = arrColumn[4];
						drRow["transactiontime"] = arrColumn[5];
						drRow["beneficiaryaccountnumber"] = arrColumn[6];
						drRow["beneficiaryifsccode"] = arrColumn[7];
						// The string is converted to the column's type. A value that type rejects
						// throws, and the catch then returns null.
						drRow["transactionamount"] = arrColumn[8];
						// LINE_NO takes the tenth field from the file, not the line's position in
						// it.
						drRow["LINE_NO"] = arrColumn[9];
						ltInputfile.Rows.Add(drRow);
						llRecord = true;
					}
				}

				// This covers an empty file and a file with no ten-field lines alike.
				if (!llRecord)
				{
					loLdcommon.gcErrormessage = "There is no valid Record in Rtgs/Neft Now File to Import !!!";
					if (loLdcommon.gcConn.State == ConnectionState.Open)
					{
						loLdcommon.gcConn.Close();
					}
					loNeftFile.Close();
					myFile.Close();
					return null;
				}

				for (int counter = 0; counter <= ltInputfile.Rows.Count - 1; counter++)
				{
					// Each field is followed by a comma, so every output line ends with one.
					loNeftFile.WriteLine(Convert.ToString(ltInputfile.Rows[counter]["transactiondescription"]) + "," +
						Convert.ToString(ltInputfile.Rows[counter]["TRANSACTIONTYPE"]) + "," +
						Convert.ToString(ltInputfile.Rows[counter]["TRANSACTIONMODE"]) + "," +
						Convert.ToString(ltInputfile.Rows[counter]["NEFTREFNO"]) + "," +
						Convert.ToString(ltInputfile.Rows[counter]["transactiondate"]) + "," +
						Convert.ToString(ltInputfile.Rows[counter]["transactiontime"]) + "," +
						Convert.ToString(ltInputfile.Rows[counter]["beneficiaryaccountnumber"]) + "," +
						Convert.ToString(ltInputfile.Rows[counter]["beneficiaryifsccode"]) + "," +
						Convert.ToString(ltInputfile.Rows[counter]["transactionamount"]) + "," +
						Convert.ToString(ltInputfile.Rows[counter]["LINE_NO"]) + ",");
				}

				// This trailer line in the file carries no count. The count appears only in
				// gcErrormessage.
				loNeftFile.WriteLine("Record Import SuccessFully.Total Record Import ");
				if (loNeftFile != null) loNeftFile.Close();
				if (myFile != null) myFile.Close();

				tcFiletoimport = lcFileattachment;
				loLdcommon.gcErrormessage = "Record Import SuccessFully.Total Record Import " + ltInputfile.Rows.Count.ToString();
				if (loLdcommon.gcConn.State == ConnectionState.Open)
				{
					loLdcommon.gcConn.Close();
				}
				loNeftFile?.Dispose();loNeftFile = null;
				myFile?.Dispose();myFile = null;
				lcSql = null;
				return ltInputfile;
			}

			catch (Exception loError)
			{
				int liRowno = 0;
				// liRowno stays 0 when the trace has no line information, for example when no
				// symbol files are deployed.
				if (Regex.IsMatch(loError.StackTrace, @":line \d+"))
				{
					if (Regex.Match(loError.StackTrace, @":line \d+").Index > 0)
					{
						// The number after the first ":line ", the frame that threw.
						liRowno = Convert.ToInt32(Regex.Match(loError.StackTrace, @":line (\d+)").Groups[1].Value);
					}
				}

				loLdcommon.gcErrormessage = "Error Message:" + loError.Message + Environment.NewLine + "Error Module:" +
				                            MethodBase.GetCurrentMethod().Name + " Line No.: " + liRowno.ToString();
				// lcSql is passed so the log shows the query, or an empty string if the failure
				// happened before the query was built.
				loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, loError.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber,
					loLdcommon.gcUserid, lcSql);

				if (loNeftFile != null) loNeftFile.Close();
				if (myFile != null) myFile.Close();
				loNeftFile?.Dispose();loNeftFile = null;
				myFile?.Dispose();myFile = null;
				if (loLdcommon.gcConn.State == ConnectionState.Open)
				{
					loLdcommon.gcConn.Close();
				}

				tcFiletoimport = null;
				return null;
			}
			finally
			{
				// The finally block also runs after every early return, so the shared adapter and
				// connection never survive a call.
				loLdcommon.moDataadapter?.Dispose();
				loLdcommon.moDataadapter = null;
				loLdcommon.gcConn?.Dispose();
				loLdcommon.gcConn = null;
			}
		}

	}

}
