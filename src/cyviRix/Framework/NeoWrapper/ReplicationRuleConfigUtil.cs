/*
 * Exposes the static ReplicationRuleConfig cache as an instance implementing
 * IReplicationRuleConfigUtil.
 */
using System.Xml;
using Neo.Core;
using Neo.Core.Util;
using cyviRix.Framework.Context;
using System.Data.SqlClient;
using System.Data.Common;
using cyviRix.Framework.Interfaces;
using Neo.Database;

namespace cyviRix.Framework.NeoWrapper
{
    public class ReplicationRuleConfigUtil : IReplicationRuleConfigUtil
    {
        public ReplicationRuleConfigUtil() { }

        /// <summary>
        /// Loads or reloads the shared configuration with the given context before filtering, so
        /// the filter works on that database's override when one exists. Returns the filtered
        /// document as an XML string, or an empty string if the filter gives null.
        /// </summary>
        public string GetConfigXmlWithEntityMapValidation(IDBContext context, bool reload)
        {
            string configXmlWithEntityMapValidation = string.Empty;
            XmlDocument config;
            try
            {
                ReplicationRuleConfig.GetReplicationRuleConfig(context, reload);
                config = ReplicationRuleConfig.GetConfigXmlWithEntityMapValidation();
                if (config != null)
                {
                    configXmlWithEntityMapValidation = config.OuterXml;
                }
            }
            finally
            {
                config = null;
            }

            return configXmlWithEntityMapValidation;
        }

        public bool LoadReplicationConfig(IDBContext context, bool reload)
        {
            // Returns true whenever the load call completes without throwing. Override query
            // failures are absorbed inside LoadOverrideConfig.
            ReplicationRuleConfig.LoadReplicationConfig(context, reload);
            return true;
        }
    }
}
