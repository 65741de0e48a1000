using System;
using System.Runtime.Serialization;

namespace cyviRix.Framework.Exceptions
{
	/// <summary>
	/// An exception that is thrown when an exception occurs while an object (form, presenter, etc.) 
	/// is being loaded. Results on the object being closed.
	/// </summary>
	[Serializable()]
	public class LoadException : System.ApplicationException
	{
		public LoadException()
			: base("A load exception, default behavior is to close the window")
		{

		}

		public LoadException(string message)
			: base(message)
		{

		}

		public LoadException(string message, Exception innerException)
			: base(message, innerException)
		{

		}

		protected LoadException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{

		}
	}
}
