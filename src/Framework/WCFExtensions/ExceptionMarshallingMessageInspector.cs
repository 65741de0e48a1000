/*
 * Client side of ExceptionMarshallingBehavior. Each request gets the headers SecurityManager
 * reads (CustomSessionId, and PRM_SID / PRM_UserName when the Windows identity gives them) and
 * goes through CustomMessageHandler.SendMessage; each reply goes through
 * CustomMessageHandler.RecvMessage, and a reply made by ExceptionMarshallingErrorHandler is
 * thrown to the caller as the exception it carries.
 */
using System;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;

namespace Framework.WCFExtensions
{
    public class ExceptionMarshallingMessageInspector : IClientMessageInspector
    {
        /// <summary>
        /// When set, a client running inside a web application uses the HTTP session's id as its
        /// session id with the server.
        /// </summary>
        public static bool UseHTTPSessionID { get; set; }

        private static readonly string processSessionId = Guid.NewGuid().ToString();

        public static string SessionId
        {
            get
            {
                if (UseHTTPSessionID)
                {
                    var session = System.Web.HttpContext.Current?.Session;
                    if (session != null)
                        return session.SessionID;
                }
                return processSessionId;
            }
        }

        public object BeforeSendRequest(ref Message request, IClientChannel channel)
        {
            request.Headers.Add(MessageHeader.CreateHeader("CustomSessionId", "", SessionId));
            try
            {
                WindowsIdentity identity = WindowsIdentity.GetCurrent();
                string sid = identity.User.Value;
                request.Headers.Add(MessageHeader.CreateHeader("PRM_SID", "", sid));
                request.Headers.Add(MessageHeader.CreateHeader("PRM_UserName", "", identity.Name));
            }
            catch (NotImplementedException)
            {
                // No Windows account here (Mono): the session is only known by its id.
            }

            CustomMessageHandler.SendMessage(ref request);
            return null;
        }

        public void AfterReceiveReply(ref Message reply, object correlationState)
        {
            CustomMessageHandler.RecvMessage(ref reply);

            if (reply != null && reply.Headers.Action == ExceptionMarshallingErrorHandler.FaultAction)
            {
                throw ExceptionMarshallingErrorHandler.Deserialize(reply.GetBody<string>());
            }
        }
    }
}
