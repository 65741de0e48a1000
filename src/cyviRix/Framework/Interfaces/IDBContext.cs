/*
 * Gives a database's server, port, name and connection strings, and hands out a Neo ObjectContext
 * for an application component, with security checks on by default.
 */
using Neo.Core;

namespace cyviRix.Framework.Interfaces
{
    public interface IDBContext : IContext
    {
        string Server { get; }
        int Port { get; }
        string Database { get; }
        string ConnectString { get; }
        string DBContextString { get; }
        ObjectContext GetObjectContext(string applicationComponent, bool performSecurityChecks = true);
    }
}
