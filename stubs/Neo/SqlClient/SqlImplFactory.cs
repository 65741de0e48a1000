// Stands in for the Neo ORM (Neo.SqlClient.SqlImplFactory), which no package registry serves.
// Written from the calls that src makes: makes SQL Server connections, parameters and command builders.
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using Neo.Core;
using Neo.Core.Util;
using Neo.Database;

namespace Neo.SqlClient
{
	public class SqlImplFactory : ISqlImplementationFactory
	{
		static readonly NeoTracing trace = new NeoTracing("SqlClient");

		public SqlImplFactory()
		{
		}

		public NeoTracing Trace { get { return trace; } }

		public virtual object Clone()
		{
			return MemberwiseClone();
		}

		public virtual IDbCommandBuilder CreateCommandBuilder(DataTable table)
		{
			return new SqlCommandBuilder(null, table, this);
		}

		public IDbConnection CreateConnection(string connectionString)
		{
			return new SqlConnection(connectionString);
		}

		/// <summary>A SqlParameter of the column's type with the value (null becomes DBNull).</summary>
		public IDataParameter CreateParameter(DataColumn column, string name, object value)
		{
			SqlParameter p = new SqlParameter(name, ConvertToSqlDbType(column.DataType));
			p.SourceColumn = column.ColumnName;
			p.Value = GetParameterValue(value, column.DataType);
			if (column.MaxLength > 0 && (p.SqlDbType == SqlDbType.NVarChar || p.SqlDbType == SqlDbType.VarChar))
				p.Size = column.MaxLength;
			return p;
		}

		/// <summary>A SqlParameter like the given one (a DbDataParameter from the wire, say), with its value made SQL-ready.</summary>
		public virtual IDataParameter CreateParameter(IDataParameter dataParameter)
		{
			// a copy: a SqlParameter can belong to one command only, and commands are run more than once (retries)
			SqlParameter p = dataParameter is SqlParameter ? (SqlParameter)((ICloneable)dataParameter).Clone() : null;
			if (p == null)
			{
				p = new SqlParameter();
				p.ParameterName = dataParameter.ParameterName;
				p.Direction = dataParameter.Direction;
				p.SourceColumn = dataParameter.SourceColumn;
			}
			p.Value = GetParameterValue(dataParameter.Value, null);
			return p;
		}

		public IDataParameter CreateParameter(string name, object value)
		{
			return CreateParameter(name, value, null);
		}

		public IDataParameter CreateParameter(string name, object value, Type type)
		{
			SqlParameter p = new SqlParameter();
			p.ParameterName = name;
			if (type == null && value != null && value != DBNull.Value)
				type = value is NeoDate ? typeof(DateTime) : value.GetType();
			if (type != null)
				p.SqlDbType = ConvertToSqlDbType(type);
			p.Value = GetParameterValue(value, type);
			return p;
		}

		public SqlDbType ConvertToSqlDbType(Type type)
		{
			Type t = Nullable.GetUnderlyingType(type) ?? type;
			if (t == typeof(string)) return SqlDbType.NVarChar;
			if (t == typeof(Guid)) return SqlDbType.UniqueIdentifier;
			if (t == typeof(int)) return SqlDbType.Int;
			if (t == typeof(long)) return SqlDbType.BigInt;
			if (t == typeof(short)) return SqlDbType.SmallInt;
			if (t == typeof(byte)) return SqlDbType.TinyInt;
			if (t == typeof(bool)) return SqlDbType.Bit;
			if (t == typeof(decimal)) return SqlDbType.Decimal;
			if (t == typeof(double)) return SqlDbType.Float;
			if (t == typeof(float)) return SqlDbType.Real;
			if (t == typeof(DateTime) || t == typeof(NeoDate)) return SqlDbType.DateTime;
			if (t == typeof(DateTimeOffset)) return SqlDbType.DateTimeOffset;
			if (t == typeof(TimeSpan)) return SqlDbType.Time;
			if (t == typeof(byte[])) return SqlDbType.VarBinary;
			if (t == typeof(char)) return SqlDbType.NChar;
			if (t.IsEnum) return ConvertToSqlDbType(Enum.GetUnderlyingType(t));
			return SqlDbType.Variant;
		}

		/// <summary>The value for a parameter: null and the null NeoDate give DBNull; with a type, the value is converted to it.</summary>
		public static object GetParameterValue(object value, Type type)
		{
			if (value == null || value == DBNull.Value || (value is NeoDate && !((NeoDate)value).HasValue))
				return DBNull.Value;
			if (type != null && type != typeof(object) && !type.IsInstanceOfType(value))
			{
				Type t = Nullable.GetUnderlyingType(type) ?? type;
				if (t == typeof(NeoDate) || t == typeof(DateTime))
					return value is NeoDate ? ((NeoDate)value).DateTime : ObjectHelper.ConvertType(value, typeof(DateTime));
				return ObjectHelper.ConvertType(value, t);
			}
			return value;
		}

		/// <summary>Sets the command's timeout (seconds) from appSettings "CommandTimeout.&lt;table&gt;", else "CommandTimeout",
		/// when set there.</summary>
		public static void SetCommandTimeout(string tableName, SqlCommand command)
		{
			string value = ConfigurationManager.AppSettings["CommandTimeout." + tableName] ?? ConfigurationManager.AppSettings["CommandTimeout"];
			int seconds;
			if (value != null && int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out seconds) && seconds >= 0)
				command.CommandTimeout = seconds;
		}
	}
}
