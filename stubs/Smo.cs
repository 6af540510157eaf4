// Stand-in for SQL Server Management Objects (SMO) and the server enumerator: no SQL Server runs
// here. Servers are folders under $SQLSERVER_ROOT, a database is a SQLite .mdf file with its
// _log.ldf beside it, and a backup is a copy of a database's .mdf, whose logical names are the
// backup file's name and that name with _log. Only the members that the project calls are here.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Microsoft.SqlServer.Management.Common
{
    public class ServerConnection
    {
        private SqlConnection connection;

        public ServerConnection() { }

        public ServerConnection(SqlConnection connection)
        {
            this.connection = connection;
        }

        public string ConnectionString { get; set; }
        public int StatementTimeout { get; set; }

        /// <summary>The connection it was given, or else one opened from ConnectionString.</summary>
        internal SqlConnection Connection
        {
            get
            {
                if (connection == null)
                {
                    connection = new SqlConnection(ConnectionString);
                    connection.Open();
                }
                return connection;
            }
        }

        /// <summary>Runs each batch of the script, the batches split by GO lines.</summary>
        public int ExecuteNonQuery(string sqlCommand)
        {
            int affected = 0;
            foreach (string batch in Regex.Split(sqlCommand, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase).Where(b => b.Trim() != ""))
                affected += SqlServerEngine.ExecuteNonQuery(Connection, batch, CommandType.Text, new Dictionary<string, object>());
            return affected;
        }

        public void BeginTransaction()
        {
            SqlServerEngine.Run(Connection.sqlite, "BEGIN");
            Connection.inTransaction = true;
        }

        public void CommitTransaction()
        {
            SqlServerEngine.Run(Connection.sqlite, "COMMIT");
            Connection.inTransaction = false;
        }

        public void Disconnect() => connection?.Close();
    }
}

namespace Microsoft.SqlServer.Management.Smo
{
    using Microsoft.SqlServer.Management.Common;

    public enum DeviceType { File }

    public enum DatabaseUserAccess { Multiple, Single, Restricted }

    public enum TerminationClause { FailOnOpenTransactions, RollbackTransactionsImmediately }

    public class Server
    {
        public Server(ServerConnection connection)
        {
            ConnectionContext = connection;
        }

        public ServerConnection ConnectionContext { get; }

        private Dictionary<string, Database> databases;

        /// <summary>The server's databases by name, in any case, read once as SMO does.</summary>
        public Dictionary<string, Database> Databases => databases ??=
            Directory.GetFiles(ConnectionContext.Connection.serverFolder, "*.mdf")
                .ToDictionary(Path.GetFileNameWithoutExtension, file => new Database(file), StringComparer.OrdinalIgnoreCase);

        /// <summary>Connections are not pooled, so no other process holds a database's file.</summary>
        public void KillAllProcesses(string databaseName) { }
    }

    public class Database
    {
        internal Database(string file)
        {
            FileGroups.Add(new FileGroup());
            FileGroups[0].Files.Add(new DataFile { FileName = file });
            LogFiles.Add(new DataFile { FileName = SqlServerEngine.LogFile(file) });
        }

        public List<FileGroup> FileGroups { get; } = new List<FileGroup>();
        public List<DataFile> LogFiles { get; } = new List<DataFile>();

        /// <summary>A SQLite file has no user access modes; the value is only kept.</summary>
        public DatabaseUserAccess UserAccess { get; set; }

        /// <summary>Applies UserAccess; with no user access modes in a SQLite file, there is nothing to apply.</summary>
        public void Alter(TerminationClause termination = TerminationClause.FailOnOpenTransactions) { }
    }

    public class FileGroup
    {
        public List<DataFile> Files { get; } = new List<DataFile>();
    }

    public class DataFile
    {
        public string FileName { get; set; }
    }

    public class RelocateFile
    {
        public string LogicalFileName { get; set; }
        public string PhysicalFileName { get; set; }
    }

    public class PercentCompleteEventArgs : EventArgs
    {
        public PercentCompleteEventArgs(int percent)
        {
            Percent = percent;
        }

        public int Percent { get; }
    }

    public delegate void PercentCompleteEventHandler(object sender, PercentCompleteEventArgs e);

    public class BackupDeviceList : List<string>
    {
        public void AddDevice(string name, DeviceType deviceType) => Add(name);
    }

    public class Restore
    {
        public BackupDeviceList Devices { get; } = new BackupDeviceList();
        public List<RelocateFile> RelocateFiles { get; } = new List<RelocateFile>();
        public string Database { get; set; }
        public bool NoRecovery { get; set; }
        public bool ReplaceDatabase { get; set; }
        public event PercentCompleteEventHandler PercentComplete;

        /// <summary>The backup's files by logical name: its data file, then its log file.</summary>
        public DataTable ReadFileList(Server server)
        {
            DataTable files = new DataTable();
            files.Columns.Add("LogicalName");
            string name = Path.GetFileNameWithoutExtension(Devices[0]);
            files.Rows.Add(name);
            files.Rows.Add(name + "_log");
            return files;
        }

        /// <summary>
        /// Writes the backup over the file relocated for its data file's logical name, raising
        /// PercentComplete at each tenth of the copy.
        /// </summary>
        public void SqlRestore(Server server)
        {
            string logicalName = ReadFileList(server).Rows[0][0].ToString();
            RelocateFile target = RelocateFiles.First(r => r.LogicalFileName.Equals(logicalName, StringComparison.OrdinalIgnoreCase));
            using (FileStream input = File.OpenRead(Devices[0]))
            using (FileStream output = File.Create(target.PhysicalFileName))
            {
                byte[] buffer = new byte[Math.Max(1, (input.Length + 9) / 10)];
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    output.Write(buffer, 0, read);
                    PercentComplete?.Invoke(this, new PercentCompleteEventArgs((int)(output.Length * 100 / input.Length)));
                }
            }
        }
    }
}

namespace System.Data.Sql
{
    public class SqlDataSourceEnumerator
    {
        public static SqlDataSourceEnumerator Instance { get; } = new SqlDataSourceEnumerator();

        /// <summary>A row for each server folder under the root, and one for each instance folder in it.</summary>
        public DataTable GetDataSources()
        {
            DataTable sources = new DataTable();
            sources.Columns.Add("ServerName");
            sources.Columns.Add("InstanceName");
            foreach (string server in Directory.GetDirectories(SqlServerEngine.Root()))
            {
                sources.Rows.Add(Path.GetFileName(server), "");
                foreach (string instance in Directory.GetDirectories(server))
                    sources.Rows.Add(Path.GetFileName(server), Path.GetFileName(instance));
            }
            return sources;
        }
    }
}
