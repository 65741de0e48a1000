using System;
using System.Data.SqlClient;
using System.Threading;
using log4net;

namespace cyviRix.Framework.DB
{
	/// <summary>
	/// This class will attempt to automatically reconnect if a connection is lost.
	/// </summary>
	public class ExceptionHandler
	{
		private static readonly ILog logger = cyviRix.Framework.Util.Logging.MyLogger;

		//How many times do we try right away to connect?
		private static int _firstretry = 2;


		/// <summary>
		/// Attempts to make a connection to the database.
		/// </summary>
		/// <param name="connection">Connection object to connect.</param>
		/// <param name="ex">Exception object.</param>
		/// <returns>True if connection was successful.</returns>
		public static bool TryConnection(SqlConnection connection, out SqlException ex)
		{
			ex = null;
			string origstring = connection.ConnectionString;
			int connectiontimeout = 30;

			//Re-try the first 2 times right away...
			for(int i=0;i<_firstretry;i++)
			{
				try
				{
					string connectstring = origstring + ";Connect Timeout=" + connectiontimeout.ToString();
					connection.ConnectionString = connectstring;
					connection.Open();
					return true;
				}
				catch(SqlException e)
				{
					ex = e;
					if(logger.IsInfoEnabled)
						logger.Info("Database connection to " + connection.DataSource + "/" + connection.Database + " failed.  Error: " + e.Message);
				}
			}

			return false;
		}

		public static bool TryReconnect(ref SqlConnection connection, string db, out SqlException ex)
		{
			ex = null;
			try
			{
				connection = SqlLib.GetConnection(db);
				return true;
			}
			catch(SqlException e)
			{
				ex = e;
			}
			return false;
		}


		/// <summary>
		/// Handles an exception.
		/// </summary>
		/// <param name="ex">The exception to handle.</param>
		public virtual void HandleException(Exception ex)
		{
			if(logger.IsErrorEnabled)
				cyviRix.Framework.Util.Logging.LogException(logger, "", ex);
		}

		//Is the given error code a connection error?
		//codes are in %SQLTools%/HLP/1033/errorlookup.chm
		//here are all the error codes we should look for:
		// 11, 6
		public static bool BadConnection(int errorCode)
		{
			if(errorCode == 11 || errorCode == 6)
				return true;
			return false;
		}


		/// <summary>
		/// Determines whether an exception is result of a bad connection.
		/// </summary>
		/// <param name="ex">Exception object.</param>
		/// <returns>True if the exception is of result of a bad connection.</returns>
		public static bool BadConnection(SqlException ex)
		{
			return BadConnection(ex.Number);
		}


		/// <summary>
		/// Puts the thread to sleep for the specified amount of seconds.
		/// </summary>
		/// <param name="seconds">Number of seconds to sleep.</param>
		public static void JustWait(int seconds)
		{
			Thread.Sleep(seconds * 1000);
		}
	}
}
