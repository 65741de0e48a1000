/*
 * Exception for a failed batch run that can also carry an intermediate XML string beside the
 * message and inner exception; the XML sits in a readonly field set only by the two constructors
 * that take it, and is exposed through a read-only property.
 */
using System;
using System.Runtime.Serialization;

namespace cyviRix.Framework.Exceptions
{
	/// <summary>
	/// Represents an error while processing a batch of information
	/// </summary>
	[ Serializable ]
	public class BatchProcessDetailException : DeveloperException
	{
		private readonly string intermediateXml;

		public BatchProcessDetailException()
		{}

		public BatchProcessDetailException( string message )
			: base( message )
		{}

		public BatchProcessDetailException( string message, Exception innerException )
			: base( message, innerException )
		{}

		/// <summary>
		/// Leaves the inner exception unset and keeps the XML exactly as given, null included.
		/// </summary>
		public BatchProcessDetailException( string message, string intermediateXml )
			: base( message )
		{
			this.intermediateXml = intermediateXml;
		}

		public BatchProcessDetailException( string message, string intermediateXml, Exception innerException )
			: base( message, innerException )
		{
			this.intermediateXml = intermediateXml;
		}

		protected BatchProcessDetailException( SerializationInfo info, StreamingContext context )
			: base( info, context )
		{}

		/// <summary>
		/// Null whenever a constructor without an XML argument was used.
		/// </summary>
		public string IntermediateXml
		{
			get
			{
				return intermediateXml;
			}
		}
	}
}
