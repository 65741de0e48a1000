/*
 * Same shape as the detail variant, but the intermediate XML lives in a get-only auto-property
 * that only constructors can assign; constructors without an XML argument leave it null.
 */
using System;
using System.Runtime.Serialization;

namespace cyviRix.Framework.Exceptions
{
	/// <summary>
	/// Represents an error while processing a batch of information
	/// </summary>
	[ Serializable ]
	public class BatchProcessException : DeveloperException
	{
		public BatchProcessException()
		{}

		public BatchProcessException( string message )
			: base( message )
		{}

		public BatchProcessException( string message, Exception innerException )
			: base( message, innerException )
		{}

		public BatchProcessException( string message, string intermediateXml )
			: base( message )
		{
			IntermediateXml = intermediateXml;
		}

		public BatchProcessException( string message, string intermediateXml, Exception innerException )
			: base( message, innerException )
		{
			IntermediateXml = intermediateXml;
		}

		protected BatchProcessException( SerializationInfo info, StreamingContext context )
			: base( info, context )
		{}

		/// <summary>
		/// Assignable only during construction, so the value cannot change once the exception is
		/// built.
		/// </summary>
		public string IntermediateXml { get; }
	}
}
