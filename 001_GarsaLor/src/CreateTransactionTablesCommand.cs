/*
 * Reads integer ids from an Access source through OleDb and calls a SQL Server stored procedure
 * once per id, passing that id as both the starting and ending parameter. Subclasses call
 * executeCommand with a configuration that names the procedure, its two parameter names and the id
 * query. That configuration is kept in a field that runStoredProcedure and getAccessIDs both read.
 */
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Linq;

namespace GarsaLor
{
    public abstract class CreateTransactionTablesCommand : Command
    {
        protected struct SQLConfiguration
        {
            public string storedProcedureName;
            public string startingParameterName;
            public string endingParameterName;
            public string getIdsSQL;
        }

        private SQLConfiguration config;

        public CreateTransactionTablesCommand(AccessDataSource source, SQLServerDestination destination) : base(source, destination)
        {

        }

        protected void executeCommand(SQLConfiguration configuration)
        {
            // Must be stored before runStoredProcedure runs, because it and getAccessIDs read the
            // field rather than a parameter.
            config = configuration;
            runStoredProcedure();
        }

        protected void runStoredProcedure()
        {
            using (var sqlConnection = new SqlConnection(destination.GetConnectionString()))
            {
                sqlConnection.Open();

                using (var sqlCommand = new SqlCommand())
                {
                    sqlCommand.Connection = sqlConnection;
                    sqlCommand.CommandText = config.storedProcedureName;
                    sqlCommand.CommandType = CommandType.StoredProcedure;

                    int[] accessIDs = getAccessIDs();
                    foreach (var accessID in accessIDs)
                    {
                        // Clearing on each pass keeps parameters from earlier ids from piling up:
                        // for ids 5 and 9, the second call gets only 9 as both bounds.
                        sqlCommand.Parameters.Clear();
                        sqlCommand.Parameters.AddWithValue(config.startingParameterName, accessID);
                        sqlCommand.Parameters.AddWithValue(config.endingParameterName, accessID);
                        sqlCommand.ExecuteNonQuery();
                    }
                }
            }
        }

        private int[] getAccessIDs()
        {
            using (var accessConnection = new OleDbConnection(source.GetConnectionString()))
            {
                accessConnection.Open();

                using (var accessCommand = new OleDbCommand(config.getIdsSQL, accessConnection))
                {
                    using (var reader = accessCommand.ExecuteReader())
                    {
                        // ToArray reads every id before the reader and the Access connection are
                        // disposed. Each row's "id" value must unbox to int, or the cast throws.
                        return reader.Cast<IDataRecord>().Select(r => (int)r["id"]).ToArray();
                    }
                }
            }
        }
    }
}
