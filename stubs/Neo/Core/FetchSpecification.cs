// Stands in for the Neo ORM (Neo.Core fetch specifications and sort orderings), which no package
// registry serves. Written from the calls that src makes.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Neo.Core.Util;

namespace Neo.Core
{
	/// <summary>What to fetch: an entity, a qualifier, sort orderings, a limit, joins.
	/// (src/…/PSSqlCommandBuilder.cs imports its nested join type with 'using static'.)</summary>
	/// <remarks>Serializable for the data services: the entity map travels as its table name.</remarks>
	[Serializable]
	public class FetchSpecification : IFetchSpecification, ISerializable
	{
		/// <summary>A table joined to the fetched entity, on a qualifier (or on their relation when none is given).</summary>
		[Serializable]
		public class FetchSpecificationJoin
		{
			public FetchSpecificationJoin(string source, Qualifier joinQualifier, bool leftJoin)
			{
				Source = source;
				JoinQualifier = joinQualifier;
				LeftJoin = leftJoin;
			}

			public string Source { get; }
			public Qualifier JoinQualifier { get; }
			public bool LeftJoin { get; }

			public IEntityMap EntityMap
			{
				get { return ObjectContext.EntityMapFactory.GetMap(Source, false); }
			}

			public override string ToString()
			{
				return (LeftJoin ? "LEFT JOIN " : "JOIN ") + Source + (JoinQualifier == null ? "" : " ON " + JoinQualifier);
			}
		}

		public FetchSpecification(IEntityMap entityMap)
		{
			EntityMap = entityMap;
			FetchLimit = -1;
			ExtendedProperties = new PropertyCollection();
		}

		protected FetchSpecification(SerializationInfo info, StreamingContext context)
		{
			string table = info.GetString("EntityMap");
			EntityMap = table == null ? null : ObjectContext.EntityMapFactory.GetMap(table);
			Qualifier = (Qualifier)info.GetValue("Qualifier", typeof(Qualifier));
			SortOrderings = (PropertyComparer[])info.GetValue("SortOrderings", typeof(PropertyComparer[]));
			FetchLimit = info.GetInt32("FetchLimit");
			Spans = (string[])info.GetValue("Spans", typeof(string[]));
			IncludeLargeProperties = (string[])info.GetValue("IncludeLargeProperties", typeof(string[]));
			eMapArgs = (object[])info.GetValue("eMapArgs", typeof(object[]));
			Joins = (FetchSpecificationJoin[])info.GetValue("Joins", typeof(FetchSpecificationJoin[]));
			Option = info.GetString("Option");
			ExtendedProperties = (PropertyCollection)info.GetValue("ExtendedProperties", typeof(PropertyCollection));
			NoLock = info.GetBoolean("NoLock");
		}

		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("EntityMap", EntityMap == null ? null : EntityMap.TableName);
			info.AddValue("Qualifier", Qualifier, typeof(Qualifier));
			info.AddValue("SortOrderings", SortOrderings, typeof(PropertyComparer[]));
			info.AddValue("FetchLimit", FetchLimit);
			info.AddValue("Spans", Spans, typeof(string[]));
			info.AddValue("IncludeLargeProperties", IncludeLargeProperties, typeof(string[]));
			info.AddValue("eMapArgs", eMapArgs, typeof(object[]));
			info.AddValue("Joins", Joins, typeof(FetchSpecificationJoin[]));
			info.AddValue("Option", Option);
			info.AddValue("ExtendedProperties", ExtendedProperties, typeof(PropertyCollection));
			info.AddValue("NoLock", NoLock);
		}

		public FetchSpecification(Type type)
			: this(ObjectContext.EntityMapFactory.GetMap(type))
		{
		}

		public FetchSpecification(IEntityMap entityMap, Qualifier qualifier)
			: this(entityMap)
		{
			Qualifier = qualifier;
		}

		public IEntityMap EntityMap { get; set; }
		public Qualifier Qualifier { get; set; }
		public PropertyComparer[] SortOrderings { get; set; }
		public int FetchLimit { get; set; }
		public string[] Spans { get; set; }
		public string[] IncludeLargeProperties { get; set; }
		public object[] eMapArgs { get; set; }
		public FetchSpecificationJoin[] Joins { get; set; }
		public string Option { get; set; }
		public PropertyCollection ExtendedProperties { get; set; }
		public bool NoLock { get; set; }

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(EntityMap == null ? "?" : EntityMap.TableName);
			if (eMapArgs != null && eMapArgs.Length > 0)
				sb.Append('(').Append(NeoTracing.ConvertParametersToString(eMapArgs)).Append(')');
			if (Joins != null)
				foreach (FetchSpecificationJoin j in Joins)
					sb.Append(' ').Append(j);
			if (Qualifier != null)
				sb.Append(" WHERE ").Append(Qualifier);
			if (SortOrderings != null && SortOrderings.Length > 0)
				sb.Append(" ORDER BY ").Append(string.Join(", ", SortOrderings.Select(s => s.ToString())));
			if (FetchLimit >= 0)
				sb.Append(" LIMIT ").Append(FetchLimit);
			if (Spans != null && Spans.Length > 0)
				sb.Append(" SPANS ").Append(string.Join(",", Spans));
			return sb.ToString();
		}

		public override bool Equals(object obj)
		{
			FetchSpecification other = obj as FetchSpecification;
			if (other == null)
				return false;
			if (ReferenceEquals(this, other))
				return true;
			return (EntityMap == null ? null : EntityMap.TableName) == (other.EntityMap == null ? null : other.EntityMap.TableName)
				&& NoLock == other.NoLock && Option == other.Option
				&& ToString() == other.ToString()
				&& ObjectHelper.CompareObjects(IncludeLargeProperties, other.IncludeLargeProperties);
		}

		public override int GetHashCode()
		{
			return ToString().GetHashCode();
		}
	}

	public enum SortDirection
	{
		Ascending,
		Descending
	}

	/// <summary>A sort ordering on a property.</summary>
	[Serializable]
	public class PropertyComparer : IComparer<IEntityObject>
	{
		public PropertyComparer(string property, SortDirection sortDirection)
		{
			Property = property;
			SortDirection = sortDirection;
		}

		public string Property { get; }
		public SortDirection SortDirection { get; }

		public virtual int Compare(IEntityObject x, IEntityObject y)
		{
			object a = Qualifier.ColumnValue(x.Row, Property);
			object b = Qualifier.ColumnValue(y.Row, Property);
			int result = ObjectHelper.CompareValues(a, b);
			return SortDirection == SortDirection.Descending ? -result : result;
		}

		internal static IEnumerable<IEntityObject> Sort(IEnumerable<IEntityObject> items, PropertyComparer[] sorts)
		{
			var indexed = items.Select((eo, i) => Tuple.Create(eo, i)).ToList();
			// stable: on equal values the earlier object stays first
			indexed.Sort((a, b) => CompareAll(sorts, a.Item1, b.Item1, a.Item2, b.Item2));
			return indexed.Select(t => t.Item1);
		}

		static int CompareAll(PropertyComparer[] sorts, IEntityObject a, IEntityObject b, int ia, int ib)
		{
			foreach (PropertyComparer s in sorts)
			{
				int r = s.Compare(a, b);
				if (r != 0)
					return r;
			}
			return ia.CompareTo(ib);
		}

		public override string ToString()
		{
			return Property + (SortDirection == SortDirection.Descending ? " DESC" : " ASC");
		}
	}

	/// <summary>A sort ordering on a property of a joined table.</summary>
	[Serializable]
	public class JoinPropertyComparer : PropertyComparer
	{
		public JoinPropertyComparer(string sourceName, string property, SortDirection sortDirection)
			: base(property, sortDirection)
		{
			SourceName = sourceName;
		}

		public string SourceName { get; }

		/// <summary>A column of a joined table: only the database can sort by it.</summary>
		public override int Compare(IEntityObject x, IEntityObject y)
		{
			throw new NotSupportedException("Sorting by " + SourceName + "." + Property + " can only be done by the database");
		}

		public override string ToString()
		{
			return SourceName + "." + base.ToString();
		}
	}
}
