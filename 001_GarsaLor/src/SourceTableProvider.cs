using System.Data;
using System.Data.OleDb;
using System.Linq;

namespace GarsaLor
{
    internal class SourceTableProvider
    {
        /// <summary>
        /// Returns the user table names of the open Access file, less those that the checker skips.
        /// </summary>
        public static string[] GetSourceTables(OleDbConnection conn, SkippedTableChecker checker)
        {
            DataTable tables = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" });
            return tables.Rows.Cast<DataRow>().Select(r => (string)r["TABLE_NAME"]).Where(t => !checker.skipTable(t)).ToArray();
        }
    }
}
