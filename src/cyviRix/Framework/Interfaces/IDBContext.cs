using Neo.Core;

namespace cyviRix.Framework.Interfaces
{
    public interface IDBContext : IContext
    {
        string Server { get; set; }
        int Port { get; set; }
        string Database { get; set; }
        string ConnectString { get; }
        string DBContextString { get; }
        ObjectContext GetObjectContext(string applicationComponent, bool performSecurityChecks = true);
    }
}
