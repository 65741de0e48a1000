/*
 * License error exception with message-only constructors and a protected serialization constructor
 * that lets the runtime rebuild it from serialized data.
 */
using System;
using System.Runtime.Serialization;

namespace cyviRix.Framework.Exceptions
{
	/// <summary>
	/// Thrown when there's a license error.
	/// </summary>
	[Serializable()]
	public class InvalidLicenseException : ApplicationException
	{

		public InvalidLicenseException()
			: base()
		{
		}

		public InvalidLicenseException(string msg)
			: base(msg)
		{
		}

		protected InvalidLicenseException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
