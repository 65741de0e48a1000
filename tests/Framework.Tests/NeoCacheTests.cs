/*
 * Loads three rows into an ObjectContext through a DataSet shaped by the test entity map, then
 * queries them through ObjectContextCache with a parameterised qualifier. Only the row with Note
 * "flu" and Visits of at least 2 matches. Repeating the same query returns the identical list
 * object.
 */
using System;
using System.Data;
using System.Linq;
using cyviRix.Framework.NeoWrapper;
using Neo.Core;
using Xunit;
using static Framework.Tests.NeoTests;

namespace Framework.Tests
{
    public class NeoCacheTests
    {
        [Fact]
        public void ObjectContextCacheGivesTheEntitiesOfTheRowsAQualifierSelects()
        {
            var map = new NeoTestVisitMap();
            var ds = new DataSet();
            map.UpdateSchemaInDataSet(ds, SchemaUpdate.Persist);
            Guid a = Guid.NewGuid(), b = Guid.NewGuid(), c = Guid.NewGuid();
            ds.Tables[map.TableName].Rows.Add(a, "flu", 3);
            ds.Tables[map.TableName].Rows.Add(b, "flu", 1);
            ds.Tables[map.TableName].Rows.Add(c, "cold", 5);
            // With no data store, the rows merged below are all the queries can see.
            var loaded = new ObjectContext((IDataStore)null);
            loaded.MergeData(ds, false, true);

            using (var cache = new ObjectContextCache(loaded))
            {
                // {0} and {1} take "flu" and 2. Row b fails on Visits 1 and row c fails on Note,
                // which leaves only a.
                var flu = cache.FetchEntityList<NeoTestVisit>(typeof(NeoTestVisit), "Note = {0} AND Visits >= {1}", "flu", 2);
                Assert.Equal(new object[] { a }, flu.Select(v => v.PrimaryKeyValues[0]).ToArray());
                Assert.Equal(3, flu[0].GetProperty<int>("Visits"));
                // the same query again is answered from the cache
                Assert.Same(flu, cache.FetchEntityList<NeoTestVisit>(typeof(NeoTestVisit), "Note = {0} AND Visits >= {1}", "flu", 2));
            }
        }
    }
}
