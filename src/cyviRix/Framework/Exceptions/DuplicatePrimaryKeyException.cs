using System;
using System.Runtime.Serialization;

namespace cyviRix.Framework.Exceptions
{
	/// <summary>
	/// The DuplcatePrimaryKey exception is thrown when we attemp to store a DataSet with a duplicate key.
	/// </summary>
	[ Serializable ]
	public class DuplicatePrimaryKeyException : System.ApplicationException
	{
		public DuplicatePrimaryKeyException()
		{}

		public DuplicatePrimaryKeyException(string message)
			: base(message)
		{}

		public DuplicatePrimaryKeyException(string message, Exception innerException)
			: base(message, innerException)
		{}

		protected DuplicatePrimaryKeyException( SerializationInfo info, StreamingContext context ) : base( info, context ) {}
	}
}
