/*
 * Provides entity maps that stand in for generated business objects, and tests the SQL that
 * SqlCommandGenerator writes from fetch specifications. DataTestMap keeps an ordered column list
 * whose first entry is the primary key, plus named relation definitions that are resolved to
 * RelationInfo through the shared map factory each time they are read. The concrete maps set the
 * traits the generator branches on: a large property, a table-valued function in a suffixed
 * database, a text key, and relations from patients to visits and from codes to patients. The
 * tests compare the generated text and parameters for TOP, joins, ordering and options, for null
 * and IN predicates, for relation sub-selects and for span fetches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using cyviRix.Framework.NeoWrapper;
using Neo.Core;
using Neo.Core.Qualifiers;
using Neo.Framework.EntityMap;
using Xunit;

namespace Framework.Tests
{
    /// <summary>Entity maps as a generated business-object assembly defines them (found by DefaultEntityMapFactory).</summary>
    public abstract class DataTestMap : IEntityMap
    {
        /// <summary>
        /// Kept in order: index 0 is the primary key, and UpdateSchema adds the columns in this
        /// order.
        /// </summary>
        readonly (string Name, Type Type)[] columns;
        /// <summary>
        /// Maps a relation name to its parent table, parent key, child table and child key; adding
        /// an existing name replaces the earlier entry.
        /// </summary>
        readonly Dictionary<string, string[]> relationDefs = new Dictionary<string, string[]>();

        protected DataTestMap(string table, params (string, Type)[] columns)
        {
            TableName = table;
            this.columns = columns;
        }

        protected void AddRelation(string name, string parentTable, string parentKey, string childTable, string childKey)
        {
            relationDefs[name] = new[] { parentTable, parentKey, childTable, childKey };
        }

        // resolved on use: the maps of one assembly are registered together
        Dictionary<string, RelationInfo> relations => relationDefs.ToDictionary(r => r.Key,
            r => new RelationInfo(Map(r.Value[0]), r.Value[1], Map(r.Value[2]), r.Value[3]));

        static IEntityMap Map(string table) => ObjectContext.EntityMapFactory.GetMap(table);

        public string TableName { get; }
        public Type ConcreteObjectType { get; protected set; }
        public string DatabaseSuffix { get; protected set; }
        public CacheType IsCached => CacheType.None;
        public bool HasCachedObjects => false;
        public bool IsView => false;
        public bool IsUDFView { get; protected set; }
        public string[] Columns => columns.Select(c => c.Name).ToArray();
        public string[] Attributes => Columns;
        /// <summary>
        /// A map with no columns would throw here, because index 0 does not exist.
        /// </summary>
        public string PrimaryKeyColumn => columns[0].Name;
        public string[] PrimaryKeyColumns => new[] { PrimaryKeyColumn };
        public string[] LargeProperties { get; protected set; } = new string[0];
        public string[] Relations => relationDefs.Keys.ToArray();

        public IEntityObjectList CreateEntityList(IEnumerable objects) => throw new NotSupportedException();
        public bool PropertyInPrimaryKey(string propertyName) => propertyName == PrimaryKeyColumn;
        public bool IsObjectCached(ObjectId oid) => false;
        public bool HasColumn(string columnName) => Columns.Contains(columnName);
        public bool HasRelation(string relationName) => relationDefs.ContainsKey(relationName);
        /// <summary>
        /// Unknown names give null, and every call rebuilds the whole dictionary through relations.
        /// </summary>
        public RelationInfo GetRelationInfo(string relationName) => relations.TryGetValue(relationName, out var r) ? r : null;
        /// <summary>
        /// Returns the first relation found that has the other map on either side.
        /// </summary>
        public RelationInfo GetRelationInfo(IEntityMap otherEntity) =>
            relations.Values.FirstOrDefault(r => r.ParentEntity == otherEntity || r.ChildEntity == otherEntity);
        /// <summary>
        /// Picks the side that is not this map: from DtPatient the Visits relation gives DtVisit
        /// and PatientUid, and from DtVisit it gives DtPatient and Uid.
        /// </summary>
        public void GetForeignRelationInfo(RelationInfo ri, out IEntityMap foreignMap, out string foreignColumn)
        {
            foreignMap = ri.ParentEntity == this ? ri.ChildEntity : ri.ParentEntity;
            foreignColumn = ri.ParentEntity == this ? ri.ChildKey : ri.ParentKey;
        }
        /// <summary>
        /// An unknown property yields the default tuple, whose Type is null, so GetPropertyTypeName
        /// also returns null for it.
        /// </summary>
        public Type GetPropertyType(string propertyName) => columns.FirstOrDefault(c => c.Name == propertyName).Type;
        public string GetPropertyTypeName(string propertyName) => GetPropertyType(propertyName)?.Name;
        public int GetPropertyMaxSize(string propertyName) => 0;
        public bool IsRequired(string propertyName) => false;
        public bool IsLargeProperty(string propertyName) => LargeProperties.Contains(propertyName);
        public string GetXmlPropertyRootName(string propertyName) => null;
        /// <summary>
        /// Columns and attributes share names, so an attribute maps to itself or to null.
        /// </summary>
        public string GetColumnForAttribute(string attribute, bool throwIfNotFound) => HasColumn(attribute) ? attribute : null;
        /// <summary>
        /// Adds only the missing columns, so repeated calls add nothing, then sets the
        /// single-column primary key.
        /// </summary>
        public void UpdateSchema(DataTable table, SchemaUpdate update)
        {
            foreach (var c in columns)
                if (!table.Columns.Contains(c.Name))
                    table.Columns.Add(c.Name, c.Type);
            table.PrimaryKey = new[] { table.Columns[PrimaryKeyColumn] };
        }
        public void UpdateSchemaInDataSet(DataSet dataSet, SchemaUpdate update)
        {
            // Creates the table named by TableName when the data set does not have it yet.
            UpdateSchema(dataSet.Tables.Contains(TableName) ? dataSet.Tables[TableName] : dataSet.Tables.Add(TableName), update);
        }
    }

    public class DtPatientMap : DataTestMap
    {
        public DtPatientMap() : base("DtPatient", ("Uid", typeof(Guid)), ("LastName", typeof(string)), ("Age", typeof(int)),
            ("Notes", typeof(string)), ("LastModifiedDate", typeof(DateTime)), ("LastModifiedByUid", typeof(Guid)))
        {
            // Notes is large, so selects write NULL AS [Notes.LargeProperty] in its place.
            LargeProperties = new[] { "Notes" };
            ConcreteObjectType = typeof(DtPatient);
            // DtPatient.Uid is the parent of DtVisit.PatientUid; the relation-path test turns this
            // into a sub-select.
            AddRelation("Visits", "DtPatient", "Uid", "DtVisit", "PatientUid");
        }
    }

    public class DtPatient : EntityObject
    {
        public DtPatient(DataRow row, ObjectContext context) : base(row, context) { }
    }

    public class DtVisitMap : DataTestMap
    {
        /// <summary>
        /// Defines no relations, so GetRelationInfo on this map always returns null.
        /// </summary>
        public DtVisitMap() : base("DtVisit", ("Uid", typeof(Guid)), ("PatientUid", typeof(Guid)), ("VisitDate", typeof(DateTime))) { }
    }

    /// <summary>A table-valued function in a suffixed database, as in UDF&lt;table&gt;(args).</summary>
    public class DtBalanceMap : DataTestMap
    {
        public DtBalanceMap() : base("DtBalance", ("Uid", typeof(Guid)), ("Amount", typeof(decimal)))
        {
            // Makes the generator select from UDFDtBalance with the fetch's eMapArgs, in the
            // database named with the Billing suffix.
            IsUDFView = true;
            DatabaseSuffix = "Billing";
        }
    }

    /// <summary>A table keyed by text.</summary>
    public class DtCodeMap : DataTestMap
    {
        public DtCodeMap() : base("DtCode", ("Code", typeof(string)), ("PatientUid", typeof(Guid)))
        {
            // Links DtPatient to this text-keyed table; the span-fetch test follows it.
            AddRelation("Patient", "DtPatient", "Uid", "DtCode", "PatientUid");
        }
    }

    public class DataSqlTests
    {
        static IEntityMap Map(string table) => ObjectContext.EntityMapFactory.GetMap(table);

        /// <summary>
        /// Prm is the base database name that suffixes are appended to, giving Prm_Billing.
        /// </summary>
        static SqlCommandGenerator Generator() => new SqlCommandGenerator(new Neo.SqlClient.SqlImplFactory(), "Prm");

        /// <summary>
        /// Joins lines with the platform newline and ends with one, to match the generator's line
        /// endings.
        /// </summary>
        static string Lines(params string[] lines) => string.Join(Environment.NewLine, lines) + Environment.NewLine;

        /// <summary>
        /// Built fresh on every call, because one test sets Option on its own copy.
        /// </summary>
        static FetchSpecification PatientSpec() => new FetchSpecification(Map("DtPatient"),
            Qualifier.Format("LastName = {0} AND Age > {1}", "Smith", 30))
        {
            FetchLimit = 10,
            SortOrderings = new[] { new PropertyComparer("LastName", SortDirection.Descending) },
            Joins = new[] { new FetchSpecification.FetchSpecificationJoin("DtVisit", Qualifier.Format("DtVisit.PatientUid = DtPatient.Uid"), true) },
        };

        [Fact]
        public void J26_GenerateSelect_writes_top_columns_join_where_and_order_with_parameters()
        {
            var gen = Generator();

            string sql = gen.GenerateSelect(PatientSpec());

            // TOP comes from FetchLimit, the join is written as a LEFT JOIN, and each qualifier
            // value becomes a parameter named after its property plus its position, as in
            // LastName0 and Age1.
            Assert.Equal(Lines(
                "SELECT TOP(10)\tt1.[Uid], t1.[LastName], t1.[Age], NULL AS [Notes.LargeProperty], t1.[LastModifiedDate], t1.[LastModifiedByUid]",
                "FROM\t[DtPatient] t1",
                "LEFT JOIN [DtVisit] j0 ON j0.[PatientUid]=t1.[Uid] ",
                "WHERE\t(t1.[LastName]=@LastName0 AND t1.[Age]>@Age1)",
                "ORDER BY\tt1.[LastName] DESC"), sql);
            Assert.Equal(new object[] { "Smith", 30 }, gen.Parameters.Select(p => p.Value).ToArray());
            // Parameter types follow the values: the string becomes NVarChar and the int becomes
            // Int.
            Assert.Equal(new[] { SqlDbType.NVarChar, SqlDbType.Int }, gen.Parameters.Select(p => ((System.Data.SqlClient.SqlParameter)p).SqlDbType).ToArray());

            var withOption = PatientSpec();
            // The option is appended as a final OPTION(...) line after ORDER BY.
            withOption.Option = "RECOMPILE";
            Assert.EndsWith(Lines("ORDER BY\tt1.[LastName] DESC", "OPTION(RECOMPILE)"), Generator().GenerateSelect(withOption));
        }

        [Fact]
        public void J26_udf_in_suffixed_database_null_and_in_predicates_and_relation_path()
        {
            var gen = Generator();
            // The null becomes IS NULL with no parameter, so only the two IN values are
            // parameters, numbered from 0.
            var fs = new FetchSpecification(Map("DtBalance"), Qualifier.Format("Amount = {0} OR Uid IN ({1}, {2})", null, Guid.Empty, Guid.NewGuid()))
            {
                eMapArgs = new object[] { "O'Brien", Guid.Empty, 3 },
            };

            string sql = gen.GenerateSelect(fs);

            // Function arguments are written inline: the string is quoted with its apostrophe
            // doubled, and the number appears as it is.
            Assert.Contains("FROM\t[Prm_Billing].dbo.UDFDtBalance('O''Brien',NULL,3) t1", sql);
            Assert.Contains("WHERE\t(t1.[Amount] IS NULL  OR t1.[Uid] IN (@Uid0, @Uid1))", sql);
            Assert.Equal(2, gen.Parameters.Count);

            // a qualifier through a relation becomes a sub-select on the related table
            gen = Generator();
            sql = gen.GenerateSelect(new FetchSpecification(Map("DtPatient"), Qualifier.Format("Visits.VisitDate > {0}", new DateTime(2020, 1, 1))));
            Assert.Contains("WHERE\tt1.[Uid] IN ( SELECT sq.[PatientUid] FROM [DtVisit] sq WHERE sq.[VisitDate]>@VisitDate0 )", sql);
        }

        [Fact]
        public void J26_span_fetch_keeps_text_keys_whole()
        {
            string sql = Generator().GenerateSelect(new FetchSpecification(Map("DtCode"), null) { Spans = new[] { "Patient" } });

            // The table variable for span keys is typed from the key column, so a string key gets
            // NVarChar(450) rather than a shorter type.
            Assert.Contains("DECLARE @primaryKeys_DtCode TABLE ([Code] NVarChar(450) PRIMARY KEY);", sql);
        }
    }
}
