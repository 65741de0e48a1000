/*
 * Each call names a server-side task type by typeName and passes the calling machine's name. Many
 * also pass the database context as a string array, a method name and a params object array.
 * Arguments and results are typed object or as interfaces. The contract therefore registers
 * VersionCheckResult, PRMServerContext, EntityObjectSerializer and the DataServiceKnownTypes list
 * as known types; a runtime value of any other type fails to serialize.
 */
using System.ServiceModel;
using System.Threading.Tasks;

namespace cyviRix.Framework.Interfaces.Client
{
    /// <summary>
    /// The client's view of the sync task manager (same name and operations as
    /// Interfaces.Server.ISyncTaskManager); an XAsync method is the Task form of operation X.
    /// </summary>
    [ServiceContract]
    [ServiceKnownType(typeof(cyviRix.Framework.Util.VersionCheck.VersionCheckResult))]
    [ServiceKnownType(typeof(Context.PRMServerContext)), ServiceKnownType(typeof(Service.EntityObjectSerializer))]
    [ServiceKnownType("GetKnownTypes", typeof(NeoWrapper.DataServiceKnownTypes))]
    public interface ISyncTaskManager
    {
        /// <summary>
        /// Starts the named task with no method name and returns its result as an object; the next
        /// variant returns an IPrmDataSetSerializer instead.
        /// </summary>
        [OperationContract]
        object StartServerSyncTask(string typeName, string[] dbContextIn, string machineName, params object[] parameters);

        [OperationContract]
        IPrmDataSetSerializer StartServerSyncTaskPDSS(string typeName, string[] dbContextIn, string machineName, params object[] parameters);

        /// <summary>
        /// Adds methodName, which picks the method of the task type to call, and returns the rows
        /// as a serializer.
        /// </summary>
        [OperationContract]
        IPrmDataSetSerializer GetDataFromServer(string typeName, string[] dbContextIn, string machineName, string methodName, params object[] parameters);

        [OperationContract]
        Task<IPrmDataSetSerializer> GetDataFromServerAsync(string typeName, string[] dbContextIn, string machineName, string methodName, params object[] parameters);

        [OperationContract]
        object StartServerSyncTaskWithMethod(string typeName, string[] dbContextIn, string machineName, string methodName, params object[] parameters);

        [OperationContract]
        Task<object> StartServerSyncTaskWithMethodAsync(string typeName, string[] dbContextIn, string machineName, string methodName, params object[] parameters);

        /// <summary>
        /// Passes an IPrmServerContext in place of the string-array context; PRMServerContext is
        /// registered as a known type for it.
        /// </summary>
        [OperationContract]
        object StartServerSyncTaskContext(string typeName, IPrmServerContext serverContext, string machineName, string methodName, params object[] parameters);

        [OperationContract]
        Task<object> StartServerSyncTaskContextAsync(string typeName, IPrmServerContext serverContext, string machineName, string methodName, params object[] parameters);

        /// <summary>
        /// The entity objects travel in an IEntityObjectSerializer, placed before the params array
        /// because params must come last.
        /// </summary>
        [OperationContract]
        object StartServerSyncTaskWithMethodEntityObject(string typeName, string[] dbContextIn, string machineName, string methodName, IEntityObjectSerializer eos, params object[] parameters);

        /// <summary>
        /// Takes no database context or parameters and returns a string.
        /// </summary>
        [OperationContract]
        string LoadSpreadXml(string typeName, string machineName);
    }
}
