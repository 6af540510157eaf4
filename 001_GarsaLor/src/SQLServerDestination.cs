using System.Data.SqlClient;

namespace GarsaLor
{
    public class SQLServerDestination
    {
        /// <summary>
        /// Builds a connection string to the LANKAR database on ServerName.
        /// DestinationTableCleanerCommand swaps its catalog for master, in any casing.
        /// </summary>
        public string GetConnectionString()
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.DataSource = ServerName;
            builder.InitialCatalog = "LANKAR";
            builder.IntegratedSecurity = true;
            return builder.ConnectionString;
        }

        public string ServerName { get; set; }
    }
}
