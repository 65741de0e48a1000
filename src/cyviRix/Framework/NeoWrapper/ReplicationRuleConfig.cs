/*
 * Holds one process-wide replication rule document, taken from the Replication_LoadOverrideConfig
 * stored procedure when a database context is given and returns XML, and otherwise from the
 * embedded ReplicationRuleConfig.xml resource. GetReplicationRuleConfig decides when to reload,
 * while the XmlDocument property only reads the cached copy and never queries the database. Table
 * elements are sorted by their Sequence attribute. GetConfigXmlWithEntityMapValidation copies into
 * a new document only the entries whose entity map is a real table with a LastModifiedDate column.
 * The cached document and the checked flag are static fields shared by every caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Neo.Core;
using cyviRix.Framework.Context;
using cyviRix.Framework.Interfaces;
using Neo.Core.Util;
using System.Data;
using cyviRix.Framework.Util;
using Neo.Database;

namespace cyviRix.Framework.NeoWrapper
{
    public static class ReplicationRuleConfig
    {
        public const string _tablesElementTag = "tables";
        public const string _tableElementTag = "table";
        public const string _sequenceAttributeTag = "Sequence";
        public const string _nameAttributeTag = "name";
        public const string _lastModifiedDate = "LastModifiedDate";
        public const string _maxRowsAttributeTag = "MaxRows";
        /// <summary>
        /// Evaluated from the document node, so it matches only when the root element is named
        /// "tables"; it selects every table child of that root.
        /// </summary>
        public const string _selectTables_XPATH = _tablesElementTag + "/" + _tableElementTag;
        public const string _selectTableByName_XPATH = _tablesElementTag + "/" +
                                                       _tableElementTag + "[@name=\"{0}\"]";

        /// <summary>
        /// Set to true only after an object context was obtained and the stored procedure ran
        /// without throwing. Once true, later calls that pass a context reuse the cache unless
        /// reload is true.
        /// </summary>
        private static bool checkedDatabaseForReplicationRuleConfig;
        /// <summary>
        /// Cached document, null until the first load.
        /// </summary>
        private static XmlDocument replicationRuleConfig;

        public static XmlDocument GetReplicationRuleConfig(IDBContext context = null,
            bool reload = false)
        {
            // Reloads when forced, when nothing is cached, or when a context is given and the
            // database was not yet checked. Example: a first call without context caches the
            // resource copy; a later call with a context still queries the database and may
            // replace it.
            if (reload || replicationRuleConfig == null ||
                (context != null && !checkedDatabaseForReplicationRuleConfig))
            {
                // The out argument is this static field, which LoadOverrideConfig sets to null
                // first, so a reload with no usable override falls through to the resource below.
                LoadOverrideConfig(context, out replicationRuleConfig);
            }
            if (replicationRuleConfig == null)
            {   // default read from resource.
                // The resource is looked up relative to the NeoUtil type.
                replicationRuleConfig = ResourceLoader.GetEmbeddedXmlDocument(
                    typeof(NeoUtil), "ReplicationRuleConfig.xml");
            }
            return replicationRuleConfig;
        }

        public static void LoadReplicationConfig(IDBContext context = null, bool reload = false)
        {
            GetReplicationRuleConfig(context, reload);
        }

        /// <summary>
        /// Calls GetReplicationRuleConfig with no context and no reload, so it returns the cached
        /// document or, when none is cached, the embedded resource.
        /// </summary>
        public static XmlDocument XmlDocument
        {
            get { return GetReplicationRuleConfig(); }
        }


        public static ServerRuntimeContext RuntimeContextDelegate()
        {
            return new ServerRuntimeContext();
        }

        public static IOrderedEnumerable<XmlElement> GetOrderedListBySequence()
        {
            return GetOrderedListBySequence(_selectTables_XPATH);
        }

        public static IOrderedEnumerable<XmlElement> GetOrderedListBySequence(string selectCriteria)
        {
            // Keeps only element nodes and sorts them ascending by Sequence. A missing or
            // non-numeric Sequence counts as 0, so such entries sort ahead of positive ones.
            // OrderBy is stable, so ties keep document order.
            IOrderedEnumerable<XmlElement> entitiesOrderedBySequence = XmlDocument.SelectNodes(selectCriteria)
                .OfType<XmlElement>()
                .OrderBy(s =>
                {
                    int sequenceNumber;
                    if (!int.TryParse(s.GetAttribute(_sequenceAttributeTag), out sequenceNumber))
                    {
                        sequenceNumber = 0;
                    }
                    return sequenceNumber;
                });
            return entitiesOrderedBySequence;
        }

        public static XmlDocument GetConfigXmlWithEntityMapValidation()
        {
            // The new root gets the same name as the cached root. The MaxRows value becomes an
            // empty string when the attribute is absent.
            string xmlDocString = string.Format("<{0}/>", XmlDocument.DocumentElement.Name);
            string maxRows = XmlDocument.DocumentElement.GetAttribute(_maxRowsAttributeTag);

            XmlDocument validatedXmlDocument = new XmlDocument();
            validatedXmlDocument.LoadXml(xmlDocString);
            validatedXmlDocument.DocumentElement.SetAttribute(_maxRowsAttributeTag, maxRows);

            List<XmlElement> entitiesOrderedBySequence = GetOrderedListBySequence().ToList();
            if (entitiesOrderedBySequence != null && entitiesOrderedBySequence.Count() > 0)
            {
                foreach (XmlElement entity in entitiesOrderedBySequence)
                {
                    string entityTableName = entity.GetAttribute(_nameAttributeTag);
                    // false is passed as the throwException flag, so an unknown table name is
                    // expected to give a null map and be skipped, like views and UDF views.
                    IEntityMap entityMap = DefaultEntityMapFactory.SharedInstance.GetMap(entityTableName, false);
                    if (entityMap != null && !entityMap.IsView && !entityMap.IsUDFView)
                    {
                        // Case-sensitive ordinal match on the column name. ImportNode makes a deep
                        // copy, because a node from another document cannot be appended directly.
                        if (entityMap.Columns.Any(s => s.Equals(_lastModifiedDate)))
                        {
                            // Add validated entity to the XmlDoc
                            validatedXmlDocument.DocumentElement.AppendChild(validatedXmlDocument.ImportNode(entity, true));
                        }
                    }
                }
            }
            return validatedXmlDocument;
        }

        /// <summary>
        /// Chooses what to open the object context on. It uses the client runtime context if one
        /// exists. Otherwise it uses the master server of the first replication pair whose master
        /// or cache database matches this context string. With neither, it asks the IDBContext
        /// itself for an object context.
        /// </summary>
        private static ObjectContext GetObjectContext(IDBContext context)
        {
            IContext server = null;
            ObjectContext oc = null;
            if (ClientRuntimeContext.CurrentRuntimeContext != null)
            {
                server = ClientRuntimeContext.CurrentRuntimeContext;
            }
            else if (ServerRuntimeContext.CurrentRuntimeContext != null &&
                     ServerRuntimeContext.CurrentRuntimeContext.ReplicationClients != null &&
                     ServerRuntimeContext.CurrentRuntimeContext.ReplicationClients.Count() > 0)
            {
                PRMServerPairContext prmServerPair = ServerRuntimeContext.CurrentRuntimeContext.ReplicationClients
                    .OfType<PRMServerPairContext>()
                    .FirstOrDefault(s =>
                    {
                        bool validContext = false;
                        if (context.DBContextString.Equals(s.MasterServer.PrmDatabase.DBContextString) ||
                            context.DBContextString.Equals(s.CacheServer.PrmDatabase.DBContextString))
                        {
                            validContext = true;
                        }
                        return validContext;
                    });
                if (prmServerPair != null)
                {
                    server = prmServerPair.MasterServer;
                }
            }

            if (server != null)
            {
                oc = ObjectContextFactory.CreateDefaultObjectContext(server);
            }
            else
            {
                oc = context.GetObjectContext("ReplicationRuleConfig", true);
            }

            return oc;
        }

        /// <summary>
        /// A null or empty procedure result leaves the document null but still marks the database
        /// as checked. Any exception, such as a missing procedure or invalid XML, also yields null
        /// but leaves the flag unchanged, so the next call with a context tries again. The object
        /// context is disposed in every case.
        /// </summary>
        private static void LoadOverrideConfig(IDBContext context, out XmlDocument replicationRuleConfig)
        {
            replicationRuleConfig = null;
            if (context != null)
            {
                ObjectContext oc = null;
                DbObjectContextCommand command;
                try
                {
                    oc = GetObjectContext(context);
                    if (oc != null)
                    {
                        command = new DbObjectContextCommand("Replication_LoadOverrideConfig");
                        command.CommandType = CommandType.StoredProcedure;
                        string config = oc.ExecuteScalar(command) as string;
                        if (!string.IsNullOrEmpty(config))
                        {
                            replicationRuleConfig = new XmlDocument();
                            replicationRuleConfig.LoadXml(config);
                        }
                        checkedDatabaseForReplicationRuleConfig = true;
                    }
                }
                catch (Exception)
                {
                    // default ReplicationRuleConfig.xml will be used if no override xml
                    // is returned from the stored procedure Replication_LoadOverrideConfig,
                    // this maybe due to Store Procedure doesn't exist, validation failed etc
                    replicationRuleConfig = null;
                }
                finally
                {
                    command = null;
                    if (oc != null)
                    {
                        oc.Dispose();
                    }
                }
            }
        }
    }
}
