// Stands in for the Neo ORM (Neo.Core.DefaultEntityMapFactory), which no package registry serves.
// Finds the IEntityMap implementations that the caller's loaded assemblies define.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Neo.Core
{
	public class DefaultEntityMapFactory : IEntityMapFactory
	{
		/// <summary>A cached table whose rows a save changed.</summary>
		[Serializable]
		public class CacheTableInfo
		{
			public CacheTableInfo(string tableName, bool hasDeletedRows)
			{
				TableName = tableName;
				HasDeletedRows = hasDeletedRows;
			}

			public string TableName { get; }
			public bool HasDeletedRows { get; }
		}

		public static readonly DefaultEntityMapFactory SharedInstance = new DefaultEntityMapFactory();

		/// <summary>Called after saves changed rows of cached tables; nothing in this build listens for it.</summary>
		public static void OnCachedEntityMapChanged(CacheTableInfo[] tables)
		{
		}

		readonly object sync = new object();
		readonly Dictionary<string, IEntityMap> byTable = new Dictionary<string, IEntityMap>(StringComparer.OrdinalIgnoreCase);
		readonly Dictionary<Type, IEntityMap> byType = new Dictionary<Type, IEntityMap>();
		readonly HashSet<Assembly> scanned = new HashSet<Assembly>();

		/// <summary>Registers the maps of every loaded assembly not scanned yet: each non-abstract class
		/// with a parameterless constructor that implements IEntityMap.</summary>
		void ScanAssemblies()
		{
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (scanned.Contains(assembly))
					continue;
				scanned.Add(assembly);
				if (assembly.IsDynamic || assembly == typeof(object).Assembly)
					continue;
				Type[] types;
				try
				{
					types = assembly.GetTypes();
				}
				catch (ReflectionTypeLoadException ex)
				{
					types = ex.Types.Where(t => t != null).ToArray();
				}
				catch (Exception)
				{
					continue;
				}
				foreach (Type t in types)
				{
					IEntityMap map;
					try
					{
						// a type whose members name an assembly missing here throws TypeLoadException
						if (!t.IsClass || t.IsAbstract || t.ContainsGenericParameters || !typeof(IEntityMap).IsAssignableFrom(t)
							|| t.GetConstructor(Type.EmptyTypes) == null)
							continue;
						map = (IEntityMap)Activator.CreateInstance(t);
					}
					catch (Exception)
					{
						continue;
					}
					Register(map);
				}
			}
		}

		void Register(IEntityMap map)
		{
			if (map.TableName != null && !byTable.ContainsKey(map.TableName))
				byTable[map.TableName] = map;
			if (map.ConcreteObjectType != null && !byType.ContainsKey(map.ConcreteObjectType))
				byType[map.ConcreteObjectType] = map;
			byType[map.GetType()] = map;
		}

		IEntityMap Find<TKey>(Dictionary<TKey, IEntityMap> dict, TKey key)
		{
			lock (sync)
			{
				IEntityMap map;
				if (dict.TryGetValue(key, out map))
					return map;
				ScanAssemblies();
				return dict.TryGetValue(key, out map) ? map : null;
			}
		}

		public IEntityMap GetMap(string tableName)
		{
			return GetMap(tableName, true);
		}

		public IEntityMap GetMap(string tableName, bool throwIfNotFound)
		{
			IEntityMap map = tableName == null ? null : Find(byTable, tableName);
			if (map == null && throwIfNotFound)
				throw new NeoException("No entity map was found for the table " + tableName);
			return map;
		}

		/// <summary>The map of an entity object type (or a map type itself).</summary>
		public IEntityMap GetMap(Type type)
		{
			return GetMap(type, true);
		}

		public IEntityMap GetMap(Type type, bool throwIfNotFound)
		{
			IEntityMap map = null;
			for (Type t = type; t != null && map == null; t = t.BaseType)
				map = Find(byType, t);
			if (map == null && throwIfNotFound)
				throw new NeoException("No entity map was found for the type " + type);
			return map;
		}
	}
}
