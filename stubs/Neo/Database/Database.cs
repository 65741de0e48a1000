// Stands in for the Neo ORM (Neo.Database), which no package registry serves.
// Written from the calls that src makes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Neo.Core;
using Neo.Core.Util;

namespace Neo.Database
{
	/// <summary>Helpers shared by the database stores. (src/…/Security/LoadAccessControl.cs and SecurityManager.cs
	/// import it with 'using static', as it is a class.)</summary>
	public class DbDataStore
	{
		public const string DoNotMarkEntityAsLoaded = "DoNotMarkEntityAsLoaded";

		public static readonly NeoTracing traceDataStore = new NeoTracing("DataStore");

		protected DbDataStore() { }

		/// <summary>Splits a table-name marker row of a result ("[Instruction]Table") into the table name and the instruction
		/// (null when there is none).</summary>
		public static void GetTableName(string rawTableName, out string tableName, out string instructions)
		{
			instructions = null;
			tableName = rawTableName == null ? null : rawTableName.Trim();
			if (tableName != null && tableName.StartsWith("["))
			{
				int end = tableName.IndexOf(']');
				if (end > 0)
				{
					instructions = tableName.Substring(1, end - 1);
					tableName = tableName.Substring(end + 1).Trim();
				}
			}
		}

		/// <summary>The same, for callers that pass ref variables (src/…/PrmDataSetSerializer.cs:116).</summary>
		public static void GetTableName<T>(string rawTableName, ref T tableName, ref T instructions) where T : class
		{
			string t, i;
			GetTableName(rawTableName, out t, out i);
			tableName = (T)(object)t;
			instructions = (T)(object)i;
		}

		/// <summary>Gives the tables of a fetched DataSet the primary keys of their entity maps, so that they load as
		/// business objects. entityClassName: the ConcreteObjectType of the first table's map (or of the given one).</summary>
		public static void ConvertToBODataSet(DataSet ds, string tableName, out string entityClassName)
		{
			entityClassName = null;
			foreach (DataTable table in ds.Tables)
			{
				if (tableName != null && table.TableName != tableName)
					continue;
				IEntityMap emap = ObjectContext.EntityMapFactory.GetMap(table.TableName, false);
				if (emap == null)
					continue;
				if (table.PrimaryKey.Length == 0 && emap.PrimaryKeyColumns != null && emap.PrimaryKeyColumns.All(table.Columns.Contains))
					table.PrimaryKey = emap.PrimaryKeyColumns.Select(c => table.Columns[c]).ToArray();
				if (entityClassName == null && emap.ConcreteObjectType != null)
					entityClassName = emap.ConcreteObjectType.FullName;
			}
		}
	}

	/// <summary>A command for a data store: text (or a stored procedure name) and parameters.</summary>
	[Serializable]
	public class DataStoreCommand : IDataStoreCommand
	{
		readonly List<IDataParameter> parameters;

		public DataStoreCommand(string commandText)
			: this(commandText, null)
		{
		}

		public DataStoreCommand(string commandText, IEnumerable<IDataParameter> parameters)
		{
			CommandText = commandText;
			CommandType = CommandType.Text;
			this.parameters = parameters == null ? new List<IDataParameter>() : parameters.ToList();
		}

		public string CommandText { get; set; }
		public CommandType CommandType { get; set; }
		public IList<IDataParameter> Parameters { get { return parameters; } }

		public void AddParameter(string name, object value)
		{
			parameters.Add(new DbDataParameter(name, value));
		}

		public override string ToString()
		{
			return DataSetTracing.CommandToString(this, DataSetTracing.CommandFormat.Expanded);
		}
	}

	/// <summary>A command run through an ObjectContext's data store.</summary>
	[Serializable]
	public class DbObjectContextCommand : DataStoreCommand
	{
		public DbObjectContextCommand(string commandText) : base(commandText) { }
	}

	/// <summary>A provider-neutral parameter.</summary>
	[Serializable]
	public class DbDataParameter : IDbDataParameter
	{
		public DbDataParameter()
		{
			Direction = ParameterDirection.Input;
			SourceVersion = DataRowVersion.Current;
		}

		public DbDataParameter(string name, object value)
			: this()
		{
			ParameterName = name;
			Value = value;
		}

		public DbType DbType { get; set; }
		public ParameterDirection Direction { get; set; }
		public bool IsNullable { get; set; }
		public string ParameterName { get; set; }
		public string SourceColumn { get; set; }
		public DataRowVersion SourceVersion { get; set; }
		public object Value { get; set; }
		public byte Precision { get; set; }
		public byte Scale { get; set; }
		public int Size { get; set; }

		public override string ToString()
		{
			return ParameterName + "=" + NeoTracing.ConvertParametersToString(Value, false, true);
		}
	}

	/// <summary>A data reader of business-object results (table-name marker, then rows), as DataRowUtilities.LoadDataSet reads it.</summary>
	public interface INeoDataReader : IDataReader
	{
		DataTable CreateTable(string tableName);
		List<object> PrimaryKeyValues { get; }
		bool HasPrimaryKeyValues(object[] pkValues);
		void StorePrimaryKeyValues(DataTable table);
		string[] IgnoreLargeProperties { get; }
	}

	/// <summary>Makes the provider's connections and parameters.</summary>
	public interface IDbImplementationFactory : ICloneable
	{
		IDbConnection CreateConnection(string connectionString);
		IDataParameter CreateParameter(DataColumn column, string name, object value);
		IDataParameter CreateParameter(IDataParameter dataParameter);
		IDbCommandBuilder CreateCommandBuilder(DataTable table);
		NeoTracing Trace { get; }
	}

	public interface ISqlImplementationFactory : IDbImplementationFactory
	{
		IDataParameter CreateParameter(string name, object value);
		IDataParameter CreateParameter(string name, object value, Type type);
		SqlDbType ConvertToSqlDbType(Type type);
	}

	/// <summary>Writes the SQL of a command (into Command) and its parameters.</summary>
	public interface IDbCommandBuilder
	{
		string Command { get; }
		IList<IDataParameter> Parameters { get; }
		void WriteSelect(IFetchSpecification fetchSpec);
		void WriteCount(IFetchSpecification fetchSpec);
		void WritePivot(IFetchSpecification fetchSpec, string pivotColumn, string[] pivotValues);
		void WriteInsert(IEntityMap emap, DataRow row, IList columnList);
		bool WriteUpdate(IEntityMap emap, DataRow row, bool forceUpdate);
		void WriteDelete(IEntityMap emap, DataRow row);
	}
}

namespace Neo.Database.Util
{
	// Only imported by src (SqlDataServiceCommon.cs); a type is needed for the namespace to exist.
	internal static class NamespaceDeclaration { }
}
