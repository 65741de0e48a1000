using System;
using System.Collections;
using cyviRix.Framework.Interfaces;

namespace cyviRix.Framework.Exceptions
{
	/// <summary>
	/// Provides the logic for mapping exceptions to RetryableOperationExceptions.
	/// </summary>
	/// <remarks>
	/// This provides a means for registering mappers for a given exception type.
	/// </remarks>
	public static class RetryableOperationExceptionMapper
	{
		private static Hashtable exceptionMappers;

		static RetryableOperationExceptionMapper()
		{
			exceptionMappers = new Hashtable();
			RegisterMapper(new RetryableSqlExceptionMapper());
		}

		/// <summary>
		/// Maps the exception to a <code>RetryableProviderException</code> if 
		/// probalmatic or just return the original exception if not.
		/// </summary>
		/// <param name="exception">The exception to map.</param>
		/// <returns>Exception that was passed in.</returns>
		public static Exception MapException(Exception exception)
		{
			Exception ex = (exception.InnerException != null) ? exception.InnerException : exception;
			IRetryableExceptionMapper mapper = exceptionMappers[ex.GetType()] as IRetryableExceptionMapper;

			if (mapper == null)
				return exception;

			Exception mapped = mapper.MapException(ex);
			return object.ReferenceEquals(mapped, ex) ? exception : mapped;
		}

		/// <summary>
		/// Registers specialized exception mappers for a given exception type.
		/// </summary>
		/// <param name="exceptionMapper">Exception mapper to register.</param>
		public static void RegisterMapper(IRetryableExceptionMapper exceptionMapper)
		{
			exceptionMappers[exceptionMapper.HandledException] = exceptionMapper;
		}
	}
}
