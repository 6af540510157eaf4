/*
 * Builds an OLE DB connection string for an Access database file through the Jet 4.0 provider. It
 * takes the file location from the settable DatabasePath property.
 */
using System.Data.Common;
using System.Data.OleDb;

namespace GarsaLor
{
    public class AccessDataSource
    {
        public string GetConnectionString()
        {
            OleDbConnectionStringBuilder builder = new OleDbConnectionStringBuilder();
            builder.DataSource = DatabasePath;
            builder.Provider = "Microsoft.Jet.OLEDB.4.0";
            builder["User Id"] = "admin";
            builder["Password"] = "";
            builder["OLE DB Services"] = "-4";
            return builder.ConnectionString;
        }

        public string DatabasePath { get; set; }
    }
}
