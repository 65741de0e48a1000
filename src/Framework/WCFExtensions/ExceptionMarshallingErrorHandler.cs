/*
 * Service side of ExceptionMarshallingBehavior: counts and traces each error through
 * WCFErrorCount, and turns an exception that is not already a FaultException into a reply that
 * carries the exception itself, serialized, so that the client's ExceptionMarshallingMessageInspector
 * throws the same exception to its caller.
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
        public const string FaultAction = "urn:cyviRix:Framework:ExceptionMarshalling/MarshalledException";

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

            // A plain reply, not a SOAP fault: Mono's client turns a fault into a FaultException
            // before any message inspector sees it.
            fault = Message.CreateMessage(version, FaultAction, Serialize(error));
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
