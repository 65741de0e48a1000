/*
 * Checks that the PRM serializers carry data through a BinaryFormatter round trip. The data
 * covered is DataSets with their row states and original values, a write that fails, server
 * context rows merged into a client ObjectContext, stored-procedure results with a large property,
 * parameter lists, and objects streamed through PrmDataStream. OverTheWire plays the wire by
 * serializing to memory and reading back. MakeDataSet builds the shared data, with rows in every
 * state. SerPatientMap gives the stored-procedure test a table whose Notes column is a large
 * property.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using cyviRix.Framework.NeoWrapper;
using Neo.Core;
using Neo.Database;
using Xunit;

namespace Framework.Tests
{
    /// <summary>A table whose Notes the data store leaves out unless asked (a large property).</summary>
    public class SerPatientMap : DataTestMap, IEntityMap
    {
        /// <summary>
        /// Declares the SerPatient table with three columns; Notes is the column the
        /// stored-procedure test sends back as "Notes.LargeProperty".
        /// </summary>
        public SerPatientMap() : base("SerPatient", ("Uid", typeof(Guid)), ("Name", typeof(string)), ("Notes", typeof(string)))
        {
            // With Notes marked large, the test below expects a client row's existing Notes to
            // survive a result that carries null for it.
            LargeProperties = new[] { "Notes" };
        }

        IEntityObjectList IEntityMap.CreateEntityList(System.Collections.IEnumerable objects) => null;
    }

    public class SerializationTests
    {
        /// <summary>
        /// Not marked [Serializable], so BinaryFormatter throws when it meets an instance; the
        /// write-failure test relies on that.
        /// </summary>
        class NotSerializable { }

        /// <summary>
        /// Serializes and deserializes in one MemoryStream, so every serializer under test must
        /// survive BinaryFormatter as it would on a real hop.
        /// </summary>
        static T OverTheWire<T>(T obj)
        {
            var bf = new BinaryFormatter();
            using (var ms = new MemoryStream())
            {
                bf.Serialize(ms, obj);
                // Rewinds to the start; without this Deserialize would read at the end of the
                // stream and fail.
                ms.Position = 0;
                return (T)bf.Deserialize(ms);
            }
        }

        /// <summary>
        /// Rows end up in every state: Anna Modified, the second patient Unchanged, Carl Deleted,
        /// Dora Added; visit 1 Deleted, visit 2 Modified, visit 3 Unchanged.
        /// </summary>
        static DataSet MakeDataSet()
        {
            var ds = new DataSet("Clinic");
            var patient = ds.Tables.Add("Patient");
            patient.Columns.Add("Uid", typeof(Guid));
            patient.Columns.Add("Name", typeof(string));
            patient.Columns.Add("Born", typeof(DateTime));
            patient.Columns.Add("Balance", typeof(decimal));
            patient.Columns.Add("Photo", typeof(byte[]));
            patient.PrimaryKey = new[] { patient.Columns["Uid"] };
            ds.ExtendedProperties["Window"] = TimeSpan.FromMinutes(5);
            var visit = ds.Tables.Add("Visit");
            visit.Columns.Add("Id", typeof(int));
            visit.Columns.Add("PatientUid", typeof(Guid));
            visit.Columns.Add("Note", typeof(string));
            visit.PrimaryKey = new[] { visit.Columns["Id"] };
            var uids = new[] { Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid() };
            patient.Rows.Add(uids[0], "Ann", new DateTime(1970, 1, 2), 12.34m, new byte[] { 1, 2, 3 });
            // The null for Name is stored as DBNull, so this row carries DBNull in Name, Born and
            // Photo, next to a zero decimal.
            patient.Rows.Add(uids[1], null, DBNull.Value, 0m, DBNull.Value);
            patient.Rows.Add(uids[2], "Carl", new DateTime(2001, 5, 6, 7, 8, 9), -5.5m, new byte[0]);
            for (int i = 1; i <= 3; i++)
                visit.Rows.Add(i, uids[i - 1], "visit " + i);
            // Committing first gives these rows original versions, so the edits below make
            // Modified and Deleted rows; deleting a row still Added would remove it outright.
            ds.AcceptChanges();
            patient.Rows.Add(Guid.NewGuid(), "Dora", DateTime.Today, 1m, new byte[] { 9 });
            patient.Rows[0]["Name"] = "Anna";
            patient.Rows[2].Delete();
            visit.Rows[1]["Note"] = DBNull.Value;
            visit.Rows[0].Delete();
            return ds;
        }

        [Fact]
        public void DataSetCrossesTheWireWithRowsValuesAndStates()
        {
            // Current values are compared only for rows not deleted, because reading the current
            // version of a Deleted row throws. Original values are compared only for Deleted and
            // Modified rows, because Added rows have none.
            var ds = MakeDataSet();
            var pdss = OverTheWire(new PrmDataSetSerializer(ds));
            Assert.True(pdss.Length > 0);
            var back = pdss.LoadIntoNewDataSet();
            Assert.Equal(2, back.Tables.Count);
            Assert.Equal(TimeSpan.FromMinutes(5), back.ExtendedProperties["Window"]);
            foreach (DataTable dt in ds.Tables)
            {
                var bt = back.Tables[dt.TableName];
                Assert.Equal(dt.Rows.Count, bt.Rows.Count);
                for (int r = 0; r < dt.Rows.Count; r++)
                {
                    DataRow a = dt.Rows[r], b = bt.Rows[r];
                    Assert.Equal(a.RowState, b.RowState);
                    foreach (DataColumn c in dt.Columns)
                    {
                        if (a.RowState != DataRowState.Deleted)
                            Assert.Equal(a[c.ColumnName], b[c.ColumnName]);
                        if (a.RowState == DataRowState.Deleted || a.RowState == DataRowState.Modified)
                            Assert.Equal(a[c.ColumnName, DataRowVersion.Original], b[c.ColumnName, DataRowVersion.Original]);
                    }
                }
            }

            // Second part: a reader over two tables; NextResult moves to the next table and "|"
            // marks each end, so rows 1, 2 and 100, 200 give 1, 2, "|", 100, 200, "|".
            var two = new DataSet();
            two.Tables.Add("A").Columns.Add("V", typeof(int));
            two.Tables.Add("B").Columns.Add("V", typeof(int));
            foreach (int v in new[] { 1, 2 }) { two.Tables[0].Rows.Add(v); two.Tables[1].Rows.Add(v * 100); }
            var reader = new PrmSerializerDataReader(new PrmDataSetSerializer(two));     // UseBusinessObjects off
            var read = new List<object>();
            do { while (reader.Read()) read.Add(reader.GetValue(0)); read.Add("|"); } while (reader.NextResult());
            Assert.Equal(new object[] { 1, 2, "|", 100, 200, "|" }, read);
        }

        [Fact]
        public void WriteFailureReachesTheReceiver()
        {
            var ds = MakeDataSet();
            ds.Tables["Visit"].ExtendedProperties["Lock"] = new NotSerializable();
            // A non-serializable extended property on Visit makes the write throw.
            var ex = Assert.ThrowsAny<Exception>(() => OverTheWire(new PrmDataSetSerializer(ds)));
            // Walks inward until an exception mentions WriteToStream; if none does, it stops at
            // the innermost one and the table check fails.
            while (ex.InnerException != null && !ex.Message.Contains("WriteToStream"))
                ex = ex.InnerException;
            Assert.Contains("Table:Visit", ex.Message);
        }

        [Fact]
        public void ContextRowsLoadIntoClientContextThroughTheDataReader()
        {
            // Server and client contexts are built with a null data store, so all rows come only
            // from the DataSets filled here.
            var server = new ObjectContext((IDataStore)null);
            var ds = MakeDataSet();
            // Commits the deletes: Carl and visit 1 vanish, so the server sends 3 patients and 2
            // visits, all Unchanged.
            ds.AcceptChanges();
            foreach (DataTable t in ds.Tables)
                server.DataSet.Tables.Add(t.Copy());
            var pdss = new PrmDataSetSerializer(server, false);
            pdss.UseBusinessObjects = true;     // as the server side does (LoadAccessControl, ValidateUserTask)
            pdss = OverTheWire(pdss);

            var client = new ObjectContext((IDataStore)null);
            var patient = client.DataSet.Tables.Add("Patient");
            foreach (DataColumn c in ds.Tables["Patient"].Columns)
                patient.Columns.Add(c.ColumnName, c.DataType);
            patient.PrimaryKey = new[] { patient.Columns["Uid"] };
            // A client row the server doesn't have; the row counts asserted below require it to be
            // gone after the load.
            patient.Rows.Add(Guid.NewGuid(), "stale");
            // Shares its Uid with the server's second patient, whose Name is DBNull, so after the
            // load "old name" must be replaced by DBNull.
            patient.Rows.Add(ds.Tables["Patient"].Rows[1]["Uid"], "old name");
            client.DataSet.AcceptChanges();

            pdss.UseBusinessObjects = true;     // as SyncTaskManager.GetDataFromServer does
            var list = pdss.LoadIntoObjectStore(client, true, true);
            Assert.Equal(3, list.Count);
            foreach (DataTable dt in ds.Tables)
            {
                var ct = client.DataSet.Tables[dt.TableName];
                Assert.Equal(dt.Rows.Count, ct.Rows.Count);
                foreach (DataRow a in dt.Rows)
                {
                    // Rows are matched by their first column (Uid or Id), so the order in which
                    // the client table holds them does not matter.
                    var b = ct.Rows.Cast<DataRow>().Single(r => r[0].Equals(a[0]));
                    Assert.Equal(a.ItemArray, b.ItemArray);
                    Assert.Equal(DataRowState.Unchanged, b.RowState);
                }
            }
        }

        [Fact]
        public void StoredProcedureResultsKeepLargePropertiesOfTheClient()
        {
            // The first result names the target table and the second holds its rows, in the shape
            // FillBusinessObjects reads from a SQL reader.
            var names = new DataTable();
            names.Columns.Add("TableName", typeof(string));
            names.Rows.Add("SerPatient");
            var rows = new DataTable();
            rows.Columns.Add("Uid", typeof(Guid));
            rows.Columns.Add("Name", typeof(string));
            rows.Columns.Add("Notes.LargeProperty", typeof(string));
            Guid known = Guid.NewGuid(), fresh = Guid.NewGuid();
            // Notes is null in both results: "known" exists on the client with "long notes", and
            // "fresh" is new.
            rows.Rows.Add(known, "New", null);
            rows.Rows.Add(fresh, "Other", null);
            var pdss = new PrmDataSetSerializer(true);      // as SqlDataServiceCommon fills it from the SQL reader
            pdss.FillBusinessObjects(new DataTableReader(new[] { names, rows }));
            pdss = OverTheWire(pdss);

            var client = new ObjectContext((IDataStore)null);
            var patient = client.GetDataTable("SerPatient");
            patient.Rows.Add(known, "Old", "long notes");
            patient.AcceptChanges();
            pdss.LoadIntoObjectStore(client, false, true);

            Assert.Equal(2, patient.Rows.Count);
            // Name takes the server's "New" while Notes keeps the client's "long notes", so a null
            // large property does not overwrite.
            Assert.Equal(new object[] { known, "New", "long notes" }, patient.Rows.Find(known).ItemArray);
            Assert.Equal("Other", patient.Rows.Find(fresh)["Name"]);
            Assert.Contains(ObjectContext.EntityMapFactory.GetMap("SerPatient"), client.LoadedEntities);
        }

        [Fact]
        public void ParameterListCrossesTheWire()
        {
            var uid = Guid.NewGuid();
            // Covers a Guid, a string, DBNull and a non-default InputOutput direction; the loop
            // checks name, value and direction at each position, so order must be kept too.
            var list = new List<IDataParameter> {
                new DbDataParameter { ParameterName = "@uid", Value = uid },
                new DbDataParameter { ParameterName = "@name", Value = "x" },
                new DbDataParameter { ParameterName = "@none", Value = DBNull.Value },
                new DbDataParameter { ParameterName = "@count", Value = 7, Direction = ParameterDirection.InputOutput },
            };
            var back = OverTheWire(new PrmDataParametersSerializer(list)).DataParameters;
            Assert.Equal(4, back.Count);
            for (int i = 0; i < list.Count; i++)
            {
                Assert.Equal(list[i].ParameterName, back[i].ParameterName);
                Assert.Equal(list[i].Value, back[i].Value);
                Assert.Equal(list[i].Direction, back[i].Direction);
            }
        }

        [Fact]
        public void LargeObjectGoesThroughPrmDataStreamInChunks()
        {
            // 2000 short strings make an object large enough to cross the stream in more than one
            // piece.
            var big = new List<string>();
            for (int i = 0; i < 2000; i++)
                big.Add("line " + i);
            var outgoing = new PrmDataStream(big);
            Assert.Equal(big, (List<string>)PDSUtility.GetObject(outgoing, 1000));
            var incoming = new PrmDataStream();
            // Both routes get the same 1000 argument, so equal lengths show that writing and
            // reading produce the same stream.
            PDSUtility.PutObject(incoming, big, 1000);
            Assert.Equal(outgoing.Length, incoming.Length);
            Assert.Equal(big, (List<string>)incoming.GetObject());
        }
    }
}
