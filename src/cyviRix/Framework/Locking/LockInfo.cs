/*
 * Data object for one lock request or reply, sent to the lock manager and returned filled in with
 * the holder, host, start date and whether the lock is valid. Every public and internal
 * constructor chains to the full internal one. The shorter ones default the host name to empty,
 * the start date to null, validLock to false and refreshNeeded to false. After construction the
 * fields are exposed read-only, except the instance id, which
 * ResetLockInstanceForTestOfObjectContextOnly can replace.
 */
using System;
using cyviRix.Framework.Interfaces;

namespace cyviRix.Framework.Locking
{
	[Serializable]
	public class LockInfo : ILockInfo
	{
		#region Fields (10)

		protected Guid oidToLock;
		protected Guid lockBy;
		protected Guid lockInstance;
		protected string hostName;

		protected LockType lockType;
		protected DateTime? lockDateStart;
		protected bool validLock;

		protected DateTime? lastReadDate;
		protected bool refreshNeeded;

		protected bool isGroup;

		#endregion Fields

		#region Constructors (5)

		/// <summary>
		/// Leaves every field at its default: empty Guids, null host name, Undefined-equivalent
		/// zero lock type and false flags.
		/// </summary>
		protected LockInfo()
		{

		}

		/// <summary>
		/// Query form used by ClientLock.IsLocked: only the object id is set, with an Undefined
		/// lock type.
		/// </summary>
		internal LockInfo(Guid oidToLock) :
			this(oidToLock, Guid.Empty, Guid.Empty, String.Empty, LockType.Undefined, null, false, null)
		{ }

		public LockInfo(Guid oidToLock, Guid lockBy, Guid lockInstance, LockType lockType)
			: this(oidToLock, lockBy, lockInstance, String.Empty, lockType, null, false, null)
		{ }

		/// <summary>
		/// Adds a last-read date and group flag, while refreshNeeded stays false.
		/// </summary>
		public LockInfo(Guid oidToLock, Guid lockBy, Guid lockInstance, LockType lockType, DateTime? lastReadDate, bool isGroup)
			: this(oidToLock, lockBy, lockInstance, String.Empty, lockType, null, false, lastReadDate, false, isGroup)
		{ }

		/// <summary>
		/// lastReadDate, refreshNeeded and isGroup default to null, false and false when callers
		/// omit them.
		/// </summary>
		internal LockInfo(Guid oidToLock, Guid lockBy, Guid lockInstance, string hostName, LockType lockType, DateTime? lockDateStart, bool validLock, DateTime? lastReadDate = null, bool refreshNeeded = false, bool isGroup = false)
		{
			this.oidToLock = oidToLock;
			this.lockBy = lockBy;
			this.lockInstance = lockInstance;
			this.lockType = lockType;
			this.hostName = hostName;
			this.lockDateStart = lockDateStart;
			this.validLock = validLock;

			this.lastReadDate = lastReadDate;
			this.refreshNeeded = refreshNeeded;

			this.isGroup = isGroup;
		}

		#endregion Constructors

		#region Properties (10)

		public Guid OidToLock { get { return this.oidToLock; } }
		public Guid LockBy { get { return this.lockBy; } }

		/// <summary>
		/// Replaces the instance id with a fresh Guid, so the lock no longer matches the instance
		/// it was taken under.
		/// </summary>
		public void ResetLockInstanceForTestOfObjectContextOnly() { this.lockInstance = Guid.NewGuid(); }
		public Guid LockInstance { get { return this.lockInstance; } }

		public LockType LockType { get { return this.lockType; } }
		public string HostName { get { return this.hostName; } }
		public DateTime? LockDateStart { get { return this.lockDateStart; } }
		public bool ValidLock { get { return this.validLock; } }

		public DateTime? LastReadDate { get { return this.lastReadDate; } }
		public bool RefreshNeeded { get { return this.refreshNeeded; } }

		public bool IsGroup { get { return this.isGroup; } }

		#endregion Properties

		#region Methods (1)

		public override string ToString()
		{
			// Only the short date in the current culture is shown, so the time of day is dropped,
			// and a missing start date prints empty.
			string startDate = this.lockDateStart.HasValue ? this.lockDateStart.Value.ToShortDateString() : String.Empty;
			return String.Format("<lock type=\"{0}\" lockby=\"{1}\" oidtolock=\"{2}\" lockinstance=\"{3}\" hostName=\"{4}\" lockDateStart=\"{5}\"", this.lockType, this.lockBy, this.oidToLock, this.lockInstance, this.hostName, startDate);
		}

		#endregion Methods
	}
}
