/*
 * Defines a minimal entity map and entity for a three-column table and checks the SQL that
 * PSSqlCommandBuilder writes for insert, update and delete. The map supplies columns, types and
 * the primary key, UpdateSchema builds a matching DataTable, and NewBuilder wires a builder to a
 * store context with no user. Rows are put into added, modified, deleted and unchanged states,
 * then each builder's command text and parameters are compared. Params renders the parameters as
 * name=value text, with DBNull shown as NULL.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using cyviRix.Framework.Interfaces;
using cyviRix.Framework.NeoWrapper;
using Neo.Core;
using Neo.Framework.EntityMap;
using Neo.SqlClient;
using Xunit;

namespace Framework.Tests
{
    public class NeoTests
    {
        /// <summary>An entity map as the product's generated maps define one.</summary>
        public class NeoTestVisitMap : IEntityMap
        {
            /// <summary>
            /// The same array serves as Columns and Attributes. Column and attribute names are
            /// therefore identical, and GetColumnForAttribute maps a name to itself, or to null if
            /// the name is unknown.
            /// </summary>
            static readonly string[] columns = { "Uid", "Note", "Visits" };
            public string TableName => "NeoTestVisit";
            public Type ConcreteObjectType => typeof(NeoTestVisit);
            public string DatabaseSuffix => null;
            public CacheType IsCached => CacheType.None;
            public bool HasCachedObjects => false;
            public bool IsView => false;
            public bool IsUDFView => false;
            public string[] Columns => columns;
            public string[] Attributes => columns;
            public string PrimaryKeyColumn => "Uid";
            public string[] PrimaryKeyColumns => new[] { "Uid" };
            public string[] LargeProperties => new string[0];
            public string[] Relations => new string[0];
            public IEntityObjectList CreateEntityList(IEnumerable objects) => null;
            public bool PropertyInPrimaryKey(string p) => p == "Uid";
            public bool IsObjectCached(ObjectId oid) => false;
            public bool HasColumn(string c) => columns.Contains(c);
            public bool HasRelation(string r) => false;
            public RelationInfo GetRelationInfo(string r) => null;
            public RelationInfo GetRelationInfo(IEntityMap m) => null;
            public void GetForeignRelationInfo(RelationInfo ri, out IEntityMap m, out string c) { m = null; c = null; }
            /// <summary>
            /// Uid maps to Guid and Visits to int; any other name, known or not, maps to string.
            /// </summary>
            public Type GetPropertyType(string p) => p == "Uid" ? typeof(Guid) : p == "Visits" ? typeof(int) : typeof(string);
            public string GetPropertyTypeName(string p) => GetPropertyType(p).Name;
            public int GetPropertyMaxSize(string p) => 100;
            public bool IsRequired(string p) => p == "Uid";
            public bool IsLargeProperty(string p) => false;
            public string GetXmlPropertyRootName(string p) => null;
            public string GetColumnForAttribute(string a, bool throwIfNotFound) => columns.Contains(a) ? a : null;
            /// <summary>
            /// Adds only the missing columns, each with its property type, and makes Uid the
            /// primary key, which Rows.Find in the tests relies on.
            /// </summary>
            public void UpdateSchema(DataTable table, SchemaUpdate update)
            {
                foreach (var c in columns)
                    if (!table.Columns.Contains(c))
                        table.Columns.Add(c, GetPropertyType(c));
                table.PrimaryKey = new[] { table.Columns["Uid"] };
            }
            /// <summary>
            /// Reuses the DataSet's table named TableName if there is one, otherwise adds it, then
            /// applies the schema.
            /// </summary>
            public void UpdateSchemaInDataSet(DataSet ds, SchemaUpdate update) =>
                UpdateSchema(ds.Tables.Contains(TableName) ? ds.Tables[TableName] : ds.Tables.Add(TableName), update);
        }

        /// <summary>
        /// The entity type that the map's ConcreteObjectType names; it only passes the row and
        /// context on to EntityObject.
        /// </summary>
        public class NeoTestVisit : EntityObject
        {
            public NeoTestVisit(DataRow row, ObjectContext context) : base(row, context) { }
        }

        /// <summary>
        /// Pairs the SQL implementation factory with the Context property the builder reads; each
        /// factory gets its own StoreContext.
        /// </summary>
        class ImplFactory : SqlImplFactory, IAMSSqlImplFactory
        {
            public IDataStoreContext Context { get; set; } = new StoreContext();
        }

        /// <summary>The context the audit-column rewrite (SqlModifier) reads the user from: none here.</summary>
        class StoreContext : IDataStoreContext
        {
            public string Server { get; set; } = "127.0.0.1";
            public int Port { get; set; }
            public string Database { get; set; } = "db";
            public string ConnectString => null;
            public string DBContextString => null;
            public ObjectContext GetObjectContext(string applicationComponent, bool performSecurityChecks = true) => null;
            public string AuditDescription { get; set; }
            public AuditModes AuditMode { get; set; }
            public Guid LastModifiedByUid => Guid.Empty;
            public string ClientMachineName => "test";
            public IDataStoreProfiler DataStoreProfiler { get; set; }
            public string DBServer => Server;
            public string AuditType { get; set; }
            public Guid AuditPatientUid { get; set; }
            public bool DisableRetry { get; set; }
        }

        /// <summary>
        /// Every builder targets database "db" and gets a fresh factory, so no state is shared
        /// between the assertions.
        /// </summary>
        static SqlCommandBuilder NewBuilder(DataTable table) => new PSSqlCommandBuilder("db", table, new ImplFactory());

        /// <summary>
        /// Parameters are listed in the order the builder added them, so the assertions also check
        /// that order.
        /// </summary>
        static string Params(SqlCommandBuilder b) =>
            string.Join(", ", b.Parameters.Select(p => p.ParameterName + "=" + (p.Value is DBNull ? "NULL" : p.Value)));

        [Fact]
        public void PSSqlCommandBuilderWritesInsertUpdateDeleteWithParameters()
        {
            var map = new NeoTestVisitMap();
            var table = new DataTable(map.TableName);
            map.UpdateSchema(table, SchemaUpdate.Persist);
            Guid changed = Guid.NewGuid(), gone = Guid.NewGuid(), same = Guid.NewGuid(), added = Guid.NewGuid();
            table.Rows.Add(changed, "old", 1);
            table.Rows.Add(gone, "x", 2);
            table.Rows.Add(same, "y", 3);
            // AcceptChanges makes all three rows Unchanged, so each edit below yields a distinct
            // case: changed, deleted, reassigned to an equal value, and added.
            table.AcceptChanges();
            table.Rows.Find(changed)["Note"] = "new";
            table.Rows.Find(gone).Delete();
            // Visits is assigned its current value, so no column differs from the original.
            table.Rows.Find(same)["Visits"] = 3;
            // The apostrophe and the DBNull show that values travel only as parameters: the
            // command text holds no literals, and the DBNull appears as NULL.
            table.Rows.Add(added, "it's", DBNull.Value);

            var insert = NewBuilder(table);
            // All table columns are passed, so each appears in the column list and in VALUES, in
            // table order.
            insert.WriteInsert(map, table.Rows.Find(added), table.Columns.Cast<DataColumn>().ToList());
            Assert.Equal("INSERT INTO [NeoTestVisit] ([Uid], [Note], [Visits]) VALUES (@Uid, @Note, @Visits)", insert.Command);
            Assert.Equal($"@Uid={added}, @Note=it's, @Visits=NULL", Params(insert));

            var update = NewBuilder(table);
            // WriteUpdate returns true when it writes a command. Only the changed Note is in SET,
            // and the key is matched by its original value through the _ORIG suffix.
            Assert.True(update.WriteUpdate(map, table.Rows.Find(changed), false));
            Assert.Equal("UPDATE [NeoTestVisit] SET [Note] = @Note WHERE [Uid] = @Uid_ORIG", update.Command);
            Assert.Equal($"@Note=new, @Uid_ORIG={changed}", Params(update));

            // a row set to its own values has nothing to write
            Assert.False(NewBuilder(table).WriteUpdate(map, table.Rows.Find(same), false));

            var delete = NewBuilder(table);
            // The deleted row is picked by its RowState, and its original key goes into @Uid_ORIG.
            delete.WriteDelete(map, table.Rows.Cast<DataRow>().Single(r => r.RowState == DataRowState.Deleted));
            Assert.Equal("DELETE FROM [NeoTestVisit] WHERE [Uid] = @Uid_ORIG", delete.Command);
            Assert.Equal($"@Uid_ORIG={gone}", Params(delete));
        }
    }
}
