/*
 * Exposes the tables of a PrmDataSetSerializer through the IDataReader members of INeoDataReader,
 * one table per result set. With UseBusinessObjects each table takes two result sets: first a
 * single one-column row holding the table name, prefixed with [DoNotMarkEntityAsLoaded] when the
 * table is not to be marked as loaded, then the table's rows after NextResult. tableIndex,
 * rowIndex, readingTableName and itemArray together hold the reader's position, and the getters
 * read the current itemArray. After StorePrimaryKeyValues, each successful row Read also records
 * the current row's key for HasPrimaryKeyValues.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Neo.Core;
using Neo.Core.Util;
using Neo.Database;
using System.Linq;
using cyviRix.Framework.Interfaces;

namespace cyviRix.Framework.NeoWrapper
{
    public class PrmSerializerDataReader : INeoDataReader
    {
        protected PrmDataSetSerializer pdss;

        protected IPrmDataTableSerializer pdts;
        protected object[] itemArray;
        protected int tableIndex = 0;
        protected int rowIndex = -1;
        protected bool readingTableName = false;

        protected List<Object> primaryKeyValues;
        protected Int32[] pkOrdinals;

        /// <summary>
        /// The reader starts on the first table without needing NextResult; with business objects
        /// it is positioned on that table's name set. An empty set leaves pdts null, and Read then
        /// returns false.
        /// </summary>
        public PrmSerializerDataReader(PrmDataSetSerializer pdss)
        {
            this.pdss = pdss;
            if (pdss.TableCount > 0)
            {
                pdts = pdss.DataTables[0];
                if (pdss.UseBusinessObjects)
                {
                    readingTableName = true;
                    
                    if (!pdts.MarkAsLoaded)
                    {
                        itemArray = new object[] {"[DoNotMarkEntityAsLoaded]" + pdts.TableName};
                    }
                    else
                    {
                        itemArray = new object[] { pdts.TableName };
                    }                    
                }
            }
        }

        public DataTable CreateTable(string tableName)
        {
            // The tableName argument is not used; columns come from the current table serializer.
            // A repeated name gets "1" appended, so a second Id is added as Id1, and the rename is
            // made on the DataColumn object itself.
            DataTable tmpTable = new DataTable();
            foreach (DataColumn dc in this.pdts.DataColumns)
            {
                if (tmpTable.Columns.Contains(dc.ColumnName))
                {
                    dc.ColumnName += "1";
                    tmpTable.Columns.Add(dc);
                }
                else
                    tmpTable.Columns.Add(dc);
            }
            return tmpTable;
        }

        public List<Object> PrimaryKeyValues
        {
            get { return this.primaryKeyValues; }
        }

        public bool HasPrimaryKeyValues(Object[] pkValues)
        {

            // A single-column key was stored as a bare value, so plain Contains with Equals is
            // enough. Composite keys were stored as object arrays and need the ComparePrimaryKey
            // comparer. StorePrimaryKeyValues must have run first, or the list is null.
            if (pkValues.Length == 1)
            {
                // if there is only one entry it might be primarykeyvalues[x].equals(pkvalues[0])
                // and the other way around !
                return this.primaryKeyValues.Contains(pkValues[0]);
            }

            // If there is more than one primary key column we have to iterrate over the
            // primary key values and call ObjectHelper.SameValues
            return this.primaryKeyValues.Contains(pkValues, new Neo.Core.Util.ObjectHelper.ComparePrimaryKey());
        }

        public void StorePrimaryKeyValues(DataTable table)
        {
            // Ordinals come from the passed table's primary key and are used directly as indexes
            // into each row's item array. The fresh list drops any keys collected before.
            this.pkOrdinals = new Int32[table.PrimaryKey.Length];
            Int32 i = 0;
            foreach (DataColumn dc in table.PrimaryKey)
            {
                this.pkOrdinals[i++] = dc.Ordinal;
            }
            this.primaryKeyValues = new List<Object>();
        }
        #region IDataReader Members

        public void Close()
        {
        }
        public int Depth
        {
            get { return 1; }
        }

        public DataTable GetSchemaTable()
        {
            return pdts.GetSchemaTable();
        }

        public bool IsClosed
        {
            // The reader counts as closed once tableIndex has moved past the last table.
            get { return (tableIndex >= pdss.DataTables.Count) ? true : false; }
        }

        public bool NextResult()
        {
            // With business objects, starting on table 0's name set, a call switches to table 0's
            // rows with row 0 preloaded into itemArray. The next call moves to table 1's name set,
            // and after the last table's rows it returns false and clears pdts. Without business
            // objects every call simply moves to the next table.
            rowIndex = -1;

            if (pdss.UseBusinessObjects)
            {
                if (!readingTableName)
                {
                    readingTableName = true;
                    if (++tableIndex >= pdss.DataTables.Count)
                    {
                        pdts = null;
                        return false;
                    }
                    pdts = pdss.DataTables[tableIndex];
                    if (!pdts.MarkAsLoaded)
                    {
                        itemArray = new object[] { "[DoNotMarkEntityAsLoaded]" + pdts.TableName };
                    }
                    else
                    {
                        itemArray = new object[] { pdts.TableName };
                    }                    
                    return true;
                }

                readingTableName = false;
                // Preloading row 0 lets Read at rowIndex 0 reuse it; an empty table gets a null
                // itemArray instead.
                if (pdts.RowCount > 0)
                    itemArray = pdts.GetRowData(0);
                else
                    itemArray = null;
            }

            else
            {
                // If not UseBusinessObjects then just readahead to next pdts.
                if (++tableIndex >= pdss.DataTables.Count)
                {
                    pdts = null;
                    return false;
                }
                itemArray = null;
            }

            // Reached from the rows branch and the plain branch; in the rows branch this reselects
            // the same table.
            pdts = pdss.DataTables[tableIndex];
            return true;
        }

        public bool Read()
        {
            rowIndex++;

            // A name set has exactly one row: the first Read returns true and the next returns
            // false.
            if (pdss.UseBusinessObjects && readingTableName)
                return rowIndex == 0;

            if (pdts == null || rowIndex >= pdts.RowCount)
                return false;

            // Row 0 is fetched here only when it was not preloaded; later rows always come from
            // the serializer.
            if (rowIndex > 0 || itemArray == null)
                itemArray = pdts.GetRowData(rowIndex);

            if (this.primaryKeyValues != null)
            {
                // A table with no key columns has no ordinals, so it falls to the array branch and
                // records an empty array per row.
                if (this.pkOrdinals.Length == 1)
                {
                    this.primaryKeyValues.Add(this.itemArray[this.pkOrdinals[0]]);
                }
                else
                {
                    // Primary Key is made up of more than one field save
                    // the value as an array of objects.
                    Object[] pkValues = new Object[this.pkOrdinals.Length];
                    for (Int32 i = 0; i < this.pkOrdinals.Length; i++)
                    {
                        pkValues[i] = this.itemArray[this.pkOrdinals[i]];
                    }
                    this.primaryKeyValues.Add(pkValues);
                }
            }

            return true;
        }

        public int RecordsAffected
        {
            // Reports the row count of the current table.
            get { return pdts.RowCount; }
        }
        public String[] IgnoreLargeProperties
        {
            get
            {
                return pdts.IgnoreLargeProperties;
            }
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
        }

        #endregion

        #region IDataRecord Members

        public int FieldCount
        {
            get
            {
                // On a name set the single name column is the only field. Otherwise the current
                // row's width is used, and before any row is loaded the table's field count.
                if (readingTableName)
                    return 1;
                if (itemArray != null)
                    return itemArray.Length;

                return pdts.FieldCount;
            }
        }

        /// <summary>
        /// The typed getters convert the stored value through ObjectHelper.ConvertType instead of
        /// casting it.
        /// </summary>
        public bool GetBoolean(int i)
        {
            return ObjectHelper.ConvertType<bool>(itemArray[i]);
        }

        public byte GetByte(int i)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public char GetChar(int i)
        {

            return ObjectHelper.ConvertType<char>(itemArray[i]);
        }

        public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public IDataReader GetData(int i)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public string GetDataTypeName(int i)
        {
            return pdts.GetFieldType(i).Name;
        }

        public DateTime GetDateTime(int i)
        {
            return ObjectHelper.ConvertType<DateTime>(itemArray[i]);
        }

        public decimal GetDecimal(int i)
        {
            return ObjectHelper.ConvertType<decimal>(itemArray[i]);
        }

        public double GetDouble(int i)
        {
            return ObjectHelper.ConvertType<double>(itemArray[i]);
        }

        public Type GetFieldType(int i)
        {
            return pdts.GetFieldType(i);
        }

        public float GetFloat(int i)
        {
            return ObjectHelper.ConvertType<float>(itemArray[i]);
        }

        public Guid GetGuid(int i)
        {
            return ObjectHelper.ConvertType<Guid>(itemArray[i]);
        }

        public short GetInt16(int i)
        {
            return ObjectHelper.ConvertType<short>(itemArray[i]);
        }

        public int GetInt32(int i)
        {
            return ObjectHelper.ConvertType<int>(itemArray[i]);
        }

        public long GetInt64(int i)
        {
            return ObjectHelper.ConvertType<long>(itemArray[i]);
        }

        public string GetName(int i)
        {
            return pdts.GetName(i);
        }

        public int GetOrdinal(string name)
        {
            return pdts.GetOrdinal(name);
        }

        public string GetString(int i)
        {
            return ObjectHelper.ConvertType<string>(itemArray[i]);
        }

        public object GetValue(int i)
        {
            return itemArray[i];
        }

        public int GetValues(object[] values)
        {
            // On a name set only values[0] is filled. Otherwise the copy stops at the shorter
            // array: a 3-slot buffer against a 5-column row receives 3 values and the method
            // returns 3.
            if (pdss.UseBusinessObjects && readingTableName)
            {
                values[0] = itemArray[0];
                return 1;
            }

            for (int i = 0; i < Math.Min(values.Length, itemArray.Length); i++)
            {
                values[i] = itemArray[i];
            }

            return Math.Min(values.Length, itemArray.Length);
        }

        public bool IsDBNull(int i)
        {
            // Only DBNull.Value counts as null here, not a null reference.
            return (itemArray[i] == DBNull.Value);
        }

        public object this[string name]
        {
            get
            {
                // Names resolve through the current table's schema.
                int i = GetOrdinal(name);
                return this[i];
            }
        }

        public object this[int i]
        {
            get { return itemArray[i]; }
        }

        #endregion
    }
}
