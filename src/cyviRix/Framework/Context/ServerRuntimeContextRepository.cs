using cyviRix.Framework.Interfaces;

namespace cyviRix.Framework.Context
{
    /// <summary>
    /// The registered IServerRuntimeContextRepository: gives the server runtime context the host published.
    /// </summary>
    public class ServerRuntimeContextRepository : IServerRuntimeContextRepository
    {
        public ServerRuntimeContext CurrentRuntimeContext
        {
            get { return ServerRuntimeContext.CurrentRuntimeContext; }
        }
    }
}
