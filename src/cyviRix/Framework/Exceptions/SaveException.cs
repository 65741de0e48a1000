using System;
using System.Runtime.Serialization;
using Neo.Core;

namespace cyviRix.Framework.Exceptions
{
	/// <summary>
	/// An <code>Exception</code> object that is the exception that is thrown when there was
	/// an error saving.
	/// </summary>
    /// <remarks>
    /// The Message property of this object is a simple string.
    /// </remarks>
	[Serializable()]
	public class SaveException : DataStoreSaveException
	{
		#region Member Variables (2)

		protected Guid userUid;
		protected bool locked;

		#endregion Member Variables

		#region Constructors (2)

		public SaveException(string message)
			: base(message)
		{

		}

		protected SaveException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			userUid = (Guid)info.GetValue("userUid", typeof(Guid));
			locked = info.GetBoolean("locked");
		}

		public SaveException(Guid userUid, bool locked)
			: this("The item was locked by a different user than the one trying to save it")
		{
			this.userUid = userUid;
			this.locked = locked;

		}

		#endregion Constructors

		#region Properties (2)

		public Guid UserUid
		{
			get { return userUid; }
		}

		public bool Locked
		{
			get { return locked; }
		}

		#endregion Properties

		#region Methods (1)

		// Public Methods (1)

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("userUid", userUid);
			info.AddValue("locked", locked);

			base.GetObjectData(info, context);
		}

		#endregion Methods
	}
}
