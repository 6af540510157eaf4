/*
 * Moves an Access data set into SQL Server by running five commands in a fixed order over one
 * shared source and destination: the pre-transfer checks, the cleaning of the destination tables,
 * the creation of the supplier and line-of-credit tables, and the copy of the table data. Each
 * command's status lines go to the console as it runs. The first exception from any command ends
 * the run. That exception becomes a one-line or multi-line message on standard error, and the
 * process exits with 1; a full run exits with 0.
 */
using System;
using System.IO;
using System.Linq;

namespace GarsaLor
{
    public class Program
    {
        /// <summary>
        /// Moves the Access data set beside the given abms60.mdb into the LANKAR database on the
        /// given server, printing each step's status lines.
        /// </summary>
        public static int Main(string[] args)
        {
            // Arguments beyond the second are ignored; with fewer than two, nothing is opened and
            // the usage line is printed.
            if (args.Length < 2)
            {
                Console.Error.WriteLine("Usage: GarsaLor <path of abms60.mdb> <server>");
                return 1;
            }
            // The path is made absolute: DestinationTableCleanerCommand changes the current directory.
            AccessDataSource source = new AccessDataSource { DatabasePath = Path.GetFullPath(args[0]) };
            SQLServerDestination destination = new SQLServerDestination { ServerName = args[1] };
            Command[] commands =
            {
                new PreTransferCommand(source, destination),
                new DestinationTableCleanerCommand(source, destination),
                new CreateSupplierTablesCommand(source, destination),
                new CreateLineOfCreditTablesCommand(source, destination),
                new CopyTableDataCommand(source, destination)
            };
            try
            {
                // The handler is attached just before each command runs, so a command that throws
                // also stops the loop: the commands after it never run.
                foreach (Command command in commands)
                {
                    command.StatusChanged += (sender, e) => Console.WriteLine(e.Status);
                    command.Execute();
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(describe(ex));
                return 1;
            }
            return 0;
        }

        private static string describe(Exception ex)
        {
            // The cases are tried in order, and the first type that matches gives the message. An
            // AggregateException is described through its inner exceptions, each on its own line,
            // and this recurses into nested aggregates; for example, two InvalidDateException
            // errors inside one aggregate give two "cannot be repaired" lines.
            switch (ex)
            {
                case PreTransferCommand.InvalidLankarVersionException e:
                    return String.Format("The Access data is version {0}; the transfer takes {1}.", e.VersionFound, e.VersionExpected);
                case PreTransferCommand.DatabaseNotEmptyException _:
                    return "The destination database already holds data.";
                case PreTransferCommand.InvalidDateException e:
                    return String.Format("The date {0} in {1}.{2} cannot be repaired.", e.Date, e.Table, e.Column);
                case DestinationTableCleanerCommand.NotALankarDatabaseException e:
                    return String.Format("The destination database has no table {0}.", e.MissingTable);
                case AggregateException e:
                    return String.Join(Environment.NewLine, e.InnerExceptions.Select(describe));
                default:
                    return ex.Message;
            }
        }
    }
}
