// Stand-in for the outside Ldcommon library: the state that the front end hands to every job
// (the open connection, the adapter, the firm and the error message) and the few services the
// jobs call on it. gcMessages.GetMessage and setLabelTag look up text that is hidden from this
// code: they decode nothing (see HiddenText.cs).
using System;
using System.Data;
using System.IO;
using Oracle.ManagedDataAccess.Client;

namespace Ldcommon
{
    public class ldclasslibrary
    {
        public OracleConnection gcConn;
        public OracleDataAdapter moDataadapter = new OracleDataAdapter();
        public string gcErrormessage = "";

        public string gcFirmnumber = "";
        public string gcUserid = "";
        public string gcPassword = "";
        public string gcBranchid = "";
        public string gcBranchcode = "";
        public string gcReportorder = "";
        public string gcLoginipaddress = "";
        public string gcFinancialyear = "";
        public int gnFinancialyear;
        public int gnSpecialnavigation;
        public int gnSubho;
        public int gnDealerfilter;
        public int gnCurDealerfilter;
        public int gnTeamleaderfilter;
        public int gnFamilyfilter;
        public int gnSubFamilyfilter;
        public int gnIntroducerfilter;
        public int gnRelationshipfilter;
        public string[] gaSubbranchho = new string[0];
        public string[] gaSubbranchcode = new string[0];

        // Where WriteToErrorLog appends its lines.
        public string gcErrorlogfile = Path.Combine(AppContext.BaseDirectory, "Errorlog.txt");

        public readonly HiddenMessages gcMessages = new HiddenMessages();

        public string setLabelTag(int tnTag)
        {
            throw HiddenMessages.Hidden("setLabelTag", tnTag);
        }

        /// <summary>
        /// Creates the folder (and its parents). Returns false with gcErrormessage set when it
        /// cannot be made.
        /// </summary>
        public bool Createdirectory(string tcPath)
        {
            try
            {
                Directory.CreateDirectory(tcPath);
                return true;
            }
            catch (Exception ex)
            {
                gcErrormessage = "Directory " + tcPath + " cannot be created: " + ex.Message;
                return false;
            }
        }

        /// <summary>Appends one tab-separated line with the values given to gcErrorlogfile.</summary>
        public void WriteToErrorLog(string tcModule, string tcStacktrace, string tcMessage, string tcFirmnumber,
            string tcRemark = "", string tcSql = "")
        {
            string lcLine = string.Join("\t", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), tcModule, tcMessage, tcFirmnumber,
                tcRemark, tcSql, tcStacktrace).Replace("\r", " ").Replace("\n", " ");
            File.AppendAllText(gcErrorlogfile, lcLine + Environment.NewLine);
        }

        /// <summary>
        /// Records one row of import-file statistics in USERIMPORTFILESSTAT through gcConn
        /// (opened for the insert when closed). Returns "" on success, the error text otherwise.
        /// </summary>
        public string setUserImportFilesstat(DateTime tdImportdate, string tcFiletype, string tcFilename, string tcRemark1,
            string tcRemark2, int tnStatus, long tnTotalrecords, long tnImportedrecords, long tnFilesize,
            DateTime tdFiletime, int tnErrorrecords = 0, double tnSeconds = 0)
        {
            bool llOpened = false;
            try
            {
                if (gcConn.State != ConnectionState.Open)
                {
                    gcConn.Open();
                    llOpened = true;
                }
                OracleCommand loCommand = new OracleCommand("insert into USERIMPORTFILESSTAT (IMPORTDATE, FILETYPE, FILENAME, "
                    + "REMARK1, REMARK2, STATUS, TOTALRECORDS, IMPORTEDRECORDS, FILESIZE, FILETIME, ERRORRECORDS, SECONDS) values (:importdate, :filetype, :filename, :remark1, :remark2, :status, "
                    + ":totalrecords, :importedrecords, :filesize, :filetime, :errorrecords, :seconds)", gcConn);
                loCommand.BindByName = true;
                loCommand.Parameters.Add("importdate", tdImportdate);
                loCommand.Parameters.Add("filetype", tcFiletype);
                loCommand.Parameters.Add("filename", tcFilename);
                loCommand.Parameters.Add("remark1", tcRemark1);
                loCommand.Parameters.Add("remark2", tcRemark2);
                loCommand.Parameters.Add("status", tnStatus);
                loCommand.Parameters.Add("totalrecords", tnTotalrecords);
                loCommand.Parameters.Add("importedrecords", tnImportedrecords);
                loCommand.Parameters.Add("filesize", tnFilesize);
                loCommand.Parameters.Add("filetime", tdFiletime);
                loCommand.Parameters.Add("errorrecords", tnErrorrecords);
                loCommand.Parameters.Add("seconds", tnSeconds);
                loCommand.ExecuteNonQuery();
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            finally
            {
                if (llOpened) gcConn.Close();
            }
        }
    }
}
