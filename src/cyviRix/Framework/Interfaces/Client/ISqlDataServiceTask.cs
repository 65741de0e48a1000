/*
 * GetPDS alone has no Task form. Unlike the client ISqlDataService, this contract offers no
 * CountRows, ExecuteWithMessages, Exists, FetchPivotDataSet or VerifyDelete. Parameters and
 * results typed as interfaces get their concrete types from
 * NeoWrapper.DataServiceKnownTypes.GetKnownTypes. A new implementation type must therefore be
 * returned there before it can travel over the wire.
 */
using System;
using System.ServiceModel;
using System.Threading.Tasks;
using Neo.Core;

namespace cyviRix.Framework.Interfaces.Client
{
    /// <summary>
    /// The client's view of the second data service endpoint (same name and operations as
    /// Interfaces.Server.ISqlDataServiceTask), with each operation X in its sync and its Task form XAsync.
    /// </summary>
    [ServiceContract]
    [ServiceKnownType("GetKnownTypes", typeof(NeoWrapper.DataServiceKnownTypes))]
    public interface ISqlDataServiceTask
    {
        /// <summary>
        /// Runs the command array in one call and returns two ints as a tuple; ExecuteNonQueryAsync
        /// yields the same pair.
        /// </summary>
        [OperationContract]
        Tuple<int, int> ExecuteNonQuery(IDataStoreCommand[] dsc, IDataStoreContext ctx);

        [OperationContract]
        Task<Tuple<int, int>> ExecuteNonQueryAsync(IDataStoreCommand[] dsc, IDataStoreContext ctx);

        /// <summary>
        /// Returns the scalar value paired with an int.
        /// </summary>
        [OperationContract]
        Tuple<object, int> ExecuteScalar(IDataStoreCommand dsc, IDataStoreContext ctx);

        [OperationContract]
        Task<Tuple<object, int>> ExecuteScalarAsync(IDataStoreCommand dsc, IDataStoreContext ctx);

        /// <summary>
        /// Fetches one row by table name and primary key values, with eMapArgs passed through.
        /// </summary>
        [OperationContract]
        IPrmDataTableSerializer FetchRow(string tableName, object[] eMapArgs, object[] pkvalues, IDataStoreContext ctx);

        [OperationContract]
        Task<IPrmDataTableSerializer> FetchRowAsync(string tableName, object[] eMapArgs, object[] pkvalues, IDataStoreContext ctx);

        /// <summary>
        /// Returns the rows that match the fetch specification as a dataset serializer; here
        /// timeout comes before ctx.
        /// </summary>
        [OperationContract]
        IPrmDataSetSerializer FetchRows(IFetchSpecification fetchSpec, int timeout, IDataStoreContext ctx);

        [OperationContract]
        Task<IPrmDataSetSerializer> FetchRowsAsync(IFetchSpecification fetchSpec, int timeout, IDataStoreContext ctx);

        /// <summary>
        /// In the stored-procedure calls, timeout is the last parameter, after ctx, unlike
        /// FetchRows; useBusinessObjects and args go with the procedure name.
        /// </summary>
        [OperationContract]
        IPrmDataSetSerializer FetchStoredProcedure(bool useBusinessObjects, string storedProcedure, object[] args, IDataStoreContext ctx, int timeout);

        [OperationContract]
        Task<IPrmDataSetSerializer> FetchStoredProcedureAsync(bool useBusinessObjects, string storedProcedure, object[] args, IDataStoreContext ctx, int timeout);

        /// <summary>
        /// The only operation that has neither a Task form nor a context argument.
        /// </summary>
        [OperationContract]
        IPrmDataStream GetPDS();

        /// <summary>
        /// The PDS forms return the same results as an IPrmDataStream, which is read in chunks
        /// through GetData.
        /// </summary>
        [OperationContract]
        IPrmDataStream PDSFetchRow(string tableName, object[] eMapArgs, object[] pkvalues, IDataStoreContext ctx);

        [OperationContract]
        Task<IPrmDataStream> PDSFetchRowAsync(string tableName, object[] eMapArgs, object[] pkvalues, IDataStoreContext ctx);

        [OperationContract]
        IPrmDataStream PDSFetchRows(IFetchSpecification fetchSpec, int timeout, IDataStoreContext ctx);

        [OperationContract]
        Task<IPrmDataStream> PDSFetchRowsAsync(IFetchSpecification fetchSpec, int timeout, IDataStoreContext ctx);

        [OperationContract]
        IPrmDataStream PDSFetchStoredProcedure(bool useBusinessObjects, string storedProcedure, object[] args, IDataStoreContext ctx, int timeout);

        [OperationContract]
        Task<IPrmDataStream> PDSFetchStoredProcedureAsync(bool useBusinessObjects, string storedProcedure, object[] args, IDataStoreContext ctx, int timeout);

        /// <summary>
        /// The changes travel as an IPrmDataStream plus prmDataStreamSize; SaveChangesInDataSet
        /// sends a serializer and a timeout instead. Both return SyncRowData and a DateTime.
        /// </summary>
        [OperationContract]
        Tuple<SyncRowData, DateTime> PDSSaveChangesInDataSet(IPrmDataStream pdstream, IDataStoreCommand[] dscs, IDataStoreContext ctx, int prmDataStreamSize);

        [OperationContract]
        Task<Tuple<SyncRowData, DateTime>> PDSSaveChangesInDataSetAsync(IPrmDataStream pdstream, IDataStoreCommand[] dscs, IDataStoreContext ctx, int prmDataStreamSize);

        [OperationContract]
        Tuple<SyncRowData, DateTime> SaveChangesInDataSet(IPrmDataSetSerializer pdss, IDataStoreCommand[] dscs, IDataStoreContext ctx, int timeout);

        [OperationContract]
        Task<Tuple<SyncRowData, DateTime>> SaveChangesInDataSetAsync(IPrmDataSetSerializer pdss, IDataStoreCommand[] dscs, IDataStoreContext ctx, int timeout);
    }
}
