/*
 * Each operation has a blocking form, and all except ExecuteWithMessages, Exists,
 * FetchPivotDataSet and VerifyDelete also have a Task form. Every operation takes an
 * IDataStoreContext. Fetches return either serializers or a chunked IPrmDataStream, and saves
 * return SyncRowData with a DateTime.
 */
using System;
using System.Threading.Tasks;
using Neo.Core;

namespace cyviRix.Framework.Interfaces
{
    /// <summary>
    /// The data service a front end data store calls: over WCF on the client, in process on the server.
    /// </summary>
    public interface IFrontEndSqlDataService
    {
        /// <summary>
        /// Counts the rows the fetch specification matches; timeout travels with the call.
        /// </summary>
        int CountRows(IFetchSpecification fetchSpec, int timeout, IDataStoreContext ctx);
        Task<int> CountRowsAsync(IFetchSpecification fetchSpec, int timeout, IDataStoreContext ctx);
        /// <summary>
        /// Runs a command array in one call and returns a pair of ints.
        /// </summary>
        Tuple<int, int> ExecuteNonQuery(IDataStoreCommand[] dsc, IDataStoreContext ctx);
        Task<Tuple<int, int>> ExecuteNonQueryAsync(IDataStoreCommand[] dsc, IDataStoreContext ctx);
        /// <summary>
        /// Returns the scalar value together with an int.
        /// </summary>
        Tuple<object, int> ExecuteScalar(IDataStoreCommand dsc, IDataStoreContext ctx);
        Task<Tuple<object, int>> ExecuteScalarAsync(IDataStoreCommand dsc, IDataStoreContext ctx);
        object ExecuteWithMessages(IDataStoreCommand dsc, IDataStoreContext ctx);
        bool Exists(string tableName, object[] primaryKeys, IDataStoreContext ctx);
        string FetchPivotDataSet(IFetchSpecification fetchSpec, string pivotColumn, string[] pivotValues, IDataStoreContext ctx);
        /// <summary>
        /// Finds one row by table name and primary key values, with eMapArgs passed alongside.
        /// </summary>
        IPrmDataTableSerializer FetchRow(string tableName, object[] eMapArgs, object[] pkvalues, IDataStoreContext ctx);
        Task<IPrmDataTableSerializer> FetchRowAsync(string tableName, object[] eMapArgs, object[] pkvalues, IDataStoreContext ctx);
        IPrmDataSetSerializer FetchRows(IFetchSpecification fetchSpec, int timeout, IDataStoreContext ctx);
        Task<IPrmDataSetSerializer> FetchRowsAsync(IFetchSpecification fetchSpec, int timeout, IDataStoreContext ctx);
        /// <summary>
        /// Here timeout follows ctx, whereas CountRows and FetchRows take it before ctx.
        /// </summary>
        IPrmDataSetSerializer FetchStoredProcedure(bool useBusinessObjects, string storedProcedure, object[] args, IDataStoreContext ctx, int timeout);
        Task<IPrmDataSetSerializer> FetchStoredProcedureAsync(bool useBusinessObjects, string storedProcedure, object[] args, IDataStoreContext ctx, int timeout);
        /// <summary>
        /// The PDS forms give the same results as an IPrmDataStream that is read in chunks through
        /// GetData.
        /// </summary>
        IPrmDataStream PDSFetchRow(string tableName, object[] eMapArgs, object[] pkvalues, IDataStoreContext ctx);
        Task<IPrmDataStream> PDSFetchRowAsync(string tableName, object[] eMapArgs, object[] pkvalues, IDataStoreContext ctx);
        IPrmDataStream PDSFetchRows(IFetchSpecification fetchSpec, int timeout, IDataStoreContext ctx);
        Task<IPrmDataStream> PDSFetchRowsAsync(IFetchSpecification fetchSpec, int timeout, IDataStoreContext ctx);
        IPrmDataStream PDSFetchStoredProcedure(bool useBusinessObjects, string storedProcedure, object[] args, IDataStoreContext ctx, int timeout);
        Task<IPrmDataStream> PDSFetchStoredProcedureAsync(bool useBusinessObjects, string storedProcedure, object[] args, IDataStoreContext ctx, int timeout);
        /// <summary>
        /// Unlike the client ISqlDataService, which takes an IPrmDataStream and returns a pair,
        /// this takes a serializer and adds an IPrmDataStream as a third item.
        /// </summary>
        Tuple<SyncRowData, DateTime, IPrmDataStream> PDSSaveChangesInDataSet(IPrmDataSetSerializer pdss, IDataStoreCommand[] dscs, IDataStoreContext ctx, int prmDataStreamSize);
        Task<Tuple<SyncRowData, DateTime, IPrmDataStream>> PDSSaveChangesInDataSetAsync(IPrmDataSetSerializer pdss, IDataStoreCommand[] dscs, IDataStoreContext ctx, int prmDataStreamSize);
        Tuple<SyncRowData, DateTime> SaveChangesInDataSet(IPrmDataSetSerializer pdss, IDataStoreCommand[] dscs, IDataStoreContext ctx, int timeout);
        Task<Tuple<SyncRowData, DateTime>> SaveChangesInDataSetAsync(IPrmDataSetSerializer pdss, IDataStoreCommand[] dscs, IDataStoreContext ctx, int timeout);
        bool VerifyDelete(string tableName, object[] primaryKeys, IDataStoreContext ctx);
    }
}
