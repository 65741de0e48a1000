// Stands in for the Neo ORM (Neo.Core.Util.DataRowUtilities), which no package registry serves.
// Written from the calls that src makes: loading rows from a data reader into an object store,
// and row helpers.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Xml;
using Neo.Database;

namespace Neo.Core.Util
{
	public static class DataRowUtilities
	{
		/// <summary>The primary key values of the row (the original ones when it is deleted).</summary>
		public static object[] GetPrimaryKeyValues(DataRow row)
		{
			DataColumn[] pk = row.Table.PrimaryKey;
			if (pk.Length == 0)
			{
				IEntityMap emap = ObjectContext.EntityMapFactory.GetMap(row.Table.TableName, false);
				if (emap != null && emap.PrimaryKeyColumns != null && emap.PrimaryKeyColumns.All(row.Table.Columns.Contains))
					pk = emap.PrimaryKeyColumns.Select(c => row.Table.Columns[c]).ToArray();
			}
			DataRowVersion version = row.RowState == DataRowState.Deleted ? DataRowVersion.Original
				: row.HasVersion(DataRowVersion.Current) || row.RowState != DataRowState.Detached ? DataRowVersion.Default : DataRowVersion.Proposed;
			return pk.Select(c => row[c, version]).ToArray();
		}

		/// <summary>The original values of the row (the current ones when it has none).</summary>
		public static object[] ItemArrayOriginal(DataRow row)
		{
			DataRowVersion version = row.HasVersion(DataRowVersion.Original) ? DataRowVersion.Original : DataRowVersion.Default;
			return row.Table.Columns.Cast<DataColumn>().Select(c => row[c, version]).ToArray();
		}

		/// <summary>Finds the row with the primary key values, or adds one: the found row is updated
		/// (it becomes Modified), a new one is Added.</summary>
		public static DataRow LoadDataRow(DataTable table, object[] values)
		{
			return table.LoadDataRow(values, false);
		}

		/// <summary>The row (deleted ones too) with the primary key values, or null.</summary>
		public static DataRow FindRow(DataTable table, object[] pkValues)
		{
			if (pkValues == null)
				return null;
			if (table.PrimaryKey.Length == pkValues.Length && pkValues.All(v => v != null && v != DBNull.Value))
			{
				try
				{
					DataRow found = table.Rows.Find(pkValues);
					if (found != null)
						return found;
				}
				catch (Exception)
				{
					// key values of another type: fall back to comparing
				}
			}
			foreach (DataRow row in table.Rows)
			{
				if (row.RowState == DataRowState.Detached)
					continue;
				if (ObjectHelper.CompareObjects(GetPrimaryKeyValues(row), pkValues))
					return row;
			}
			return null;
		}

		/// <summary>Copies a row into the table (by column name). An existing row with the same key is
		/// overwritten when replaceExisting, or when it is unchanged; keepChanges keeps the row state of the source.</summary>
		internal static DataRow MergeRow(DataTable target, DataRow source, bool replaceExisting, bool keepChanges)
		{
			DataRowVersion readVersion = source.RowState == DataRowState.Deleted ? DataRowVersion.Original : DataRowVersion.Default;
			object[] pk = GetPrimaryKeyValues(source);
			DataRow row = FindRow(target, pk);
			if (row != null && !replaceExisting && row.RowState != DataRowState.Unchanged)
				return row;
			bool isNew = row == null;
			if (isNew)
				row = target.NewRow();
			else if (row.RowState == DataRowState.Deleted)
				row.RejectChanges();

			if (source.HasVersion(DataRowVersion.Original) && source.RowState != DataRowState.Added)
			{
				CopyValues(source, DataRowVersion.Original, row);
				if (isNew)
					target.Rows.Add(row);
				row.AcceptChanges();
			}
			CopyValues(source, readVersion, row);
			if (isNew && row.RowState == DataRowState.Detached)
				target.Rows.Add(row);

			DataRowState state = keepChanges ? source.RowState : DataRowState.Unchanged;
			switch (state)
			{
				case DataRowState.Unchanged:
					row.AcceptChanges();
					break;
				case DataRowState.Added:
					if (row.RowState != DataRowState.Added)
					{
						row.AcceptChanges();
						row.SetAdded();
					}
					break;
				case DataRowState.Modified:
					if (row.RowState == DataRowState.Added)
					{
						row.AcceptChanges();
						row.SetModified();
					}
					break;
				case DataRowState.Deleted:
					row.Delete();
					break;
			}
			return row;
		}

		static void CopyValues(DataRow source, DataRowVersion version, DataRow target)
		{
			foreach (DataColumn dc in source.Table.Columns)
			{
				if (target.Table.Columns.Contains(dc.ColumnName))
					target[dc.ColumnName] = source[dc, version];
			}
		}

		/// <summary>Loads the result sets of a reader into the object store. The reader gives, for each table,
		/// a one-value result with the table name (optionally marked "[DoNotMarkEntityAsLoaded]"), then a result
		/// with its rows. Rows already in the store are refreshed unless changed there. list: the objects of the
		/// first table's rows; columnMismatches: "Table.Column" of the reader's columns that the table lacks.</summary>
		public static void LoadDataSet(IObjectStore os, DataSet ds, INeoDataReader reader, bool removeRowsNotReturned, bool markAsLoaded,
			out IEntityObjectList list, out List<string> columnMismatches)
		{
			list = null;
			columnMismatches = new List<string>();
			bool first = true;
			while (reader.Read())
			{
				string rawName = Convert.ToString(reader.GetValue(0), CultureInfo.InvariantCulture);
				string tableName, marker;
				DbDataStore.GetTableName(rawName, out tableName, out marker);
				if (!reader.NextResult())
					break;

				DataTable table = os != null ? os.GetDataTable(tableName) : (ds.Tables.Contains(tableName) ? ds.Tables[tableName] : ds.Tables.Add(tableName));
				IEntityMap emap = ObjectContext.EntityMapFactory.GetMap(tableName, false);
				if (table.Columns.Count == 0)
				{
					DataTable schema = reader.CreateTable(tableName);
					foreach (DataColumn dc in schema.Columns)
						table.Columns.Add(dc.ColumnName, dc.DataType);
					if (emap != null && emap.PrimaryKeyColumns != null && emap.PrimaryKeyColumns.All(table.Columns.Contains))
						table.PrimaryKey = emap.PrimaryKeyColumns.Select(c => table.Columns[c]).ToArray();
				}

				string[] ignore = reader.IgnoreLargeProperties ?? new string[0];
				int[] map = null;
				List<IEntityObject> objects = new List<IEntityObject>();
				reader.StorePrimaryKeyValues(table);
				while (reader.Read())
				{
					if (map == null)
					{
						map = new int[reader.FieldCount];
						for (int i = 0; i < map.Length; i++)
						{
							string name = reader.GetName(i);
							map[i] = table.Columns.Contains(name) ? table.Columns[name].Ordinal : -1;
							if (map[i] < 0)
								columnMismatches.Add(tableName + "." + name);
						}
					}
					object[] values = new object[reader.FieldCount];
					reader.GetValues(values);
					DataRow row = LoadRow(table, map, values, ignore);
					if (os != null && row.RowState != DataRowState.Deleted)
						objects.Add(os.GetObjectForRow(row));
				}

				if (first && removeRowsNotReturned)
				{
					foreach (DataRow row in table.Rows.Cast<DataRow>().ToList())
					{
						if (row.RowState == DataRowState.Unchanged && !reader.HasPrimaryKeyValues(GetPrimaryKeyValues(row)))
							table.Rows.Remove(row);
					}
				}
				if (os != null && emap != null && markAsLoaded && marker != DbDataStore.DoNotMarkEntityAsLoaded)
					os.MarkAsLoaded(emap);
				if (first && os != null)
					list = EntityObjectList.Create(emap, objects);
				first = false;
				if (!reader.NextResult())
					break;
			}
		}

		/// <summary>Puts the values (reader order, mapped to table ordinals) into the row with the same key:
		/// a new row is added unchanged; an unchanged row is refreshed; a row changed in memory keeps its changes.</summary>
		static DataRow LoadRow(DataTable table, int[] map, object[] values, string[] ignore)
		{
			object[] item = new object[table.Columns.Count];
			for (int i = 0; i < map.Length; i++)
				if (map[i] >= 0)
					item[map[i]] = values[i] ?? DBNull.Value;
			object[] pk = table.PrimaryKey.Select(c => item[c.Ordinal]).ToArray();
			DataRow row = pk.Length > 0 ? FindRow(table, pk) : null;
			if (row == null)
			{
				row = table.NewRow();
				for (int i = 0; i < item.Length; i++)
					if (item[i] != null)
						row[i] = item[i];
				table.Rows.Add(row);
				row.AcceptChanges();
				return row;
			}
			if (row.RowState != DataRowState.Unchanged)
				return row;
			for (int i = 0; i < item.Length; i++)
			{
				if (item[i] == null || ignore.Contains(table.Columns[i].ColumnName))
					continue;
				row[i] = item[i];
			}
			row.AcceptChanges();
			return row;
		}

		/// <summary>Writes the row's values as attributes of the element (column name = value, invariant culture).
		/// Null values are left out unless includeNulls.</summary>
		public static void RowToXmlElement(XmlElement element, DataRow row, bool includeNulls)
		{
			foreach (DataColumn dc in row.Table.Columns)
			{
				object v = row[dc];
				if (v == null || v == DBNull.Value)
				{
					if (includeNulls)
						element.SetAttribute(XmlConvert.EncodeLocalName(dc.ColumnName), string.Empty);
					continue;
				}
				string s;
				if (v is Type)
					s = ((Type)v).AssemblyQualifiedName;
				else if (v is DateTime)
					s = XmlConvert.ToString((DateTime)v, XmlDateTimeSerializationMode.RoundtripKind);
				else if (v is byte[])
					s = Convert.ToBase64String((byte[])v);
				else
					s = Convert.ToString(v, CultureInfo.InvariantCulture);
				element.SetAttribute(XmlConvert.EncodeLocalName(dc.ColumnName), s);
			}
		}
	}
}
