using System;

namespace cyviRix.Framework.Interfaces
{
    /// <summary>
    /// Settings of the Azure relay through which the application server can be reached.
    /// </summary>
    [Serializable]
    public class RelayServerSettings
    {
        public bool ServiceBusHostEnabled { get; set; }
        public string RelayHostUrl { get; set; }
        public string RelayAuthIssuerName { get; set; }
        public string RelayAuthIssuerSecret { get; set; }
    }
}
