/*
 * Gives each test its own copy of the sample Access data and its own empty SQL Server folder. All
 * instances share one temporary root per test run, and the static constructor points
 * SQLSERVER_ROOT at its servers folder before any instance exists. Each instance adds a random
 * Access folder and a random server name under that root. The constructor builds the three .mdb
 * files as SQLite files from .sql scripts copied beside the test assembly. Execute and Rows let
 * tests read and change those files directly, bypassing the library.
 */
using System;
using System.IO;
using Microsoft.Data.Sqlite;
using ZenvaRex;

namespace Tests
{
    /// <summary>
    /// A copy of the sample Access files in a new lowercase folder, and a new server folder of its
    /// own under the one SQLSERVER_ROOT that all tests share.
    /// </summary>
    public sealed class Sandbox
    {
        private static readonly string root = Path.Combine(Path.GetTempPath(), "transfertests" + Guid.NewGuid().ToString("N"));

        static Sandbox()
        {
            // The engine reads this variable on each call, so setting it once here serves every
            // server folder made under this root.
            Environment.SetEnvironmentVariable("SQLSERVER_ROOT", Path.Combine(root, "servers"));
        }

        public readonly string Folder = Path.Combine(root, Guid.NewGuid().ToString("N"));
        /// <summary>
        /// A random name keeps parallel tests from sharing a server folder or its LANKAR.mdf.
        /// </summary>
        public readonly string Server = "server" + Guid.NewGuid().ToString("N");

        public Sandbox()
        {
            Directory.CreateDirectory(Folder);
            Directory.CreateDirectory(ServerFolder);
            foreach (string name in new[] { "abms60", "abms60s", "machine" })
                Execute(Path.Combine(Folder, name + ".mdb"), File.ReadAllText(Path.Combine(AppContext.BaseDirectory, name + ".sql")));
        }

        public string ServerFolder => Path.Combine(root, "servers", Server);
        public string AccessFile => Path.Combine(Folder, "abms60.mdb");
        public string DestinationFile => Path.Combine(ServerFolder, "LANKAR.mdf");
        /// <summary>
        /// master is a system database, so connecting to it opens no .mdf file and LANKAR can still
        /// be created.
        /// </summary>
        public string MasterConnectionString => String.Format("Data Source={0};Initial Catalog=master", Server);

        /// <summary>Creates the destination database with its tables, as the library's host does.</summary>
        public void CreateDestination()
        {
            DatabaseBuilder builder = new DatabaseBuilder(MasterConnectionString);
            builder.CreateBaseSQLDatabase();
            builder.CreateTables();
        }

        public static object Execute(string file, string sql)
        {
            // Pooling is off, so the file is closed once the call returns and can be copied or
            // deleted.
            using (SqliteConnection connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = file, Pooling = false }.ToString()))
            using (SqliteCommand command = connection.CreateCommand())
            {
                connection.Open();
                command.CommandText = sql;
                return command.ExecuteScalar();
            }
        }

        public static string Rows(string file, string sql)
        {
            // The inner query must name its column row; its values are joined with spaces, and no
            // rows give "".
            return Convert.ToString(Execute(file, "SELECT group_concat(row, ' ') FROM (" + sql + ")"));
        }
    }
}
