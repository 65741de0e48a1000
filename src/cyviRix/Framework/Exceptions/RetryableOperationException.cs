using System;
using System.Runtime.Serialization;

namespace cyviRix.Framework.Exceptions
{
	/// <summary>
	/// This exception is used by the Retryable Provider to signal a retryable operation.
	/// </summary>
	[Serializable]
	public class RetryableOperationException : Exception
	{
		public RetryableOperationException()
		{
		}

		public RetryableOperationException(Exception innerException) : base(null, innerException)
		{
		}

		public RetryableOperationException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		public RetryableOperationException(string message)
			: base(message)
		{
		}

		public RetryableOperationException(SerializationInfo serializationInfo, StreamingContext streamingContext)
			: base(serializationInfo, streamingContext)
		{
		}

		/// <summary>
		/// Provide a more detailed message than the standard.
		/// </summary>
		/// <returns>Inner exception message.</returns>
		public override string ToString()
		{
			Exception innerEx = InnerException != null ? InnerException : this;
			return innerEx == this ? base.ToString() : innerEx.ToString();
		}
	}
}
