/*
 * Subtype of NotAuthenticatedException that adds no fields, so only its type sets it apart; catch
 * it before the base type to treat the failure as retryable.
 */
using System;
using System.Runtime.Serialization;

namespace cyviRix.Framework.Exceptions
{
    /// <summary>
    /// Retryable exception
    /// </summary>
    [Serializable()]
    public class NotAuthenticatedExceptionRetry : NotAuthenticatedException
    {
        public NotAuthenticatedExceptionRetry(string message)
            : base(message)
        {
        }

        public NotAuthenticatedExceptionRetry(SerializationInfo info, StreamingContext ctxt)
            : base(info, ctxt)
        {
        }
    }
}
