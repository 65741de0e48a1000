using System;
using System.Data.SqlClient;
using cyviRix.Framework.Interfaces;

namespace cyviRix.Framework.Exceptions
{
	/// <summary>
	/// Provides the logic for mapping retryable exceptions.
	/// </summary>
	public class RetryableSqlExceptionMapper: IRetryableExceptionMapper
	{
		/// <summary>
		/// Returns the exception type that this mapper can handle.
		/// </summary>
		public Type HandledException
		{
			get { return typeof(SqlException); }
		}

		/// <summary>
		/// Map a SQL exception to a RetryableProviderException if appropriate.
		/// </summary>
		/// <param name="exception">SqlException to map if appropriate.</param>
		/// <returns>Original exception if it cannot be retried.</returns>
		public Exception MapException(Exception exception)
		{
			SqlException sqlException = exception as SqlException;

			if (sqlException == null)
				return exception;

			switch (sqlException.Number)
			{
				case -2:
				case 6:
				case 11:
				case 701:
				case 1204:
				case 1205:
				case 1222:
				case 8645:
				case 8651:
					return new RetryableOperationException(sqlException);
				default:
					return sqlException;
			}
		}

		/// <summary>
		/// Determines whether an exception should result in a retry.
		/// </summary>
		/// <param name="e">Exception to look at.</param>
		/// <returns>True is the exception or inner exception
		/// can be retried.</returns>
		public static bool IsRetryableException(Exception e)
		{
		    string message;
		    return IsRetryableException(e, out message);
		}

        /// <summary>
        /// Determines whether an exception should result in a retry.
        /// </summary>
        /// <param name="e">Exception to look at.</param>
        /// <param name="message">Message of the retryable exception.</param>
        /// <returns>True is the exception or inner exception
        /// can be retried.</returns>
        public static bool IsRetryableException(Exception e, out string message)
		{
			for (Exception ex = e; ex != null; ex = ex.InnerException)
			{
				SqlException sqlex = ex as SqlException;

				if (sqlex != null)
				{
					switch (sqlex.Number)
					{
						// Communication errors
						case -2:
						case 6:
						case 11:
						case 701:
						case 1204:
						case 1205:
						case 1222:
						case 8645:
						case 8651:
							message = sqlex.Message;
							return true;
					}
				}
			}
			message = null;
			return false;
		}
	}
}
