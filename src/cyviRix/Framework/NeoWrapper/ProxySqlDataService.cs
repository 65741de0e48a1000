/*
 * Forwards each SQL data operation (row counts, row and row-set fetches, pivot and
 * stored-procedure fetches, commands, existence and delete checks, and dataset saves) to a remote
 * data service through WCFConnectionCache. Every call passes the server URI from the injected
 * server context, the profiler carried by the caller's data store context, and the
 * communication-exception handler from ProxyDataStore when one has been assigned. The synchronous
 * methods make a single cache call each, so any retrying is left to the cache, except one
 * stored-procedure path that asks for no retry. Most asynchronous methods wrap their cache call in
 * a local loop that makes up to three attempts on a CommunicationException before rethrowing. The
 * PDS save methods first write the dataset into a stream taken from the service, then send that
 * stream.
 */
using System;
using System.Threading.Tasks;
using Neo.Core;
using Neo.Core.Util;
using cyviRix.Framework.Interfaces;
using cyviRix.Framework.Interfaces.Client;
using cyviRix.Framework.Util;
using cyviRix.Framework.Net;

namespace cyviRix.Framework.NeoWrapper
{
    /// <summary>
    /// Client-side implementation of IFrontEndSqlDataService that does no SQL work itself: each
    /// method wraps one remote call in a lambda and hands it to WCFConnectionCache together with
    /// the endpoint, profiler and error handler.
    /// </summary>
    class ProxySqlDataService : IFrontEndSqlDataService
    {
		/// <summary>
		/// Set once in the constructor; its GetURI is passed to every cache call as the endpoint to
		/// reach.
		/// </summary>
		readonly IServerContext appServer;
		/// <summary>
		/// Used by the asynchronous retry loops: retryCnt runs 0, 1, 2, so a value of 2 allows two
		/// retries and three attempts in all before the failure is rethrown.
		/// </summary>
		const int MaxRetryCnt = 2;

		/// <summary>
		/// Write-only from outside; it may stay unset, in which case the null-conditional calls
		/// below pass null instead of a communication-exception handler.
		/// </summary>
		public PSSqlDataStoreProxy ProxyDataStore { private get; set; }

		public ProxySqlDataService(IServerContext serverContext)
		{
			appServer = serverContext;
		}

		#region Sync
		public int CountRows( IFetchSpecification fetchSpec,
					int timeout, IDataStoreContext ctx )
		{
			// The lambda receives the service instance supplied by the cache and returns its
			// result unchanged; ctx must not be null because its DataStoreProfiler is read before
			// the call is made.
			return WCFConnectionCache.Invoke<ISqlDataService, int>(
				service => { return service.CountRows( fetchSpec, timeout, ctx ); },
				appServer.GetURI,
				ctx.DataStoreProfiler,
				ProxyDataStore?.GetCommunicationExceptionEventHandler() );
		}

		public IPrmDataTableSerializer FetchRow( string tableName, object[] eMapArgs,
						object[] pkvalues, IDataStoreContext ctx )
		{
			return WCFConnectionCache.Invoke<ISqlDataService, IPrmDataTableSerializer>(
				service => { return service.FetchRow( tableName, eMapArgs, pkvalues, ctx ); },
				appServer.GetURI,
				ctx.DataStoreProfiler,
				ProxyDataStore?.GetCommunicationExceptionEventHandler() );
		}

		/// <summary>
		/// Same call shape as FetchRow, but the remote PDS variant returns the row as an
		/// IPrmDataStream rather than a table serializer.
		/// </summary>
		public IPrmDataStream PDSFetchRow( string tableName, object[] eMapArgs,
					object[] pkvalues, IDataStoreContext ctx )
		{
			return WCFConnectionCache.Invoke<ISqlDataService, IPrmDataStream>(
				service => { return service.PDSFetchRow( tableName, eMapArgs, pkvalues, ctx ); },
				appServer.GetURI,
				ctx.DataStoreProfiler,
				ProxyDataStore?.GetCommunicationExceptionEventHandler() );
		}

		public IPrmDataSetSerializer FetchRows( IFetchSpecification fetchSpec, int timeout, IDataStoreContext ctx )
		{
			return WCFConnectionCache.Invoke<ISqlDataService, IPrmDataSetSerializer>(
				service => { return service.FetchRows( fetchSpec, timeout, ctx ); },
				appServer.GetURI,
				ctx.DataStoreProfiler,
				ProxyDataStore?.GetCommunicationExceptionEventHandler() );
		}

		public IPrmDataStream PDSFetchRows( IFetchSpecification fetchSpec, int timeout, IDataStoreContext ctx )
		{
			return WCFConnectionCache.Invoke<ISqlDataService, IPrmDataStream>(
				service => { return service.PDSFetchRows( fetchSpec, timeout, ctx ); },
				appServer.GetURI,
				ctx.DataStoreProfiler,
				ProxyDataStore?.GetCommunicationExceptionEventHandler() );
		}

		public string FetchPivotDataSet( IFetchSpecification fetchSpec, string pivotColumn, string[] pivotValues,
						IDataStoreContext ctx )
		{
			return WCFConnectionCache.Invoke<ISqlDataService, string>(
				service => { return service.FetchPivotDataSet( fetchSpec, pivotColumn, pivotValues, ctx ); },
				appServer.GetURI,
				ctx.DataStoreProfiler,
				ProxyDataStore?.GetCommunicationExceptionEventHandler() );
		}

		/// <summary>
		/// The no-retry branch is taken only when both conditions hold, e.g. timeout 30 with
		/// DisableRetry set; a timeout of -1 always takes the normal path even if DisableRetry is
		/// set. The no-retry call receives the timeout and no communication-exception handler, so
		/// failures reach the caller directly.
		/// </summary>
		public IPrmDataSetSerializer FetchStoredProcedure( bool useBusinessObjects, string storedProcedure,
						object[] args, IDataStoreContext ctx, int timeout )
		{
			// DisableRetry only applies to long operations since failing
			// quickly for them is more of an issue.
			// NOTE - you must handle a CommunicationException with these runs
			return (timeout!=-1 && ctx.DisableRetry)
				? WCFConnectionCache.InvokeNoRetry<ISqlDataService, IPrmDataSetSerializer>(
					service => { return service.FetchStoredProcedure( useBusinessObjects, storedProcedure, args, ctx, timeout ); } ,
					appServer.GetURI,
					ctx.DataStoreProfiler,
					timeout )
				: WCFConnectionCache.Invoke<ISqlDataService, IPrmDataSetSerializer>(
					service => { return service.FetchStoredProcedure( useBusinessObjects, storedProcedure, args, ctx, timeout ); } ,
					appServer.GetURI,
					ctx.DataStoreProfiler,
					ProxyDataStore?.GetCommunicationExceptionEventHandler() );
		}

		public IPrmDataStream PDSFetchStoredProcedure( bool useBusinessObjects, string storedProcedure,
					object[] args, IDataStoreContext ctx, int timeout )
		{
			return WCFConnectionCache.Invoke<ISqlDataService, IPrmDataStream>(
				service => { return service.PDSFetchStoredProcedure( useBusinessObjects, storedProcedure, args, ctx, timeout ); },
				appServer.GetURI,
				ctx.DataStoreProfiler,
				ProxyDataStore?.GetCommunicationExceptionEventHandler() );
		}

		public Tuple<int,int> ExecuteNonQuery( IDataStoreCommand[] dsc, IDataStoreContext ctx )
		{
			return WCFConnectionCache.Invoke<ISqlDataService, Tuple<int,int>>(
				service => { return service.ExecuteNonQuery( dsc, ctx ); },
				appServer.GetURI,
				ctx.DataStoreProfiler,
				ProxyDataStore?.GetCommunicationExceptionEventHandler());
		}

		public Tuple<object, int> ExecuteScalar( IDataStoreCommand dsc, IDataStoreContext ctx )
		{
			return WCFConnectionCache.Invoke<ISqlDataService, Tuple<object, int>>(
				service => { return service.ExecuteScalar( dsc, ctx ); },
				appServer.GetURI,
				ctx.DataStoreProfiler,
				ProxyDataStore?.GetCommunicationExceptionEventHandler());
		}

		public object ExecuteWithMessages( IDataStoreCommand dsc, IDataStoreContext ctx )
		{
			return WCFConnectionCache.Invoke<ISqlDataService, object >(
				service => { return service.ExecuteWithMessages( dsc, ctx ); },
				appServer.GetURI,
				ctx.DataStoreProfiler,
				ProxyDataStore?.GetCommunicationExceptionEventHandler());
		}

		public bool Exists( string tableName, object[] primaryKeys, IDataStoreContext ctx )
		{
			return WCFConnectionCache.Invoke<ISqlDataService, bool>(
				service => { return service.Exists( tableName, primaryKeys, ctx ); },
				appServer.GetURI,
				ctx.DataStoreProfiler,
				ProxyDataStore?.GetCommunicationExceptionEventHandler());
		}

		public Tuple<SyncRowData, DateTime> SaveChangesInDataSet( IPrmDataSetSerializer pdss, IDataStoreCommand[] dscs,
								IDataStoreContext ctx, int timeout )
		{
			return WCFConnectionCache.Invoke<ISqlDataService, Tuple<SyncRowData, DateTime>>(
				service => { return service.SaveChangesInDataSet( pdss, dscs, ctx, timeout ); },
				appServer.GetURI,
				ctx.DataStoreProfiler,
				ProxyDataStore?.GetCommunicationExceptionEventHandler());
		}

		public Tuple<SyncRowData, DateTime, IPrmDataStream> PDSSaveChangesInDataSet( IPrmDataSetSerializer pdss, IDataStoreCommand[] dscs
							, IDataStoreContext ctx, int prmDataStreamSize )
		{
			// Every step runs inside the single lambda, so the stream is obtained, filled and sent
			// using the same service instance.
			return WCFConnectionCache.Invoke<ISqlDataService, Tuple<SyncRowData, DateTime, IPrmDataStream>>(
				service =>
				{
					// The stream comes from the service rather than being created locally, and it
					// is written before it is sent.
					var pdstream = service.GetPDS();
					// Writes the dataset into the stream, passing prmDataStreamSize as the size
					// argument; the same size is sent on with the save call.
					PDSUtility.PutObject( pdstream, pdss, prmDataStreamSize );
					var tuple = service.PDSSaveChangesInDataSet( pdstream, dscs, ctx, prmDataStreamSize );
					// The reply supplies only the first two items; the third is the same stream
					// object that was filled and sent, not a stream returned by the service.
					return new Tuple<SyncRowData, DateTime, IPrmDataStream>( tuple.Item1, tuple.Item2, pdstream );
				},
				appServer.GetURI,
				ctx.DataStoreProfiler,
				ProxyDataStore?.GetCommunicationExceptionEventHandler());
		}

		public bool VerifyDelete( string tableName, object[] primaryKeys, IDataStoreContext ctx )
		{
			return WCFConnectionCache.Invoke<ISqlDataService, bool>(
				service => { return service.VerifyDelete( tableName, primaryKeys, ctx ); },
				appServer.GetURI,
				ctx.DataStoreProfiler,
				ProxyDataStore?.GetCommunicationExceptionEventHandler());
		}
		#endregion

		#region Async methods
		#region FetchRow
		/// <summary>
		/// Unlike the other async methods, which use ISqlDataServiceTask, this one calls through
		/// the ISqlDataService contract; the retry logic is otherwise identical.
		/// </summary>
		public async Task<int> CountRowsAsync( IFetchSpecification fetchSpec, int timeout, IDataStoreContext ctx )
		{
			Exception SaveException = null;
			// The loop has no exit condition: it ends only by returning a result or by throwing on
			// the third failure.
			for ( int retryCnt=0; ; retryCnt++ )
			{
				try
				{
					return await WCFConnectionCache.InvokeAsync<ISqlDataService, int>(
						async ( service ) =>
						{
							return await service.CountRowsAsync( fetchSpec, timeout, ctx );
						},
						appServer.GetURI,
						ctx.DataStoreProfiler,
						ProxyDataStore?.GetCommunicationExceptionEventHandler() ).ConfigureAwait(false);
				}
				catch ( System.ServiceModel.CommunicationException ctx_fault )
				{
					// Trace: attempt 0 fails, so the fault is saved; attempt 1 fails, so it is
					// passed to StoreFirstException with the saved fault; attempt 2 fails, 2 is
					// not below 2, so the method rethrows. Exceptions other than
					// CommunicationException are not caught here and escape on the first attempt.
					if ( retryCnt < MaxRetryCnt )
					{
						if ( SaveException == null )
							SaveException = ctx_fault;
						else
							SqlDataServiceCommon.StoreFirstException( SaveException, ctx_fault ); // Can throw an exception
					}
					else
					{
						// Here the arguments are reversed: the latest fault comes first and the
						// saved first fault second, which is null if MaxRetryCnt were zero.
						SqlDataServiceCommon.StoreFirstException( ctx_fault, SaveException ); // Can throw an exception
						throw ctx_fault;
					}
				} // Try again
			}
		}

		/// <summary>
		/// Same three-attempt loop as CountRowsAsync, using the task-based contract; a successful
		/// attempt returns directly from inside the try.
		/// </summary>
		public async Task<IPrmDataTableSerializer> FetchRowAsync( string tableName, object[] eMapArgs,
					object[] pkvalues, IDataStoreContext ctx )
		{
			Exception SaveException = null;
			for ( int retryCnt=0; ; retryCnt++ )
			{
				try
				{
					return await WCFConnectionCache.InvokeAsync<ISqlDataServiceTask, IPrmDataTableSerializer>(
						async ( service ) =>
						{
							return await service.FetchRowAsync( tableName, eMapArgs, pkvalues, ctx );
						},
						appServer.GetURI,
						ctx.DataStoreProfiler,
						ProxyDataStore?.GetCommunicationExceptionEventHandler() ).ConfigureAwait(false);
				}
				catch ( System.ServiceModel.CommunicationException ctx_fault )
				{
					if ( retryCnt < MaxRetryCnt )
					{
						if ( SaveException == null )
							SaveException = ctx_fault;
						else
							SqlDataServiceCommon.StoreFirstException( SaveException, ctx_fault ); // Can throw an exception
					}
					else
					{
						SqlDataServiceCommon.StoreFirstException( ctx_fault, SaveException ); // Can throw an exception
						throw ctx_fault;
					}
				} // Try again
			}
		}

		/// <summary>
		/// Retry behaviour matches FetchRowAsync; only the remote method and the stream return type
		/// differ.
		/// </summary>
		public async Task<IPrmDataStream> PDSFetchRowAsync( string tableName, object[] eMapArgs,
					object[] pkvalues, IDataStoreContext ctx )
		{
			Exception SaveException = null;
			for ( int retryCnt=0; ; retryCnt++ )
			{
				try
				{
					return await WCFConnectionCache.InvokeAsync<ISqlDataServiceTask, IPrmDataStream>(
						async ( service ) =>
						{
							return await service.PDSFetchRowAsync( tableName, eMapArgs, pkvalues, ctx );
						},
						appServer.GetURI,
						ctx.DataStoreProfiler,
						ProxyDataStore?.GetCommunicationExceptionEventHandler() ).ConfigureAwait(false);
				}
				catch ( System.ServiceModel.CommunicationException ctx_fault )
				{
					if ( retryCnt < MaxRetryCnt )
					{
						if ( SaveException == null )
							SaveException = ctx_fault;
						else
							SqlDataServiceCommon.StoreFirstException( SaveException, ctx_fault ); // Can throw an exception
					}
					else
					{
						SqlDataServiceCommon.StoreFirstException( ctx_fault, SaveException ); // Can throw an exception
						throw ctx_fault;
					}
				}
			}
		}

		/// <summary>
		/// Three attempts on CommunicationException; the caught exception is rethrown as-is after
		/// the last one.
		/// </summary>
		public async Task<IPrmDataSetSerializer> FetchRowsAsync( IFetchSpecification fetchSpec, int timeout,
					IDataStoreContext ctx )
		{
			Exception SaveException = null;
			for ( int retryCnt=0; ; retryCnt++ )
			{
				try
				{
					return await WCFConnectionCache.InvokeAsync<ISqlDataServiceTask, IPrmDataSetSerializer>(
						async ( service ) =>
						{
							return await service.FetchRowsAsync( fetchSpec, timeout, ctx );
						},
						appServer.GetURI,
						ctx.DataStoreProfiler,
						ProxyDataStore?.GetCommunicationExceptionEventHandler() ).ConfigureAwait(false);
				}
				catch ( System.ServiceModel.CommunicationException ctx_fault )
				{
					if ( retryCnt < MaxRetryCnt )
					{
						if ( SaveException == null )
							SaveException = ctx_fault;
						else
							SqlDataServiceCommon.StoreFirstException( SaveException, ctx_fault ); // Can throw an exception
					}
					else
					{
						SqlDataServiceCommon.StoreFirstException( ctx_fault, SaveException ); // Can throw an exception
						throw ctx_fault;
					}
				}
			}
		}

		/// <summary>
		/// Stream-returning counterpart of FetchRowsAsync with the same retry loop.
		/// </summary>
		public async Task<IPrmDataStream> PDSFetchRowsAsync( IFetchSpecification fetchSpec, int timeout,
					 IDataStoreContext ctx )
		{
			Exception SaveException = null;
			for ( int retryCnt=0; ; retryCnt++ )
			{
				try
				{
					return await WCFConnectionCache.InvokeAsync<ISqlDataServiceTask, IPrmDataStream>(
						async ( service ) =>
						{
							return await service.PDSFetchRowsAsync( fetchSpec, timeout, ctx );
						},
						appServer.GetURI,
						ctx.DataStoreProfiler,
						ProxyDataStore?.GetCommunicationExceptionEventHandler() ).ConfigureAwait(false);
				}
				catch ( System.ServiceModel.CommunicationException ctx_fault )
				{
					if ( retryCnt < MaxRetryCnt )
					{
						if ( SaveException == null )
							SaveException = ctx_fault;
						else
							SqlDataServiceCommon.StoreFirstException( SaveException, ctx_fault ); // Can throw an exception
					}
					else
					{
						SqlDataServiceCommon.StoreFirstException( ctx_fault, SaveException ); // Can throw an exception
						throw ctx_fault;
					}
				}
			}
		}

		/// <summary>
		/// Unlike the synchronous FetchStoredProcedure, ctx.DisableRetry is not consulted here, so
		/// this always uses the local retry loop.
		/// </summary>
		public async Task<IPrmDataSetSerializer> FetchStoredProcedureAsync( bool useBusinessObjects,
					string storedProcedure, object[] args, IDataStoreContext ctx, int timeout )
		{
			Exception SaveException = null;
			for ( int retryCnt=0; ; retryCnt++ )
			{
				try
				{
					return await WCFConnectionCache.InvokeAsync<ISqlDataServiceTask, IPrmDataSetSerializer>(
						async ( service ) =>
						{
							return await service.FetchStoredProcedureAsync(
								useBusinessObjects, storedProcedure, args, ctx, timeout );
						},
						appServer.GetURI,
						ctx.DataStoreProfiler,
						ProxyDataStore?.GetCommunicationExceptionEventHandler() ).ConfigureAwait(false);
				}
				catch ( System.ServiceModel.CommunicationException ctx_fault )
				{
					if ( retryCnt < MaxRetryCnt )
					{
						if ( SaveException == null )
							SaveException = ctx_fault;
						else
							SqlDataServiceCommon.StoreFirstException( SaveException, ctx_fault ); // Can throw an exception
					}
					else
					{
						SqlDataServiceCommon.StoreFirstException( ctx_fault, SaveException ); // Can throw an exception
						throw ctx_fault;
					}
				}
			}
		}

		/// <summary>
		/// Same retry loop as FetchStoredProcedureAsync, returning a stream instead of a dataset
		/// serializer.
		/// </summary>
		public async Task<IPrmDataStream> PDSFetchStoredProcedureAsync( bool useBusinessObjects,
					string storedProcedure, object[] args, IDataStoreContext ctx, int timeout )
		{
			Exception SaveException = null;
			for ( int retryCnt=0; ; retryCnt++ )
			{
				try
				{
					return await WCFConnectionCache.InvokeAsync<ISqlDataServiceTask, IPrmDataStream>(
						async ( service ) =>
						{
							return await service.PDSFetchStoredProcedureAsync(
								useBusinessObjects, storedProcedure, args, ctx, timeout );
						},
						appServer.GetURI,
						ctx.DataStoreProfiler,
						ProxyDataStore?.GetCommunicationExceptionEventHandler() ).ConfigureAwait(false);
				}
				catch ( System.ServiceModel.CommunicationException ctx_fault )
				{
					if ( retryCnt < MaxRetryCnt )
					{
						if ( SaveException == null )
							SaveException = ctx_fault;
						else
							SqlDataServiceCommon.StoreFirstException( SaveException, ctx_fault ); // Can throw an exception
					}
					else
					{
						SqlDataServiceCommon.StoreFirstException( ctx_fault, SaveException ); // Can throw an exception
						throw ctx_fault;
					}
				}
			}
		}

		/// <summary>
		/// The retry loop matches the fetch methods; only the final failure differs, being wrapped
		/// instead of rethrown.
		/// </summary>
		public async Task<Tuple<int,int>> ExecuteNonQueryAsync( IDataStoreCommand[] dsc, IDataStoreContext ctx )
		{
			Exception SaveException = null;
			for ( int retryCnt=0; ; retryCnt++ )
			{
				try
				{
					return await WCFConnectionCache.InvokeAsync<ISqlDataServiceTask, Tuple<int,int>>(
						async ( service ) =>
						{
							return await service.ExecuteNonQueryAsync( dsc, ctx );
						},
						appServer.GetURI,
						ctx.DataStoreProfiler,
						ProxyDataStore?.GetCommunicationExceptionEventHandler() ).ConfigureAwait(false);
				}
				catch ( System.ServiceModel.CommunicationException ctx_fault )
				{
					if ( retryCnt < MaxRetryCnt )
					{
						if ( SaveException == null )
							SaveException = ctx_fault;
						else
							SqlDataServiceCommon.StoreFirstException( SaveException, ctx_fault ); // Can throw an exception
					}
					else
					{
						// Can throw an exception
						SqlDataServiceCommon.StoreFirstException( ctx_fault, SaveException );
						// The final CommunicationException becomes the inner exception of a
						// NeoException, so callers catching CommunicationException will not see it
						// at the top level; the message uses the array's ToString.
						throw new NeoException(
							"Error getting data from ExecuteNonQueryAsync (" + dsc.ToString() + ")", ctx_fault );
					}
				}
			}
		}

		public async Task<Tuple<object, int>> ExecuteScalarAsync( IDataStoreCommand dsc, IDataStoreContext ctx )
		{
			Exception SaveException = null;
			for ( int retryCnt=0; ; retryCnt++ )
			{
				try
				{
					return await WCFConnectionCache.InvokeAsync<ISqlDataServiceTask, Tuple<object, int>>(
						async ( service ) =>
						{
							return await service.ExecuteScalarAsync( dsc, ctx );
						},
						appServer.GetURI,
						ctx.DataStoreProfiler,
						ProxyDataStore?.GetCommunicationExceptionEventHandler() ).ConfigureAwait(false);
				}
				catch ( System.ServiceModel.CommunicationException ctx_fault )
				{
					if ( retryCnt < MaxRetryCnt )
					{
						if ( SaveException == null )
							SaveException = ctx_fault;
						else
							SqlDataServiceCommon.StoreFirstException( SaveException, ctx_fault ); // Can throw an exception
					}
					else
					{
						// Can throw an exception
						SqlDataServiceCommon.StoreFirstException( ctx_fault, SaveException );
						// The message includes the raw command text plus an expanded rendering
						// from DataSetTracing, and the communication fault is kept as the inner
						// exception.
						throw new NeoException( "Error getting data from ExecuteScalar " + dsc.CommandText
									+ "(" + DataSetTracing.CommandToString( dsc, DataSetTracing.CommandFormat.Expanded ) + ")", ctx_fault );
					}
				}
			}
		}

		/// <summary>
		/// A single cache call with no local loop, so a CommunicationException from it propagates
		/// on the first failure.
		/// </summary>
		public async Task<Tuple<SyncRowData, DateTime>> SaveChangesInDataSetAsync( IPrmDataSetSerializer pdss,
					IDataStoreCommand[] dscs, IDataStoreContext ctx, int timeout )
		{
			// No attempt made to auto reconnect.
			return await WCFConnectionCache.InvokeAsync<ISqlDataServiceTask, Tuple<SyncRowData, DateTime>>(
				async ( service ) =>
				{
					return await service.SaveChangesInDataSetAsync( pdss, dscs, ctx, timeout );
				},
				appServer.GetURI,
				ctx.DataStoreProfiler,
				ProxyDataStore?.GetCommunicationExceptionEventHandler() ).ConfigureAwait(false);
		}

		public async Task<Tuple<SyncRowData, DateTime, IPrmDataStream>>
					PDSSaveChangesInDataSetAsync( IPrmDataSetSerializer pdss, IDataStoreCommand[] dscs,
					IDataStoreContext ctx , int prmDataStreamSize )
		{
			// Filled inside the lambda, because the cache call is typed to return Task<object> and
			// the lambda returns null rather than the tuple.
			Tuple<SyncRowData, DateTime, IPrmDataStream> result = null;

			// Awaited only for completion; its value is discarded, and exceptions from the cache
			// call propagate since there is no retry loop here.
			await WCFConnectionCache.InvokeAsync<ISqlDataServiceTask, Task<object>>(
				async ( service ) =>
				{
					var pdstream = service.GetPDS();
					PDSUtility.PutObject( pdstream, pdss, prmDataStreamSize );
					// The stream is filled before this call, matching the synchronous
					// PDSSaveChangesInDataSet order.
					var tuple = await service.PDSSaveChangesInDataSetAsync( pdstream, dscs, ctx, prmDataStreamSize ).ConfigureAwait(false);
					// Captures the reply's first two items together with the stream that was sent
					// into the outer variable.
					result = new Tuple<SyncRowData, DateTime, IPrmDataStream>( tuple.Item1, tuple.Item2, pdstream );
					return null;
				},
				appServer.GetURI,
				ctx.DataStoreProfiler,
				ProxyDataStore?.GetCommunicationExceptionEventHandler() ).ConfigureAwait(false);

			// Holds the tuple assigned by the lambda once the awaited cache call has completed.
			return result;
		}

		#endregion
		#endregion

	}
}
