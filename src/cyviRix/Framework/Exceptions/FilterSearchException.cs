using System;
using System.Runtime.Serialization;

namespace cyviRix.Framework.Exceptions
{

	/// <summary>
	/// An exception that is thrown when an error in filter happens. 
	/// </summary>
	[Serializable()]
	public class FilterSearchException : System.Exception
	{
		public FilterSearchException()
			: base()
		{

		}

		public FilterSearchException(string message)
			: base(message)
		{

		}

		public FilterSearchException(string message, Exception innerException)
			: base(message, innerException)
		{

		}

		public FilterSearchException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{

		}
	}
}
