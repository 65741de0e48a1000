using Neo.Core;

namespace cyviRix.Framework.Interfaces
{
    /// <summary>
    /// A data store of the client that reaches the database through the application server.
    /// </summary>
    public interface IRemoteFrontEndDbDataStore : IDataStore
    {
        int ObjectContextHashCode { get; set; }
    }
}
