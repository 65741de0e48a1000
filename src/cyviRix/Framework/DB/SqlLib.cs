using System.Data.SqlClient;

namespace cyviRix.Framework.DB
{
    /// <summary>
    /// Connection strings and open connections to a SQL Server database, with the caller's
    /// application name so the server can tell the connections apart.
    /// </summary>
    public static class SqlLib
    {
        public const string DefaultServer = "localhost";

        public static string GetConnectionString(string server, string database, string applicationName)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.DataSource = server;
            builder.InitialCatalog = database;
            builder.IntegratedSecurity = true;
            if (!string.IsNullOrEmpty(applicationName))
            {
                builder.ApplicationName = applicationName;
            }
            return builder.ConnectionString;
        }

        public static SqlConnection GetConnection(string server, string database, string applicationName)
        {
            SqlConnection connection = new SqlConnection(GetConnectionString(server, database, applicationName));
            try
            {
                connection.Open();
            }
            catch
            {
                connection.Dispose();
                throw;
            }
            return connection;
        }

        /// <summary>
        /// Opens a connection to a database of the local server.
        /// </summary>
        public static SqlConnection GetConnection(string database)
        {
            return GetConnection(DefaultServer, database, "SqlLib");
        }
    }
}
