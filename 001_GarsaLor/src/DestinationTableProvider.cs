/*
 * Returns every name that information_schema.tables lists for an already open SQL Server
 * connection, which includes views as well as base tables. The caller owns the connection and
 * closes it.
 */
using System.Data.SqlClient;
using System.Linq;

namespace GarsaLor
{
    internal class DestinationTableProvider
    {
        public static string[] GetTables(SqlConnection conn)
        {
            using (SqlCommand command = conn.CreateCommand())
            {
                command.CommandText = "SELECT TABLE_NAME FROM information_schema.tables";

                using (SqlDataReader reader = command.ExecuteReader())
                {
                    return reader.Cast<System.Data.IDataRecord>().Select(r => (string)r["TABLE_NAME"]).ToArray();
                }
            }
        }
    }
}
