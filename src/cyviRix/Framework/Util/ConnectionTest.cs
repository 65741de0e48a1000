/*
 * Sync task that checks a database connection. When the first parameter is "IsDatabaseConnected",
 * it opens and immediately disposes a SqlConnection built from the context's connect string. It
 * returns null on success and the SqlException message on failure. A null parameter array or any
 * other method name also returns null, so null alone does not prove a connection was made.
 */
using System.Data.SqlClient;
using cyviRix.Framework.Interfaces;

namespace cyviRix.Framework.Util
{
    internal class ConnectionTest : ISyncTask
    {
        #region ISyncTask Members

        public object Start(IDBContext dbContext, params object[] parameters)
        {
            if (parameters == null)
            {
                return null;
            }

            var methodName = (string) parameters[0];

            if (methodName == "IsDatabaseConnected")
            {
                try
                {
                    using (var conn = new SqlConnection(dbContext.ConnectString))
                    {
                        conn.Open();
                    }
                }
                catch (SqlException se)
                {
                    return se.Message;
                }
            }
            

            return null;
        }

        public bool Secured
        {
            get { return false; }
        }

        #endregion
    }
}
