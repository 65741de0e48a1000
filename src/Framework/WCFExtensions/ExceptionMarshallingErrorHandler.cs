/*
 * Service side of ExceptionMarshallingBehavior: counts and traces each error through
 * WCFErrorCount, and turns an exception that is not already a FaultException into a fault whose
 * detail carries the exception itself, serialized, so that the client's
 * ExceptionMarshallingMessageInspector can throw the same exception to its caller.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;

namespace Framework.WCFExtensions
{
    public class ExceptionMarshallingErrorHandler : IErrorHandler
    {
        public const string FaultNamespace = "urn:cyviRix:Framework:ExceptionMarshalling";
        public const string FaultCodeName = "MarshalledException";
        public const string FaultAction = FaultNamespace + "/Fault";

        public bool HandleError(Exception error)
        {
            WCFErrorCount.CountError(error);
            WCFErrorCount.TraceError(error, "WCF HandleError");
            return true;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            if (error is FaultException)
                return;

            MessageFault messageFault = MessageFault.CreateFault(
                FaultCode.CreateReceiverFaultCode(FaultCodeName, FaultNamespace),
                new FaultReason(error.Message),
                Serialize(error));
            fault = Message.CreateMessage(version, messageFault, FaultAction);
        }

        /// <summary>
        /// The exception as base64 of its binary serialization; one that can't be serialized is
        /// sent as an Exception with its text.
        /// </summary>
        internal static string Serialize(Exception error)
        {
            BinaryFormatter formatter = new BinaryFormatter();
            using (MemoryStream stream = new MemoryStream())
            {
                try
                {
                    formatter.Serialize(stream, error);
                }
                catch (System.Runtime.Serialization.SerializationException)
                {
                    stream.SetLength(0);
                    formatter.Serialize(stream, new Exception(error.ToString()));
                }
                return Convert.ToBase64String(stream.ToArray());
            }
        }

        internal static Exception Deserialize(string detail)
        {
            using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(detail)))
            {
                return (Exception)new BinaryFormatter().Deserialize(stream);
            }
        }
    }
}
