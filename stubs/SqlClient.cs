// Stand-in for SQL Server's client, System.Data.SqlClient: no SQL Server runs here. A server is a
// folder under $SQLSERVER_ROOT and each of its databases a SQLite file (Microsoft.Data.Sqlite);
// SqlServerEngine runs the T-SQL. Only the members that the project calls are here.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Microsoft.Data.Sqlite;
using Stubs;

namespace System.Data.SqlClient
{
    public class SqlConnectionStringBuilder : DbConnectionStringBuilder
    {
        public SqlConnectionStringBuilder() { }

        public SqlConnectionStringBuilder(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string DataSource
        {
            get { return TryGetValue("Data Source", out object value) ? value.ToString() : ""; }
            set { this["Data Source"] = value; }
        }

        public string InitialCatalog
        {
            get { return TryGetValue("Initial Catalog", out object value) ? value.ToString() : ""; }
            set { this["Initial Catalog"] = value; }
        }

        public bool IntegratedSecurity
        {
            get { return TryGetValue("Integrated Security", out object value) && Convert.ToBoolean(value); }
            set { this["Integrated Security"] = value; }
        }
    }

    /// <summary>
    /// Unlike the real SqlConnection, this class does not derive from DbConnection and has no State
    /// or BeginTransaction; transactions go through ServerConnection or SqliteConnection.
    /// </summary>
    public class SqlConnection : IDisposable
    {
        internal SqliteConnection sqlite;
        internal string serverFolder;
        internal bool inTransaction;

        public SqlConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string ConnectionString { get; set; }

        public void Open()
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(ConnectionString);
            serverFolder = SqlServerEngine.ServerFolder(builder.DataSource);
            // Opening an open connection swaps in a new SQLite connection here, whereas the real
            // SqlConnection throws InvalidOperationException.
            Use(builder.InitialCatalog == "" ? "master" : builder.InitialCatalog);
        }

        /// <summary>
        /// Makes the named database the current one. A transaction that is open goes on in the new
        /// database: SQLite's transactions don't span files, so the old one's part is committed.
        /// </summary>
        internal void Use(string database)
        {
            string file = SqlServerEngine.DatabaseFile(serverFolder, database);
            if (inTransaction)
                SqlServerEngine.Run(sqlite, "COMMIT");
            Close();
            sqlite = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = file ?? ":memory:", Pooling = false }.ToString());
            sqlite.Open();
            sqlite.CreateFunction("like", (string pattern, string value) => SqlServerEngine.Like(pattern, value));
            SqlServerEngine.Run(sqlite, "ATTACH ':memory:' AS information_schema; " +
                "CREATE TABLE information_schema.tables (TABLE_NAME TEXT, TABLE_TYPE TEXT); " +
                "CREATE TEMP TABLE sysobjects (id INTEGER, name TEXT, type TEXT); " +
                "CREATE TEMP TABLE sysindexes (id INTEGER, rows INTEGER)");
            if (inTransaction)
                SqlServerEngine.Run(sqlite, "BEGIN");
        }

        public void Close()
        {
            sqlite?.Dispose();
            sqlite = null;
        }

        public void Dispose() => Close();

        public SqlCommand CreateCommand() => new SqlCommand(null, this);
    }

    public class SqlParameterCollection : Dictionary<string, object>
    {
        /// <summary>
        /// Returns nothing, while the real AddWithValue returns the SqlParameter that it adds.
        /// </summary>
        public void AddWithValue(string parameterName, object value) => Add(parameterName, value);
    }

    public class SqlCommand : IDisposable
    {
        public SqlCommand() { }

        public SqlCommand(string commandText, SqlConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        public SqlConnection Connection { get; set; }
        public string CommandText { get; set; }
        public CommandType CommandType { get; set; } = CommandType.Text;
        public SqlParameterCollection Parameters { get; } = new SqlParameterCollection();

        public SqlDataReader ExecuteReader() => new SqlDataReader(SqlServerEngine.Execute(Connection, CommandText, CommandType, Parameters));

        public int ExecuteNonQuery() => SqlServerEngine.ExecuteNonQuery(Connection, CommandText, CommandType, Parameters);

        public object ExecuteScalar()
        {
            using (SqlDataReader reader = ExecuteReader())
                return reader.Read() ? reader.GetValue(0) : null;
        }

        public void Dispose() { }
    }

    public class SqlDataReader : DataReaderWrapper
    {
        internal SqlDataReader(DbDataReader inner) : base(inner) { }
    }

    /// <summary>Inserts what a data reader holds, row by row in one transaction.</summary>
    public class SqlBulkCopy : IDisposable
    {
        private readonly SqlConnection connection;

        public SqlBulkCopy(SqlConnection connection)
        {
            this.connection = connection;
        }

        public string DestinationTableName { get; set; }

        /// <summary>Source column names with the destination column that each fills.</summary>
        public Dictionary<string, string> ColumnMappings { get; } = new Dictionary<string, string>();

        /// <summary>
        /// With no column mappings, the real SqlBulkCopy maps the columns by position; here the
        /// INSERT names only mapped columns, so an empty mapping list copies no columns.
        /// </summary>
        public void WriteToServer(IDataReader reader)
        {
            string[] sources = ColumnMappings.Keys.ToArray();
            using (SqliteTransaction transaction = connection.sqlite.BeginTransaction())
            using (SqliteCommand command = connection.sqlite.CreateCommand())
            {
                command.CommandText = String.Format("INSERT INTO {0} ({1}) VALUES ({2})", DestinationTableName,
                    String.Join(", ", ColumnMappings.Values.Select(column => "[" + column + "]")),
                    String.Join(", ", sources.Select((column, i) => "@p" + i)));
                for (int i = 0; i < sources.Length; i++)
                    command.Parameters.Add(new SqliteParameter("@p" + i, null));
                while (reader.Read())
                {
                    for (int i = 0; i < sources.Length; i++)
                        command.Parameters[i].Value = reader[sources[i]] ?? DBNull.Value;
                    command.ExecuteNonQuery();
                }
                transaction.Commit();
            }
        }

        public void Dispose() { }
    }
}
