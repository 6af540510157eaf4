using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.SqlServer.Management.Smo;
using Microsoft.SqlServer.Management.Common;
using Microsoft.VisualBasic.CompilerServices;

namespace ZenvaRex
{
    //A COM Class must be public, not MustInherit, not nested, and
    //have a public parameterless constructor
    
    
    
    [ComSourceInterfaces(typeof(SQLRestore.__SQLRestore))]
    [Microsoft.VisualBasic.ComClass()]
    [ClassInterface(ClassInterfaceType.None)]
    public class SQLRestore: SQLRestore._SQLRestore
    
    {
        private PercentCompletedEventHandler PercentCompletedEvent;
        public event PercentCompletedEventHandler PercentCompleted { 
            // Synchronized locks the instance, so concurrent subscribe and unsubscribe calls
            // cannot lose a handler when the delegate is recombined.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { 
                PercentCompletedEvent = (PercentCompletedEventHandler)System.Delegate.Combine(PercentCompletedEvent, value); 
            } 
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { 
                PercentCompletedEvent = (PercentCompletedEventHandler)System.Delegate.Remove(PercentCompletedEvent, value); 
            } 
        }
    
    /// <summary>
    /// Thrown when LogicalNamesMustMatch is set and the backup's data file logical name differs
    /// from the target database name; the outer catch rewraps it as a COMException.
    /// </summary>
    public class LogicalNameMismatchException: Exception
    {
        public LogicalNameMismatchException(string Message)
            : base(Message)
        {
        }
    }
        
        
        public delegate void PercentCompletedEventHandler(int Percent);
        
        [ComVisible(true)]
        public interface _SQLRestore
        {
            [DispId(1)]
            void Restore(string ConnectionString, string DatabaseName, string BackupFilePath, bool LogicalNamesMustMatch = false);
        }
        
        /// <summary>
        /// Source interface for COM events; the DispId of PercentCompleted must match the event
        /// name on the class so COM clients receive it.
        /// </summary>
        [ComVisible(true)]
        [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
        public interface __SQLRestore
        {
            [DispId(1)]
            void PercentCompleted(int Percent);
        }
        
        public SQLRestore() 
            : base()
        {
        }
        
        public void Restore(string ConnectionString, string DatabaseName, string BackupFilePath, bool LogicalNamesMustMatch = false)
        {
            try
            {
                //This is the ServerConnection used to do the restore
                ServerConnection RestoreServerCon = new ServerConnection();
                try
                {
                    //This is what will be used to restore
                    Restore Restore = new Restore();

                    //Let's set up the ServerConnection
                    RestoreServerCon.ConnectionString = ConnectionString;

                    //SMO Server
                    Server Server = new Server(RestoreServerCon);

                    //Set Up the Restore
                    Restore.Devices.AddDevice(BackupFilePath, DeviceType.File);

                    //We're gonna need to create two relocate files
                    RelocateFile Relocate = new RelocateFile();

                    //The first record from the ReadFileList is the MDF
                    Relocate.LogicalFileName = Restore.ReadFileList(Server).Rows[0][0].ToString();

                    //Physical file name must be the same as the original
                    Relocate.PhysicalFileName = Server.Databases[DatabaseName].FileGroups[0].Files[0].FileName;

                    // Comparison ignores case, so a logical name of "Sales" matches a database
                    // named "sales".
                    if (LogicalNamesMustMatch && !Relocate.LogicalFileName.ToLower().Equals(DatabaseName.ToLower()))
                    {
                        throw new LogicalNameMismatchException("Database Names Must Match.");
                    }

                    //Second/Last Entry in the dataset would be the LDF
                    RelocateFile LogFile = new RelocateFile();
                    // Assumes the backup holds exactly a data file then a log file; a backup with
                    // more files would map the wrong logical name here.
                    LogFile.LogicalFileName = Restore.ReadFileList(Server).Rows[1][0].ToString();

                    // Restores over the existing database's current file locations, so the target
                    // database must already exist on the server.
                    LogFile.PhysicalFileName = Server.Databases[DatabaseName].LogFiles[0].FileName;

                    Restore.RelocateFiles.Add(Relocate);
                    Restore.RelocateFiles.Add(LogFile);

                    //Now, let's set up the rest of the restore config stuff
                    Restore.Database = DatabaseName;

                    // With recovery, the database is left online and usable once the restore ends.
                    Restore.NoRecovery = false;

                    //Utilize Try..Finally to ensure that the database will NEVER be left in single user mode.
                    try
                    {
                        //Set Database to single user
                        Server.Databases[DatabaseName].UserAccess = DatabaseUserAccess.Single;
                        Server.Databases[DatabaseName].Alter(TerminationClause.RollbackTransactionsImmediately);

                        // Drops every connection to the database, including any other single user
                        // session, so the restore can take exclusive access.
                        Server.KillAllProcesses(DatabaseName);

                        // Allows overwriting a database whose name or files differ from those
                        // recorded in the backup.
                        Restore.ReplaceDatabase = true;

                        Restore.PercentComplete += this.PercentComplete;

                        Restore.SqlRestore(Server);
                    }
                    finally
                    {
                        // Runs whether the restore succeeds or fails, so the database returns to
                        // multi user access.
                        Server.Databases[DatabaseName].UserAccess = DatabaseUserAccess.Multiple;
                        Server.Databases[DatabaseName].Alter();
                    }
                }
                finally
                {
                    // Runs even when setup fails before the restore, so the connection is always
                    // closed.
                    RestoreServerCon.Disconnect();
                }
            }
            catch (Exception Ex)
            {
                // Stays empty when there is no inner exception, giving a message that ends in ".
                // ".
                string InnerEx = "";

                if (Ex.InnerException != null)
                {
                    InnerEx = Ex.InnerException.Message;
                }

                string Message = string.Format("{0}. {1}", Ex.Message, InnerEx);

                // Only the message text is kept; the original exception type and stack are not
                // passed on to COM callers.
                throw new COMException(Message);
            }
        }

    /// <summary>
    /// Translates SMO progress events into the COM friendly event that carries only the integer
    /// percent.
    /// </summary>
    private void PercentComplete(object sender, PercentCompleteEventArgs e)
    {
        // Skipped when nothing has subscribed, so progress is dropped without error.
        if (PercentCompletedEvent != null)
        {
            PercentCompletedEvent(e.Percent);
        }
    }
    }
}
