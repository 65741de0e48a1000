/*
 * Defines the WCF contract for background tasks on the server. A start call returns a Guid, and
 * the caller then passes that Guid to GetStatus, Cancel, GetResult and Dispose. DBContext and
 * ClientRuntimeContext are known types for the IContext[] argument, and GetTypeKnownTypes lets
 * StartServerAsyncTaskType receive a System.Type.
 */
using System;
using System.ServiceModel;

namespace cyviRix.Framework.Interfaces
{
    [ServiceContract]
    [ServiceKnownType(typeof(Context.DBContext))]
    [ServiceKnownType(typeof(Context.ClientRuntimeContext))]
    [ServiceKnownType("GetTypeKnownTypes", typeof(NeoWrapper.DataServiceKnownTypes))]
    public interface IServiceTaskManager
    {
        [OperationContract]
        Guid StartServerAsyncTask(string typeName, object[] args, bool autoDispose, IContext[] contexts, string machineName);

        [OperationContract]
        Guid StartServerAsyncTaskType(Type type, object[] args, bool autoDispose, IContext[] contexts, string machineName);

        [OperationContract]
        void GetStatus(Guid taskID, out bool isComplete, out string message, out int percentComplete);

        [OperationContract]
        void Cancel(Guid taskID);

        [OperationContract]
        void Dispose(Guid taskID);

        [OperationContract]
        object GetResult(Guid taskID);
    }
}
