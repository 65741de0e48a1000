using System;
using System.Runtime.Serialization;

namespace cyviRix.Framework.Exceptions
{
    /// <summary>
    /// An <code>Exception</code> object that is the exception that is thrown when the user session
    /// is not authenticated.
    /// </summary>
    [Serializable()]
    public class NotAuthenticatedException : ApplicationException
    {
        #region Constructors (2)

        public NotAuthenticatedException(string message)
            : base(message)
        {
        }

        public NotAuthenticatedException(SerializationInfo info, StreamingContext ctxt)
            : base(info, ctxt)
        {
        }

        #endregion Constructors
    }
}
