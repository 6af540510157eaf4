/*
 * Copies every non-skipped table from three Access files into the SQL Server destination, using
 * one SQLTableCopy per table, with the tables of each file handled in parallel. The files are
 * processed in turn, because copyFromAllSourceTables blocks until its parallel loop ends. Status
 * events from each table copy are re-raised as this command's own, so subscribers receive them on
 * worker threads.
 */
using GarsaLor.Properties;
using System;
using System.Collections.Concurrent;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Threading.Tasks;

namespace GarsaLor
{
    public class CopyTableDataCommand : Command
    {
        public CopyTableDataCommand(AccessDataSource source, SQLServerDestination destination) 
            : base(source, destination)
        {
            beforeStatus = "Starting Data Transfer Process";
            afterStatus = "Finished Data Transfer Process";
        }

        protected override void executeCommand()
        {
            copyFromAllSourceTables(source.GetConnectionString());
            // The sibling files are reached by lowercasing the whole connection string and
            // swapping the file name. The path only changes when it contains abms60.mdb in any
            // case; otherwise the same file is read again.
            copyFromAllSourceTables(source.GetConnectionString().ToLower().Replace("abms60.mdb", "abms60s.mdb"));
            copyFromAllSourceTables(source.GetConnectionString().ToLower().Replace("abms60.mdb", "machine.mdb"));
        }

        private void copyFromAllSourceTables(String sourceConnectionString)
        {
            
            using (OleDbConnection sourceConnection = new OleDbConnection(sourceConnectionString))
            {
                sourceConnection.Open();
                // The open connection serves the table listing; after that it only lends its
                // connection string to the per-table connections.
                processParallel(SourceTableProvider.GetSourceTables(sourceConnection, new CompositeSkippedTableChecker()), sourceConnection);
                sourceConnection.Close();
            }
        }

        /// <summary>
        /// Tables are copied in parallel. Each gets its own SQL connection and its own OLE DB
        /// source connection, as neither may be used by several threads at once.
        /// </summary>
        private void processParallel(String[] tables, OleDbConnection sourceConnection)
        {
            // Avoid locking on exceptions list
            ConcurrentQueue<Exception> exceptions = new ConcurrentQueue<Exception>();
            ParallelOptions options = new ParallelOptions();
            // The default options leave the degree of parallelism to the scheduler.
            Parallel.ForEach(tables, options, currentTable =>
            {
                try
                {
                    using (OleDbConnection tableSourceConnection = new OleDbConnection(sourceConnection.ConnectionString))
                    using (SqlConnection destConnection = new SqlConnection(destination.GetConnectionString()))
                    {
                        tableSourceConnection.Open();
                        destConnection.Open();
                        copyTable(currentTable, tableSourceConnection, destConnection);
                    }
                }
                catch (Exception ex)
                {
                    // A failing table does not stop the others; its exception is kept and the loop
                    // goes on.
                    exceptions.Enqueue(ex);
                    return;
                }
            });

            // All failures surface together, and only after every table has been tried.
            if (exceptions.Count > 0) throw new AggregateException(exceptions);
        }

        private void copyTable(String currentTable, OleDbConnection sourceConnection, SqlConnection destConnection)
        {
            SQLTableCopy copier = new SQLTableCopy(source, destination, currentTable, sourceConnection, destConnection);
            copier.StatusChanged += new EventHandler<StatusChangedEventArgs>(copier_StatusChanged);
            copier.Execute();
        }

        /// <summary>
        /// Forwards a table copier's status with this command as the sender.
        /// </summary>
        void copier_StatusChanged(object sender, StatusChangedEventArgs e)
        {
            onStatusChanged(e);
        }
    }
}
