using System;
using System.Runtime.Serialization;

namespace cyviRix.Framework.Exceptions
{
	/// <summary>
	/// The ColumnMismatchException class is thrown when we try to store a DataSet into a database and the 
	/// columns in the DataSet do not match the columns in the database table.
	/// </summary>
	[ Serializable ]
	public class ColumnMismatchException : DeveloperException
	{
		public ColumnMismatchException()
		{}

		public ColumnMismatchException( string message )
			: base( message )
		{}

		public ColumnMismatchException( string message, Exception innerException )
			: base( message, innerException )
		{}

		protected ColumnMismatchException( SerializationInfo info, StreamingContext context )
			: base( info, context )
		{}
	}
}
