using System;

namespace cyviRix.Framework.Events
{
	/// <summary>
	/// Used in the data store events to help determine how to handle the exception.
	/// </summary>
	public class HandleExceptionEventArgs : EventArgs
	{
		#region Member Variables

		protected Exception	exception;
		protected bool		handled;

		#endregion

		#region Constructors

		public HandleExceptionEventArgs(Exception e)
		{
			this.exception	=	e;
		}

		#endregion

		#region Properties

		public Exception Exception
		{
			get{return exception;}
		}

		public bool Handled
		{
			get{return handled;}
			set{handled = value;}
		}

		#endregion
	}
}
