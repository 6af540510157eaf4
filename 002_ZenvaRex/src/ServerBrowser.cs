/*
 * Lists the SQL Server instances found on the network and the user databases on one server,
 * returning each list as a string array. GetServerInstances builds names from the enumerator's
 * table. GetServerDatabases runs sp_databases and filters out system databases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Data;
using Microsoft.VisualBasic.CompilerServices;

namespace ZenvaRex
{
    public class ServerBrowser
    {

        public string[] GetServerInstances()
        {

            SqlDataSourceEnumerator SQLEnum = SqlDataSourceEnumerator.Instance;

            List<string> Instances = new List<string>();

            // For example, ServerName DB1 with InstanceName SQLEXPRESS yields DB1\SQLEXPRESS,
            // while an empty InstanceName yields just DB1.
            foreach (DataRow Row in SQLEnum.GetDataSources().Rows)
            {
                // InstanceName is empty for a default instance, which is named by its server alone.
                Instances.Add(Row["InstanceName"].ToString() == "" ? Row["ServerName"].ToString() : string.Format("{0}\\{1}", Row["ServerName"], Row["InstanceName"]));

            }

            return Instances.ToArray();
        }

        public string[] GetServerDatabases(string connectionString)
        {

            List<string> databases = new List<string>();

            using (SqlConnection conn = new SqlConnection(connectionString))
            {

                conn.Open();

                // sp_databases returns one row per database, with the database name in the first
                // column.
                using (SqlCommand cmd = new SqlCommand("sp_databases", conn))
                {

                    cmd.CommandType = CommandType.StoredProcedure;

                    using (SqlDataReader dataReader = cmd.ExecuteReader())
                    {

                        while (dataReader.Read())
                        {

                            // The four system databases are skipped by a case-insensitive
                            // comparison, so Master is also excluded, while every other name is
                            // kept exactly as returned.
                            if (!(
                                dataReader.GetString(0).ToLower() == "master" ||
                                dataReader.GetString(0).ToLower() == "model" ||
                                dataReader.GetString(0).ToLower() == "tempdb" ||
                                dataReader.GetString(0).ToLower() == "msdb"))
                            {
                                databases.Add(dataReader.GetString(0));
                            }

                        }

                    }

                }

            }

            // An empty array is returned when the server holds only system databases.
            return databases.ToArray();

        }

    }
}
