// Stands in for the Neo ORM (the data reader its database stores load from), which no package registry serves.
// Needed by the stand-in SqlDataStore: shows a database reader as INeoDataReader, with an optional table-name
// result before the first result set (for a plain SELECT of one table).
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Neo.Core.Util;

namespace Neo.Database
{
	internal sealed class DbNeoDataReader : INeoDataReader
	{
		readonly IDataReader inner;
		string leadingTableName;
		bool leadingRead;
		int[] pkOrdinals;
		List<object> primaryKeyValues;

		/// <param name="leadingTableName">When not null, a one-row result with this name comes before the reader's first result.</param>
		public DbNeoDataReader(IDataReader inner, string leadingTableName)
		{
			this.inner = inner;
			this.leadingTableName = leadingTableName;
		}

		bool InLeading { get { return leadingTableName != null; } }

		public bool Read()
		{
			if (InLeading)
			{
				if (leadingRead)
					return false;
				leadingRead = true;
				return true;
			}
			if (!inner.Read())
				return false;
			if (primaryKeyValues != null && pkOrdinals.Length > 0)
			{
				if (pkOrdinals.Length == 1)
					primaryKeyValues.Add(inner.GetValue(pkOrdinals[0]));
				else
					primaryKeyValues.Add(pkOrdinals.Select(o => inner.GetValue(o)).ToArray());
			}
			return true;
		}

		public bool NextResult()
		{
			primaryKeyValues = null;
			if (InLeading)
			{
				leadingTableName = null;
				return true;
			}
			return inner.NextResult();
		}

		public DataTable CreateTable(string tableName)
		{
			DataTable table = new DataTable(tableName);
			for (int i = 0; i < inner.FieldCount; i++)
			{
				string name = inner.GetName(i);
				table.Columns.Add(table.Columns.Contains(name) ? name + "1" : name, inner.GetFieldType(i));
			}
			return table;
		}

		public List<object> PrimaryKeyValues { get { return primaryKeyValues; } }

		public bool HasPrimaryKeyValues(object[] pkValues)
		{
			if (primaryKeyValues == null)
				return false;
			if (pkValues.Length == 1)
				return primaryKeyValues.Contains(pkValues[0], new ObjectHelper.ComparePrimaryKey());
			return primaryKeyValues.Contains(pkValues, new ObjectHelper.ComparePrimaryKey());
		}

		/// <summary>From now on the reader keeps the key values of the rows it reads (the key columns of the table, by name).</summary>
		public void StorePrimaryKeyValues(DataTable table)
		{
			List<int> ordinals = new List<int>();
			foreach (DataColumn dc in table.PrimaryKey)
			{
				int o = -1;
				for (int i = 0; i < FieldCount; i++)
					if (string.Equals(GetName(i), dc.ColumnName, StringComparison.OrdinalIgnoreCase))
						o = i;
				if (o < 0)
				{
					ordinals.Clear();
					break;
				}
				ordinals.Add(o);
			}
			pkOrdinals = ordinals.ToArray();
			primaryKeyValues = new List<object>();
		}

		public string[] IgnoreLargeProperties { get { return null; } }

		public void Close() { inner.Close(); }
		public int Depth { get { return inner.Depth; } }
		public DataTable GetSchemaTable() { return inner.GetSchemaTable(); }
		public bool IsClosed { get { return inner.IsClosed; } }
		public int RecordsAffected { get { return inner.RecordsAffected; } }
		public void Dispose() { inner.Dispose(); }

		public int FieldCount { get { return InLeading ? 1 : inner.FieldCount; } }

		public object GetValue(int i) { return InLeading ? leadingTableName : inner.GetValue(i); }

		public int GetValues(object[] values)
		{
			if (InLeading)
			{
				values[0] = leadingTableName;
				return 1;
			}
			return inner.GetValues(values);
		}

		public string GetName(int i) { return InLeading ? "TableName" : inner.GetName(i); }
		public Type GetFieldType(int i) { return InLeading ? typeof(string) : inner.GetFieldType(i); }
		public string GetDataTypeName(int i) { return InLeading ? "nvarchar" : inner.GetDataTypeName(i); }
		public int GetOrdinal(string name) { return InLeading ? 0 : inner.GetOrdinal(name); }
		public string GetString(int i) { return InLeading ? leadingTableName : inner.GetString(i); }
		public bool IsDBNull(int i) { return !InLeading && inner.IsDBNull(i); }
		public object this[int i] { get { return GetValue(i); } }
		public object this[string name] { get { return GetValue(GetOrdinal(name)); } }

		public bool GetBoolean(int i) { return inner.GetBoolean(i); }
		public byte GetByte(int i) { return inner.GetByte(i); }
		public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length) { return inner.GetBytes(i, fieldOffset, buffer, bufferoffset, length); }
		public char GetChar(int i) { return inner.GetChar(i); }
		public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length) { return inner.GetChars(i, fieldoffset, buffer, bufferoffset, length); }
		public IDataReader GetData(int i) { return inner.GetData(i); }
		public DateTime GetDateTime(int i) { return inner.GetDateTime(i); }
		public decimal GetDecimal(int i) { return inner.GetDecimal(i); }
		public double GetDouble(int i) { return inner.GetDouble(i); }
		public float GetFloat(int i) { return inner.GetFloat(i); }
		public Guid GetGuid(int i) { return inner.GetGuid(i); }
		public short GetInt16(int i) { return inner.GetInt16(i); }
		public int GetInt32(int i) { return inner.GetInt32(i); }
		public long GetInt64(int i) { return inner.GetInt64(i); }
	}
}
