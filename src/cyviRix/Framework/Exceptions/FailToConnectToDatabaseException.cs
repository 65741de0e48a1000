using System;
using System.Runtime.Serialization;

namespace cyviRix.Framework.Exceptions
{
	/// <summary>
	/// This exception is thrown when a connection to a database cannot be made.
	/// </summary>
	[Serializable]
	public class FailToConnectToDatabaseException : SystemException, ISerializable
	{
		protected string msg;
		protected Exception innerException;

		public FailToConnectToDatabaseException()
		{
		}

		public FailToConnectToDatabaseException(string msg) : base(msg)
		{
			this.msg = msg;
		}

		public FailToConnectToDatabaseException(Exception ex) : base("Failed to connect to Database:" + ex.Message, ex)
		{
			this.msg = Message;
			this.innerException = ex;
		}

		public FailToConnectToDatabaseException(string dbHost, string db, Exception ex) : base(String.Format("Failed to connect to {0}/{1} :{2}.", dbHost, db, ex.Message), ex)
		{
			this.msg = Message;
			this.innerException = ex;
		}

		/// <summary>
		/// Returns a string representation of the exception.
		/// </summary>
		/// <returns>String message.</returns>
		public override string ToString()
		{	
			if (msg != null)
				return msg;

			if (innerException != null)
				return innerException.ToString();

			return "";
		}

		/// <summary>
		/// Error message of the exception.
		/// </summary>
		public string ErrorMessage
		{
			get
			{
				if (msg != null)
					return msg;

				if (InnerException != null)
					return innerException.ToString();

				return "";
			}
		}

		/// <summary>
		/// The inner exception set.
		/// </summary>
		public Exception InnerException
		{
			get
			{
				return innerException;
			}
			set
			{
				innerException = value;
			}
		}

		public FailToConnectToDatabaseException(SerializationInfo info, StreamingContext context)
			:base (info, context)
		{
			this.msg = info.GetString("msg");
			this.innerException = (Exception)info.GetValue("Exception", typeof(Exception));
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("msg", this.msg);
			info.AddValue("Exception", this.innerException);
			base.GetObjectData (info, context);
		}

	}
}
