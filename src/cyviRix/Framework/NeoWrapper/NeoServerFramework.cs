/*
 * Runs a background queue that invokes named static methods one at a time, and supplies a database
 * context and an app-server data service for the data layer. ASyncNeoTasks.Start must run first:
 * it creates the shared static queue and wake-up event, registers the instance as the singleton,
 * then blocks its calling thread in ProcessQueue. Any thread can then call AddItem, which enqueues
 * under a lock and signals the event; the loop drains the queue, resolving each type by name,
 * invoking the method and logging failures. AppServerSqlDataService passes each call to one
 * SqlDataServiceCommon, with an IDataStoreContext such as DataStoreContext carrying server, user
 * and audit settings.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Threading;
using Ionic.Zip;
using Neo.Core;
using Neo.Core.Util;
using cyviRix.Framework.CustomAttributes;
using cyviRix.Framework.Context;
using cyviRix.Framework.Interfaces;
using cyviRix.Framework.Util;

namespace cyviRix.Framework.NeoWrapper
{
	/// <summary>
	/// Long-running service task that owns the queue loop; its state is split between instance
	/// fields read by the loop and static fields reached through the singleton by AddItem.
	/// </summary>
	[DependencyInjectionPersistentServiceTask]
	public class ASyncNeoTasks : IServiceTask
	{
		/// <summary>
		/// Only ever set to true, through the Cancel setter; the outer loop checks it once per
		/// wake-up.
		/// </summary>
		private bool cancel;
		/// <summary>
		/// Starts unsignalled; AddItem and Cancel set it, and ProcessQueue resets it right after
		/// waking.
		/// </summary>
		private ManualResetEvent manualResetEvent;
		private string status;

		/// <summary>
		/// Static and recreated by every Start call, so items queued before a later Start are
		/// discarded.
		/// </summary>
		private static Queue<ASyncNeoTaskParameters> workQueue;
		/// <summary>
		/// Holds the instance from Start, so the lock in AddItem and the lock(this) in ProcessQueue
		/// are on the same object.
		/// </summary>
		private static ASyncNeoTasks singleton;

		/// <summary>
		/// Requires Start to have run, since it uses the singleton and its event; parameters are
		/// stored as given and passed to the target method when the loop reaches the item.
		/// </summary>
		public static void AddItem(string typeName, string method, params object[] parameters)
		{
			ASyncNeoTaskParameters artp = new ASyncNeoTaskParameters(typeName, method, parameters);

			// add an item to the queue and wake up the loop if its sleeping...
			lock(singleton)
			{
				workQueue.Enqueue(artp);
			}
			// Signalled after the lock is released; if the loop is mid-drain it picks up the new
			// item anyway, and the event stays set for one more pass.
			singleton.manualResetEvent.Set();
		}

		public void ProcessQueue()
		{
			while(!cancel)
			{
				status = "Waiting for item in queue";
				manualResetEvent.WaitOne();		// sleep until an item is added to the queue				
				// Reset before draining, so an AddItem during the drain sets the event again and
				// the next WaitOne returns at once instead of missing that item.
				manualResetEvent.Reset();
				// Empties the whole queue before checking cancel again, so items already queued
				// still run after Cancel is set.
				while(workQueue.Count > 0)
				{
					status = string.Format("Processing an item in the queue of {0} items", workQueue.Count);

					ASyncNeoTaskParameters artp = null;
					
					// retrieve the next item in the queue...
                    lock (this)
                    {
                        artp = workQueue.Dequeue();
                    }

					try
					{
						Type myType = global::Framework.Activation.TypeResolver.GetTypeWithPartialName(artp.TypeName, true);

						// The count shown already excludes the dequeued item, e.g. with three
						// queued it reads 2 while the first runs.
						status = string.Format("Processing an item in the queue of {0} items via {1}.{2}", workQueue.Count, myType.Name, artp.Method);

						// Runs synchronously on the loop thread, so a slow method delays all later
						// items.
						VirtualStaticMethodCall.Invoke(myType, artp.Method, artp.Parameters);	// invoke the method call
					}
					catch (Exception ex)
					{
						// A failure in one item is logged and the loop moves on; the message stays
						// in StatusMessage until the next item or wait updates it.
						status = string.Format("Error processing an item in the queue: {0}", ex.Message);
						Logging.LogException("ASyncNeoTasks::ProcessQueue", ex);
					}
				}
			}
		}

		public bool Cancel
		{
			get { return cancel; }
			// Assigning false does nothing, so a cancelled task cannot be resumed through this
			// property.
			set
			{
				if(value)
				{
					cancel = true;
					// Wakes the loop from WaitOne so it can see the flag and leave.
					manualResetEvent.Set();
				}
			}
		}

		public int StatusPercentComplete
		{
			// Always 0, since the queue has no fixed end.
			get { return 0; }
		}


		public string StatusMessage
		{
			get { return status; }
		}

	

		/// <summary>
		/// Does not return until Cancel is set to true; the parameters and contexts are not used.
		/// </summary>
		public object Start(object[] parameters, IContext[] contexts)
		{
			workQueue = new Queue<ASyncNeoTaskParameters>();
			manualResetEvent = new System.Threading.ManualResetEvent(false);
            singleton = this;
            System.Threading.Thread thisThread = System.Threading.Thread.CurrentThread;
            // Changes the calling thread itself, as the loop runs on it rather than on a new
            // thread.
            thisThread.Priority = ThreadPriority.BelowNormal;
			// As a background thread it does not keep the process alive at shutdown.
			thisThread.IsBackground = true;

			ProcessQueue();
			return null;
		}
	}

    [Serializable]
    internal class DataStoreContext : DBContext, IDataStoreContext
    {
        /// <summary>
        /// Excluded from serialization, so a deserialized context has no profiler until one is
        /// assigned.
        /// </summary>
        [NonSerialized]
        private IDataStoreProfiler _DataStoreProfiler;

        
        /// <summary>
        /// Lower-cased, e.g. a machine named APPSRV01 is recorded as appsrv01.
        /// </summary>
        internal static string GetDefaultClientMachineName() { return System.Environment.MachineName.ToLower(); }
        internal static Guid GetDefaultUserUid() { return ServerRuntimeContext.CurrentUser; }

        /// <summary>
        /// Fills the machine name and user from the current process and server runtime, with no
        /// profiler.
        /// </summary>
        internal DataStoreContext(string dbServer, string db)
            : this(GetDefaultClientMachineName(), dbServer, db, GetDefaultUserUid(), null)
        {

        }

        public string AuditDescription { get; set; } = string.Empty;

        /// <summary>
        /// New contexts default to Append unless the caller sets another mode.
        /// </summary>
        public AuditModes AuditMode { get; set; } = AuditModes.Append;

        public DataStoreContext(string clientMachineName, string dbServer, string db, Guid userUid, IDataStoreProfiler dataStoreProfiler)
            : base(dbServer, db)
        {
            this.ClientMachineName = clientMachineName;
            this.DataStoreProfiler = dataStoreProfiler;
            this.LastModifiedByUid = userUid;
        }

        /// <summary>
        /// Fixed at construction; the short constructor takes it from
        /// ServerRuntimeContext.CurrentUser.
        /// </summary>
        public Guid LastModifiedByUid { get; }

        public string ClientMachineName { get; }

        public IDataStoreProfiler DataStoreProfiler
        {
            get => _DataStoreProfiler;
            set => _DataStoreProfiler = value;
        }

        /// <summary>
        /// Exposes the Server value from the base DBContext under the interface's name.
        /// </summary>
        public string DBServer => Server;

        public string AuditType
        {
            get; set;
        }

        public Guid AuditPatientUid
        {
            get; set;
        }

        public bool DisableRetry
        {
            get; set;
        }

    }

    /// <summary>
    /// Each method delegates to the single SqlDataServiceCommon built in the constructor; only the
    /// two PDS save methods add work of their own.
    /// </summary>
    internal class AppServerSqlDataService : IFrontEndSqlDataService
	{
		private SqlDataServiceCommon sdsc;


		public AppServerSqlDataService(IAppServerAuditor appServerAuditor)
		{
			// The same auditor is used by every operation this instance performs.
			sdsc = new SqlDataServiceCommon(true, appServerAuditor);

		}
		public int CountRows(IFetchSpecification fetchSpec, int timeout, IDataStoreContext ctx)
		{
			return sdsc.CountRows(fetchSpec, timeout, ctx);
		}

		public System.Threading.Tasks.Task<int> CountRowsAsync(IFetchSpecification fetchSpec, int timeout, IDataStoreContext ctx)
		{
			return sdsc.CountRowsAsync(fetchSpec, timeout, ctx);
		}

		public Tuple<int, int> ExecuteNonQuery(IDataStoreCommand[] dsc, IDataStoreContext ctx)
		{
			return sdsc.ExecuteNonQuery(dsc, ctx);
		}

		public System.Threading.Tasks.Task<Tuple<int, int>> ExecuteNonQueryAsync(IDataStoreCommand[] dsc, IDataStoreContext ctx)
		{
			return sdsc.ExecuteNonQueryAsync(dsc, ctx);
		}

		public Tuple<object, int> ExecuteScalar(IDataStoreCommand dsc, IDataStoreContext ctx)
		{
			return sdsc.ExecuteScalar(dsc, ctx);
		}

		public System.Threading.Tasks.Task<Tuple<object, int>> ExecuteScalarAsync(IDataStoreCommand dsc, IDataStoreContext ctx)
		{
			return sdsc.ExecuteScalarAsync(dsc, ctx);
		}

		public object ExecuteWithMessages(IDataStoreCommand dsc, IDataStoreContext ctx)
		{
			return sdsc.ExecuteWithMessages(dsc, ctx);
		}

		public bool Exists(string tableName, object[] primaryKeys, IDataStoreContext ctx)
		{
			return sdsc.Exists(tableName, primaryKeys, ctx);
		}

		public string FetchPivotDataSet(IFetchSpecification fetchSpec, string pivotColumn, string[] pivotValues, IDataStoreContext ctx)
		{
			return sdsc.FetchPivotDataSet(fetchSpec, pivotColumn, pivotValues, ctx);
		}

		public IPrmDataTableSerializer FetchRow(string tableName, object[] eMapArgs, object[] pkvalues, IDataStoreContext ctx)
		{
			return sdsc.FetchRow(tableName, eMapArgs, pkvalues, ctx);
		}

		public System.Threading.Tasks.Task<IPrmDataTableSerializer> FetchRowAsync(string tableName, object[] eMapArgs, object[] pkvalues, IDataStoreContext ctx)
		{
			return sdsc.FetchRowAsync(tableName, eMapArgs, pkvalues, ctx);
		}

		public IPrmDataSetSerializer FetchRows(IFetchSpecification fetchSpec, int timeout, IDataStoreContext ctx)
		{
			return sdsc.FetchRows(fetchSpec, timeout, ctx);
		}

		public System.Threading.Tasks.Task<IPrmDataSetSerializer> FetchRowsAsync(IFetchSpecification fetchSpec, int timeout, IDataStoreContext ctx)
		{
			return sdsc.FetchRowsAsync(fetchSpec, timeout, ctx);
		}

		public IPrmDataSetSerializer FetchStoredProcedure(bool useBusinessObjects, string storedProcedure, object[] args, IDataStoreContext ctx, int timeout)
		{
			return sdsc.FetchStoredProcedure(useBusinessObjects, storedProcedure, args, ctx, timeout);
		}

		public System.Threading.Tasks.Task<IPrmDataSetSerializer> FetchStoredProcedureAsync(bool useBusinessObjects, string storedProcedure, object[] args, IDataStoreContext ctx, int timeout)
		{
			return sdsc.FetchStoredProcedureAsync(useBusinessObjects, storedProcedure, args, ctx, timeout);
		}

		public IPrmDataStream PDSFetchRow(string tableName, object[] eMapArgs, object[] pkvalues, IDataStoreContext ctx)
		{
			return sdsc.PDSFetchRow(tableName, eMapArgs, pkvalues, ctx);
		}

		public System.Threading.Tasks.Task<IPrmDataStream> PDSFetchRowAsync(string tableName, object[] eMapArgs, object[] pkvalues, IDataStoreContext ctx)
		{
			return sdsc.PDSFetchRowAsync(tableName, eMapArgs, pkvalues, ctx);
		}

		public IPrmDataStream PDSFetchRows(IFetchSpecification fetchSpec, int timeout, IDataStoreContext ctx)
		{
			return sdsc.PDSFetchRows(fetchSpec, timeout, ctx);
		}

		public System.Threading.Tasks.Task<IPrmDataStream> PDSFetchRowsAsync(IFetchSpecification fetchSpec, int timeout, IDataStoreContext ctx)
		{
			return sdsc.PDSFetchRowsAsync(fetchSpec, timeout, ctx);
		}

		public IPrmDataStream PDSFetchStoredProcedure(bool useBusinessObjects, string storedProcedure, object[] args, IDataStoreContext ctx, int timeout)
		{
			return sdsc.PDSFetchStoredProcedure(useBusinessObjects, storedProcedure, args, ctx, timeout);
		}

		public System.Threading.Tasks.Task<IPrmDataStream> PDSFetchStoredProcedureAsync(bool useBusinessObjects, string storedProcedure, object[] args, IDataStoreContext ctx, int timeout)
		{
			return sdsc.PDSFetchStoredProcedureAsync(useBusinessObjects, storedProcedure, args, ctx, timeout);
		}

		public Tuple<SyncRowData, DateTime, IPrmDataStream> PDSSaveChangesInDataSet(IPrmDataSetSerializer pdss, IDataStoreCommand[] dscs, IDataStoreContext ctx, int prmDataStreamSize)
		{
			// Writes the serialized data set into a data stream first, because the common
			// service's save takes a stream rather than the serializer.
			IPrmDataStream pds = this.sdsc.GetPDS();		// this should not block!
			PDSUtility.PutObject(pds, pdss, prmDataStreamSize);
			Tuple<SyncRowData, DateTime> result = sdsc.PDSSaveChangesInDataSet(pds, dscs, ctx, prmDataStreamSize);
			
			// Returns the stream along with the sync data and time so the caller can read what the
			// save left in it.
			Tuple < SyncRowData, DateTime, IPrmDataStream > retval = new Tuple<SyncRowData, DateTime, IPrmDataStream>(result.Item1, result.Item2, pds);
			return retval;
		}

		public async System.Threading.Tasks.Task<Tuple<SyncRowData, DateTime, IPrmDataStream>> PDSSaveChangesInDataSetAsync(IPrmDataSetSerializer pdss, IDataStoreCommand[] dscs, IDataStoreContext ctx, int prmDataStreamSize)
		{
			IPrmDataStream pds = this.sdsc.GetPDS();        // this should not block!
			PDSUtility.PutObject(pds, pdss, prmDataStreamSize);
			// ConfigureAwait(false) lets the continuation run without the caller's synchronization
			// context.
			Tuple<SyncRowData, DateTime> result = await sdsc.PDSSaveChangesInDataSetAsync(pds, dscs, ctx, prmDataStreamSize).ConfigureAwait(false);

			Tuple<SyncRowData, DateTime, IPrmDataStream> retval = new Tuple<SyncRowData, DateTime, IPrmDataStream>(result.Item1, result.Item2, pds);
			return retval;
		}

		/// <summary>
		/// Unlike the PDS version, the last argument here is a timeout and the serializer is passed
		/// straight through.
		/// </summary>
		public Tuple<SyncRowData, DateTime> SaveChangesInDataSet(IPrmDataSetSerializer pdss, IDataStoreCommand[] dscs, IDataStoreContext ctx, int timeout)
		{
			return sdsc.SaveChangesInDataSet(pdss, dscs, ctx, timeout);
		}

		public System.Threading.Tasks.Task<Tuple<SyncRowData, DateTime>> SaveChangesInDataSetAsync(IPrmDataSetSerializer pdss, IDataStoreCommand[] dscs, IDataStoreContext ctx, int timeout)
		{
			return sdsc.SaveChangesInDataSetAsync(pdss, dscs, ctx, timeout);
		}

		public bool VerifyDelete(string tableName, object[] primaryKeys, IDataStoreContext ctx)
		{
			return sdsc.VerifyDelete(tableName, primaryKeys, ctx);
		}
	}
}
