/*
 * Runs a caller-supplied action and, if it throws NullReferenceException or
 * InvalidOperationException (which .NET enumerators throw when their collection changes
 * mid-enumeration), runs it again at once. Any other exception escapes on the first throw.
 */
using System;

namespace cyviRix.Framework.Util
{
    public static class RetryExceptionUtility
    {
        /// <summary>
        /// retryCount counts extra attempts: the default 1 allows two calls, and 0 or a negative
        /// value allows one. After the last failure the exception is rethrown, or false is returned
        /// when throwException is false.
        /// </summary>
        public static bool CollectionEnumerationRetry(Action action, bool throwException = true, int retryCount = 1)
        {
            int currentRetryCount = 0;
            while (true)
            {
                try
                {
                    action();
                    return true;
                }
                catch (NullReferenceException)
                {
                    if (currentRetryCount < retryCount)
                    {
                        currentRetryCount++;
                        continue;
                    }

                    if (throwException)
                    {
                        throw;
                    }

                    return false;
                }
                catch (InvalidOperationException)
                {
                    if (currentRetryCount < retryCount)
                    {
                        currentRetryCount++;
                        continue;
                    }

                    if (throwException)
                    {
                        throw;
                    }

                    return false;
                }
            }
        }
    }
}
