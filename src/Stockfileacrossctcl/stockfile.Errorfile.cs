/*
 * Writes a comma-separated error report for one PO date into a text file in the given folder, one
 * line per error-table row. The file name and the count of written lines are recorded in the
 * caller's file-name table. Then the file's stats go to the shared library object and its message
 * is set. On an exception it closes the writer, logs a message carrying the stack-trace line text,
 * and closes the shared connection if it is open.
 */
using System;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using System.Reflection;

namespace Stockfileacrossctcl
{
	public partial class stockfile:BLL.BllDisposable
	{
		public void Errorfilewrite(Ldcommon.ldclasslibrary loLdcommon,
		DataTable tblErrordetails, DateTime tdPoadate,
		   string tcPathname, ref DataTable tblErrorFilename)
		{

			StreamWriter error_file = null;

			try
			{

				long llNRows = tblErrordetails.Rows.Count;
				long llNSnoRows = 0;
				string lcFullPath = string.Empty;
				// create a writer and open the file

				lcFullPath = tcPathname + "\\" + "ErrorfileDetails_" + tdPoadate.ToString("yyyyMMdd") + ".TXT";
				DataRow dr;
				// The file is listed with a zero row count before it is opened, so it stays listed
				// even if writing then fails; the count is set once the lines are written.
				dr = tblErrorFilename.NewRow();
				dr["File_Name"] = lcFullPath;
				dr["Row_Count"] = 0;
				tblErrorFilename.Rows.Add(dr);

				// Opening by path creates or overwrites the file, so a second run for the same
				// date replaces the earlier report.
				error_file = new StreamWriter(lcFullPath);
				error_file.WriteLine("Part No,PO Date,Pack Req,BalancePack");

				for (int lnLine = 0; lnLine <= tblErrordetails.Rows.Count - 1; lnLine++)
				{
					// Pack values are floored before printing, so 12.9 becomes 12. Each line ends
					// with a comma after the balance.
					error_file.WriteLine(tblErrordetails.Rows[lnLine]["CPART_NO"].ToString().Trim() + ","
				   + Convert.ToString(tblErrordetails.Rows[lnLine]["DPOMAIL_DATE"]) + ","
				   + Math.Floor(Convert.ToDouble(tblErrordetails.Rows[lnLine]["PACK_REQ"])).ToString() + ","
				   + Math.Floor(Convert.ToDouble(tblErrordetails.Rows[lnLine]["balancePack"])).ToString() + ",");
					llNSnoRows = llNSnoRows + 1;



				}

				// The row was already added to the table, so setting it through dr updates that
				// entry.
				dr["Row_Count"] = llNSnoRows;
				error_file.Close();
				loLdcommon.setUserImportFilesstat(DateTime.Now, "FECTH REQ ACROSS ERROR FILE", lcFullPath + ".Loc", Convert.ToString(null), Convert.ToString(null), 0, llNRows, llNSnoRows,
					new FileInfo(lcFullPath).Length, File.GetLastWriteTime(lcFullPath), 0, 0);
				error_file?.Dispose();
				error_file = null;
				tblErrordetails = null;
				loLdcommon.gcErrormessage = "Error file generated at..";
			}
			catch (Exception ex)
			{
				string lcErrline = string.Empty;
				if (Regex.IsMatch(ex.StackTrace, @":line\s*[0-9]+"))
				{
					if (Regex.Match(ex.StackTrace, @":line\s*[0-9]+").Index > 0)
					{
						// Adding 6 skips past ":line " and keeps all the stack-trace text that
						// follows it.
						lcErrline =
						  ex.StackTrace.Substring(ex.StackTrace.IndexOf(":line", 0) + 6);
					}
				}

				if (error_file != null) error_file.Close();
				error_file?.Dispose();
				loLdcommon.gcErrormessage = "Error: " + ex.Message + Environment.NewLine
						+ " [Module: Function : " +
						   MethodBase.GetCurrentMethod().Name +
						   "] [Error Line : " + lcErrline;
				loLdcommon.WriteToErrorLog("StoctFileError",
					   ex.StackTrace,
					   loLdcommon.gcErrormessage,
					   loLdcommon.gcFirmnumber,
					   System.DateTime.Now.ToString(), "");
				if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
			}
		}
	}
}
