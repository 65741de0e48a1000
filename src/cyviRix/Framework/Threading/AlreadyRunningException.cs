/*
 * Carries a fixed English message and no extra data, so callers recognise it only by its type.
 */
using System;

namespace cyviRix.Framework.Threading
{
	/// <summary>
	/// Exception thrown when an asynchronous operation is already running and you want to start it again
	/// </summary>
	[Serializable]
	public class AlreadyRunningException : System.ApplicationException
	{
		public AlreadyRunningException()
            : base("Asynchronous operation already running")
		{
		}
	}
}
