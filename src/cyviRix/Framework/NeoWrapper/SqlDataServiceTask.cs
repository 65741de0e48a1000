/*
 * Holds both ends of the data path between client and application server. On the client,
 * PSSqlDataStoreProxy passes data store calls to a ProxySqlDataService built for an application
 * server context. On the server, SqlDataServiceTask is a WCF endpoint that forwards each operation
 * to one SqlDataServiceCommon per session. PSSqlDataStoreSurrogate<T> writes a DataSet to SQL
 * Server: it checks record locks and last-modified stamps before the write, reports the new
 * LastModifiedDate values after it, and orders tables by the replication rule configuration.
 * PSSqlImplFactory supplies its command builder and converts NeoDate parameter values.
 */
using log4net;
using log4net.Util;
using Neo.Core;
using Neo.Core.Util;
using Neo.Database;
using cyviRix.Framework.Context;
using cyviRix.Framework.CustomAttributes;
using cyviRix.Framework.DB;
using cyviRix.Framework.Exceptions;
using cyviRix.Framework.Interfaces;
using cyviRix.Framework.Interfaces.Server;
using cyviRix.Framework.Locking;
using cyviRix.Framework.Security;
using cyviRix.Framework.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Security.Principal;
using System.ServiceModel;

namespace cyviRix.Framework.NeoWrapper
{
    /// <summary>
    /// The intent of this ISqlDataService is intended to be called via WCF Instead of Remoting.  However, 
    /// it has not been tested as of 11/13/2013	
    /// </summary>	
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, 
		             ConcurrencyMode = ConcurrencyMode.Multiple,
		             AddressFilterMode = AddressFilterMode.Any)]
	[DependencyInjectionWcfService]
    public class SqlDataServiceTask : cyviRix.Framework.Interfaces.Server.ISqlDataServiceTask
	{    
		/// <summary>
		/// Every operation forwards to this one object. ConcurrencyMode.Multiple lets calls of the
		/// same session run at once, so several threads can use it together.
		/// </summary>
		private SqlDataServiceCommon sdsc;
		
		/// <summary>Used for the ClientStatusMonitor because it can not authenticate a user 
        /// and so can not do a role check against the SqlDataService</summary>
		public SqlDataServiceTask(IAppServerAuditor appServerAuditor)
		{
			// The authentication check runs before SqlDataServiceCommon is built, once per
			// session, because WCF creates one instance for each session.
			SecurityManager.VerifyAuthenticated();
			
			// Hands the injected auditor to SqlDataServiceCommon, which holds the logic that these
			// forwarding methods expose.
			this.sdsc = new SqlDataServiceCommon(false, appServerAuditor);
		}
		
		#region ISqlDataService Members

		/// <summary>
		/// CountRows is not an operation of ISqlDataServiceTask, so this endpoint's contract does
		/// not offer it. The same holds for ExecuteWithMessages, Exists, FetchDataSet,
		/// FetchPivotDataSet, the DataSet and byte[] forms of SaveChangesInDataSet, SendReceiveTest
		/// and VerifyDelete.
		/// </summary>
		public int CountRows(IFetchSpecification fetchSpec, int timeout, IDataStoreContext ctx)
		{
			return this.sdsc.CountRows(fetchSpec, timeout, ctx);
		}

		public Tuple<int, int> ExecuteNonQuery(IDataStoreCommand[] dsc, IDataStoreContext ctx)
		{
			return this.sdsc.ExecuteNonQuery(dsc, ctx);
		}

		public Tuple<object, int> ExecuteScalar(IDataStoreCommand dsc, IDataStoreContext ctx)
		{
			return this.sdsc.ExecuteScalar(dsc, ctx);
		}

		public object ExecuteWithMessages(IDataStoreCommand dsc, IDataStoreContext ctx)
		{
			return this.sdsc.ExecuteWithMessages(dsc, ctx);
		}

		public bool Exists(string tableName, object[] primaryKeys, IDataStoreContext ctx)
		{
			return this.sdsc.Exists(tableName, primaryKeys, ctx);
		}
		
		/// <summary>
		/// No Change tracking is required since serializing a dataset only serializes the changed bits.
		/// </summary>
		public IPrmDataSetSerializer FetchDataSet(IFetchSpecification fetchSpec, int timeout, IDataStoreContext ctx)
		{
			return this.sdsc.FetchDataSet(fetchSpec, timeout, ctx);
		}
		
		public string FetchPivotDataSet(IFetchSpecification fetchSpec, string pivotColumn, string[] pivotValues, IDataStoreContext ctx)
		{
			return this.sdsc.FetchPivotDataSet(fetchSpec, pivotColumn, pivotValues, ctx);
		}
		
		/// <summary>
		/// Returns a single table serializer; PDSFetchRow below takes the same arguments and
		/// returns an IPrmDataStream instead.
		/// </summary>
		public IPrmDataTableSerializer FetchRow(string tableName, object[] eMapArgs, object[] pkvalues, IDataStoreContext ctx)
		{
			return this.sdsc.FetchRow(tableName, eMapArgs, pkvalues, ctx);
		}
		
		public IPrmDataSetSerializer FetchRows(IFetchSpecification fetchSpec, int timeout, IDataStoreContext ctx)
		{
			return this.sdsc.FetchRows(fetchSpec, timeout, ctx);
		}

		public IPrmDataSetSerializer FetchStoredProcedure(bool useBusinessObjects, string storedProcedure, 
														 object[] args, IDataStoreContext ctx, int timeout)
		{
			return this.sdsc.FetchStoredProcedure(useBusinessObjects, storedProcedure, args, ctx, timeout);
		}

		public IPrmDataStream GetPDS()
		{
			return sdsc.GetPDS();
		}
		
		public IPrmDataStream PDSFetchRow(string tableName, object[] eMapArgs, 
		                                  object[] pkvalues, IDataStoreContext ctx)
		{
			return this.sdsc.PDSFetchRow(tableName, eMapArgs, pkvalues, ctx);
		}
		
		public IPrmDataStream PDSFetchRows(IFetchSpecification fetchSpec, int timeout, IDataStoreContext ctx)
		{
			return this.sdsc.PDSFetchRows(fetchSpec, timeout, ctx);
		}

		public IPrmDataStream PDSFetchStoredProcedure(bool useBusinessObjects, string storedProcedure,
													 object[] args, IDataStoreContext ctx, int timeout)
		{
			return this.sdsc.PDSFetchStoredProcedure(useBusinessObjects, storedProcedure, args, ctx, timeout);
		}
		
		/// <summary>
		/// Client side should not call this method.  Instead, call IPrmDataStream.SerializeChangedOnly then
		/// call the normal SaveChangesInDataSet with the ISerializedDataSet param
		/// 
		/// IPrmDataStream with ChangedOnly true is MUCH better since it will put the client in memory in svr-mem though,
		/// so only use when low mem is required
		/// </summary>
		public Tuple<SyncRowData, DateTime> PDSSaveChangesInDataSet(IPrmDataStream pdstream, IDataStoreCommand[] dscs, 
		                                                            IDataStoreContext ctx, int prmDataStreamSize)
		{
			return this.sdsc.PDSSaveChangesInDataSet(pdstream, dscs, ctx, prmDataStreamSize);
		}
		
		public Tuple<SyncRowData, DateTime> SaveChangesInDataSet(DataSet dataset, IDataStoreCommand[] dscs, IDataStoreContext ctx, 
																 int timeout)
		{
			return this.sdsc.SaveChangesInDataSet(dataset, dscs, ctx, timeout);
		}

		public Tuple<SyncRowData, DateTime> SaveChangesInDataSet(byte[] data, IDataStoreCommand[] dscs, IDataStoreContext ctx)
		{
			return this.sdsc.SaveChangesInDataSet(data, dscs, ctx);
		}

		/// <summary>NOTE: WCF can not handle optional parameters so we had to create an overloaded version</summary>
		public Tuple<SyncRowData, DateTime> SaveChangesInDataSet(IPrmDataSetSerializer pdss, IDataStoreCommand[] dscs, IDataStoreContext ctx, int timeout)
		{
			// The only SaveChangesInDataSet form in the contract; the serializer arrives as one of
			// the known types from DataServiceKnownTypes.GetKnownTypes.
			return this.sdsc.SaveChangesInDataSet(pdss, dscs, ctx, timeout);
		}

		/// <summary>
		/// Passes the send time on and returns the date and double that SqlDataServiceCommon
		/// computes from it.
		/// </summary>
		public Tuple<DateTime, double> SendReceiveTest(DateTime sendDateTime)
		{
			return this.sdsc.SendReceiveTest(sendDateTime);
		}
		
		public bool VerifyDelete(string tableName, object[] primaryKeys, IDataStoreContext ctx)
		{
			return this.sdsc.VerifyDelete(tableName, primaryKeys, ctx);
		}
		#endregion
	}

    /// <summary>The main Proxy DataStore that the client calls.  It will proxy all requests to the appServer</summary>
    internal class PSSqlDataStoreProxy : FrontEndSqlDatastore
	{
        /// <summary>
        /// Shared by every proxy instance and handed to the base class as its tracer.
        /// </summary>
        static readonly PrmTracing traceNeoRemoting = new PrmTracing("NeoRemoting");
		/// <summary>
		/// Kept so that Clone can build a new proxy to the same application server and the
		/// constructor can log that server's address.
		/// </summary>
		private readonly IServerContext appServer;


		/// <summary>
		/// The machine name and user Uid default from DataStoreContext, and the database comes from
		/// sc.PrmDatabase. sc is cast to IServerContext with as, so an sc that does not implement
		/// it passes null on.
		/// </summary>
		public PSSqlDataStoreProxy(IPrmServerContext sc)
			: this(sc as IServerContext, DataStoreContext.GetDefaultClientMachineName(), 
			       sc.PrmDatabase.Server, 
			       sc.PrmDatabase.Database, DataStoreContext.GetDefaultUserUid())
		{
		}

		/// <param name="serverContext">The PRM appserver information</param>
		/// <param name="clientMachineName">This should be set to the name of the client computer</param>
		/// <param name="dbServer">The database server</param>
		/// <param name="db">The database you want to connect to</param>
		private PSSqlDataStoreProxy(IServerContext serverContext, 
		                           string clientMachineName, string dbServer, string db, Guid userUid)
			: base(clientMachineName, dbServer, db, traceNeoRemoting, 
			       CreateProxySqlDataService(serverContext), userUid)
		{
			// Stored after the base constructor has already received the ProxySqlDataService built
			// from this same context.
			this.appServer = serverContext;

			// The base class holds the service as IFrontEndSqlDataService. When it is a
			// ProxySqlDataService, it gets a reference back to this store, which links service and
			// store both ways.
			var ps = this.sqlDataService as ProxySqlDataService;
			if (ps != null)
			{
				ps.ProxyDataStore = this;
			}

			if (neoRemotingTracing.IsTraceInformationEnabled)
			{
				// When no dbServer was given, the log shows the application server's name in its
				// place.
				neoRemotingTracing.TraceVerbose("Created PSDataStoreProxy to AppServer: {0}, DBServer: {1}, DB: {2}",
												this.appServer.Server, 
												string.IsNullOrEmpty(dbServer) ? this.appServer.Server : this.DatabaseServer, 
												db);
			}
		}

		/// <summary>
		/// A static factory is needed because the service must exist as an argument to the base
		/// constructor, before any instance member can run.
		/// </summary>
		private static IFrontEndSqlDataService CreateProxySqlDataService(IServerContext serverContext)
		{
			return new ProxySqlDataService(serverContext);
		}
			
		public override object Clone()
		{
			// The clone talks to the same application server through a new ProxySqlDataService of
			// its own, because the private constructor builds one each time.
			var clone = new PSSqlDataStoreProxy(this.appServer, this.clientMachineName, 
			                                    this.DatabaseServer, this.Database, this.userUid);

			// Keys are copied one by one into a new collection, so adding or removing keys on the
			// clone leaves the original alone. The values themselves stay shared.
			if (this.extendedProperties != null)
			{
				clone.extendedProperties = new PropertyCollection();
				foreach (var key in extendedProperties.Keys)
				{
					clone.extendedProperties[key] = extendedProperties[key];
				}
			}

			return clone;
		}

		public override SyncRowData SaveChanges(DataSet dataset,
                                        IDataStoreCommand[] dscs = null,
                                        ICollection<ObjectId> deleteOids = null,
                                        int timeout = 30, bool changesOnly = true)
		{
			// A save needs the client runtime context of the current caller. Without one,
			// ApplicationException is thrown before base.SaveChanges runs.
			var ctx = ClientRuntimeContext.CurrentRuntimeContext;

	        if (ctx == null)
	        {
		        throw new ApplicationException("Unable to find client runtime context, is this called on the server?");
	        }
			return base.SaveChanges(dataset, dscs, deleteOids, timeout, changesOnly);
		}
		
		public override System.Threading.Tasks.Task<SyncRowData> SaveChangesAsync(
            DataSet dataset,
            IDataStoreCommand[] dscs = null,
            ICollection<ObjectId> deleteOids = null,
            int timeout = 30, bool changesOnly = true)
		{
			// Same guard as SaveChanges. The method is not async, so the exception is thrown from
			// this call itself and not through the returned Task.
			var ctx = ClientRuntimeContext.CurrentRuntimeContext;

	        if (ctx == null)
	        {
		        throw new ApplicationException("Unable to find client runtime context, is this called on the server?");
	        }
			
			return base.SaveChangesAsync(dataset, dscs, deleteOids, timeout, changesOnly);
		}
        
        public event EventHandler<RetryEventArgs> CommunicationExceptionEvent;		
        /// <summary>
        /// Returns the event's current delegate so that callers can raise it themselves; with no
        /// subscribers it returns null.
        /// </summary>
        public EventHandler<RetryEventArgs> GetCommunicationExceptionEventHandler()
        {
            return CommunicationExceptionEvent;
        }
	}

    /// <summary>PSSqlDataStore it the demarcation point for the client and server
    /// This is the only serializable DataStore.  To get it working from a remote location 
    /// you must modify your v1-Dms-Server.cfg in the &lt;transportSinks&gt; section.  Add your 
    /// namespace to the invoke node to allow the .NET remoting client to know about it.</summary>
	/// <typeparam name="T">A DBFactory implementation</typeparam>
    internal class PSSqlDataStoreSurrogate<T> : Neo.SqlClient.SqlDataStore
		where T: IAMSSqlImplFactory, new()
	{
		protected IDataStoreContext context;
		private Guid userPRMUid;
		protected string clientInformation;

		public PSSqlDataStoreSurrogate(string dbServer, string db, string clientInformation)
			: this(new DataStoreContext(dbServer, db), clientInformation)
		{
		}

		public PSSqlDataStoreSurrogate(IDataStoreContext context, string clientInformation)
			: base(true)
		{
			// Must be stored first: the Database and DatabaseServer overrides read it, and the
			// connection string below is built from them.
			this.context = context;

			this.clientInformation = clientInformation;
			// The uncommitted-read setting and the user Uid are read from ServerRuntimeContext
			// once, at construction, so later changes there do not reach this store.
			this.enableUncommittedReads = ServerRuntimeContext.EnableUncommittedReads;
			this.userPRMUid = ServerRuntimeContext.CurrentUser;
			// T is created with its Context set to this store's context, which
			// PSSqlImplFactory.CreateCommandBuilder later reads. The explicit cast throws
			// InvalidCastException here if T does not also implement IDbImplementationFactory.
			this.implFactory = (IDbImplementationFactory)new T() { Context = this.context };
			// Built from the context's server and database plus clientInformation.
			this.connectionString = SqlLib.GetConnectionString(this.DatabaseServer, this.Database, clientInformation);

			if (DbDataStore.traceDataStore.IsTraceErrorEnabled)
			{
				DbDataStore.traceDataStore.TraceInformation("Created PSSqlDataStoreSurrogate for User Uid " + 
				                                            userPRMUid + " connection: " + connectionString);
			}
		}
		
		public override void CommitTransaction()
		{
			// Commits only when a transaction is open, then clears it so that a second call does
			// not commit the same transaction again.
			if (this.transaction != null)
			{
				this.transaction.Commit();
				this.transaction = null;
			}
			
			// The connection is closed and the processed rows are dropped after every commit, so
			// each save starts from a new connection.
			this.Close();
			this.processedRows = null;

			//no need to check for transactionStarted it is commited at the end of every save
		}

		/// <summary>All the DB connections and activities should be opened and closed within each method</summary>
		public override string Database
		{
			// Read from the context on each call rather than stored; DatabaseServer below works
			// the same way.
			get { return this.context.Database; }
		}

		/// <summary>All the DB connections and activities should be opened and closed within each method</summary>
		public override string DatabaseServer
		{
			get { return this.context.DBServer; }
		}
		
		public override SyncRowData SaveChanges(DataSet ds,
                                        IDataStoreCommand[] dataStoreCommands = null,
                                        ICollection<ObjectId> deletedOids = null,
                                        int timeout = 30, bool changesOnly = true)
		{
			// Each save creates its own connection, and the finally block closes it whether the
			// save succeeds or throws.
			this.connection = this.implFactory.CreateConnection(this.connectionString);
			
			try
			{
				// The order is: lock check, row-stamp check, write, then read back the new dates.
				// A SaveException from either check stops the save before base.SaveChanges runs.
				EnsureOpen();
				ValidateLock(ds);
				VerifyRowUnchanged(ds);
				
				// changesOnly is always passed as true here, whatever the caller gave.
				SyncRowData returnValue = base.SaveChanges(ds, dataStoreCommands, deletedOids, timeout, true);
				
				// Runs after the write and adds each row's LastModifiedDate, as read then, to the
				// SyncRowData returned to the caller.
				UpdateRowChanges(ds, returnValue);
				
				return returnValue;
			}
			finally
			{
				this.Close();
			}
		}
		
		public override List<DataTable> GetOrderedTableList(DataTableCollection dtc)
		{
			// Copies the tables into a list and sorts it with OrderTables. List.Sort is not
			// stable, so tables that OrderTables calls equal may come out in any order.
			List<DataTable> orderedList = new List<DataTable>();
			foreach (DataTable dt in dtc)
			{
				orderedList.Add(dt);
			}
			
			orderedList.Sort(OrderTables);
			return orderedList;
		}
		
		public override object Clone()
		{
			// The user Uid is copied because the constructor otherwise takes the current user from
			// ServerRuntimeContext, which may differ by then.
			PSSqlDataStoreSurrogate<T> clone = new PSSqlDataStoreSurrogate<T>(this.context, this.clientInformation);
			clone.userPRMUid = this.userPRMUid;
			return clone;
		}

		protected void ValidateLock(DataSet ds)
		{
			// Lock data sits in the DataSet's extended properties under VerifyLock; without that
			// key the save goes on unchecked.
			if (!ds.ExtendedProperties.Contains("VerifyLock")) return;

			// The value may be a collection of LockInfo objects. The typed foreach casts each
			// element, so an element of any other type throws InvalidCastException.
			var locks = ds.ExtendedProperties["VerifyLock"] as System.Collections.IEnumerable;
			if (locks != null)
			{
				foreach (LockInfo li in locks)
				{
					ValidateLock(li);
				}
			}
			else
			{
				// Any other non-null value must be a LockInfo or this cast throws. A null value
				// casts to null and is then ignored by the overload.
				LockInfo li = (LockInfo) ds.ExtendedProperties["VerifyLock"];
				ValidateLock(li);
			}
		}

		protected void ValidateLock(ILockInfo li)
		{
			// Returns without checking when the lock info is null.
			if (li == null)
				return;

			// A new LockManager is created for each check and asked for the record's current lock
			// state in this store's context.
			ILockManager lm = new Locking.LockManager();
			
			var locked = lm.IsLocked(li, this.context);
			// Only a lock that is currently valid can block the save; if the record has no valid
			// lock, nothing is checked further.
			if (locked.ValidLock)
			{
				// A lock held by someone other than the holder named in the client's lock info
				// refuses the save.
				if (locked.LockBy != li.LockBy)
				{
					throw new SaveException(locked.LockBy, true);
				}

				// A lock with the same holder but a different lock instance also refuses the save,
				// but only when both instances are set. For example, client instance A against
				// stored instance B throws, while an empty Guid on either side skips this test.
				if (li.LockInstance != Guid.Empty && locked.LockInstance != Guid.Empty
				    && locked.LockInstance != li.LockInstance)
				{
					throw new SaveException(locked.LockBy, true);
				}
			}
		}

        #region Verify RowUnchanged
        protected void VerifyRowUnchanged(DataSet ds)
		{
			// The tables to check are named by the VerifyRowUnchanged extended property, as a
			// single string or as a collection of strings.
			if (!ds.ExtendedProperties.Contains("VerifyRowUnchanged")) return;

			var unprocessedRows = ds.ExtendedProperties["VerifyRowUnchanged"] as System.Collections.IEnumerable;
			// A string is itself IEnumerable of chars, so it is excluded here. Otherwise a single
			// name such as Orders would be walked letter by letter, and the string cast of each
			// boxed char would throw.
			if (unprocessedRows != null && !(unprocessedRows is string))
			{
				foreach (var tableName in unprocessedRows)
				{
					VerifyRowUnchanged(ds, (string) tableName);
				}
			}
			else
			{
				var tableName = (string) ds.ExtendedProperties["VerifyRowUnchanged"];
				VerifyRowUnchanged(ds, tableName);
			}
		}

		
		protected void VerifyRowUnchanged(DataSet ds, string tableName)
		{
			// A listed table that is not in the DataSet is skipped without error.
			if (!ds.Tables.Contains(tableName)) return;
			
			var dt = ds.Tables[tableName];
			// Builds one parameterised query over the primary key columns, escaping names by
			// doubling ]. For key columns Id and Rev the query ends WHERE [Id] = @pkvalue0 AND
			// [Rev] = @pkvalue1.
			var sb = new System.Text.StringBuilder();
			//assume the primary key is the DataTable
			sb.AppendFormat("SELECT LastModifiedDate, LastModifiedByUid FROM [{0}] WHERE ", tableName.Replace("]", "]]"));

			for (int i = 0; i < dt.PrimaryKey.Length; i++)
			{
				//add the primary key in the query
				if (i > 0) sb.Append(" AND ");
				sb.AppendFormat("[{0}] = @pkvalue{1}", dt.PrimaryKey[i].ColumnName.Replace("]", "]]"), i);
			}
			
			// Reads through a separate SqlConnection of its own, which the using blocks dispose at
			// the end.
			using (var c = new System.Data.SqlClient.SqlConnection(this.connectionString))
			using (IDbCommand command = c.CreateCommand())
			{
				c.Open();
				command.CommandText = sb.ToString();
				command.Transaction = this.transaction;
				
				foreach (DataRow dr in dt.Rows)
				{
					// Only rows in Modified state are compared; added, deleted and unchanged rows
					// pass without a query.
					if (dr.RowState == DataRowState.Modified)
					{
						var pkParams = new List<IDataParameter>(dt.PrimaryKey.Length);

						// One command is reused for all rows: its parameters are cleared and
						// rebuilt with each row's key values through the factory's
						// CreateParameter.
						command.Parameters.Clear();
						for (int i = 0; i < dt.PrimaryKey.Length; i++)
						{
							//add the primary key in the query
							command.Parameters.Add(this.implFactory.CreateParameter(dt.PrimaryKey[i], "@pkvalue" + i, dr[dt.PrimaryKey[i]]));
						}

						if (DbDataStore.traceDataStore.IsTraceInformationEnabled)
						{
							DbDataStore.traceDataStore.TraceInformation("VerifyRowUnchanged {0}", 
							                                            DataSetTracing.CommandToString(command, DataSetTracing.CommandFormat.FullCommand));
						}
						
						using (IDataReader reader = command.ExecuteReader())
						{
							if (reader.Read())
							{
								// When the stored date and the in-memory date are both null, the
								// row counts as unchanged and is skipped.
								if (reader.IsDBNull(0))
								{
									if (dr["LastModifiedDate"] == DBNull.Value || dr["LastModifiedDate"] == null)
									{
										if (DbDataStore.traceDataStore.IsTraceInformationEnabled)
										{
											DbDataStore.traceDataStore.TraceInformation("LastModifiedDate is NULL so row unchanged");
										}
										continue;
									}
								}

								// Nulls become DateTime.MinValue and Guid.Empty so the two sides
								// can be compared; a null date on one side only gives a very large
								// gap.
								DateTime lastModifiedDate = reader.IsDBNull(0) ? DateTime.MinValue : reader.GetDateTime(0);
								DateTime lastModifiedDateMem = dr["LastModifiedDate"] == DBNull.Value || dr["LastModifiedDate"] == null ? DateTime.MinValue : (DateTime)dr["LastModifiedDate"];
								Guid lastModifiedBy = reader.IsDBNull(1) ? Guid.Empty : reader.GetGuid(1);
								Guid lastModifiedByMem = dr["LastModifiedByUid"] == DBNull.Value || dr["LastModifiedByUid"] == null ? Guid.Empty : (Guid)dr["LastModifiedByUid"]; 
								
								string diffOutput = string.Format("LastModifiedDate on server is {0} and memory is {1}{2}", lastModifiedDate, dr["LastModifiedDate"], Environment.NewLine)
								                  + string.Format("LastModifiedByUid on server is {0} and memory is {1}", lastModifiedBy, lastModifiedByMem);
								
								if (DbDataStore.traceDataStore.IsTraceInformationEnabled)
								{
									DbDataStore.traceDataStore.TraceInformation(diffOutput);
								}
								
								// The save is refused only when the dates differ by more than one
								// second and the last modifier differs too. For example, stored
								// 10:00:05 by user A against 10:00:03 by user B in memory is a
								// 2000 ms gap with different users, so it throws. The same gap
								// with the same user passes, and so does a 500 ms gap with
								// different users.
								if (Math.Abs(lastModifiedDate.Subtract(lastModifiedDateMem).TotalMilliseconds) > 1000
								    && lastModifiedByMem != lastModifiedBy)
								{
									throw new SaveException("The item was locked by a different user than the one trying to save it:"
									                        + Environment.NewLine + diffOutput);
								}
							}
							else
							{
								// A key with no row on the server counts as unchanged, and the
								// save goes on.
								if (DbDataStore.traceDataStore.IsTraceInformationEnabled)
								{
									DbDataStore.traceDataStore.TraceInformation("No row was found on the server so row unchanged");
								}
							}
						}
					}
				}
			}
		}
		#endregion
		
		#region UpdateRowChanges
		protected void UpdateRowChanges(DataSet ds, SyncRowData srd)
		{
			// Uses the same VerifyRowUnchanged property and the same single-string-or-collection
			// rule as the check before the save, so the same tables get their new dates reported.
			if (!ds.ExtendedProperties.Contains("VerifyRowUnchanged")) return;

			var unprocessedRows = ds.ExtendedProperties["VerifyRowUnchanged"] as System.Collections.IEnumerable;
			if (unprocessedRows != null && !(unprocessedRows is string))
			{
				foreach (var tableName in unprocessedRows)
				{
					UpdateRowChanges(ds, srd, (string) tableName);
				}
			}
			else
			{
				var tableName = (string) ds.ExtendedProperties["VerifyRowUnchanged"];
				UpdateRowChanges(ds, srd, tableName);
			}
		}

		
		protected void UpdateRowChanges(DataSet ds, SyncRowData srd, string tableName)
		{
			// A listed table that is not in the DataSet is skipped.
			if (!ds.Tables.Contains(tableName)) return;
			
			DataTable dt = ds.Tables[tableName];
			// Same key query as in VerifyRowUnchanged, but it selects only LastModifiedDate.
			var sb = new System.Text.StringBuilder();
			//assume the primary key is the DataTable
			sb.AppendFormat("SELECT LastModifiedDate FROM [{0}] WHERE ", tableName.Replace("]", "]]"));
			
			for (int i = 0; i < dt.PrimaryKey.Length; i++)
			{
				//add the primary key in the query
				if (i > 0) sb.Append(" AND ");
				sb.AppendFormat("[{0}] = @pkvalue{1}", dt.PrimaryKey[i].ColumnName.Replace("]", "]]"), i);
			}

			// Unlike the check, this reads through the store's own connection, reopened if needed,
			// and uses its transaction if one is still set.
			EnsureOpen();
			using (IDbCommand c = this.connection.CreateCommand())
			{
				c.CommandText = sb.ToString();
				c.Transaction = this.transaction;
				
				foreach (DataRow dr in dt.Rows)
				{
					// Modified and added rows are read back; deleted and unchanged rows are not.
					if (dr.RowState == DataRowState.Modified
					    || dr.RowState == DataRowState.Added)
					{
						var pkParams = new List<IDataParameter>(dt.PrimaryKey.Length);

						c.Parameters.Clear();
						for (int i = 0; i < dt.PrimaryKey.Length; i++)
						{
							//add the primary key in the query
							c.Parameters.Add(this.implFactory.CreateParameter(dt.PrimaryKey[i], "@pkvalue" + i, dr[dt.PrimaryKey[i]]));
						}
						
						// ExecuteScalar gives the stored LastModifiedDate, or null when no row
						// matches the key. Either value is added to srd under the table name, the
						// row's primary key values and the column LastModifiedDate.
						object newLMD = c.ExecuteScalar();
						srd.AddRowData(tableName, (object[])ObjectHelper.GetPrimaryKeyValue(dr), "LastModifiedDate", newLMD);
					}
				}
			}
			
			// Closes the connection here; SaveChanges closes it again in its finally block.
			this.Close();
		}
		#endregion
		
		#region UTILITY Functions
		protected int OrderTables(DataTable left, DataTable right)
		{
			// Looks up each table's entry in the replication rule XML by its name attribute.
			var xpath = string.Format("//tables/table[@name='{0}']", left.TableName);
			var leftElement = ReplicationRuleConfig.XmlDocument.SelectSingleNode(xpath) as System.Xml.XmlElement;
			
			xpath = string.Format("//tables/table[@name='{0}']", right.TableName);
			var rightElement = ReplicationRuleConfig.XmlDocument.SelectSingleNode(xpath) as System.Xml.XmlElement;
			
			// Tables without an entry sort after those with one; two tables without an entry
			// compare by name with string.Compare.
			if (leftElement == null && rightElement == null) return string.Compare(left.TableName, right.TableName);
			if (leftElement == null) return 1;
			if (rightElement == null) return -1;
			
			// A missing Sequence attribute reads as 0.
			int leftSeq = cyviRix.Framework.Xml.XmlUtil.GetAttributeValue(leftElement, "Sequence", 0);
			int rightSeq = cyviRix.Framework.Xml.XmlUtil.GetAttributeValue(rightElement, "Sequence", 0);
			
			// A lower non-zero sequence comes first: 2 against 5 gives -1, and 5 against 2 gives
			// 1. When the lower value is 0 neither test passes, so 0 against 5 and 5 against 0
			// both give 0 and count as equal.
			if (leftSeq < rightSeq && leftSeq != 0) return -1; //left table is before right tables
			if (leftSeq > rightSeq && rightSeq != 0) return 1; //left is after right in TableList
			return 0;
		}
		#endregion
	}
	
    /// <summary>
    /// Implementation factory for the server surrogate stores. It builds PSSqlCommandBuilder
    /// instances for the context's database and unwraps NeoDate parameter values before the SQL
    /// base class sees them.
    /// </summary>
    internal class PSSqlImplFactory : Neo.SqlClient.SqlImplFactory, IAMSSqlImplFactory
	{
		protected IDataStoreContext context;
		
		public PSSqlImplFactory() : base()
		{
			// Runs on every construction, Clone included.
			SqlModifier.Init();
		}
		
		public override Neo.Database.IDbCommandBuilder CreateCommandBuilder(DataTable table)
		{
			// Context must be set beforehand, as PSSqlDataStoreSurrogate does when it creates the
			// factory; otherwise reading Context.Database throws NullReferenceException.
			return new PSSqlCommandBuilder(this.Context.Database, table, this);
		}

		public IDataStoreContext Context { get; set; }

		public override object Clone()
		{
			// The copy shares the same Context object.
			var clone = new PSSqlImplFactory();
			clone.Context = this.Context;
			
			return clone;
		}

		public override IDataParameter CreateParameter(IDataParameter dataParameter)
		{
			// A NeoDate that holds a value becomes its DateTime, and an empty one becomes DBNull
			// so that SQL receives NULL. The parameter passed in is changed in place before
			// base.CreateParameter sees it.
			if (dataParameter.Value is NeoDate)
			{
				if (((NeoDate)dataParameter.Value).HasValue)
				{
					dataParameter.Value = ((NeoDate)dataParameter.Value).DateTime;
				}
				else
				{
					dataParameter.Value = DBNull.Value;
				}
			}
			return base.CreateParameter(dataParameter);
		}
	}
}
