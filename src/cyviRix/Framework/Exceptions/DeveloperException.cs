using System;
using System.Runtime.Serialization;

namespace cyviRix.Framework.Exceptions
{
	/// <summary>
	/// This exception is thrown when an error occurs because of a developer error.
	/// </summary>
	[ Serializable ]
	public class DeveloperException : Exception
	{
		public DeveloperException()
			: base("Developer: The method or operation is not implemented.")
		{
		}

		public DeveloperException(string message) : base(message)
		{
		}

		public DeveloperException(string message, Exception innerException) : base(message, innerException)
		{
		}

        protected DeveloperException( SerializationInfo info, StreamingContext context ) : base( info, context ) {}

	}
}
