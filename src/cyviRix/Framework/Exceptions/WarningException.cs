/*
 * Exception for an invalid user operation that can carry a Guid naming the item involved; the
 * constructors without a uid leave it as Guid.Empty.
 */
using System;
using System.Runtime.Serialization;

namespace cyviRix.Framework.Exceptions
{
	/// <summary>
	/// An <code>Exception</code> object that is the exception that is thrown when the user perform
	/// an invalid operation.
	/// </summary>
	[Serializable()]
	public class WarningException : System.ApplicationException
	{
		#region Member Variables (1)

		protected Guid uid;

		#endregion Member Variables

		#region Constructors (6)

		public WarningException(string message)
			: base(message)
		{

		}

		public WarningException(string message, Guid uid)
			: base(message)
		{
			this.uid = uid;
		}

		public WarningException(string message, Exception innerException)
			: base(message, innerException)
		{

		}

		public WarningException(string message, Guid uid, Exception innerException)
			: base(message, innerException)
		{
			this.uid = uid;
		}

		protected WarningException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{

		}

		#endregion Constructors

		#region Properties (1)

		/// <summary>
		/// Read-only; set only by the constructors that take a uid.
		/// </summary>
		public Guid Uid
		{
			get { return uid; }
		}

		#endregion Properties
	}
}
