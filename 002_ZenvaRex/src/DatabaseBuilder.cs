/*
 * Runs two SQL scripts stored as resources against the server that a connection string names: one
 * creates the database and the other creates its tables. Each method opens its own connection,
 * wraps it in an SMO ServerConnection and runs its script as a non-query. The two methods share
 * only the connection string.
 */
using System.Data.SqlClient;
using Microsoft.SqlServer.Management.Smo;
using Microsoft.SqlServer.Management.Common;

namespace ZenvaRex
{
    public class DatabaseBuilder
    {

        private string connectionString;

        public DatabaseBuilder(string ConnectionString)
        {

            this.connectionString = ConnectionString;

        }

        public void CreateBaseSQLDatabase()
        {

            using (SqlConnection conn = new SqlConnection(connectionString))
            {

                conn.Open();

                Server SMOServer = new Server(new ServerConnection(conn));

                // ExecuteNonQuery on the SMO connection context, unlike a plain SqlCommand,
                // accepts a script split into batches by GO lines.
                SMOServer.ConnectionContext.ExecuteNonQuery(ZenvaRex.My.Resources.SQLScripts.CreateLankarDatabase);

                conn.Close();

            }

        }

        public void CreateTables()
        {

            using (SqlConnection conn = new SqlConnection(connectionString))
            {

                conn.Open();

                Server SMOServer = new Server(new ServerConnection(conn));
                SMOServer.ConnectionContext.ExecuteNonQuery(ZenvaRex.My.Resources.SQLScripts.CreateLankarTables);

                conn.Close();
            }

        }
    }
}
