using System;
using System.Runtime.Serialization;

namespace cyviRix.Framework.Exceptions
{
	/// <summary>
	/// Activation exception thrown when activating an instance of a remote object
	/// </summary>
	[ Serializable ]
	public class ActivationException : System.ApplicationException
	{
		public ActivationException( string message ) : base( message ) {}
		public ActivationException( string message, Exception innerException ) : base( message, innerException ) {}
		protected ActivationException( SerializationInfo info, StreamingContext context ) : base( info, context ) {}
	}
}
