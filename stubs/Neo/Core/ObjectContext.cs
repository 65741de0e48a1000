// Stands in for the Neo ORM (Neo.Core.ObjectContext), which no package registry serves.
// Written from the calls that src makes: a DataSet of rows with entity objects over them,
// loaded and saved through an IDataStore (a database store or a parent context).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Neo.Core.Util;

namespace Neo.Core
{
	public class ObjectContext : IDataStore, IObjectStore, IObjectContextAsync, IDisposable
	{
		[Flags]
		public enum LoadRules
		{
			/// <summary>Look in the context, then in the data store.</summary>
			Both = 0,
			/// <summary>Do not go to the data store.</summary>
			Skip = 1,
			/// <summary>Give null instead of throwing when nothing is found.</summary>
			Quiet = 2
		}

		public delegate void ColumnMismatchHandler(object sender, string command, string columnMismatch, StackTrace stackTrace);

		static IEntityMapFactory entityMapFactory = DefaultEntityMapFactory.SharedInstance;

		public static IEntityMapFactory EntityMapFactory
		{
			get { return entityMapFactory; }
			set { entityMapFactory = value ?? DefaultEntityMapFactory.SharedInstance; }
		}

		protected DataSet dataSet;
		protected ObjectTable objectTable;
		protected IDataStore dataStore;

		readonly HashSet<IEntityMap> loadedEntities = new HashSet<IEntityMap>();
		readonly PropertyCollection extendedProperties = new PropertyCollection();
		readonly EntityObjectLock entityObjectLock = new EntityObjectLock();

		public event EventHandler Disposed;
		public event EventHandler<RetryEventArgs> CommunicationExceptionEvent;

		public ObjectContext(IDataStore aDataStore)
		{
			this.dataStore = aDataStore;
			this.dataSet = new DataSet("ObjectContext") { EnforceConstraints = false };
			this.objectTable = new ObjectTable();
		}

		/// <summary>A child context: its data store is the parent. With copy, it starts with the parent's rows.</summary>
		public ObjectContext(ObjectContext parentContext, bool copy)
			: this((IDataStore)parentContext)
		{
			if (copy)
			{
				lock (parentContext.objectTable)
				{
					MergeData(parentContext.dataSet, false, true);
				}
			}
		}

		public bool ReadOnly { get; set; }
		public bool IsDisposed { get; private set; }
		public DataSet DataSet { get { return dataSet; } }
		public ObjectTable ObjectTable { get { return objectTable; } }
		public PropertyCollection ExtendedProperties { get { return extendedProperties; } }
		public EntityObjectLock EntityObjectLock { get { return entityObjectLock; } }
		public ICollection<IEntityMap> LoadedEntities { get { return loadedEntities; } }

		/// <summary>The store this context loads from and saves to.</summary>
		public IDataStore DbDataStore { get { return dataStore; } }

		public string Database { get { return dataStore == null ? null : dataStore.Database; } }
		public string DatabaseServer { get { return dataStore == null ? null : dataStore.DatabaseServer; } }

		#region Object store

		public void MarkAsLoaded(IEntityMap emap)
		{
			if (emap != null)
				lock (loadedEntities) loadedEntities.Add(emap);
		}

		/// <summary>The table of the given name; made from the entity map's columns when the DataSet does not hold it yet.</summary>
		public DataTable GetDataTable(string tableName)
		{
			lock (objectTable)
			{
				if (dataSet.Tables.Contains(tableName))
					return dataSet.Tables[tableName];
				IEntityMap emap = EntityMapFactory.GetMap(tableName, false);
				DataTable table = new DataTable(tableName);
				if (emap != null)
				{
					emap.UpdateSchema(table, SchemaUpdate.Persist);
					if (table.Columns.Count == 0 && emap.Columns != null)
					{
						foreach (string col in emap.Columns)
							table.Columns.Add(col, emap.GetPropertyType(col) ?? typeof(object));
					}
					if (table.PrimaryKey.Length == 0 && emap.PrimaryKeyColumns != null && emap.PrimaryKeyColumns.All(table.Columns.Contains))
						table.PrimaryKey = emap.PrimaryKeyColumns.Select(c => table.Columns[c]).ToArray();
				}
				dataSet.Tables.Add(table);
				return table;
			}
		}

		/// <summary>The entity object over the row, made on first use.</summary>
		public IEntityObject GetObjectForRow(DataRow row)
		{
			if (row == null)
				return null;
			lock (objectTable)
			{
				ObjectId oid = new ObjectId(row.Table.TableName, DataRowUtilities.GetPrimaryKeyValues(row));
				IEntityObject eo = objectTable.Get(oid);
				if (eo != null && eo.Row == row)
					return eo;
				eo = CreateEntityObject(row);
				objectTable.Add(oid, eo);
				return eo;
			}
		}

		/// <summary>Makes the entity object of a row: the map's ConcreteObjectType built from (DataRow, ObjectContext), else a plain entity object.</summary>
		protected virtual IEntityObject CreateEntityObject(DataRow row)
		{
			IEntityMap emap = EntityMapFactory.GetMap(row.Table.TableName, false);
			Type type = emap == null ? null : emap.ConcreteObjectType;
			if (type != null && typeof(IEntityObject).IsAssignableFrom(type)
				&& type.GetConstructor(new[] { typeof(DataRow), typeof(ObjectContext) }) != null)
			{
				return (IEntityObject)Activator.CreateInstance(type, row, this);
			}
			return new EntityObject(row, this, emap);
		}

		#endregion

		#region Fetching

		public virtual IEntityObjectList<T> GetObjects<T>(IFetchSpecification fetchSpec) where T : IEntityObject
		{
			return GetObjects<T>(fetchSpec, false, GetObjectsRules.Both);
		}

		public virtual IEntityObjectList<T> GetObjects<T>(IFetchSpecification fetchSpec, bool removeRowsNotReturned, GetObjectsRules localAndServer) where T : IEntityObject
		{
			return EntityObjectList.Cast<T>(GetObjects(fetchSpec, removeRowsNotReturned, localAndServer, -1));
		}

		/// <summary>Loads the rows that the fetch specification selects from the data store (unless Local),
		/// then answers from the rows in this context, so that changes made here are seen.</summary>
		public IEntityObjectList GetObjects(IFetchSpecification fetchSpec, bool removeRowsNotReturned, GetObjectsRules localAndServer, int timeout)
		{
			CheckDisposed();
			IEntityObjectList fetched = null;
			if (localAndServer != GetObjectsRules.Local && dataStore != null)
			{
				fetched = dataStore.FetchRows(this, fetchSpec, removeRowsNotReturned, timeout);
				// rows chosen by the database only (server rule, function-view arguments, joins) are taken as fetched
				if (fetched != null && (localAndServer == GetObjectsRules.Server
					|| (fetchSpec.eMapArgs != null && fetchSpec.eMapArgs.Length > 0) || (fetchSpec.Joins != null && fetchSpec.Joins.Length > 0)))
					return fetched;
			}
			try
			{
				return GetObjectsInternalProcessing(fetchSpec);
			}
			catch (NotSupportedException)
			{
				// a qualifier that only the database can evaluate: the store's answer stands
				if (fetched != null)
					return fetched;
				throw;
			}
		}

		/// <summary>The objects in this context whose rows the fetch specification selects, sorted and limited as it says.</summary>
		protected virtual IEntityObjectList GetObjectsInternalProcessing(IFetchSpecification fetchSpec)
		{
			IEntityMap emap = fetchSpec.EntityMap;
			List<IEntityObject> found = new List<IEntityObject>();
			lock (objectTable)
			{
				if (dataSet.Tables.Contains(emap.TableName))
				{
					foreach (DataRow row in dataSet.Tables[emap.TableName].Rows)
					{
						if (row.RowState == DataRowState.Deleted || row.RowState == DataRowState.Detached)
							continue;
						if (fetchSpec.Qualifier == null || fetchSpec.Qualifier.EvaluateWithRow(row))
							found.Add(GetObjectForRow(row));
					}
				}
			}
			IEnumerable<IEntityObject> result = found;
			if (fetchSpec.SortOrderings != null && fetchSpec.SortOrderings.Length > 0)
				result = PropertyComparer.Sort(found, fetchSpec.SortOrderings);
			if (fetchSpec.FetchLimit > 0)
				result = result.Take(fetchSpec.FetchLimit);
			return EntityObjectList.Create(emap, result);
		}

		public IEntityObject GetObject(IFetchSpecification fetchSpec, GetObjectsRules localAndServer = GetObjectsRules.Both)
		{
			IEntityObjectList list = GetObjects(fetchSpec, false, localAndServer, -1);
			if (list == null || list.Count == 0)
				return null;
			if (list.Count > 1)
				throw new NeoException("More than one object was found for " + fetchSpec);
			return (IEntityObject)list[0];
		}

		/// <summary>Runs a stored procedure through the data store and gives the entity objects of its first result.</summary>
		public IEntityObjectList FetchEntityList(string storedProcedure, params object[] parameters)
		{
			return FetchEntityList(storedProcedure, false, parameters);
		}

		public IEntityObjectList FetchEntityList(string storedProcedure, bool removeRowsNotReturned, params object[] parameters)
		{
			CheckDisposed();
			// business objects: each table's rows come after a result naming the table
			return Store.FetchStoredProcedure(this, storedProcedure, true, -1, removeRowsNotReturned, parameters);
		}

		/// <summary>Runs a stored procedure (name/value parameter pairs) and gives the entity objects of its first result.</summary>
		public IEntityObjectList GetObjects(string storedProcedure, object[] parameters)
		{
			return FetchEntityList(storedProcedure, false, parameters);
		}

		public T FetchObjectGraph<T>(string storedProcedure, Guid uid) where T : IEntityObject
		{
			return FetchObjectGraph<T>(storedProcedure, new object[] { uid });
		}

		/// <summary>Runs a stored procedure that returns an object and its related rows; gives the first object of type T.</summary>
		public T FetchObjectGraph<T>(string storedProcedure, params object[] parameters) where T : IEntityObject
		{
			IEntityObjectList list = FetchEntityList(storedProcedure, false, parameters);
			if (list == null)
				return default(T);
			foreach (object o in list)
				if (o is T)
					return (T)o;
			return default(T);
		}

		public T GetObjectFromTable<T>(object[] pkValues, LoadRules rules) where T : IEntityObject
		{
			IEntityMap emap = EntityMapFactory.GetMap(typeof(T));
			return (T)GetObjectFromTable(emap.TableName, pkValues, null, rules);
		}

		/// <summary>The object with the primary key: from this context, else (unless Skip) from the data store.
		/// Throws when none is found, unless Quiet.</summary>
		public IEntityObject GetObjectFromTable(string tableName, object[] pkValues, object[] eMapArgs, LoadRules rules)
		{
			CheckDisposed();
			IEntityObject eo = GetLocalObjectFromTable(tableName, pkValues);
			if (eo == null && (rules & LoadRules.Skip) == 0 && dataStore != null)
				eo = dataStore.FetchRow(this, tableName, pkValues, eMapArgs);
			if (eo == null && (rules & LoadRules.Quiet) == 0)
				throw new NeoException("No " + tableName + " with primary key (" + NeoTracing.ConvertParametersToString(pkValues) + ") was found");
			return eo;
		}

		public IEntityObject GetLocalObjectFromTable(string tableName, object[] pkValues)
		{
			lock (objectTable)
			{
				IEntityObject eo = objectTable.Get(new ObjectId(tableName, pkValues));
				if (eo != null && !eo.IsDeleted && eo.Row.RowState != DataRowState.Detached)
					return eo;
				if (!dataSet.Tables.Contains(tableName))
					return null;
				DataRow row = DataRowUtilities.FindRow(dataSet.Tables[tableName], pkValues);
				return row == null || row.RowState == DataRowState.Deleted ? null : GetObjectForRow(row);
			}
		}

		/// <summary>Makes a new (added) row of the type's table with the primary key values and gives its object.</summary>
		public IEntityObject CreateObject(Type type, object[] pkValues)
		{
			CheckDisposed();
			IEntityMap emap = EntityMapFactory.GetMap(type);
			lock (objectTable)
			{
				DataTable table = GetDataTable(emap.TableName);
				DataRow row = table.NewRow();
				string[] pkCols = emap.PrimaryKeyColumns;
				for (int i = 0; pkValues != null && i < pkValues.Length && i < pkCols.Length; i++)
					row[pkCols[i]] = pkValues[i] ?? DBNull.Value;
				table.Rows.Add(row);
				return GetObjectForRow(row);
			}
		}

		public bool Exists(string tableName, params object[] primaryKeys)
		{
			if (GetLocalObjectFromTable(tableName, primaryKeys) != null)
				return true;
			return dataStore != null && dataStore.Exists(tableName, primaryKeys);
		}

		public object ExecuteScalar(IDataStoreCommand command)
		{
			CheckDisposed();
			return Store.ExecuteScalar(command);
		}

		public int ExecuteNonQuery(params IDataStoreCommand[] commands)
		{
			CheckDisposed();
			return Store.ExecuteNonQuery(commands);
		}

		#endregion

		#region Saving

		/// <summary>Hands the context's DataSet (with this context's extended properties) to the data store, which writes
		/// the changed rows and may set values in them (e.g. LastModifiedDate); then the rows become unchanged.
		/// With throwOnError false a failed save is traced and the changes stay pending.</summary>
		public virtual SyncRowData SaveChanges(bool throwOnError, int timeout)
		{
			CheckDisposed();
			if (ReadOnly)
				throw new InvalidOperationException("This ObjectContext is read-only and cannot save changes");
			lock (objectTable)
			{
				if (!dataSet.HasChanges())
					return null;
				foreach (object key in extendedProperties.Keys)
					dataSet.ExtendedProperties[key] = extendedProperties[key];
				SyncRowData result;
				try
				{
					result = Store.SaveChanges(dataSet, null, objectTable.DeletedObjectIds, timeout, true);
				}
				catch (Exception ex)
				{
					if (throwOnError)
						throw;
					NeoTracing.Default.TraceError(ex, "SaveChanges failed");
					return null;
				}
				dataSet.AcceptChanges();
				objectTable.ClearDeleted();
				if (result != null)
					result.ApplyTo(dataSet);
				return result;
			}
		}

		/// <summary>Merges rows into this context. With replaceExisting, rows already here are overwritten
		/// (keeping the incoming row states); otherwise rows already here are kept.</summary>
		public void MergeData(DataSet aDataSet, bool replaceExisting, bool keepChanges)
		{
			if (aDataSet == null)
				return;
			lock (objectTable)
			{
				foreach (DataTable source in aDataSet.Tables)
				{
					DataTable target = dataSet.Tables.Contains(source.TableName) ? dataSet.Tables[source.TableName] : null;
					if (target == null)
					{
						target = source.Clone();
						dataSet.Tables.Add(target);
					}
					foreach (DataRow row in source.Rows)
						DataRowUtilities.MergeRow(target, row, replaceExisting, keepChanges);
				}
			}
		}

		/// <summary>Drops a table's rows and objects from this context.</summary>
		public void RemoveTable(string tableName, bool removeFromLoaded)
		{
			lock (objectTable)
			{
				if (dataSet.Tables.Contains(tableName))
				{
					DataTable table = dataSet.Tables[tableName];
					table.Clear();
					dataSet.Tables.Remove(table);
				}
				objectTable.RemoveTable(tableName);
				lock (loadedEntities) loadedEntities.RemoveWhere(m => m.TableName == tableName);
			}
		}

		public ObjectContext CreateSiblingContext()
		{
			ObjectContext sibling = new ObjectContext(dataStore);
			foreach (object key in extendedProperties.Keys)
				sibling.extendedProperties[key] = extendedProperties[key];
			return sibling;
		}

		#endregion

		#region IDataStore, for child contexts

		IEntityObject IDataStore.FetchRow(IObjectStore os, string tableName, object[] pkvalues, object[] eMapArgs)
		{
			IEntityObject eo = GetObjectFromTable(tableName, pkvalues, eMapArgs, LoadRules.Quiet);
			return eo == null ? null : ImportInto(os, eo);
		}

		IEntityObjectList IDataStore.FetchRows(IObjectStore os, IFetchSpecification fetchSpec, bool removeRowsNotReturned, int timeout)
		{
			return ImportInto(os, GetObjects(fetchSpec, removeRowsNotReturned, GetObjectsRules.Both, timeout), fetchSpec.EntityMap);
		}

		IEntityObjectList IDataStore.FetchStoredProcedure(IObjectStore os, string storedProcedure, bool useBusinessObjects, int timeout, bool removeRowsNotReturned, object[] parameters)
		{
			IEntityObjectList list = Store.FetchStoredProcedure(this, storedProcedure, useBusinessObjects, timeout, removeRowsNotReturned, parameters);
			return ImportInto(os, list, null);
		}

		int IDataStore.CountRows(IObjectStore os, IFetchSpecification fetchSpec, int timeout)
		{
			return Store.CountRows(this, fetchSpec, timeout);
		}

		DataSet IDataStore.FetchDataSet(IFetchSpecification fetchSpec, int timeout)
		{
			return Store.FetchDataSet(fetchSpec, timeout);
		}

		DataSet IDataStore.FetchDataSet(string storedProcedure, object[] parameters)
		{
			return Store.FetchDataSet(storedProcedure, parameters);
		}

		DataSet IDataStore.FetchDataSet(string storedProcedure, int timeout, object[] parameters)
		{
			return Store.FetchDataSet(storedProcedure, timeout, parameters);
		}

		/// <summary>A child context saves into this one: its changed rows are merged here, to be saved from here.</summary>
		SyncRowData IDataStore.SaveChanges(DataSet dataset, IDataStoreCommand[] dscs, ICollection<ObjectId> deleteOids, int timeout, bool changesOnly)
		{
			MergeData(dataset.GetChanges(), true, true);
			if (dscs != null && dscs.Length > 0)
				Store.ExecuteNonQuery(dscs);
			return new SyncRowData();
		}

		IEntityObject ImportInto(IObjectStore os, IEntityObject eo)
		{
			DataTable table = os.GetDataTable(eo.Row.Table.TableName);
			if (table.Columns.Count == 0)
				foreach (DataColumn dc in eo.Row.Table.Columns)
					table.Columns.Add(dc.ColumnName, dc.DataType);
			DataRow row = DataRowUtilities.MergeRow(table, eo.Row, true, true);
			return os.GetObjectForRow(row);
		}

		IEntityObjectList ImportInto(IObjectStore os, IEntityObjectList list, IEntityMap emap)
		{
			if (list == null)
				return null;
			List<IEntityObject> imported = new List<IEntityObject>();
			foreach (IEntityObject eo in list)
				imported.Add(ImportInto(os, eo));
			if (emap == null && imported.Count > 0)
				emap = imported[0].EntityMap;
			return EntityObjectList.Create(emap, imported);
		}

		#endregion

		#region Async

		Task<IEntityObjectList<T>> IObjectContextAsync.GetObjectsAsync<T>(IFetchSpecification fetchSpec, bool removeRowsNotReturned, GetObjectsRules localAndServer, int timeout)
		{
			return Task.Run(() => EntityObjectList.Cast<T>(GetObjects(fetchSpec, removeRowsNotReturned, localAndServer, timeout)));
		}

		#endregion

		/// <summary>The data store; a context made without one (holding only merged rows) cannot reach a database.</summary>
		IDataStore Store
		{
			get
			{
				if (dataStore == null)
					throw new NeoException("This ObjectContext has no data store");
				return dataStore;
			}
		}

		void CheckDisposed()
		{
			if (IsDisposed)
				throw new ObjectDisposedException(GetType().Name);
		}

		public virtual void Dispose()
		{
			if (IsDisposed)
				return;
			IsDisposed = true;
			lock (objectTable)
			{
				objectTable.Clear();
				dataSet.Dispose();
			}
			EventHandler handler = Disposed;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}
	}

	/// <summary>The entity objects of a context, by ObjectId; removed objects are kept until the save.</summary>
	public class ObjectTable
	{
		readonly Dictionary<ObjectId, IEntityObject> objects = new Dictionary<ObjectId, IEntityObject>();
		readonly Dictionary<ObjectId, IEntityObject> deleted = new Dictionary<ObjectId, IEntityObject>();

		internal IEntityObject Get(ObjectId oid)
		{
			IEntityObject eo;
			return objects.TryGetValue(oid, out eo) ? eo : null;
		}

		internal void Add(ObjectId oid, IEntityObject eo)
		{
			objects[oid] = eo;
		}

		internal void MarkDeleted(IEntityObject eo)
		{
			ObjectId oid = eo.ObjectId;
			objects.Remove(oid);
			deleted[oid] = eo;
		}

		public IEntityObject GetDeletedObject(ObjectId oid)
		{
			IEntityObject eo;
			return deleted.TryGetValue(oid, out eo) ? eo : null;
		}

		internal ICollection<ObjectId> DeletedObjectIds { get { return deleted.Keys.ToList(); } }

		internal void ClearDeleted() { deleted.Clear(); }

		internal void RemoveTable(string tableName)
		{
			foreach (ObjectId oid in objects.Keys.Where(k => k.TableName == tableName).ToList())
				objects.Remove(oid);
			foreach (ObjectId oid in deleted.Keys.Where(k => k.TableName == tableName).ToList())
				deleted.Remove(oid);
		}

		internal void Clear()
		{
			objects.Clear();
			deleted.Clear();
		}
	}

	/// <summary>Reader/writer locks by entity (table) name.</summary>
	public class EntityObjectLock
	{
		readonly Dictionary<string, ReaderWriterLockSlim> locks = new Dictionary<string, ReaderWriterLockSlim>();

		ReaderWriterLockSlim GetLock(string name)
		{
			lock (locks)
			{
				ReaderWriterLockSlim l;
				if (!locks.TryGetValue(name, out l))
					locks[name] = l = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
				return l;
			}
		}

		public void PerformUsingWriteLock(string name, Action action)
		{
			ReaderWriterLockSlim l = GetLock(name);
			l.EnterWriteLock();
			try { action(); }
			finally { l.ExitWriteLock(); }
		}
	}
}
