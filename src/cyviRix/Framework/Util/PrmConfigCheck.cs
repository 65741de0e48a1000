/*
 * Two static probes that report reachability as a bool rather than throwing. ExistSqlServer counts
 * a server as present when SqlLib returns a connection for the host and database, then closes it.
 * ExistAppServer runs a "Framework" version comparison against the host and discards its results,
 * treating any exception as unreachable. It logs the exception when error logging is enabled.
 */
using System;
using System.Data.SqlClient;
using cyviRix.Framework.Context;
using cyviRix.Framework.DB;
using log4net;

namespace cyviRix.Framework.Util
{
    public abstract class PrmConfigCheck
    {
        protected static ILog logger = Logging.MyLogger;

        public static bool ExistSqlServer(string dbHost, string db)
        {
            if (string.IsNullOrEmpty(dbHost) || string.IsNullOrEmpty(db))
            {
                return false;
            }
            SqlConnection conn = null;
            try
            {
                // Success is judged only by GetConnection not throwing; any exception, of whatever
                // type, means false.
                conn = SqlLib.GetConnection(dbHost, db, "ExistSqlServer");
            }
            catch
            {
                return false;
            }
            finally
            {
                if (conn != null)
                {
                    // Errors while closing are swallowed, so a probe that got a connection still
                    // returns true.
                    try
                    {
                        conn.Close();
                    }
                    catch
                    {
                        /* do nothing */
                    }
                }
            }
            return true;
        }

        public static bool ExistAppServer(PRMServerContext host)
        {
            try
            {
                string newVersion;
                string newPatchVersion;
                int fileCount;
                // The version values are discarded; only whether the call completes matters.
                VersionCheck.CompareVersion("Framework", host, out newVersion, out newPatchVersion, out fileCount);
            }
            catch (Exception se)
            {
                if (logger.IsErrorEnabled)
                {
                    logger.Error("Exception connecting to " + host, se);
                }
                return false;
            }
            return true;
        }
    }
}
