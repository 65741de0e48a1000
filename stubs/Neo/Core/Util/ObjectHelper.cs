// Stands in for the Neo ORM (Neo.Core.Util.ObjectHelper and the extension methods), which no package
// registry serves. Written from the calls that src makes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using Neo.Core.Qualifiers;

namespace Neo.Core.Util
{
	public static class ObjectHelper
	{
		/// <summary>Equality of primary key value arrays (and of single key values).</summary>
		public class ComparePrimaryKey : IEqualityComparer<object>
		{
			internal static readonly ComparePrimaryKey Default = new ComparePrimaryKey();

			public new bool Equals(object x, object y)
			{
				return CompareObjects(x, y);
			}

			public int GetHashCode(object obj)
			{
				object[] arr = obj as object[];
				if (arr != null)
					return GetHashCode(arr);
				return Normalize(obj) == null ? 0 : Normalize(obj).GetHashCode();
			}

			int GetHashCode(object[] obj)
			{
				if (obj == null)
					return 0;
				int h = 17;
				foreach (object o in obj)
				{
					object n = Normalize(o);
					h = h * 31 + (n == null ? 0 : n.GetHashCode());
				}
				return h;
			}

			static object Normalize(object o)
			{
				if (o == null || o == DBNull.Value)
					return null;
				if (o is string)
					return ((string)o).ToUpperInvariant();
				if (IsNumber(o))
					return Convert.ToDecimal(o, CultureInfo.InvariantCulture);
				return o;
			}
		}

		/// <summary>True when the values are equal: null and DBNull are alike, arrays compare item by item,
		/// a one-item array equals its item, numbers compare by value, NeoDate equals its DateTime.</summary>
		public static bool CompareObjects(object a, object b)
		{
			if (ReferenceEquals(a, b))
				return true;
			IList la = a as IList;
			IList lb = b as IList;
			if (la != null && !(a is string) && lb != null && !(b is string))
			{
				if (la.Count != lb.Count)
					return false;
				for (int i = 0; i < la.Count; i++)
					if (!CompareObjects(la[i], lb[i]))
						return false;
				return true;
			}
			if (la != null && !(a is byte[]) && la.Count == 1)
				return CompareObjects(la[0], b);
			if (lb != null && !(b is byte[]) && lb.Count == 1)
				return CompareObjects(a, lb[0]);
			return CompareValues(a, b) == 0;
		}

		internal static bool IsNumber(object o)
		{
			return o is byte || o is sbyte || o is short || o is ushort || o is int || o is uint || o is long || o is ulong
				|| o is float || o is double || o is decimal;
		}

		/// <summary>Orders two column values: nulls first; numbers by value; dates (NeoDate too); text as SQL Server's
		/// default collation would (case-insensitive); Guids; otherwise by IComparable or by equality.</summary>
		public static int CompareValues(object a, object b)
		{
			bool an = a == null || a == DBNull.Value || (a is NeoDate && !((NeoDate)a).HasValue);
			bool bn = b == null || b == DBNull.Value || (b is NeoDate && !((NeoDate)b).HasValue);
			if (an || bn)
				return an && bn ? 0 : an ? -1 : 1;
			if (a is NeoDate) a = ((NeoDate)a).DateTime;
			if (b is NeoDate) b = ((NeoDate)b).DateTime;
			if (IsNumber(a) && IsNumber(b))
			{
				if (a is double || a is float || b is double || b is float)
					return Convert.ToDouble(a, CultureInfo.InvariantCulture).CompareTo(Convert.ToDouble(b, CultureInfo.InvariantCulture));
				return Convert.ToDecimal(a, CultureInfo.InvariantCulture).CompareTo(Convert.ToDecimal(b, CultureInfo.InvariantCulture));
			}
			if (a is string && b is string)
				return string.Compare((string)a, (string)b, StringComparison.OrdinalIgnoreCase);
			if (a.GetType() != b.GetType())
			{
				// a value given as text (e.g. from a qualifier) against a typed column
				try
				{
					b = ConvertType(b, a.GetType());
				}
				catch (Exception)
				{
					return string.Compare(Convert.ToString(a, CultureInfo.InvariantCulture), Convert.ToString(b, CultureInfo.InvariantCulture), StringComparison.Ordinal);
				}
			}
			if (a is byte[] && b is byte[])
				return ((byte[])a).SequenceEqual((byte[])b) ? 0 : 1;
			IComparable ca = a as IComparable;
			if (ca != null)
				return ca.CompareTo(b);
			return a.Equals(b) ? 0 : 1;
		}

		public static T ConvertType<T>(object value)
		{
			object v = ConvertType(value, typeof(T));
			return v == null ? default(T) : (T)v;
		}

		/// <summary>Converts a value (often text) to the type: null/DBNull give null (or the null NeoDate);
		/// Guid, Type, enums, NeoDate and nullable types are handled; otherwise Convert.ChangeType (invariant culture).</summary>
		public static object ConvertType(object value, Type type)
		{
			Type target = Nullable.GetUnderlyingType(type) ?? type;
			if (value == null || value == DBNull.Value)
			{
				if (target == typeof(NeoDate))
					return NeoDate.Null;
				if (type == typeof(object) || type == typeof(DBNull))
					return value;
				return null;
			}
			if (target.IsInstanceOfType(value))
				return value;
			string s = value as string;
			if (target == typeof(Guid))
				return s != null ? new Guid(s) : (object)(Guid)value;
			if (target == typeof(Type))
				return Type.GetType(s ?? value.ToString(), true);
			if (target == typeof(NeoDate))
			{
				if (value is DateTime)
					return new NeoDate((DateTime)value);
				return new NeoDate(s ?? Convert.ToString(value, CultureInfo.InvariantCulture));
			}
			if (value is NeoDate)
				return ((IConvertible)value).ToType(target, CultureInfo.InvariantCulture);
			if (target.IsEnum)
				return s != null ? Enum.Parse(target, s, true) : Enum.ToObject(target, value);
			if (target == typeof(bool) && s != null && (s == "0" || s == "1"))
				return s == "1";
			if (target == typeof(DateTime) && s != null)
				return DateTime.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
			if (target == typeof(string))
				return Convert.ToString(value, CultureInfo.InvariantCulture);
			return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
		}

		/// <summary>A fetch specification of the one row of the table with the primary key values.</summary>
		public static IFetchSpecification CreatePrimaryKeyFetchSpec(string tableName, object[] pkValues, object[] eMapArgs)
		{
			IEntityMap emap = ObjectContext.EntityMapFactory.GetMap(tableName);
			string[] pkCols = emap.PrimaryKeyColumns;
			if (pkValues == null || pkValues.Length != pkCols.Length)
				throw new NeoException("The table " + tableName + " has " + pkCols.Length + " primary key columns but "
					+ (pkValues == null ? 0 : pkValues.Length) + " values were given");
			Qualifier[] parts = new Qualifier[pkCols.Length];
			for (int i = 0; i < pkCols.Length; i++)
				parts[i] = new ColumnQualifier(pkCols[i], emap.GetPropertyType(pkCols[i]), new EqualsPredicate(pkValues[i]));
			return new FetchSpecification(emap, parts.Length == 1 ? parts[0] : new AndQualifier(parts))
			{
				eMapArgs = eMapArgs,
				FetchLimit = -1
			};
		}

		/// <summary>The primary key value of the row (its original value when deleted): one value, or an object[] of them.
		/// Callers cast it to object[], so it is always an object[].</summary>
		public static object GetPrimaryKeyValue(DataRow row)
		{
			return DataRowUtilities.GetPrimaryKeyValues(row);
		}

		/// <summary>"@name=value, …" of the parameters; with sqlLiterals the values are written as SQL literals.</summary>
		public static string ConvertParametersToString(IEnumerable<IDataParameter> parameters, bool sqlLiterals)
		{
			if (parameters == null)
				return string.Empty;
			return string.Join(", ", parameters.Select(p =>
			{
				string name = p.ParameterName ?? "";
				if (!name.StartsWith("@"))
					name = "@" + name;
				return name + "=" + NeoTracing.FormatValue(p.Value, sqlLiterals);
			}));
		}
	}

	public static class NeoExtensions
	{
		public static bool IsNullOrEmpty(this string s)
		{
			return string.IsNullOrEmpty(s);
		}

		public static string ConvertParametersToString(this object[] parameters, bool namedPairs = false, bool sqlLiterals = false)
		{
			return NeoTracing.ConvertParametersToString(parameters, namedPairs, sqlLiterals);
		}
	}
}
