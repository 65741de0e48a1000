using System;
using System.Runtime.Serialization;

namespace cyviRix.Framework.Exceptions
{
    /// <summary>
    /// An exception that is thrown when there is a comunication error with Service Bus.
    /// </summary>
    [Serializable()]
    public class NotificationServiceException : DeveloperException
    {
        public NotificationServiceException()
            : base()
        {

        }

        public NotificationServiceException(string message)
            : base(message)
        {

        }

        public NotificationServiceException(string message, Exception innerException)
            : base(message, innerException)
        {

        }

        protected NotificationServiceException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }
    }
}
