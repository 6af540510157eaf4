/*
 * Replaces the destination database with a fresh one. It first lists the destination's tables and
 * refuses to continue unless all nine expected table names are present, then checks that the
 * create-tables script can be read. It then drops and recreates LANKAR through a connection to
 * master and runs the script inside one transaction.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;

namespace GarsaLor
{
    public class DestinationTableCleanerCommand : Command
    {

        /// <summary>
        /// Carries the first expected table name found missing, in the order checkIfLankarDatabase
        /// tests them.
        /// </summary>
        public class NotALankarDatabaseException : Exception
        {
            public String MissingTable { get; set; }

            public NotALankarDatabaseException(string MissingTable)
            {
                this.MissingTable = MissingTable;
            } 
        }
        public DestinationTableCleanerCommand(AccessDataSource source, SQLServerDestination destination) 
            : base(source, destination)
        {
            beforeStatus = "Starting Clean Up Process";
            afterStatus = "Clean Up Process Complete";
        }

        protected override void executeCommand()
        {
            List<String> allTables = new List<String>();
            allTables.AddRange(getTables(destination.GetConnectionString()));
            checkIfLankarDatabase(allTables);
            deleteData();
        }

        private void checkIfLankarDatabase(List<String> tables)
        {
            checkIfTableExists(tables, "ar");
            checkIfTableExists(tables, "arpaymentitems");
            checkIfTableExists(tables, "wo");
            checkIfTableExists(tables, "woparts");
            checkIfTableExists(tables, "bankrecondetails");
            checkIfTableExists(tables, "chartofaccountsglpostingtable");
            checkIfTableExists(tables, "lnflag");
            checkIfTableExists(tables, "SalesClassInventoryIndexPricing");
            checkIfTableExists(tables, "wopaymentadv");
        }

        private static void checkIfTableExists(List<String> tables, String tableName)
        {
            // Both sides are lowercased, so ar, AR and Ar all match.
            if (!tables.Exists(f => f.ToLower() == tableName.ToLower()))
                throw new NotALankarDatabaseException(tableName);
        }

        private void deleteData()
        {
            onStatusChanged(new StatusChangedEventArgs("Deleting Database"));
            checkIfScriptsExist();
            //Delete the existing database and create a new one
            using (SqlConnection conn = new SqlConnection(Regex.Replace(destination.GetConnectionString(), "initial catalog=lankar", "initial catalog=master", RegexOptions.IgnoreCase)))
            {
                // The catalog is switched to master because a database cannot be dropped from a
                // connection that is using it. The match ignores case, but only the exact text
                // initial catalog=lankar is replaced.
                conn.Open();
                Server server = new Server(new ServerConnection(conn));
                // Zero lifts the statement time limit for the drop, create and script below.
                server.ConnectionContext.StatementTimeout = 0;
                // Single-user mode with immediate rollback ends other sessions, so they cannot
                // block the drop that follows.
                server.ConnectionContext.ExecuteNonQuery(@"ALTER DATABASE[LANKAR] SET SINGLE_USER WITH ROLLBACK IMMEDIATE");
                server.ConnectionContext.ExecuteNonQuery(@"DROP DATABASE [LANKAR]");
                server.ConnectionContext.ExecuteNonQuery(@"CREATE DATABASE [LANKAR]");
                onStatusChanged(new StatusChangedEventArgs("Creating Database"));
                // The commit is reached only if the whole script runs without throwing.
                server.ConnectionContext.BeginTransaction();
                server.ConnectionContext.ExecuteNonQuery(getCreateTablesScript());
                server.ConnectionContext.CommitTransaction();
                server.ConnectionContext.ExecuteNonQuery("ALTER DATABASE [LANKAR] SET AUTO_CLOSE OFF WITH NO_WAIT");
                conn.Close();
            }
        }

        private void checkIfScriptsExist()
        {
            // The script is read here and again when it runs, so an unreadable or empty file stops
            // the command before the database is dropped.
            if (getCreateTablesScript().Length == 0)
                throw new ApplicationException("Unable to read create tables script.");
        }

        private string getCreateTablesScript()
        {
            // In the debugger the current directory is the bin\debug directory .. don't know why
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            // The current directory was just set to the application base, so this reads
            // scripts\base1100.sql from the folder one level above it. That directory change stays
            // in effect for the whole process.
            return File.ReadAllText(Path.Combine("..", "scripts", "base1100.sql"));
        }

        private String[] getTables(String connectionString)
        {
            using (SqlConnection destConn = new SqlConnection(connectionString))
            {
                destConn.Open();
                // GetTables consumes the reader internally, so the connection can close as soon as
                // the names are returned.
                return DestinationTableProvider.GetTables(destConn);
            }
        }
    }
}
