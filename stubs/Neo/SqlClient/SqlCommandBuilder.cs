// Stands in for the Neo ORM (Neo.SqlClient.SqlCommandBuilder), which no package registry serves.
// Written from the calls that src makes: src's NeoWrapper/PSSqlCommandBuilder.cs derives from it, overrides
// the Write* methods and calls the protected fields and helpers. Writes T-SQL text; values go in parameters.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Neo.Core;
using Neo.Core.Qualifiers;
using Neo.Database;

namespace Neo.SqlClient
{
	public class SqlCommandBuilder : IDbCommandBuilder
	{
		protected StringBuilder builder = new StringBuilder();
		protected List<IDataParameter> parameters = new List<IDataParameter>();
		protected ISqlImplementationFactory implFactory;
		protected string database;
		protected DataTable table;
		protected IEntityMap emap;
		protected bool noLock;
		/// <summary>The alias of the fetched table in qualifiers and sort orderings ("p"); empty for none.</summary>
		protected string emapAlias = "p";
		/// <summary>The sources of the joins, aliased j0, j1, … in the order given.</summary>
		protected string[] joinTableNames;

		public SqlCommandBuilder(string database, DataTable table, ISqlImplementationFactory implFactory)
		{
			this.database = database;
			this.table = table;
			this.implFactory = implFactory;
			this.emap = table == null ? null : ObjectContext.EntityMapFactory.GetMap(table.TableName, false);
		}

		protected IDbImplementationFactory DBImplementationFactory { get { return implFactory; } }

		public string Command { get { return builder.ToString(); } }

		public IList<IDataParameter> Parameters { get { return parameters; } }

		#region Statements

		public virtual void WriteSelect(IFetchSpecification fetchSpec)
		{
			this.emap = fetchSpec.EntityMap;
			this.noLock = fetchSpec.NoLock;
			WriteSelect(fetchSpec, null);
		}

		/// <summary>SELECT [TOP (n)] columns FROM table [WHERE …] [ORDER BY …].</summary>
		protected virtual void WriteSelect(IFetchSpecification fetchSpec, string[] columns)
		{
			builder.Append("SELECT ");
			WriteFetchLimit(fetchSpec);
			WriteColumns(columns != null && columns.Length > 0 ? columns : table.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray(), null);
			builder.Append(" FROM ");
			WriteTableName(fetchSpec.EntityMap);
			if (fetchSpec.NoLock)
				builder.Append(" (NOLOCK)");
			WriteWhereWithoutAlias(fetchSpec.Qualifier);
			if (fetchSpec.SortOrderings != null)
				WriteSortOrderings(fetchSpec);
		}

		public virtual void WriteCount(IFetchSpecification fetchSpec)
		{
			this.emap = fetchSpec.EntityMap;
			builder.Append("SELECT COUNT(*) FROM ");
			WriteTableName(fetchSpec.EntityMap);
			WriteWhereWithoutAlias(fetchSpec.Qualifier);
		}

		public virtual void WritePivot(IFetchSpecification fetchSpec, string pivotColumn, string[] pivotValues)
		{
			throw new NotSupportedException("Pivot queries are written by the database's own command builder");
		}

		/// <summary>INSERT INTO table (columns) VALUES (parameters).</summary>
		public virtual void WriteInsert(IEntityMap em, DataRow row, IList columnList)
		{
			builder.Append("INSERT INTO ");
			WriteTableName(em);
			builder.Append(" (");
			WriteColumns(columnList.Cast<DataColumn>().Select(c => c.ColumnName).ToArray(), null);
			builder.Append(") VALUES (");
			WriteParameters(columnList);
			builder.Append(")");
			foreach (DataColumn dc in columnList)
				parameters.Add(implFactory.CreateParameter(dc, ConvertToParameterName(dc.ColumnName), row[dc]));
		}

		/// <summary>UPDATE table SET changed columns WHERE original key; false when nothing changed.</summary>
		public virtual bool WriteUpdate(IEntityMap em, DataRow row, bool forceUpdate)
		{
			builder.Append("UPDATE ");
			WriteTableName(em);
			builder.Append(" SET");
			if (!WriteAllColumnsAndParameters("", ", ", row, forceUpdate))
				return false;
			builder.Append(" WHERE ");
			WriteKeyMatch(row);
			return true;
		}

		/// <summary>DELETE FROM table WHERE original key.</summary>
		public virtual void WriteDelete(IEntityMap em, DataRow row)
		{
			builder.Append("DELETE FROM ");
			WriteTableName(em);
			builder.Append(" WHERE ");
			WriteKeyMatch(row);
		}

		void WriteKeyMatch(DataRow row)
		{
			DataColumn[] pk = row.Table.PrimaryKey;
			for (int i = 0; i < pk.Length; i++)
			{
				if (i > 0)
					builder.Append(" AND ");
				string name = ConvertToParameterName(pk[i].ColumnName + "_ORIG");
				WriteIdentifier(pk[i].ColumnName);
				builder.Append(" = ").Append(name);
				parameters.Add(implFactory.CreateParameter(pk[i], name, row[pk[i], DataRowVersion.Original]));
			}
		}

		void WriteWhereWithoutAlias(Qualifier qualifier)
		{
			if (qualifier == null)
				return;
			string alias = emapAlias;
			emapAlias = string.Empty;
			builder.Append(" WHERE ");
			WriteQualifier(qualifier);
			emapAlias = alias;
		}

		#endregion

		#region Helpers

		/// <summary>"TOP (n) " when the fetch specification limits the rows.</summary>
		protected void WriteFetchLimit(IFetchSpecification fetchSpec)
		{
			if (fetchSpec.FetchLimit > 0)
				builder.AppendFormat("TOP ({0}) ", fetchSpec.FetchLimit);
		}

		/// <summary>[a], [b], … (alias.[a] with an alias).</summary>
		protected void WriteColumns(string[] columns, string alias)
		{
			for (int i = 0; i < columns.Length; i++)
			{
				if (i > 0)
					builder.Append(", ");
				if (!string.IsNullOrEmpty(alias))
					builder.Append(alias).Append('.');
				WriteIdentifier(columns[i]);
			}
		}

		/// <summary>ORDER BY the sort orderings' columns.</summary>
		protected void WriteSortOrderings(IFetchSpecification fetchSpec)
		{
			PropertyComparer[] sorts = fetchSpec.SortOrderings;
			if (sorts == null || sorts.Length == 0)
				return;
			builder.Append(" ORDER BY ");
			for (int i = 0; i < sorts.Length; i++)
			{
				if (i > 0)
					builder.Append(", ");
				JoinPropertyComparer join = sorts[i] as JoinPropertyComparer;
				if (join != null)
					builder.Append(AliasFor(join.SourceName)).Append('.');
				else if (!string.IsNullOrEmpty(emapAlias))
					builder.Append(emapAlias).Append('.');
				WriteIdentifier(ColumnFor(fetchSpec.EntityMap, sorts[i].Property));
				if (sorts[i].SortDirection == SortDirection.Descending)
					builder.Append(" DESC");
			}
		}

		/// <summary>[db_suffix].dbo.[Table], dbo.UDFTable for a function view, else [Table].</summary>
		protected void WriteTableName(IEntityMap em)
		{
			if (!string.IsNullOrEmpty(em.DatabaseSuffix))
			{
				if (string.IsNullOrEmpty(database))
					throw new NeoException("The database is needed for the table " + em.TableName);
				builder.Append('[').Append(Escape(database + "_" + em.DatabaseSuffix)).Append("].dbo.");
			}
			else if (em.IsUDFView && !em.IsView)
				builder.Append("dbo.");
			if (em.IsUDFView && !em.IsView)
				builder.Append("UDF").Append(em.TableName);
			else
				WriteIdentifier(em.TableName);
		}

		/// <summary>@a, @b, … for the columns (DataColumns or names).</summary>
		protected void WriteParameters(IList columnList)
		{
			for (int i = 0; i < columnList.Count; i++)
			{
				if (i > 0)
					builder.Append(", ");
				DataColumn dc = columnList[i] as DataColumn;
				builder.Append(ConvertToParameterName(dc != null ? dc.ColumnName : Convert.ToString(columnList[i])));
			}
		}

		/// <summary>"@Name", with characters not allowed in a parameter name turned into '_'.</summary>
		protected string ConvertToParameterName(string name)
		{
			StringBuilder sb = new StringBuilder("@");
			foreach (char c in name)
				sb.Append(char.IsLetterOrDigit(c) || c == '_' ? c : '_');
			return sb.ToString();
		}

		/// <summary>" [a] = @a, [b] = @b" for the row's changed columns (all but the key with forceUpdate), adding the
		/// parameters; false when there is none.</summary>
		protected bool WriteAllColumnsAndParameters(string prefix, string separator, DataRow row, bool forceUpdate)
		{
			bool any = false;
			foreach (DataColumn dc in row.Table.Columns)
			{
				if (dc.ReadOnly || dc.AutoIncrement || dc.Expression.Length > 0)
					continue;
				bool changed = !row.HasVersion(DataRowVersion.Original)
					|| !Neo.Core.Util.ObjectHelper.CompareObjects(row[dc, DataRowVersion.Original], row[dc, DataRowVersion.Current]);
				if (!changed && !(forceUpdate && !row.Table.PrimaryKey.Contains(dc)))
					continue;
				builder.Append(any ? separator : " ");
				builder.Append(prefix);
				WriteIdentifier(dc.ColumnName);
				string name = ConvertToParameterName(dc.ColumnName);
				builder.Append(" = ").Append(name);
				parameters.Add(implFactory.CreateParameter(dc, name, row[dc]));
				any = true;
			}
			return any;
		}

		protected void WriteIdentifier(string name)
		{
			builder.Append('[').Append(Escape(name)).Append(']');
		}

		static string Escape(string name)
		{
			return name == null ? null : name.Replace("]", "]]");
		}

		/// <summary>Writes the SQL of a qualifier, its values as parameters.</summary>
		protected void WriteQualifier(Qualifier qualifier)
		{
			qualifier.AcceptVisitor(new QualifierWriter(this, emap));
		}

		static string ColumnFor(IEntityMap em, string property)
		{
			if (em == null || em.HasColumn(property))
				return property;
			return em.GetColumnForAttribute(property, false) ?? property;
		}

		/// <summary>The alias of a table named in a qualifier: the fetched entity, a join source (jN) or the table itself.</summary>
		string AliasFor(string tableName)
		{
			if (emap != null && string.Equals(tableName, emap.TableName, StringComparison.OrdinalIgnoreCase))
				return string.IsNullOrEmpty(emapAlias) ? "[" + Escape(tableName) + "]" : emapAlias;
			if (joinTableNames != null)
				for (int i = 0; i < joinTableNames.Length; i++)
					if (string.Equals(joinTableNames[i], tableName, StringComparison.OrdinalIgnoreCase))
						return "j" + i;
			return tableName.StartsWith("@") ? tableName : "[" + Escape(tableName) + "]";
		}

		string AddParameter(string baseName, object value, Type type)
		{
			string name = ConvertToParameterName(baseName + parameters.Count);
			parameters.Add(implFactory.CreateParameter(name, value, type));
			return name;
		}

		class QualifierWriter : IQualifierVisitor
		{
			readonly SqlCommandBuilder b;
			IEntityMap em;
			string alias;

			public QualifierWriter(SqlCommandBuilder b, IEntityMap em)
			{
				this.b = b;
				this.em = em;
				this.alias = b.emapAlias;
			}

			StringBuilder Sql { get { return b.builder; } }

			object Clause(ClauseQualifier q, string op)
			{
				Sql.Append('(');
				for (int i = 0; i < q.Qualifiers.Length; i++)
				{
					if (i > 0)
						Sql.Append(' ').Append(op).Append(' ');
					q.Qualifiers[i].AcceptVisitor(this);
				}
				Sql.Append(')');
				return null;
			}

			public object VisitAndQualifier(AndQualifier q) { return Clause(q, "AND"); }

			public object VisitOrQualifier(OrQualifier q) { return Clause(q, "OR"); }

			public object VisitPropertyQualifier(PropertyQualifier q)
			{
				return new QualifierConverter(em).ConvertToColumnQualifier(q).AcceptVisitor(this);
			}

			public object VisitColumnQualifier(ColumnQualifier q)
			{
				if (!string.IsNullOrEmpty(alias))
					Sql.Append(alias).Append('.');
				b.WriteIdentifier(q.Column);
				WritePredicate(q.Predicate, q.Column, q.ColumnType);
				return null;
			}

			public object VisitPathQualifier(PathQualifier q)
			{
				if (q.IsTableContains)
					return null;
				if (q.PathElements.Length == 1 && em != null && em.HasRelation(q.Path))
				{
					WriteRelationSubQuery(em.GetRelationInfo(q.Path), q.Qualifier);
					return null;
				}
				string saved = alias;
				IEntityMap savedMap = em;
				alias = b.AliasFor(q.Path);
				em = ObjectContext.EntityMapFactory.GetMap(q.Path, false) ?? em;
				q.Qualifier.AcceptVisitor(this);
				alias = saved;
				em = savedMap;
				return null;
			}

			public object VisitFunctionQualifier(FunctionQualifier q)
			{
				Sql.Append("dbo.").Append(q.FunctionName).Append('(');
				for (int i = 0; i < q.Parameters.Length; i++)
				{
					if (i > 0)
						Sql.Append(", ");
					string[] path = q.Parameters[i] as string[];
					if (path != null)
					{
						if (path.Length > 1)
							Sql.Append(b.AliasFor(string.Join(".", path.Take(path.Length - 1)))).Append('.');
						else if (!string.IsNullOrEmpty(alias))
							Sql.Append(alias).Append('.');
						b.WriteIdentifier(path[path.Length - 1]);
					}
					else
						Sql.Append(b.AddParameter(q.FunctionName, q.Parameters[i], null));
				}
				Sql.Append(')');
				WritePredicate(q.Predicate, q.FunctionName, null);
				return null;
			}

			public object VisitInSubQueryQualifier(InSubQueryQualifier q)
			{
				RelationInfo ri = em == null ? null : em.GetRelationInfo(q.RelationName);
				if (ri == null)
					throw new NeoException("No relation " + q.RelationName + " in " + (em == null ? "?" : em.TableName));
				WriteRelationSubQuery(ri, q.Qualifier);
				return null;
			}

			/// <summary>key IN (SELECT otherKey FROM other WHERE qualifier).</summary>
			void WriteRelationSubQuery(RelationInfo ri, Qualifier inner)
			{
				bool parentSide = ri.ParentEntity == em || (ri.ParentEntity != null && em != null && ri.ParentEntity.TableName == em.TableName);
				IEntityMap other = parentSide ? ri.ChildEntity : ri.ParentEntity;
				if (!string.IsNullOrEmpty(alias))
					Sql.Append(alias).Append('.');
				b.WriteIdentifier(parentSide ? ri.ParentKey : ri.ChildKey);
				Sql.Append(" IN (SELECT ");
				b.WriteIdentifier(parentSide ? ri.ChildKey : ri.ParentKey);
				Sql.Append(" FROM ");
				b.WriteTableName(other);
				Sql.Append(" WHERE ");
				string saved = alias;
				IEntityMap savedMap = em;
				alias = string.Empty;
				em = other;
				inner.AcceptVisitor(this);
				alias = saved;
				em = savedMap;
				Sql.Append(')');
			}

			void WritePredicate(IPredicate predicate, string name, Type type)
			{
				JoinPredicate join = predicate as JoinPredicate;
				if (join != null)
				{
					Sql.Append(" = ").Append(b.AliasFor(join.TableName)).Append('.');
					b.WriteIdentifier(join.Property);
					return;
				}
				TableContainsPredicate tc = predicate as TableContainsPredicate;
				if (tc != null)
				{
					Sql.Append(" = ").Append(b.AliasFor(tc.TableName)).Append('.');
					b.WriteIdentifier(tc.ColumnName);
					return;
				}
				object value = predicate.Value;
				if (value == null || value == DBNull.Value || (value is NeoDate && !((NeoDate)value).HasValue))
				{
					if (predicate is EqualsPredicate || predicate is CaseInsensitiveEqualsPredicate)
						Sql.Append(" IS NULL");
					else if (predicate is NotEqualPredicate)
						Sql.Append(" IS NOT NULL");
					else
						throw new NeoException("A null value cannot be compared with " + predicate.GetType().Name);
					return;
				}
				if (predicate is InPredicate)
				{
					Sql.Append(" IN (");
					object[] values = (object[])value;
					for (int i = 0; i < values.Length; i++)
					{
						if (i > 0)
							Sql.Append(", ");
						Sql.Append(b.AddParameter(name, values[i], type));
					}
					Sql.Append(')');
					return;
				}
				if (predicate is BitMaskEqualPredicate)
				{
					string mask = b.AddParameter(name, value, type);
					Sql.Append(" & ").Append(mask).Append(" = ").Append(mask);
					return;
				}
				string op;
				if (predicate is EqualsPredicate || predicate is CaseInsensitiveEqualsPredicate) op = " = ";
				else if (predicate is NotEqualPredicate) op = " <> ";
				else if (predicate is LessThanPredicate) op = " < ";
				else if (predicate is LessOrEqualPredicate) op = " <= ";
				else if (predicate is GreaterThanPredicate) op = " > ";
				else if (predicate is GreaterOrEqualPredicate) op = " >= ";
				else if (predicate is LikePredicate) op = " LIKE ";
				else throw new NeoException("Unknown predicate " + predicate.GetType().Name);
				Sql.Append(op).Append(b.AddParameter(name, value, predicate is LikePredicate ? typeof(string) : type));
			}
		}

		#endregion
	}
}
