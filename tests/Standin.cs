using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Oracle.ManagedDataAccess.Client;

namespace Tests
{
    // What the front end does before it calls a job: an ldclasslibrary with an open connection to
    // the database stand-in (ORACLE_STANDIN, printed by db/start.sh), and a fresh folder for files.
    public static class Standin
    {
        public static string ConnectionString =>
            Environment.GetEnvironmentVariable("ORACLE_STANDIN")
            ?? throw new InvalidOperationException("ORACLE_STANDIN is not set: run the tests through tests/run.sh");

        public static Ldcommon.ldclasslibrary Ldcommon(string tcFirmnumber = "F1")
        {
            OracleConnection loConn = new OracleConnection(ConnectionString);
            loConn.Open();
            return new Ldcommon.ldclasslibrary
            {
                gcConn = loConn,
                gcFirmnumber = tcFirmnumber,
                gcErrorlogfile = Path.Combine(NewFolder(), "Errorlog.txt")
            };
        }

        public static string NewFolder()
        {
            string lcFolder = Path.Combine(Path.GetTempPath(), "standin-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(lcFolder);
            return lcFolder;
        }

        public static DataTable Query(string tcSql, params (string, object)[] taParameters)
        {
            using (OracleConnection loConn = new OracleConnection(ConnectionString))
            {
                OracleCommand loCommand = new OracleCommand(tcSql, loConn) { BindByName = true };
                foreach ((string lcName, object loValue) in taParameters) loCommand.Parameters.Add(lcName, loValue);
                DataTable loTable = new DataTable();
                new OracleDataAdapter(loCommand).Fill(loTable);
                return loTable;
            }
        }

        public static int Execute(string tcSql, params (string, object)[] taParameters)
        {
            using (OracleConnection loConn = new OracleConnection(ConnectionString))
            {
                loConn.Open();
                OracleCommand loCommand = new OracleCommand(tcSql, loConn) { BindByName = true };
                foreach ((string lcName, object loValue) in taParameters) loCommand.Parameters.Add(lcName, loValue);
                return loCommand.ExecuteNonQuery();
            }
        }

        // The statistics rows recorded for the file names (as the jobs passed them) that start so.
        public static DataTable Stats(string tcFilenamestart) =>
            Query("select * from userimportfilesstat where substr(filename, 1, length(:name)) = :name order by filename",
                ("name", tcFilenamestart));

        public static DataTable Table(params string[] taColumns)
        {
            DataTable loTable = new DataTable();
            foreach (string lcColumn in taColumns) loTable.Columns.Add(lcColumn);
            return loTable;
        }

        // An input table with the space-separated columns, one row per "NAME=value;..." text;
        // columns a row does not name hold "0".
        public static DataTable Rows(string tcColumns, params string[] taRows)
        {
            DataTable loTable = Table(tcColumns.Split(' ', StringSplitOptions.RemoveEmptyEntries));
            foreach (string lcRow in taRows)
            {
                DataRow loRow = loTable.NewRow();
                foreach (DataColumn loColumn in loTable.Columns) loRow[loColumn] = "0";
                foreach (string lcPair in lcRow.Split(';', StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] laPair = lcPair.Split('=', 2);
                    loRow[laPair[0]] = laPair[1];
                }
                loTable.Rows.Add(loRow);
            }
            return loTable;
        }

        // The lines of each file the job listed, by file name (the part after the folder).
        public static Dictionary<string, string[]> Files(DataTable toFilenames, string tcFolder)
        {
            Dictionary<string, string[]> loFiles = new Dictionary<string, string[]>();
            foreach (DataRow loRow in toFilenames.Rows)
            {
                string lcPath = Convert.ToString(loRow[0]);
                loFiles[lcPath.Substring(tcFolder.Length + 1)] = File.Exists(lcPath) ? File.ReadAllLines(lcPath) : null;
            }
            return loFiles;
        }

        // Lines written per file, as the statistics recorded them, by file name.
        public static Dictionary<string, long> Counts(string tcFolder)
        {
            Dictionary<string, long> loCounts = new Dictionary<string, long>();
            foreach (DataRow loRow in Stats(tcFolder).Rows)
                loCounts[Convert.ToString(loRow["filename"]).Substring(tcFolder.Length + 1)] = Convert.ToInt64(loRow["importedrecords"]);
            return loCounts;
        }
    }
}
