/*
 * Translates a fetch specification into T-SQL text plus a list of ADO.NET parameters. A plain
 * fetch becomes one SELECT with the main table aliased t1 and joins aliased j0, j1 and so on,
 * followed by a WHERE built from the qualifier tree and an ORDER BY. A fetch with spans becomes a
 * batch instead. It declares @primaryKeys_<table> table variables, fills them with DISTINCT keys,
 * and then emits one marked SELECT per entity joined to its key table. The nested
 * SqlQualifierGenerator walks qualifiers as a visitor and writes its own WHERE text, but it adds
 * every parameter to the owning generator's list, so parameter numbering runs across the whole
 * command. All text accumulates in one builder per instance, and the Generate methods return it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;

using cyviRix.Framework.Interfaces;
using cyviRix.Framework.Util;
using System.Linq;
using Neo.Core;
using Neo.Core.Qualifiers;
using Neo.Core.Util;

namespace cyviRix.Framework.NeoWrapper {
	public class SqlCommandGenerator {
		protected static PrmTracing traceCommand = new PrmTracing("CommandGenerator");

		protected Neo.Database.ISqlImplementationFactory implFactory;
		/// <summary>
		/// Shared output buffer that every Write method appends to. It is never cleared, so a
		/// second Generate call on the same instance returns the first command's text followed by
		/// the new one.
		/// </summary>
		protected StringBuilder command;
		/// <summary>
		/// Parameters created while translating qualifiers. The list's current Count is appended to
		/// each new parameter name, which keeps names unique across the whole command.
		/// </summary>
		protected List<IDataParameter> parameters;
		/// <summary>
		/// Database name used by GetTableName for entity maps that have a DatabaseSuffix; for those
		/// maps it must be non-empty or GetTableName throws.
		/// </summary>
		protected string database;

		public SqlCommandGenerator(Neo.Database.ISqlImplementationFactory implFactory, string database) {
			this.command = new StringBuilder();
			this.parameters = new List<IDataParameter>();
			this.database = database;
			this.implFactory = implFactory;
		}

		#region Members
		/// <summary>
		/// Chooses between a single SELECT and the multi-statement span batch, then returns the
		/// accumulated text. The parameters gathered along the way are read from Parameters
		/// afterwards.
		/// </summary>
		public string GenerateSelect(IFetchSpecification fetchSpec) {
			if (fetchSpec.Spans == null || fetchSpec.Spans.Length == 0) {
				WriteSelectQuery(fetchSpec.FetchLimit, false, null, fetchSpec.IncludeLargeProperties, fetchSpec.EntityMap, (object[])fetchSpec.eMapArgs,
					fetchSpec.Joins, fetchSpec.Qualifier, fetchSpec.SortOrderings,
					fetchSpec.Option, fetchSpec.ExtendedProperties);
			} else {
				WriteSelectSpans(fetchSpec);
			}
			
			// The parameter list is converted to text only when information tracing is on.
			if (traceCommand.IsTraceInformationEnabled) {
				traceCommand.TraceInformation("<fs>{0}</fs>\r\n<command>{1}</command>\r\n<parameters>{2}</parameters>",
					fetchSpec, command, ObjectHelper.ConvertParametersToString(parameters, false));
			}
			return command.ToString();
		}

		/// <summary>
		/// Writes a COUNT(*) query over the same FROM, joins and WHERE as a select. The sort
		/// orderings are passed along, but WriteCountQuery writes no ORDER BY from them.
		/// </summary>
		public string GenerateCount(IFetchSpecification fetchSpec) {
			WriteCountQuery(fetchSpec.FetchLimit, false, null, fetchSpec.EntityMap, (object[])fetchSpec.eMapArgs,
				fetchSpec.Joins, fetchSpec.Qualifier, fetchSpec.SortOrderings, fetchSpec.Option, fetchSpec.ExtendedProperties);

			if (traceCommand.IsTraceInformationEnabled) {
			    traceCommand.TraceInformation("<fs count=\"true\">{0}</fs>\r\n<command>{1}</command>\r\n<parameters>{2}</parameters>",
			        fetchSpec, command, ObjectHelper.ConvertParametersToString(parameters, false));
			}
			return command.ToString();
		}

		public List<IDataParameter> Parameters {
			get { return parameters; }
		}

		/// <summary>
		/// Writes one complete SELECT statement into command. The qualifier and each join qualifier
		/// are rendered by SqlQualifierGenerator instances that share one alias dictionary, so
		/// aliases any of them add stay visible to later joins, the WHERE and the ORDER BY.
		/// </summary>
		protected void WriteSelectQuery(int limit, bool distinct, string[] columns, string[] includeLargeProperties, IEntityMap emap, object[] eMapArgs,
			FetchSpecification.FetchSpecificationJoin[] joins, Qualifier qualifier, PropertyComparer[] sorts, string option, PropertyCollection extendedProperties) {
			// A table named t# has all columns in the table. Tables named j# are only path qualified used in joins and sorting.
			Dictionary<string, string> tableAliases = new Dictionary<string, string>();

			//
			// SELECT
			//	c1, c2[, .. cn]
			command.Append("SELECT");
			if (distinct) {
				command.Append(" DISTINCT");
			}
			// A limit of zero or less writes no TOP clause; a limit of 10 gives SELECT TOP(10).
			if (limit > 0) {
				command.AppendFormat(" TOP({0})", limit);
			}

			command.Append("\t"); // tab before columns in case see an error message

			string[] selectColumns = columns;
			// SQL Server rejects SELECT DISTINCT when an ORDER BY item is missing from the select
			// list, so the sort properties are unioned into the requested columns. Names the map
			// has no column for, and empty names, are dropped. For example, columns {Id} with a
			// sort on Name become {Id, Name}.
			if (distinct) {
				sorts = sorts ?? new PropertyComparer[] { };
				selectColumns = ((from e in (columns ?? new string[] { }).Union(from x in sorts select x.Property)
								  where emap.HasColumn(e)
								  where !String.IsNullOrEmpty(e)
								  select e)).ToArray();

				// An empty result becomes null, which WriteColumns treats as every column of the
				// map.
				selectColumns = selectColumns.Length > 0 ? selectColumns : null;
			}

			WriteColumns(emap, selectColumns, includeLargeProperties, "t1", extendedProperties);

			command.AppendLine();

			//
			// FROM
			//	tableName [alias]
			command.Append("FROM\t");
			command.AppendFormat("{0} {1}", GetTableName(emap, eMapArgs), "t1");
			command.AppendLine();

			// Aliases are keyed by table name, and the qualifier generators look them up to prefix
			// columns, so this entry must exist before any qualifier is visited.
			tableAliases.Add(emap.TableName, "t1");

			SqlQualifierGenerator sqlGenerator = new SqlQualifierGenerator(this, emap, tableAliases);

			//
			// JOINS
			//	[LEFT|INNER] JOIN join table on ON
			if (joins != null && joins.Length > 0) {
				// The alias number follows the join's position in the array, so the third join is
				// written as j2.
				int i = 0;
				foreach (FetchSpecification.FetchSpecificationJoin join in joins) {
					// When two joins share a source, only the first is registered. Lookups by that
					// name resolve to the first join's alias, even though each join is still
					// written with its own jN.
					if (!tableAliases.ContainsKey(join.Source)) {
						tableAliases.Add(join.Source, "j" + i);
					}
					if (join.LeftJoin) {
						command.Append("LEFT JOIN ");
					} else {
						command.Append("INNER JOIN ");
					}
					// A source beginning with '@' is a table variable, such as the @primaryKeys_
					// tables declared for spans, and is written bare. Any other source is
					// bracketed as a table name.
					command.AppendFormat("{0} j{1}", join.Source[0] == '@' ? join.Source : "[" + join.Source + "]", i);
					// Without an explicit qualifier, the ON clause is derived from the relation
					// between the joined map and the main map. If no relation exists, a
					// DeveloperException is thrown.
					if (join.JoinQualifier == null) {
						RelationInfo ri = join.EntityMap.GetRelationInfo(emap);
						if (ri == null) {
							throw new cyviRix.Framework.Exceptions.DeveloperException("There was not join qualifier specified and the relationship cannot be found between " + emap.TableName + " and " + join.EntityMap.TableName);
						}

						IEntityMap foreignEmap;
						string foreignColumn;

						join.EntityMap.GetForeignRelationInfo(ri, out foreignEmap, out foreignColumn);
						// Matches the main table's foreign column to the joined table's primary
						// key, e.g. ON t1.[CustomerId] = j0.[Id] for a first join whose key column
						// is Id.
						command.AppendFormat(" ON t1.[{0}] = j{1}.[{2}] ", foreignColumn, i, join.EntityMap.PrimaryKeyColumn);
					} else {
						// A separate generator bound to the joined map renders the ON condition,
						// sharing the alias dictionary and this instance's parameter list.
						SqlQualifierGenerator joinSqlGenerator = new SqlQualifierGenerator(this, join.EntityMap, tableAliases);
						join.JoinQualifier.AcceptVisitor(joinSqlGenerator);
						command.AppendFormat(" ON {0} ", joinSqlGenerator.Where);
					}

					i++;
					command.AppendLine();
				}
			}

			//
			// WHERE
			//	qualifiers
			if (qualifier != null) {
				qualifier.AcceptVisitor(sqlGenerator);
				StringBuilder sb = sqlGenerator.Where;
				// A clause whose children were all skipped renders as "()", which is not valid
				// after WHERE, so in that case only the line break is written.
				if (sb.Length > 0 && sb.ToString() != "()") {
					command.AppendFormat("WHERE\t{0}", sb.ToString());
				}
				command.AppendLine();
			}

			// In the DISTINCT case, sorts may be the empty array substituted above;
			// WriteSortOrderings treats that as no ordering.
			WriteSortOrderings(emap, tableAliases, sorts);

			// The option text becomes a query hint, e.g. RECOMPILE gives OPTION(RECOMPILE).
			if (!String.IsNullOrEmpty(option)) {
				command.AppendFormat("OPTION({0})", option).AppendLine();
			}
		}

		/// <summary>
		/// Follows WriteSelectQuery's FROM, JOIN and WHERE layout, but selects COUNT(*) and writes
		/// no ORDER BY. Unlike WriteSelectQuery, it has no relation-based fallback, so every join
		/// must carry its own qualifier or a DeveloperException is thrown.
		/// </summary>
		protected void WriteCountQuery(int limit, bool distinct, string[] columns, IEntityMap emap, object[] eMapArgs,
			FetchSpecification.FetchSpecificationJoin[] joins, Qualifier qualifier, PropertyComparer[] sorts, string option, PropertyCollection extendedProperties) {
			// A table named t# has all columns in the table. Tables named j# are only path qualified used in joins and sorting.
			Dictionary<string, string> tableAliases = new Dictionary<string, string>();

			//
			// SELECT
			//	c1, c2[, .. cn]
			command.Append("SELECT");
			if (distinct) {
				command.Append(" DISTINCT");
			}
			if (limit > 0) {
				command.AppendFormat(" TOP({0})", limit);
			}

			command.Append("\t"); // tab before columns in case see an error message

			command.Append(" COUNT(*) ");
			command.AppendLine();

			//
			// FROM
			//	tableName [alias]
			command.Append("FROM\t");
			command.AppendFormat("{0} {1}", GetTableName( emap, eMapArgs), "t1");
			command.AppendLine();

			tableAliases.Add(emap.TableName, "t1");

			SqlQualifierGenerator sqlGenerator = new SqlQualifierGenerator(this, emap, tableAliases);

			//
			// JOINS
			//	[LEFT|INNER] JOIN join table on ON
			if (joins != null && joins.Length > 0) {
				int i = 0;
				foreach (FetchSpecification.FetchSpecificationJoin join in joins) {
					if (!tableAliases.ContainsKey(join.Source)) {
						tableAliases.Add(join.Source, ("j" + i));
					}
					if (join.LeftJoin) {
						command.Append("LEFT JOIN ");
					} else {
						command.Append("INNER JOIN ");
					}
					command.AppendFormat("{0} j{1}", join.Source[0] == '@' ? join.Source : ("[" + join.Source + "]"), i);
					if (join.JoinQualifier == null) {
						throw new cyviRix.Framework.Exceptions.DeveloperException("The join qualifier cannot be NULL for " + join.EntityMap.TableName);
					}

					SqlQualifierGenerator joinSqlGenerator = new SqlQualifierGenerator(this, join.EntityMap, tableAliases);
					join.JoinQualifier.AcceptVisitor(joinSqlGenerator);
					command.AppendFormat(" ON {0} ", joinSqlGenerator.Where);

					i++;
					command.AppendLine();
				}
			}

			//
			// WHERE
			//	qualifiers
			if (qualifier != null) {
				qualifier.AcceptVisitor(sqlGenerator);
				StringBuilder sb = sqlGenerator.Where;
				if (sb.Length > 0 && sb.ToString() != "()") {
					command.AppendFormat("WHERE\t{0}", sb.ToString());
				}
				command.AppendLine();
			}

			if (!String.IsNullOrEmpty(option)) {
				command.AppendFormat("OPTION({0})", option).AppendLine();
			}
		}

		/// <summary>
		/// Writes the comma-separated select list. A null column list means all of emap.Columns.
		/// Each column is prefixed with the alias when one is given, e.g. t1.[Name], and is only
		/// bracketed when the alias is null or empty.
		/// </summary>
		protected void WriteColumns(IEntityMap emap, string[] columns, string[] includeLargeProperties, string alias, PropertyCollection extendedProperties) {
			if (columns == null) {
				columns = emap.Columns;
			}

			bool bFirstCol = true;
			foreach (string c in columns) {
				if (bFirstCol) {
					bFirstCol = false;
				} else {
				    command.Append(", ");
				}
				
				string columnString;
				// A large property not requested through includeLargeProperties keeps its position
				// in the list but yields NULL. For a column Body, it is named
				// [Body.LargeProperty], so its content is not fetched.
				if (ExcludeLargeProperties(emap, c, includeLargeProperties)) {
					columnString = string.Format("NULL AS [{0}.LargeProperty]", c);
				} else if (!string.IsNullOrEmpty(alias)) {
					columnString = string.Format("{0}.[{1}]", alias, c);
				} else {
					columnString = string.Format("[{0}]", c);
				}

				// Apply filter overrides if neccessary
				if (extendedProperties != null && typeof(IFilterOverride).IsAssignableFrom(emap.GetPropertyType(c))
					&& extendedProperties.ContainsKey(c)) {
					// Applies when the column's property type implements IFilterOverride and
					// extendedProperties holds a value for it; the column is then wrapped in
					// dbo.GetFilterOverride. RepeatName is read as a static property of that type.
					// The override value is inlined as a literal, which is why its single quotes
					// are doubled.
					string repeatName = (string)VirtualStaticMethodCall.GetPropertyValue(emap.GetPropertyType(c), "RepeatName");
					string overrideValue = Convert.ToString(extendedProperties[c]).Replace("'", "''");
					// For column Status, repeat name R and value O'K under alias t1, this yields
					// dbo.GetFilterOverride(t1.[Status], 'R', 'O''K') AS [Status].
					columnString = string.Format("dbo.GetFilterOverride({0}, '{1}', '{2}') AS [{3}]", columnString, repeatName, overrideValue, c);
				}
				command.Append(columnString);
			}
		}

		/// <summary>
		/// Appends an ORDER BY clause from the sort comparers. The keyword is written only before
		/// the first sort actually kept, so a list whose entries are all skipped writes just a line
		/// break.
		/// </summary>
		protected void WriteSortOrderings(
			IEntityMap emap,
			Dictionary<string, string> tableAliases,
			PropertyComparer[] sorts
		) {
			if (sorts == null || sorts.Length == 0) {
				return;
			}

			bool bFirstCol = true;
			foreach (PropertyComparer sort in sorts) {
				// Dotted property paths are skipped, so ordering by a related object's property
				// has no effect here.
				if (sort.Property.Contains(".")) {
					continue;
				}
				
				string s = null;
				// A plain sort is kept only when the map resolves its property to a column. The
				// looked-up column is used only for that test; the text written is the property
				// name itself.
				if (!(sort is JoinPropertyComparer)) {
					s = emap.GetColumnForAttribute(sort.Property, false);
					if (string.IsNullOrEmpty(s)) {
						continue;
					}
				}
				if (!bFirstCol) {
					command.Append(", ");
				} else {
					command.Append("ORDER BY\t");
					bFirstCol = false;
				}
				// A join sort is prefixed with the alias registered for its SourceName, e.g.
				// j0.[Name], or left unprefixed when there is no such alias. Plain sorts use the
				// main table's alias, which WriteSelectQuery sets to t1.
				if (sort is JoinPropertyComparer) {
					if (tableAliases.ContainsKey(((JoinPropertyComparer)sort).SourceName)) {
						command.AppendFormat("{0}.[{1}]", tableAliases[((JoinPropertyComparer)sort).SourceName], ((JoinPropertyComparer)sort).Property);
					} else {
						command.AppendFormat("[{0}]", ((JoinPropertyComparer)sort).Property);
					}
				} else if (tableAliases.ContainsKey(emap.TableName)) {
					command.AppendFormat("{0}.[{1}]", tableAliases[emap.TableName], sort.Property);
				} else {
					command.AppendFormat("[{0}]", sort.Property);
				}
				if (sort.SortDirection == SortDirection.Descending) {
					command.Append(" DESC");
				}
			}
			command.AppendLine();
		}
		#endregion

		#region Private methods
		/// <summary>
		/// Builds the FROM target for a map: optionally qualified by database and schema, and
		/// optionally followed by a table-valued function argument list. For a table Orders that is
		/// not a UDF view, has no suffix and gets args {5, "O'Neil", Guid.Empty}, this returns
		/// UDFOrders(5,'O''Neil',NULL). With no args it returns [Orders].
		/// </summary>
		protected string GetTableName(IEntityMap emap, object[] eMapArgs) {
			StringBuilder tableName = new StringBuilder();

			// A database suffix selects a sibling database named database_suffix, e.g. database
			// App and suffix Log give [App_Log].dbo.; this takes precedence over the plain dbo.
			// prefix used for UDF views.
			if (!string.IsNullOrEmpty(emap.DatabaseSuffix)) {
				if (string.IsNullOrEmpty(database)) {
					throw new cyviRix.Framework.Exceptions.DeveloperException("The database property needs to be set");
				}
				tableName.AppendFormat("[{0}_{1}].dbo.", database, emap.DatabaseSuffix);
			} else if (emap.IsUDFView && !emap.IsView) {
				tableName.Append("dbo.");
			}

			// Function names are written with a UDF prefix and no brackets. This applies to UDF
			// views that are not views, and to maps not flagged as UDF views that are given
			// arguments. Every other case uses the bracketed table name.
			if (emap.IsUDFView && !emap.IsView) {
				tableName.AppendFormat("{0}", "UDF" + emap.TableName);
			} else if (!emap.IsUDFView && eMapArgs != null && eMapArgs.Length > 0) {
				tableName.AppendFormat("{0}", "UDF" + emap.TableName);
			} else {
				tableName.AppendFormat("[{0}]", emap.TableName);
			}

			// Arguments are inlined as SQL literals rather than parameters, so each type is
			// formatted by hand. Values of other types, such as numbers, are written unquoted via
			// ToString.
			if (eMapArgs != null && eMapArgs.Length > 0) {
				tableName.Append("(");
				for (int f = 0; f < eMapArgs.Length; f++) {
					object o = eMapArgs[f];
					string s = o == null ? "NULL" : o.ToString();
					Guid emptyGuid = Guid.Empty;
					// Both null and Guid.Empty become NULL.
					if (emptyGuid.Equals(o)) {
						s = "NULL";
					} else if (o is Guid) {
						s = "'" + s + "'";
					} else if (o is DateTime || o is DateTime?) {
						// Dates use an ISO-style pattern with milliseconds, formatted with the
						// invariant culture, so the literal does not vary with the current
						// culture.
						s = "'" + ((DateTime)o).ToString("yyyy-MM-ddTHH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture) + "'";
					} else if (o is NeoDate) {
						s = "'" + o.ToString() + "'";
					} else if (o is string || o is string) {
						s = System.Text.RegularExpressions.Regex.Replace(s, "'", "''");
						s = "'" + s + "'";
					}
					if (f > 0) {
						tableName.Append(",");
					}
					tableName.Append(s);
				}
				tableName.Append(")");
			}
			return tableName.ToString();
		}

		protected class PrimaryKeyTable {
			private string pkTableName;
			private string columnName;
			private IEntityMap emap;

			public PrimaryKeyTable(IEntityMap emap, string pkTableName, string columnName) {
				this.emap = emap;
				this.pkTableName = pkTableName;
				this.columnName = columnName;
			}

			public string PKTableName {
				get { return pkTableName; }
			}

			/// <summary>
			/// Returns the same text as PKTableName; callers use this property where the name is
			/// written into SQL.
			/// </summary>
			public string PKTableNameSql {
				get {
					return pkTableName;
				}
			}

			public string ColumnName {
				get { return columnName; }
			}

			public IEntityMap EntityMap {
				get { return emap; }
			}

			public override string ToString() {
				StringBuilder xml = new StringBuilder();
				xml.AppendFormat("<PrimaryKeyTable PKTableName=\"{0}\" ColumnName=\"{1}\">", pkTableName, columnName);
				xml.Append(emap.ToString());
				xml.Append("</PrimaryKeyTable>");
				return xml.ToString();
			}
		}

		/// <summary>
		/// Finds a key table by its table-variable name rather than by dictionary key, scanning
		/// every value. Returns null when no table has that name.
		/// </summary>
		protected PrimaryKeyTable GetPrimaryKeyTable(Dictionary<string, PrimaryKeyTable> pkTables, string pkTableName) {
			foreach (PrimaryKeyTable pkTable in pkTables.Values) {
				if (pkTable.PKTableName == pkTableName) {
					return pkTable;
				}
			}
			return null;
		}

		protected void WriteSelectSpans(IFetchSpecification fetchSpec) {
			Dictionary<string, PrimaryKeyTable> primaryKeys = new Dictionary<string, PrimaryKeyTable>();
			Dictionary<string, string> pkTableNameMap = new Dictionary<string, string>();
			IEntityMap emap = fetchSpec.EntityMap;
			object[] eMapArgs = fetchSpec.eMapArgs;

			// Sort columns are added to the root key table only when sorts exist. The DISTINCT
			// insert then also selects the sort columns (see WriteSelectQuery), and the table
			// variable needs matching columns to receive them.
			bool queryIsComplicated = fetchSpec.Spans != null && fetchSpec.Spans.Length > 0 && fetchSpec.SortOrderings != null && fetchSpec.SortOrderings.Length > 0;
			PrimaryKeyTable table = CreatePrimaryKeyTable(fetchSpec.FetchLimit, fetchSpec.EntityMap, fetchSpec.SortOrderings, queryIsComplicated);
			// Only the first primary key column is used, both here and for every key table below.
			AddPrimaryKeys(
					table.PKTableNameSql,
					fetchSpec.EntityMap,
					fetchSpec.EntityMap.PrimaryKeyColumns[0],
					fetchSpec.FetchLimit,
					fetchSpec.Qualifier,
					fetchSpec.Joins,
					fetchSpec.SortOrderings,
					eMapArgs
			);

			primaryKeys.Add(fetchSpec.EntityMap.TableName, table);
			pkTableNameMap.Add(fetchSpec.EntityMap.TableName, table.PKTableName);

			// Every span is walked from the root map. A node names a relation on the current map,
			// a column followed by the map it references, or a map by name.
			foreach (string span in fetchSpec.Spans) {
				string[] nodes = span.Split(new char[] { '.' });

				// Get Start Point
				PrimaryKeyTable parentTable = table;
				IEntityMap emapCurrent = fetchSpec.EntityMap;
				IEntityMap emapParentOfCurrent = null;

				// Walk the tree
				RelationInfo relationInfo = null;

				for (int i = 0; i < nodes.Length; i++) {
					// Set the tracking variables
					relationInfo = null;
					// emapParentOfCurrent is re-derived from node i-1. It follows a relation of
					// that name on the previous parent when one exists; otherwise the node is
					// looked up as a map name.
					if (i == 0) {
						emapParentOfCurrent = fetchSpec.EntityMap;
					} else {
						// We need to handle the parent entity map
						// for the next time through the loop
						if (emapParentOfCurrent.HasRelation(nodes[i-1])) {
							relationInfo = emapParentOfCurrent.GetRelationInfo(nodes[i-1]);
							emapParentOfCurrent = (emapParentOfCurrent == relationInfo.ParentEntity) ? relationInfo.ChildEntity : relationInfo.ParentEntity;
						} else {
							emapParentOfCurrent = DefaultEntityMapFactory.SharedInstance.GetMap(nodes[i-1]);
						}
					}

					string referenceColumnName = string.Empty;
					// A relation node moves to the map on the other side of that relation,
					// whichever side the current map is on.
					if (emapCurrent.HasRelation(nodes[i])) {
						relationInfo = emapCurrent.GetRelationInfo(nodes[i]);
						emapCurrent = (emapCurrent == relationInfo.ParentEntity) ? relationInfo.ChildEntity : relationInfo.ParentEntity;
					} else if (emapCurrent.HasColumn(nodes[i])) {
						// A column node names a reference column, and the following node must name
						// the referenced map. i is advanced past that node, so A.RefId.B consumes
						// two nodes in one step.
						if (i >= nodes.Length - 1) {
							throw new cyviRix.Framework.Exceptions.DeveloperException("The column must be followed by a business object to look up " + span);
						}

						referenceColumnName = nodes[i];
						emapCurrent = DefaultEntityMapFactory.SharedInstance.GetMap(nodes[++i]);
					} else {
						emapCurrent = DefaultEntityMapFactory.SharedInstance.GetMap(nodes[i]);
					}

					bool needsSub = false;
					// When the node was a map name, the linking relation is the new map's first
					// relation that touches the parent map. It may still be null.
					if (relationInfo == null && string.IsNullOrEmpty(referenceColumnName)) {
						relationInfo = GetRelationInfo(emapCurrent, emapParentOfCurrent);
					}

					// Need to look at the primary keys for
					// sub query instead of simply parent's
					// info if dealing with a many-to-one or
					// many-to-many relationship
					bool needsTableForRelatedObjects = i < nodes.Length-1 || primaryKeys.ContainsKey(emapCurrent.TableName);
					// A key table is used for every node before the last, and whenever the entity
					// already has one. For the final node reached through a relation, one is
					// needed only when the relation's key on the parent side is not the parent's
					// primary key. A reference column always needs one.
					if (!needsTableForRelatedObjects && relationInfo != null) {
						needsTableForRelatedObjects = !ObjectHelper.CompareObjects(emapParentOfCurrent.PrimaryKeyColumns, relationInfo.GetKey(emapParentOfCurrent));
					} else if (!String.IsNullOrEmpty(referenceColumnName)) {
						needsTableForRelatedObjects = true;
					}

					// Each entity gets at most one key table, keyed by table name. needsSub marks
					// a table declared on this step, so it cannot yet hold keys from earlier
					// spans.
					if (needsTableForRelatedObjects) {
						if (!primaryKeys.ContainsKey(emapCurrent.TableName)) {
							needsSub = true;

							// Create a new primary key table
							parentTable = CreatePrimaryKeyTable(0, emapCurrent, null, false);
							primaryKeys.Add(emapCurrent.TableName, parentTable);
						} else {
							parentTable = primaryKeys[emapCurrent.TableName];
						}
					}

					// Joins
					if (emapCurrent != fetchSpec.EntityMap) {
						// The root map needs no join to reach itself. For any other map, the first
						// join links the current entity back to its parent: through the parent's
						// key table for a reference column, or through the relation otherwise.
						List<FetchSpecification.FetchSpecificationJoin> joins = new List<FetchSpecification.FetchSpecificationJoin>();

						if (!String.IsNullOrEmpty(referenceColumnName)) {
							joins.Add(CreateFetchSpecJoin(emapParentOfCurrent, primaryKeys));
						} else if (emapParentOfCurrent != null) {
							joins.Add(CreateFetchSpecJoin(relationInfo, emapParentOfCurrent, emapCurrent, primaryKeys));
						}

						Qualifier qualifier = null;

						// foreignReferenceKey is the column whose values become keys. It is the
						// reference column itself; or the current map's first primary key when the
						// parent is the relation's parent side; or otherwise the relation key on
						// the parent's side.
						string foreignReferenceKey = !String.IsNullOrEmpty(referenceColumnName) ? referenceColumnName : (relationInfo.ParentEntity == emapParentOfCurrent) ? emapCurrent.PrimaryKeyColumns[0] : relationInfo.GetKey(emapParentOfCurrent);
						// When emapFKIsPK holds, the "!= NULL" condition on the key column is left
						// out of the filters below.
						bool emapFKIsPK = foreignReferenceKey == ((relationInfo == null || relationInfo.ParentEntity == emapParentOfCurrent) ? emapCurrent.PrimaryKeyColumns[0] : emapParentOfCurrent.PrimaryKeyColumns[0]);
						if (needsTableForRelatedObjects) {
							// A reused key table may already hold keys from earlier spans, and its
							// PRIMARY KEY rejects duplicates. The select therefore left-joins that
							// table and keeps only rows whose key has no match in it.
							if (!needsSub) {
								if (relationInfo == null) {
									joins.Add(new FetchSpecification.FetchSpecificationJoin(parentTable.PKTableName, Qualifier.Format(string.Format("{0}.{1} = {2}.{3}", emapParentOfCurrent.TableName, referenceColumnName, parentTable.PKTableNameSql, parentTable.ColumnName)), true));
								} else {
									joins.Add(new FetchSpecification.FetchSpecificationJoin(parentTable.PKTableName, Qualifier.Format(string.Format("{0}.{1} = {2}.{3}", relationInfo.ChildEntity.TableName, foreignReferenceKey, parentTable.PKTableNameSql, parentTable.ColumnName)), true));
								}
								
								if (emapFKIsPK) {
									qualifier = Qualifier.Format(string.Format("{0}.{1} = NULL", parentTable.PKTableNameSql, parentTable.ColumnName));
								} else if (!string.IsNullOrEmpty(referenceColumnName)) {
									qualifier = Qualifier.Format(string.Format("{0}.{1} = NULL AND {2}.{3} != NULL", parentTable.PKTableNameSql, parentTable.ColumnName, emapParentOfCurrent.TableName, referenceColumnName));
								} else if (relationInfo == null) {
									qualifier = Qualifier.Format(string.Format("{0}.{1} = NULL AND {2}.{3} != NULL", parentTable.PKTableNameSql, parentTable.ColumnName, emapCurrent.TableName, referenceColumnName));
								} else {
									qualifier = Qualifier.Format(string.Format("{0}.{1} = NULL AND {2}.{3} != NULL", parentTable.PKTableNameSql, parentTable.ColumnName, relationInfo.ParentEntity == emapParentOfCurrent ? emapCurrent.TableName : emapParentOfCurrent.TableName, foreignReferenceKey));
								}
							} else if (!emapFKIsPK) {
								// A freshly declared table needs no exclusion join. Only rows with
								// a non-null key column are inserted, unless that column is a
								// primary key.
								qualifier = Qualifier.Format(string.Format("{0}.{1} != NULL", (relationInfo != null && relationInfo.ParentEntity == emapParentOfCurrent ? emapCurrent.TableName : emapParentOfCurrent.TableName), foreignReferenceKey));
							}

							// Keys are selected from the current map when the parent is the
							// relation's parent side, and from the parent map otherwise. Function
							// arguments are passed only when the selected map is the root, and no
							// limit or sort applies to these inserts.
							if (relationInfo != null && relationInfo.ParentEntity == emapParentOfCurrent) {
								AddPrimaryKeys(
									parentTable.PKTableNameSql,
									emapCurrent,
									foreignReferenceKey,
									0,
									qualifier,
									joins.ToArray(),
									null,
									emapCurrent == fetchSpec.EntityMap ? eMapArgs : null);
							} else {
								AddPrimaryKeys(parentTable.PKTableNameSql,
									emapParentOfCurrent,
									foreignReferenceKey,
									0,
									qualifier,
									joins.ToArray(),
									null,
									emapParentOfCurrent == fetchSpec.EntityMap ? eMapArgs : null);
							}
						}
					}

					// The first key table recorded for an entity wins. If none was needed on this
					// step, parentTable still holds the previous one, so the entity's rows are
					// later selected through that earlier key table.
					if (!pkTableNameMap.ContainsKey(emapCurrent.TableName)) {
						pkTableNameMap.Add(emapCurrent.TableName, parentTable.PKTableName);
					}
				}
			}

			// The first output table gets the DoNotMarkEntityAsLoaded marker when the root fetch
			// was narrowed by a qualifier, by a fetch limit other than -1, or by function
			// arguments.
			bool firstPKTable = (fetchSpec.Qualifier != null || fetchSpec.FetchLimit != -1 || ((object[])fetchSpec.eMapArgs != null && ((object[])fetchSpec.eMapArgs).Length > 0));
			// Emits one result set per entity in pkTableNameMap, in the dictionary's enumeration
			// order; only the first one enumerated can carry the marker.
			foreach (string tablename in pkTableNameMap.Keys) {
				PrimaryKeyTable keyTable = GetPrimaryKeyTable(primaryKeys, pkTableNameMap[tablename]);
				IEntityMap eMap = DefaultEntityMapFactory.SharedInstance.GetMap(tablename);

				// Function arguments go only to the root map's result set.
				object[] objs = eMap == emap ? eMapArgs : null;

				RelationInfo ri = null;
				if (keyTable.EntityMap != eMap) {
					ri = GetRelationInfo(keyTable.EntityMap, eMap);
				}
				
				// When the entity owns its key table, or no relation links it to the key table's
				// entity, the join matches its first primary key to the key column. Otherwise
				// CreateFetchSpecJoin builds the join from the relation.
				if (ri == null) {
					Qualifier q = Qualifier.Format(string.Format("[{0}].{1} = {2}.{3}",
						eMap.TableName, eMap.PrimaryKeyColumns[0], keyTable.PKTableNameSql, keyTable.ColumnName));
					// A root map that is a view gets the fetch qualifier again on its output
					// select. Every other output select has no WHERE beyond its join.
					if (eMap == fetchSpec.EntityMap && fetchSpec.EntityMap.IsView) {
						OutputTable(eMap, fetchSpec.IncludeLargeProperties, new FetchSpecification.FetchSpecificationJoin(keyTable.PKTableName, q, false), fetchSpec.Qualifier, null, firstPKTable, objs);
					} else {
						OutputTable(eMap, fetchSpec.IncludeLargeProperties, new FetchSpecification.FetchSpecificationJoin(keyTable.PKTableName, q, false), null, null, firstPKTable, objs);
					}
				} else {
					OutputTable(eMap, fetchSpec.IncludeLargeProperties, CreateFetchSpecJoin(ri, keyTable.EntityMap, eMap, primaryKeys), null, null, firstPKTable, objs);
				}

				firstPKTable = false;
			}
		}

		protected PrimaryKeyTable CreatePrimaryKeyTable(int fetchLimit, IEntityMap emap, PropertyComparer[] sortOrderings, bool requiresSortInPrimaryKeyTable) {
			string primaryKeyTableName = string.Format("@primaryKeys_{0}", emap.TableName);
			command.AppendFormat("DECLARE {0} TABLE ", primaryKeyTableName);
			SqlDbType keyType = implFactory.ConvertToSqlDbType(emap.GetPropertyType(emap.PrimaryKeyColumns[0]));
			// a text key gets a length (450 characters fit SQL Server's 900-byte key); without one it would be a single character
			command.AppendFormat("([{0}] {1}{2} PRIMARY KEY", emap.PrimaryKeyColumns[0], keyType.ToString(), keyType == SqlDbType.VarChar || keyType == SqlDbType.NVarChar ? "(450)" : "");
			
			// Sort columns are added only for properties the map has a column for, in sort order.
			// This matches the order WriteSelectQuery appends them in for the DISTINCT insert.
			// Text sort columns get (MAX).
			if (requiresSortInPrimaryKeyTable) {
				foreach (PropertyComparer sortOrdering in sortOrderings ?? Enumerable.Empty<PropertyComparer>()) {
					if (!emap.HasColumn(sortOrdering.Property)) {
						continue;
					}

					SqlDbType sqlType = implFactory.ConvertToSqlDbType(emap.GetPropertyType(sortOrdering.Property));
					
					string columnType = sqlType.ToString();
					if (sqlType == SqlDbType.VarChar || sqlType == SqlDbType.NVarChar) {
						columnType += "(MAX)";
					}
					
					command.AppendFormat(", [{0}] {1}", sortOrdering.Property, columnType);
				}
			}
			command.Append(")");
			command.AppendLine(";");
			return new PrimaryKeyTable(emap, primaryKeyTableName, emap.PrimaryKeyColumns[0]);
		}

		/// <summary>
		/// Writes INSERT &lt;table variable&gt; followed by a DISTINCT select of the single key
		/// column. DISTINCT stops joins that repeat a key from violating the table variable's
		/// PRIMARY KEY. With sorts, the sort columns are selected as well.
		/// </summary>
		protected void AddPrimaryKeys(string primaryKeyTableNameSql, IEntityMap emap, string columnName, int fetchLimit, Qualifier qualifier, FetchSpecification.FetchSpecificationJoin[] joins, PropertyComparer[] sorts, object[] eMapArgs) {
			command.AppendFormat("INSERT {0}", primaryKeyTableNameSql).AppendLine();
			WriteSelectQuery(fetchLimit, true, new string[] { columnName }, null, emap, eMapArgs, joins, qualifier, sorts, null, null);
			command.AppendLine(";");
		}

		/// <summary>
		/// Emits one result set for a span fetch. First comes a one-value SELECT naming the table,
		/// prefixed with [DoNotMarkEntityAsLoaded] when doNotMarkAsLoaded is set. Then all columns
		/// of the map are selected through the given join, with no limit.
		/// </summary>
		protected void OutputTable(IEntityMap emap, string[] includeLargeProperties, FetchSpecification.FetchSpecificationJoin join, Qualifier qualifier, PropertyComparer[] sorts, bool doNotMarkAsLoaded, object[] eMapArgs) {
			// It is important to leave the semi-colon space after the table name due to Neo not parsing out the table name in the client
			if (doNotMarkAsLoaded) {
				command.AppendFormat("SELECT '[DoNotMarkEntityAsLoaded]{0}';", emap.TableName).AppendLine();
			} else {
				command.AppendFormat("SELECT '{0}';", emap.TableName).AppendLine();
			}
			WriteSelectQuery(0, false, null, includeLargeProperties, emap, eMapArgs, new FetchSpecification.FetchSpecificationJoin[] { join }, qualifier, sorts, null, null);
			command.AppendLine(";");
		}

		/// <summary>
		/// Returns the first relation of emapParent, in Relations order, that has emap on either
		/// side, or null when none does. When several relations link the same pair, only the first
		/// is ever returned.
		/// </summary>
		protected RelationInfo GetRelationInfo(IEntityMap emapParent, IEntityMap emap) {
			foreach (string r in emapParent.Relations) {
				RelationInfo ri = emapParent.GetRelationInfo(r);
				if (ri.ParentEntity == emap || ri.ChildEntity == emap) {
					if (ri.ParentEntity == emap) {
						return ri;
					} else if (ri.ChildEntity == emap) {
						return ri;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Builds the join that selects emap's rows through emapParent. When emapParent has a key
		/// table, the join goes through it. Otherwise the physical parent table is joined on the
		/// relation keys, e.g. [Customer].[Id] = [Order].[CustomerId] when entityKey is Id and
		/// emapKey is CustomerId.
		/// </summary>
		protected FetchSpecification.FetchSpecificationJoin CreateFetchSpecJoin(
				RelationInfo ri,
				IEntityMap emapParent,
				IEntityMap emap,
				Dictionary<string, PrimaryKeyTable> primaryKeys
		) {
			string entityKey, emapKey, parentTableName;
			bool parentKeyIsPK;

			// entityKey is the relation key on the side opposite emap, and emapKey the key on
			// emap's side. parentKeyIsPK tests whether the relation's child key is the child map's
			// primary key.
			if (ri.ParentEntity == emap) {
				entityKey = ri.ChildKey;
				emapKey = ri.ParentKey;
				parentTableName = emapParent.TableName;
				parentKeyIsPK = ObjectHelper.CompareObjects(ri.ChildEntity.PrimaryKeyColumns, ri.ChildKey);
			} else {
				entityKey = ri.ParentKey;
				emapKey = ri.ChildKey;
				parentTableName = ri.ChildEntity.TableName;
				parentKeyIsPK = ObjectHelper.CompareObjects(ri.ChildEntity.PrimaryKeyColumns, ri.ChildKey);
			}

			PrimaryKeyTable parentPKTable = primaryKeys.ContainsKey(emapParent.TableName) ? primaryKeys[emapParent.TableName] : null;
			if (parentPKTable != null) {
				// When the child key is not the child's primary key, the parent table's first
				// primary key is matched to the key table's column. Otherwise the key table's
				// entityKey column is matched to emap's key.
				if (!parentKeyIsPK) {
					// No temp id table
					return new FetchSpecification.FetchSpecificationJoin(
						parentPKTable.PKTableName,
						Qualifier.Format(string.Format("[{0}].[{1}] = {2}.[{3}]",
							parentTableName,
							emapParent.PrimaryKeyColumns[0],
							parentPKTable.PKTableNameSql,
							parentPKTable.ColumnName
						)),
						false
					);
				} else {
					//Temp id table, entity is the "Child" in the relationship
					return new FetchSpecification.FetchSpecificationJoin(
						parentPKTable == null ? emapParent.TableName : parentPKTable.PKTableName,
						Qualifier.Format(string.Format("{0}.[{1}] = [{2}].[{3}]",
							parentPKTable.PKTableNameSql,
							entityKey,
							emap.TableName,
							emapKey
						)),
						false
					);
				}
			} else {
				// There isn't a primary key table for the parent map, so just use the physical table name
				return new FetchSpecification.FetchSpecificationJoin(
					parentPKTable == null ? emapParent.TableName : parentPKTable.PKTableName,
					Qualifier.Format(string.Format("[{0}].[{1}] = [{2}].[{3}]",
						emapParent.TableName,
						entityKey,
						emap.TableName,
						emapKey
					)),
					false
				);
			}
		}

		/// <summary>
		/// Joins a map's own key table to the map on its first primary key. The map must already
		/// have a key table, or the dictionary lookup throws KeyNotFoundException.
		/// </summary>
		protected FetchSpecification.FetchSpecificationJoin CreateFetchSpecJoin(
				IEntityMap emap,
				Dictionary<string, PrimaryKeyTable> primaryKeys) {
			PrimaryKeyTable pkTable = primaryKeys[emap.TableName];
			return new FetchSpecification.FetchSpecificationJoin(pkTable.PKTableName,
						Qualifier.Format(string.Format("[{0}].[{1}] = {2}.[{3}]",
							pkTable.PKTableName,
							pkTable.ColumnName,
							emap.TableName,
							emap.PrimaryKeyColumns[0])
			), false);
		}

		/// <summary>
		/// Decides whether a column is replaced by NULL in the select list. Only large properties
		/// can be excluded, and with no include list all of them are. An entry is either a bare
		/// property name, which matches on any table, or Table.Property, which matches only that
		/// table. With {"Doc.Body"}, Body is selected for Doc but excluded for Note.
		/// </summary>
		protected bool ExcludeLargeProperties(IEntityMap emap, string columnName, string[] includeLargeProperties) {
			if (!emap.IsLargeProperty(columnName)) {
				return false;
			}

			if (includeLargeProperties == null || includeLargeProperties.Length == 0) {
				return true;
			}

			foreach (string includeProp in includeLargeProperties) {
				string table = null;
				string prop = includeProp;
				// Only the first dot splits the entry, so A.B.C yields table A and property B.C.
				int pos = includeProp.IndexOf('.');
				if (pos != -1) {
					table = includeProp.Substring(0, pos);
					prop = includeProp.Substring(pos + 1);
				}

				if (!string.IsNullOrEmpty(table) && table != emap.TableName) {
					continue;
				}
				
				if (columnName == prop) {
					return false;
				}
				
			}

			return true;
		}
		#endregion

		/// <summary>
		/// Visitor that renders one qualifier tree into its own WHERE text for one entity map. It
		/// reads and extends the shared alias dictionary, and creates parameters through the owning
		/// generator's factory into that generator's list. Because of that, several instances used
		/// for one query never reuse a parameter name.
		/// </summary>
		public class SqlQualifierGenerator : IQualifierVisitor {
			protected StringBuilder where;
			protected Dictionary<string, string> tableAliases;
			protected SqlCommandGenerator sqlCommandGenerator;
			protected IEntityMap emap;

			public SqlQualifierGenerator(SqlCommandGenerator sqlCommandGenerator, IEntityMap emap, Dictionary<string, string> tableAliases) {
				this.emap = emap;
				this.sqlCommandGenerator = sqlCommandGenerator;
				this.tableAliases = tableAliases;
				this.where = new StringBuilder();
			}

			/// <summary>
			/// Wraps the children in parentheses, joined by AND or OR. TableContains path
			/// qualifiers are skipped before the separator is written, so And(TableContains, x)
			/// renders as (x), and a clause containing only such qualifiers renders as ().
			/// </summary>
			protected object VisitClauseQualifier(ClauseQualifier q) {
				bool bFirstTime = true;
				where.Append("(");
				foreach (Qualifier qq in q.Qualifiers) {
					// This is a bad hack for now, but we need to remove the table id
					// qualifier as it's not apart of SQL specific stuff
					PathQualifier pq = qq as PathQualifier;
					if (pq != null && pq.PathQualifierType == PathQualifier.PathQualifierTypes.TableContains) {
						continue;
					}

					if (!bFirstTime) {
						if (q is AndQualifier) {
							where.Append(" AND ");
						} else if (q is OrQualifier) {
							where.Append(" OR ");
						} else {
							throw new cyviRix.Framework.Exceptions.DeveloperException("The ClauseQualifier was an unexpected type of " + q.GetType().Name);
						}
					} else {
						bFirstTime = false;
					}
					qq.AcceptVisitor(this);
				}
				where.Append(")");

				return null;
			}

			/// <summary>
			/// Appends an operator and right-hand side after the left-hand text already written. A
			/// value counts as missing when it is null, DBNull, Guid.Empty, NeoDate.Null or
			/// DateTime.MinValue. In that case only equals and not-equals are allowed, becoming IS
			/// NULL and IS NOT NULL; anything else throws.
			/// </summary>
			protected object WritePredicate(IPredicate predicate, string paramName, Type type) {
				if (predicate.Value != null && predicate.Value != DBNull.Value && !Guid.Empty.Equals(predicate.Value) && !NeoDate.Null.Equals(predicate.Value) && !DateTime.MinValue.Equals(predicate.Value)) {
					// Every operator is followed by a parameter below. A bit mask also inlines its
					// value, so a mask of 4 on Flags gives [Flags] & 4 = @Flags0.
					if (predicate is NotEqualPredicate) {
						where.Append("<>");
					} else if (predicate is EqualsPredicate) {
						where.Append("=");
					} else if (predicate is LessThanPredicate) {
						where.Append("<");
					} else if (predicate is LessOrEqualPredicate) {
						where.Append("<=");
					} else if (predicate is GreaterThanPredicate) {
						where.Append(">");
					} else if (predicate is GreaterOrEqualPredicate) {
						where.Append(">=");
					} else if (predicate is LikePredicate) {
						where.Append(" LIKE ");
					} else if (predicate is CaseInsensitiveEqualsPredicate) {
						where.Append(" = ");
					} else if (predicate is InPredicate) {
						where.Append(" IN ");
					} else if (predicate is BitMaskEqualPredicate) {
						where.Append(" & ").Append(predicate.Value.ToString()).Append(" = ");
					} else if (predicate is JoinPredicate) {
						// Join and table-contains predicates compare against another table's
						// column rather than a value, so they return before any parameter is
						// created. When the table has no alias, a join writes the bare property
						// and a table-contains writes the table name.
						JoinPredicate q = predicate as JoinPredicate;
						where.Append("=");
						if (tableAliases.ContainsKey(q.TableName)) {
							where.AppendFormat("{0}.[{1}]", tableAliases[q.TableName], q.Property);
						} else {
							where.Append(q.Property);
						}

						return null;
					} else if (predicate is TableContainsPredicate) {
						TableContainsPredicate q = predicate as TableContainsPredicate;
						where.AppendFormat(" = {0}.{1}", tableAliases.ContainsKey(q.TableName) ? tableAliases[q.TableName] : q.TableName, q.ColumnName);
						return null;
					} else {
						throw new ArgumentException("Invalid predicate in qualifier; found " + predicate.GetType().FullName);
					}

					// An object[] value is expanded into one parameter per element, each named
					// with the list's count at that moment. With no prior parameters, Ids = {1, 2}
					// under IN gives IN (@Ids0, @Ids1).
					if (predicate.Value is object[]) {
						bool bFirstTime = true;
						where.Append("(");
						foreach (object o in (object[])predicate.Value) {
							if (!bFirstTime) {
								where.Append(", ");
							} else {
								bFirstTime = false;
							}
							string paramName2 = paramName + sqlCommandGenerator.parameters.Count;
							IDataParameter p = sqlCommandGenerator.implFactory.CreateParameter(paramName2, o, type);
							where.AppendFormat("@{0}", p.ParameterName);
							sqlCommandGenerator.parameters.Add(p);
						}
						where.Append(")");
					} else {
						// A scalar value becomes a single parameter named paramName plus the
						// current count, e.g. Name3 when three parameters already exist.
						string paramName2 = paramName + sqlCommandGenerator.parameters.Count;
						IDataParameter p = sqlCommandGenerator.implFactory.CreateParameter(paramName2, predicate.Value, type);
						where.AppendFormat("@{0}", p.ParameterName);
						sqlCommandGenerator.parameters.Add(p);
					}
				} else {
					if (predicate is EqualsPredicate) {
						where.Append(" IS NULL ");
					} else if (predicate is NotEqualPredicate) {
						where.Append(" IS NOT NULL ");
					} else {
						throw new ArgumentException("Invalid predicate with null value; found " + predicate.GetType().FullName);
					}
				}

				return null;
			}

			/// <summary>
			/// Renders a path qualifier starting at element idx. A path with a registered alias is
			/// written under that alias, and an XML column is queried with value(). The map's own
			/// table name targets its aliased table. A relation becomes an IN subquery that
			/// recurses over the remaining elements, and anything else becomes a column equality.
			/// </summary>
			protected void WritePathQualifier(IEntityMap emap, PathQualifier q, int idx) {
				string pathElement = q.PathElements[idx];

				// An alias keyed by the whole path takes precedence unless the element is itself a
				// relation of the map. HandledTableAlias tells the property qualifier that the
				// prefix is already written.
				if (tableAliases.ContainsKey(q.Path) && (emap == null || (emap != null && !emap.HasRelation(pathElement)))) {
					where.AppendFormat("{0}.", tableAliases[q.Path]);
					PropertyQualifier pq1 = q.Qualifier as PropertyQualifier;
					if (pq1 != null) {
						pq1.HandledTableAlias = true;
					}
					q.Qualifier.AcceptVisitor(this);
				} else if (emap != null && emap.HasColumn(pathElement)) {
					// An XML column is queried by an XPath built from every element after the
					// first, ending in the property, and compared as VARCHAR(MAX). Elements
					// {Settings, Display} with property Theme give
					// Settings.value('(/<root>/Display/Theme)[1]', 'VARCHAR(MAX)'), where <root>
					// comes from GetXmlPropertyRootName.
					if (emap.GetPropertyTypeName(pathElement) != "XML") {
						throw new ApplicationException("The " + pathElement + " for table " + emap.TableName + " is expected to be XML but isn't");
					}
					where.AppendFormat("{0}.value('(/{1}", q.PathElements[0], emap.GetXmlPropertyRootName(q.PathElements[0]));
					for (int i = 1; i < q.PathElements.Length; i++) {
						where.AppendFormat("/{0}", q.PathElements[i]);
					}
					PropertyQualifier pq = q.Qualifier as PropertyQualifier;
					where.AppendFormat("/{0})[1]', 'VARCHAR(MAX)')", pq.Property);
					WritePredicate(pq.Predicate, pathElement, null);
				} else if (emap != null && pathElement == emap.TableName) {
					PropertyQualifier pq = q.Qualifier as PropertyQualifier;
					JoinPredicate jp = pq.Predicate as JoinPredicate;
					if (emap.IsCached != Neo.Framework.EntityMap.CacheType.None) {
						where.Append("p.");
					}
					if (jp == null) {
						where.AppendFormat("[{0}].[{1}] ", tableAliases[q.Path], pq.Property);
						WritePredicate(pq.Predicate, pq.Property, null);
					} else {
						where.AppendFormat("[{0}] = {1}.[{2}]", pq.Property, tableAliases[jp.TableName], jp.Property);
					}
				} else if (emap != null && emap.HasRelation(pathElement)) {
					// A relation element becomes key IN ( SELECT sq.key FROM [Other] sq WHERE ...
					// ). Walking from the child side swaps the parent and child keys, and the
					// outer alias is written only when walking from the parent side. Every level
					// uses the alias sq, so an inner subquery's sq hides the outer one.
					RelationInfo ri = emap.GetRelationInfo(pathElement);

					IEntityMap pathMap;
					bool inverse = false;
					if (ri.ParentEntity == emap) {
						pathMap = ri.ChildEntity;
					} else {
						pathMap = ri.ParentEntity;
						inverse = true;
					}

					// Specify table aliases
					if (!inverse && tableAliases.ContainsKey(emap.TableName)) {
						where.AppendFormat("{0}.", tableAliases[emap.TableName]);
					}
					where.AppendFormat("[{0}]", inverse ? ri.ChildKey : ri.ParentKey);
					where.Append(" IN ( SELECT sq.");
					where.AppendFormat("[{0}]", inverse ? ri.ParentKey : ri.ChildKey);

					where.Append(" FROM ");
					where.AppendFormat("[{0}]", pathMap.TableName);
					where.Append(" sq WHERE ");

					if (idx < q.PathElements.Length - 1) {
						WritePathQualifier(pathMap, q, ++idx);
					} else {
						// sq is registered for the last map in the shared dictionary only if that
						// map has no alias yet, and the entry stays for later qualifiers of the
						// same query.
						if (!tableAliases.ContainsKey(pathMap.TableName)) {
							tableAliases.Add(pathMap.TableName, "sq");
						}

						SqlQualifierGenerator sqlGenerator = new SqlQualifierGenerator(sqlCommandGenerator, pathMap, tableAliases);
						Qualifier qualifier;
						// A TableContains path is rewritten as a property comparison against the
						// outer map's first primary key column.
						if (q.IsTableContains) {
							qualifier = new PropertyQualifier(((PropertyQualifier)q.Qualifier).Property, new TableContainsPredicate(emap.TableName, emap.PrimaryKeyColumns[0]));
						} else {
							qualifier = q.Qualifier;
						}
						qualifier.AcceptVisitor(sqlGenerator);
						where.Append(sqlGenerator.Where);
					}
					where.Append(" )");
				} else {
					// A leftover element is compared either to a parameter named constant plus the
					// current count, or to a joined column.
					PropertyQualifier pq = q.Qualifier as PropertyQualifier;
					JoinPredicate jp = pq.Predicate as JoinPredicate;
					if (jp == null) {
						string paramName = "constant" + sqlCommandGenerator.parameters.Count;
						IDataParameter p = sqlCommandGenerator.implFactory.CreateParameter(paramName, pq.Predicate.Value);
						sqlCommandGenerator.parameters.Add(p);
						where.AppendFormat("[{0}] = @{1}", pq.Property, paramName);
					} else {
						where.AppendFormat("[{0}] = {1}.[{2}]", pq.Property, tableAliases[jp.TableName], jp.Property);
					}	
				} 
			}

			public StringBuilder Where {
				get { return where; }
			}

			#region IQualifierVisitor
			public object VisitAndQualifier(AndQualifier q) {
				return VisitClauseQualifier(q);
			}

			public object VisitOrQualifier(OrQualifier q) {
				return VisitClauseQualifier(q);
			}

			/// <summary>
			/// Writes the column, prefixed with the map's alias unless the qualifier already
			/// handled that, followed by its predicate.
			/// </summary>
			public object VisitColumnQualifier(ColumnQualifier q) {
				if (!q.HandledAlias && tableAliases.ContainsKey(emap.TableName)) {
					where.AppendFormat("{0}.", tableAliases[emap.TableName]);
				}
				where.AppendFormat("[{0}]", q.Column);
				string paramName;

				// Strip off any underscore marks placed in when
				// using the Neo Generator
				if (q.Column.Length > 2 && q.Column[1] == '_') {
					// A one-character-plus-underscore prefix is dropped from the parameter name
					// only. Column c_Status yields @Status0 as a first parameter, while x_ keeps
					// its name because it is only two characters long.
					paramName = q.Column.Substring(2);
				} else {
					paramName = q.Column;
				}

				WritePredicate(q.Predicate, paramName, q.ColumnType);
				return null;
			}

			/// <summary>
			/// TableContains paths write nothing here, matching how VisitClauseQualifier skips
			/// them.
			/// </summary>
			public object VisitPathQualifier(PathQualifier q) {
				if (q.PathQualifierType == PathQualifier.PathQualifierTypes.TableContains) {
					return null;
				}

				WritePathQualifier(emap, q, 0);

				return null;
			}

			/// <summary>
			/// Property names are translated to column qualifiers using this visitor's current map,
			/// which VisitInSubQueryQualifier swaps temporarily.
			/// </summary>
			public object VisitPropertyQualifier(PropertyQualifier q) {
				QualifierConverter conv = new QualifierConverter(emap);
				ColumnQualifier q2 = conv.ConvertToColumnQualifier(q);
				q2.AcceptVisitor(this);

				return null;
			}

			/// <summary>
			/// Writes dbo.&lt;FunctionName&gt;(args) followed by the predicate. A string[] argument
			/// is a column path whose first element is replaced by its alias when one exists; other
			/// arguments become parameters named after the function. GetAge over {Person,
			/// BirthDate}, with Person aliased t1, gives dbo.GetAge(t1.BirthDate) followed by the
			/// comparison.
			/// </summary>
			public object VisitFunctionQualifier(FunctionQualifier q) {
				where.AppendFormat("dbo.{0}(", q.FunctionName);
				bool bFirstTime = true;
				foreach (object o in q.Parameters) {
					if (bFirstTime) {
						bFirstTime = false;
					} else {
						where.Append(",");
					}

					string[] path = o as string[];
					if (path != null) {
						for (int i = 0; i < path.Length; i++) {
							if (i == 0) {
								if (tableAliases.ContainsKey(path[i])) {
									where.Append(tableAliases[path[i]]);
								} else {
									where.Append(path[i]);
								}
							} else {
								where.AppendFormat(".{0}", path[i]);
							}
						}
					} else {
						string paramName = q.FunctionName + sqlCommandGenerator.parameters.Count;
						IDataParameter p = sqlCommandGenerator.implFactory.CreateParameter(paramName, o, null);
						where.AppendFormat("@{0}", p.ParameterName);
						sqlCommandGenerator.parameters.Add(p);
					}
				}
				where.Append(")");

				WritePredicate(q.Predicate, q.FunctionName, null);

				return null;
			}

			/// <summary>
			/// Renders [ParentKey] IN (SELECT [ChildKey] FROM [ChildTable] isqN WHERE ...), and
			/// throws NeoException when the relation is unknown. The alias is stored under the
			/// relation's ParentKey. A new alias is numbered by the dictionary's current size, e.g.
			/// isq3 when three aliases exist.
			/// </summary>
			public object VisitInSubQueryQualifier(InSubQueryQualifier q) {
				RelationInfo ri = emap.GetRelationInfo(q.RelationName);
				if (ri == null) {
					throw new NeoException(string.Format("Could not find the relation {0} in EntityMap {1}",
						q.RelationName, emap.TableName));
				}

				string fromTable = string.Empty;
				if (tableAliases.ContainsKey(ri.ParentKey)) {
					tableAliases.TryGetValue(ri.ParentKey, out fromTable);
				}

				if (string.IsNullOrEmpty(fromTable)) {
					fromTable = string.Format("isq{0}", tableAliases.Count);
					tableAliases.Add(ri.ParentKey, fromTable);
				}

				where.AppendFormat("[{0}] IN (",
					ri.ParentKey);

				where.AppendFormat("SELECT [{0}] FROM [{1}] {2} WHERE ",
					ri.ChildKey, ri.ChildEntity.TableName, fromTable);

				IEntityMap parentMap = emap;
				// While the inner qualifier is visited, property names resolve against the child
				// map. The outer map is restored afterwards, so later sibling qualifiers resolve
				// against it again.
				emap = ri.ChildEntity; // The child entity map
				q.Qualifier.AcceptVisitor(this);
				emap = parentMap;

				where.Append(")");

				return null;
			}
			#endregion
		}
	}
}
