// The README's example: it plays the front end's part only. It hands riskinfo an ldclasslibrary
// with an open connection to the database stand-in (ORACLE_STANDIN, printed by db/start.sh) and
// calls Omnesysdirectdeposit with the margin file, firm filter and formula of its command line.
using System;
using System.Data;
using Oracle.ManagedDataAccess.Client;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] taArgs)
        {
            if (taArgs.Length < 3)
            {
                Console.Error.WriteLine("usage: dotnet run --project example -- MARGINFILE FIRMFILTER FORMULA [FOLDER]");
                return 2;
            }
            Ldcommon.ldclasslibrary loLdcommon = new Ldcommon.ldclasslibrary();
            loLdcommon.gcConn = new OracleConnection(Environment.GetEnvironmentVariable("ORACLE_STANDIN"));
            loLdcommon.gcConn.Open();

            new riskdetails.riskinfo().Omnesysdirectdeposit(taArgs[1], taArgs.Length > 3 ? taArgs[3] : ".", out DataTable loFilename,
                loLdcommon, taArgs[0], "directdeposit_" + taArgs[2] + ".txt", taArgs[2], DateTime.Today);

            Console.WriteLine("gcErrormessage: " + loLdcommon.gcErrormessage);
            if (loFilename == null || loFilename.Rows.Count == 0) return 1;
            string lcFile = Convert.ToString(loFilename.Rows[0]["FILENAME"]);
            Console.WriteLine("file: " + lcFile);
            Console.Write(System.IO.File.ReadAllText(lcFile));
            return 0;
        }
    }
}
