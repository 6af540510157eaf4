/*
 * Copies one Access table into the destination table of the same name, using connections that the
 * caller opens and owns. This class neither opens nor disposes those connections. The status text
 * for the start and the end of the copy is fixed at construction, from the table name.
 */
using System;
using System.Data.OleDb;
using System.Data.SqlClient;

namespace GarsaLor
{
    public class SQLTableCopy : Command
    {
        private String table;
        private OleDbConnection sourceConnection;
        private SqlConnection destConnection;

        public SQLTableCopy(AccessDataSource source, SQLServerDestination destination, String table,
            OleDbConnection sourceConnection, SqlConnection destConnection)
            : base(source, destination)
        {
            this.table = table;
            this.sourceConnection = sourceConnection;
            this.destConnection = destConnection;
            beforeStatus = String.Format("Copying Table: {0}", table);
            afterStatus = String.Format("Finished Copying Table: {0}", table);
        }

        /// <summary>
        /// Copies every row of the Access table into the destination table of the same name,
        /// matching the columns by name.
        /// </summary>
        protected override void executeCommand()
        {
            using (OleDbCommand command = new OleDbCommand(String.Format("SELECT * FROM [{0}]", table), sourceConnection))
            using (OleDbDataReader reader = command.ExecuteReader())
            using (SqlBulkCopy bulkCopy = new SqlBulkCopy(destConnection))
            {
                // The brackets let table names that contain spaces or reserved words reach SQL
                // Server as one identifier.
                bulkCopy.DestinationTableName = String.Format("[{0}]", table);
                // The columns are mapped by name, so the destination's column order may differ
                // from the Access order; any Access column that the destination lacks makes the
                // bulk copy fail.
                for (int i = 0; i < reader.FieldCount; i++)
                    bulkCopy.ColumnMappings.Add(reader.GetName(i), reader.GetName(i));
                bulkCopy.WriteToServer(reader);
            }
        }
    }
}
