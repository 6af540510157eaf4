/*
 * Tests the ZenvaRex library against the SQLite-backed server under the sandbox. DatabaseBuilder
 * must create the destination database with its tables and two procedures, and must refuse a
 * second one. ServerBrowser must list the sandbox's server, its instance folders and its user
 * databases. SQLRestore must restore a backup with progress reports, and must refuse a backup
 * whose name differs from the target.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Xunit;
using ZenvaRex;

namespace Tests
{
    public class LibraryTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own Access folder and
        /// its own server folder.
        /// </summary>
        private readonly Sandbox sandbox = new Sandbox();

        [Fact]
        public void CreatesTheDatabaseWithItsTablesAndProcedures()
        {
            sandbox.CreateDestination();

            // The engine's own __procedures table is left out of the count, so only the created
            // tables are counted.
            Assert.Equal(23L, Sandbox.Execute(sandbox.DestinationFile, "SELECT count(*) FROM sqlite_master WHERE type = 'table' AND name <> '__procedures'"));
            Assert.Equal("CreateLineOfCreditTables CreateSupplierTables", Sandbox.Rows(sandbox.DestinationFile, "SELECT name AS row FROM __procedures ORDER BY 1"));
            // LANKAR.mdf now exists, so a second create on the same server must fail with the
            // engine's "already exists" message.
            Exception e = Assert.ThrowsAny<Exception>(() => new DatabaseBuilder(sandbox.MasterConnectionString).CreateBaseSQLDatabase());
            Assert.Contains("already exists", e.Message);
        }

        [Fact]
        public void ListsInstancesAndUserDatabases()
        {
            // A subfolder of the server folder is read as an instance, so this gives the instance
            // name server\second.
            Directory.CreateDirectory(Path.Combine(sandbox.ServerFolder, "second"));
            sandbox.CreateDestination();
            ServerBrowser browser = new ServerBrowser();

            Assert.Contains(sandbox.Server, browser.GetServerInstances());
            Assert.Contains(sandbox.Server + "\\second", browser.GetServerInstances());
            // Only LANKAR is expected, so master, model, msdb and tempdb must not appear in the
            // list.
            Assert.Equal(new[] { "LANKAR" }, browser.GetServerDatabases(sandbox.MasterConnectionString));
        }

        [Fact]
        public void RestoresABackupReportingProgress()
        {
            sandbox.CreateDestination();
            string backup = Path.Combine(sandbox.Folder, "LANKAR.bak");
            // The backup is copied before the row below is inserted, so a working restore leaves
            // wo with no rows.
            File.Copy(sandbox.DestinationFile, backup);
            Sandbox.Execute(sandbox.DestinationFile, "INSERT INTO wo VALUES (1, 2)");
            List<int> progress = new List<int>();
            SQLRestore restore = new SQLRestore();
            // Each report is kept so the test can check that there was more than one and that the
            // last was 100.
            restore.PercentCompleted += progress.Add;

            restore.Restore(sandbox.MasterConnectionString, "LANKAR", backup, true);

            Assert.Equal(0L, Sandbox.Execute(sandbox.DestinationFile, "SELECT count(*) FROM wo"));
            Assert.Equal(100, progress[progress.Count - 1]);
            Assert.True(progress.Count > 1);
        }

        [Fact]
        public void RefusesABackupOfAnotherLogicalName()
        {
            sandbox.CreateDestination();
            string backup = Path.Combine(sandbox.Folder, "OTHER.bak");
            // The backup holds the same tables as LANKAR, but its file is named OTHER.bak.
            File.Copy(sandbox.DestinationFile, backup);

            COMException e = Assert.Throws<COMException>(() => new SQLRestore().Restore(sandbox.MasterConnectionString, "LANKAR", backup, true));

            Assert.StartsWith("Database Names Must Match.", e.Message);
        }
    }
}
