/*
 * Extends IContext with an application server's address, its URI and its relay settings.
 */
namespace cyviRix.Framework.Interfaces
{
    public interface IServerContext : IContext
    {
        string Server { get; set; }
        int Port { get; set; }
        string Protocol { get; set; }
        string GetURI { get; }
        RelayServerSettings RelayServer { get; set; }
    }
}
