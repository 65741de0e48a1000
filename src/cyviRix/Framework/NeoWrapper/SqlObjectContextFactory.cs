/*
 * Implements IObjectContextFactory by forwarding each call to the static ObjectContextFactory, so
 * callers can depend on the interface. The auditor given to the constructor is passed on only by
 * the server overload that also takes a client machine name and user id.
 */
using cyviRix.Framework.Context;
using cyviRix.Framework.Interfaces;
using System.Data.SqlClient;
using System;

namespace cyviRix.Framework.NeoWrapper
{
    /// <summary>
    /// Object Context Factory Implementation
    /// Uses SQL when creating ObjectContexts
    /// </summary>
    public class SqlObjectContextFactory : IObjectContextFactory
    {
        /// <summary>
        /// Used only by the four-argument CreateServerObjectContext.
        /// </summary>
        private readonly IAppServerAuditor _appServerAuditor;

        public SqlObjectContextFactory(IAppServerAuditor appServerAuditor)
        {
            _appServerAuditor = appServerAuditor;
        }

        public Neo.Core.ObjectContext CreateDefaultObjectContext(IContext server)
        {
            return ObjectContextFactory.CreateDefaultObjectContext(server);
        }

        public Neo.Core.ObjectContext CreateDefaultObjectContext(IContext server, string caller)
        {
            return ObjectContextFactory.CreateDefaultObjectContext(server, caller);
        }

        public ObjectContextCache CreateDefaultObjectContextCache(IContext server)
        {
            return ObjectContextFactory.CreateDefaultObjectContextCache(server);
        }

        public ObjectContextCache CreateDefaultObjectContextCache(IContext server, string caller)
        {
            return ObjectContextFactory.CreateDefaultObjectContextCache(server, caller);
        }

        /// <summary>
        /// Passes only the server and database names from dbContext and no auditor.
        /// </summary>
        public Neo.Core.ObjectContext CreateServerObjectContext(IDBContext dbContext, string applicationComponent)
        {
            return ObjectContextFactory.CreateServerObjectContext(dbContext.Server, dbContext.Database, applicationComponent);
        }

        /// <summary>
        /// Passes the whole dbContext with the client machine name, user id and stored auditor,
        /// unlike the two-argument overload.
        /// </summary>
        public Neo.Core.ObjectContext CreateServerObjectContext(IDBContext dbContext, string applicationComponent, string clientMachineName, Guid userUid)
        {
            return ObjectContextFactory.CreateServerObjectContext(dbContext, applicationComponent, clientMachineName, userUid, _appServerAuditor);
        }
    }
}
