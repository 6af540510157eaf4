// Stand-in for Access's Jet engine through System.Data.OleDb, which runs only on Windows. Each
// Access file is a SQLite file (Microsoft.Data.Sqlite); the Jet SQL that the project sends is
// rewritten where SQLite reads it otherwise, and whole numbers come back as Int32, as Jet gives
// them. Only the members that the project calls are here.
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using Stubs;

namespace System.Data.OleDb
{
    public enum OleDbType
    {
        Date = 7
    }

    public static class OleDbSchemaGuid
    {
        public static readonly Guid Tables = Guid.NewGuid();
    }

    public class OleDbConnectionStringBuilder : DbConnectionStringBuilder
    {
        public OleDbConnectionStringBuilder() { }

        public OleDbConnectionStringBuilder(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string DataSource
        {
            get { return TryGetValue("Data Source", out object value) ? value.ToString() : ""; }
            set { this["Data Source"] = value; }
        }

        public string Provider
        {
            get { return TryGetValue("Provider", out object value) ? value.ToString() : ""; }
            set { this["Provider"] = value; }
        }
    }

    public class OleDbConnection : DbConnection
    {
        internal SqliteConnection sqlite;

        public OleDbConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        /// <summary>Given back as it was set; only its Data Source, the SQLite file, is read.</summary>
        public override string ConnectionString { get; set; }
        public override string Database => "";
        public override string DataSource => new OleDbConnectionStringBuilder(ConnectionString).DataSource;
        public override string ServerVersion => sqlite.ServerVersion;
        public override ConnectionState State => sqlite == null ? ConnectionState.Closed : ConnectionState.Open;

        public override void Open()
        {
            if (!File.Exists(DataSource))
                throw new FileNotFoundException(String.Format("Could not find file '{0}'.", DataSource));
            sqlite = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = DataSource, Pooling = false }.ToString());
            sqlite.Open();
        }

        public override void Close()
        {
            sqlite?.Dispose();
            sqlite = null;
        }

        public override void ChangeDatabase(string databaseName) => throw new NotSupportedException();
        public new OleDbTransaction BeginTransaction() => (OleDbTransaction)BeginDbTransaction(IsolationLevel.Unspecified);
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => new OleDbTransaction(this, sqlite.BeginTransaction());
        public new OleDbCommand CreateCommand() => new OleDbCommand(null, this);
        protected override DbCommand CreateDbCommand() => CreateCommand();

        /// <summary>
        /// Knows the table list (OleDbSchemaGuid.Tables) alone: a row with TABLE_NAME and TABLE_TYPE
        /// for each table, filtered by the fourth restriction, the table type, where one is given.
        /// </summary>
        public DataTable GetOleDbSchemaTable(Guid schema, object[] restrictions)
        {
            DataTable tables = new DataTable();
            tables.Columns.Add("TABLE_NAME");
            tables.Columns.Add("TABLE_TYPE");
            string type = restrictions != null && restrictions.Length > 3 ? restrictions[3] as string : null;
            if (type != null && type != "TABLE")
                return tables;
            using (OleDbCommand command = new OleDbCommand("SELECT name FROM sqlite_master WHERE type = 'table' AND substr(name, 1, 7) <> 'sqlite_'", this))
            using (OleDbDataReader reader = command.ExecuteReader())
                while (reader.Read())
                    tables.Rows.Add(reader.GetString(0), "TABLE");
            return tables;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Close();
            base.Dispose(disposing);
        }
    }

    public class OleDbTransaction : DbTransaction
    {
        private readonly OleDbConnection connection;
        private readonly SqliteTransaction inner;

        internal OleDbTransaction(OleDbConnection connection, SqliteTransaction inner)
        {
            this.connection = connection;
            this.inner = inner;
        }

        protected override DbConnection DbConnection => connection;
        public override IsolationLevel IsolationLevel => inner.IsolationLevel;
        public override void Commit() => inner.Commit();
        public override void Rollback() => inner.Rollback();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                inner.Dispose();
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Its parameters are positional, as in OLE DB: each ? takes the next parameter, whatever its
    /// name. Its commands join the connection's open transaction, if there is one. Commands on one
    /// connection may run from several threads; each call into SQLite holds the connection's lock.
    /// </summary>
    public class OleDbCommand : DbCommand
    {
        // Holds the parameters until they are bound, by position, to the SQLite command.
        private readonly SqliteCommand parameterHolder = new SqliteCommand();

        public OleDbCommand() { }

        public OleDbCommand(string commandText, OleDbConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        public override string CommandText { get; set; }
        public override int CommandTimeout { get; set; }
        public override CommandType CommandType { get; set; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        public new OleDbConnection Connection { get; set; }
        protected override DbConnection DbConnection { get => Connection; set => Connection = (OleDbConnection)value; }
        public new SqliteParameterCollection Parameters => parameterHolder.Parameters;
        protected override DbParameterCollection DbParameterCollection => Parameters;
        public new OleDbTransaction Transaction { get; set; }
        protected override DbTransaction DbTransaction { get => Transaction; set => Transaction = (OleDbTransaction)value; }
        public override void Cancel() { }
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() => new SqliteParameter();

        public new OleDbDataReader ExecuteReader() => ExecuteReader(CommandBehavior.Default);

        public new OleDbDataReader ExecuteReader(CommandBehavior behavior)
        {
            lock (Connection)
                return new OleDbDataReader(toSqlite().ExecuteReader(behavior), Connection);
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => ExecuteReader(behavior);

        public override int ExecuteNonQuery()
        {
            lock (Connection)
                return toSqlite().ExecuteNonQuery();
        }

        public override object ExecuteScalar()
        {
            using (OleDbDataReader reader = ExecuteReader())
                return reader.Read() ? reader.GetValue(0) : null;
        }

        /// <summary>
        /// Rewrites the Jet SQL that SQLite reads otherwise: #m/d/yyyy# dates become the text of a
        /// stored date, DELETE * loses its star, SELECT TOP n becomes LIMIT n, and each ? becomes a
        /// named parameter bound to the parameter at its position.
        /// </summary>
        private SqliteCommand toSqlite()
        {
            string sql = Regex.Replace(CommandText, @"#(\d{1,2})/(\d{1,2})/(\d{4})#",
                m => String.Format("'{0}-{1:00}-{2:00} 00:00:00'", m.Groups[3].Value, int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value)));
            sql = Regex.Replace(sql, @"^\s*DELETE\s+\*\s+FROM\b", "DELETE FROM", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"^\s*SELECT\s+TOP\s+(\d+)\s+(.*)$", "SELECT $2 LIMIT $1", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            int position = 0;
            SqliteCommand command = Connection.sqlite.CreateCommand();
            command.CommandText = Regex.Replace(sql, @"\?", m => "@p" + position++);
            for (int i = 0; i < Parameters.Count; i++)
                command.Parameters.AddWithValue("@p" + i, Parameters[i].Value ?? DBNull.Value);
            return command;
        }
    }

    public static class OleDbParameterCollectionExtensions
    {
        /// <summary>SQLite stores each value as it comes, so the OLE DB type is not kept.</summary>
        public static SqliteParameter Add(this SqliteParameterCollection parameters, string parameterName, OleDbType oleDbType)
        {
            return parameters.AddWithValue(parameterName, DBNull.Value);
        }
    }

    public class OleDbDataReader : DataReaderWrapper
    {
        private readonly OleDbConnection connection;

        internal OleDbDataReader(DbDataReader inner, OleDbConnection connection) : base(inner)
        {
            this.connection = connection;
        }

        public override Type GetFieldType(int ordinal) => wholeNumber(ordinal) ? typeof(int) : inner.GetFieldType(ordinal);

        public override object GetValue(int ordinal)
        {
            object value = inner.GetValue(ordinal);
            return value is long number && wholeNumber(ordinal) ? Convert.ToInt32(number) : value;
        }

        public override bool Read()
        {
            lock (connection)
                return inner.Read();
        }

        protected override void Dispose(bool disposing)
        {
            lock (connection)
                base.Dispose(disposing);
        }

        // Jet's whole-number columns (Integer, Long) give Int32.
        private bool wholeNumber(int ordinal) => inner.GetDataTypeName(ordinal).ToUpperInvariant().Contains("INT");
    }

    public class OleDbDataAdapter : DbDataAdapter
    {
        public OleDbDataAdapter(OleDbCommand selectCommand)
        {
            SelectCommand = selectCommand;
        }
    }

    public class OleDbCommandBuilder : DbCommandBuilder
    {
        public OleDbCommandBuilder(OleDbDataAdapter adapter)
        {
            QuotePrefix = "[";
            QuoteSuffix = "]";
            DataAdapter = adapter;
        }

        protected override void ApplyParameterInfo(DbParameter parameter, DataRow row, StatementType statementType, bool whereClause) { }
        protected override string GetParameterName(int parameterOrdinal) => "@p" + parameterOrdinal;
        protected override string GetParameterName(string parameterName) => "@" + parameterName;
        protected override string GetParameterPlaceholder(int parameterOrdinal) => "?";
        protected override void SetRowUpdatingHandler(DbDataAdapter adapter) { }
    }
}
