using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Text;

using Neo.Core;
using Neo.Core.Util;
using Neo.Database;
using Neo.SqlClient;
using cyviRix.Framework.Context;
using cyviRix.Framework.Interfaces;
using cyviRix.Framework.Util;

namespace cyviRix.Framework.NeoWrapper
{
    /// <summary>
    /// Utility and Service methods.
    /// </summary>
    public static class NeoUtil
    {
        /// <summary>
        /// This method is used to create Client DataStore
        /// </summary>
        /// <param name="sc"></param>
        /// <returns>An instance of type IRemoteFrontEndDbDataStore.</returns>
        internal static IRemoteFrontEndDbDataStore CreateClientFrontEndDbDataStore(IPrmServerContext sc)
        {
            PSSqlDataStoreProxy d = new PSSqlDataStoreProxy(sc);
            return d;
        }


         internal static IFrontEndDbDataStore CreateServerFrontEndDbDataStore(IAppServerAuditor appServerAuditor,
            string clientMachineName, string dbServer, string db, Guid userId)
        {
            AppServerSqlDataService dataService = new AppServerSqlDataService(appServerAuditor);
            AppServerSqlDataStore appServerDataStore = new AppServerSqlDataStore(clientMachineName, dbServer, db,
                dataService, userId);
            return appServerDataStore;
        }


        /// <summary>
        /// This method is used to Create a DBDataStore on the Server
        /// </summary>
        /// <param name="dbContext"></param>
        /// <returns>An instance of type SqlDataStore.</returns>
        public static SqlDataStore CreateServerDbDataStore(IDBContext dbContext, string applicationComponent)
        {
            return CreateServerDbDataStore(dbContext.Server, dbContext.Database, applicationComponent);
        }


        internal static SqlDataStore CreateServerDbDataStore(string dbServer, string db, string applicationComponent)
        {
            return new PSSqlDataStoreSurrogate<PSSqlImplFactory>(dbServer, db, applicationComponent);
        }

        internal static SqlDataStore CreateServerDbDataStore(IDataStoreContext context, string applicationComponent)
        {
            return new PSSqlDataStoreSurrogate<PSSqlImplFactory>(context, applicationComponent);
        }


        internal static SqlImplFactory CreateImplFactory(IDataStoreContext dataStoreContext)
        {
            PSSqlImplFactory factory = new PSSqlImplFactory();
            factory.Context = dataStoreContext;
            return factory;
        }

        private static readonly log4net.ILog logger = Logging.MyLogger;

        /// <summary>
        /// Inserts the Entity Map Factory Reference. 
        /// </summary>
        private static IEntityMapFactory emapFactory = DefaultEntityMapFactory.SharedInstance;

        /// <summary>
        /// A collection of DataSet objects. Design Pattern Singleton applied.
        /// </summary>
        private static Hashtable _dbObjectSecurity = new Hashtable();

        /// <summary>
        /// Gets the Database Object Security from the DataSet
        /// </summary>
        /// <param name="name">Name of the DataSet</param>
        /// <returns>A DataSet object that represents the DataSet</returns>
        public static DataSet GetDBObjectSecurity(string name)
        {
            return (DataSet)_dbObjectSecurity[name];
        }

        /// <summary>
        /// Set the Database Object Security using the DataSet
        /// </summary>
        /// <param name="name">Name of the Table</param>
        /// <param name="ds">A DataSet object that represents the Table</param>
        public static void SetDBObjectSecurity(string name, DataSet ds)
        {
            lock (_dbObjectSecurity)
            {
                _dbObjectSecurity[name] = ds;
            }
        }

        /// <summary>
        /// Gets the Entity Object bases on the Entity Type and Object Context present.
        /// </summary>
        /// <param name="type">The Entity Type.</param>
        /// <param name="ctx">The IEntityObject.</param>
        /// <param name="guid">The guid of the record in the table.</param>
        /// <returns>The IEntityObject based on the query.</returns>
        public static IEntityObject FindEntityObject(Type type, ObjectContext ctx, Guid guid)
        {
            IEntityMap emap = GetMap(type);
            string[] columnStrings = emap.Attributes;
            string key = emap.PrimaryKeyColumns[0];
            string column = columnStrings[GetIndex(key, emap.Columns)];

            TypeLib factory = new TypeLib(Type.GetType(type.FullName + "Factory," + type.Assembly), new object[] { ctx });
            return (IEntityObject)factory.CallMethod("FindUnique", new object[] { column + " = {0}", guid });
        }

        /// <summary>
        /// Gets the Entity Object bases on the Entity Type and Object Context present.
        /// </summary>
        /// <param name="typeName">The Entity Type Name.</param>
        /// <param name="assemblyName">The assembly name.</param>
        /// <param name="ctx">The IEntityObject.</param>
        /// <param name="guid">The guid of the record in the table.</param>
        /// <returns>The IEntityObject based on the query.</returns>
        public static IEntityObject FindEntityObject(string typeName, string assemblyName, ObjectContext ctx, Guid guid)
        {
            Type type = Type.GetType(typeName + "," + assemblyName);
            if (type == null)
            {
                return null;
            }
            return FindEntityObject(type, ctx, guid);
        }

        /// <summary>
        /// Gets the Entity Object bases on the Entity Type and Object Context present.
        /// </summary>
        /// <param name="typeName">The Entity Type</param>
        /// <param name="ctx">The IEntityObject</param>
        /// <param name="guid">The guid of the record in the table.</param>
        /// <returns>The IEntityObject based on the query.</returns>
        public static IEntityObject FindEntityObject(string typeName, ObjectContext ctx, Guid guid)
        {
            Type type = Type.GetType(typeName + ",cyviRix.Prm.BusinessObject");
            if (type == null)
            {
                return null;
            }
            return FindEntityObject(type, ctx, guid);
        }

        /// <summary>
        /// Gets the Entity Objects matching the fetch spec.
        /// </summary>
        /// <param name="type">The Entity Type.</param>
        /// <param name="ctx">The IEntityObject.</param>
        /// <param name="fetchSpec">A string specifying the rules by which rows are to be filtered.</param>
        /// <param name="args">An array of objects to be treated as arguments to the fetchSpec.</param>
        /// <returns>The IEntityObjectList matching the fetch spec</returns>
        public static IEntityObjectList<T> FindEntityObjects<T>(Type type, ObjectContext ctx, string fetchSpec, params object[] args) where T : IEntityObject
        {
            TypeLib factory = new TypeLib(Type.GetType(type.FullName + "Factory," + type.Assembly), new object[] { ctx });
            return (IEntityObjectList<T>)factory.CallMethod("Find", new object[] { fetchSpec, args });
        }

        /// <summary>
        /// Gets all the Entity Object bases on the Entity Type and Object Context present.
        /// </summary>
        /// <param name="type">The Entity Type.</param>
        /// <param name="ctx">The ObjectContext.</param>
        /// <returns>The IEntityObject based on the query based on the object context and the EntityType</returns>
        public static IEntityObjectList<T> GetAllEntityObjects<T>(Type type, ObjectContext ctx) where T : IEntityObject
        {
            TypeLib factory = new TypeLib(Type.GetType(type.FullName + "Factory," + type.Assembly), new object[] { ctx });
            return (IEntityObjectList<T>)factory.CallMethod("FindAllObjects", new object[0]);
        }

        /// <summary>
        /// Gets all the Entity Object bases on the Entity Type and Object Context present.
        /// </summary>
        /// <param name="typeName">The Entity Type.</param>
        /// <param name="ctx">The ObjectContext.</param>
        /// <returns>The IEntityObject based on the query based on the object context and the EntityType</returns>
        public static IEntityObjectList GetAllEntityObjects(string typeName, ObjectContext ctx)
        {
            Type type = Type.GetType(typeName + ",cyviRix.Prm.BusinessObject");
            if (type == null)
            {
                return null;
            }
            TypeLib factory = new TypeLib(Type.GetType(typeName + "Factory," + type.Assembly), new object[] { ctx });
            return (IEntityObjectList)factory.CallMethod("FindAllObjects", new object[0]);
        }

        /// <summary>
        /// Converts the data row contents to a comma separated string.
        /// </summary>
        /// <param name="row">A DataRow</param>
        public static string DataRowToString(DataRow row)
        {
            if (row == null)
            {
                return "";
            }

            object[] items = row.ItemArray;
            StringBuilder sb = new StringBuilder();
            for (int j = 0, n = items.Length; j < n; j++)
            {
                if (j > 0)
                {
                    sb.Append(",");
                }
                if (items[j] == null || items[j] == DBNull.Value)
                {
                    sb.Append("NULL");
                }
                else
                {
                    sb.Append(items[j]);
                }
            }

            return sb.ToString();
        }


        /// <summary>
        /// Gets the Entity Map bases on the Entity Type.
        /// </summary>
        /// <param name="type"></param>
        /// <returns>IEntityMap result</returns>
        public static IEntityMap GetMap(Type type)
        {
            return emapFactory.GetMap(type, true);
        }

        /// <summary>
        /// Gets the Entity Map based on the tablename.
        /// </summary>
        /// <param name="tablename">The Table Name</param>
        /// <param name="throwException">If the method would throw exceptions on any issues</param>
        /// <returns>IEntityMap result</returns>
        public static IEntityMap GetMap(string tablename, bool throwException)
        {
            return emapFactory.GetMap(tablename, throwException);
        }

        /// <summary>
        /// Gets if the Column is in the table specified
        /// </summary>
        /// <param name="column"></param>
        /// <param name="table"></param>
        public static bool IsColumnInTable(string column, string table)
        {
            IEntityMap emap = emapFactory.GetMap(table);

            foreach (var tmp in emap.Columns)
            {
                if (tmp.Equals(column))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        ///Gets the primary key of the table
        /// </summary>
        /// <param name="table"></param>
        /// <returns></returns>
        public static string[] GetPrimaryKey(string table)
        {
            IEntityMap emap = emapFactory.GetMap(table);
            return emap.PrimaryKeyColumns;
        }


        public static object GetPrimaryKeyValue(IEntityObject obj)
        {
            IEntityMap emap = GetMap(obj.GetType());

            string key = emap.PrimaryKeyColumns[0];
            string column = emap.Attributes[GetIndex(key, emap.Columns)];

            TypeLib lib = new TypeLib(obj);
            return lib.Get(column);
        }

        public static void SetPrimaryKeyValue(IEntityObject obj, object val)
        {
            IEntityMap emap = GetMap(obj.GetType());

            string key = emap.PrimaryKeyColumns[0];
            string column = emap.Attributes[GetIndex(key, emap.Columns)];
            TypeLib lib = new TypeLib(obj);
            try
            {
                if (lib.Get(column) == null)
                {
                    lib.Set(column, val);
                }
            }
            catch (Exception)
            {
            }
        }

        public static string GetDatabaseName(IDBContext context, string tableName)
        {
            IEntityMap emap = Neo.Core.ObjectContext.EntityMapFactory.GetMap(tableName);
            string db = context.Database;
            if (!string.IsNullOrEmpty(emap.DatabaseSuffix))
            {
                db = string.Format("{0}_{1}", db, emap.DatabaseSuffix);
            }

            return db;
        }

        public static string GetMainDatabaseName(string databaseName)
        {
            int index = databaseName.LastIndexOf('_');
            if (index == -1)
            {
                return databaseName;
            }

            return databaseName.Substring(0, index);
        }

        /// <summary>
        /// Imports from one ObjectContext to another.  Only copies this EntityObject and any other directly related EntityObject.  Does not copy any children.
        /// </summary>
        /// <param name="srcEO">Entity Object from the Source</param>
        /// <param name="dstOC">Entity Object from the Destination</param>
        /// <param name="checkForExistance">If true, will check if the object exists</param>
        /// <param name="markUnchanged">If true, will mark unchanged since the last modified date has to be updated</param>
        /// <returns>The IEntityObject as the result of the import</returns>
        public static IEntityObject ImportEntityObject(IEntityObject srcEO, ObjectContext dstOC, bool checkForExistance = true, bool markUnchanged = false)
        {
            if (srcEO == null)
            {
                throw new ArgumentNullException("The srcEO cannot be NULL");
            }
            if (srcEO.Context == dstOC)
            {
                throw new ArgumentException("The srcEO ObjectContext cannot be the same as the dstOC ObjectContext");
            }

            IEntityObject dstEO = null;
            if (checkForExistance)
            {
                // check to make sure this EntityObject does not exist already
                dstEO = dstOC.GetObjectFromTable(srcEO.EntityMap.TableName, srcEO.PrimaryKeyValues, null, ObjectContext.LoadRules.Skip | ObjectContext.LoadRules.Quiet);
            }

            if (dstEO == null)
            {
                dstEO = dstOC.CreateObject(srcEO.GetType(), srcEO.PrimaryKeyValues);
            }

            return ReplaceEntityObject(srcEO, dstEO, markUnchanged);
        }

        /// <summary>
        /// Replaces the Entity Object
        /// </summary>
        /// <param name="srcEO">Entity Object from the Source</param>
        /// <param name="dstEO">Entity Object from the Destination</param>
        /// <param name="markUnchanged">If true, will mark unchanged since the last modified date has to be updated</param>
        /// <returns>The IEntityObject</returns>
        public static IEntityObject ReplaceEntityObject(IEntityObject srcEO, IEntityObject dstEO, bool markUnchanged = false)
        {
            // search all the table columns in the EO
            foreach (string column in srcEO.EntityMap.Columns)
            {
                if (!srcEO.EntityMap.PropertyInPrimaryKey(column))
                {
                    if (dstEO.RowState == System.Data.DataRowState.Added || !ObjectHelper.CompareObjects(srcEO.Row[column], dstEO.Row[column]))
                    {
                        dstEO.Row[column] = srcEO.Row[column];
                    }
                }
            }

            if (markUnchanged)
            {
                dstEO.Row.AcceptChanges();

            }
            return dstEO;
        }


        /// <summary>
        /// Saves the changes and retry in case of a failure.
        /// </summary>
        /// <param name="context">The ObjectContext to save/retry the changes</param>
        public static void SaveChangesRetry(this ObjectContext context)
        {
            // setup the second pass flag
            bool retry = false;

            while (true)
            {
                try
                {
                    context.SaveChanges(true, 30);
                    break;
                }
                catch (DataStoreSaveException dsse)
                {
                    if (retry)
                    {
                        throw;
                    }

                    bool error = false;
                    foreach (DataStoreSaveException.ErrorInfo ei in dsse.Errors)
                    {
                        // find the obejct in the object context
                        IEntityObject obj = context.GetObjectFromTable(ei.TableName, ei.PrimaryKey, null, ObjectContext.LoadRules.Skip | ObjectContext.LoadRules.Quiet);
                        if (obj == null)
                        {
                            obj = context.ObjectTable.GetDeletedObject(new ObjectId(ei.TableName, ei.PrimaryKey));
                        }

                        if (obj != null)
                        {

                            if (obj.RowState == DataRowState.Added && dsse.HasSqlErrorNumber("2627", null))
                            {
                                // change the EO to Modified
                                obj.Row.AcceptChanges();
                                obj.Row.SetModified();
                                error = true;
                            }
                            else if (obj.RowState == DataRowState.Modified && dsse.HasElement("NoRowUpdated", null))
                            {
                                obj.Row.AcceptChanges();
                                obj.Row.SetAdded();
                                error = true;
                            }
                            else if (obj.RowState == DataRowState.Deleted && ei.Error != null &&
                                     ei.Error.Name.LocalName == "NoRowDeleted")
                            {
                                obj.Remove(true);
                                error = true;
                            }
                            else if (obj is IDBEntityObject && !obj.IsDeleted && !((IDBEntityObject)obj).IsComplete)
                            {
                                obj.Remove(true);
                                error = true;
                            }
                        }
                    }

                    if (!error)
                    {
                        throw;
                    }

                    context.ExtendedProperties["ForceUpdate"] = true;
                    retry = true;
                }
            }
        }


        /// <summary>
        /// Updates all the Last Modified Date column in the Entity Object
        /// </summary>
        /// <param name="objectContext"></param>
        /// <param name="lastModifiedDate"></param>
        public static void UpdateAllLastModifiedRows(ObjectContext objectContext, DateTime lastModifiedDate)
        {
            FrontEndSqlDatastore.UpdateRowValue(objectContext.DataSet, "LastModifiedDate", lastModifiedDate);
        }

        /// <summary>
        /// Creates a random object used by the Debugger
        /// </summary>
        /// <param name="sqlType"></param>
        /// <param name="size"></param>
        /// <returns>An object that contains random data that is assigned to an actual EntityObject</returns>
        private static object CreateRandom(SqlDbType sqlType, int size)
        {
            switch (sqlType)
            {
                case SqlDbType.Int:
                case SqlDbType.BigInt:
                    return RandomGenerator.NextInt();
                case SqlDbType.Float:
                case SqlDbType.Decimal:
                case SqlDbType.Real:
                    return RandomGenerator.NextFloat();
                case SqlDbType.VarChar:
                case SqlDbType.Char:
                    return RandomGenerator.NextString(size);
                case SqlDbType.Text:
                    return RandomGenerator.NextString(100);
                case SqlDbType.Bit:
                    return RandomGenerator.NextBool();
                case SqlDbType.DateTime:
                    return DateTime.Now;
                case SqlDbType.TinyInt:
                    return RandomGenerator.NextShort();
                case SqlDbType.Image:
                    return RandomGenerator.NextBytes(100);
                case SqlDbType.UniqueIdentifier:
                    return Guid.Empty;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Gets the index that corresponds to the data set. 
        /// </summary>
        /// <param name="name">The name of the type that the index is matching towards</param>
        /// <param name="dataSet">The array of strings to compare towards.</param>
        /// <returns>The index associated with the name</returns>

        private static int GetIndex(string name, string[] dataSet)
        {
            for (int i = 0; i < dataSet.Length; i++)
            {
                if (dataSet[i].Equals(name))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Gets the index that corresponds to the data set.
        /// </summary>
        /// <param name="name">The name of the type that the index is matching towards</param>
        /// <param name="dataSet">The array of PropertyInfo to compare towards.</param>
        /// <returns>The index associated with the name</returns>
        private static int GetIndex(string name, PropertyInfo[] dataSet)
        {
            for (int i = 0; i < dataSet.Length; i++)
            {
                if (dataSet[i].Name.Equals(name))
                {
                    return i;
                }
            }
            return -1;
        }


        /// <summary>
        /// Returns an IList of EntityObjects as the Type specified.
        /// </summary>
        /// <typeparam name="T">The base Type for the returned IList.  T must be IEntityObject or sub-type there of.</typeparam>
        /// <param name="eos"></param>
        public static IList<T> ToList<T>(this IList<IEntityObject> eos) where T : IEntityObject
        {
            List<T> eorList = new List<T>(eos.Count);
            foreach (IEntityObject eo in eos)
            {
                if (!(eo is T))
                {
                    throw new ArgumentException("The type of the object was " + eo?.GetType() + " but was expected to be " + typeof(T));
                }
                eorList.Add((T)eo);
            }
            return eorList;
        }



        /// <summary>
        /// Returns an IEnumerable of IEntityObject as the Type specified.
        /// </summary>
        /// <typeparam name="T">The base Type for the returned IEnumerable.  T must be IEntityObject or sub-type there of.</typeparam>
        /// <param name="eoss"></param>
        public static IEnumerable<T> ToEnumerable<T>(this IEnumerable<IEntityObject> eoss) where T : IEntityObject
        {
            return eoss.Select(eos => (T)eos);
        }
    }
}
