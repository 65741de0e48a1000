// Stands in for the Neo ORM (Neo.Core value types, exceptions and event args), which no package
// registry serves. Written from the calls that src makes.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;
using Neo.Core.Util;

namespace Neo.Core
{
	/// <summary>Identifies an entity object: its table and primary key values. Usable as a dictionary key.</summary>
	[Serializable]
	public sealed class ObjectId : IEquatable<ObjectId>
	{
		public ObjectId(IEntityObject eo)
			: this(eo.EntityMap != null ? eo.EntityMap.TableName : eo.Row.Table.TableName, eo.PrimaryKeyValues)
		{
		}

		/// <summary>pkValues is one key value, or an object[] of them.</summary>
		public ObjectId(string tableName, object pkValues)
		{
			TableName = tableName;
			PkValues = pkValues as object[] ?? new[] { pkValues };
		}

		public string TableName { get; }
		public object[] PkValues { get; }

		public bool Equals(ObjectId other)
		{
			if (other == null || !string.Equals(TableName, other.TableName, StringComparison.OrdinalIgnoreCase))
				return false;
			return ObjectHelper.ComparePrimaryKey.Default.Equals(PkValues, other.PkValues);
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as ObjectId);
		}

		public override int GetHashCode()
		{
			return StringComparer.OrdinalIgnoreCase.GetHashCode(TableName ?? "") ^ ObjectHelper.ComparePrimaryKey.Default.GetHashCode(PkValues);
		}

		public override string ToString()
		{
			return TableName + "(" + NeoTracing.ConvertParametersToString(PkValues) + ")";
		}
	}

	/// <summary>A date that may be null.</summary>
	[Serializable]
	public struct NeoDate : IConvertible, IEquatable<NeoDate>
	{
		public static readonly NeoDate Null = new NeoDate();

		readonly DateTime value;
		readonly bool hasValue;

		public NeoDate(DateTime value)
		{
			this.value = value;
			hasValue = true;
		}

		/// <summary>Parses a date; null or empty text gives the null date.</summary>
		public NeoDate(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				this.value = DateTime.MinValue;
				hasValue = false;
			}
			else
			{
				this.value = DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
				hasValue = true;
			}
		}

		public bool HasValue { get { return hasValue; } }

		public DateTime DateTime
		{
			get
			{
				if (!hasValue)
					throw new InvalidOperationException("The NeoDate is null");
				return value;
			}
		}

		public bool Equals(NeoDate other)
		{
			return hasValue == other.hasValue && (!hasValue || value == other.value);
		}

		public override bool Equals(object obj)
		{
			if (obj is NeoDate)
				return Equals((NeoDate)obj);
			if (obj is DateTime)
				return hasValue && value == (DateTime)obj;
			return !hasValue && (obj == null || obj == DBNull.Value);
		}

		public override int GetHashCode() { return hasValue ? value.GetHashCode() : 0; }

		public override string ToString()
		{
			return hasValue ? value.ToString() : string.Empty;
		}

		#region IConvertible

		public TypeCode GetTypeCode() { return hasValue ? TypeCode.DateTime : TypeCode.DBNull; }

		public DateTime ToDateTime(IFormatProvider provider) { return DateTime; }

		public string ToString(IFormatProvider provider) { return hasValue ? value.ToString(provider) : string.Empty; }

		public object ToType(Type conversionType, IFormatProvider provider)
		{
			if (conversionType == typeof(NeoDate)) return this;
			if (conversionType == typeof(DateTime)) return DateTime;
			if (conversionType == typeof(DateTime?)) return hasValue ? (object)value : null;
			if (conversionType == typeof(string)) return ToString(provider);
			if (conversionType == typeof(object)) return this;
			if (hasValue)
				return ((IConvertible)value).ToType(conversionType, provider);
			throw new InvalidCastException("A null NeoDate cannot be converted to " + conversionType.Name);
		}

		InvalidCastException NoCast(string to) { return new InvalidCastException("NeoDate cannot be converted to " + to); }

		public bool ToBoolean(IFormatProvider provider) { throw NoCast("Boolean"); }
		public byte ToByte(IFormatProvider provider) { throw NoCast("Byte"); }
		public char ToChar(IFormatProvider provider) { throw NoCast("Char"); }
		public decimal ToDecimal(IFormatProvider provider) { throw NoCast("Decimal"); }
		public double ToDouble(IFormatProvider provider) { throw NoCast("Double"); }
		public short ToInt16(IFormatProvider provider) { throw NoCast("Int16"); }
		public int ToInt32(IFormatProvider provider) { throw NoCast("Int32"); }
		public long ToInt64(IFormatProvider provider) { throw NoCast("Int64"); }
		public sbyte ToSByte(IFormatProvider provider) { throw NoCast("SByte"); }
		public float ToSingle(IFormatProvider provider) { throw NoCast("Single"); }
		public ushort ToUInt16(IFormatProvider provider) { throw NoCast("UInt16"); }
		public uint ToUInt32(IFormatProvider provider) { throw NoCast("UInt32"); }
		public ulong ToUInt64(IFormatProvider provider) { throw NoCast("UInt64"); }

		#endregion
	}

	[Serializable]
	public class NeoException : Exception
	{
		public NeoException() { }
		public NeoException(string message) : base(message) { }
		public NeoException(string message, Exception innerException) : base(message, innerException) { }
		protected NeoException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}

	/// <summary>A save that the database refused for some rows; each error names the row and carries the
	/// server's error as XML (e.g. &lt;SqlError Number="2627"/&gt; or &lt;NoRowUpdated/&gt;).</summary>
	[Serializable]
	public class DataStoreSaveException : NeoException
	{
		public class ErrorInfo
		{
			public ErrorInfo(string tableName, object[] primaryKey, XElement error)
			{
				TableName = tableName;
				PrimaryKey = primaryKey;
				Error = error;
			}

			public string TableName { get; }
			public object[] PrimaryKey { get; }
			public XElement Error { get; }
		}

		readonly List<ErrorInfo> errors = new List<ErrorInfo>();

		public DataStoreSaveException(string message) : base(message) { }

		public DataStoreSaveException(string message, IEnumerable<ErrorInfo> errors, Exception innerException)
			: base(message, innerException)
		{
			if (errors != null)
				this.errors.AddRange(errors);
		}

		/// <summary>Restores the errors written by GetObjectData (the XML as text: XElement is not serializable).</summary>
		protected DataStoreSaveException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			int count = info.GetInt32("ErrorCount");
			for (int i = 0; i < count; i++)
			{
				string xml = info.GetString("Error" + i);
				errors.Add(new ErrorInfo(info.GetString("Table" + i), (object[])info.GetValue("Key" + i, typeof(object[])),
					xml == null ? null : XElement.Parse(xml)));
			}
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("ErrorCount", errors.Count);
			for (int i = 0; i < errors.Count; i++)
			{
				info.AddValue("Table" + i, errors[i].TableName);
				info.AddValue("Key" + i, errors[i].PrimaryKey, typeof(object[]));
				info.AddValue("Error" + i, errors[i].Error == null ? null : errors[i].Error.ToString(SaveOptions.DisableFormatting));
			}
		}

		public ErrorInfo[] Errors { get { return errors.ToArray(); } }

		public bool HasErrors { get { return errors.Count > 0; } }

		/// <summary>True when an error (of the table, or of any when tableName is null) is an SQL error of that number.</summary>
		public bool HasSqlErrorNumber(string number, string tableName)
		{
			return Matching(tableName).Any(e => e.Error != null && e.Error.DescendantsAndSelf()
				.Any(x => (string)x.Attribute("Number") == number));
		}

		/// <summary>True when an error (of the table, or of any when tableName is null) holds an element of that name.</summary>
		public bool HasElement(string elementName, string tableName)
		{
			return Matching(tableName).Any(e => e.Error != null && e.Error.DescendantsAndSelf().Any(x => x.Name.LocalName == elementName));
		}

		IEnumerable<ErrorInfo> Matching(string tableName)
		{
			return errors.Where(e => tableName == null || e.TableName == tableName);
		}
	}

	/// <summary>Values the database set while saving (e.g. LastModifiedDate), by row, and the time the save took.</summary>
	[Serializable]
	public class SyncRowData
	{
		readonly List<Tuple<string, object[], string, object>> rows = new List<Tuple<string, object[], string, object>>();

		/// <summary>Milliseconds spent in the database.</summary>
		public int Duration { get; set; }

		public void AddRowData(string tableName, object[] primaryKey, string column, object value)
		{
			rows.Add(Tuple.Create(tableName, primaryKey, column, value));
		}

		/// <summary>Writes the values into the matching rows of the DataSet, leaving the rows unchanged.</summary>
		public void ApplyTo(DataSet ds)
		{
			foreach (var r in rows)
			{
				if (!ds.Tables.Contains(r.Item1))
					continue;
				DataTable table = ds.Tables[r.Item1];
				DataRow row = DataRowUtilities.FindRow(table, r.Item2);
				if (row == null || !table.Columns.Contains(r.Item3))
					continue;
				bool unchanged = row.RowState == DataRowState.Unchanged;
				row[r.Item3] = r.Item4 ?? DBNull.Value;
				if (unchanged)
					row.AcceptChanges();
			}
		}
	}

	public class CountEventArgs : EventArgs
	{
		public CountEventArgs(int cacheCount, int serverCount)
		{
			CacheCount = cacheCount;
			ServerCount = serverCount;
		}

		public int CacheCount { get; }
		public int ServerCount { get; }
	}

	public class ServerCommunicationEventArgs : EventArgs
	{
		public enum CommunicationState
		{
			BeginCall,
			EndCall
		}

		public ServerCommunicationEventArgs(CommunicationState state)
		{
			State = state;
		}

		public CommunicationState State { get; }
	}

	/// <summary>A communication failure; a handler sets Cancel to stop further retries.</summary>
	public class RetryEventArgs : EventArgs
	{
		public RetryEventArgs(Exception exception, int retryCount)
		{
			Exception = exception;
		}

		public Exception Exception { get; }
		public bool Cancel { get; set; }
	}
}
