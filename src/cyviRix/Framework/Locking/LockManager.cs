/*
 * Serves lock requests on objects identified by GUIDs by passing each one to a single stored
 * procedure named LockManager, with the operation chosen by an @enumAction value: islocked, lock,
 * unlock, unlockinst, deleteinst or newresolved. Each call opens its own connection to the server
 * and database named by the caller's IDBContext, fills a DataSet, and reads the first row of the
 * first table back into a new LockInfo or a boolean. The helper supplies the caller's user and
 * host names for logging and for the stored lock row, and the constructor calls its
 * VerifyAuthenticated before doing anything else. Failures are handled differently by method:
 * IsLocked rethrows SQL errors, Lock turns them into an unlocked LockInfo, and the other methods
 * log any exception and return false.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.ServiceModel;
using cyviRix.Framework.Context;
using cyviRix.Framework.DB;
using cyviRix.Framework.Interfaces;
using cyviRix.Framework.NeoWrapper;
using cyviRix.Framework.Util;
using log4net;

namespace cyviRix.Framework.Locking
{
	/// <summary>
	/// This class manages locks for cyviRix
	/// </summary>
	[ServiceBehavior(InstanceContextMode=InstanceContextMode.Single, AddressFilterMode=AddressFilterMode.Any)]
	public class LockManager: ILockManager
	{
		/// <summary>
		/// Set once in the constructor and read by every method for the caller's user and host
		/// names.
		/// </summary>
		readonly ILockManagerHelper _lockManagerHelper;

		[NonSerialized]
		protected readonly ILog logger;

		/// <summary>
		/// The default wiring uses the security-manager helper, so the caller's session decides the
		/// names written to logs and to lock rows.
		/// </summary>
		public LockManager()
			: this(new SecurityManagerLockManagerHelper())
		{ }

		public LockManager(ILockManagerHelper lockManagerHelper)
		{
			// Checked first because the helper is used right away for authentication and logging.
			if (lockManagerHelper == null) throw new ArgumentNullException("lockManagerHelper");

			logger = Logging.MyLogger;
			_lockManagerHelper = lockManagerHelper;
			
			// With InstanceContextMode.Single the service uses one instance for all calls, so this
			// check runs when that instance is created rather than on each request.
			_lockManagerHelper.VerifyAuthenticated();

			if (logger.IsDebugEnabled) 
				logger.Debug(string.Format("New LockManager caller {0}.", _lockManagerHelper.UserName));
		}

		/// <summary>
		/// Have ObjectUid, LockInstance, LockType GUID, Host Name, Last read date in lockInfo object
		/// </summary>
		ILockInfo ILockManager.IsLocked(ILockInfo lockInfo, IDBContext dbContext)
		{
			try
			{
				// The connection and every ADO.NET object sit in using blocks, so they are
				// released on the early return and on the rethrow as well.
				using (SqlConnection connLockManager = SqlLib.GetConnection(dbContext.Server, dbContext.Database, "LockManager"))
				{
					using (SqlCommand cmdLockManager = new SqlCommand("LockManager", connLockManager))				
					{
						cmdLockManager.CommandType = CommandType.StoredProcedure;
						cmdLockManager.Parameters.Add("@enumAction", SqlDbType.VarChar).Value = "islocked";
						cmdLockManager.Parameters.Add("@oidToLock", SqlDbType.UniqueIdentifier).Value = lockInfo.OidToLock;
						// A null lock type is sent as the text of LockType.Undefined, so the
						// procedure always receives a value.
						cmdLockManager.Parameters.Add("@lockType", SqlDbType.VarChar).Value = (lockInfo.LockType ??  LockType.Undefined).ToString();

						using (SqlDataAdapter daLockManager = new SqlDataAdapter(cmdLockManager))
						{
							using (DataSet ds = new PrmDataSet())
							{
								daLockManager.Fill(ds);

								// No result set or no row means the object is not locked; the
								// answer echoes the request's owner, instance and type with this
								// caller's host, a null read date and the locked flag false.
								if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
								{
									if (logger.IsDebugEnabled)
										logger.Debug(string.Format("Object {0} is not locked - caller {1}", lockInfo.OidToLock, _lockManagerHelper.UserName));

									return new LockInfo(lockInfo.OidToLock, lockInfo.LockBy, lockInfo.LockInstance, _lockManagerHelper.HostName, lockInfo.LockType, null, false, null, false, false);
								}

								// The columns are read by position: 0 owner, 1 instance, 2 host, 3
								// last read date, 4 lock type; only the owner and the read date
								// are checked for DBNull, the others are cast directly, so the
								// procedure must return them non-null.
								var lockBy = Guid.Empty;

								if (!(ds.Tables[0].Rows[0][0] is DBNull))
									lockBy = (Guid) ds.Tables[0].Rows[0][0];

								Guid lockInstance = (Guid) ds.Tables[0].Rows[0][1];

								string hostName = (string) ds.Tables[0].Rows[0][2];

								DateTime? lastReadDate = null;

								if (!(ds.Tables[0].Rows[0][3] is DBNull))
									lastReadDate = (DateTime) ds.Tables[0].Rows[0][3];

								// Rebuilt from the stored text, so the returned type is the one
								// recorded on the lock row.
								var lockType = new LockType((string) ds.Tables[0].Rows[0][4]);

								if (logger.IsDebugEnabled)
									logger.Debug(string.Format("Object {0} is locked by {1} - caller {2}", lockInfo.OidToLock, lockBy, _lockManagerHelper.UserName));

								// The locked flag is true here; both returns of this method pass
								// false for the refresh and group flags.
								return new LockInfo(lockInfo.OidToLock, lockBy, lockInstance, hostName, lockType, lastReadDate, true, null, false, false);
							}
						}
					}
				}
			}
			catch (SqlException ex)
			{
				Util.Logging.LogException(logger, "LockManager - IsLocked exception - caller: " + _lockManagerHelper.UserName, ex);
				// Logged with the caller's name and rethrown unchanged so the original stack is
				// kept; only SqlException is caught, so other exceptions pass through unlogged.
				throw;
			}
		}

        /// <summary>
        /// Have ObjectUid, LockInstance, LockType GUID, Host Name, Last read date in lockInfo object
        /// </summary>
        ILockInfo ILockManager.Lock(ILockInfo lockInfo, IDBContext dbContext)
        {
            try
            {

                using (SqlConnection connLockManager = SqlLib.GetConnection(dbContext.Server, dbContext.Database, "LockManager"))
                {
                    using (SqlCommand cmdLockManager = new SqlCommand("LockManager", connLockManager))
                    {
                        cmdLockManager.CommandType = CommandType.StoredProcedure;
                        cmdLockManager.Parameters.Add("@enumAction", SqlDbType.VarChar).Value = "lock";
                        cmdLockManager.Parameters.Add("@oidToLock", SqlDbType.UniqueIdentifier).Value = lockInfo.OidToLock;
                        cmdLockManager.Parameters.Add("@instance", SqlDbType.UniqueIdentifier).Value = lockInfo.LockInstance;
                        cmdLockManager.Parameters.Add("@lockBy", SqlDbType.UniqueIdentifier).Value = lockInfo.LockBy;
                        cmdLockManager.Parameters.Add("@lockType", SqlDbType.VarChar).Value = (lockInfo.LockType ?? LockType.Undefined).ToString();
                        var hostName = _lockManagerHelper.HostName;
                        cmdLockManager.Parameters.Add("@hostName", SqlDbType.VarChar).Value = hostName;
                        // A missing or MinValue read date is left out, so the procedure gets no
                        // @lastReadDate parameter at all; a real date is sent as UTC, e.g. local
                        // 10:00 at UTC+2 goes as 08:00.
                        if (lockInfo.LastReadDate.HasValue && 
                            lockInfo.LastReadDate.Value != DateTime.MinValue)
                            cmdLockManager.Parameters.Add("@lastReadDate", SqlDbType.DateTime).Value = lockInfo.LastReadDate.Value.ToUniversalTime();

                        using (SqlDataAdapter daLockManager = new SqlDataAdapter(cmdLockManager))
                        {
                            using (DataSet ds = new PrmDataSet())
                            {
                                daLockManager.Fill(ds);

                                // An empty response means the lock was taken: the result echoes
                                // the request with this host, the current local time as read date
                                // and the locked flag true.
                                if (ds.Tables.Count == 0)
                                {
                                    if (logger.IsDebugEnabled)
                                        logger.Debug(string.Format("Object {0} locked by {1} - caller {2}", lockInfo.OidToLock, lockInfo.LockBy, _lockManagerHelper.UserName));

                                    return new LockInfo(lockInfo.OidToLock, lockInfo.LockBy, lockInfo.LockInstance, hostName, lockInfo.LockType, DateTime.Now, true, null, false, false);
                                }

                                // Any result set means the lock was refused; the fields start
                                // empty so DBNull columns come out as Guid.Empty, an empty host or
                                // a null date, and at least one row is required because Rows[0] is
                                // read without a count check.
                                var lockBy = Guid.Empty;
                                Guid lockInstance = Guid.Empty;
                                bool refreshNeeded = false;
                                // Cleared so a refused lock reports the holder's host from the
                                // row, not this caller's.
                                hostName = "";

                                if (!(ds.Tables[0].Rows[0][0] is DBNull))
                                    lockBy = (Guid)ds.Tables[0].Rows[0][0];

                                if (!(ds.Tables[0].Rows[0][1] is DBNull))
                                    lockInstance = (Guid)ds.Tables[0].Rows[0][1];

                                if (!(ds.Tables[0].Rows[0][2] is DBNull))
                                    hostName = (string)ds.Tables[0].Rows[0][2];

                                DateTime? lastReadDate = null;

                                if (!(ds.Tables[0].Rows[0][3] is DBNull))
                                    lastReadDate = (DateTime)ds.Tables[0].Rows[0][3];

                                // Column 5 is an int; any nonzero value, e.g. 1, sets
                                // refreshNeeded and switches the debug message to the refresh
                                // case.
                                if (!(ds.Tables[0].Rows[0][5] is DBNull))
                                    refreshNeeded = (int)ds.Tables[0].Rows[0][5] != 0;

                                if (logger.IsDebugEnabled)
                                    if (refreshNeeded)
                                        logger.Debug(string.Format("Lock failed. Refresh needed on ObjectUid={0}", lockInfo.OidToLock));
                                    else
                                        logger.Debug(string.Format("Object {0} is already locked by {1}  - caller {2}", lockInfo.OidToLock, lockInfo.LockBy, _lockManagerHelper.UserName));

                                // Reports the holder read from the row but the request's own lock
                                // type and group flag, with the locked flag false.
                                return new LockInfo(lockInfo.OidToLock, lockBy, lockInstance, hostName, lockInfo.LockType, lastReadDate, false, null, refreshNeeded, lockInfo.IsGroup);
                            }
                        }
                    }
                }
            }
            catch (SqlException ex)
            {
                Util.Logging.LogException(logger, "LockManager - Lock exception - caller: " + _lockManagerHelper.UserName, ex);
                // SQL errors are logged and not rethrown; the caller gets a result with the locked
                // flag false, an empty instance and this host.
                return new LockInfo(lockInfo.OidToLock, lockInfo.LockBy, Guid.Empty, _lockManagerHelper.HostName, lockInfo.LockType, null, false, null, false, false);
            }
        }

		/// <summary>
		/// Have ObjectUid, LockInstance, LockType GUID, ido in lockInfo object
		/// </summary>
		bool ILockManager.Unlock(ILockInfo lockInfo, IDBContext dbContext)
		{
			// Stays false unless the procedure returns a non-null first column, so an empty answer
			// reads as not unlocked.
			bool ret = false;

			try
			{
				using (SqlConnection connLockManager = SqlLib.GetConnection(dbContext.Server, dbContext.Database, "LockManager"))
				{
					using (SqlCommand cmdLockManager = new SqlCommand("LockManager", connLockManager))
					{
						cmdLockManager.CommandType = CommandType.StoredProcedure;
						cmdLockManager.Parameters.Add("@instance", SqlDbType.UniqueIdentifier).Value = lockInfo.LockInstance;

						// A group lock is released by instance: unlockinst sends only the instance
						// as a real key, with empty GUIDs and an empty type in the other
						// parameters.
						if (lockInfo.IsGroup)
						{
							cmdLockManager.Parameters.Add("@enumAction", SqlDbType.VarChar).Value = "unlockinst";
							cmdLockManager.Parameters.Add("@oidToLock", SqlDbType.UniqueIdentifier).Value = Guid.Empty;
							cmdLockManager.Parameters.Add("@lockBy", SqlDbType.UniqueIdentifier).Value = Guid.Empty;
							cmdLockManager.Parameters.Add("@lockType", SqlDbType.VarChar).Value = "";
						}
						else
						{
							cmdLockManager.Parameters.Add("@enumAction", SqlDbType.VarChar).Value = "unlock";
							cmdLockManager.Parameters.Add("@oidToLock", SqlDbType.UniqueIdentifier).Value = lockInfo.OidToLock;
							cmdLockManager.Parameters.Add("@lockBy", SqlDbType.UniqueIdentifier).Value = lockInfo.LockBy;
							// Unlike Lock, a null type is sent here as an empty string, not as
							// Undefined.
							cmdLockManager.Parameters.Add("@lockType", SqlDbType.VarChar).Value = lockInfo.LockType != null ? lockInfo.LockType.ToString() : "";
						}

						using (SqlDataAdapter daLockManager = new SqlDataAdapter(cmdLockManager))
						{
							using (DataSet ds = new PrmDataSet())
							{
								daLockManager.Fill(ds);
								if(ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
								{
									// The first column is cast to bool, so the procedure must
									// return a bit there.
									if (!(ds.Tables[0].Rows[0][0] is DBNull))
										ret = (bool)ds.Tables[0].Rows[0][0];
		
									if (logger.IsDebugEnabled)
										logger.Debug(string.Format("LockManager - Object {0} unlocked by {1}  - caller {2}", lockInfo.OidToLock, lockInfo.LockBy, _lockManagerHelper.UserName));
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
                // Any exception, SQL or not, is logged and swallowed; the method then returns ret,
                // which is still false unless the exception came after the result was read.
                Util.Logging.LogException(logger, "LockManager - Unlock  exception - caller: " + _lockManagerHelper.UserName, ex);
			}

			return ret;
		}

		bool ILockManager.DeleteLock(ILockInfo lockInfo, IDBContext dbContext)
		{
			var ret = false;

			try
			{
				using (SqlConnection connLockManager = SqlLib.GetConnection(dbContext.Server, dbContext.Database, "LockManager"))
				{
					using (SqlCommand cmdLockManager = new SqlCommand("LockManager", connLockManager))
					{
						cmdLockManager.CommandType = CommandType.StoredProcedure;
						// Only the object and the instance are passed; owner and type are not sent
						// for this action.
						cmdLockManager.Parameters.Add("@enumAction", SqlDbType.VarChar).Value = "deleteinst";
						cmdLockManager.Parameters.Add("@oidToLock", SqlDbType.UniqueIdentifier).Value = lockInfo.OidToLock;
						cmdLockManager.Parameters.Add("@instance", SqlDbType.UniqueIdentifier).Value = lockInfo.LockInstance;

						using (SqlDataAdapter daLockManager = new SqlDataAdapter(cmdLockManager))
						{
							using (DataSet ds = new PrmDataSet())
							{
								daLockManager.Fill(ds);
								// Read the same way as in Unlock: a non-null first column cast to
								// bool, otherwise false.
								if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
								{
									if (!(ds.Tables[0].Rows[0][0] is DBNull))
										ret = (bool)ds.Tables[0].Rows[0][0];

									if (logger.IsDebugEnabled)
										logger.Debug(string.Format("LockManager - Object {0} locks deleted by {1}  - caller {2}", lockInfo.OidToLock, lockInfo.LockBy, _lockManagerHelper.UserName));
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
                Util.Logging.LogException(logger, "LockManager - Unlock  exception - caller: " + _lockManagerHelper.UserName, ex);
			}

			return ret;

		}

		bool ILockManager.CreateResolvedLock(ILockInfo lockInfo, IDBContext dbContext)
		{
			try
			{
				using (SqlConnection connLockManager = SqlLib.GetConnection(dbContext.Server, dbContext.Database, "LockManager"))
				{
					using (SqlCommand cmdLockManager = new SqlCommand("LockManager", connLockManager))
					{
						cmdLockManager.CommandType = CommandType.StoredProcedure;
						// Sends the same parameters as Lock, including the UTC read-date rule,
						// under the newresolved action.
						cmdLockManager.Parameters.Add("@enumAction", SqlDbType.VarChar).Value = "newresolved";
						cmdLockManager.Parameters.Add("@oidToLock", SqlDbType.UniqueIdentifier).Value = lockInfo.OidToLock;
						cmdLockManager.Parameters.Add("@instance", SqlDbType.UniqueIdentifier).Value = lockInfo.LockInstance;
						cmdLockManager.Parameters.Add("@lockBy", SqlDbType.UniqueIdentifier).Value = lockInfo.LockBy;
						cmdLockManager.Parameters.Add("@lockType", SqlDbType.VarChar).Value = (lockInfo.LockType ?? LockType.Undefined).ToString();
						var hostName = _lockManagerHelper.HostName;
						cmdLockManager.Parameters.Add("@hostName", SqlDbType.VarChar).Value = hostName;
						if (lockInfo.LastReadDate.HasValue && lockInfo.LastReadDate.Value != DateTime.MinValue)
							cmdLockManager.Parameters.Add("@lastReadDate", SqlDbType.DateTime).Value = lockInfo.LastReadDate.Value.ToUniversalTime();

						using (SqlDataAdapter daLockManager = new SqlDataAdapter(cmdLockManager))
						{
							using (DataSet ds = new PrmDataSet())
							{
								daLockManager.Fill(ds);
							    // Any outcome of Fill, even no result set, counts as success; only
							    // a thrown exception yields false.
							    return true;
                            }
						}
					}
				}
			}
			catch (Exception ex)
			{
                Util.Logging.LogException(logger, "LockManager - Unlock  exception - caller: " + _lockManagerHelper.UserName, ex);
                return false;
			}
		}
	}
}
