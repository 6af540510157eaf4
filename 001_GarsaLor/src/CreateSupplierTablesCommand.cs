/*
 * Configures the shared transaction-table build for suppliers. It names the CreateSupplierTables
 * procedure, its start and end supplier id parameters, and the query that lists supplier ids, then
 * passes the configuration to the base class's executeCommand(config) overload.
 */
using GarsaLor.Properties;
using System.Data.SqlClient;

namespace GarsaLor
{
    public class CreateSupplierTablesCommand : CreateTransactionTablesCommand
    {
        
        public CreateSupplierTablesCommand(AccessDataSource source, SQLServerDestination destination) 
            : base(source, destination)
        {
            beforeStatus = "Starting Supplier Tables Build Process";
            afterStatus = "Finished Supplier Tables Build Process";
        }

        protected override void executeCommand()
        {
            SQLConfiguration config = new SQLConfiguration
            {
                storedProcedureName = "CreateSupplierTables",
                startingParameterName = "@StartSupID",
                endingParameterName = "@EndSupID",
                getIdsSQL = "SELECT supid AS id FROM supplier"
            };
            executeCommand(config);
        }
    }
}
