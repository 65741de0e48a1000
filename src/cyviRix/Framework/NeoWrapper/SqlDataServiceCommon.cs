/*
 * Runs row counts, queries, stored procedures, commands and data set saves against SQL Server for
 * a data-store context, with a synchronous and an asynchronous form of each. The read methods turn
 * a fetch specification or a procedure name into a SqlCommand and run it in a retry loop. Each
 * attempt gets a fresh command and connection, and the first retryable failure is attached to the
 * final exception by StoreFirstException. Results are packed into table or data set serializers,
 * and the PDS methods wrap those in a PrmDataStream. Commands and saves go through a SqlDataStore
 * from Create, with auditing through HandleAudit. The only state shared between calls is the two
 * readonly fields; factories, stores and connections are built per call.
 */
using System;
using Neo.Core.Util;
using cyviRix.Framework.Interfaces;
using Neo.Core;
using Neo.Framework;
using Neo.Database;
using System.Data;
using System.Data.SqlClient;
using System.Security.Permissions;
using System.ComponentModel.Design.Serialization;
using cyviRix.Framework.Util;
using System.Threading.Tasks;
using cyviRix.Framework.Exceptions;
using Neo.SqlClient;
using System.Transactions;
using cyviRix.Framework.Context;
using cyviRix.Framework.Service;
using System.Runtime.Serialization.Json;
using Neo.Database.Util;
using System.Runtime.Versioning;
using System.Diagnostics;
using cyviRix.Framework.DB;

namespace cyviRix.Framework.NeoWrapper
{
    /// <summary>
    /// Provides data services access from both the client and server-side implementations of the
    /// BaseWaveDataService.
    /// </summary>
	internal class SqlDataServiceCommon
	{
		/// <summary>
		/// Counts retries after the first attempt, not total attempts: retryable failures on the
		/// first and second attempts lead to a third, and a failure there is rethrown.
		/// </summary>
		public const int MaxRetryCnt = 2;
		/// <summary>
		/// Prepended to generated query text when ServerRuntimeContext.EnableUncommittedReads is
		/// set. For stored procedures it is instead run as a separate batch on the same connection.
		/// </summary>
		public const string uncommittedReadString = "SET TRANSACTION ISOLATION LEVEL READ UNCOMMITTED;";

		/// <summary>
		/// When false, each IDataStoreCommand given to ExecuteNonQuery, ExecuteScalar or their
		/// async forms has its CommandType overwritten to StoredProcedure before it runs.
		/// </summary>
		private readonly bool _allowRawSql;
		/// <summary>
		/// Receives the audit data sets written by HandleAudit; set once in the constructor.
		/// </summary>
		private readonly IAppServerAuditor _appServerAuditor;

		#region Shared methods
		/// <summary>
		/// Returns the row count for fetchSpec by running the generator's count statement as a
		/// scalar query, using the same retry loop as the fetch methods.
		/// </summary>
		public async Task<int> CountRowsAsync(
			IFetchSpecification fetchSpec,
			int timeout,
			IDataStoreContext ctx
		)
		{
			// The TaskManagerUsing spans the whole call including retries; its Duration is what
			// the fetch methods stamp on their results.
			using (var tm = new TaskManagerUsing(new TaskBase(this.GetType(), "CountRows", ctx, fetchSpec), false))
			{
				PerformanceCommandTrace pct = null;
				try
				{
					SqlImplFactory implFactory = CreateImplFactory(ctx); // Makes a new object, so can't use membervar
					SqlCommandGenerator scg = new SqlCommandGenerator(implFactory, ctx.Database);
					// Text and parameters are generated once, before the loop. Each retry rebuilds
					// only the SqlCommand and reuses the same parameter objects.
					string commandText = scg.GenerateCount(fetchSpec);
					Exception firstException = null;
					int retryCnt = 0;

					while (true)
					{
						using (var command = new SqlCommand())
						{
							// Prepending puts the isolation change in the same batch as the query,
							// so it takes effect on this connection before the count runs.
							if (ServerRuntimeContext.EnableUncommittedReads)
								command.CommandText = $"{uncommittedReadString} {commandText}";
							else
								command.CommandText = commandText;
							// The per-table timeout is applied first, and any caller timeout other
							// than -1 then overrides it. For example, 120 replaces whatever
							// SetCommandTimeout chose, while -1 keeps it.
							SqlImplFactory.SetCommandTimeout(fetchSpec.EntityMap.TableName, command);
							if (timeout != -1)
								command.CommandTimeout = timeout;
							foreach (IDataParameter parm in scg.Parameters)
							{
								command.Parameters.Add(parm);
							}

							if (implFactory.Trace.IsTraceInformationEnabled)
							{
								pct = new PerformanceCommandTrace(implFactory.Trace, "FetchRows", command);
							}

							try
							{
								// A new connection is opened for each attempt, so a retry never
								// reuses the connection that failed.
								using (SqlConnection connection = new SqlConnection(GetConnectionString(ctx)))
								{
									command.Connection = connection;
									await connection.OpenAsync().ConfigureAwait(false);
									if (pct != null) pct.Open();

									int retVal;
									object result = await command.ExecuteScalarAsync().ConfigureAwait(false);
									// The direct cast expects an Int32 scalar. A null or
									// differently typed result throws here and then goes through
									// the same retry check as database errors.
									retVal = (int)result;

									if (pct != null) pct.Execute();

									return retVal;
								} // SqlConnection
							} // try
							catch (Exception ex)
							{
								// retryCnt starts at 0 and is checked before it is incremented.
								// Failures seen with retryCnt 0 and 1 loop again; the one seen at
								// 2 falls through to the rethrow.
								if (retryCnt < MaxRetryCnt && RetryableSqlExceptionMapper.IsRetryableException(ex))
								{
									if (firstException == null)
										firstException = ex;

									implFactory.Trace.TraceError(ex, "Exception when count rows. Will retry. :{0}", ex.Message);
									// ADO.NET lets a parameter belong to only one parameter
									// collection. The shared generator parameters are therefore
									// detached from this command before the next attempt adds them
									// to a new one.
									command.Parameters.Clear();
									retryCnt++;
									continue;
								}

								// Of the earlier attempts, only the first failure is kept; it is
								// attached to the final exception's Data, and the bare rethrow
								// keeps the original stack.
								StoreFirstException(ex, firstException);
								implFactory.Trace.TraceError(ex, "CountRows exception {0}", fetchSpec);
								throw;
							}
						} // SqlCommand
					} // while-true
				}
				finally
				{
					// pct holds the trace created for the latest attempt.
					pct?.Dispose();
				}
			} // TM
		}

		/// <summary>
		/// Runs each command in order through one SqlDataStore and returns the sum of the
		/// affected-row counts with the elapsed time. There is no retry loop, and an empty array
		/// gives a count of 0.
		/// </summary>
		public async Task<Tuple<int, int>> ExecuteNonQueryAsync(
			IDataStoreCommand[] dscs,
			IDataStoreContext ctx
		)
		{
			using (var tm = new TaskManagerUsing(
				new TaskBase(this.GetType(), "ExecuteNonQuery", ctx, dscs), false))
			{
				int retval = 0;
				SqlDataStore store = Create(ctx);

				foreach (IDataStoreCommand dsc in dscs)
				{
					// This changes the caller's command objects, so the StoredProcedure type stays
					// on them after the call returns.
					if (!_allowRawSql)
						dsc.CommandType = CommandType.StoredProcedure;

					retval += await store.ExecuteNonQueryAsync(dsc);
				}

				return new Tuple<int, int>(retval, tm.Duration);
			}
		}

		/// <summary>
		/// Executes one command through a new SqlDataStore and returns the scalar result paired
		/// with the elapsed duration; no retry is attempted.
		/// </summary>
		public async Task<Tuple<object, int>> ExecuteScalarAsync(
			IDataStoreCommand dsc,
			IDataStoreContext ctx
		)
		{
			using (var tm = new TaskManagerUsing(new TaskBase(this.GetType(), "ExecuteScalar", ctx, dsc), false))
			{
				var store = Create(ctx);

				if (!_allowRawSql)
					dsc.CommandType = CommandType.StoredProcedure;

				object retval = await store.ExecuteScalarAsync<object>(dsc);
				return new Tuple<object, int>(retval, tm.Duration);
			}
		}


		/// <summary>
		/// Fetches one row by primary key: it builds a primary-key fetch spec, runs the generated
		/// select in the retry loop and returns a single-table serializer.
		/// </summary>
		public async Task<IPrmDataTableSerializer> FetchRowAsync(
			string tableName,
			object[] eMapArgs,
			object[] pkvalues,
			IDataStoreContext ctx
		)
		{
			using (var tm = new TaskManagerUsing(new TaskBase(this.GetType(), "FetchRow", ctx, tableName, null), false))
			{
				PerformanceCommandTrace pct = null;
				try
				{
					// Read auditing runs before the query, so it is attempted even if the fetch
					// later fails. With a null data set, HandleAudit writes only when the context
					// has an audit description.
					if ((ctx.AuditMode & AuditModes.Read) == AuditModes.Read)
						HandleAudit(ctx, "userRead", null);

					SqlImplFactory implFactory = CreateImplFactory(ctx); // Makes a new object, so can't use membervar
					SqlCommandGenerator scg = new SqlCommandGenerator(implFactory, ctx.Database);
					// pkvalues and eMapArgs are turned into a fetch specification so that key
					// lookups reuse the same SqlCommandGenerator select path.
					IFetchSpecification fetchSpec = Neo.Core.Util.ObjectHelper.CreatePrimaryKeyFetchSpec(tableName, pkvalues, eMapArgs);
					string commandText = scg.GenerateSelect(fetchSpec);
					Exception firstException = null;
					int retryCnt = 0;

					while (true)
					{
						using (var command = new SqlCommand())
						{
							if (ServerRuntimeContext.EnableUncommittedReads)
								command.CommandText = $"{uncommittedReadString} {commandText}";
							else
								command.CommandText = commandText;
							foreach (IDataParameter parm in scg.Parameters)
							{
								command.Parameters.Add(parm);
							}

							// Single-row fetches take no caller timeout, so only the per-table
							// timeout applies.
							SqlImplFactory.SetCommandTimeout(tableName, command);

							if (implFactory.Trace.IsTraceInformationEnabled)
							{
								pct = new PerformanceCommandTrace(implFactory.Trace, "FetchRows", command);
							}

							try
							{
								using (SqlConnection connection = new SqlConnection(GetConnectionString(ctx)))
								{
									command.Connection = connection;
									await connection.OpenAsync().ConfigureAwait(false);
									if (pct != null) pct.Open();
									
									using (SqlDataReader reader = await command.ExecuteReaderAsync().ConfigureAwait(false))
									{
										if (pct != null) pct.Execute();

										using (var pdts = new PrmDataTableSerializer(tableName))
										{
											// When no row matches, an empty serializer is returned
											// rather than null. A matching row is copied into a
											// new array and added.
											bool read1 = await reader.ReadAsync().ConfigureAwait(false);
											if (read1)
											{
												object[] values = new object[reader.FieldCount];
												reader.GetValues(values);
												pdts.AddRow(values);
											}
											// A second row means the key matched more than once.
											// The NeoException is thrown inside the try, so it
											// passes through the retry check before reaching the
											// caller.
											bool read2 = await reader.ReadAsync().ConfigureAwait(false);
											if (read2)
												throw new NeoException("Was searching by primary key and only expecting one row, but more than one row was returned.");

											if (pct != null) pct.Read();
											// Duration is read at this point, so it covers the
											// audit, command generation, any retries and the read.
											pdts.Duration = tm.Duration;
											return pdts;
										}
									}
								} // SqlConnection
							} // try
							catch (Exception ex)
							{
								if (retryCnt < MaxRetryCnt && RetryableSqlExceptionMapper.IsRetryableException(ex))
								{
									if (firstException == null)
										firstException = ex;

									implFactory.Trace.TraceError(ex, "Exception when FetchRow. Will retry {0}:{1}", retryCnt, ex.Message);
									command.Parameters.Clear();
									retryCnt++;
									continue;
								}

								StoreFirstException(ex, firstException);
								implFactory.Trace.TraceError(ex, "FetchRows exception {0}({1})", tableName, NeoTracing.ConvertParametersToString(pkvalues, false, false));
								throw;
							}
						} // SqlCommand
					} // while-true
				}
				finally
				{
					pct?.Dispose();
				}
			} // TM
		}

		/// <summary>
		/// Wraps the FetchRowAsync result in a PrmDataStream, returning null only when the
		/// serializer itself is null.
		/// </summary>
		public async Task<IPrmDataStream> PDSFetchRowAsync(
			string tableName,
			object[] eMapArgs,
			object[] pkvalues,
			IDataStoreContext ctx
		)
		{
			var prmDataTableSerializer = await FetchRowAsync(tableName, eMapArgs, pkvalues, ctx);
			if (prmDataTableSerializer == null)
				return null;

			return new PrmDataStream(prmDataTableSerializer);
		}

		/// <summary>
		/// Wraps the data set serializer from FetchRowsAsync in a PrmDataStream, with no null
		/// check.
		/// </summary>
		public async Task<IPrmDataStream> PDSFetchRowsAsync(
			IFetchSpecification fetchSpec,
			int timeout,
			IDataStoreContext ctx
		)
		{
			var ds = await FetchRowsAsync(fetchSpec, timeout, ctx);
			return new PrmDataStream(ds);
		}

		/// <summary>
		/// Runs a generated select for fetchSpec with retries and packs the result into a data set
		/// serializer. It reads either a single result set or, for spans, alternating name and data
		/// result sets.
		/// </summary>
		public async Task<IPrmDataSetSerializer> FetchRowsAsync(
			IFetchSpecification fetchSpec,
			int timeout,
			IDataStoreContext ctx
		)
		{
			using (var tm = new TaskManagerUsing(new TaskBase(this.GetType(), "FetchRows", ctx, fetchSpec), false))
			{
				PerformanceCommandTrace pct = null;
				try
				{
					if ((ctx.AuditMode & AuditModes.Read) == AuditModes.Read)
						HandleAudit(ctx, "userRead", null);

					SqlImplFactory implFactory = CreateImplFactory(ctx); // Makes a new object, so can't use membervar
					SqlCommandGenerator scg = new SqlCommandGenerator(implFactory, ctx.Database);
					string commandText = scg.GenerateSelect(fetchSpec);
					Exception firstException = null;
					int retryCnt = 0;

					while (true)
					{
						using (var command = new SqlCommand())
						{
							if (ServerRuntimeContext.EnableUncommittedReads)
								command.CommandText = $"{uncommittedReadString} {commandText}";
							else
								command.CommandText = commandText;
							SqlImplFactory.SetCommandTimeout(fetchSpec.EntityMap.TableName, command);
							if (timeout != -1)
								command.CommandTimeout = timeout;
							foreach (IDataParameter parm in scg.Parameters)
							{
								command.Parameters.Add(parm);
							}

							if (implFactory.Trace.IsTraceInformationEnabled)
							{
								pct = new PerformanceCommandTrace(implFactory.Trace, "FetchRows", command);
							}

							try
							{
								using (SqlConnection connection = new SqlConnection(GetConnectionString(ctx)))
								{
									command.Connection = connection;
									await connection.OpenAsync().ConfigureAwait(false);
									if (pct != null) pct.Open();

									using (SqlDataReader reader = await command.ExecuteReaderAsync().ConfigureAwait(false))
									{
										if (pct != null) pct.Execute();

										// Without spans, the reader holds one result set for the
										// entity's own table, which is read straight into one
										// table serializer.
										if (fetchSpec.Spans == null || fetchSpec.Spans.Length == 0)
										{
											using (var pdss = new PrmDataSetSerializer(true))
											{
												// Rows are marked as loaded only for an unfiltered,
												// unlimited fetch: no qualifier, no eMapArgs and
												// FetchLimit -1. A fetch with FetchLimit 50, or with
												// any qualifier, gives false.
												bool markAsLoaded = fetchSpec.Qualifier == null && (fetchSpec.eMapArgs == null || fetchSpec.eMapArgs.Length == 0) && fetchSpec.FetchLimit == -1;
												pdss.AddDataTable(this.GetDataTableSerializer(reader, fetchSpec.EntityMap.TableName, markAsLoaded));
												pdss.Duration = tm.Duration;
												return pdss;
											}
										}

										using (PrmDataSetSerializer pdss = new PrmDataSetSerializer(true))
										{
											// BEWARE: This is a hack to handle the multiple detail case (called with 1,0,1,0,1)
											// This is accomplished in MakeDataReader() with the payload being two result 
											// sets - the first is a temp table created to hold the interesting
											// primary keys and the second result set is the output from the TVF
											// The following logic then reads both result sets and builds the datastructures 
											// on the client side.

											while (await reader.ReadAsync().ConfigureAwait(false))
											{
												// Each pair starts with a one-row result set whose
												// first column names the table of the data result
												// set that follows.
												var tableName = reader.GetString(0);

												if (await reader.ReadAsync().ConfigureAwait(false))
													throw new NeoException("There should only be one row in the TableName row for " + tableName);

												// Moves from the name result set to its data result
												// set; the serializer then reads every row of that
												// set.
												await reader.NextResultAsync().ConfigureAwait(false);

												string markAsLoadedStr;
												// GetTableName splits the raw name into a table name
												// and a flag string. The flag value
												// DoNotMarkEntityAsLoaded turns MarkAsLoaded off for
												// that table.
												Neo.Database.DbDataStore.GetTableName(tableName, out tableName, out markAsLoadedStr);

												var newpdts = this.GetDataTableSerializer(reader, tableName, markAsLoadedStr != "DoNotMarkEntityAsLoaded");
												pdss.AddDataTable(newpdts);

												// After a data set, NextResult moves to the next
												// name set, and the loop ends when none is left. For
												// example, two spanned tables give four result sets
												// and two serializer tables.
												if (!await reader.NextResultAsync().ConfigureAwait(false)) // true if there are more result sets
													break;
											}

											if (pct != null) pct.Read();
											pdss.Duration = tm.Duration;

											return pdss;
										}
									}
								} // SqlConnection
							} // try
							catch (Exception ex)
							{
								// Same rule as the count: at most two retries for exceptions the
								// mapper reports as retryable, with the first failure kept for
								// StoreFirstException.
								if (retryCnt < MaxRetryCnt && RetryableSqlExceptionMapper.IsRetryableException(ex))
								{
									if (firstException == null)
										firstException = ex;

									implFactory.Trace.TraceError(ex, "Exception when fetching rows. Will retry. :{0}", ex.Message);
									command.Parameters.Clear();
									retryCnt++;
									continue;
								}

								StoreFirstException(ex, firstException);
								implFactory.Trace.TraceError(ex, "FetchRows exception {0}", fetchSpec);
								throw;
							}
						} // SqlCommand
					} // while-true
				}
				finally
				{
					pct?.Dispose();
				}
			} // TM
		}

		/// <summary>
		/// Wraps FetchStoredProcedureAsync. The stream is built from the serializer inside the
		/// using block, before the serializer is disposed.
		/// </summary>
		public async Task<IPrmDataStream> PDSFetchStoredProcedureAsync(
			bool useBusinessObjects,
			string storedProcedure,
			object[] args,
			IDataStoreContext ctx,
			int timeout = -1
		)
		{
			var prmDataSetSerializer = await FetchStoredProcedureAsync(useBusinessObjects, storedProcedure, args, ctx, timeout);
			using (prmDataSetSerializer)
			{
				return new PrmDataStream(prmDataSetSerializer);
			}
		}

		/// <summary>
		/// Runs a named stored procedure with name/value parameters and retries. Results are read
		/// either as business-object tables introduced by name result sets, or as plain tables
		/// identified by position.
		/// </summary>
		public async Task<IPrmDataSetSerializer> FetchStoredProcedureAsync(
			bool useBusinessObjects,
			string storedProcedure,
			object[] parameters,
			IDataStoreContext ctx,
			int timeout = -1
		)
		{
			using (TaskManagerUsing tm = new TaskManagerUsing(new TaskBase(this.GetType(), "FetchStoredProcedure", ctx, storedProcedure, null), false))
			{
				PerformanceCommandTrace pct = null;
				try
				{
					if ((ctx.AuditMode & AuditModes.Read) == AuditModes.Read)
						HandleAudit(ctx, "userRead", null);

					SqlImplFactory sqlImplFactory = CreateImplFactory(ctx); // Makes a new object, so can't use membervar
					Exception firstException = null;
					int retryCnt = 0;

					while (true)
					{
						using (SqlCommand command = new SqlCommand())
						{
							command.CommandText = storedProcedure;
							command.CommandType = CommandType.StoredProcedure;
							if (timeout != -1)
								command.CommandTimeout = timeout;

							if (parameters != null)
							{
								// parameters is a flat array of name/value pairs, and the loop
								// advances i twice per pair. For {"@id", 5, "@from", d} it binds
								// @id=5 and then @from=d. An odd length leaves a final name with
								// no value, and indexing past the end throws.
								for (int i = 0; i < parameters.Length; i++)
								{
									var pName = (string)parameters[i++];
									// Each value passes through SqlImplFactory.GetParameterValue
									// before it is bound.
									object paramValue = SqlImplFactory.GetParameterValue(parameters[i], null);

									// NeoDate values get an explicit SqlDbType.Date; other values
									// let AddWithValue infer the type.
									if (paramValue is NeoDate)
									{
										var p = new SqlParameter(pName, paramValue);
										p.SqlDbType = SqlDbType.Date;
										command.Parameters.Add(p);
									}
									else
										command.Parameters.AddWithValue(pName, paramValue);
								}
							}

							if (sqlImplFactory.Trace.IsTraceInformationEnabled)
							{
								pct = new PerformanceCommandTrace(sqlImplFactory.Trace, "FetchRows", command);
							}

							try
							{
								using (SqlConnection connection = new SqlConnection(GetConnectionString(ctx)))
								{
									command.Connection = connection;
									await connection.OpenAsync().ConfigureAwait(false);
									if (pct != null) pct.Open();

									// A stored procedure command cannot carry a text prefix. The
									// isolation statement therefore runs as its own batch on the
									// same open connection before the procedure executes.
									if (ServerRuntimeContext.EnableUncommittedReads)
									{
										using (var c = new SqlCommand(uncommittedReadString))
										{
											c.Connection = connection;
											await c.ExecuteNonQueryAsync().ConfigureAwait(false);
										}
									}

									using (SqlDataReader reader = await command.ExecuteReaderAsync().ConfigureAwait(false))
									{
										if (pct != null) pct.Execute();

										using (PrmDataSetSerializer pdss = new PrmDataSetSerializer(useBusinessObjects))
										{
											// With business objects, the result sets follow the
											// same name/data pairing as spanned fetches.
											if (useBusinessObjects)
											{
												while (await reader.ReadAsync().ConfigureAwait(false))
												{
													string tableName;
													string markAsLoadedStr;
													Neo.Database.DbDataStore.GetTableName(reader.GetString(0), out tableName, out markAsLoadedStr);

													if (await reader.ReadAsync().ConfigureAwait(false))
														throw new NeoException("There should only be one row in the TableName row for " + tableName);

													await reader.NextResultAsync().ConfigureAwait(false);

													var tds = this.GetDataTableSerializer(reader, tableName, markAsLoadedStr != "DoNotMarkEntityAsLoaded");
													pdss.AddDataTable(tds);

													if (!await reader.NextResultAsync().ConfigureAwait(false)) // true if there are more result sets
														break;
												}
											}
											else
											{
												// Without business objects, each result set becomes
												// a table identified by its position: the first is
												// 0, the next 1, and so on. The do/while reads the
												// current set before asking for the next one.
												int count = 0;
												do
												{
													string tableName = reader.GetSchemaTable().TableName;
													pdss.AddDataTable(this.GetDataTableSerializer(reader, count++));
												} while (await reader.NextResultAsync().ConfigureAwait(false));
											}

											if (pct != null) pct.Read();
											pdss.Duration = tm.Duration;

											return pdss;
										}
									}
								} // SqlConnection
							} // try
							catch (Exception ex)
							{
								// Unlike the other fetch loops, a retry here also requires
								// ctx.DisableRetry to be false.
								if (!ctx.DisableRetry && retryCnt < MaxRetryCnt && RetryableSqlExceptionMapper.IsRetryableException(ex))
								{
									if (firstException == null)
										firstException = ex;

									sqlImplFactory.Trace.TraceError(ex, "Exception when FetchDataSetWithTimeout. Will retry. :{0}", ex.Message);
									command.Parameters.Clear();
									retryCnt++;
									continue;
								}

								StoreFirstException(ex, firstException);
								sqlImplFactory.Trace.TraceError(ex, "FetchDataSetWithTimeout exception {0}", storedProcedure);
								// The final failure is wrapped in an ApplicationException whose
								// message holds the procedure name and its formatted parameters,
								// with the original exception as the inner one.
								throw new ApplicationException(string.Format("{0} {1}", storedProcedure, NeoTracing.ConvertParametersToString(parameters, true, false)), ex);
							}
						} // using
					}// while
				}
				finally
				{
					pct?.Dispose();
				}
			} // TM
		}

		#endregion



		#region ServerSideOnly

		/// <summary>
		/// allowRawSql decides whether commands keep their own CommandType; appServerAuditor
		/// receives the audit records.
		/// </summary>
		public SqlDataServiceCommon(
			bool allowRawSql,
			IAppServerAuditor appServerAuditor
		)
		{
			_allowRawSql = allowRawSql;
			_appServerAuditor = appServerAuditor;
		}

		/// <summary>
		/// Builds a fresh SqlDataStore for the context using its client machine name. Callers
		/// create one per operation, or per attempt in the retry loops.
		/// </summary>
		public static SqlDataStore Create(IDataStoreContext dsc)
		{
			return NeoUtil.CreateServerDbDataStore(dsc, dsc.ClientMachineName);
		}

		/// <summary>
		/// Delegates to NeoUtil. The fetch, count and save methods call this first to get the trace
		/// and the factory their command generator uses.
		/// </summary>
		public static SqlImplFactory CreateImplFactory(IDataStoreContext dsc)
		{
			return NeoUtil.CreateImplFactory(dsc);
		}

		/// <summary>
		/// Built from the context's server, database and client machine name each time a connection
		/// is opened, including on every retry.
		/// </summary>
		private static string GetConnectionString(IDataStoreContext dataStoreContext)
		{
			return SqlLib.GetConnectionString(dataStoreContext.DBServer, dataStoreContext.Database, dataStoreContext.ClientMachineName);
		}

		#endregion


		#region Utils
		/// <summary>
		/// Attaches firstException to ex.Data under FirstException, or under FirstException2 or
		/// FirstException3 when the earlier keys are taken. With a null firstException, or all
		/// three keys in use, nothing is added. Any error while adding is swallowed, so this
		/// reporting cannot replace the exception being thrown.
		/// </summary>
		public static void StoreFirstException(Exception ex, Exception firstException)
		{
			try
			{
				// only store the first exception if another hasn't already been stored
				if (firstException != null && !ex.Data.Contains("FirstException"))
					ex.Data.Add("FirstException", firstException);
				else if (firstException != null && !ex.Data.Contains("FirstException2"))
					ex.Data.Add("FirstException2", firstException);
				else if (firstException != null && !ex.Data.Contains("FirstException3"))
					ex.Data.Add("FirstException3", firstException);
			}
			catch (Exception)
			{
				// ignore exceptiosn
			}
		}
		/// <summary>
		/// Clears the row error marks on every row of every table, leaving null or table-less data
		/// sets alone. The save methods call it before a conflict resave so errors from the failed
		/// save do not stay on the rows.
		/// </summary>
		static private void ClearErrors(DataSet ds)
		{
			if (ds == null || ds.Tables.Count == 0)
				return;

			foreach (DataTable dt in ds.Tables)
			{
				foreach (DataRow dr in dt.Rows)
				{
					if (dr.HasErrors)
						dr.ClearErrors();
				}
			}
		}

		/// <summary>
		/// Writes one audit record through the auditor. Nothing is written when there is neither a
		/// data set nor an audit description, or when AuditMode is None.
		/// </summary>
		protected void HandleAudit(IDataStoreContext ctx, 
			string auditType, 
			DataSet ds
		){
			if (ds == null && string.IsNullOrEmpty(ctx.AuditDescription))
				return;

			if (ctx.AuditMode == AuditModes.None)
				return;

			// An audit type set on the context replaces the one passed by the caller, such as
			// userRead or conflict.
			if (ctx.AuditType != null)
				auditType = ctx.AuditType;

			DataSet auditLog = null;
			if (ds != null)
			{
				// EnforceConstraints is captured before the copy so that ConstraintExceptionDetail
				// can report it if Copy fails on a constraint.
				bool enforce = ds.EnforceConstraints;
				try
				{
					// The auditor is given a copy, so the audit record is a separate DataSet from
					// the caller's.
					auditLog = ds.Copy();
				}
				catch (ConstraintException ex)
				{
					throw new ConstraintExceptionDetail(ds, enforce, ex.Message, ex);
				}
			}

			// With a null data set, auditLog stays null and only the context fields describe the
			// event.
			_appServerAuditor.SaveAuditDataSet(
				auditLog,
				ctx.Server,
				ctx.Database,
				auditType,
				ctx.LastModifiedByUid,
				ctx.ClientMachineName,
				ctx.AuditDescription,
				ctx.AuditPatientUid);
		}

		/// <summary>
		/// Builds a table serializer identified by result-set index from the reader's current
		/// result set, then reads all of its rows.
		/// </summary>
		protected IPrmDataTableSerializer GetDataTableSerializer(IDataReader reader, int index)
		{
			PrmDataTableSerializer pdts = new PrmDataTableSerializer(reader, index);
			FillDataTableSerializer(pdts, reader);
			return pdts;
		}

		/// <summary>
		/// Builds a named table serializer and sets MarkAsLoaded before filling it with every row
		/// of the reader's current result set.
		/// </summary>
		protected IPrmDataTableSerializer GetDataTableSerializer(IDataReader reader, string tableName, bool markAsLoaded)
		{
			PrmDataTableSerializer pdts = new PrmDataTableSerializer(tableName, reader);
			pdts.MarkAsLoaded = markAsLoaded;
			FillDataTableSerializer(pdts, reader);
			return pdts;
		}

		/// <summary>
		/// Drains the reader's current result set row by row, giving AddRow a new array each time.
		/// It uses synchronous Read even when called from the async fetches, and leaves the reader
		/// after the last row so the caller can move on with NextResult.
		/// </summary>
		protected void FillDataTableSerializer(PrmDataTableSerializer pdts, IDataReader reader)
		{
			using (new PerformanceTrace("FillDataTableSerializer"))
			{
				while (reader.Read())
				{
					object[] values = new object[reader.FieldCount];
					reader.GetValues(values);
					pdts.AddRow(values);
				}
			}
		}
		#endregion
		#region Inherited methods
		/// <summary>
		/// Returns a new, empty PrmDataStream.
		/// </summary>
		public IPrmDataStream GetPDS()
		{
			return new PrmDataStream();
		}

		/// <summary>
		/// Synchronous counterpart of FetchRowsAsync, with the same command building, retry rule
		/// and result-set handling.
		/// </summary>
		public IPrmDataSetSerializer FetchRows(
			IFetchSpecification fetchSpec,
			int timeout,
			IDataStoreContext ctx
		)
		{
			using (var tm = new TaskManagerUsing(new TaskBase(this.GetType(), "FetchRows", ctx, fetchSpec), false))
			{
				PerformanceCommandTrace pct = null;
				try
				{
					if ((ctx.AuditMode & AuditModes.Read) == AuditModes.Read)
						HandleAudit(ctx, "userRead", null);

					SqlImplFactory implFactory = CreateImplFactory(ctx); // Makes a new object, so can't use membervar
					SqlCommandGenerator scg = new SqlCommandGenerator(implFactory, ctx.Database);
					string commandText = scg.GenerateSelect(fetchSpec);
					Exception firstException = null;
					int retryCnt = 0;

					while (true)
					{
						using (var command = new SqlCommand())
						{
							if (ServerRuntimeContext.EnableUncommittedReads)
								command.CommandText = $"{uncommittedReadString} {commandText}";
							else
								command.CommandText = commandText;
							// The per-table timeout is set first, then replaced by the caller's
							// timeout unless that is -1.
							SqlImplFactory.SetCommandTimeout(fetchSpec.EntityMap.TableName, command);
							if (timeout != -1)
								command.CommandTimeout = timeout;
							foreach (IDataParameter parm in scg.Parameters)
							{
								command.Parameters.Add(parm);
							}

							if (implFactory.Trace.IsTraceInformationEnabled)
							{
								pct = new PerformanceCommandTrace(implFactory.Trace, "FetchRows", command);
							}

							try
							{
								using (SqlConnection connection = new SqlConnection(GetConnectionString(ctx)))
								{
									command.Connection = connection;
									connection.Open();
									if (pct != null)
										pct.Open();

									using (SqlDataReader reader = command.ExecuteReader())
									{
										if (pct != null)
											pct.Execute();

										if (fetchSpec.Spans == null || fetchSpec.Spans.Length == 0)
										{
											using (var pdss = new PrmDataSetSerializer(true))
											{
												bool markAsLoaded = fetchSpec.Qualifier == null && (fetchSpec.eMapArgs == null || fetchSpec.eMapArgs.Length == 0) && fetchSpec.FetchLimit == -1;
												pdss.AddDataTable(this.GetDataTableSerializer(reader, fetchSpec.EntityMap.TableName, markAsLoaded));
												pdss.Duration = tm.Duration;
												return pdss;
											}
										}

										using (PrmDataSetSerializer pdss = new PrmDataSetSerializer(true))
										{
											// BEWARE: This is a hack to handle the multiple detail case (called with 1,0,1,0,1)
											// This is accomplished in MakeDataReader() with the payload being two result 
											// sets - the first is a temp table created to hold the interesting
											// primary keys and the second result set is the output from the TVF
											// The following logic then reads both result sets and builds the datastructures 
											// on the client side.

											while (reader.Read())
											{
												// Span layout: a one-row name set followed by its
												// data set, repeated; a second row in a name set
												// throws.
												var tableName = reader.GetString(0);

												if (reader.Read())
													throw new NeoException("There should only be one row in the TableName row for " + tableName);

												reader.NextResult();

												string markAsLoadedStr;
												Neo.Database.DbDataStore.GetTableName(tableName, out tableName, out markAsLoadedStr);

												var newpdts = this.GetDataTableSerializer(reader, tableName, markAsLoadedStr != "DoNotMarkEntityAsLoaded");
												pdss.AddDataTable(newpdts);

												// Returns false when no name set follows, ending the
												// loop after the last table.
												if (!reader.NextResult()) // true if there are more result sets
													break;
											}

											if (pct != null)
												pct.Read();
											pdss.Duration = tm.Duration;

											return pdss;
										}
									}
								} // SqlConnection
							} // try
							catch (Exception ex)
							{
								// Retries at most twice for retryable exceptions, then rethrows
								// with the first failure attached.
								if (retryCnt < MaxRetryCnt && RetryableSqlExceptionMapper.IsRetryableException(ex))
								{
									if (firstException == null)
										firstException = ex;

									implFactory.Trace.TraceError(ex, "Exception when fetching rows. Will retry. :{0}", ex.Message);
									command.Parameters.Clear();
									retryCnt++;
									continue;
								}

								StoreFirstException(ex, firstException);
								implFactory.Trace.TraceError(ex, "FetchRows exception {0}", fetchSpec);
								throw;
							}
						} // SqlCommand
					} // while-true
				}
				finally
				{
					pct?.Dispose();
				}
			} // TM
		}

		/// <summary>
		/// Synchronous counterpart of CountRowsAsync.
		/// </summary>
		public int CountRows(IFetchSpecification fetchSpec, int timeout, IDataStoreContext ctx)
		{
			using (var tm = new TaskManagerUsing(new TaskBase(this.GetType(), "CountRows", ctx, fetchSpec), false))
			{
				PerformanceCommandTrace pct = null;
				try
				{
					SqlImplFactory implFactory = CreateImplFactory(ctx); // Makes a new object, so can't use membervar
					SqlCommandGenerator scg = new SqlCommandGenerator(implFactory, ctx.Database);
					string commandText = scg.GenerateCount(fetchSpec);
					Exception firstException = null;
					int retryCnt = 0;

					while (true)
					{
						using (var command = new SqlCommand())
						{
							if (ServerRuntimeContext.EnableUncommittedReads)
								command.CommandText = $"{uncommittedReadString} {commandText}";
							else
								command.CommandText = commandText;
							SqlImplFactory.SetCommandTimeout(fetchSpec.EntityMap.TableName, command);
							if (timeout != -1)
								command.CommandTimeout = timeout;
							foreach (IDataParameter parm in scg.Parameters)
							{
								command.Parameters.Add(parm);
							}

							if (implFactory.Trace.IsTraceInformationEnabled)
							{
								pct = new PerformanceCommandTrace(implFactory.Trace, "FetchRows", command);
							}

							try
							{
								using (SqlConnection connection = new SqlConnection(GetConnectionString(ctx)))
								{
									command.Connection = connection;
									connection.Open();
									if (pct != null)
										pct.Open();

									// A null or non-Int32 scalar makes this cast throw, and the
									// exception then meets the retry check.
									int retVal = (int)command.ExecuteScalar();
									if (pct != null)
										pct.Execute();
									return retVal;
								} // SqlConnection
							} // try
							catch (Exception ex)
							{
								if (retryCnt < MaxRetryCnt && RetryableSqlExceptionMapper.IsRetryableException(ex))
								{
									if (firstException == null)
										firstException = ex;

									implFactory.Trace.TraceError(ex, "Exception when count rows. Will retry. :{0}", ex.Message);
									// Detaches the shared parameters so the next attempt's new
									// command can take them.
									command.Parameters.Clear();
									retryCnt++;
									continue;
								}

								StoreFirstException(ex, firstException);
								implFactory.Trace.TraceError(ex, "CountRows exception {0}", fetchSpec);
								throw;
							}
						} // SqlCommand
					} // while-true
				}
				finally
				{
					pct?.Dispose();
				}
			} // TM
		}

		/// <summary>
		/// Wraps the FetchRows serializer in a PrmDataStream without a null check.
		/// </summary>
		public IPrmDataStream PDSFetchRows(IFetchSpecification fetchSpec, int timeout, IDataStoreContext ctx)
		{
			var ds = FetchRows(fetchSpec, timeout, ctx);
			return new PrmDataStream(ds);
		}

		/// <summary>
		/// Returns null only when FetchRow returns null; an unmatched key gives an empty serializer
		/// wrapped in a stream.
		/// </summary>
		public IPrmDataStream PDSFetchRow(
			string tableName,
			object[] eMapArgs,
			object[] pkvalues,
			IDataStoreContext ctx
		)
		{
			var prmDataTableSerializer = FetchRow(tableName, eMapArgs, pkvalues, ctx);
			if (prmDataTableSerializer == null)
				return null;

			return new PrmDataStream(prmDataTableSerializer);
		}

		/// <summary>
		/// Synchronous counterpart of FetchRowAsync: it reads at most one row and rejects a second.
		/// </summary>
		public IPrmDataTableSerializer FetchRow(
			string tableName,
			object[] eMapArgs,
			object[] pkvalues,
			IDataStoreContext ctx
		)
		{
			using (var tm = new TaskManagerUsing(new TaskBase(this.GetType(), "FetchRow", ctx, tableName, null), false))
			{
				PerformanceCommandTrace pct = null;
				try
				{
					if ((ctx.AuditMode & AuditModes.Read) == AuditModes.Read)
						HandleAudit(ctx, "userRead", null);

					SqlImplFactory implFactory = CreateImplFactory(ctx); // Makes a new object, so can't use membervar
					SqlCommandGenerator scg = new SqlCommandGenerator(implFactory, ctx.Database);
					IFetchSpecification fetchSpec = Neo.Core.Util.ObjectHelper.CreatePrimaryKeyFetchSpec(tableName, pkvalues, eMapArgs);
					string commandText = scg.GenerateSelect(fetchSpec);
					Exception firstException = null;
					int retryCnt = 0;

					while (true)
					{
						using (var command = new SqlCommand())
						{
							if (ServerRuntimeContext.EnableUncommittedReads)
								command.CommandText = $"{uncommittedReadString} {commandText}";
							else
								command.CommandText = commandText;
							foreach (IDataParameter parm in scg.Parameters)
							{
								command.Parameters.Add(parm);
							}

							// No caller timeout exists here, so only the per-table value applies.
							SqlImplFactory.SetCommandTimeout(tableName, command);

							if (implFactory.Trace.IsTraceInformationEnabled)
							{
								pct = new PerformanceCommandTrace(implFactory.Trace, "FetchRows", command);
							}

							try
							{
								using (SqlConnection connection = new SqlConnection(GetConnectionString(ctx)))
								{
									command.Connection = connection;
									connection.Open();
									if (pct != null)
										pct.Open();

									using (SqlDataReader reader = command.ExecuteReader())
									{
										if (pct != null)
											pct.Execute();

										using (var pdts = new PrmDataTableSerializer(tableName))
										{
											if (reader.Read())
											{
												object[] values = new object[reader.FieldCount];
												reader.GetValues(values);
												pdts.AddRow(values);
											}
											// A second row throws inside the try, so the retry
											// check sees it first.
											if (reader.Read())
												throw new NeoException("Was searching by primary key and only expecting one row, but more than one row was returned.");

											if (pct != null)
												pct.Read();
											pdts.Duration = tm.Duration;
											return pdts;
										}
									}
								} // SqlConnection
							} // try
							catch (Exception ex)
							{
								if (retryCnt < MaxRetryCnt && RetryableSqlExceptionMapper.IsRetryableException(ex))
								{
									if (firstException == null)
										firstException = ex;

									implFactory.Trace.TraceError(ex, "Exception when FetchRow. Will retry {0}:{1}", retryCnt, ex.Message);
									command.Parameters.Clear();
									retryCnt++;
									continue;
								}

								StoreFirstException(ex, firstException);
								implFactory.Trace.TraceError(ex, "FetchRows exception {0}({1})", tableName, NeoTracing.ConvertParametersToString(pkvalues, false, false));
								throw;
							}
						} // SqlCommand
					} // while-true
				}
				finally
				{
					pct?.Dispose();
				}
			} // TM
		}


		/// <summary>
		/// The stream is built from the serializer before the using block disposes it.
		/// </summary>
		public IPrmDataStream PDSFetchStoredProcedure(
			bool useBusinessObjects,
			string storedProcedure,
			object[] args,
			IDataStoreContext ctx,
			int timeout = -1
		)
		{
			using (IPrmDataSetSerializer dataset = FetchStoredProcedure(useBusinessObjects, storedProcedure, args, ctx, timeout))
			{
				return new PrmDataStream(dataset);
			}
		}

		/// <summary>
		/// Synchronous counterpart of FetchStoredProcedureAsync, with the same parameter pairing,
		/// isolation batch and result layouts.
		/// </summary>
		public IPrmDataSetSerializer FetchStoredProcedure(
			bool useBusinessObjects,
			string storedProcedure,
			object[] parameters,
			IDataStoreContext ctx,
			int timeout = -1
		)
		{
			using (TaskManagerUsing tm = new TaskManagerUsing(new TaskBase(this.GetType(), "FetchStoredProcedure", ctx, storedProcedure, null), false))
			{
				PerformanceCommandTrace pct = null;
				try
				{
					if ((ctx.AuditMode & AuditModes.Read) == AuditModes.Read)
						HandleAudit(ctx, "userRead", null);

					SqlImplFactory sqlImplFactory = CreateImplFactory(ctx); // Makes a new object, so can't use membervar
					Exception firstException = null;
					int retryCnt = 0;

					while (true)
					{
						using (SqlCommand command = new SqlCommand())
						{
							command.CommandText = storedProcedure;
							command.CommandType = CommandType.StoredProcedure;
							if (timeout != -1)
								command.CommandTimeout = timeout;

							if (parameters != null)
							{
								// Walks name/value pairs, two entries per binding, so the array
								// must have an even length.
								for (int i = 0; i < parameters.Length; i++)
								{
									var pName = (string)parameters[i++];
									object paramValue = SqlImplFactory.GetParameterValue(parameters[i], null);

									if (paramValue is NeoDate)
									{
										var p = new SqlParameter(pName, paramValue);
										p.SqlDbType = System.Data.SqlDbType.Date;
										command.Parameters.Add(p);
									}
									else
										command.Parameters.AddWithValue(pName, paramValue);
								}
							}

							if (sqlImplFactory.Trace.IsTraceInformationEnabled)
							{
								pct = new PerformanceCommandTrace(sqlImplFactory.Trace, "FetchRows", command);
							}

							try
							{
								using (SqlConnection connection = new SqlConnection(GetConnectionString(ctx)))
								{
									command.Connection = connection;
									connection.Open();
									if (pct != null)
										pct.Open();

									// Runs the isolation statement as a separate batch on this
									// connection before the procedure.
									if (ServerRuntimeContext.EnableUncommittedReads)
									{
										using (var c = new SqlCommand(uncommittedReadString))
										{
											c.Connection = connection;
											c.ExecuteNonQuery();
										}
									}

									using (SqlDataReader reader = command.ExecuteReader())
									{
										if (pct != null)
											pct.Execute();

										using (PrmDataSetSerializer pdss = new PrmDataSetSerializer(useBusinessObjects))
										{
											if (useBusinessObjects)
											{
												while (reader.Read())
												{
													string tableName;
													string markAsLoadedStr;
													Neo.Database.DbDataStore.GetTableName(reader.GetString(0), out tableName, out markAsLoadedStr);

													if (reader.Read())
														throw new NeoException("There should only be one row in the TableName row for " + tableName);

													reader.NextResult();

													var tds = this.GetDataTableSerializer(reader, tableName, markAsLoadedStr != "DoNotMarkEntityAsLoaded");
													pdss.AddDataTable(tds);

													if (!reader.NextResult()) // true if there are more result sets
														break;
												}
											}
											else
											{
												// Plain tables are numbered by result-set position
												// starting at 0.
												int count = 0;
												do
												{
													string tableName = reader.GetSchemaTable().TableName;
													pdss.AddDataTable(this.GetDataTableSerializer(reader, count++));
												} while (reader.NextResult());
											}

											if (pct != null) pct.Read();
											pdss.Duration = tm.Duration;

											return pdss;
										}
									}
								} // SqlConnection
							} // try
							catch (Exception ex)
							{
								// A context with DisableRetry set gets no retries, even for
								// retryable exceptions.
								if (!ctx.DisableRetry && retryCnt < MaxRetryCnt && RetryableSqlExceptionMapper.IsRetryableException(ex))
								{
									if (firstException == null)
										firstException = ex;

									sqlImplFactory.Trace.TraceError(ex, "Exception when FetchDataSetWithTimeout. Will retry. :{0}", ex.Message);
									command.Parameters.Clear();
									retryCnt++;
									continue;
								}

								StoreFirstException(ex, firstException);
								sqlImplFactory.Trace.TraceError(ex, "FetchDataSetWithTimeout exception {0}", storedProcedure);
								// The final error carries the procedure name and parameters in its
								// message, with the original as the inner exception.
								throw new ApplicationException(string.Format("{0} {1}", storedProcedure, NeoTracing.ConvertParametersToString(parameters, true, false)), ex);
							}
						} // using
					}// while
				}
				finally
				{
					pct?.Dispose();
				}
			} // TM
		}


		/// <summary>
		/// Wraps the FetchDataSet result; the stream is built before the serializer is disposed.
		/// </summary>
		public IPrmDataStream PDSFetchDataSet(
			IFetchSpecification fetchSpec,
			int timeout,
			IDataStoreContext ctx
		)
		{
			using (var ds = FetchDataSet(fetchSpec, timeout, ctx))
			{
				return new PrmDataStream(ds);
			}
		}

		/// <summary>
		/// Fetches through SqlDataStore.FetchDataSet rather than building commands here. The result
		/// is converted with DbDataStore.ConvertToBODataSet and serialized, with retries following
		/// the same two-retry rule.
		/// </summary>
		public IPrmDataSetSerializer FetchDataSet(
			IFetchSpecification fetchSpec,
			int timeout,
			IDataStoreContext ctx
		)
		{
			using (var tm = new TaskManagerUsing(new TaskBase(this.GetType(), "FetchDataSet", ctx, fetchSpec), false))
			{
				if ((ctx.AuditMode & AuditModes.Read) == AuditModes.Read)
					HandleAudit(ctx, "userRead", null);

				SqlImplFactory implFactory = CreateImplFactory(ctx); // Makes a new object, so can't use membervar
				// Cached tables are only traced here; nothing in this method reads or fills a
				// cache.
				if (fetchSpec.EntityMap.IsCached != Neo.Framework.EntityMap.CacheType.NoCache && implFactory.Trace.IsTraceInformationEnabled)
					implFactory.Trace.TraceInformation("Cached Table: " + fetchSpec.EntityMap.TableName);

				Exception firstException = null;
				int retryCnt = 0;
				while (true)
				{
					try
					{
						// A new store is created per attempt and no parameter objects are shared,
						// so nothing needs clearing before a retry.
						SqlDataStore sds = Create(ctx);
						using (DataSet ds = sds.FetchDataSet(fetchSpec, timeout))
						{
							string entityClassName;
							DbDataStore.ConvertToBODataSet(ds, null, out entityClassName);
							using (var pdss = new PrmDataSetSerializer(ds))
							{
								pdss.Duration = tm.Duration;
								return pdss;
							}
						}
					}
					catch (Exception ex)
					{
						if (retryCnt < MaxRetryCnt && RetryableSqlExceptionMapper.IsRetryableException(ex))
						{
							if (firstException == null)
								firstException = ex;

							implFactory.Trace.TraceError(ex, "Exception when FetchDataSet. Will retry. :{0}", ex.Message);
							retryCnt++;
							continue;
						}

						StoreFirstException(ex, firstException);
						implFactory.Trace.TraceError(ex, "FetchDatSet exception {0}", fetchSpec);
						throw;
					}
				} // while-true
			} // TM
		}
		#endregion


		#region Commands
		/// <summary>
		/// Synchronous counterpart of ExecuteNonQueryAsync. It sums affected rows over all commands
		/// with one store and no retry, forcing StoredProcedure when raw SQL is off.
		/// </summary>
		public Tuple<int, int> ExecuteNonQuery(
			IDataStoreCommand[] dscs,
			IDataStoreContext ctx
		)
		{
			using (var tm = new TaskManagerUsing(new TaskBase(this.GetType(), "ExecuteNonQuery", ctx, dscs), false))
			{
				int retval = 0;
				SqlDataStore store = Create(ctx);

				foreach (IDataStoreCommand dsc in dscs)
				{
					if (!_allowRawSql)
						dsc.CommandType = CommandType.StoredProcedure;

					retval += store.ExecuteNonQuery(dsc);
				}

				return new Tuple<int, int>(retval, tm.Duration);
			}
		}

		/// <summary>
		/// Synchronous counterpart of ExecuteScalarAsync, forcing StoredProcedure when raw SQL is
		/// off.
		/// </summary>
		public Tuple<object, int> ExecuteScalar(
			IDataStoreCommand dsc,
			IDataStoreContext ctx
		)
		{
			using (var tm = new TaskManagerUsing(new TaskBase(this.GetType(), "ExecuteScalar", ctx, dsc), false))
			{
				var store = Create(ctx);

				if (!_allowRawSql)
					dsc.CommandType = CommandType.StoredProcedure;

				object retval = store.ExecuteScalar(dsc);
				return new Tuple<object, int>(retval, tm.Duration);
			}
		}

		/// <summary>
		/// Passes the command through a new store without touching its CommandType, whatever
		/// _allowRawSql holds, and returns the store's result unchanged.
		/// </summary>
		public object ExecuteWithMessages(
			IDataStoreCommand dsc,
			IDataStoreContext ctx
		)
		{
			using (var tm = new TaskManagerUsing(new TaskBase(this.GetType(), "ExecuteWithMessages", ctx, dsc), false))
			{
				var store = Create(ctx);
				return store.ExecuteWithMessages(dsc);
			}
		}

		/// <summary>
		/// Delegates to the store's VerifyDelete for the given table and key values, inside a task
		/// scope.
		/// </summary>
		public bool VerifyDelete(
			string tableName,
			object[] primaryKeys,
			IDataStoreContext ctx)
		{
			using (var tm = new TaskManagerUsing(new TaskBase(this.GetType(), "VerifyDelete", ctx, tableName, null), false))
			{
				var store = Create(ctx);
				return store.VerifyDelete(tableName, primaryKeys);
			}
		}

		/// <summary>
		/// Delegates to the store's Exists for the given table and key values, inside a task scope.
		/// </summary>
		public bool Exists(
			string tableName,
			object[] primaryKeys,
			IDataStoreContext ctx)
		{
			using (var tm = new TaskManagerUsing(new TaskBase(this.GetType(), "Exists", ctx, tableName, null), false))
			{
				var store = Create(ctx);
				return store.Exists(tableName, primaryKeys);
			}
		}
		#endregion

		/// <summary>
		/// Takes a serialized DataSetSurrogate payload, deserializes and converts it to a DataSet,
		/// and saves it with the default 30-second timeout. The payload length is traced first, so
		/// a null array throws before deserialization.
		/// </summary>
		public Tuple<SyncRowData, DateTime> SaveChangesInDataSet(
			byte[] data,
			IDataStoreCommand[] dscs,
			IDataStoreContext ctx
		)
		{
			var implFactory = CreateImplFactory(ctx);
			if (implFactory.Trace.IsTraceInformationEnabled)
				implFactory.Trace.TraceInformation("SaveChanges started. Payload size " + data.Length.ToString());
			var ds = ((DataSetSurrogate)SerializationLib.Deserialize(data)).ConvertToDataSet();

			return SaveChangesInDataSet(ds, dscs, ctx);
		}
		/// <summary>
		/// Converts the surrogate to a DataSet and saves it with the default timeout of 30.
		/// </summary>
		public Tuple<SyncRowData, DateTime> SaveChangesInDataSet(
			DataSetSurrogate dsSurrogate,
			IDataStoreCommand[] dscs,
			IDataStoreContext ctx
		)
		{
			var ds = dsSurrogate.ConvertToDataSet();
			return SaveChangesInDataSet(ds, dscs, ctx);
		}

		/// <summary>
		/// Loads the serializer into a new DataSet. The save's finally disposes it, and this using
		/// disposes it again on exit.
		/// </summary>
		public Tuple<SyncRowData, DateTime> SaveChangesInDataSet(
			IPrmDataSetSerializer pdss,
			IDataStoreCommand[] dscs,
			IDataStoreContext ctx,
			int timeout
		)
		{
			using (var ds = pdss.LoadIntoNewDataSet())
			{
				return SaveChangesInDataSet(ds, dscs, ctx, timeout);
			}
		}

		/// <summary>
		/// Uses a timeout of 30 when none is given.
		/// </summary>
		public Tuple<SyncRowData, DateTime> SaveChangesInDataSet(
			IPrmDataSetSerializer pdss,
			IDataStoreCommand[] dscs,
			IDataStoreContext ctx
		)
		{
			return SaveChangesInDataSet(pdss, dscs, ctx, 30);
		}

		/// <summary>
		/// The stream's object is cast with as. Anything other than a PrmDataSetSerializer gives
		/// null, and LoadIntoNewDataSet then throws a NullReferenceException. The save uses the
		/// default timeout of 30.
		/// </summary>
		public Tuple<SyncRowData, DateTime> PDSSaveChangesInDataSet(
			IPrmDataStream pdstream,
			IDataStoreCommand[] dscs,
			IDataStoreContext ctx,
			int prmDataStreamSize
		)
		{
			PrmDataSetSerializer pdss = pdstream.GetObject() as PrmDataSetSerializer;
			using (pdss)
			{
				using (DataSet dataset = pdss.LoadIntoNewDataSet())
				{
					return SaveChangesInDataSet(dataset, dscs, ctx);
				}
			}
		}

		/// <summary>
		/// Async counterpart of PDSSaveChangesInDataSet; it passes the timeout of 30 explicitly.
		/// </summary>
		public async Task<Tuple<SyncRowData, DateTime>> PDSSaveChangesInDataSetAsync(
			IPrmDataStream pdstream,
			IDataStoreCommand[] dscs,
			IDataStoreContext ctx,
			int prmDataStreamSize
		)
		{
			PrmDataSetSerializer pdss = pdstream.GetObject() as PrmDataSetSerializer;
			using (pdss)
			{
				using (DataSet dataset = pdss.LoadIntoNewDataSet())
				{
					return await SaveChangesInDataSetAsync(dataset, dscs, ctx, 30);
				}
			}
		}

		/// <summary>
		/// Loads the serializer into a new DataSet and saves it asynchronously with the given
		/// timeout.
		/// </summary>
		public async Task<Tuple<SyncRowData, DateTime>> SaveChangesInDataSetAsync(
			IPrmDataSetSerializer pdss,
			IDataStoreCommand[] dscs,
			IDataStoreContext ctx,
			int timeout
		)
		{
			using (var ds = pdss.LoadIntoNewDataSet())
			{
				return await SaveChangesInDataSetAsync(ds, dscs, ctx, timeout);
			}
		}

		/// <summary>
		/// Save changes in a dataset
		/// </summary>
		public Tuple<SyncRowData, DateTime> SaveChangesInDataSet(
			DataSet dataset,
			IDataStoreCommand[] dscs,
			IDataStoreContext ctx
		)
		{
			return SaveChangesInDataSet(dataset, dscs, ctx, 30);
		}

		/// <summary>
		/// Saves the data set through a new SqlDataStore. An error with HasErrors counts as a
		/// conflict and gets one immediate resave after row errors are cleared; other retryable
		/// save errors are retried up to twice. It then audits and returns the sync data with a UTC
		/// timestamp. The data set is disposed in the finally on every path, so callers must not
		/// use it afterwards.
		/// </summary>
		public Tuple<SyncRowData, DateTime> SaveChangesInDataSet(
			DataSet dataset,
			IDataStoreCommand[] dscs,
			IDataStoreContext ctx,
			int timeout
		)
		{
			using (var tm = new TaskManagerUsing(new TaskBase(this.GetType(), "SaveChangesInDataSet", ctx, dataset), false))
			{
				PerformanceTrace pt = null;

				try
				{
					SqlImplFactory implFactory = CreateImplFactory(ctx); // Makes a new object, so can't use membervar
					if (implFactory.Trace.IsTraceInformationEnabled)
						pt = new PerformanceTrace(implFactory.Trace, "SaveChangesInDataSet");

					SqlDataStore sds = null;
					SyncRowData syncRowData;
					Exception firstException = null;
					int retryCnt = 0;

					while (true)
					{
						try
						{
							sds = Create(ctx);
							syncRowData = sds.SaveChanges(
											dataset,
											dscs,
											null,
											timeout,
											true);
							if (pt != null)
								pt.AddSample("SaveChanges");
							break;
						}
						catch (DataStoreSaveException dsseException)
						{
							// HasErrors marks a conflict. This branch ignores retryCnt and makes
							// exactly one more save attempt.
							if (dsseException.HasErrors)
							{
								if (implFactory.Trace.IsTraceInformationEnabled)
									implFactory.Trace.TraceInformation("Got update/delete data conflict when saving to DB.");

								// A failure while writing the conflict audit is only traced, so it
								// cannot prevent the resave.
								try
								{
									HandleAudit(ctx, "conflict", dataset);
								}
								catch (Exception auditException)
								{
									if (implFactory.Trace.IsTraceInformationEnabled)
										implFactory.Trace.TraceError(auditException, "Exception when writing conflict audit record.");
								}

								// retry
								sds = Create(ctx);
								// Clears the row errors left by the failed save before the resave.
								ClearErrors(dataset);

								try
								{
									syncRowData = sds.SaveChanges(
												  dataset,
												  dscs,
												  null,
												  timeout,
												  true);
								}
								catch (DataStoreSaveException ex)
								{
									// A second save failure is wrapped with the first conflict
									// exception as its inner exception, keeping both. Any other
									// exception becomes an ApplicationException.
									throw new DataStoreSaveException(ex.Message, ex.Errors, dsseException);
								}
								catch (Exception ex)
								{
									throw new ApplicationException("SaveChangesInDataSet Error 2: " + ex.Message, dsseException);
								}
								break;
							}
							else if (retryCnt < MaxRetryCnt && RetryableSqlExceptionMapper.IsRetryableException(dsseException))
							{
								if (firstException == null)
									firstException = dsseException;

								implFactory.Trace.TraceError(dsseException, "Exception when SAveChangesInDataSet. Will retry. :{0}", dsseException.Message);
							}
							else
							{
								StoreFirstException(dsseException, firstException);
								implFactory.Trace.TraceError(dsseException, "SaveChangesInDataSet exception");
								throw;
							}
						}
						// Reached only after a retryable failure: success and the conflict path
						// break, and the else rethrows.
						retryCnt++;
					} // while true

					// The user audit runs only after a successful save of a data set with at least
					// one table. A failed save writes only the conflict audit.
					if (dataset.Tables.Count > 0)
						HandleAudit(ctx, "user", dataset);
					syncRowData.Duration = tm.Duration;
					return new Tuple<SyncRowData, DateTime>(
						syncRowData, 
						DateTime.Now.ToUniversalTime());
				}
				finally
				{
					pt?.Dispose();
					// Disposes the caller's data set whether the save succeeded or threw.
					dataset.Dispose();
				}
			} // tm
		}

		/// <summary>
		/// Async counterpart of the save. The first attempt and the retryable retries call the
		/// synchronous SaveChanges; only the conflict resave awaits SaveChangesAsync.
		/// </summary>
		public async Task<Tuple<SyncRowData, DateTime>> SaveChangesInDataSetAsync(
			DataSet dataset,
			IDataStoreCommand[] dscs,
			IDataStoreContext ctx,
			int timeout
		)
		{
			using (var tm = new TaskManagerUsing(new TaskBase(this.GetType(), "SaveChangesInDataSet", ctx, dataset), false))
			{
				PerformanceTrace pt = null;

				try
				{
					SqlImplFactory implFactory = CreateImplFactory(ctx); // Makes a new object, so can't use membervar
					if (implFactory.Trace.IsTraceInformationEnabled)
						pt = new PerformanceTrace(implFactory.Trace, "SaveChangesInDataSet");

					SqlDataStore sds = null;
					SyncRowData syncRowData;
					Exception firstException = null;
					int retryCnt = 0;

					while (true)
					{
						try
						{
							sds = Create(ctx);
							syncRowData = sds.SaveChanges(
											dataset,
											dscs,
											null,
											timeout,
											true);
							if (pt != null)
								pt.AddSample("SaveChanges");
							break;
						}
						catch (DataStoreSaveException dsseException)
						{
							if (dsseException.HasErrors)
							{
								if (implFactory.Trace.IsTraceInformationEnabled)
									implFactory.Trace.TraceInformation("Got update/delete data conflict when saving to DB.");

								try
								{
									HandleAudit(ctx, "conflict", dataset);
								}
								catch (Exception auditException)
								{
									// The audit error is traced only when information tracing is
									// on, and the resave proceeds either way.
									if (implFactory.Trace.IsTraceInformationEnabled)
										implFactory.Trace.TraceError(auditException, "Exception when writing conflict audit record.");
								}

								// retry
								sds = Create(ctx);
								ClearErrors(dataset);

								try
								{
									syncRowData = await sds.SaveChangesAsync(
												  dataset,
												  dscs,
												  null,
												  timeout,
												  true);
								}
								catch (DataStoreSaveException ex)
								{
									throw new DataStoreSaveException(ex.Message, ex.Errors, dsseException);
								}
								catch (Exception ex)
								{
									throw new ApplicationException("SaveChangesInDataSet Error 2: " + ex.Message, dsseException);
								}
								break;
							}
							else if (retryCnt < MaxRetryCnt && RetryableSqlExceptionMapper.IsRetryableException(dsseException))
							{
								if (firstException == null)
									firstException = dsseException;
								
								implFactory.Trace.TraceError(dsseException, "Exception when SAveChangesInDataSet. Will retry. :{0}", dsseException.Message);
							}
							else 
							{
								StoreFirstException(dsseException, firstException);
								implFactory.Trace.TraceError(dsseException, "SaveChangesInDataSet exception");
								throw;
							}
						}
						// Counts a retryable failure before the next pass of the loop.
						retryCnt++;
					} // while true

					if (dataset.Tables.Count > 0)
						HandleAudit(ctx, "user", dataset);
					syncRowData.Duration = tm.Duration;
					return new Tuple<SyncRowData, DateTime>(
						syncRowData,
						DateTime.Now.ToUniversalTime());
				}
				finally
				{
					pt?.Dispose();
					dataset.Dispose();
				}
			} // tm
		}

		/// <summary>
		/// Builds a pivot query for a table with a single-column key from a schema-only data set,
		/// runs it as a scalar and returns the result as a string.
		/// </summary>
		public string FetchPivotDataSet(
			IFetchSpecification fetchSpec,
			string pivotColumn,
			string[] pivotValues,
			IDataStoreContext ctx)
		{
			IDbCommandBuilder cmdBuilder;
			using (DataSet ds = new DataSet())
			{
				// The data set holds only the mapping schema, with no rows and constraints off; it
				// serves only to give the command builder a DataTable.
				ds.EnforceConstraints = false;
				fetchSpec.EntityMap.UpdateSchemaInDataSet(ds, SchemaUpdate.MappingSchema);
				DataTable table = ds.Tables[fetchSpec.EntityMap.TableName];
				// A primary key with any column count other than one throws before a command is
				// built; a two-column key fails here.
				if (fetchSpec.EntityMap.PrimaryKeyColumns.Length != 1)
					throw new Exception("The table " + fetchSpec.EntityMap.TableName + " must have a single column primary key");

				SqlImplFactory sqlImplFactory = CreateImplFactory(ctx);
				cmdBuilder = sqlImplFactory.CreateCommandBuilder(table);
				cmdBuilder.WritePivot(fetchSpec, pivotColumn, pivotValues);
			}

			// The builder outlives the data set. Its command text and parameters go through
			// ExecuteScalar, which forces StoredProcedure when _allowRawSql is false.
			var commandResultTuple = ExecuteScalar(new DataStoreCommand(cmdBuilder.Command, cmdBuilder.Parameters), ctx);

			// A non-string scalar makes this cast throw InvalidCastException; a null result
			// returns null.
			return (string)commandResultTuple.Item1;
		}

		/// <summary>
		/// Receipt of this message is the client's responsibility. This function is
		/// to allow an admin auditor to determine the round-trip transmission speed
		/// of a WCF command call
		/// </summary>
		/// <param name="sendDateTime">The send time</param>
		/// <returns>Tuple consisting of the received timestamp and the difference in ms</returns>
		public Tuple<DateTime, double> SendReceiveTest(DateTime sendDateTime)
		{
			// The sender's value is compared with this machine's local clock, so any clock
			// difference between the machines goes straight into the result, which can be
			// negative. For example, sent at 10:00:00.000 and read at 10:00:00.250 gives 250.
			TimeSpan ts = DateTime.Now.Subtract(sendDateTime);
			double diffInMilliseconds = ts.TotalMilliseconds;

			// DateTime.Now is read a second time here, so the returned timestamp can be slightly
			// later than the one used for the difference.
			return new Tuple<DateTime, double>(DateTime.Now, diffInMilliseconds);
		}
	}
}
