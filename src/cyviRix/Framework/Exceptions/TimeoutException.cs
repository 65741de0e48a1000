using System;
using System.Runtime.Serialization;

namespace cyviRix.Framework.Exceptions
{
	/// <summary>
	/// Timeout exception, used to notify the user when an operation times out.
	/// </summary>
	[Serializable]
	public class TimeoutException: SystemException
	{
		#region Constructors (4)

		public TimeoutException()
		{
		}

		public TimeoutException(string message)
			: base(message)
		{
		}

		protected TimeoutException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		public TimeoutException(string message, Exception inner)
			: base(message, inner)
		{
		}

		#endregion Constructors
	}
}
