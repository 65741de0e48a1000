/*
 * Collects entity rows into a serializable DataSet, one table per source table name, then merges
 * that DataSet into an object context and yields the context's object for each carried row.
 * AddEntityObjects fills the DataSet that GetEntityObjects later reads.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using cyviRix.Framework.Interfaces;
using Neo.Core;

namespace cyviRix.Framework.Service
{
    /// <summary>
    /// Carries the rows of entity objects to the server, where they are merged into the task's
    /// object context and handed out as that context's entity objects.
    /// </summary>
    [Serializable]
    public class EntityObjectSerializer : IEntityObjectSerializer
    {
        private readonly DataSet dataSet = new DataSet();

        public void AddEntityObjects(IEntityObject[] entityObjects)
        {
            foreach (IEntityObject entityObject in entityObjects)
            {
                DataTable source = entityObject.Row.Table;
                // Clone copies the schema, including the primary key, without rows; ImportRow then
                // keeps each row's state and original values.
                if (!dataSet.Tables.Contains(source.TableName))
                    dataSet.Tables.Add(source.Clone());
                DataTable table = dataSet.Tables[source.TableName];
                table.ImportRow(entityObject.Row);
            }
        }

        public IEnumerable<IEntityObject> GetEntityObjects(ObjectContext objectContext)
        {
            // The method is an iterator, so this merge runs only when enumeration starts.
            objectContext.MergeData(dataSet, true, true);
            foreach (DataTable table in dataSet.Tables)
            {
                foreach (DataRow row in table.Rows)
                {
                    // A deleted row has no current version, so its key is read from the original.
                    DataRowVersion version = row.RowState == DataRowState.Deleted ? DataRowVersion.Original : DataRowVersion.Current;
                    yield return objectContext.GetLocalObjectFromTable(table.TableName, table.PrimaryKey.Select(c => row[c, version]).ToArray());
                }
            }
        }
    }
}
