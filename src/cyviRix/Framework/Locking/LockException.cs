/*
 * Exception that carries the id and name of the person holding a lock alongside the message. Both
 * values survive serialization: GetObjectData stores the id as a string and the serialization
 * constructor parses it back.
 */
using System;
using System.Runtime.Serialization;

namespace cyviRix.Framework.Locking
{
	[Serializable]
	public class LockException : System.ApplicationException
	{
		private string _lockedByName;
		private Guid _lockedByPersonUid;

		public LockException()
			: base()
		{ }

		public LockException(string message)
			: base(message)
		{ }

		public LockException(string message, System.Exception innerException)
			: base(message, innerException)
		{ }

		/// <summary>
		/// Both keys must be present, as written by GetObjectData; a missing key or a null id
		/// string throws.
		/// </summary>
		public LockException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			if (info != null)
			{
				this._lockedByName = info.GetString("_lockedByName");
				this._lockedByPersonUid = new Guid(info.GetString("_lockedByPersonUid"));
			}
		}

		/// <summary>
		/// Chains to the message constructor, then records who holds the lock.
		/// </summary>
		public LockException(string message, Guid lockedByPersonUid, string lockedByName)
			: this(message)
		{
			this._lockedByPersonUid = lockedByPersonUid;
			this._lockedByName = lockedByName;
		}

		public override void GetObjectData(SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			base.GetObjectData(info, context);
			if (info != null)
			{
				info.AddValue("_lockedByName", this._lockedByName);
				// The id is written as a string, matching the Guid parsing in the serialization
				// constructor.
				info.AddValue("_lockedByPersonUid", this._lockedByPersonUid.ToString());
			}
		}

		#region Public Access Methods
		public string LockedByName
		{
			get { return this._lockedByName; }
		}
		public Guid LockedByPersonUid
		{
			get { return this._lockedByPersonUid; }
		}
		#endregion //Public Access Methods
	}
}
