using System;

namespace ZenvaRex.Example
{
    /// <summary>
    /// Does the part of the library's COM host: given a server, it creates the LANKAR database with
    /// its tables and lists the server's instances and databases; given a backup file as well, it
    /// restores that backup over the database instead.
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("Usage: Example <server> [<backup file>]");
                return 1;
            }
            string connectionString = String.Format("Data Source={0};Initial Catalog=master;Integrated Security=True", args[0]);
            ServerBrowser browser = new ServerBrowser();
            try
            {
                if (args.Length > 1)
                {
                    SQLRestore restore = new SQLRestore();
                    restore.PercentCompleted += percent => Console.WriteLine("{0}% restored", percent);
                    restore.Restore(connectionString, "LANKAR", args[1], true);
                    return 0;
                }
                foreach (string instance in browser.GetServerInstances())
                    Console.WriteLine("Instance: {0}", instance);
                DatabaseBuilder builder = new DatabaseBuilder(connectionString);
                builder.CreateBaseSQLDatabase();
                builder.CreateTables();
                foreach (string database in browser.GetServerDatabases(connectionString))
                    Console.WriteLine("Database: {0}", database);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
            return 0;
        }
    }
}
