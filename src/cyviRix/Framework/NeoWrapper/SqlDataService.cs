/*
 * Exposes data access operations as a WCF service. Each operation is passed unchanged to one
 * SqlDataServiceCommon, which does all the work, and its result is returned as is. The service
 * behavior gives one instance per client session and allows concurrent calls on it. Calls within a
 * session therefore share that single SqlDataServiceCommon and can reach it from several threads
 * at once. The constructor checks authentication before the worker is created.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Neo.Core;
using Neo.Core.Util;

using cyviRix.Framework;
using cyviRix.Framework.Exceptions;
using cyviRix.Framework.Security;
using cyviRix.Framework.Util;
using System.ServiceModel;
using cyviRix.Framework.Interfaces;


using cyviRix.Framework.Interfaces.Server;
using System.Xml.Serialization;
using cyviRix.Framework.NeoWrapper;
using cyviRix.Framework.CustomAttributes;

namespace cyviRix.Framework.NeoWrapper
{
    /// <summary>
    /// AddressFilterMode.Any makes the endpoint accept messages whatever their To address.
    /// PerSession ties the lifetime of this object and its worker to the client session.
    /// </summary>
    [DependencyInjectionWcfServiceAttribute, ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple, AddressFilterMode = AddressFilterMode.Any)]
    public class SqlDataService : ISqlDataService
    {
        /// <summary>
        /// Created once per instance and shared by every operation of the session.
        /// </summary>
        private SqlDataServiceCommon sdsc;

        public SqlDataService(IAppServerAuditor appServerAuditor)
        {
            //check for hacking attempt
            SecurityManager.VerifyAuthenticated();

            // The worker receives false and the auditor supplied through dependency injection; it
            // is built only after VerifyAuthenticated has returned.
            this.sdsc = new SqlDataServiceCommon(false, appServerAuditor);
        }


        /// <summary>
        /// Timeout and context travel with the fetch specification to the worker unchanged.
        /// </summary>
        public int CountRows(IFetchSpecification fetchSpec, int timeout, IDataStoreContext ctx)
        {
            return sdsc.CountRows(fetchSpec, timeout, ctx);
        }

        /// <summary>
        /// The whole batch of commands goes to the worker in one call, together with the context.
        /// </summary>
        public System.Tuple<int, int> ExecuteNonQuery(IDataStoreCommand[] dsc, IDataStoreContext ctx)
        {
            return sdsc.ExecuteNonQuery(dsc, ctx);
        }

        public System.Tuple<object, int> ExecuteScalar(IDataStoreCommand dsc, IDataStoreContext ctx)
        {
            return sdsc.ExecuteScalar(dsc, ctx);
        }

        public object ExecuteWithMessages(IDataStoreCommand dsc, IDataStoreContext ctx)
        {
            return sdsc.ExecuteWithMessages(dsc, ctx);
        }

        /// <summary>
        /// The table name and key values are forwarded as given; matching them is left to the
        /// worker.
        /// </summary>
        public bool Exists(string tableName, object[] primaryKeys, IDataStoreContext ctx)
        {
            return sdsc.Exists(tableName, primaryKeys, ctx);
        }

        public IPrmDataSetSerializer FetchDataSet(IFetchSpecification fetchSpec, int timeout, IDataStoreContext ctx)
        {
            return sdsc.FetchDataSet(fetchSpec, timeout, ctx);
        }

        public string FetchPivotDataSet(IFetchSpecification fetchSpec, string pivotColumn, string[] pivotValues, IDataStoreContext ctx)
        {
            return sdsc.FetchPivotDataSet(fetchSpec, pivotColumn, pivotValues, ctx);
        }

        public IPrmDataTableSerializer FetchRow(string tableName, object[] eMapArgs, object[] pkvalues, IDataStoreContext ctx)
        {
            return sdsc.FetchRow(tableName, eMapArgs, pkvalues, ctx);
        }

        public IPrmDataSetSerializer FetchRows(IFetchSpecification fetchSpec, int timeout, IDataStoreContext ctx)
        {
            return sdsc.FetchRows(fetchSpec, timeout, ctx);
        }

        public IPrmDataSetSerializer FetchStoredProcedure(bool useBusinessObjects, string storedProcedure, object[] args, IDataStoreContext ctx, int timeout)
        {
            return sdsc.FetchStoredProcedure(useBusinessObjects, storedProcedure, args, ctx, timeout);
        }

        public IPrmDataStream GetPDS()
        {
            return sdsc.GetPDS();
        }
        public IPrmDataStream PDSFetchRow(string tableName, object[] eMapArgs, object[] pkvalues, IDataStoreContext ctx)
        {
            return sdsc.PDSFetchRow(tableName, eMapArgs, pkvalues, ctx);
        }

        public IPrmDataStream PDSFetchRows(IFetchSpecification fetchSpec, int timeout, IDataStoreContext ctx)
        {
            return sdsc.PDSFetchRows(fetchSpec, timeout, ctx);
        }

        public IPrmDataStream PDSFetchStoredProcedure(bool useBusinessObjects, string storedProcedure, object[] args, IDataStoreContext ctx, int timeout)
        {
            return sdsc.PDSFetchStoredProcedure(useBusinessObjects, storedProcedure, args, ctx, timeout);
        }

        /// <summary>
        /// The PDS operations mirror the other operations but exchange data as IPrmDataStream
        /// objects; this save takes a stream size where the others take a timeout.
        /// </summary>
        public System.Tuple<SyncRowData, System.DateTime> PDSSaveChangesInDataSet(IPrmDataStream pdstream, IDataStoreCommand[] dscs, IDataStoreContext ctx, int prmDataStreamSize)
        {
            return sdsc.PDSSaveChangesInDataSet(pdstream, dscs, ctx, prmDataStreamSize);
        }
        /// <summary>
        /// Three overloads accept changes as a DataSet, a byte array or a dataset serializer; only
        /// the byte array overload takes no timeout.
        /// </summary>
        public System.Tuple<SyncRowData, System.DateTime> SaveChangesInDataSet(DataSet dataset, IDataStoreCommand[] dscs, IDataStoreContext ctx, int timeout)
        {
            return sdsc.SaveChangesInDataSet(dataset, dscs, ctx, timeout);
        }

        public System.Tuple<SyncRowData, System.DateTime> SaveChangesInDataSet(byte[] data, IDataStoreCommand[] dscs, IDataStoreContext ctx)
        {
            return sdsc.SaveChangesInDataSet(data, dscs, ctx);
        }

        public Tuple<SyncRowData, System.DateTime> SaveChangesInDataSet(IPrmDataSetSerializer pdss, IDataStoreCommand[] dscs, IDataStoreContext ctx, int timeout)
        {
            return sdsc.SaveChangesInDataSet(pdss, dscs, ctx, timeout);
        }

        /// <summary>
        /// The sender's time is handed to the worker, which returns a time and a number.
        /// </summary>
        public System.Tuple<System.DateTime, double> SendReceiveTest(System.DateTime sendDateTime)
        {
            return sdsc.SendReceiveTest(sendDateTime);
        }

        /// <summary>
        /// Like Exists, this forwards the table name and key values unchanged together with the
        /// context.
        /// </summary>
        public bool VerifyDelete(string tableName, object[] primaryKeys, IDataStoreContext ctx)
        {
            return sdsc.VerifyDelete(tableName, primaryKeys, ctx);
        }
    }
}
