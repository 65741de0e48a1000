using System;

namespace cyviRix.Framework.Context
{
    /// <summary>
    /// How the application server offers its mobile APIs.
    /// </summary>
    [Serializable]
    public class MobileAPISettings
    {
        public bool Ssl { get; set; }
    }
}
