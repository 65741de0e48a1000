/*
 * Decompresses each incoming request on the service side by calling
 * CustomMessageHandler.RecvMessage, and compresses each reply by calling SendMessage. Both replace
 * the message through ref. Verbose tracing depends on WCFErrorCount.WCFTraceVerbose, and any
 * failure is recorded with WCFErrorCount.TraceError and then rethrown.
 */
using System;

using System.IO.Compression;

using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System.ServiceModel;

namespace Framework.WCFExtensions
{
    public class CustomMessageInspector : IDispatchMessageInspector
    {
        object IDispatchMessageInspector.AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            try
            {
                if (WCFErrorCount.WCFTraceVerbose)
                {
                    System.Diagnostics.Trace.WriteLine($"{DateTime.Now,19} WCF Request - {request?.Headers.To} {request?.Headers.Action} {request?.Headers.MessageId}");
                }
                CustomMessageHandler.RecvMessage(ref request);
            }
            catch (Exception ex)
            {
                WCFErrorCount.TraceError(ex, "WCF AfterReceiveRequest");
                throw;
            }
            // No correlation state is needed, because BeforeSendReply ignores it.
            return null;
        }

        void IDispatchMessageInspector.BeforeSendReply(ref Message reply, object correlationState)
        {
            try
            {
                // Tracing skips a null reply, and SendMessage also returns straight away on null.
                if (WCFErrorCount.WCFTraceVerbose && reply != null)
                {
                    System.Diagnostics.Trace.WriteLine($"{DateTime.Now,19} WCF Reply   -  {reply?.Headers.From} {reply?.Headers.Action} {reply?.Headers.RelatesTo}");
                }
                CustomMessageHandler.SendMessage(ref reply);
            }
            catch (Exception ex)
            {
                WCFErrorCount.TraceError(ex, "WCF BeforeSendReply");
                throw;
            }
        }
    }
}
