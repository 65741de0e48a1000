using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Reflection;
using cyviRix.Framework.Context;
using cyviRix.Framework.Interfaces;
using cyviRix.Framework.NeoWrapper;
using Neo.Database;
using Xunit;

namespace Framework.Tests
{
    [Collection("WcfServer")]
    public class DataWcfTests
    {
        [Fact]
        public void J27_a_client_context_reaches_SqlDataService_which_stops_at_sql_server()
        {
            // the client's AppServer is the fixture's; its database is on a SQL Server that isn't there
            var appServer = new PRMServerContext("127.0.0.1", int.Parse(ConfigurationManager.AppSettings["WcfTestPort"]), "127.0.0.1", "PrmTest", false);

            // the session a logon (AD or SQL Server, not here) would have given this client
            string session = Framework.WCFExtensions.ExceptionMarshallingMessageInspector.SessionId;
            cyviRix.Framework.Security.SecurityManager.SessionSetData(session, "UserSID", "S-1-5-21-1");
            cyviRix.Framework.Security.SecurityManager.SessionSetData(session, "UserName", "j27");

            using (var oc = ObjectContextFactory.CreateDefaultObjectContext(appServer, "J27"))
            {
                var command = new DbObjectContextCommand("GetUniqueID");
                command.AddParameter("@TableName", "Patient");

                var ex = Record.Exception(() => oc.ExecuteScalar(command));

                Assert.IsType<SqlException>(ex);

                // a fetch with a qualifier travels to the server too
                var fetchEx = Record.Exception(() => oc.GetObjects<DtPatient>(new Neo.Core.FetchSpecification(new DtPatientMap(), Neo.Core.Qualifier.Format("LastName = {0}", "Ann"))));

                Assert.IsType<SqlException>(fetchEx?.GetBaseException());

                // the Task form of the call reaches the same operation of the server
                var store = (FrontEndSqlDatastore)oc.DbDataStore;
                var asyncEx = Record.Exception(() => store.ExecuteScalarAsync<object>(command).GetAwaiter().GetResult());

                Assert.IsType<SqlException>(asyncEx);

                // with UsePRMDataStream on, the fetch goes through the PDS operations to the same boundary
                typeof(FrontEndSqlDatastore).GetField("usePrmDataStream", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(store, true);
                Assert.IsType<SqlException>(Record.Exception(() => oc.GetObjects<DtPatient>(new Neo.Core.FetchSpecification(new DtPatientMap()))).GetBaseException());
                // a save puts the changes into the stream; the client program publishes its runtime context
                AppDomain.CurrentDomain.SetData("RuntimeContext", new ClientRuntimeContext(appServer));
                oc.CreateObject(typeof(DtPatient), new object[] { Guid.NewGuid() });
                var saveEx = Record.Exception(() => oc.SaveChanges(true, 30));
                AppDomain.CurrentDomain.SetData("RuntimeContext", null);
                Assert.IsType<SqlException>(saveEx.GetBaseException());
            }
        }
    }
}
