using System;
using System.Net;
using System.ServiceModel;
using cyviRix.Framework.Interfaces;

namespace cyviRix.Framework.Exceptions
{
	/// <summary>
	/// Provides the logic for mapping retryable exceptions.
	/// </summary>
	public class RetryableWebExceptionMapper: IRetryableExceptionMapper
	{
		/// <summary>
		/// Map a web exception to a RetryableOperationExceptions if appropriate.
		/// </summary>
		/// <param name="ex">WebException to map if appropriate.</param>
		/// <returns>Original exception if it cannot be retried.</returns>
		public Exception MapException(Exception ex)
		{
			WebException webEx = ex as WebException;

			if (webEx == null)
				return ex;

			switch (webEx.Status)
			{
				case WebExceptionStatus.ReceiveFailure:
				case WebExceptionStatus.SendFailure:
				case WebExceptionStatus.PipelineFailure:
				case WebExceptionStatus.ConnectionClosed:
				case WebExceptionStatus.SecureChannelFailure:
				case WebExceptionStatus.KeepAliveFailure:
				case WebExceptionStatus.Timeout:
					return new RetryableOperationException(webEx);
				default:
					return webEx;
			}
		}

		/// <summary>
		/// Returns the exception type that this mapper can handle.
		/// </summary>
		public Type HandledException
		{
			get { return typeof (WebException); }
		}

		/// <summary>
		/// Determines whether an exception should result in a retry.
		/// </summary>
		/// <param name="e">Exception to look at.</param>
		/// <returns>True is the exception or inner exception
		/// can be retried.</returns>
		public static bool IsRetryableException(Exception e)
		{
			for (Exception ex = e; ex != null; ex = ex.InnerException)
			{
				WebException web = ex as WebException;

				if (web != null)
				{
					switch (web.Status)
					{
						case WebExceptionStatus.ReceiveFailure:
						case WebExceptionStatus.SendFailure:
						case WebExceptionStatus.PipelineFailure:
						case WebExceptionStatus.ConnectionClosed:
						case WebExceptionStatus.SecureChannelFailure:
						case WebExceptionStatus.KeepAliveFailure:
						case WebExceptionStatus.Timeout:
							return true;
						case WebExceptionStatus.ProtocolError:
							if (e is ServerTooBusyException)
								return true;
							break;
					}
				}
			}
			return false;
		}
	}
}
