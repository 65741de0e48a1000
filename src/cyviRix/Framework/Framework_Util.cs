/*
 * Obtains a new external id for a table, sending the request to a master server when the caller's
 * database is a cached or site-to-site replica. It looks up the current server runtime context and
 * searches its replication clients for one whose cache server database uses the same connection
 * string as the given context. If that client names a master server, GetExternalId runs there
 * through SyncTaskManagerClient. In every other case GetExternalId runs locally against the given
 * context, and -1 is returned when no int comes back.
 */
using System;
using System.Linq;

using cyviRix.Framework;
using cyviRix.Framework.Context;
using cyviRix.Framework.Service;
using cyviRix.Framework.Interfaces;
using cyviRix.Framework.Exceptions;

namespace cyviRix.Framework
{
    public class Framework_Util : SecuredSyncTask
    {
        #region Methods

        public static int ExternalID(IDBContext dbContext, string strTable, string strConstraint)
        {
            int id = -1;

            ServerRuntimeContext srCtx = ServerRuntimeContext.CurrentRuntimeContext;
            // With no runtime context there is no way to decide between a local and a remote call,
            // so the method fails instead of guessing.
            if (srCtx == null)
            {
                throw new ApplicationException("Failed to get server runtime context in ExternalID");
            }

            if (srCtx.ReplicationClients != null
                    && srCtx.ReplicationClients.Count > 0)
            {
                // The first matching client in list order wins, and connection strings are
                // compared case-insensitively, so strings that differ only in letter case still
                // match.
                var replicationClient = srCtx.ReplicationClients.FirstOrDefault(s =>
                {
                    bool rslt = false;

                    // Many Client ServerContext --> Cache Server

                    if (s.IsCached || s.IsSiteToSite)
                    {
                        if (s.CacheServer.PrmDatabase.ConnectString.Equals(dbContext.ConnectString, StringComparison.OrdinalIgnoreCase))
                        {
                            rslt = true;
                        }
                    }

                    return rslt;
                });

                if (replicationClient != null)
                {
                    PRMServerContext masterServer = null;
                    // IsCached is tested first, so a client that is both cached and site-to-site
                    // uses MasterServer when it is set and falls back to SiteMasterServer only
                    // when MasterServer is null.
                    if (replicationClient.IsCached && replicationClient.MasterServer != null)
                    {
                        masterServer = replicationClient.MasterServer;
                    }
                    else if (replicationClient.IsSiteToSite && replicationClient.SiteMasterServer != null)
                    {
                        masterServer = replicationClient.SiteMasterServer;
                    }

                    // When no master is found, execution falls through to the local call below.
                    if (masterServer != null)
                    {
                        // The remote result is unboxed straight to int, so a non-int result throws
                        // InvalidCastException instead of yielding -1.
                        id = (int)SyncTaskManagerClient.StartSyncTask(masterServer,
                                                                typeof(GetExternalId),
                                                                   strTable,
                                                                   strConstraint);
                        return id;
                    }
                }
            }

            GetExternalId get_ExternalId = null;
            try
            {
                get_ExternalId = new GetExternalId();
                object val = get_ExternalId.Start(dbContext,
                                                    strTable,
                                                    strConstraint
                                                );

                // A local result that is not a boxed int leaves id at -1.
                if (val is int)
                {
                    id = (int)val;
                }
            }
            finally
            {
                get_ExternalId = null;
            }

            return id;
        }
        #endregion

    }
}
