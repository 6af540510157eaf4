/*
 * Checks and repairs the Access source before data is copied. Execute first confirms that the
 * source version is one of the accepted strings and that the SQL Server destination holds no data,
 * throwing before anything is changed. It then rewrites out-of-range dates, splits rows that share
 * an id into rows with new ids, deletes vehicles without an id and adds missing columns. Each
 * repair opens its own connection, choosing abms60.mdb or its sibling abms60s.mdb by rewriting the
 * lowercased connection string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarsaLor.Properties;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.IO;
using System.Data;
using Microsoft.SqlServer.Management.Smo;
using Microsoft.SqlServer.Management.Common;

namespace GarsaLor
{
    public class PreTransferCommand : Command
    {
        /// <summary>
        /// Reports the version string read from the source; VersionExpected joins the accepted list
        /// with commas for display.
        /// </summary>
        public class InvalidLankarVersionException : Exception
        {
            public String VersionFound { get; set; }
            public String VersionExpected { get { return String.Join(", ", LANKARVERSIONEXPECTED); } }
            public InvalidLankarVersionException(string VersionFound)
            {
                this.VersionFound = VersionFound;
            }
        }

        public class DatabaseNotEmptyException : Exception
        {
            public DatabaseNotEmptyException() {}
        }

        public class InvalidDataStateException : Exception
        {
            public String State { get; set; }
            public InvalidDataStateException(String State)
            {
                this.State = State;
            }
        }

        /// <summary>
        /// createCorrectDate creates it with only the date text; fixDateColumnInTable fills in
        /// Table and Column before rethrowing.
        /// </summary>
        public class InvalidDateException : Exception
        {
            public String Date { get; set; }
            public String Table { get; set; }
            public String Column { get; set; }
            public InvalidDateException(String Date)
            {
                this.Date = Date;
            }
        }

        
        /// <summary>
        /// These are the accepted values of the source's version table; verifyVersion requires an
        /// exact, case-sensitive string match.
        /// </summary>
        static readonly string[] LANKARVERSIONEXPECTED = { "10.00.0020", "10.00.0021", "10.00.0022", "10.00.0023" };
        public PreTransferCommand(AccessDataSource source, SQLServerDestination destination) : base(source, destination)
        {
            beforeStatus = "Starting Pre-Transfer Check Process";
            afterStatus = "Finished Pre-Transfer Check Process";
        }

        protected override void executeCommand()
        {
            // Both checks run before any repair, so a wrong version or a non-empty destination
            // throws before the Access files are modified.
            verifyVersion();
            verifySQLDatabaseIsEmpty();
            fixInvalidDates();
            fixIds();
            fixVehicleIds();
            fixInventoryItemHistorys();
            fixBanksTable();
        }

        /// <summary>
        /// Repairs date columns in the main file, including three per-supplier tables for each
        /// supplier id. Fiscal-year ranges with an out-of-range start or end are deleted rather
        /// than repaired. Finally it repairs the GL posting table held in abms60s.mdb.
        /// </summary>
        private void fixInvalidDates()
        {
            using (OleDbConnection conn = new OleDbConnection(source.GetConnectionString()))
            {
                conn.Open();
                fixDateColumnInTable("invwotrans", "purdate", conn);
                fixDateColumnInTable("invtrans", "purdate", conn);
                fixDateColumnInTable("IShopDiagnosticInfo", "timestmp", conn);
                using (OleDbCommand command = conn.CreateCommand())
                {
                    command.CommandText = "SELECT supid FROM supplier";
                    // Each supplier id names its own tables, so supplier 12 leads to suph12,
                    // supp12 and suppd12.
                    using (OleDbDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            String id = reader[0].ToString();
                            fixDateColumnInTable("suph" + id, "purchdate", conn);
                            fixDateColumnInTable("supp" + id, "paydate", conn);
                            fixDateColumnInTable("suppd" + id, "purchdate", conn);
                        }
                    }
                }

                using (OleDbCommand command = conn.CreateCommand())
                {
                    // The bounds 1753-01-01 and 9999-12-31 are the range that SQL Server's
                    // datetime type accepts; Jet's #...# literals are written month first.
                    command.CommandText = @"DELETE FROM chartofaccountsfiscalyearrange " +
                        "WHERE (fiscalyearenddate not between #01/01/1753# AND #12/31/9999#) " +
                        "OR (fiscalyearstartdate not between #01/01/1753# AND #12/31/9999#)";
                    command.ExecuteNonQuery();
                }
            }

            using (OleDbConnection conn = new OleDbConnection(source.GetConnectionString()))
            {
                // Lowercasing the whole string lets the file name match in any case; if the path
                // does not contain abms60.mdb, the main file is opened again.
                conn.ConnectionString = conn.ConnectionString.ToLower().Replace("abms60.mdb", "abms60s.mdb");
                conn.Open();
                fixDateColumnInTable("chartofaccountsglpostingtable", "transdate", conn);
            }
            
        }

        /// <summary>
        /// Reads each distinct out-of-range value in the column and rewrites every row holding that
        /// value with one UPDATE, so two rows sharing a bad date cost one statement. Table and
        /// column go into the SQL text as given; only the dates are parameters.
        /// </summary>
        private void fixDateColumnInTable(string Table, String Column, OleDbConnection conn)
        {
            onStatusChanged(new StatusChangedEventArgs(String.Format("Validating Dates In: {0}", Table)));
            using (OleDbCommand command = conn.CreateCommand())
            {
                String whereClause = String.Format(" WHERE {0} NOT BETWEEN #01/01/1753# AND #12/31/9999#", Column);
                command.CommandText = String.Format("SELECT DISTINCT {0} FROM {1} {2}", Column, Table, whereClause);
                using (OleDbDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        //Check through all records where the date is not between parameters and reset those dates
                        try
                        {
                            DateTime oldDate = reader.GetDateTime(0);
                            DateTime newDate = createCorrectDate(oldDate);
                            // OLE DB placeholders are positional, so the new value must be added
                            // before the old one to match SET and then WHERE.
                            String commandText = String.Format("UPDATE {0} SET {1}=? WHERE {1}=?", Table, Column);
                            using (OleDbCommand updateCommand = conn.CreateCommand())
                            {
                                updateCommand.CommandText = commandText;
                                updateCommand.Parameters.Add("@newDate", OleDbType.Date).Value = newDate;
                                updateCommand.Parameters.Add("@oldDate", OleDbType.Date).Value = oldDate;
                                updateCommand.ExecuteNonQuery();
                            }
                        }
                        catch (InvalidDateException e)
                        {
                            // Records where the bad date was found and rethrows. This ends the
                            // scan of the column and stops the rest of the pre-transfer work.
                            e.Table = Table;
                            e.Column = Column;
                            throw e;
                        }
                        
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the year from its last two digits. Years whose first two digits are 20 or more,
        /// or whose last two are 00 to 24, go to 20xx; the rest go to 19xx. Example: 0215 becomes
        /// 2015 and 0012 becomes 2012. Two-digit years like 12 parse "12" as the century, giving
        /// 2012.
        /// </summary>
        private DateTime createCorrectDate(DateTime input)
        {
            // Century and year are cut from the text of the year. For example, 1652 gives century
            // 16 and year 52, and since 52 is 25 or more the result is 1952.
            Int16 century, year;
            try
            {
                century = Convert.ToInt16(input.Year.ToString().Substring(0, 2));
                year = Convert.ToInt16(input.Year.ToString().Substring(input.Year.ToString().Length - 2, 2));

                if (century >= 20)
                    return new DateTime(2000 + year, input.Month, input.Day);
                else if (year >= 00 && year < 25)
                    return new DateTime(2000 + year, input.Month, input.Day);
                else
                    return new DateTime(1900 + year, input.Month, input.Day);
            }
            catch (Exception)
            {
                // Any failure is reported as InvalidDateException with the original date text.
                // This covers a one-digit year that Substring cannot cut, and 29 February 1600
                // mapping to 1900, which has no such day.
                throw new InvalidDateException(input.ToShortDateString());
            }
        }

        /// <summary>
        /// Splits rows that share an id in four main-file tables and in the GL posting table of
        /// abms60s.mdb. For shopschedule, chkregister and ar, the new ids come from counter tables;
        /// for wo and the GL table, the copies are inserted with the id column left unset. Only the
        /// ar changes are passed on, so that records referring to ar rows can be repointed.
        /// </summary>
        private void fixIds()
        {
            using (OleDbConnection conn = new OleDbConnection(source.GetConnectionString()))
            {
                conn.Open();
                fixDuplicateIDs("shopschedule", "appid", conn, "scheduleappid", "appid", true);
                fixDuplicateIDs("chkregister", "chkid", conn, "chkid", "chkid", true);
                List<Tuple<int, int>> changedIds = fixDuplicateIDs("ar", "hitemid", conn, "arid", "arid", true);
                fixARChildRecords(changedIds, conn);
                fixDuplicateIDs("wo", "roid", conn, "", "", false);
            }
            using (OleDbConnection conn = new OleDbConnection(
                            source.GetConnectionString().ToLower().Replace("abms60.mdb", "abms60s.mdb")))
            {
                conn.Open();
                fixDuplicateIDs("chartofaccountsglpostingtable", "rowid", conn, "", "", false);
            }
        }

        /// <summary>
        /// For each old and new id pair, it reads the new ar row and moves that row's children to
        /// the new id. Payment items move when the row's payment is positive, and GL postings in
        /// abms60s.mdb move when deleteable is positive. Because several ar rows shared the old id,
        /// matching also on payment and customer, or on customer and source module, picks out the
        /// children of this copy.
        /// </summary>
        private void fixARChildRecords(List<Tuple<int, int>> changedIds, OleDbConnection conn)
        {
            foreach (Tuple<int,int> change in changedIds)
            {
                int oldID = change.Item1;
                int newID = change.Item2;

                String selectCommand = "SELECT payment, deleteable, cusid, amount " +
                    " FROM AR WHERE hitemid = ?";
                using (OleDbCommand command = conn.CreateCommand())
                {
                    command.CommandText = selectCommand;
                    command.Parameters.AddWithValue("@id", newID);
                    using (OleDbDataReader reader = command.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        // The pair comes from fixDuplicateIDs, which has just inserted the ar row
                        // with newID, so a single Read reaches it.
                        reader.Read();
                        if (Convert.ToDouble(reader["payment"]) > 0)
                        {
                            using (OleDbCommand arPaymentCommand = conn.CreateCommand())
                            {
                                arPaymentCommand.CommandText = "UPDATE arpaymentitems SET arhitemid = ? WHERE arhitemid = ? AND payment = ? AND cusid = ?";
                                arPaymentCommand.Parameters.AddWithValue("@ARhitemid", newID);
                                arPaymentCommand.Parameters.AddWithValue("@oldARhitemid", oldID);
                                arPaymentCommand.Parameters.AddWithValue("@payment", reader["payment"]);
                                arPaymentCommand.Parameters.AddWithValue("@cusid", reader["cusid"]);
                                arPaymentCommand.ExecuteNonQuery();
                            }
                        }
                        if (Convert.ToInt16(reader["deleteable"]) > 0)
                        {
                            // Each deleteable row opens its own connection to abms60s.mdb, since
                            // the GL posting table lives in that file.
                            using (OleDbConnection chartOfAccountsConn = new OleDbConnection(
                                conn.ConnectionString.ToLower().Replace("abms60.mdb", "abms60s.mdb")))
                            {
                                chartOfAccountsConn.Open();
                                using (OleDbCommand arChartOfAccountsCommand = chartOfAccountsConn.CreateCommand())
                                {
                                    arChartOfAccountsCommand.CommandText = @"UPDATE chartofaccountsglpostingtable SET srcid = ? WHERE srcid = ? AND srcid2 = ? AND srcmod = ?";
                                    arChartOfAccountsCommand.Parameters.AddWithValue("@ARhitemid", newID);
                                    arChartOfAccountsCommand.Parameters.AddWithValue("@oldARhitemid", oldID);
                                    arChartOfAccountsCommand.Parameters.AddWithValue("@cusid", reader["cusid"]);
                                    // A positive amount selects ARADDCHARGE, and zero or a
                                    // negative amount selects ARCREDIT; the posting's srcid2 must
                                    // equal the customer id.
                                    if (Convert.ToDouble(reader["amount"]) > 0)
                                        arChartOfAccountsCommand.Parameters.AddWithValue("@srcmod", "ARADDCHARGE");
                                    else
                                        arChartOfAccountsCommand.Parameters.AddWithValue("@srcmod", "ARCREDIT");
                                    arChartOfAccountsCommand.ExecuteNonQuery();
                                }
                            }

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Inside one transaction, it loads every row whose Column value occurs more than once and
        /// adds a copy of each, with Column left unset or filled from generateNewID. It inserts the
        /// copies, then deletes every row whose value is still shared, which are the originals.
        /// Example: two rows with appid 7 and a counter of 100 get copies with 101 and 102, both
        /// rows with 7 are deleted, and the method returns (7,101) and (7,102).
        /// </summary>
        private List<Tuple<int,int>> fixDuplicateIDs(String table, String Column,
            OleDbConnection conn, String idTable, String idColumn, bool generateID)
        {
            List<Tuple<int, int>> changedIds = new List<Tuple<int,int>>();
            onStatusChanged(new StatusChangedEventArgs(String.Format("Validating Ids In: {0}", table)));
            using (OleDbCommand command = conn.CreateCommand())
            using (OleDbTransaction transaction = conn.BeginTransaction())
            {
                String selectCommand = String.Format(@"SELECT * FROM {1} " +
                    "WHERE {0} IN (select {0} from {1} group by {0} having count(*) > 1)", Column, table);
                command.CommandText = selectCommand;
                command.Transaction = transaction;
                OleDbDataAdapter adapter = new OleDbDataAdapter(command);
                DataTable dt = new DataTable();
                adapter.Fill(dt);

                List<DataRow> newRows = new List<DataRow>();
                foreach (DataRow row in dt.Rows)
                {
                    // Copying every column except the id keeps each copy identical to its original
                    // apart from the id; the column name match ignores case.
                    DataRow dupeRow = dt.NewRow();
                    for(int i=0; i<row.Table.Columns.Count; i++)
                    {
                        if (dupeRow.Table.Columns[i].ColumnName.ToLower() != Column.ToLower())
                        {
                            dupeRow[i] = row[i];
                        }
                    }
                    if (generateID)
                    {
                        dupeRow[Column] = generateNewID(idTable, idColumn, conn, transaction);
                        // Records the pair as (old id, new id) for fixARChildRecords.
                        changedIds.Add(Tuple.Create(Convert.ToInt32(row[Column]), Convert.ToInt32(dupeRow[Column])));
                    }
                    newRows.Add(dupeRow);
                }

                // Rows are added only after the loop, because adding to dt.Rows while enumerating
                // it would break the enumeration.
                foreach (DataRow newRow in newRows)
                    dt.Rows.Add(newRow);

                
                // The command builder derives its INSERT from the adapter's SELECT on the single
                // table.
                OleDbCommandBuilder commandBuilder = new OleDbCommandBuilder(adapter);
                adapter.InsertCommand = commandBuilder.GetInsertCommand();
                // Update inserts only the rows added above; the rows loaded by Fill are unchanged
                // and produce no commands.
                adapter.Update(dt);
                //First do the delete of all records that have the duplicate ids
                using (OleDbCommand delCommand = conn.CreateCommand())
                {
                    command.Transaction = transaction;
                    // The copies now have distinct ids or none, and IN does not match an unset
                    // value, so this removes only the loaded originals.
                    command.CommandText = String.Format(@"DELETE FROM {1} " +
                            "WHERE {0} IN (select {0} from {1} group by {0} having count(*) > 1)", Column, table);
                    command.ExecuteNonQuery();
                }
                transaction.Commit();
                return changedIds;
            }
        }

        /// <summary>
        /// Takes the first row's value from the counter table's column and adds one. It writes that
        /// value to the column in every row of the counter table and returns it, all inside the
        /// caller's transaction, so each call yields a number one higher than the last.
        /// </summary>
        private int generateNewID(String table, String column, OleDbConnection conn, OleDbTransaction t)
        {
            using (OleDbCommand command = conn.CreateCommand())
            {
                command.CommandText = String.Format("SELECT {0} FROM {1}", column, table);
                command.Transaction = t;
                int maxId = Convert.ToInt32(command.ExecuteScalar()) + 1;
                command.CommandText = String.Format("UPDATE {0} SET {1} = {2}", table, column, maxId);
                command.ExecuteNonQuery();
                return maxId;
            }
        }


        /// <summary>
        /// Deletes vehicle rows that have no vehid, inside a committed transaction.
        /// </summary>
        private void fixVehicleIds()
        {
            using (OleDbConnection conn = new OleDbConnection(source.GetConnectionString()))
            {
                conn.Open();
                using (OleDbCommand command = conn.CreateCommand())
                using (OleDbTransaction transaction = conn.BeginTransaction())
                {
                    
                    command.CommandText = @"delete * from vehicle where vehid Is Null";
                    command.Transaction = transaction;
                    command.ExecuteNonQuery();
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Fetches at most one row only to learn the columns, and adds a non-null ap bit column
        /// with default 0 when it is missing. When ap already exists, the unchanged select is
        /// simply run again.
        /// </summary>
        private void fixInventoryItemHistorys()
        {
            using (OleDbConnection conn = new OleDbConnection(source.GetConnectionString()))
            {
                conn.Open();
                using (OleDbCommand command = conn.CreateCommand())
                using (OleDbTransaction transaction = conn.BeginTransaction())
                {
                    command.CommandText = @"select TOP 1 * from InventoryItemHistory";
                    command.Transaction = transaction;
                    using (OleDbDataAdapter adapter = new OleDbDataAdapter(command))
                    {
                        DataTable dt = new DataTable();
                        adapter.Fill(dt);
                        if (dt.Columns.IndexOf("ap") == -1)
                        {
                            command.CommandText = @"ALTER TABLE InventoryItemHistory ADD COLUMN ap BIT DEFAULT 0   NOT NULL";
                        }
                        command.ExecuteNonQuery();
                        transaction.Commit();
                    }
                }
            }
        }


        /// <summary>
        /// Uses the same column probe as fixInventoryItemHistorys. It adds a nullable ChkID text
        /// column and a non-null ChkEnabled bit column with default 0, each only when absent, so a
        /// second run changes nothing.
        /// </summary>
        private void fixBanksTable()
        {
            using (OleDbConnection conn = new OleDbConnection(source.GetConnectionString()))
            {
                conn.Open();
                using (OleDbCommand command = conn.CreateCommand())
                using (OleDbTransaction transaction = conn.BeginTransaction())
                {
                    command.CommandText = @"select TOP 1 * from banks";
                    command.Transaction = transaction;
                    using (OleDbDataAdapter adapter = new OleDbDataAdapter(command))
                    {
                        DataTable dt = new DataTable();
                        adapter.Fill(dt);
                        if (dt.Columns.IndexOf("ChkID") == -1)
                        {
                            command.CommandText = @"ALTER TABLE banks ADD COLUMN ChkID [nvarchar] (50)  NULL";
                            command.ExecuteNonQuery();
                        }
                        if (dt.Columns.IndexOf("ChkEnabled") == -1)
                        {
                            command.CommandText = @"ALTER TABLE banks ADD COLUMN ChkEnabled BIT DEFAULT 0   NOT NULL";
                            command.ExecuteNonQuery();
                        }
                        transaction.Commit();
                    }
                }
            }
        }


        private void verifyVersion()
        {
            using (OleDbConnection conn = new OleDbConnection(source.GetConnectionString()))
            {
                conn.Open();
                using (OleDbCommand command = conn.CreateCommand())
                {
                    command.CommandText = "SELECT versionnum FROM version";
                    // Only the first row of the version table is read. If the table has no rows,
                    // ExecuteScalar returns null and ToString throws instead of
                    // InvalidLankarVersionException being raised.
                    String version = command.ExecuteScalar().ToString();
                    if (!LANKARVERSIONEXPECTED.Contains(version))
                        throw new InvalidLankarVersionException(version);
                }
            }
        }

        private void verifySQLDatabaseIsEmpty()
        {
            using (SqlConnection conn = new SqlConnection(destination.GetConnectionString()))
            {
                conn.Open();
                using (SqlCommand command = conn.CreateCommand())
                {
                    command.CommandText = getCountSQL();
                    // The count query runs twice. A result of 0, or an empty text from a database
                    // NULL, counts as empty; anything else throws DatabaseNotEmptyException.
                    if (command.ExecuteScalar().ToString() != "0" && command.ExecuteScalar().ToString() != "")
                        throw new DatabaseNotEmptyException();
                }
            }
        }

        /// <summary>
        /// Adds the row counts that sysindexes records for user tables to the number of tables
        /// named like per-supplier or per-credit tables, such as suph12. A destination whose tables
        /// hold no rows therefore still counts as not empty once such tables exist.
        /// </summary>
        private string getCountSQL()
        {
            return @"select sum(cnt) FROM (  
                select SUM(a.rows) as cnt 
                from sysindexes a 
                inner join sysobjects b 
                    on a.id = b.id 
                WHERE b.type = 'U' 
                UNION 
                SELECT count(*) as cnt 
                FROM INFORMATION_SCHEMA.TABLES 
                WHERE TABLE_NAME like 'sup%[0-9]' 
                    or TABLE_NAME like 'cred%[1-9]'
                ) As T";
        }
    }


}
