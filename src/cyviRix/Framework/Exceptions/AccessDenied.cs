using System;
using System.Runtime.Serialization;

namespace cyviRix.Framework.Exceptions
{
	/// <summary>
	/// An <code>Exception</code> object that is the exception that is thrown when a user session
	/// does not have a right to open the instance of object.
	/// </summary>
	[Serializable()]
	public class AccessDenied : System.ApplicationException
	{
		#region Constructors (2)

		public AccessDenied(string message)
			: base(message)
		{
		}

		public AccessDenied(SerializationInfo info, StreamingContext ctxt)
			: base(info, ctxt)
		{
		}

		#endregion Constructors
	}
}
