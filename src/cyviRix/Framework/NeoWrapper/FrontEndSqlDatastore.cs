using System.Linq;
using System.Xml;
using Neo.Core;
using Neo.Core.Util;
using cyviRix.Framework.Context;
using cyviRix.Framework.Exceptions;
using cyviRix.Framework.Interfaces;
using cyviRix.Framework.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Configuration;

namespace cyviRix.Framework.NeoWrapper
{
    /// <summary> A front end sql datastore. </summary>
    internal abstract class FrontEndSqlDatastore : IFrontEndDbDataStore
    {
        /// <summary> The client machine name. </summary>
        protected readonly string clientMachineName;

        /// <summary> The extended properties. </summary>
        protected PropertyCollection extendedProperties;

        /// <summary> The prm data stream size. </summary>
        protected readonly int prmDataStreamSize = 1024 * 1024;

        /// <summary> Gets the sql data service. </summary>
        /// <value> The sql data service. </value>
        protected readonly IFrontEndSqlDataService sqlDataService;

        /// <summary> The neo remoting tracing. </summary>
        protected readonly PrmTracing neoRemotingTracing;

        /// <summary> The use prm data stream. </summary>
        protected readonly bool usePrmDataStream;

        /// <summary> The identifier of the user. </summary>
        protected readonly Guid userUid;

        /// <summary> Gets the need to enable uncommitted reads flag. </summary>
        /// <value> True if uncommitted reads are enabled, false if not. </value>
        public bool EnableUncommittedReads { get; } = ServerRuntimeContext.EnableUncommittedReads;

        /// <summary> Initializes a new instance of the <see cref="FrontEndSqlDatastore" /> class. </summary>
        /// <param name="clientMachineName"> Name of the client machine. </param>
        /// <param name="dbServer"> . </param>
        /// <param name="db"> . </param>
        /// <param name="neoRemotingTracing"> The neo remoting tracing. </param>
        /// <param name="sqlDataService"> The sql data service. </param>
        /// <param name="userUid"> The user uid. </param>
        protected FrontEndSqlDatastore(string clientMachineName, string dbServer, string db, PrmTracing neoRemotingTracing, IFrontEndSqlDataService sqlDataService, Guid userUid)
        {
            this.clientMachineName = clientMachineName ?? DataStoreContext.GetDefaultClientMachineName();
            DatabaseServer = dbServer;
            Database = db;
            this.neoRemotingTracing = neoRemotingTracing;
            this.sqlDataService = sqlDataService;
            this.userUid = userUid;

            var pdsConfigSetting = ConfigurationManager.AppSettings["UsePRMDataStream"];
            if (!string.IsNullOrEmpty(pdsConfigSetting) && bool.TryParse(pdsConfigSetting, out var pdsOverride))
            {
                usePrmDataStream = pdsOverride;
            }

            var pdsSizeConfigSetting = ConfigurationManager.AppSettings["PRMDataStreamSize"];
            if (!string.IsNullOrEmpty(pdsSizeConfigSetting) && int.TryParse(pdsSizeConfigSetting, out var pdsSize))
            {
                prmDataStreamSize = pdsSize;
            }
        }

        /// <summary> Clones this IFrontEndDbDataStore. </summary>
        /// <returns> . </returns>
        public abstract object Clone();

        /// <summary> Gets the extended properties. </summary>
        /// <value> The extended properties. </value>
        public PropertyCollection ExtendedProperties => extendedProperties ?? (extendedProperties = new PropertyCollection());

        /// <summary> Counts the rows.  </summary>
        /// <param name="objectStore"> . </param>
        /// <param name="fetchSpec"> . </param>
        /// <param name="timeout"> The timeout. </param>
        /// <returns> . </returns>
        public int CountRows(IObjectStore objectStore, IFetchSpecification fetchSpec, int timeout)
        {
            try
            {
                using (var prof = new NeoRemotingProfiler(this, "CountRows", fetchSpec))
                {
                    var length = sqlDataService.CountRows(fetchSpec, timeout, BuildDataStoreContext(prof));
                    prof?.RemoteCall(length);
                    prof?.Load();

                    return length;
                }
            }
            catch (Exception ex)
            {
                throw new NeoException("Error getting data from FetchRows " + (fetchSpec == null ? "null" : fetchSpec.ToString()), ex);
            }
            finally
            {
                RemoveAuditExtendedProperties();
            }
        }

        /// <summary> Fetch row. </summary>
        /// <param name="os">          . </param>
        /// <param name="tableName">   . </param>
        /// <param name="pkvalues">    . </param>
        /// <param name="eMapArgs"></param>
        /// <returns> . </returns>
        public IEntityObject FetchRow(IObjectStore os, string tableName, object[] pkvalues, object[] eMapArgs = null)
        {
            try
            {
                var entityMap = ObjectContext.EntityMapFactory.GetMap(tableName);
                using (var prof = new NeoRemotingProfiler(this, "FetchRow", tableName, pkvalues))
                {
                    IPrmDataTableSerializer pdts = null;
                    if (usePrmDataStream)
                    {
                        var prmData = sqlDataService.PDSFetchRow(tableName, eMapArgs, pkvalues, BuildDataStoreContext(prof));
                        if (prmData != null)
                        {
                            pdts = PDSUtility.GetObject(prmData, prmDataStreamSize) as PrmDataTableSerializer;
                        }
                    }
                    else
                    {
                        pdts = sqlDataService.FetchRow(tableName, eMapArgs, pkvalues, BuildDataStoreContext(prof));
                    }

                    if (pdts == null)
                        return null;

                    prof?.RemoteCall(pdts.Length);
                    prof?.SetDatabaseDuration(pdts.Duration);

                    if (pdts.RowCount == 0)
                        return null;

                    if (pdts.RowCount > 1)
                        throw new NeoException("Was searching by primary key and only expecting one row, but multiple rows were returned.  Table: " +
                                                tableName + " PKValue: " + DataSetTracing.PrimaryKeyToString(pkvalues));

                    var set = pdts.LoadIntoObjectStore(os, true, false);
                    prof?.Load();
                    return set[0];
                }
            }
            catch (Exception ex)
            {
                throw new NeoException("Error getting data from FetchRow " + (tableName.IsNullOrEmpty() ? "[unknown]" : tableName) + "(" + NeoTracing.ConvertParametersToString(pkvalues) + ")",
                                       ex);
            }
            finally
            {
                RemoveAuditExtendedProperties();
            }
        }

        /// <summary> Fetch rows. </summary>
        /// <exception cref="NeoException">  </exception>
        /// <exception cref="XmlException">  </exception>
        /// <exception cref="FormatException">  </exception>
        /// <exception cref="OverflowException">  </exception>
        /// <exception cref="ArgumentException">  </exception>
        /// <exception cref="DataException">  </exception>
        /// <exception cref="ArgumentNullException">  </exception>
        /// <exception cref="ArgumentOutOfRangeException">  </exception>
        /// <exception cref="ObjectDisposedException">  </exception>
        /// <exception cref="ConstraintException">  </exception>
        /// <exception cref="IOException">  </exception>
        /// <exception cref="FileLoadException">  </exception>
        /// <exception cref="InvalidCastException">  </exception>
        /// <exception cref="PathTooLongException">  </exception>
        /// <exception cref="DirectoryNotFoundException">  </exception>
        /// <exception cref="FileNotFoundException">  </exception>
        /// <exception cref="SecurityException">  </exception>
        /// <exception cref="UnauthorizedAccessException">  </exception>
        /// <exception cref="NotSupportedException">  </exception>
        /// <param name="os">						. </param>
        /// <param name="fetchSpec">				. </param>
        /// <param name="removeRowsNotReturned">	. </param>
        /// <param name="timeout">					The Timeout. </param>
        /// <returns>              . </returns>
        public IEntityObjectList FetchRows(IObjectStore os, IFetchSpecification fetchSpec, bool removeRowsNotReturned, int timeout)
        {
            try
            {
                using (var prof = new NeoRemotingProfiler(this, "FetchRows", fetchSpec))
                {
                    IPrmDataSetSerializer pds;
                    if (usePrmDataStream)
                    {
                        var prmData = sqlDataService.PDSFetchRows(fetchSpec, timeout, BuildDataStoreContext(prof));
                        pds = PDSUtility.GetObject(prmData, prmDataStreamSize) as IPrmDataSetSerializer;
                    }
                    else
                    {
                        pds = sqlDataService.FetchRows(fetchSpec, timeout, BuildDataStoreContext(prof));
                    }
                    prof?.RemoteCall(pds.Length);
                    prof?.SetDatabaseDuration(pds.Duration);
                    List<string> columnMismatches;
                    var set = pds.LoadIntoObjectStore(os, removeRowsNotReturned, false, out columnMismatches);
                    prof?.Load();
                    if (columnMismatches != null && columnMismatches.Count > 0)
                    {
                        OnColumnMismatch(fetchSpec.ToString(), columnMismatches, new StackTrace(true));
                    }
                    return set;
                }
            }
            catch (Exception ex)
            {
                throw new NeoException("Error getting data from FetchRows " + (fetchSpec == null ? "null" : fetchSpec.ToString()), ex);
            }
            finally
            {
                RemoveAuditExtendedProperties();
            }
        }

        /// <summary> Saves the changes. </summary>
        /// <param name="dataset"></param>
        /// <param name="dscs">       . </param>
        /// <param name="deleteOids"> </param>
        /// <param name="timeout">    The timeout. </param>
        /// <returns> . </returns>
        public virtual SyncRowData SaveChanges(DataSet dataset, IDataStoreCommand[] dscs = null, ICollection<ObjectId> deleteOids = null, int timeout = 30, bool changesOnly = true)
        {
            if (!dataset.HasChanges())
            {
                if (dscs == null || dscs.Length == 0)
                {
                    return null;
                }
            }
            using (var prof = new NeoRemotingProfiler(this, "SaveChanges"))
            {
                var context = BuildDataStoreContext(prof);

                foreach (var key in ExtendedProperties.Keys)
                {
                    dataset.ExtendedProperties[key] = ExtendedProperties[key];
                }


                using (var pds = new PrmDataSetSerializer(dataset, true))
                {
                    try
                    {
                        SyncRowData syncData;
                        DateTime lastMod;
                        long len;
                        if (usePrmDataStream)
                        {
                            var result = sqlDataService.PDSSaveChangesInDataSet(pds, dscs, context, prmDataStreamSize);
                            syncData = result.Item1;
                            lastMod = result.Item2;
                            len = result.Item3.Length;
                        }
                        else
                        {
                            var result = sqlDataService.SaveChangesInDataSet(pds, dscs, context, timeout);
                            syncData = result.Item1;
                            lastMod = result.Item2;
                            len = pds.Length;
                        }
                        prof?.RemoteCall(len);
                        prof?.SetDatabaseDuration(syncData.Duration);
                        UpdateRowValue(dataset, "LastModifiedDate", lastMod);

                        if (pds.CachedTableNames.Count > 0)
                            DefaultEntityMapFactory.OnCachedEntityMapChanged(pds.CachedTableNames.ToArray());

                        return syncData;
                    }
                    finally
                    {
                        RemoveAuditExtendedProperties();
                    }
                }
            }
        }

        /// <summary> Gets the number of remotes. </summary>
        /// <value> The number of remotes. </value>
        public int ServerCount { get; protected set; }

        /// <summary> Gets the number of caches. </summary>
        /// <value> The number of caches. </value>
        public int CacheCount { get; protected set; }

        /// <summary> Occurs when Column Mismatch. </summary>
        public event ObjectContext.ColumnMismatchHandler ColumnMismatch;

        /// <summary> Occurs when Count Changed. </summary>
        public event EventHandler<CountEventArgs> CountChanged;

        /// <summary> Execute non query. </summary>
        /// <param name="dscs"> . </param>
        /// <returns> . </returns>
        public int ExecuteNonQuery(params IDataStoreCommand[] dscs)
        {
            using (var prof = new NeoRemotingProfiler(this, "ExecuteNonQuery", dscs.ToString(), null))
            {
                for (var retryCount = 0;; retryCount++)
                {
                    try
                    {
                        (var rslt, var duration) = sqlDataService.ExecuteNonQuery(dscs, BuildDataStoreContext(prof));
                        prof?.SetDatabaseDuration(duration);
                        return rslt;
                    }
                    catch (NeoException ex)
                    {
                        if (retryCount < 2 && ExceptionProcessor.IsSqlDeadlock(ex))
                            continue;
                        throw;
                    }
                }
            }
        }

        /// <summary> Execute scalar. </summary>
        /// <param name="dsc"> . </param>
        /// <returns> . </returns>
        public object ExecuteScalar(IDataStoreCommand dsc)
        {
            using (var prof = new NeoRemotingProfiler(this,
                                                      "ExecuteScalar",
                                                      dsc.CommandText,
                                                      dsc.Parameters == null
                                                          ? null
                                                          : dsc.Parameters.ToArray()))
            {
                for (var retryCount = 0;; retryCount++)
                {
                    try
                    {
                        (var rslt, int duration) = sqlDataService.ExecuteScalar(dsc, BuildDataStoreContext(prof));
                        prof?.SetDatabaseDuration(duration);
                        return rslt;
                    }
                    catch (NeoException ex)
                    {
                        if (retryCount < 2 && ExceptionProcessor.IsSqlDeadlock(ex))
                            continue;
                        throw;
                    }
                }
            }
        }

        /// <summary> Execute with messages. </summary>
        /// <param name="dsc"> . </param>
        /// <returns> . </returns>
        public object ExecuteWithMessages(IDataStoreCommand dsc)
        {
            using (var prof = new NeoRemotingProfiler(this,
                                                      "ExecuteWithMessages",
                                                      dsc.CommandText,
                                                      dsc.Parameters == null
                                                          ? null
                                                          : dsc.Parameters.ToArray()))
            {
                for (var retryCount = 0;; retryCount++)
                {
                    try
                    {
                        var result = sqlDataService.ExecuteWithMessages(dsc, BuildDataStoreContext(prof));
                        return result;
                    }
                    catch (NeoException ex)
                    {
                        if (retryCount < 2 && ExceptionProcessor.IsSqlDeadlock(ex))
                            continue;
                        throw;
                    }
                }
            }
        }

        /// <summary> Determine if the row specified by table name and primary key exists in the datastore. </summary>
        /// <exception cref="NeoException">  </exception>
        /// <param name="tableName">	 . </param>
        /// <param name="primaryKeys">	 . </param>
        /// <returns> . </returns>
        public bool Exists(string tableName, params object[] primaryKeys)
        {
            using (var prof = new NeoRemotingProfiler(this, "Exists", tableName, primaryKeys))
            {
                for (var retryCount = 0;; retryCount++)
                {
                    try
                    {
                        var found = sqlDataService.Exists(tableName, primaryKeys, BuildDataStoreContext(prof));
                        return found;
                    }
                    catch (NeoException ex)
                    {
                        if (retryCount < 2 && ExceptionProcessor.IsSqlDeadlock(ex))
                            continue;
                        throw;
                    }
                }
            }
        }

        /// <summary> Fetch data set. </summary>
        /// <param name="fetchSpec"> IFetchSpecification. </param>
        /// <param name="timeout"></param>
        /// <returns> . </returns>
        public DataSet FetchDataSet(IFetchSpecification fetchSpec, int timeout)
        {
            try
            {
                using (var prof = new NeoRemotingProfiler(this, "FetchDataSetFromFetchSpec", fetchSpec))
                {
                    IPrmDataSetSerializer pds;
                    if (usePrmDataStream)
                    {
                        var prmData = sqlDataService.PDSFetchRows(fetchSpec, timeout, BuildDataStoreContext(prof));
                        pds = PDSUtility.GetObject(prmData, prmDataStreamSize) as IPrmDataSetSerializer;
                    }
                    else
                    {
                        pds = sqlDataService.FetchRows(fetchSpec, timeout, BuildDataStoreContext(prof));
                    }
                    prof?.RemoteCall(pds.Length);
                    prof?.SetDatabaseDuration(pds.Duration);
                    var dataset = pds.LoadIntoNewDataSet();
                    return dataset;
                }
            }
            catch (Exception ex)
            {
                throw new NeoException("Error getting data from FetchDataSetFromFetchSpec " + fetchSpec.ToString(), ex);
            }
            finally
            {
                RemoveAuditExtendedProperties();
            }
        }

        /// <summary> Fetch data set. </summary>
        /// <param name="storedProcedure"> . </param>
        /// <param name="parameters">	   . </param>
        /// <returns> . </returns>
        public DataSet FetchDataSet(string storedProcedure, params object[] parameters)
        {
            return FetchDataSet(storedProcedure, -1, parameters);
        }

        /// <summary>
        ///     Fetch DataSet From Stored Procedure
        /// </summary>
        /// <exception cref="NeoException">  </exception>
        /// <param name="storedProcedure">								Name of the stored
        /// 															procedure. </param>
        /// <param name="timeout">										The Timeout. </param>
        /// <param name="parameters">									Arguments to pass to the stored
        /// 															procedure. </param>
        /// <returns>
        ///     . The results returned by way of parameters, which can be (Image) Columns,Nullable
        ///     objects, new items or Dataset tables, which need to be handled in the caller.
        /// </returns>
        public DataSet FetchDataSet(string storedProcedure, int timeout = -1, params object[] parameters)
        {
            try
            {
                using (var prof = new NeoRemotingProfiler(this, storedProcedure, parameters))
                {
                    IPrmDataSetSerializer pds;
                    var context = BuildDataStoreContext(prof);
                    if (usePrmDataStream)
                    {
                        var prmData = sqlDataService.PDSFetchStoredProcedure(false, storedProcedure, parameters, context, timeout);

                        pds = PDSUtility.GetObject(prmData, prmDataStreamSize) as IPrmDataSetSerializer;
                    }
                    else
                    {
                        if (timeout != -1)
                        {
                            context.DisableRetry = true;
                        }
                        pds = sqlDataService.FetchStoredProcedure(false, storedProcedure, parameters, context, timeout);
                    }
                    prof?.RemoteCall(pds.Length);
                    prof?.SetDatabaseDuration(pds.Duration);
                    var dataset = pds.LoadIntoNewDataSet();
                    return dataset;
                }
            }
            catch (Exception ex)
            {
                throw new NeoException("Error getting data from FetchDataSet => EXEC [" + storedProcedure + "] " + NeoTracing.ConvertParametersToString(parameters, true, true),
                                       ex);
            }
            finally
            {
                RemoveAuditExtendedProperties();
            }
        }

        /// <summary> Fetch pivot data set. </summary>
        /// <param name="fetchSpec">   . </param>
        /// <param name="pivotColumn"> . </param>
        /// <param name="pivotValues"> . </param>
        /// <returns> . </returns>
        public string FetchPivotDataSet(IFetchSpecification fetchSpec, string pivotColumn, string[] pivotValues)
        {
            try
            {
                using (var prof = new NeoRemotingProfiler(this, "FetchPivotDataSet", fetchSpec))
                {
                    for (var retryCount = 0;; retryCount++)
                    {
                        try
                        {
                            var result = sqlDataService.FetchPivotDataSet(fetchSpec,
                                                                          pivotColumn,
                                                                          pivotValues,
                                                                          BuildDataStoreContext(prof));
                            return result;
                        }
                        catch (NeoException ex)
                        {
                            if (retryCount < 2 && ExceptionProcessor.IsSqlDeadlock(ex))
                                continue;
                            throw;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new ApplicationException("FetchPivotDataSet " + fetchSpec, ex);
            }
        }

        /// <summary>
        ///     Fetch StoredProc Results Into EntityObjectList
        /// </summary>
        /// <exception cref="NeoException">  </exception>
        /// <param name="os">							            Object store to fetch the
        /// 										            objects into. </param>
        /// <param name="storedProcedure">			            The stored procedure to fetch the
        /// 										            results from. </param>
        /// <param name="useBusinessObjects">		            Whether to fetch the results into
        /// 										            businessobject or entity object. </param>
        /// <param name="timeout">						        The timeout. </param>
        /// <param name="removeRowsNotReturned">	            Whether to remove rows from
        /// 										            objectstore that are not returned by the
        /// 										            SP. </param>
        /// <param name="parameters">				            Arguments to pass to the stored
        /// 										            procedure. </param>
        /// <returns>
        ///     EntityObjectList With the Results of Fetch StoredProc
        /// </returns>
        public IEntityObjectList FetchStoredProcedure(IObjectStore os, string storedProcedure, bool useBusinessObjects = false, int timeout = -1,
                                                      bool removeRowsNotReturned = false, params object[] parameters)
        {
            try
            {
                using (var prof = new NeoRemotingProfiler(this, storedProcedure, parameters))
                {
                    IPrmDataSetSerializer pds;
                    if (usePrmDataStream)
                    {
                        var prmData = sqlDataService.PDSFetchStoredProcedure(useBusinessObjects, storedProcedure, parameters, BuildDataStoreContext(prof), timeout);

                        pds = PDSUtility.GetObject(prmData, prmDataStreamSize) as IPrmDataSetSerializer;
                    }
                    else
                    {
                        pds = sqlDataService.FetchStoredProcedure(useBusinessObjects, storedProcedure, parameters, BuildDataStoreContext(prof), timeout);
                    }
                    prof?.RemoteCall(pds.Length);
                    prof?.SetDatabaseDuration(pds.Duration);
                    List<string> columnMismatches;
                    var set = pds.LoadIntoObjectStore(os, removeRowsNotReturned, false, out columnMismatches);
                    prof?.Load();
                    if (columnMismatches != null && columnMismatches.Count > 0)
                    {
                        OnColumnMismatch(storedProcedure, columnMismatches, new StackTrace(true));
                    }
                    return set;
                }
            }
            catch (Exception ex)
            {
                throw new NeoException("Error getting data from Stored Procedure " + storedProcedure + "(" + NeoTracing.ConvertParametersToString(parameters, true, false) + ")",
                                       ex);
            }
            finally
            {
                RemoveAuditExtendedProperties();
            }
        }

        /// <summary> Verify delete. </summary>
        /// <param name="tableName">	 . </param>
        /// <param name="primaryKeys">	 . </param>
        /// <returns> . </returns>
        public bool VerifyDelete(string tableName, params object[] primaryKeys)
        {
            using (var prof = new NeoRemotingProfiler(this, "VerifyDelete", tableName, primaryKeys))
            {
                for (var retryCount = 0;; retryCount++)
                {
                    try
                    {
                        var found = sqlDataService.VerifyDelete(tableName, primaryKeys, BuildDataStoreContext(prof));
                        return found;
                    }
                    catch (NeoException ex)
                    {
                        if (retryCount < 2 && ExceptionProcessor.IsSqlDeadlock(ex))
                            continue;
                        throw;
                    }
                }
            }
        }

        /// <summary> The name of the database. </summary>
        /// <value> . </value>
        public string Database { get; }

        /// <summary> The database server. </summary>
        /// <value> . </value>
        public string DatabaseServer { get; }

        /// <summary> Occurs when Server Communication State Changed. </summary>
        public event EventHandler<ServerCommunicationEventArgs> ServerCommunicationStateChanged;

        /// <summary> The a hash code. </summary>
        /// <value> . </value>
        public int ObjectContextHashCode { get; set; }


        /// <summary> Builds data store context. </summary>
        /// <param name="dataStoreProfiler"> The data store profiler. </param>
        /// <returns> The new data store context. </returns>
        protected IDataStoreContext BuildDataStoreContext(IDataStoreProfiler dataStoreProfiler)
        {
            var context = new DataStoreContext(clientMachineName, DatabaseServer, Database, userUid, dataStoreProfiler);
            if (ExtendedProperties.ContainsKey("AuditDescription"))
            {
                context.AuditDescription = (string)ExtendedProperties["AuditDescription"];
            }
            else if (ExtendedProperties.ContainsKey("DefaultAuditDescription"))
            {
                context.AuditDescription = (string)ExtendedProperties["DefaultAuditDescription"];
            }
            if (ExtendedProperties.ContainsKey("AuditType"))
            {
                context.AuditType = (string)ExtendedProperties["AuditType"];
            }
            if (ExtendedProperties.ContainsKey("AuditPatientUid"))
            {
                context.AuditPatientUid = (Guid)ExtendedProperties["AuditPatientUid"];
            }
            if (ExtendedProperties.ContainsKey("AuditReads"))
            {
                if ((bool)ExtendedProperties["AuditReads"])
                {
                    context.AuditMode |= AuditModes.EnableReadAudit;
                }
                ExtendedProperties.Remove("AuditReads");
            }
            if (ExtendedProperties.ContainsKey("NoAudit") && (bool)ExtendedProperties["NoAudit"])
            {
                context.AuditMode = AuditModes.None;
            }
            return context;
        }

        /// <summary> Increment count of the server. </summary>
        /// <returns> . </returns>
        protected int IncrementServerCount()
        {
            ServerCount++;
            OnCountChanged(new CountEventArgs(CacheCount, ServerCount));
            return ServerCount;
        }

        /// <summary> Raises the column mismatch event. </summary>
        /// <param name="command">			   . </param>
        /// <param name="columnMismatches"> . </param>
        /// <param name="stackTrace">	   </param>
        protected void OnColumnMismatch(string command, IEnumerable<string> columnMismatches, StackTrace stackTrace)
        {
            var handler = ColumnMismatch;
            if (handler != null)
            {
                foreach (var columnMismatch in columnMismatches)
                {
                    handler(this, command, columnMismatch, stackTrace);
                }
            }
        }

        /// <summary> Raises the count changed event. </summary>
        /// <param name="e"> . </param>
        protected void OnCountChanged(CountEventArgs e)
        {
            CountChanged?.Invoke(this, e);
        }

        /// <summary> Raises the server communication state changed event. </summary>
        /// <param name="state"> . </param>
        /// <returns> . </returns>
        protected int OnServerCommunicationStateChanged(ServerCommunicationEventArgs.CommunicationState state)
        {
            var count = -1;
            if (state == ServerCommunicationEventArgs.CommunicationState.BeginCall)
                count = IncrementServerCount();
            ServerCommunicationStateChanged?.Invoke(this, new ServerCommunicationEventArgs(state));
            return count;
        }

        /// <summary> Removes the audit extended properties. </summary>
        protected void RemoveAuditExtendedProperties()
        {
            if (ExtendedProperties.ContainsKey("AuditDescription"))
            {
                ExtendedProperties.Remove("AuditDescription");
            }
            if (ExtendedProperties.ContainsKey("AuditReads"))
            {
                ExtendedProperties.Remove("AuditReads");
            }
        }

        #region STATIC FUNCTIONS
        /// <summary> Updates the row value described by ds. </summary>
        /// <remarks> Added/Modified rows will have the value updated. </remarks>
        /// <param name="ds">  The dataset. </param>
        /// <param name="col"> . </param>
        /// <param name="val"> </param>
        public static void UpdateRowValue(DataSet ds, string col, object val)
        {
            if (ds == null || ds.Tables.Count == 0)
            {
                return;
            }
            foreach (DataTable dt in ds.Tables)
            {
                if (dt.Columns[col] != null)
                {
                    // Only update the rows that have changes on them
                    var updRows = dt.Rows.Cast<DataRow>().Where(row => row.RowState == DataRowState.Added
                                                                       || row.RowState == DataRowState.Modified);

                    // If there are changes, update the LastModifiedDate on them
                    foreach (var row in updRows)
                    {
                        row[col] = val;
                    }
                }
            }
        }
        #endregion

        /// <summary> Counts the rows asynchronously. </summary>
        /// <exception cref="NeoException">  </exception>
        /// <param name="objectStore"> The object store. </param>
        /// <param name="fetchSpec">   The fetch specification. </param>
        /// <param name="timeout">	   The timeout. </param>
        /// <returns> The asynchronous result that yields an int. </returns>
        public async Task<int> CountRowsAsync(IObjectStore objectStore, IFetchSpecification fetchSpec, int timeout)
        {
            try
            {
                using (var prof = new NeoRemotingProfiler(this, "CountRowsAsync", fetchSpec))
                {
                    var length = await sqlDataService.CountRowsAsync(fetchSpec, timeout, BuildDataStoreContext(prof)).ConfigureAwait(false);
                    prof?.RemoteCall(length);
                    prof?.Load();

                    return length;
                }
            }
            catch (Exception ex)
            {
                throw new NeoException("Error getting data from CountRowsAsync " + (fetchSpec == null ? "null" : fetchSpec.ToString()), ex);
            }
            finally
            {
                RemoveAuditExtendedProperties();
            }
        }

        /// <summary> Fetch a row asynchronously. </summary>
        /// <exception cref="NeoException">  </exception>
        /// <exception cref="XmlException">  </exception>
        /// <exception cref="FormatException">  </exception>
        /// <exception cref="OverflowException">  </exception>
        /// <exception cref="ArgumentException">  </exception>
        /// <exception cref="ArgumentNullException">  </exception>
        /// <exception cref="ArgumentOutOfRangeException">  </exception>
        /// <exception cref="ObjectDisposedException">  </exception>
        /// <exception cref="ConstraintException">  </exception>
        /// <exception cref="IOException">  </exception>
        /// <exception cref="FileLoadException">  </exception>
        /// <exception cref="InvalidCastException">  </exception>
        /// <exception cref="PathTooLongException">  </exception>
        /// <exception cref="DirectoryNotFoundException">  </exception>
        /// <exception cref="FileNotFoundException">  </exception>
        /// <exception cref="SecurityException">  </exception>
        /// <exception cref="UnauthorizedAccessException">  </exception>
        /// <exception cref="NotSupportedException">  </exception>
        /// <param name="os">		 The object store. </param>
        /// <param name="tableName"> Name of the table. </param>
        /// <param name="pkvalues">	 The pkvalues. </param>
        /// <param name="eMapArgs"></param>
        /// <returns> An asynchronous result that yields an IEntityObject. </returns>
        public async Task<T> FetchRowAsync<T>(IObjectStore os, string tableName, object[] pkvalues, object[] eMapArgs = null) where T : IEntityObject
        {
            try
            {
                var entityMap = ObjectContext.EntityMapFactory.GetMap(tableName);
                using (var prof = new NeoRemotingProfiler(this, "FetchRowAsync", tableName, pkvalues))
                {
                    IPrmDataTableSerializer pdts = null;
                    if (usePrmDataStream)
                    {
                        var prmData = await sqlDataService.PDSFetchRowAsync(tableName, eMapArgs, pkvalues, BuildDataStoreContext(prof)).ConfigureAwait(false);
                        if (prmData != null)
                        {
                            pdts = PDSUtility.GetObject(prmData, prmDataStreamSize) as PrmDataTableSerializer;
                        }
                    }
                    else
                    {
                        pdts = await sqlDataService.FetchRowAsync(tableName, eMapArgs, pkvalues, BuildDataStoreContext(prof)).ConfigureAwait(false);
                    }

                    if (pdts == null)
                        return default(T);

                    prof?.RemoteCall(pdts.Length);
                    prof?.SetDatabaseDuration(pdts.Duration);

                    if (pdts.RowCount == 0)
                        return default(T);

                    if (pdts.RowCount > 1)
                        throw new NeoException("Was searching by primary key and only expecting one row, but multiple rows were returned.  Table: " +
                                                tableName + " PKValue: " + DataSetTracing.PrimaryKeyToString(pkvalues));

                    var set = pdts.LoadIntoObjectStore(os, true, false);
                    prof?.Load();
                    return (T)set[0];
                }
            }
            catch (Exception ex)
            {
                throw new NeoException("Error getting data from FetchRowAsync " + (tableName.IsNullOrEmpty() ? "[unknown]" : tableName) + "(" + NeoTracing.ConvertParametersToString(pkvalues) + ")",
                                       ex);
            }
            finally
            {
                RemoveAuditExtendedProperties();
            }
        }

        /// <summary> Fetch Rows Into EntityObjectList Asynchronously. </summary>
        /// <exception cref="NeoException">  </exception>
        /// <exception cref="XmlException">  </exception>
        /// <exception cref="FormatException">  </exception>
        /// <exception cref="OverflowException">  </exception>
        /// <exception cref="ArgumentException">  </exception>
        /// <exception cref="DataException">  </exception>
        /// <exception cref="ArgumentNullException">  </exception>
        /// <exception cref="ArgumentOutOfRangeException">  </exception>
        /// <exception cref="ObjectDisposedException">  </exception>
        /// <exception cref="ConstraintException">  </exception>
        /// <exception cref="IOException">  </exception>
        /// <exception cref="FileLoadException">  </exception>
        /// <exception cref="InvalidCastException">  </exception>
        /// <exception cref="PathTooLongException">  </exception>
        /// <exception cref="DirectoryNotFoundException">  </exception>
        /// <exception cref="FileNotFoundException">  </exception>
        /// <exception cref="SecurityException">  </exception>
        /// <exception cref="UnauthorizedAccessException">  </exception>
        /// <exception cref="NotSupportedException">  </exception>
        /// <param name="os">						The object store to fetch the objects into. </param>
        /// <param name="fetchSpec">				The fetch specification to fetch the
        /// 										objects by. </param>
        /// <param name="removeRowsNotReturned">	True to remove rows not returned. </param>
        /// <param name="timeout">					The timeout. </param>
        /// <returns> An asynchronous result that yields an IEntityObjectList. </returns>
        public async Task<IEntityObjectList<T>> FetchRowsAsync<T>(IObjectStore os, IFetchSpecification fetchSpec, bool removeRowsNotReturned, int timeout)
            where T : IEntityObject
        {
            try
            {
                using (var prof = new NeoRemotingProfiler(this, "FetchRowsAsync", fetchSpec))
                {
                    IPrmDataSetSerializer pds;
                    if (usePrmDataStream)
                    {
                        var prmData = await sqlDataService.PDSFetchRowsAsync(fetchSpec, timeout, BuildDataStoreContext(prof));
                        pds = PDSUtility.GetObject(prmData, prmDataStreamSize) as IPrmDataSetSerializer;
                    }
                    else
                    {
                        pds = await sqlDataService.FetchRowsAsync(fetchSpec, timeout, BuildDataStoreContext(prof));
                    }
                    prof?.RemoteCall(pds.Length);
                    prof?.SetDatabaseDuration(pds.Duration);
                    List<string> columnMismatches;
                    var set = (IEntityObjectList<T>)pds.LoadIntoObjectStore(os, removeRowsNotReturned, false, out columnMismatches);
                    prof?.Load();

                    if (columnMismatches != null && columnMismatches.Count > 0)
                    {
                        OnColumnMismatch(fetchSpec.ToString(), columnMismatches, new StackTrace(true));
                    }
                    return set;
                }
            }
            catch (Exception ex)
            {
                throw new NeoException("Error getting data from FetchRowsAsync " + (fetchSpec == null ? "null" : fetchSpec.ToString()), ex);
            }
            finally
            {
                RemoveAuditExtendedProperties();
            }
        }

        /// <summary> Saves the changes asynchronously. </summary>
        /// <param name="dataset">	  Data Set of changes. </param>
        /// <param name="dscs">		  he dscs. </param>
        /// <param name="deleteOids"> </param>
        /// <param name="timeout">	  The timeout. </param>
        /// <returns> An asynchronous result that yields a SyncRowData. </returns>
        public virtual async Task<SyncRowData> SaveChangesAsync(DataSet dataset, IDataStoreCommand[] dscs = null, ICollection<ObjectId> deleteOids = null, int timeout = 30, bool changesOnly = true)
        {
            if (!dataset.HasChanges())
            {
                if (dscs == null || dscs.Length == 0)
                {
                    return null;
                }
            }
            using (var prof = new NeoRemotingProfiler(this, "SaveChangesAsync"))
            {
                var context = BuildDataStoreContext(prof);

                foreach (var key in ExtendedProperties.Keys)
                {
                    dataset.ExtendedProperties[key] = ExtendedProperties[key];
                }

                using (var pds = new PrmDataSetSerializer(dataset, true))
                {
                    try
                    {
                        DateTime lastMod;
                        SyncRowData syncData;
                        long len;
                        if (usePrmDataStream)
                        {
                            var result = await sqlDataService.PDSSaveChangesInDataSetAsync(pds, dscs, context, prmDataStreamSize);
                            syncData = result.Item1;
                            lastMod = result.Item2;
                            len = result.Item3.Length;
                        }
                        else
                        {
                            var result = await sqlDataService.SaveChangesInDataSetAsync(pds, dscs, context, timeout);
                            syncData = result.Item1;
                            lastMod = result.Item2;
                            len = pds.Length;
                        }


                        prof?.RemoteCall(len);
                        prof?.SetDatabaseDuration(syncData.Duration);
                        UpdateRowValue(dataset, "LastModifiedDate", lastMod);

                        if (pds.CachedTableNames.Count > 0)
                            DefaultEntityMapFactory.OnCachedEntityMapChanged(pds.CachedTableNames.ToArray());

                        return syncData;
                    }
                    finally
                    {
                        RemoveAuditExtendedProperties();
                    }
                }
            }
        }

        /// <summary> Execute non query asynchronous. </summary>
        /// <param name="dscs"> Perform a non query asynchronous. </param>
        /// <returns> An asynchronous result that yields an int. </returns>
        public async Task<int> ExecuteNonQueryAsync(params IDataStoreCommand[] dscs)
        {
            using (var prof = new NeoRemotingProfiler(this, "ExecuteNonQueryAsync", dscs.ToString(), null))
            {
                for (var retryCount = 0;; retryCount++)
                {
                    try
                    {
                        var result = await sqlDataService.ExecuteNonQueryAsync(dscs, BuildDataStoreContext(prof));
                        prof?.SetDatabaseDuration(result.Item2);
                        return result.Item1;
                    }
                    catch (NeoException ex)
                    {
                        if (retryCount < 2 && ExceptionProcessor.IsSqlDeadlock(ex))
                            continue;
                        throw;
                    }
                }
            }
        }

        /// <summary> Execute scalar asynchronous. </summary>
        /// <param name="dsc"> The dsc Asynchronouse. </param>
        /// <returns> An asynchronous result that yields an object. </returns>
        public async Task<T> ExecuteScalarAsync<T>(IDataStoreCommand dsc)
        {
            using (var prof = new NeoRemotingProfiler(this,
                                                      "ExecuteScalar",
                                                      dsc.CommandText,
                                                      dsc.Parameters == null
                                                          ? null
                                                          : dsc.Parameters.ToArray()))
            {
                for (var retryCount = 0;; retryCount++)
                {
                    try
                    {
                        var result = await sqlDataService.ExecuteScalarAsync(dsc, BuildDataStoreContext(prof));
                        prof?.SetDatabaseDuration(result.Item2);
                        return (T)result.Item1;
                    }
                    catch (NeoException ex)
                    {
                        if (retryCount < 2 && ExceptionProcessor.IsSqlDeadlock(ex))
                            continue;
                        throw;
                    }
                }
            }
        }

        /// <summary>
        ///     Executes a stored proc asynchronously.
        /// </summary>
        /// <exception cref="NeoException">  </exception>
        /// <param name="os">							Object store to fetch the objects into. </param>
        /// <param name="storedProcedure">			    The stored procedure to fetch the
        /// 										    results from. </param>
        /// <param name="useBusinessObjects">		    True to use business objects. </param>
        /// <param name="timeout">					    The timeout. </param>
        /// <param name="removeRowsNotReturned">	    True to remove rows not returned. </param>
        /// <param name="parameters">				    he sp parameters. </param>
        /// <returns> An asynchronous result that yields an IEntityObjectList. </returns>
        public async Task<IEntityObjectList<T>> FetchStoredProcedureAsync<T>(IObjectStore os, string storedProcedure, bool useBusinessObjects = false, int timeout = -1,
                                                                            bool removeRowsNotReturned = false, params object[] parameters) where T : IEntityObject
        {
            try
            {
                using (var prof = new NeoRemotingProfiler(this, storedProcedure, parameters))
                {
                    IPrmDataSetSerializer pds;
                    if (usePrmDataStream)
                    {
                        var prmData = await sqlDataService.PDSFetchStoredProcedureAsync(useBusinessObjects, storedProcedure, parameters, BuildDataStoreContext(prof), timeout);

                        pds = PDSUtility.GetObject(prmData, prmDataStreamSize) as IPrmDataSetSerializer;
                    }
                    else
                    {
                        pds = await sqlDataService.FetchStoredProcedureAsync(useBusinessObjects, storedProcedure, parameters, BuildDataStoreContext(prof), timeout);
                    }
                    prof?.RemoteCall(pds.Length);
                    prof?.SetDatabaseDuration(pds.Duration);
                    List<string> columnMismatches;
                    var set = (IEntityObjectList<T>)pds.LoadIntoObjectStore(os, removeRowsNotReturned, false, out columnMismatches);
                    prof?.Load();
                    if (columnMismatches != null && columnMismatches.Count > 0)
                    {
                        OnColumnMismatch(storedProcedure, columnMismatches, new StackTrace(true));
                    }
                    return set;
                }
            }
            catch (Exception ex)
            {
                throw new NeoException("Error getting data from Stored Procedure " + storedProcedure + "(" + NeoTracing.ConvertParametersToString(parameters, true, false) + ")",
                                       ex);
            }
            finally
            {
                RemoveAuditExtendedProperties();
            }
        }

        /// <summary> Is used to profile NeoRemoting. </summary>
        /// <remarks> IDisposable is solely being used to profile. </remarks>
        protected class NeoRemotingProfiler : IDataStoreProfiler, IDisposable
        {
            #region private members

            /// <summary> The arguments. </summary>
            protected readonly object[] args;

            /// <summary> The server call count. </summary>
            protected readonly int count;

            /// <summary> The ds. </summary>
            protected readonly FrontEndSqlDatastore ds;

            /// <summary> The fetch specification. </summary>
            protected readonly IFetchSpecification fetchSpec;

            /// <summary> The timer. </summary>
            protected readonly Stopwatch sw;

            /// <summary> The table name. </summary>
            protected readonly string tableName;

            /// <summary> The trace neo remoting. </summary>
            protected readonly PrmTracing traceNeoRemoting;

            /// <summary> The operation. </summary>
            protected readonly string operation;

            /// <summary> The stored procedure. </summary>
            protected readonly string storedProcedure;

            /// <summary> The database duration. </summary>
            protected int databaseDuration = -1;

            /// <summary> . </summary>
            protected long initClientChannel = -1;

            /// <summary> Lengths. </summary>
            protected long length = -1;

            /// <summary> The load. </summary>
            protected long load = -1;

            /// <summary> The elapsed time at the remote call. </summary>
            protected long remoteCall = -1;

            #endregion

            #region initialization

            /// <summary> Initializes a new instance of the &lt;see cref=&quot;NeoRemotingProfiler&quot;/&gt; class. </summary>
            /// <param name="ds">				     . </param>
            protected NeoRemotingProfiler(FrontEndSqlDatastore ds)
            {
                this.ds = ds;
                traceNeoRemoting = ds.neoRemotingTracing;
                sw = new Stopwatch();
                sw.Start();
                if (traceNeoRemoting != null)
                    count = ds.OnServerCommunicationStateChanged(ServerCommunicationEventArgs.CommunicationState.BeginCall);
            }

            /// <summary> Initializes a new instance of the &lt;see cref=&quot;NeoRemotingProfiler&quot;/&gt; class. </summary>
            /// <exception cref="ArgumentNullException">  </exception>
            /// <param name="ds">				     . </param>
            /// <param name="operation">		     . </param>
            public NeoRemotingProfiler(FrontEndSqlDatastore ds, string operation)
                    : this(ds)
            {
                this.operation = operation;
            }

            /// <summary> Initializes a new instance of the &lt;see cref=&quot;NeoRemotingProfiler&quot;/&gt; class. </summary>
            /// <exception cref="ArgumentNullException">  </exception>
            /// <param name="ds">				     . </param>
            /// <param name="operation">		     . </param>
            /// <param name="fetchSpec">		     . </param>
            public NeoRemotingProfiler(FrontEndSqlDatastore ds, string operation, IFetchSpecification fetchSpec)
                    : this(ds)
            {
                this.operation = operation;
                this.fetchSpec = fetchSpec;
                tableName = fetchSpec.EntityMap.TableName;
            }

            /// <summary> Initializes a new instance of the &lt;see cref=&quot;NeoRemotingProfiler&quot;/&gt; class. </summary>
            /// <exception cref="ArgumentNullException">  </exception>
            /// <param name="ds">				     . </param>
            /// <param name="operation">		     . </param>
            /// <param name="tableName">		     . </param>
            /// <param name="pkvalues">			     . </param>
            public NeoRemotingProfiler(FrontEndSqlDatastore ds, string operation, string tableName, object[] pkvalues)
                    : this(ds)
            {
                this.operation = operation;
                this.tableName = tableName;
                args = pkvalues;
            }

            /// <summary> Initializes a new instance of the &lt;see cref=&quot;NeoRemotingProfiler&quot;/&gt; class. </summary>
            /// <exception cref="ArgumentNullException">  </exception>
            /// <param name="ds">				     . </param>
            /// <param name="storedProcedure">	     . </param>
            /// <param name="parameters">		     . </param>
            public NeoRemotingProfiler(FrontEndSqlDatastore ds, string storedProcedure, object[] parameters)
                    : this(ds)
            {
                operation = "storedprocedure";
                this.storedProcedure = storedProcedure;
                args = parameters;
            }

            #endregion

            /// <summary> Init channel call. </summary>
            public void InitChannelCall()
            {
                initClientChannel = sw.ElapsedMilliseconds;
            }

            /// <summary> Remote call. </summary>
            /// <param name="length"> . </param>
            public void RemoteCall(long length)
            {
                remoteCall = sw.ElapsedMilliseconds;
                this.length = length;
            }

            /// <summary> Loads this object. </summary>
            public void Load()
            {
                load = sw.ElapsedMilliseconds;
            }

            /// <summary> Sets a database duration. </summary>
            /// <param name="duration"> . </param>
            public void SetDatabaseDuration(int duration)
            {
                databaseDuration = duration;
            }

            /// <summary> Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources. </summary>
            public void Dispose()
            {
                if (traceNeoRemoting == null)
                    return;
                ds.OnServerCommunicationStateChanged(ServerCommunicationEventArgs.CommunicationState.EndCall);
                if (!traceNeoRemoting.IsTraceInformationEnabled)
                    return;
                var sb = new StringBuilder();
                sb.AppendFormat("<{0} servercount=\"{4}\" duration=\"{1}\" rowcount=\"{2}\" hashcode=\"{3}\" ",
                                operation,
                                sw.ElapsedMilliseconds,
                                count,
                                ds.ObjectContextHashCode,
                                ds.ServerCount);
                if (length != -1)
                    sb.AppendFormat("length=\"{0}\" ", length);
                if (initClientChannel != -1)
                    sb.AppendFormat("init=\"{0}\" ", initClientChannel);
                if (databaseDuration != -1)
                    sb.AppendFormat("dbduration=\"{0}\" ", databaseDuration);
                if (remoteCall != -1)
                    sb.AppendFormat("remotecall=\"{0}\" ", remoteCall);
                if (load != -1)
                    sb.AppendFormat("load=\"{0}\" ", load);
                sb.Append(">");
                if (fetchSpec != null)
                {
                    sb.Append(fetchSpec);
                }
                else if (!tableName.IsNullOrEmpty())
                {
                    sb.AppendFormat("<{0} parameters=\"{1}\" />", tableName, args.ConvertParametersToString());
                }
                else if (!storedProcedure.IsNullOrEmpty())
                {
                    sb.AppendFormat("<{0} parameters=\"{1}\" />", storedProcedure, args.ConvertParametersToString(true));
                }
                sb.AppendFormat("</{0}>", operation);
                traceNeoRemoting.TraceInformation(sb.ToString());
            }
        }
    }
}
