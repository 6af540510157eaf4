/*
 * Runs the GarsaLor program as a user would, by calling Program.Main with a path to abms60.mdb and
 * a server name. Console output and error output are swapped for string writers during the call,
 * then restored. One test transfers the sample data and checks rows in the destination file. The
 * other walks through failures in order, each step setting up the next message.
 */
using System;
using System.IO;
using GarsaLor;
using Xunit;

namespace Tests
{
    public class StartTests
    {
        private readonly Sandbox sandbox = new Sandbox();

        /// <summary>Runs the start as a user does; gives its exit code, output and error output.</summary>
        private (int, string, string) start(params string[] args)
        {
            StringWriter output = new StringWriter(), error = new StringWriter();
            TextWriter standardOutput = Console.Out, standardError = Console.Error;
            Console.SetOut(output);
            Console.SetError(error);
            try
            {
                // The tuple is built before the finally block restores the writers, so both
                // strings hold everything Main wrote.
                return (Program.Main(args), output.ToString(), error.ToString());
            }
            finally
            {
                Console.SetOut(standardOutput);
                Console.SetError(standardError);
            }
        }

        private (int, string) failure(params string[] args)
        {
            (int exitCode, string _, string error) = start(args);
            // Trims the trailing newline so the message can be compared exactly.
            return (exitCode, error.TrimEnd());
        }

        [Fact]
        public void TransfersTheSampleIntoTheDestination()
        {
            sandbox.CreateDestination();

            (int exitCode, string output, string error) = start(sandbox.AccessFile, sandbox.Server);

            // Compares exit code and error output together, so a failure shows both.
            Assert.Equal((0, ""), (exitCode, error));
            Assert.EndsWith("Finished Data Transfer Process" + Environment.NewLine, output);
            Assert.Equal("101 102 103", Sandbox.Rows(sandbox.DestinationFile, "SELECT roid AS row FROM wo ORDER BY 1"));
            Assert.Equal("2019-04-01 00:00:00", Sandbox.Execute(sandbox.DestinationFile, "SELECT min(purchdate) FROM suph1"));
            Assert.Equal(2L, Sandbox.Execute(sandbox.DestinationFile, "SELECT count(*) FROM credh2"));
        }

        [Fact]
        public void StopsWithTheFailuresOwnMessage()
        {
            string[] args = { sandbox.AccessFile, sandbox.Server };
            // A single argument gives the usage message and exit code 1.
            Assert.Equal((1, "Usage: GarsaLor <path of abms60.mdb> <server>"), failure(sandbox.AccessFile));

            // The database now exists without its tables, which gives the next message.
            new ZenvaRex.DatabaseBuilder(sandbox.MasterConnectionString).CreateBaseSQLDatabase();
            Assert.Equal((1, "The destination database has no table ar."), failure(args));

            // A row in ar makes the destination count as already filled.
            Sandbox.Execute(sandbox.DestinationFile, "CREATE TABLE ar (hitemid int); INSERT INTO ar VALUES (1)");
            Assert.Equal((1, "The destination database already holds data."), failure(args));

            // The destination still holds data here, yet the version message is expected, so the
            // version is checked before the destination.
            Sandbox.Execute(sandbox.AccessFile, "UPDATE version SET versionnum = '10.00.0024'");
            Assert.Equal((1, "The Access data is version 10.00.0024; the transfer takes 10.00.0020, 10.00.0021, 10.00.0022, 10.00.0023."), failure(args));
        }
    }
}
