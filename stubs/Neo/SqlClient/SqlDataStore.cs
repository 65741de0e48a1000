// Stands in for the Neo ORM (Neo.SqlClient.SqlDataStore), which no package registry serves.
// Written from the calls that src makes (NeoWrapper/SqlDataServiceTask.cs derives from it; SqlDataServiceCommon.cs
// calls it): runs commands through System.Data.SqlClient with parameters, in its transaction; fetches through its
// command builder; saves a DataSet table by table.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Neo.Core;
using Neo.Core.Util;
using Neo.Database;

namespace Neo.SqlClient
{
	public class SqlDataStore : DbDataStore, IDataStore, ICloneable
	{
		protected bool enableUncommittedReads;
		protected IDbImplementationFactory implFactory;
		protected string connectionString;
		protected IDbConnection connection;
		protected IDbTransaction transaction;
		/// <summary>The rows written by the save in progress.</summary>
		protected List<DataRow> processedRows;
		protected bool useTransaction;
		PropertyCollection extendedProperties = new PropertyCollection();

		/// <param name="useTransaction">Save in one transaction (committed by CommitTransaction).</param>
		public SqlDataStore(bool useTransaction)
		{
			this.useTransaction = useTransaction;
			this.implFactory = new SqlImplFactory();
		}

		public PropertyCollection ExtendedProperties { get { return extendedProperties; } }

		public virtual string Database
		{
			get { return string.IsNullOrEmpty(connectionString) ? null : new SqlConnectionStringBuilder(connectionString).InitialCatalog; }
		}

		public virtual string DatabaseServer
		{
			get { return string.IsNullOrEmpty(connectionString) ? null : new SqlConnectionStringBuilder(connectionString).DataSource; }
		}

		#region Connection

		/// <summary>Opens the connection (making it when there is none).</summary>
		public void EnsureOpen()
		{
			if (connection == null)
				connection = implFactory.CreateConnection(connectionString);
			if (connection.State != ConnectionState.Open)
			{
				connection.Open();
				if (enableUncommittedReads)
				{
					using (IDbCommand c = connection.CreateCommand())
					{
						c.CommandText = "SET TRANSACTION ISOLATION LEVEL READ UNCOMMITTED";
						c.ExecuteNonQuery();
					}
				}
			}
		}

		/// <summary>Closes the connection unless a transaction is open on it.</summary>
		public void Close()
		{
			if (transaction != null || connection == null)
				return;
			connection.Close();
			connection.Dispose();
			connection = null;
		}

		public virtual void CommitTransaction()
		{
			if (transaction != null)
			{
				transaction.Commit();
				transaction.Dispose();
				transaction = null;
			}
			Close();
			processedRows = null;
		}

		protected virtual void RollbackTransaction()
		{
			if (transaction != null)
			{
				try
				{
					transaction.Rollback();
				}
				finally
				{
					transaction.Dispose();
					transaction = null;
				}
			}
			Close();
			processedRows = null;
		}

		IDbCommand CreateCommand(string text, CommandType type, IEnumerable<IDataParameter> parameters, int timeout)
		{
			EnsureOpen();
			IDbCommand command = connection.CreateCommand();
			command.Transaction = transaction;
			command.CommandText = text;
			command.CommandType = type;
			if (timeout >= 0)
				command.CommandTimeout = timeout;
			if (parameters != null)
				foreach (IDataParameter p in parameters)
					command.Parameters.Add(implFactory.CreateParameter(p));
			return command;
		}

		IDbCommand CreateCommand(IDataStoreCommand dsc)
		{
			return CreateCommand(dsc.CommandText, dsc.CommandType, dsc.Parameters, -1);
		}

		/// <summary>A stored procedure call from name/value pairs ("@a", 1, "@b", "x").</summary>
		IDbCommand CreateProcedureCommand(string storedProcedure, object[] parameters, int timeout)
		{
			List<IDataParameter> ps = new List<IDataParameter>();
			for (int i = 0; parameters != null && i + 1 < parameters.Length; i += 2)
				ps.Add(new DbDataParameter((string)parameters[i], parameters[i + 1]));
			return CreateCommand(storedProcedure, CommandType.StoredProcedure, ps, timeout);
		}

		T Run<T>(Func<T> action)
		{
			try
			{
				return action();
			}
			finally
			{
				Close();
			}
		}

		#endregion

		#region Commands

		public int ExecuteNonQuery(params IDataStoreCommand[] dscs)
		{
			return Run(() =>
			{
				int count = 0;
				foreach (IDataStoreCommand dsc in dscs)
					using (IDbCommand command = CreateCommand(dsc))
						count += command.ExecuteNonQuery();
				return count;
			});
		}

		public object ExecuteScalar(IDataStoreCommand dsc)
		{
			return Run(() =>
			{
				using (IDbCommand command = CreateCommand(dsc))
					return command.ExecuteScalar();
			});
		}

		public Task<int> ExecuteNonQueryAsync(params IDataStoreCommand[] dscs)
		{
			return Task.Run(() => ExecuteNonQuery(dscs));
		}

		public Task<T> ExecuteScalarAsync<T>(IDataStoreCommand dsc)
		{
			return Task.Run(() =>
			{
				object o = ExecuteScalar(dsc);
				return o == null || o == DBNull.Value ? default(T) : (T)o;
			});
		}

		/// <summary>Runs the command and gives the messages (PRINT, RAISERROR below 11) the server sent, one a line.</summary>
		public object ExecuteWithMessages(IDataStoreCommand dsc)
		{
			return Run(() =>
			{
				StringBuilder messages = new StringBuilder();
				using (IDbCommand command = CreateCommand(dsc))
				{
					SqlConnection sql = connection as SqlConnection;
					SqlInfoMessageEventHandler handler = (s, e) => messages.AppendLine(e.Message);
					if (sql != null)
						sql.InfoMessage += handler;
					try
					{
						command.ExecuteNonQuery();
					}
					finally
					{
						if (sql != null)
							sql.InfoMessage -= handler;
					}
				}
				return (object)messages.ToString();
			});
		}

		/// <summary>True when a row of the table has the primary key values.</summary>
		public bool Exists(string tableName, params object[] primaryKeys)
		{
			IEntityMap emap = ObjectContext.EntityMapFactory.GetMap(tableName);
			StringBuilder sql = new StringBuilder("SELECT COUNT(*) FROM [").Append(tableName.Replace("]", "]]")).Append("] WHERE ");
			List<IDataParameter> ps = new List<IDataParameter>();
			for (int i = 0; i < emap.PrimaryKeyColumns.Length; i++)
			{
				if (i > 0)
					sql.Append(" AND ");
				sql.Append('[').Append(emap.PrimaryKeyColumns[i].Replace("]", "]]")).Append("] = @pk").Append(i);
				ps.Add(new DbDataParameter("@pk" + i, primaryKeys[i]));
			}
			return Run(() =>
			{
				using (IDbCommand command = CreateCommand(sql.ToString(), CommandType.Text, ps, -1))
					return Convert.ToInt32(command.ExecuteScalar()) > 0;
			});
		}

		/// <summary>True when the row with the primary key values is gone from the table.</summary>
		public bool VerifyDelete(string tableName, params object[] primaryKeys)
		{
			return !Exists(tableName, primaryKeys);
		}

		#endregion

		#region Fetching

		/// <summary>The DataSet of the fetch specification's rows, the SQL written by the command builder.</summary>
		public DataSet FetchDataSet(IFetchSpecification fetchSpec, int timeout)
		{
			DataSet ds = new DataSet { EnforceConstraints = false };
			IDbCommandBuilder builder = CreateSelectBuilder(fetchSpec, ds);
			return Run(() =>
			{
				using (IDbCommand command = CreateCommand(builder.Command, CommandType.Text, builder.Parameters, timeout))
				using (IDataReader reader = command.ExecuteReader())
				{
					bool spans = fetchSpec.Spans != null && fetchSpec.Spans.Length > 0;
					ReadTables(reader, ds, spans ? null : fetchSpec.EntityMap.TableName);
				}
				return ds;
			});
		}

		/// <summary>The result sets of a stored procedure (name/value parameter pairs), as tables Table, Table1, ….</summary>
		public DataSet FetchDataSet(string storedProcedure, params object[] parameters)
		{
			return FetchDataSet(storedProcedure, -1, parameters);
		}

		public DataSet FetchDataSet(string storedProcedure, int timeout, params object[] parameters)
		{
			return Run(() =>
			{
				DataSet ds = new DataSet { EnforceConstraints = false };
				using (IDbCommand command = CreateProcedureCommand(storedProcedure, parameters, timeout))
				using (IDataReader reader = command.ExecuteReader())
				{
					int n = 0;
					do
					{
						DataTable table = ds.Tables.Add(n == 0 ? "Table" : "Table" + n);
						n++;
						ReadRows(reader, table);
					} while (reader.NextResult());
				}
				return ds;
			});
		}

		IDbCommandBuilder CreateSelectBuilder(IFetchSpecification fetchSpec, DataSet ds)
		{
			IEntityMap emap = fetchSpec.EntityMap;
			emap.UpdateSchemaInDataSet(ds, SchemaUpdate.MappingSchema);
			DataTable table = ds.Tables.Contains(emap.TableName) ? ds.Tables[emap.TableName] : ds.Tables.Add(emap.TableName);
			IDbCommandBuilder builder = implFactory.CreateCommandBuilder(table);
			builder.WriteSelect(fetchSpec);
			return builder;
		}

		/// <summary>Reads result sets into the DataSet: the first into firstTable when given, then pairs of a table-name
		/// result and its rows.</summary>
		static void ReadTables(IDataReader reader, DataSet ds, string firstTable)
		{
			if (firstTable != null)
			{
				ReadRows(reader, ds.Tables.Contains(firstTable) ? ds.Tables[firstTable] : ds.Tables.Add(firstTable));
				if (!reader.NextResult())
					return;
			}
			while (reader.Read())
			{
				string tableName, marker;
				GetTableName(reader.GetString(0), out tableName, out marker);
				if (!reader.NextResult())
					return;
				ReadRows(reader, ds.Tables.Contains(tableName) ? ds.Tables[tableName] : ds.Tables.Add(tableName));
				if (!reader.NextResult())
					return;
			}
		}

		static void ReadRows(IDataReader reader, DataTable table)
		{
			int[] map = new int[reader.FieldCount];
			for (int i = 0; i < map.Length; i++)
			{
				string name = reader.GetName(i);
				if (!table.Columns.Contains(name))
					table.Columns.Add(name, reader.GetFieldType(i));
				map[i] = table.Columns[name].Ordinal;
			}
			object[] values = new object[map.Length];
			while (reader.Read())
			{
				reader.GetValues(values);
				object[] item = new object[table.Columns.Count];
				for (int i = 0; i < map.Length; i++)
					item[map[i]] = values[i];
				table.LoadDataRow(item, true);
			}
		}

		IEntityObjectList IDataStore.FetchRows(IObjectStore os, IFetchSpecification fetchSpec, bool removeRowsNotReturned, int timeout)
		{
			DataSet schema = new DataSet { EnforceConstraints = false };
			IDbCommandBuilder builder = CreateSelectBuilder(fetchSpec, schema);
			bool spans = fetchSpec.Spans != null && fetchSpec.Spans.Length > 0;
			bool markAsLoaded = fetchSpec.Qualifier == null && (fetchSpec.eMapArgs == null || fetchSpec.eMapArgs.Length == 0) && fetchSpec.FetchLimit == -1;
			string first = spans ? null : (markAsLoaded ? "" : "[" + DoNotMarkEntityAsLoaded + "]") + fetchSpec.EntityMap.TableName;
			return Run(() =>
			{
				using (IDbCommand command = CreateCommand(builder.Command, CommandType.Text, builder.Parameters, timeout))
				using (IDataReader reader = command.ExecuteReader())
				{
					IEntityObjectList list;
					List<string> mismatches;
					DataRowUtilities.LoadDataSet(os, os.DataSet, new DbNeoDataReader(reader, first), removeRowsNotReturned, true, out list, out mismatches);
					return list;
				}
			});
		}

		IEntityObject IDataStore.FetchRow(IObjectStore os, string tableName, object[] pkvalues, object[] eMapArgs)
		{
			IFetchSpecification fs = ObjectHelper.CreatePrimaryKeyFetchSpec(tableName, pkvalues, eMapArgs);
			IEntityObjectList list = ((IDataStore)this).FetchRows(os, fs, false, -1);
			if (list == null || list.Count == 0)
				return null;
			if (list.Count > 1)
				throw new NeoException("Was searching by primary key and only expecting one row, but multiple rows were returned.  Table: "
					+ tableName + " PKValue: " + DataSetTracing.PrimaryKeyToString(pkvalues));
			return (IEntityObject)list[0];
		}

		/// <summary>Runs a stored procedure whose results are business objects (a table-name result before each table's rows)
		/// and loads them into the object store.</summary>
		IEntityObjectList IDataStore.FetchStoredProcedure(IObjectStore os, string storedProcedure, bool useBusinessObjects, int timeout,
			bool removeRowsNotReturned, object[] parameters)
		{
			return Run(() =>
			{
				using (IDbCommand command = CreateProcedureCommand(storedProcedure, parameters, timeout))
				using (IDataReader reader = command.ExecuteReader())
				{
					IEntityObjectList list;
					List<string> mismatches;
					DataRowUtilities.LoadDataSet(os, os.DataSet, new DbNeoDataReader(reader, null), removeRowsNotReturned, true, out list, out mismatches);
					return list;
				}
			});
		}

		int IDataStore.CountRows(IObjectStore os, IFetchSpecification fetchSpec, int timeout)
		{
			DataSet ds = new DataSet { EnforceConstraints = false };
			fetchSpec.EntityMap.UpdateSchemaInDataSet(ds, SchemaUpdate.MappingSchema);
			DataTable table = ds.Tables.Contains(fetchSpec.EntityMap.TableName) ? ds.Tables[fetchSpec.EntityMap.TableName] : ds.Tables.Add(fetchSpec.EntityMap.TableName);
			IDbCommandBuilder builder = implFactory.CreateCommandBuilder(table);
			builder.WriteCount(fetchSpec);
			return Run(() =>
			{
				using (IDbCommand command = CreateCommand(builder.Command, CommandType.Text, builder.Parameters, timeout))
					return Convert.ToInt32(command.ExecuteScalar());
			});
		}

		#endregion

		#region Saving

		/// <summary>The tables in the order to insert and update them: a parent table (by the entity maps' relations)
		/// before its children. Deletes run in the reverse order.</summary>
		public virtual List<DataTable> GetOrderedTableList(DataTableCollection tables)
		{
			List<DataTable> left = tables.Cast<DataTable>().ToList();
			List<DataTable> ordered = new List<DataTable>();
			while (left.Count > 0)
			{
				DataTable next = left.FirstOrDefault(t => !left.Any(other => other != t && IsParentOf(other, t))) ?? left[0];
				ordered.Add(next);
				left.Remove(next);
			}
			return ordered;
		}

		static bool IsParentOf(DataTable parent, DataTable child)
		{
			IEntityMap childMap = ObjectContext.EntityMapFactory.GetMap(child.TableName, false);
			if (childMap == null || childMap.Relations == null)
				return false;
			return childMap.Relations.Select(n => childMap.GetRelationInfo(n)).Any(r => r != null && r.ChildEntity != null && r.ParentEntity != null
				&& string.Equals(r.ChildEntity.TableName, child.TableName, StringComparison.OrdinalIgnoreCase)
				&& string.Equals(r.ParentEntity.TableName, parent.TableName, StringComparison.OrdinalIgnoreCase)
				&& !string.Equals(parent.TableName, child.TableName, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>Writes the changed rows (inserts and updates parents first, deletes children first), deletes the objects
		/// in deleteOids that have no deleted row in the DataSet, then runs the commands; all in the transaction. Rows that
		/// the database refused (or that no longer matched) get a RowError and make a DataStoreSaveException, after a rollback.
		/// A true "ForceUpdate" extended property of the DataSet writes every column of changed rows.</summary>
		public virtual SyncRowData SaveChanges(DataSet dataset, IDataStoreCommand[] dscs = null, ICollection<ObjectId> deleteOids = null,
			int timeout = 30, bool changesOnly = true)
		{
			Stopwatch watch = Stopwatch.StartNew();
			SyncRowData result = new SyncRowData();
			List<DataStoreSaveException.ErrorInfo> errors = new List<DataStoreSaveException.ErrorInfo>();
			bool forceUpdate = dataset.ExtendedProperties.Contains("ForceUpdate") && true.Equals(dataset.ExtendedProperties["ForceUpdate"]);
			List<DataTable> tables = GetOrderedTableList(dataset.Tables);
			try
			{
				EnsureOpen();
				if (useTransaction && transaction == null)
					transaction = connection.BeginTransaction();
				processedRows = new List<DataRow>();

				foreach (DataTable table in tables)
					foreach (DataRow row in table.Rows.Cast<DataRow>().ToList())
						if (row.RowState == DataRowState.Added || row.RowState == DataRowState.Modified
							|| (!changesOnly && row.RowState == DataRowState.Unchanged))
							SaveRow(row, forceUpdate || (!changesOnly && row.RowState == DataRowState.Unchanged), timeout, errors);

				for (int t = tables.Count - 1; t >= 0; t--)
					foreach (DataRow row in tables[t].Rows.Cast<DataRow>().ToList())
						if (row.RowState == DataRowState.Deleted)
							SaveRow(row, false, timeout, errors);

				if (deleteOids != null)
					foreach (ObjectId oid in deleteOids)
						if (!HasDeletedRow(dataset, oid))
							DeleteObject(oid, timeout, errors);

				if (errors.Count == 0 && dscs != null)
					foreach (IDataStoreCommand dsc in dscs)
						using (IDbCommand command = CreateCommand(dsc))
							command.ExecuteNonQuery();
			}
			catch (Exception)
			{
				RollbackTransaction();
				throw;
			}
			if (errors.Count > 0)
			{
				RollbackTransaction();
				throw new DataStoreSaveException("The database refused " + errors.Count + " row(s) of the save", errors, null);
			}
			CommitTransaction();
			result.Duration = (int)watch.ElapsedMilliseconds;
			return result;
		}

		public virtual Task<SyncRowData> SaveChangesAsync(DataSet dataset, IDataStoreCommand[] dscs = null, ICollection<ObjectId> deleteOids = null,
			int timeout = 30, bool changesOnly = true)
		{
			return Task.Run(() => SaveChanges(dataset, dscs, deleteOids, timeout, changesOnly));
		}

		void SaveRow(DataRow row, bool forceUpdate, int timeout, List<DataStoreSaveException.ErrorInfo> errors)
		{
			DataTable table = row.Table;
			IEntityMap emap = ObjectContext.EntityMapFactory.GetMap(table.TableName);
			IDbCommandBuilder builder = implFactory.CreateCommandBuilder(table);
			DataRowState state = row.RowState;
			if (state == DataRowState.Added)
				builder.WriteInsert(emap, row, table.Columns.Cast<DataColumn>().Where(c => !c.ReadOnly && !c.AutoIncrement && c.Expression.Length == 0).ToList());
			else if (state == DataRowState.Deleted)
				builder.WriteDelete(emap, row);
			else if (!builder.WriteUpdate(emap, row, forceUpdate))
				return;
			Execute(builder, table.TableName, DataRowUtilities.GetPrimaryKeyValues(row), state, timeout, errors, row);
		}

		void DeleteObject(ObjectId oid, int timeout, List<DataStoreSaveException.ErrorInfo> errors)
		{
			IEntityMap emap = ObjectContext.EntityMapFactory.GetMap(oid.TableName);
			StringBuilder sql = new StringBuilder("DELETE FROM [").Append(emap.TableName.Replace("]", "]]")).Append("] WHERE ");
			List<IDataParameter> ps = new List<IDataParameter>();
			for (int i = 0; i < emap.PrimaryKeyColumns.Length; i++)
			{
				if (i > 0)
					sql.Append(" AND ");
				sql.Append('[').Append(emap.PrimaryKeyColumns[i].Replace("]", "]]")).Append("] = @pk").Append(i);
				ps.Add(new DbDataParameter("@pk" + i, oid.PkValues[i]));
			}
			using (IDbCommand command = CreateCommand(sql.ToString(), CommandType.Text, ps, timeout))
				command.ExecuteNonQuery();
		}

		static bool HasDeletedRow(DataSet ds, ObjectId oid)
		{
			if (!ds.Tables.Contains(oid.TableName))
				return false;
			DataRow row = DataRowUtilities.FindRow(ds.Tables[oid.TableName], oid.PkValues);
			return row != null && row.RowState == DataRowState.Deleted;
		}

		void Execute(IDbCommandBuilder builder, string tableName, object[] pk, DataRowState state, int timeout,
			List<DataStoreSaveException.ErrorInfo> errors, DataRow row)
		{
			try
			{
				int count;
				using (IDbCommand command = CreateCommand(builder.Command, CommandType.Text, builder.Parameters, timeout))
					count = command.ExecuteNonQuery();
				if (count == 0 && state != DataRowState.Added)
				{
					string element = state == DataRowState.Deleted ? "NoRowDeleted" : "NoRowUpdated";
					row.RowError = element;
					errors.Add(new DataStoreSaveException.ErrorInfo(tableName, pk, new XElement(element)));
					return;
				}
				processedRows.Add(row);
			}
			catch (SqlException ex)
			{
				row.RowError = ex.Message;
				errors.Add(new DataStoreSaveException.ErrorInfo(tableName, pk,
					new XElement("SqlError", new XAttribute("Number", ex.Number.ToString()), new XAttribute("Message", ex.Message))));
			}
		}

		#endregion

		public virtual object Clone()
		{
			SqlDataStore clone = (SqlDataStore)MemberwiseClone();
			clone.connection = null;
			clone.transaction = null;
			clone.processedRows = null;
			clone.implFactory = (IDbImplementationFactory)implFactory.Clone();
			clone.extendedProperties = new PropertyCollection();
			foreach (object key in extendedProperties.Keys)
				clone.extendedProperties[key] = extendedProperties[key];
			return clone;
		}
	}
}
