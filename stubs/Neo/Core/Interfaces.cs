// Stands in for the Neo ORM (Neo.Core), which no package registry serves.
// Written from the calls that src makes; only the members the callers use, plus what the
// stand-in itself needs to do the work (marked as such).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Neo.Framework.EntityMap;

namespace Neo.Core
{
	/// <summary>A source of rows and entity objects: a database store, or a parent ObjectContext.</summary>
	public interface IDataStore
	{
		string Database { get; }
		string DatabaseServer { get; }
		PropertyCollection ExtendedProperties { get; }

		IEntityObject FetchRow(IObjectStore os, string tableName, object[] pkvalues, object[] eMapArgs = null);
		IEntityObjectList FetchRows(IObjectStore os, IFetchSpecification fetchSpec, bool removeRowsNotReturned, int timeout);
		IEntityObjectList FetchStoredProcedure(IObjectStore os, string storedProcedure, bool useBusinessObjects = false, int timeout = -1,
			bool removeRowsNotReturned = false, params object[] parameters);
		int CountRows(IObjectStore objectStore, IFetchSpecification fetchSpec, int timeout);
		bool Exists(string tableName, params object[] primaryKeys);
		DataSet FetchDataSet(IFetchSpecification fetchSpec, int timeout);
		DataSet FetchDataSet(string storedProcedure, params object[] parameters);
		DataSet FetchDataSet(string storedProcedure, int timeout, params object[] parameters);
		SyncRowData SaveChanges(DataSet dataset, IDataStoreCommand[] dscs = null, ICollection<ObjectId> deleteOids = null,
			int timeout = 30, bool changesOnly = true);
		int ExecuteNonQuery(params IDataStoreCommand[] dscs);
		object ExecuteScalar(IDataStoreCommand dsc);
	}

	/// <summary>Holds the rows (a DataSet) and the entity objects over them.</summary>
	public interface IObjectStore
	{
		DataSet DataSet { get; }
		ObjectTable ObjectTable { get; }
		ICollection<IEntityMap> LoadedEntities { get; }
		void MarkAsLoaded(IEntityMap emap);
		IEntityObject GetObjectForRow(DataRow row);
		DataTable GetDataTable(string tableName);
	}

	public interface IObjectContextAsync
	{
		Task<IEntityObjectList<T>> GetObjectsAsync<T>(IFetchSpecification fetchSpec, bool removeRowsNotReturned, GetObjectsRules localAndServer, int timeout)
			where T : IEntityObject;
	}

	/// <summary>An object over one row of an ObjectContext.</summary>
	public interface IEntityObject
	{
		IEntityMap EntityMap { get; }
		DataRow Row { get; }
		DataRowState RowState { get; }
		bool IsDeleted { get; }
		object[] PrimaryKeyValues { get; }
		ObjectId ObjectId { get; }
		ObjectContext Context { get; }
		T GetProperty<T>(string propertyName);
		void SetProperty(string propertyName, object value);
		void Remove(bool cascade);
	}

	public interface IDBEntityObject : IEntityObject
	{
		bool IsComplete { get; }
	}

	public interface IEntityObjectList : IList
	{
		new IEntityObject this[int index] { get; }
	}

	public interface IEntityObjectList<out T> : IEntityObjectList, IEnumerable<T>
	{
		new int Count { get; }
		new T this[int index] { get; }
	}

	/// <summary>Maps an entity (table) to its columns, keys, relations and object type.</summary>
	public interface IEntityMap
	{
		string TableName { get; }
		Type ConcreteObjectType { get; }
		string DatabaseSuffix { get; }
		CacheType IsCached { get; }
		bool HasCachedObjects { get; }
		bool IsView { get; }
		bool IsUDFView { get; }
		string[] Columns { get; }
		string[] Attributes { get; }
		string PrimaryKeyColumn { get; }
		string[] PrimaryKeyColumns { get; }
		string[] LargeProperties { get; }
		/// <summary>The names of the entity's relations (see GetRelationInfo).</summary>
		string[] Relations { get; }

		IEntityObjectList CreateEntityList(IEnumerable objects);
		bool PropertyInPrimaryKey(string propertyName);
		bool IsObjectCached(ObjectId oid);
		bool HasColumn(string columnName);
		bool HasRelation(string relationName);
		RelationInfo GetRelationInfo(string relationName);
		RelationInfo GetRelationInfo(IEntityMap otherEntity);
		void GetForeignRelationInfo(RelationInfo relationInfo, out IEntityMap foreignMap, out string foreignColumn);
		Type GetPropertyType(string propertyName);
		string GetPropertyTypeName(string propertyName);
		int GetPropertyMaxSize(string propertyName);
		bool IsRequired(string propertyName);
		bool IsLargeProperty(string propertyName);
		string GetXmlPropertyRootName(string propertyName);
		string GetColumnForAttribute(string attribute, bool throwIfNotFound);
		void UpdateSchema(DataTable table, SchemaUpdate update);
		void UpdateSchemaInDataSet(DataSet dataSet, SchemaUpdate update);
	}

	public interface IEntityMapFactory
	{
		IEntityMap GetMap(Type type);
		IEntityMap GetMap(Type type, bool throwIfNotFound);
		IEntityMap GetMap(string tableName);
		IEntityMap GetMap(string tableName, bool throwIfNotFound);
	}

	/// <summary>A relation between a parent and a child entity.</summary>
	public class RelationInfo
	{
		public RelationInfo(IEntityMap parentEntity, string parentKey, IEntityMap childEntity, string childKey)
		{
			ParentEntity = parentEntity;
			ParentKey = parentKey;
			ChildEntity = childEntity;
			ChildKey = childKey;
		}

		public IEntityMap ParentEntity { get; }
		public IEntityMap ChildEntity { get; }
		public string ParentKey { get; }
		public string ChildKey { get; }

		/// <summary>The key column of this relation on the side of the given map.</summary>
		public string GetKey(IEntityMap emap)
		{
			if (emap == ParentEntity || (emap != null && ParentEntity != null && emap.TableName == ParentEntity.TableName))
				return ParentKey;
			return ChildKey;
		}
	}

	public interface IFetchSpecification
	{
		IEntityMap EntityMap { get; }
		string[] Spans { get; }
		int FetchLimit { get; }
		string[] IncludeLargeProperties { get; }
		object[] eMapArgs { get; }
		FetchSpecification.FetchSpecificationJoin[] Joins { get; }
		Qualifier Qualifier { get; }
		PropertyComparer[] SortOrderings { get; }
		string Option { get; }
		PropertyCollection ExtendedProperties { get; }
		bool NoLock { get; }
	}

	public interface IDataStoreCommand
	{
		string CommandText { get; }
		CommandType CommandType { get; set; }
		IList<IDataParameter> Parameters { get; }
	}

	public enum SchemaUpdate
	{
		Persist,
		MappingSchema
	}

	public enum GetObjectsRules
	{
		Both,
		Local,
		Server
	}
}
