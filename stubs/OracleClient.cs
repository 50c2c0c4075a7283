// Stand-in for the Oracle managed client (Oracle.ManagedDataAccess.Client), which is not served
// here. Only the members that the libraries call exist. Every call is handed on to the
// MySqlConnector package, talking to the project's database stand-in (MariaDB in its Oracle
// mode, see db/). The SQL goes to the server as it is given, except that :name placeholders
// outside string literals become the server's @name parameters.
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using MySqlConnector;

namespace Oracle.ManagedDataAccess.Client
{
    /// <summary>
    /// Six members only, where the Oracle client's OracleDbType has many more.
    /// </summary>
    public enum OracleDbType
    {
        Char,
        Date,
        Decimal,
        Double,
        Int64,
        Varchar2
    }

    public sealed class OracleConnection : IDisposable
    {
        internal readonly MySqlConnection Inner;
        internal OracleTransaction OpenTransaction;

        public OracleConnection(string tcConnectionstring)
        {
            Inner = new MySqlConnection(tcConnectionstring);
        }

        public string ConnectionString
        {
            get { return Inner.ConnectionString; }
            set { Inner.ConnectionString = value; }
        }

        public ConnectionState State => Inner.State;

        public void Open() => Inner.Open();

        public void Close()
        {
            OpenTransaction = null;
            Inner.Close();
        }

        public OracleTransaction BeginTransaction()
        {
            OpenTransaction = new OracleTransaction(this, Inner.BeginTransaction());
            return OpenTransaction;
        }

        public OracleCommand CreateCommand() => new OracleCommand("", this);

        public void Dispose()
        {
            OpenTransaction = null;
            Inner.Dispose();
        }
    }

    public sealed class OracleTransaction : IDisposable
    {
        private readonly OracleConnection moConnection;
        internal readonly MySqlTransaction Inner;

        internal OracleTransaction(OracleConnection toConnection, MySqlTransaction toInner)
        {
            moConnection = toConnection;
            Inner = toInner;
        }

        public void Commit()
        {
            Inner.Commit();
            Finish();
        }

        public void Rollback()
        {
            Inner.Rollback();
            Finish();
        }

        public void Dispose()
        {
            Inner.Dispose();
            Finish();
        }

        private void Finish()
        {
            if (moConnection.OpenTransaction == this) moConnection.OpenTransaction = null;
        }
    }

    public sealed class OracleParameter : IDisposable
    {
        public OracleParameter(string tcName, object toValue)
        {
            ParameterName = tcName;
            Value = toValue;
        }

        public OracleParameter(string tcName, OracleDbType tnType)
        {
            ParameterName = tcName;
            OracleDbType = tnType;
        }

        public OracleParameter(string tcName, OracleDbType tnType, ParameterDirection tnDirection)
            : this(tcName, tnType)
        {
            Direction = tnDirection;
        }

        public OracleParameter(string tcName, OracleDbType tnType, int tnSize, ParameterDirection tnDirection)
            : this(tcName, tnType, tnDirection)
        {
            Size = tnSize;
        }

        public string ParameterName { get; set; }
        /// <summary>
        /// OracleDbType, Size and Direction are stored but never read by ToServerCommand. The value
        /// goes to the server with its own .NET type, and an output parameter is sent as an input
        /// whose Value is not written back. The Oracle client instead converts to the given type
        /// and fills in output values after execution.
        /// </summary>
        public OracleDbType OracleDbType { get; set; } = OracleDbType.Varchar2;
        public ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public int Size { get; set; }
        public object Value { get; set; }

        // The name as the server's parameter, without Oracle's leading colon.
        internal string BareName => (ParameterName ?? "").TrimStart(':');

        public void Dispose() { }
    }

    public sealed class OracleParameterCollection : List<OracleParameter>
    {
        public new OracleParameter Add(OracleParameter toParameter)
        {
            base.Add(toParameter);
            return toParameter;
        }

        public OracleParameter Add(string tcName, object toValue) => Add(new OracleParameter(tcName, toValue));

        public OracleParameter Add(string tcName, OracleDbType tnType) => Add(new OracleParameter(tcName, tnType));
    }

    public sealed class OracleCommand : IDisposable
    {
        public OracleCommand(string tcCommandtext, OracleConnection toConnection)
        {
            CommandText = tcCommandtext;
            Connection = toConnection;
        }

        public string CommandText { get; set; } = "";
        public OracleConnection Connection { get; set; }
        public OracleTransaction Transaction { get; set; }
        /// <summary>
        /// This is never read: the text always runs as SQL, so CommandType.StoredProcedure does not
        /// make it a procedure call as it would in the Oracle client.
        /// </summary>
        public CommandType CommandType { get; set; } = CommandType.Text;
        public bool BindByName { get; set; }
        public int ArrayBindCount { get; set; }
        public OracleParameterCollection Parameters { get; } = new OracleParameterCollection();

        /// <summary>
        /// Runs the statement; with ArrayBindCount set it runs once per array element, each
        /// parameter giving that element, and returns the rows of all runs added up. A server
        /// error is thrown again from here (and from Fill), so that, as with the shipped client,
        /// its stack trace holds no frame of MySqlConnector (stubs/ is built without line numbers).
        /// </summary>
        public int ExecuteNonQuery()
        {
            try
            {
                if (ArrayBindCount <= 0)
                {
                    using (MySqlCommand loCommand = ToServerCommand(-1)) return loCommand.ExecuteNonQuery();
                }
                int lnRows = 0;
                for (int lnElement = 0; lnElement < ArrayBindCount; lnElement++)
                {
                    // Each element runs as its own server statement, where the Oracle client sends
                    // the whole array in a single execution.
                    using (MySqlCommand loCommand = ToServerCommand(lnElement)) lnRows += loCommand.ExecuteNonQuery();
                }
                return lnRows;
            }
            catch (MySqlException loError)
            {
                // The Oracle client throws OracleException here. This stub, as Fill does too,
                // throws a DataException carrying the server's message, so a catch of
                // OracleException misses it.
                throw new DataException(loError.Message, loError);
            }
        }

        public void Dispose() { }

        // The command as the server takes it: placeholders renamed, parameters bound by name
        // (or, without BindByName, by their order of occurrence as Oracle does), and the
        // connection's open transaction joined.
        internal MySqlCommand ToServerCommand(int tnElement)
        {
            List<string> laPlaceholders;
            string lcSql = RenamePlaceholders(CommandText, BindByName, out laPlaceholders);
            MySqlCommand loCommand = new MySqlCommand(lcSql, Connection.Inner);
            OracleTransaction loTransaction = Transaction ?? Connection.OpenTransaction;
            if (loTransaction != null) loCommand.Transaction = loTransaction.Inner;
            for (int lnIndex = 0; lnIndex < Parameters.Count; lnIndex++)
            {
                OracleParameter loParameter = Parameters[lnIndex];
                string lcName = BindByName ? loParameter.BareName : "p" + lnIndex;
                if (!BindByName && lnIndex >= laPlaceholders.Count) break;
                object loValue = loParameter.Value;
                if (tnElement >= 0 && loValue is Array laValues) loValue = laValues.GetValue(tnElement);
                loCommand.Parameters.AddWithValue("@" + lcName, loValue ?? DBNull.Value);
            }
            return loCommand;
        }

        // Replaces each :name outside quotes and comments by @name (with BindByName) or by @pN,
        // N counting the placeholders in order.
        internal static string RenamePlaceholders(string tcSql, bool tlByName, out List<string> taPlaceholders)
        {
            taPlaceholders = new List<string>();
            StringBuilder loSql = new StringBuilder(tcSql.Length);
            int lnPos = 0;
            while (lnPos < tcSql.Length)
            {
                char lcChar = tcSql[lnPos];
                if (lcChar == '\'' || lcChar == '"')
                {
                    int lnEnd = tcSql.IndexOf(lcChar, lnPos + 1);
                    while (lnEnd >= 0 && lnEnd + 1 < tcSql.Length && tcSql[lnEnd + 1] == lcChar)
                        lnEnd = tcSql.IndexOf(lcChar, lnEnd + 2);
                    lnEnd = lnEnd < 0 ? tcSql.Length : lnEnd + 1;
                    loSql.Append(tcSql, lnPos, lnEnd - lnPos);
                    lnPos = lnEnd;
                }
                else if (lcChar == '-' && lnPos + 1 < tcSql.Length && tcSql[lnPos + 1] == '-')
                {
                    int lnEnd = tcSql.IndexOf('\n', lnPos);
                    lnEnd = lnEnd < 0 ? tcSql.Length : lnEnd;
                    loSql.Append(tcSql, lnPos, lnEnd - lnPos);
                    lnPos = lnEnd;
                }
                else if (lcChar == ':' && lnPos + 1 < tcSql.Length && (char.IsLetter(tcSql[lnPos + 1]) || tcSql[lnPos + 1] == '_'))
                {
                    int lnEnd = lnPos + 1;
                    while (lnEnd < tcSql.Length && (char.IsLetterOrDigit(tcSql[lnEnd]) || tcSql[lnEnd] == '_')) lnEnd++;
                    string lcName = tcSql.Substring(lnPos + 1, lnEnd - lnPos - 1);
                    loSql.Append('@').Append(tlByName ? lcName : "p" + taPlaceholders.Count);
                    taPlaceholders.Add(lcName);
                    lnPos = lnEnd;
                }
                else
                {
                    loSql.Append(lcChar);
                    lnPos++;
                }
            }
            return loSql.ToString();
        }
    }

    public sealed class OracleDataAdapter : IDisposable
    {
        public OracleDataAdapter() { }

        public OracleDataAdapter(OracleCommand toSelectcommand)
        {
            SelectCommand = toSelectcommand;
        }

        public OracleDataAdapter(string tcSql, OracleConnection toConnection)
        {
            SelectCommand = new OracleCommand(tcSql, toConnection);
        }

        public OracleDataAdapter(string tcSql, string tcConnectionstring)
            : this(tcSql, new OracleConnection(tcConnectionstring)) { }

        public OracleCommand SelectCommand { get; set; }

        public int Fill(DataTable toTable)
        {
            try
            {
                using (MySqlCommand loCommand = SelectCommand.ToServerCommand(-1))
                using (MySqlDataAdapter loAdapter = new MySqlDataAdapter(loCommand))
                    return loAdapter.Fill(toTable);
            }
            catch (MySqlException loError)
            {
                throw new DataException(loError.Message, loError);
            }
        }

        public void Dispose() { }
    }
}
