// Stands in for the Neo ORM (Neo.Core entity objects and lists), which no package registry serves.
// Needed by the stand-in ObjectContext itself: the plain entity object over a row (used when the
// entity map names no ConcreteObjectType with a (DataRow, ObjectContext) constructor) and the typed list.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Neo.Core.Util;

namespace Neo.Core
{
	/// <summary>An entity object over one row of an ObjectContext.</summary>
	public class EntityObject : IEntityObject
	{
		readonly DataRow row;
		readonly ObjectContext context;
		readonly IEntityMap entityMap;

		public EntityObject(DataRow row, ObjectContext context)
			: this(row, context, ObjectContext.EntityMapFactory.GetMap(row.Table.TableName, false))
		{
		}

		internal EntityObject(DataRow row, ObjectContext context, IEntityMap entityMap)
		{
			this.row = row;
			this.context = context;
			this.entityMap = entityMap;
		}

		public IEntityMap EntityMap { get { return entityMap; } }
		public DataRow Row { get { return row; } }
		public ObjectContext Context { get { return context; } }
		public DataRowState RowState { get { return row.RowState; } }
		public bool IsDeleted { get { return row.RowState == DataRowState.Deleted || row.RowState == DataRowState.Detached; } }

		public object[] PrimaryKeyValues
		{
			get { return DataRowUtilities.GetPrimaryKeyValues(row); }
		}

		public ObjectId ObjectId
		{
			get { return new ObjectId(row.Table.TableName, PrimaryKeyValues); }
		}

		public T GetProperty<T>(string propertyName)
		{
			DataRowVersion version = row.RowState == DataRowState.Deleted ? DataRowVersion.Original : DataRowVersion.Default;
			return ObjectHelper.ConvertType<T>(row[propertyName, version]);
		}

		public void SetProperty(string propertyName, object value)
		{
			if (value is NeoDate)
				value = ((NeoDate)value).HasValue ? (object)((NeoDate)value).DateTime : null;
			row[propertyName] = value ?? DBNull.Value;
		}

		/// <summary>Deletes the row; the object is kept as deleted until the context saves.</summary>
		public void Remove(bool cascade)
		{
			if (IsDeleted)
				return;
			if (row.RowState != DataRowState.Added)
				((IObjectStore)context).ObjectTable.MarkDeleted(this);
			row.Delete();
		}

		public override string ToString()
		{
			return ObjectId.ToString();
		}
	}

	/// <summary>A list of entity objects.</summary>
	public class EntityObjectList<T> : List<T>, IEntityObjectList<T> where T : IEntityObject
	{
		public EntityObjectList() { }

		public EntityObjectList(IEnumerable<T> items) : base(items) { }

		IEntityObject IEntityObjectList.this[int index] { get { return this[index]; } }
	}

	/// <summary>Makes the stand-in's entity lists, typed by a map's object type (so that they cast to IEntityObjectList&lt;T&gt;).</summary>
	public static class EntityObjectList
	{
		/// <summary>A list typed by the map's ConcreteObjectType when every item is one (else by IEntityObject).</summary>
		public static IEntityObjectList Create(IEntityMap emap, IEnumerable<IEntityObject> items)
		{
			List<IEntityObject> all = items.ToList();
			Type itemType = typeof(IEntityObject);
			Type concrete = emap == null ? null : emap.ConcreteObjectType;
			if (concrete != null && typeof(IEntityObject).IsAssignableFrom(concrete) && !concrete.IsValueType && all.All(concrete.IsInstanceOfType))
				itemType = concrete;
			IEntityObjectList list = (IEntityObjectList)Activator.CreateInstance(typeof(EntityObjectList<>).MakeGenericType(itemType));
			foreach (IEntityObject eo in all)
				list.Add(eo);
			return list;
		}

		public static IEntityObjectList<T> Cast<T>(IEntityObjectList list) where T : IEntityObject
		{
			if (list == null)
				return null;
			IEntityObjectList<T> typed = list as IEntityObjectList<T>;
			return typed ?? new EntityObjectList<T>(list.Cast<T>());
		}
	}
}
