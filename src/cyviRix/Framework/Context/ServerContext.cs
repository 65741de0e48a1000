/*
 * Base for server endpoints, holding a host name, port, protocol and optional relay settings.
 * GetURI builds the address, using the service-bus relay form when relay hosting is enabled.
 */
using System;
using cyviRix.Framework.Interfaces;

namespace cyviRix.Framework.Context
{
    [Serializable]
    public abstract class ServerContext : IServerContext
    {
        public ServerContext(string server, int port)
        {
            Port = port;
            Server = server;
        }

        /// <summary>
        /// Only this constructor sets Protocol; the public one leaves it null.
        /// </summary>
        protected ServerContext()
        {
            Protocol = "net.tcp";
        }

        #region IServerContext Members

        public string Server { get; set; }

        public int Port { get; set; }

        public string Protocol { get; set; }

        public string GetURI
        {
            get 
            {
                if (RelayServer != null && RelayServer.ServiceBusHostEnabled)
                    return "sb://" + RelayServer.RelayHostUrl + "tcp/";

                return "net.tcp://" + Server + ":" + Port.ToString();
            }
        }
        public RelayServerSettings RelayServer { get; set; }
        #endregion
    }
}
