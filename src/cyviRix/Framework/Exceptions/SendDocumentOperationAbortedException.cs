using System;
using System.Runtime.Serialization;

namespace cyviRix.Framework.Exceptions
{
    /// <summary>
    /// Thrown when an operation, send document, is aborted.
    /// Note this is used as a flag to abort the operation only not
    /// as a exception message to be displayed.
    /// </summary>
    [Serializable()]
    public class SendDocumentOperationAbortedException : Exception
    {
        public SendDocumentOperationAbortedException()
            : base()
        {
        }

        public SendDocumentOperationAbortedException(string message)
            : base(message)
        {
        }

        public SendDocumentOperationAbortedException(string format, params object[] args)
            : base(string.Format(format, args))
        {
        }

        public SendDocumentOperationAbortedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public SendDocumentOperationAbortedException(string format, Exception innerException, params object[] args)
            : base(string.Format(format, args), innerException)
        {
        }

        protected SendDocumentOperationAbortedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
