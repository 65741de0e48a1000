/*
 * A server context with its PrmDatabase context and an IsCached flag.
 */
namespace cyviRix.Framework.Interfaces
{
    public interface IPrmServerContext : IServerContext
    {
        IDBContext PrmDatabase { get; }
        bool IsCached { get; }
    }
}
