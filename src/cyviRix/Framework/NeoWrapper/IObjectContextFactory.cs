/*
 * Creates Neo ObjectContext and ObjectContextCache instances, either from a general IContext with
 * an optional caller name or, on the server side, from a database context with a component name
 * and optionally the client machine and user.
 */
using System;
using Neo.Core;
using Neo.Database;
using cyviRix.Framework.Interfaces;

namespace cyviRix.Framework.NeoWrapper
{
	/// <summary>
	/// Factory to create Neo Object Context object
	/// </summary>
	public interface IObjectContextFactory
	{
        ObjectContext CreateDefaultObjectContext(IContext server);
        ObjectContext CreateDefaultObjectContext(IContext server, string caller);
        ObjectContextCache CreateDefaultObjectContextCache(IContext server);
        ObjectContextCache CreateDefaultObjectContextCache(IContext server, string caller);

        ObjectContext CreateServerObjectContext(IDBContext dbContext, string applicationComponent);
        ObjectContext CreateServerObjectContext(IDBContext dbContext, string applicationComponent, string clientMachineName, Guid userUid);
    }
}
