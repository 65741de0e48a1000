using System;

namespace cyviRix.Framework.Context
{
    /// <summary>
    /// The web proxy the application server uses for outgoing calls; an empty address means the default proxy.
    /// </summary>
    [Serializable]
    public class ProxySettings
    {
        public string address;
        public string username;
        public string password;
    }
}
