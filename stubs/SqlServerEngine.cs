// Part of the stand-in for SQL Server (none runs here): finds servers and databases under
// $SQLSERVER_ROOT and runs T-SQL on their SQLite files. It handles itself what SQLite has no
// word for: USE, CREATE, DROP and ALTER DATABASE, CREATE PROCEDURE and calls of procedures,
// sp_databases, information_schema.tables, sysobjects and sysindexes, and T-SQL's LIKE patterns.
// Everything else goes to SQLite as it is. A procedure's body takes one statement a line.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlClient
{
    internal static class SqlServerEngine
    {
        private static readonly string[] systemDatabases = { "master", "model", "msdb", "tempdb" };

        internal static string Root()
        {
            string root = Environment.GetEnvironmentVariable("SQLSERVER_ROOT");
            if (String.IsNullOrEmpty(root))
                throw new InvalidOperationException("SQLSERVER_ROOT names no folder of servers.");
            return root;
        }

        /// <summary>NAME is the folder ROOT/name, NAME\INSTANCE is ROOT/name/instance, in any case.</summary>
        internal static string ServerFolder(string server)
        {
            string folder = Root();
            foreach (string part in server.Split('\\').Where(p => p != ""))
            {
                folder = Directory.GetDirectories(folder).FirstOrDefault(d => Path.GetFileName(d).Equals(part, StringComparison.OrdinalIgnoreCase));
                if (folder == null)
                    throw new InvalidOperationException(String.Format("SQL Server '{0}' was not found.", server));
            }
            return folder;
        }

        /// <summary>The database's .mdf file, or null for a system database, which is held in memory.</summary>
        internal static string DatabaseFile(string serverFolder, string database)
        {
            database = Name(database);
            if (systemDatabases.Contains(database, StringComparer.OrdinalIgnoreCase))
                return null;
            return Directory.GetFiles(serverFolder, "*.mdf").FirstOrDefault(f => Path.GetFileNameWithoutExtension(f).Equals(database, StringComparison.OrdinalIgnoreCase))
                ?? throw new InvalidOperationException(String.Format("Cannot open database \"{0}\". It does not exist.", database));
        }

        private static string Name(string name) => name.Split('.').Last().Trim('[', ']');

        internal static int ExecuteNonQuery(SqlConnection connection, string sql, CommandType type, IDictionary<string, object> parameters)
        {
            using (DbDataReader reader = Execute(connection, sql, type, parameters))
            {
                while (reader.NextResult()) { }
                return reader.RecordsAffected;
            }
        }

        internal static DbDataReader Execute(SqlConnection connection, string sql, CommandType type, IDictionary<string, object> parameters)
        {
            Match m;
            if (type == CommandType.StoredProcedure)
                return sql.Equals("sp_databases", StringComparison.OrdinalIgnoreCase) ? databases(connection) : runProcedure(connection, sql, parameters);
            // Each of these forms is taken only when it is the whole command text; a batch that
            // joins USE or CREATE DATABASE with other statements goes to SQLite as it is, while
            // SQL Server runs each statement. A CREATE PROCEDURE whose name is taken adds a second
            // row here, where SQL Server refuses it.
            if ((m = statement(sql, @"USE\s+(\S+)")).Success)
                connection.Use(m.Groups[1].Value);
            else if ((m = statement(sql, @"CREATE\s+DATABASE\s*(\S+)")).Success)
                createDatabase(connection.serverFolder, Name(m.Groups[1].Value));
            else if ((m = statement(sql, @"DROP\s+DATABASE\s*(\S+)")).Success)
            {
                string file = DatabaseFile(connection.serverFolder, m.Groups[1].Value);
                File.Delete(file);
                File.Delete(LogFile(file));
            }
            else if (statement(sql, @"ALTER\s+DATABASE\b.*").Success)
            {
                // A database's settings have no effect on its SQLite file.
            }
            else if ((m = statement(sql, @"CREATE\s+PROC(?:EDURE)?\s+(\S+)\s.*")).Success)
                ExecuteNonQuery(connection, "INSERT INTO __procedures (name, definition) VALUES (@name, @definition)", CommandType.Text,
                    new Dictionary<string, object> { { "@name", Name(m.Groups[1].Value) }, { "@definition", sql } });
            else
                return query(connection.sqlite, sql, parameters);
            return new DataTable().CreateDataReader();
        }

        private static Match statement(string sql, string pattern) =>
            Regex.Match(sql, @"^(?:\s*--[^\n]*\n)*\s*" + pattern + @"\s*;?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        internal static string LogFile(string databaseFile) => Path.ChangeExtension(databaseFile, null) + "_log.ldf";

        private static void createDatabase(string serverFolder, string database)
        {
            string file = Path.Combine(serverFolder, database + ".mdf");
            if (systemDatabases.Contains(database, StringComparer.OrdinalIgnoreCase) || Directory.GetFiles(serverFolder, "*.mdf").Any(f => Path.GetFileNameWithoutExtension(f).Equals(database, StringComparison.OrdinalIgnoreCase)))
                throw new InvalidOperationException(String.Format("Database '{0}' already exists. Choose a different database name.", database));
            File.WriteAllBytes(LogFile(file), new byte[0]);
            using (SqliteConnection sqlite = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = file, Pooling = false }.ToString()))
            {
                sqlite.Open();
                // The database's own procedures, kept as the text that created them.
                Run(sqlite, "CREATE TABLE __procedures (name TEXT, definition TEXT)");
            }
        }

        private static DbDataReader databases(SqlConnection connection)
        {
            DataTable databases = new DataTable();
            // Only DATABASE_NAME is given, while SQL Server's sp_databases also gives
            // DATABASE_SIZE and REMARKS.
            databases.Columns.Add("DATABASE_NAME");
            foreach (string name in systemDatabases.Concat(Directory.GetFiles(connection.serverFolder, "*.mdf").Select(Path.GetFileNameWithoutExtension)))
                databases.Rows.Add(name);
            return databases.CreateDataReader();
        }

        private static DbDataReader query(SqliteConnection sqlite, string sql, IDictionary<string, object> parameters)
        {
            if (Regex.IsMatch(sql, "information_schema|sysobjects|sysindexes", RegexOptions.IgnoreCase))
                refreshCatalog(sqlite);
            SqliteCommand command = sqlite.CreateCommand();
            command.CommandText = sql;
            foreach (KeyValuePair<string, object> parameter in parameters)
                command.Parameters.AddWithValue(parameter.Key, parameter.Value ?? DBNull.Value);
            return command.ExecuteReader();
        }

        internal static void Run(SqliteConnection sqlite, string sql)
        {
            using (SqliteCommand command = sqlite.CreateCommand())
            {
                command.CommandText = sql;
                command.ExecuteNonQuery();
            }
        }

        /// <summary>Fills the catalog tables from SQLite's, with each user table's row count.</summary>
        private static void refreshCatalog(SqliteConnection sqlite)
        {
            Run(sqlite, "DELETE FROM information_schema.tables; DELETE FROM sysobjects; DELETE FROM sysindexes; " +
                "INSERT INTO information_schema.tables SELECT name, CASE type WHEN 'view' THEN 'VIEW' ELSE 'BASE TABLE' END FROM main.sqlite_master " +
                "WHERE type IN ('table', 'view') AND substr(name, 1, 7) <> 'sqlite_' AND name <> '__procedures'; " +
                "INSERT INTO sysobjects SELECT rowid, TABLE_NAME, 'U' FROM information_schema.tables WHERE TABLE_TYPE = 'BASE TABLE'");
            List<string> counts = new List<string>();
            using (SqliteCommand command = sqlite.CreateCommand())
            {
                command.CommandText = "SELECT id, name FROM sysobjects";
                using (SqliteDataReader reader = command.ExecuteReader())
                    while (reader.Read())
                        counts.Add(String.Format("INSERT INTO sysindexes SELECT {0}, count(*) FROM main.[{1}];", reader.GetInt64(0), reader.GetString(1)));
            }
            if (counts.Count > 0)
                Run(sqlite, String.Concat(counts));
        }

        /// <summary>T-SQL's LIKE: % and _ as in SQLite, [...] a set of characters, without regard to case.</summary>
        internal static bool Like(string pattern, string value)
        {
            if (pattern == null || value == null)
                return false;
            string regex = Regex.Replace(pattern, @"\[[^\]]*\]|%|_|[^\[%_]+",
                m => m.Value == "%" ? ".*" : m.Value == "_" ? "." : m.Value.StartsWith("[") ? m.Value : Regex.Escape(m.Value));
            // Case is always ignored here, while SQL Server follows the collation of the values
            // compared.
            return Regex.IsMatch(value, "^" + regex + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }

        private static DbDataReader runProcedure(SqlConnection connection, string name, IDictionary<string, object> parameters)
        {
            object definition;
            using (DbDataReader reader = query(connection.sqlite, "SELECT definition FROM __procedures WHERE name = @name COLLATE NOCASE",
                new Dictionary<string, object> { { "@name", Name(name) } }))
                definition = reader.Read() ? reader.GetValue(0) : null;
            if (definition == null)
                throw new InvalidOperationException(String.Format("Could not find stored procedure '{0}'.", name));
            Match procedure = Regex.Match((string)definition, @"^\s*CREATE\s+PROC(?:EDURE)?\s+\S+(.*?)\bAS\b(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            Dictionary<string, object> variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (Match parameter in Regex.Matches(procedure.Groups[1].Value, @"@\w+"))
                variables[parameter.Value] = parameters.TryGetValue(parameter.Value, out object value) ? value : null;
            string[] lines = procedure.Groups[2].Value.Split('\n').Select(l => l.Trim()).Where(l => l != "" && !l.StartsWith("--")).ToArray();
            for (int i = 0; i < lines.Length;)
                parse(connection, lines, ref i, variables)();
            // Rows from the procedure's SELECT statements are dropped and an empty reader is
            // returned, while SQL Server returns them as result sets.
            return new DataTable().CreateDataReader();
        }

        /// <summary>
        /// Reads the statement that starts at lines[i] into an action that runs it, and moves i past
        /// it: BEGIN ... END, WHILE, DECLARE, SET, EXEC(@variable), or else SQL with the variables
        /// as parameters. Each expression is handed to SQLite.
        /// </summary>
        private static Action parse(SqlConnection connection, string[] lines, ref int i, Dictionary<string, object> variables)
        {
            string line = lines[i++].TrimEnd(';');
            Match m;
            if (line.Equals("BEGIN", StringComparison.OrdinalIgnoreCase))
            {
                List<Action> block = new List<Action>();
                while (!lines[i].TrimEnd(';').Equals("END", StringComparison.OrdinalIgnoreCase))
                    block.Add(parse(connection, lines, ref i, variables));
                i++;
                return () => block.ForEach(statement => statement());
            }
            if ((m = Regex.Match(line, @"^WHILE\s+(.+)$", RegexOptions.IgnoreCase)).Success)
            {
                Action body = parse(connection, lines, ref i, variables);
                string condition = "CASE WHEN " + m.Groups[1].Value + " THEN 1 ELSE 0 END";
                return () => { while (Convert.ToInt64(evaluate(connection, condition, variables)) == 1) body(); };
            }
            if ((m = Regex.Match(line, @"^(?:DECLARE\s+(@\w+)\s+[^=]*?|SET\s+(@\w+)\s*)(?:=\s*(.+))?$", RegexOptions.IgnoreCase)).Success)
            {
                string variable = m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value;
                string expression = m.Groups[3].Success ? m.Groups[3].Value : null;
                return () => variables[variable] = expression == null ? null : evaluate(connection, expression, variables);
            }
            if ((m = Regex.Match(line, @"^EXEC(?:UTE)?\s*\(\s*(@\w+)\s*\)$", RegexOptions.IgnoreCase)).Success)
                return () => ExecuteNonQuery(connection, (string)variables[m.Groups[1].Value], CommandType.Text, new Dictionary<string, object>());
            return () => ExecuteNonQuery(connection, line, CommandType.Text, variables);
        }

        private static object evaluate(SqlConnection connection, string expression, Dictionary<string, object> variables)
        {
            using (DbDataReader reader = query(connection.sqlite, "SELECT " + expression, variables))
            {
                reader.Read();
                return reader.IsDBNull(0) ? null : reader.GetValue(0);
            }
        }
    }
}
