/*
 * Defines the WCF contract that runs server code named by a type name, and optionally by a method
 * name. Each call passes a database as a string array, or as an IPrmServerContext in
 * StartServerSyncTaskContext, together with the caller's machine name and extra parameters.
 * Object-typed parameters and results can carry VersionCheckResult, PRMServerContext or
 * EntityObjectSerializer values. These are declared as known types beside the data service types,
 * which also cover the IPrmDataSetSerializer results.
 */
using System.ServiceModel;

namespace cyviRix.Framework.Interfaces.Server
{
    /// <summary>
    /// Runs tasks on the application server and returns their results, as the server implements it.
    /// The client calls it through Interfaces.Client.ISyncTaskManager, which adds Task forms.
    /// </summary>
    [ServiceContract]
    [ServiceKnownType(typeof(cyviRix.Framework.Util.VersionCheck.VersionCheckResult))]
    [ServiceKnownType(typeof(Context.PRMServerContext)), ServiceKnownType(typeof(Service.EntityObjectSerializer))]
    [ServiceKnownType("GetKnownTypes", typeof(NeoWrapper.DataServiceKnownTypes))]
    public interface ISyncTaskManager
    {
        [OperationContract]
        object StartServerSyncTask(string typeName, string[] dbContextIn, string machineName, params object[] parameters);

        [OperationContract]
        IPrmDataSetSerializer StartServerSyncTaskPDSS(string typeName, string[] dbContextIn, string machineName, params object[] parameters);

        [OperationContract]
        IPrmDataSetSerializer GetDataFromServer(string typeName, string[] dbContextIn, string machineName, string methodName, params object[] parameters);

        [OperationContract]
        object StartServerSyncTaskWithMethod(string typeName, string[] dbContextIn, string machineName, string methodName, params object[] parameters);

        [OperationContract]
        object StartServerSyncTaskContext(string typeName, IPrmServerContext serverContext, string machineName, string methodName, params object[] parameters);

        [OperationContract]
        object StartServerSyncTaskWithMethodEntityObject(string typeName, string[] dbContextIn, string machineName, string methodName, IEntityObjectSerializer eos, params object[] parameters);

        /// <summary>
        /// Returns a string for a type name and machine name, without any database context.
        /// </summary>
        [OperationContract]
        string LoadSpreadXml(string typeName, string machineName);
    }
}
