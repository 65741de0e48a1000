using System;
using System.Collections;
using System.Data;

namespace cyviRix.Framework.Interfaces
{
    /// <summary>
    /// Figures of the running application server: named values and its threads.
    /// </summary>
    [Serializable]
    public class AppServerStatistics
    {
        public Hashtable PropertyValues { get; set; }
        public DataTable ThreadTable { get; set; }
    }
}
