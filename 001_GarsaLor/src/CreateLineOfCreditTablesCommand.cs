/*
 * Configures the shared transaction-table build for credit companies. It names the
 * CreateLineOfCreditTables procedure, its start and end id parameters, and the query that lists
 * credit company ids as ID, then passes that to the base class's executeCommand(config) overload.
 */
using GarsaLor.Properties;
using System.Data.SqlClient;

namespace GarsaLor
{
    public class CreateLineOfCreditTablesCommand : CreateTransactionTablesCommand
    {
        public CreateLineOfCreditTablesCommand(AccessDataSource source, SQLServerDestination destination) 
            : base(source, destination)
        {
            beforeStatus = "Starting Line Of Credit Tables Build Process";
            afterStatus = "Finished Line Of Credit Tables Build Process";
        }

        protected override void executeCommand()
        {
            SQLConfiguration config = new SQLConfiguration
            {
                storedProcedureName = "CreateLineOfCreditTables",
                startingParameterName = "@StartCredID",
                endingParameterName = "@EndCredID",
                getIdsSQL = "SELECT credid as ID FROM creditcompany"
        };
            executeCommand(config);
        }
    }
}
