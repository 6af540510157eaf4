/*
 * Tests the GarsaLor transfer commands one at a time, each built from an AccessDataSource on the
 * sandbox's abms60.mdb and a SQLServerDestination on the sandbox's server. The constructor creates
 * the destination database and its tables anew for each test. Results are read straight from the
 * SQLite files on both sides with Sandbox.Rows, whose inner queries name their column row. The
 * copy tests run the supplier and credit table commands first, so the numbered tables exist before
 * CopyTableDataCommand fills them.
 */
using System;
using System.IO;
using System.Linq;
using GarsaLor;
using Xunit;

namespace Tests
{
    public class TransferTests
    {
        private readonly Sandbox sandbox = new Sandbox();
        private readonly AccessDataSource source;
        private readonly SQLServerDestination destination;

        public TransferTests()
        {
            source = new AccessDataSource { DatabasePath = sandbox.AccessFile };
            destination = new SQLServerDestination { ServerName = sandbox.Server };
            // Runs after the fields are set, so every test starts with an empty destination that
            // has its tables and procedures.
            sandbox.CreateDestination();
        }

        /// <summary>
        /// Reads only abms60.mdb; checks on abms60s.mdb name that file in full.
        /// </summary>
        private string access(string sql) => Sandbox.Rows(sandbox.AccessFile, sql);
        private string destinationRows(string sql) => Sandbox.Rows(sandbox.DestinationFile, sql);

        [Fact]
        public void PreTransferRepairsTheAccessData()
        {
            // The repairs change the Access files in place, so every check below reads the Access
            // side.
            new PreTransferCommand(source, destination).Execute();

            // Dates out of range: 0215 (first two digits 21) and 1700 (last two 00) go to 20xx,
            // 1650 to 19xx, 0012 to 2012; the second file's dates too. Bad fiscal years are deleted.
            Assert.Equal("2021-05-06 2015-03-04 2015-03-04 2000-01-15", access("SELECT substr(purdate, 1, 10) AS row FROM invwotrans ORDER BY transid"));
            Assert.Equal("1950-07-01 2020-01-01", access("SELECT substr(purdate, 1, 10) AS row FROM invtrans ORDER BY transid"));
            Assert.Equal("2012-02-03", access("SELECT substr(timestmp, 1, 10) AS row FROM IShopDiagnosticInfo WHERE infoid = 1"));
            Assert.Equal("1999-05-01 2000-02-20", access("SELECT substr(paydate, 1, 10) AS row FROM supp1 WHERE amount > 100 UNION ALL SELECT substr(paydate, 1, 10) FROM supp2 WHERE amount < 300"));
            // The fiscal years left are 2020 and 2021 once the bad ones are deleted.
            Assert.Equal("2020 2021", access("SELECT substr(fiscalyearstartdate, 1, 4) AS row FROM chartofaccountsfiscalyearrange ORDER BY 1"));
            Assert.Equal("2020-06-03", Sandbox.Rows(Path.Combine(sandbox.Folder, "abms60s.mdb"), "SELECT substr(transdate, 1, 10) AS row FROM chartofaccountsglpostingtable WHERE srcmod = 'ARCREDIT' AND srcid = 6"));

            // Duplicate ids get new ones from their counter tables, or from the AutoNumber.
            Assert.Equal("1 3 4", access("SELECT appid AS row FROM shopschedule ORDER BY appid"));
            // The counter is expected to equal the highest appid after the duplicate was given a
            // new one.
            Assert.Equal("4", access("SELECT appid AS row FROM scheduleappid"));
            Assert.Equal("11 12 13", access("SELECT chkid AS row FROM chkregister ORDER BY chkid"));
            Assert.Equal("101 102 103", access("SELECT roid AS row FROM wo ORDER BY roid"));
            Assert.Equal("1 3 4 5", Sandbox.Rows(Path.Combine(sandbox.Folder, "abms60s.mdb"), "SELECT rowid AS row FROM chartofaccountsglpostingtable ORDER BY 1"));

            // AR item 5 was twice: its payment became 7 and took its payment item, its charge
            // became 8 and took its ARADDCHARGE posting; the ARCREDIT posting stays with 5.
            Assert.Equal("6:0 7:50 8:0", access("SELECT hitemid || ':' || CAST(payment AS INT) AS row FROM ar ORDER BY hitemid"));
            Assert.Equal("6 7", access("SELECT arhitemid AS row FROM arpaymentitems ORDER BY 1"));
            Assert.Equal("ARADDCHARGE:8 ARCREDIT:5", Sandbox.Rows(Path.Combine(sandbox.Folder, "abms60s.mdb"), "SELECT srcmod || ':' || srcid AS row FROM chartofaccountsglpostingtable WHERE srcid2 = 7 ORDER BY 1"));

            // Vehicles without an id go; the missing columns are added.
            Assert.Equal("1 2", access("SELECT vehid AS row FROM vehicle ORDER BY 1"));
            // The added columns are expected to hold 0 in rows that already existed.
            Assert.Equal("0 0", access("SELECT ap AS row FROM InventoryItemHistory"));
            Assert.Equal("0 0", access("SELECT ChkEnabled AS row FROM banks WHERE ChkID IS NULL"));
        }

        [Fact]
        public void PreTransferRefusesADateItCannotRepair()
        {
            // Sets a year of 0005 on one row, which the repair must refuse.
            Sandbox.Execute(sandbox.AccessFile, "UPDATE invtrans SET purdate = '0005-01-01 00:00:00' WHERE transid = 2");

            PreTransferCommand.InvalidDateException e = Assert.Throws<PreTransferCommand.InvalidDateException>(() => new PreTransferCommand(source, destination).Execute());

            Assert.Equal(("invtrans", "purdate"), (e.Table, e.Column));
            // The date is compared as a culture-dependent short date string, so the expected value
            // is built the same way.
            Assert.Equal(new DateTime(5, 1, 1).ToShortDateString(), e.Date);
        }

        [Fact]
        public void CleanerDropsAndRecreatesTheDestination()
        {
            // A row in ar and an extra table, suph9, show whether the cleaner empties the tables
            // and drops those it did not create.
            Sandbox.Execute(sandbox.DestinationFile, "INSERT INTO ar (hitemid) VALUES (1); CREATE TABLE suph9 (x int)");

            new DestinationTableCleanerCommand(source, destination).Execute();

            Assert.Equal(0L, Sandbox.Execute(sandbox.DestinationFile, "SELECT count(*) FROM ar"));
            Assert.Equal("", destinationRows("SELECT name AS row FROM sqlite_master WHERE name = 'suph9'"));
            // The two procedures are expected back after the database is recreated.
            Assert.Equal("CreateLineOfCreditTables CreateSupplierTables", destinationRows("SELECT name AS row FROM __procedures ORDER BY 1"));
        }

        [Fact]
        public void CreatesTheTablesOfEachSupplierAndCreditCompany()
        {
            new CreateSupplierTablesCommand(source, destination).Execute();
            new CreateLineOfCreditTablesCommand(source, destination).Execute();

            // GLOB '*[0-9]' keeps the names ending in a digit: five kinds of table, each numbered
            // 1 and 2.
            Assert.Equal("credh1 credh2 credp1 credp2 suph1 suph2 supp1 supp2 suppd1 suppd2",
                destinationRows("SELECT name AS row FROM sqlite_master WHERE name GLOB '*[0-9]' ORDER BY 1"));
        }

        [Fact]
        public void CopiesEveryTableOfTheThreeAccessFiles()
        {
            new CreateSupplierTablesCommand(source, destination).Execute();
            new CreateLineOfCreditTablesCommand(source, destination).Execute();

            new CopyTableDataCommand(source, destination).Execute();

            // Row counts must match for supplier tables, created tables and the main tables alike.
            foreach (string table in new[] { "supplier", "suph2", "credp1", "ar", "wo", "vehicle", "banks" })
                Assert.Equal(Sandbox.Execute(sandbox.AccessFile, "SELECT count(*) FROM " + table), Sandbox.Execute(sandbox.DestinationFile, "SELECT count(*) FROM " + table));
            Assert.Equal(access("SELECT hitemid || ':' || cusid || ':' || payment AS row FROM ar"), destinationRows("SELECT hitemid || ':' || cusid || ':' || payment AS row FROM ar"));
            Assert.Equal(access("SELECT purdate AS row FROM invwotrans"), destinationRows("SELECT purdate AS row FROM invwotrans"));
            // The posting table lives in abms60s.mdb, not in the file the source count reads, so
            // its count is written out.
            Assert.Equal(4L, Sandbox.Execute(sandbox.DestinationFile, "SELECT count(*) FROM chartofaccountsglpostingtable"));
            Assert.Equal(2L, Sandbox.Execute(sandbox.DestinationFile, "SELECT count(*) FROM lnflag"));
        }

        [Fact]
        public void CopyReportsATableThatItCannotPlace()
        {
            new CreateSupplierTablesCommand(source, destination).Execute();
            new CreateLineOfCreditTablesCommand(source, destination).Execute();
            // A table with no place in the destination.
            Sandbox.Execute(sandbox.AccessFile, "CREATE TABLE orphan (x INTEGER); INSERT INTO orphan VALUES (1)");

            AggregateException e = Assert.Throws<AggregateException>(() => new CopyTableDataCommand(source, destination).Execute());

            // Exactly one inner exception is expected, and it names the table.
            Assert.Contains("orphan", Assert.Single(e.InnerExceptions).Message);
            // ar still holds its 3 rows despite the failure.
            Assert.Equal(3L, Sandbox.Execute(sandbox.DestinationFile, "SELECT count(*) FROM ar"));
        }

        [Fact]
        public void SkipsVersionAndTheTablesThatAccessMakes()
        {
            CompositeSkippedTableChecker checker = new CompositeSkippedTableChecker();

            // Skipped: version in any case, names starting with ~, and names ending in
            // _importerrors in any case.
            Assert.All(new[] { "version", "VERSION", "~TMPCLP41", "Sheet1_ImportErrors", "x_importerrors" }, t => Assert.True(checker.skipTable(t)));
            // Near misses: a longer name than version, ~ not at the start, and ImportErrors at the
            // start.
            Assert.All(new[] { "ar", "versions", "my~table", "ImportErrors_x" }, t => Assert.False(checker.skipTable(t)));
        }
    }
}
