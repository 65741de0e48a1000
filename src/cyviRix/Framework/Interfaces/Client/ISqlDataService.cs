/*
 * A WCF contract, so the proxy a client builds from it decides what crosses the wire. Parameters
 * and results are typed as interfaces (IFetchSpecification, IDataStoreContext, the serializers),
 * so the data contract serializer learns their concrete types from the GetKnownTypes method of
 * NeoWrapper.DataServiceKnownTypes. A runtime type missing from that list cannot be serialized.
 * Results come back as serializers, IPrmDataStream handles, or tuples that pair a value with an
 * int.
 */
using System;
using System.ServiceModel;
using System.Threading.Tasks;
using Neo.Core;

namespace cyviRix.Framework.Interfaces.Client
{
    /// <summary>
    /// The client's view of the data service (same name and operations as
    /// Interfaces.Server.ISqlDataService); an XAsync method is the Task form of operation X.
    /// </summary>
    [ServiceContract]
    [ServiceKnownType("GetKnownTypes", typeof(NeoWrapper.DataServiceKnownTypes))]
    public interface ISqlDataService
    {
        [OperationContract]
        int CountRows(IFetchSpecification fetchSpec, int timeout, IDataStoreContext ctx);

        /// <summary>
        /// The only Task form in this contract; every other operation blocks the calling thread
        /// until the reply arrives.
        /// </summary>
        [OperationContract]
        Task<int> CountRowsAsync(IFetchSpecification fetchSpec, int timeout, IDataStoreContext ctx);

        /// <summary>
        /// Takes a whole array of commands in one call and returns a pair of ints.
        /// </summary>
        [OperationContract]
        Tuple<int, int> ExecuteNonQuery(IDataStoreCommand[] dsc, IDataStoreContext ctx);

        [OperationContract]
        Tuple<object, int> ExecuteScalar(IDataStoreCommand dsc, IDataStoreContext ctx);

        [OperationContract]
        object ExecuteWithMessages(IDataStoreCommand dsc, IDataStoreContext ctx);

        [OperationContract]
        bool Exists(string tableName, object[] primaryKeys, IDataStoreContext ctx);

        [OperationContract]
        string FetchPivotDataSet(IFetchSpecification fetchSpec, string pivotColumn, string[] pivotValues, IDataStoreContext ctx);

        /// <summary>
        /// Looks up one row by table name and primary key values, with eMapArgs passed alongside.
        /// </summary>
        [OperationContract]
        IPrmDataTableSerializer FetchRow(string tableName, object[] eMapArgs, object[] pkvalues, IDataStoreContext ctx);

        [OperationContract]
        IPrmDataSetSerializer FetchRows(IFetchSpecification fetchSpec, int timeout, IDataStoreContext ctx);

        [OperationContract]
        IPrmDataSetSerializer FetchStoredProcedure(bool useBusinessObjects, string storedProcedure, object[] args, IDataStoreContext ctx, int timeout);

        /// <summary>
        /// The only operation here with no IDataStoreContext argument.
        /// </summary>
        [OperationContract]
        IPrmDataStream GetPDS();

        /// <summary>
        /// PDS operations return the result as an IPrmDataStream that the caller reads in chunks
        /// through GetData, not as a single serializer.
        /// </summary>
        [OperationContract]
        IPrmDataStream PDSFetchRow(string tableName, object[] eMapArgs, object[] pkvalues, IDataStoreContext ctx);

        [OperationContract]
        IPrmDataStream PDSFetchRows(IFetchSpecification fetchSpec, int timeout, IDataStoreContext ctx);

        [OperationContract]
        IPrmDataStream PDSFetchStoredProcedure(bool useBusinessObjects, string storedProcedure, object[] args, IDataStoreContext ctx, int timeout);

        /// <summary>
        /// Sends the changed rows as an IPrmDataStream with its size, whereas SaveChangesInDataSet
        /// sends a serializer and a timeout; both return SyncRowData with a DateTime.
        /// </summary>
        [OperationContract]
        Tuple<SyncRowData, DateTime> PDSSaveChangesInDataSet(IPrmDataStream pdstream, IDataStoreCommand[] dscs, IDataStoreContext ctx, int prmDataStreamSize);

        [OperationContract]
        Tuple<SyncRowData, DateTime> SaveChangesInDataSet(IPrmDataSetSerializer pdss, IDataStoreCommand[] dscs, IDataStoreContext ctx, int timeout);

        [OperationContract]
        bool VerifyDelete(string tableName, object[] primaryKeys, IDataStoreContext ctx);
    }
}
