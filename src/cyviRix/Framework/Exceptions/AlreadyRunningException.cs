using System;
using System.Runtime.Serialization;

namespace cyviRix.Framework.Exceptions
{
	/// <summary>
	/// Thrown when an instance of an object is requested, is running, but functions that were expected to be synchronous are running asynchronously
	/// </summary>
	[ Serializable ]
	public class AlreadyRunningException : Exception
	{
		private bool onApplicationServer;

		public AlreadyRunningException( string message, bool onApplicationServer ) : base( message ) { this.onApplicationServer = onApplicationServer; }
		public AlreadyRunningException( string message, Exception innerException , bool onApplicationServer) : base( message, innerException ) { this.onApplicationServer = onApplicationServer; }
		protected AlreadyRunningException( SerializationInfo info, StreamingContext context ) : base( info, context ) { this.onApplicationServer = info.GetBoolean( "OnApplicationServer" ); }

		public override void GetObjectData( SerializationInfo info, StreamingContext context )
		{
			base.GetObjectData( info, context );
			info.AddValue( "OnApplicationServer", onApplicationServer );
		}

		public bool OnApplicationServer
		{
			get	{	return onApplicationServer;	}
			set	{	onApplicationServer = value;	}
		}

	}
}
