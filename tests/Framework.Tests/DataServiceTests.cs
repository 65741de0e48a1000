/*
 * Exercises the data service layer against an address where nothing listens. It covers command
 * building with audit columns, the fallback to embedded replication rules, importing entity
 * objects between contexts, lookups in the entity maps, BackgroundSave on its success and failure
 * paths, and external-id tasks that end at the SQL connection. DtUserPrmMap registers a map for
 * one of the embedded replication tables so that validating the rules has something to match.
 * FlakyStore fails its first SaveChanges and succeeds afterwards, so BackgroundSave's behaviour
 * after a failure can be observed without a database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using cyviRix.Framework;
using cyviRix.Framework.Context;
using cyviRix.Framework.Interfaces;
using cyviRix.Framework.NeoWrapper;
using Neo.Core;
using Xunit;

namespace Framework.Tests
{
    /// <summary>The table of the embedded replication rules that has a map here (the other has none).</summary>
    public class DtUserPrmMap : DataTestMap
    {
        /// <summary>
        /// Uid is listed first, so DataTestMap treats it as the primary key.
        /// </summary>
        public DtUserPrmMap() : base("UserPRM", ("Uid", typeof(Guid)), ("LastModifiedDate", typeof(DateTime))) { }
    }

    // with the tests that set a ServerRuntimeContext for the process (the server fixture): not at the same time as them
    [Collection("WcfServer")]
    public class DataServiceTests
    {
        // nothing listens there: the data layer's calls end at the connection to SQL Server
        static DBContext Db() => new DBContext("127.0.0.1", "PrmTest");

        /// <summary>
        /// Looks up maps by table name in the factory that all ObjectContexts share.
        /// </summary>
        static IEntityMap Map(string table) => ObjectContext.EntityMapFactory.GetMap(table);

        [Fact]
        public void J26_PSSqlCommandBuilder_with_SqlModifier_writes_the_audit_columns()
        {
            var user = Guid.NewGuid();
            // The context carries the user guid that the generated SQL is checked for.
            var factory = new PSSqlImplFactory { Context = new DataStoreContext("client", "127.0.0.1", "PrmTest", user, null) };
            var table = new DataSet().Tables.Add("DtPatient");
            Map("DtPatient").UpdateSchema(table, SchemaUpdate.Persist);
            // Values follow the map's column order: Uid, LastName, Age, Notes, LastModifiedDate,
            // LastModifiedByUid.
            var row = table.Rows.Add(Guid.NewGuid(), "Smith", 30, null, DateTime.Now, Guid.Empty);

            var insert = (Neo.SqlClient.SqlCommandBuilder)factory.CreateCommandBuilder(table);
            insert.WriteInsert(Map("DtPatient"), row, table.Columns.Cast<DataColumn>().ToList());

            // The insert takes the time from the server's GetUTCDate() and the user from the
            // context as a literal, instead of sending the row's audit values as parameters.
            Assert.Contains("GetUTCDate()", insert.Command);
            Assert.Contains("'" + user + "'", insert.Command);
            Assert.DoesNotContain("@LastModified", insert.Command);

            // Accepting first means the edits below mark the row Modified, which gives WriteUpdate
            // changes to write.
            row.AcceptChanges();
            row["LastName"] = "Jones";
            // The row's own audit values are changed too, yet the update still carries the
            // context's user.
            row["LastModifiedDate"] = DateTime.Now;
            row["LastModifiedByUid"] = Guid.NewGuid();
            var update = (Neo.SqlClient.SqlCommandBuilder)factory.CreateCommandBuilder(table);
            Assert.True(update.WriteUpdate(Map("DtPatient"), row, false));
            Assert.StartsWith("UPDATE [DtPatient] SET", update.Command);
            Assert.Contains("'" + user + "'", update.Command);
        }

        [Fact]
        public void J29_ReplicationRuleConfig_falls_back_to_the_embedded_rules()
        {
            // With nothing listening at Db(), only the embedded table that has a map here
            // survives, written with MaxRows and its Sequence.
            string xml = new ReplicationRuleConfigUtil().GetConfigXmlWithEntityMapValidation(Db(), false);

            Assert.Equal("<tables MaxRows=\"1000\"><table name=\"UserPRM\" Sequence=\"1\" /></tables>", xml);
            // The ordered list still holds both embedded tables, so the map check filters only the
            // XML text.
            Assert.Equal(new[] { "UserPRM", "ListProductParameter" },
                ReplicationRuleConfig.GetOrderedListBySequence().Select(e => e.GetAttribute("name")).ToArray());
        }

        [Fact]
        public void J30_NeoUtil_imports_an_entity_object_into_another_context()
        {
            var uid = Guid.NewGuid();
            // Neither context has a data store, so the import happens in memory only.
            var source = new ObjectContext((IDataStore)null);
            var patient = source.CreateObject(typeof(DtPatient), new object[] { uid });
            patient.SetProperty("LastName", "Smith");
            var target = new ObjectContext((IDataStore)null);

            // With both flags true, the copy lands in the target as Unchanged even though the
            // source row was newly created.
            var copy = NeoUtil.ImportEntityObject(patient, target, true, true);

            Assert.Same(target, copy.Context);
            Assert.Equal("Smith", copy.GetProperty<string>("LastName"));
            Assert.Equal(DataRowState.Unchanged, copy.RowState);

            patient.SetProperty("LastName", "Jones");
            // A second import of the edited source finds the existing copy by key, updates it in
            // place and leaves it Modified.
            Assert.Same(copy, NeoUtil.ImportEntityObject(patient, target));
            Assert.Equal(DataRowState.Modified, copy.RowState);
            Assert.Equal("Jones", copy.GetProperty<string>("LastName"));
            // Importing an object into its own context is rejected with ArgumentException.
            Assert.Throws<ArgumentException>(() => NeoUtil.ImportEntityObject(patient, source));
        }

        [Fact]
        public void J30_NeoUtil_names_and_columns_from_the_entity_maps()
        {
            // DtBalance's map has the suffix Billing, which is joined to the database name with an
            // underscore; GetMainDatabaseName strips it back to PrmTest.
            Assert.Equal("PrmTest_Billing", NeoUtil.GetDatabaseName(Db(), "DtBalance"));
            Assert.Equal("PrmTest", NeoUtil.GetMainDatabaseName("PrmTest_Billing"));
            // Column checks read the maps: DtPatient has LastModifiedByUid and DtVisit does not,
            // and DtVisit's key is its first column, Uid.
            Assert.True(NeoUtil.IsColumnInTable("LastModifiedByUid", "DtPatient"));
            Assert.False(NeoUtil.IsColumnInTable("LastModifiedByUid", "DtVisit"));
            Assert.Equal(new[] { "Uid" }, NeoUtil.GetPrimaryKey("DtVisit"));
        }

        class Reporter : IReportException
        {
            public readonly List<Tuple<Exception, string>> Reports = new List<Tuple<Exception, string>>();
            /// <summary>
            /// Keeps every reported exception with its source text, in the order reported.
            /// </summary>
            public void ReportException(Exception ex, string source) => Reports.Add(Tuple.Create(ex, source));
        }

        /// <summary>A data store whose first save fails and later ones go through, as a database that comes back.</summary>
        class FlakyStore : IDataStore
        {
            /// <summary>
            /// Incremented with Interlocked because saves run on another thread; starting it at 1
            /// skips the failing first save.
            /// </summary>
            public int Saves;
            public string Database => "PrmTest";
            public string DatabaseServer => "127.0.0.1";
            public PropertyCollection ExtendedProperties { get; } = new PropertyCollection();
            /// <summary>
            /// Only the call whose increment yields 1 throws; every later call returns null as its
            /// sync data.
            /// </summary>
            public SyncRowData SaveChanges(DataSet dataset, IDataStoreCommand[] dscs = null, ICollection<ObjectId> deleteOids = null, int timeout = 30, bool changesOnly = true) =>
                Interlocked.Increment(ref Saves) == 1 ? throw new InvalidOperationException("database gone") : (SyncRowData)null;
            /// <summary>
            /// Reads are not supported because these tests only save.
            /// </summary>
            public bool Exists(string tableName, params object[] primaryKeys) => false;
            public IEntityObject FetchRow(IObjectStore os, string tableName, object[] pkvalues, object[] eMapArgs = null) => throw new NotSupportedException();
            public IEntityObjectList FetchRows(IObjectStore os, IFetchSpecification fetchSpec, bool removeRowsNotReturned, int timeout) => throw new NotSupportedException();
            public IEntityObjectList FetchStoredProcedure(IObjectStore os, string storedProcedure, bool useBusinessObjects = false, int timeout = -1, bool removeRowsNotReturned = false, params object[] parameters) => throw new NotSupportedException();
            public int CountRows(IObjectStore objectStore, IFetchSpecification fetchSpec, int timeout) => throw new NotSupportedException();
            public DataSet FetchDataSet(IFetchSpecification fetchSpec, int timeout) => throw new NotSupportedException();
            public DataSet FetchDataSet(string storedProcedure, params object[] parameters) => throw new NotSupportedException();
            public DataSet FetchDataSet(string storedProcedure, int timeout, params object[] parameters) => throw new NotSupportedException();
            public int ExecuteNonQuery(params IDataStoreCommand[] dscs) => throw new NotSupportedException();
            public object ExecuteScalar(IDataStoreCommand dsc) => throw new NotSupportedException();
        }

        [Fact]
        public void J28_BackgroundSave_saves_on_its_thread_and_reports_the_failure()
        {
            // The context's store points at Db(), where nothing listens, so the save fails at the
            // connection.
            var context = Db().GetObjectContext("J28", true);
            var patient = context.CreateObject(typeof(DtPatient), new object[] { Guid.NewGuid() });
            var reporter = new Reporter();

            using (var save = new BackgroundSave(context, reporter))
            {
                save.Add(patient);
                save.WaitTillDone();
                // The table counts as processed even though its save failed.
                Assert.Equal(new[] { "DtPatient" }, save.ProcessedTableNames);
            }

            // With a reporter, the failure is reported exactly once under a source starting with
            // FNCBackgroundSave, and WaitTillDone does not throw.
            var report = Assert.Single(reporter.Reports);
            Assert.StartsWith("FNCBackgroundSave", report.Item2);
            Assert.NotNull(report.Item1);
            Assert.Equal(DataRowState.Added, patient.RowState);  // not saved, so still to save
        }

        [Fact]
        public async Task J28_BackgroundSave_without_a_reporter_goes_on_after_a_failed_save()
        {
            // Saves starts at 0, so the first save throws and the second one succeeds.
            var context = new ObjectContext(new FlakyStore());
            var first = context.CreateObject(typeof(DtPatient), new object[] { Guid.NewGuid() });
            var second = context.CreateObject(typeof(DtPatient), new object[] { Guid.NewGuid() });

            using (var save = new BackgroundSave(context, null))
            {
                save.Add(first);
                // Without a reporter, the first failure comes out of WaitTillDoneAsync as the
                // store's own InvalidOperationException.
                Assert.IsType<InvalidOperationException>(await Record.ExceptionAsync(save.WaitTillDoneAsync));
                save.Add(second);
                // Retries until a wait ends without an exception, at most 100 times 50 ms, which
                // is about five seconds.
                for (int i = 0; i < 100 && await Record.ExceptionAsync(save.WaitTillDoneAsync) != null; i++)
                    await Task.Delay(50);
            }

            // The failed save leaves the first row Added, while the later successful save accepts
            // the second row.
            Assert.Equal(DataRowState.Added, first.RowState);
            Assert.Equal(DataRowState.Unchanged, second.RowState);
        }

        [Fact]
        public void J28_BackgroundSave_waited_for_on_its_control_thread_accepts_the_saved_rows()
        {
            // Starting Saves at 1 makes the first save succeed.
            var context = new ObjectContext(new FlakyStore { Saves = 1 });
            var patient = context.CreateObject(typeof(DtPatient), new object[] { Guid.NewGuid() });
            // The control is created and used on its own STA thread, which owns it, and
            // BackgroundSave is given that control.
            var ui = new Thread(() =>
            {
                using (var control = new System.Windows.Forms.Control())
                using (var save = new BackgroundSave(context, new Reporter(), control))
                {
                    // Reading Handle creates the window handle, which Windows Forms needs before
                    // calls can be marshalled onto the control.
                    Assert.NotEqual(IntPtr.Zero, control.Handle);
                    save.Add(patient);
                    save.WaitTillDone();
                }
            }) { IsBackground = true };
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();

            Assert.True(ui.Join(20000));
            // The saved row was accepted through the control's thread, leaving it Unchanged.
            Assert.Equal(DataRowState.Unchanged, patient.RowState);
        }

        [Fact]
        public void J41_ids_from_the_database_stop_at_sql_server()
        {
            // the in-process data service lets the SqlException through: the id tasks answer -1
            Assert.Equal(-1, new GetExternalId().Start(Db(), "Patient"));
            // CheckExternalIDServer also answers -1 rather than throwing.
            Assert.Equal(-1, CheckExternalId.CheckExternalIDServer(Db(), "Patient", Guid.NewGuid(), "PatientUid", "A1", "ExternalID"));

            // a data set fetch wraps it in a NeoException, which reaches the caller
            var ex = Assert.Throws<NeoException>(() => new GetNextAlphaAppendedId().Start(Db(), "A", "Patient"));
            // The message carries the executed statement with its literal arguments, and the base
            // exception is SqlClient's SqlException.
            Assert.Contains("EXEC [GetNextAlphaAppendedId] @Seed='A', @TableName='Patient'", ex.Message);
            Assert.IsType<System.Data.SqlClient.SqlException>(ex.GetBaseException());

            // ExternalID runs only in the AppServer process
            Assert.Throws<ApplicationException>(() => Framework_Util.ExternalID(Db(), "Patient", "ExternalID"));
        }
    }
}
