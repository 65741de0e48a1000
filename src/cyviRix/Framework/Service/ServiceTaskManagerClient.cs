/*
 * Client-side wrappers, each forwarding one call to IServiceTaskManager over a pooled WCF
 * connection to the server of the given runtime context. Polling tasks start with autoDispose
 * false, so their ID stays valid for IsComplete, GetResult and Cancel until Dispose is called.
 * RunAsyncTask instead starts a fire-and-forget task.
 */
using System;
using System.Security.Principal;
using cyviRix.Framework.Context;
using cyviRix.Framework.Interfaces;
using cyviRix.Framework.Net;
using cyviRix.Framework.Security;
using cyviRix.Framework.Util;
using Neo.Core.Util;

namespace cyviRix.Framework.Service
{
    public static class ServiceTaskManagerClient
    {
        public static Guid StartPollingTask(IClientRuntimeContext clientRuntimeContext, string typeName, params object[] parameters)
        {
            return WCFConnectionCache.Invoke((IServiceTaskManager service) =>
             {
                 // The server database and the client context are sent as the contexts, and the
                 // client's own machine name goes along with them.
                 return service.StartServerAsyncTask(typeName, parameters,
                    false, new IContext[] { clientRuntimeContext.Server.PrmDatabase, clientRuntimeContext }, System.Environment.MachineName);
             }, clientRuntimeContext.Server.GetURI, poolable: true);
        }

        public static Guid StartPollingTask(IClientRuntimeContext clientRuntimeContext, Type type, params object[] parameters)
        {
            return WCFConnectionCache.Invoke((IServiceTaskManager service) =>
            {
                return service.StartServerAsyncTaskType(type, parameters,
                    false, new IContext[] { clientRuntimeContext.Server.PrmDatabase, clientRuntimeContext }, System.Environment.MachineName);
            }, clientRuntimeContext.Server.GetURI, poolable: true);
        }

        public static bool IsComplete(IClientRuntimeContext clientRuntimeContext, Guid id, out string message, out int percentComplete)
        {
            // Locals are needed because a lambda cannot use the method's out parameters; their
            // values are copied back after the call.
            bool isComplete = false;
            string _message = null;
            int _percentComplete = 0;
            WCFConnectionCache.Invoke((IServiceTaskManager service) =>
            {
                service.GetStatus(id, out isComplete, out _message, out _percentComplete);
            }, clientRuntimeContext.Server.GetURI, poolable: true);

            message = _message;
            percentComplete = _percentComplete;
            return isComplete;
        }

        public static void Cancel(IClientRuntimeContext clientRuntimeContext, Guid id)
        {
            WCFConnectionCache.Invoke((IServiceTaskManager service) =>
            {
                service.Cancel(id);
            }, clientRuntimeContext.Server.GetURI, poolable: true);
        }
        
        public static void Dispose(IClientRuntimeContext clientRuntimeContext, System.Guid id)
        {
            WCFConnectionCache.Invoke((IServiceTaskManager service) =>
            {
                service.Dispose(id);
            }, clientRuntimeContext.Server.GetURI, poolable: true);
        }

        public static object GetResult(IClientRuntimeContext clientRuntimeContext, System.Guid id)
        {
            return WCFConnectionCache.Invoke((IServiceTaskManager service) =>
            {
                return service.GetResult(id); 
            }, clientRuntimeContext.Server.GetURI, poolable: true);
        }

        public static void RunAsyncTask(IClientRuntimeContext ctx, string typeName, IContext[] contexts, params object[] parameters)
        {
            WCFConnectionCache.Invoke((IServiceTaskManager service) =>
            {
                // autoDispose is true and the returned ID is discarded, so the task removes itself
                // when it finishes and cannot be polled.
                return service.StartServerAsyncTask(typeName, parameters, true, contexts, System.Environment.MachineName);
            }, ctx.Server.GetURI, poolable: true );
        }
    }
}
