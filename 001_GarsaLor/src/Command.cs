/*
 * Base for the transfer steps. Execute raises a starting status, runs the subclass's
 * executeCommand, then raises a finishing status, all through the StatusChanged event. Subclasses
 * replace the two status texts in their constructors and work through the shared Access source and
 * SQL Server destination fields.
 */
using GarsaLor.Properties;
using System;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Diagnostics;

namespace GarsaLor
{
    public abstract class Command
    {
        public class StatusChangedEventArgs : EventArgs
        {
            public String Status { get; set; }
            public StatusChangedEventArgs(String Status)
            {
                this.Status = Status;
            }
        }
        /// <summary>
        /// It shares the Status property with its base, so subscribers can tell a message from a
        /// plain status only by the argument's type.
        /// </summary>
        public class DisplayMessageEventArgs : StatusChangedEventArgs
        {
            public DisplayMessageEventArgs(String Message) : base(Message) { }
        }
        public event EventHandler<StatusChangedEventArgs> StatusChanged;
        protected string beforeStatus = "Starting Transfer Process";
        protected string afterStatus = "Transfer Process Complete";
        protected AccessDataSource source;
        protected SQLServerDestination destination;

        protected abstract void executeCommand();

        public Command(AccessDataSource source, SQLServerDestination destination)
        {
            this.source = source;
            this.destination = destination;
        }

        public void Execute()
        {
            onStatusChanged(new StatusChangedEventArgs(beforeStatus));
            // If executeCommand throws, the exception leaves Execute and the finishing status is
            // never raised.
            executeCommand();
            onStatusChanged(new StatusChangedEventArgs(afterStatus));
        }

        protected virtual void onStatusChanged(StatusChangedEventArgs e)
        {
            // Copying the delegate to a local keeps the null check and the call on the same
            // handler list, even if a handler unsubscribes in between.
            var handler = StatusChanged;
            if (handler != null)
                handler(this, e);
        }
    }
}
