/*
 * Takes, checks and releases a lock on an object id through a lock manager: the in-process
 * LockManager when a server runtime context existed at construction, otherwise a
 * WCFConnectionCache call to the server URI. A granted lock is kept in lockInfo and a 45-second
 * timer sends it back to the manager as a renewal. The timer's Elapsed handler runs on a pool
 * thread, so it and Unlock touch lockInfo only inside lockSync. Renewal ends when the owner
 * control is disposed or loses its handle, which triggers Dispose; Dispose unlocks, tears the
 * timer down and drops the client.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using cyviRix.Framework.Context;
using cyviRix.Framework.Interfaces;
using cyviRix.Framework.Net;
using cyviRix.Framework.Util;
using log4net;

namespace cyviRix.Framework.Locking
{
	/// <summary>
	/// Client side locking object used for clientside activities.
	/// Calls LockManager.cs WCF service for lock/unlock requests.
	/// </summary>
	public class ClientLock : IDisposable
	{
		#region Fields (7)

		private readonly ILog logger = Logging.MyLogger;
		protected System.Timers.Timer RenewLockTimer;
		/// <summary>
		/// Set only by InitClient; once cleared after a renewal exception, every later call goes
		/// through the WCF path.
		/// </summary>
		private ILockManager _client;
		/// <summary>
		/// Read only to detect that the owning control is gone; Dispose sets it to null so later
		/// ticks skip the check.
		/// </summary>
		private Control owner = null;
		private readonly object lockSync = new object();

		protected ILockInfo lockInfo = null;
		protected IPRMServerPairContext ctx = null;
		protected IDBContext dbContext = null;

		#endregion Fields

		#region Constructors (1)

		internal ClientLock(IPRMServerPairContext ctx, Control owner)
		{
			this.ctx = ctx;
			this.owner = owner;
			// Built once from the server pair's PRM database and passed with every lock, unlock
			// and query call.
			this.dbContext = new DBContext(ctx.Server.PrmDatabase.Server, ctx.Server.PrmDatabase.Database);

			InitClient(ctx);
		}

		#endregion Constructors

		#region Properties (1)

		public ILockInfo LockInfo
		{
			get { return this.lockInfo; }
		}

		#endregion Properties

		#region Methods (7)

		internal ILockInfo Lock(Guid oidToLock, Guid lockBy, Guid lockInstance, LockType lockType)
		{
			// An empty requester id is replaced with the current user before the request is built.
			if (lockBy == Guid.Empty)
				lockBy = ServerRuntimeContext.CurrentUser;

			ILockInfo li = new LockInfo(oidToLock, lockBy, lockInstance, lockType);
			if (_client != null)
				li = _client.Lock(li, dbContext);
			else
				li = WCFConnectionCache.Invoke<ILockManager, ILockInfo>(service => service.Lock(li, dbContext), ctx.Server.GetURI);

			// Only a granted lock is stored and renewed, but the manager's reply is returned
			// either way so callers can read ValidLock and the holder.
			if (li.ValidLock)
			{
				lockInfo = li;

				// set up renewal timer
				RenewLockTimer = new System.Timers.Timer(45 * 1000);
				RenewLockTimer.Elapsed += new System.Timers.ElapsedEventHandler(RenewLockTimer_Elapsed);
				RenewLockTimer.Enabled = true;
			}

			return li;
		}

		public void Unlock()
		{
			// Disabling first stops further ticks, and lockSync keeps a tick that is already
			// running from overlapping the release.
			if (RenewLockTimer != null)
				RenewLockTimer.Enabled = false;

			lock (lockSync)
			if (lockInfo != null)
			{
				if (_client != null)
					_client.Unlock(lockInfo, dbContext);
				else
					WCFConnectionCache.Invoke<ILockManager, bool>(service => service.Unlock(lockInfo, dbContext), ctx.Server.GetURI);
				// Clearing lockInfo makes any pending renewal tick return early.
				lockInfo = null;
			}
		}

		internal ILockInfo IsLocked(Guid oidToLock)
		{
			// Only the object id is set, and the manager's reply describes the current holder.
			ILockInfo li = new LockInfo(oidToLock);
			if (_client != null)
				li = _client.IsLocked(li, dbContext);
			else
				li = WCFConnectionCache.Invoke<ILockManager, ILockInfo>(service => service.IsLocked(li, dbContext), ctx.Server.GetURI);

			return li;
		}

		private void RenewLockTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			// clean up if the owner is destroyed
			if (owner != null)
			{
				// Dispose calls Unlock, which takes lockSync, so this check must stay outside the
				// lock block below.
				if (!owner.IsHandleCreated || owner.IsDisposed)
				{
					Dispose();
					return;
				}
			}

			lock (lockSync)
			try
			{
				// Avoids cross-thread processing
				if (lockInfo == null)
					return;

				// Saved for the log message, since lockInfo is overwritten by the reply.
				Guid previousLockBy = lockInfo.LockBy;

				if (_client != null)
					lockInfo = _client.Lock(lockInfo, dbContext);
				else
					lockInfo = WCFConnectionCache.Invoke<ILockManager, ILockInfo>(service => service.Lock(lockInfo, dbContext), ctx.Server.GetURI);


				// Check if we still have the lock
				if (lockInfo.ValidLock)
				{
					return;
				}

				// The timer keeps running after a failed renewal, and the invalid reply is
				// resubmitted on the next tick.
				Logging.LogError(logger, "Error in Locking.TimerEventProcessor.  Relock failed.\nLock was owned by: " + previousLockBy.ToString() + " now owned by: " + lockInfo.LockBy.ToString() + "\nAny save conflicts will be noted in the Audit log.");
			}
			catch (Exception ex)
			{
				// Any failure drops the in-process client, so later calls use the WCF connection
				// cache.
				_client = null;
				Logging.LogException("LockManager::RenewLockTimer_Elapsed", ex);
			}
		}

		private void InitClient(IPRMServerPairContext ctx)
		{
			if (ServerRuntimeContext.CurrentRuntimeContext != null && _client == null)
				_client = new LockManager();
		}

		public void Dispose()
		{
			// quit wasting time & resources if our owner is destroyed
			owner = null;

			Unlock();

			if (RenewLockTimer != null)
			{
				RenewLockTimer.Enabled = false;
				RenewLockTimer.Elapsed -= new System.Timers.ElapsedEventHandler(RenewLockTimer_Elapsed);
				RenewLockTimer.Dispose();
				RenewLockTimer = null;
			}

			ResetClient();
		}

		public void ResetClient()
		{
			try
			{
				if (_client != null)
				{
					_client = null;
				}

				// Clears lockInfo without any call to the manager, so after Dispose has already
				// unlocked nothing further is released.
				lockInfo = null;
			}
			catch (Exception ex)
			{
				Logging.LogException("LockManager::ResetClient", ex);
			}
		}

		#endregion Methods
	}
}
