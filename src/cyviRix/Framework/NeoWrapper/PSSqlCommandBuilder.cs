/*
 * Turns fetch specifications and changed data rows into SQL Server command text. The text is
 * appended to the inherited builder, and bound parameters are added to the inherited parameter
 * list. SELECT and COUNT share WriteFrom and WriteWhere: when joins are present the main table is
 * aliased p and each joined table jN, and WriteWhere is told whether qualifiers may use that
 * alias. UPDATE and DELETE match rows on the original-version primary key values through
 * WritePSLockMatch. INSERT and UPDATE then raise static events that receive the builder, so
 * subscribers can add to the finished statement.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using Neo.Core;
using static Neo.Core.FetchSpecification;
using Neo.Core.Util;
using Neo.Database;
using Neo.SqlClient;
using System.Linq;
using cyviRix.Framework.Util;
using System.Text.RegularExpressions;
using System.Globalization;

using cyviRix.Framework;
using cyviRix.Framework.Exceptions;

namespace cyviRix.Framework.NeoWrapper
{
    internal class PSSqlCommandBuilder : Neo.SqlClient.SqlCommandBuilder
    {
        
        protected static log4net.ILog logger = Logging.MyLogger;

        /// <summary>
        /// Database, table and parameter factory are all handed to the base builder; this class
        /// adds no setup of its own.
        /// </summary>
        public PSSqlCommandBuilder(string database, DataTable  aTable, IAMSSqlImplFactory aParamFactory)
            : base(database, aTable, aParamFactory)
        {
          
        }

        /// <summary>
        /// Adds SELECT command to SqlStatement
        /// </summary>
        /// <param Name="fetchSpec">FetchSpecification provides Database Qualifier</param>
        public override void WriteSelect(IFetchSpecification fetchSpec)
        {
            // The whole statement comes from SqlCommandGenerator, not from the protected
            // WriteSelect overloads below. Its parameter list replaces the builder's current one
            // rather than being merged into it.
            SqlCommandGenerator gen = new SqlCommandGenerator(implFactory, database);
            string string0 = gen.GenerateSelect(fetchSpec);
            parameters = gen.Parameters;
            builder.Append(string0);            
        }

        protected override void WriteSelect(IFetchSpecification fetchSpec, string[] columns)
        {                        
            // A select without joins; the main table stays unaliased unless WriteFrom adds p for a
            // whole-table cached entity map.
            WriteSelect(fetchSpec, columns, null);
        }

        protected virtual void WriteSelect(IFetchSpecification fetchSpec, string[] columns, FetchSpecificationJoin[] joins)  
        {

            // Joined source names are kept in the inherited joinTableNames field; the field is
            // left untouched when there are no joins.
            if (joins != null && joins.Length > 0)
            {
                joinTableNames = new string[joins.Length];
                for (int i = 0; i < joinTableNames.Length; i++)
                {
                    joinTableNames[i] = joins[i].Source;
                }
            }

            builder.Append("SELECT ");

            // Any fetch limit text has to sit between SELECT and the column list.
            WriteFetchLimit(fetchSpec);

            // A null or empty column list selects every column of the builder's table, prefixed
            // with the p alias when joins are present.
            if (columns == null || columns.Length == 0)
            {
                string[] cols = new string[table.Columns.Count];
                for (int i = 0; i < table.Columns.Count; i++)
                {

                    cols[i] = table.Columns[i].ColumnName;
                }
                WriteColumns(cols, (joins != null && joins.Length > 0) ? "p" : null);
            }
            else
            {
                bool first = true;
                foreach (string col in columns)
                {
                    if (!first) builder.Append(", ");
                    else first = false;
                    // Requested columns are bracketed but never alias-prefixed, even when joins
                    // are present.
                    builder.AppendFormat("[{0}]", EscapeIdentifier(col));
                }
            }


            WriteFrom(fetchSpec, joins);
            // The alias flag passed here must agree with WriteFrom, which adds the p alias
            // whenever joins exist.
            WriteWhere(fetchSpec,(joins != null && joins.Length > 0));
            if (fetchSpec.SortOrderings != null) WriteSortOrderings(fetchSpec);
        }

        /// <summary>
        /// Creats an SQL statement that returns record count of a select statement built
        /// </summary>
        /// <param Name="fetchSpec">FetchSpecification provides Database Qualifier</param>
        public override void WriteCount(IFetchSpecification fetchSpec)
        {
            builder.Append("SELECT ");
            // The limit text goes right after SELECT, ahead of COUNT(*). Joins and sort orderings
            // are not written, and WriteWhere is told not to use the alias.
            WriteFetchLimit(fetchSpec);
            builder.Append("COUNT(*) ");
            WriteFrom(fetchSpec, null);
            WriteWhere(fetchSpec, false);
        }

        /// <summary>
        /// Creates the 'pivot' sql 
        /// </summary>
        /// <param name="fetchSpec"></param>
        /// <param name="pivotColumn"></param>
        /// <param name="pivotValues"></param>
        /// <example>
        /// SELECT [ACTIVE], [INACTIVE]                              -- the dynamic columns we created earlier
        ///    FROM (SELECT Users.uid, status, Users.login_id        -- this is our original result set -
        ///        FROM Users ) AS SourceTable                        -- note that the original result set id
        ///        PIVOT                                              -- brought in as [uid]
        ///    (Count(Users.login_id) FOR status IN ([ACTIVE], [INACTIVE])) AS PivotTable
        ///    ORDER BY [uid]
        /// FOR Xml RAW, Elements
        /// </example>
        public override void WritePivot(IFetchSpecification fetchSpec, string pivotColumn, string[] pivotValues)
        {
            // The entity map and NOLOCK flag of the fetch spec are stored in the builder's fields
            // before any text is written, and the rest of the method reads the entity map from
            // that field.
            this.emap = fetchSpec.EntityMap;
            this.noLock = fetchSpec.NoLock;

            // PIVOT counts the single key column, so composite keys are rejected before anything
            // is appended.
            if (this.emap.PrimaryKeyColumns.Length != 1)
                throw new Exception("The pivot functionality only supports a table with a single primary key column ");

            // Each pivot value becomes an output column named after itself; the values {"ACTIVE",
            // "INACTIVE"} give [ACTIVE] AS [ACTIVE], [INACTIVE] AS [INACTIVE].
            builder.Append("SELECT ");
            for (int i = 0; i < pivotValues.Length; i++)
            {
                if (i > 0) builder.Append(", ");
                builder.AppendFormat("[{0}] AS [{0}]", EscapeIdentifier(pivotValues[i]));
            }
            builder.AppendLine();
            builder.Append("FROM (");
            // The inner query selects only the key and the pivot column. Both are qualified with
            // p. when joins are present, because WriteFrom then aliases the main table as p.
            builder.AppendFormat("SELECT {0}[{1}], {0}[{2}] ", 
                (fetchSpec.Joins != null && fetchSpec.Joins.Length > 0) ? "p." : "",
                this.emap.PrimaryKeyColumns[0], EscapeIdentifier(pivotColumn));
           WriteFrom(fetchSpec, fetchSpec.Joins);
            this.WriteWhere(fetchSpec, (fetchSpec.Joins != null && fetchSpec.Joins.Length > 0));
            // Closes the inner query and names it t, the derived table the PIVOT clause works on.
            builder.AppendLine(") t");
            builder.AppendFormat("PIVOT (COUNT({0}) FOR [{1}] IN (", fetchSpec.EntityMap.PrimaryKeyColumns[0], EscapeIdentifier(pivotColumn));
            for (int i = 0; i < pivotValues.Length; i++)
            {
                if (i > 0) builder.Append(", ");
                builder.AppendFormat("[{0}]", EscapeIdentifier(pivotValues[i]));
            }
            // The result comes back as one XML document with a Pivot root element and one row
            // element per output row.
            builder.Append(")) AS pvt FOR XML RAW, ROOT('Pivot')");
        }

        /// <summary>
        /// Creates the INSERT statement for a row and populates the parameters.
        /// </summary>
        /// <param name="em"></param>
        /// <param name="row"></param>
        /// <param name="columnList"></param>
        public override void WriteInsert(IEntityMap em, DataRow row, IList columnList)
        {
            builder.Append("INSERT INTO ");
            WriteTableName(em);
            builder.Append(" (");

            // Column names are taken in columnList order. WriteParameters and the parameter loop
            // below walk the same list, so names, placeholders and values stay aligned.
            string[] columns = new string[columnList.Count];
            for (int i = 0; i < columnList.Count; i++)
            {
                columns[i] = ((DataColumn)columnList[i]).ColumnName;
            }

            WriteColumns(columns, null);
            builder.Append(") VALUES (");
            WriteParameters(columnList);
            builder.Append(")");
            

            foreach(DataColumn dc in columnList)
            {
                // Each parameter is named through ConvertToParameterName on the column name and
                // carries the row's current value.
                string Name = ConvertToParameterName(dc.ColumnName);
                parameters.Add(implFactory.CreateParameter(dc, Name, row[dc]));
            }

            // Subscribers get the builder after the VALUES clause is complete, together with the
            // table name and the LastModifiedByUid of the factory's context, and may append to the
            // statement.
            if (PreInsertEvent != null) PreInsertEvent(builder, row.Table.TableName, ((IAMSSqlImplFactory)base.DBImplementationFactory).Context.LastModifiedByUid);
        }

        /// <summary>
        /// Creates the UPDATE statement for a row, matched on its original primary key values.
        /// </summary>
        /// <param Name="emap">The emap of the row being updated</param>
        /// <param Name="row">The data row to write out in SQL</param>
        /// <returns>False when there is nothing to update</returns>
        public override bool WriteUpdate(IEntityMap emap, DataRow row,bool forceUpdate)
        {
            builder.Append("UPDATE ");
            WriteTableName(emap);
            builder.Append(" SET");

            // When WriteAllColumnsAndParameters reports nothing to write, the method returns false
            // with "UPDATE <table> SET" already in the builder. No WHERE clause is written and no
            // event is raised.
            if (!WriteAllColumnsAndParameters("",", ", row, forceUpdate)) return false;   
            builder.Append(" WHERE ");
            // Matching uses the primary key of the row's own DataTable, not that of the entity
            // map.
            WritePSLockMatch(row.Table.PrimaryKey, row);

            // Raised only when an update statement was written, after the WHERE clause is already
            // in the builder.
            if (PreUpdateEvent != null) PreUpdateEvent(builder, row.Table.TableName, ((IAMSSqlImplFactory)base.DBImplementationFactory).Context.LastModifiedByUid);
            return true;

        }

        /// <summary>
        /// Creates the DELETE statement for a row, matched on its original primary key values.
        /// </summary>
        /// <param Name="emap">The emap of the row being deleted</param>
        /// <param Name="row">The Data row to compare for a match</param>
        public override void WriteDelete(IEntityMap emap, DataRow row)
        {
            builder.Append("DELETE FROM ");
            WriteTableName(emap);
            builder.Append(" WHERE ");
            // No event is raised for deletes.
            WritePSLockMatch(row.Table.PrimaryKey, row);
        }

        #region private helpers


        /// <summary>
        /// Writes one "column = parameter" test per key column, joined with AND, so a key of (A, B)
        /// gives A = &lt;A_ORIG parameter&gt; AND B = &lt;B_ORIG parameter&gt;. Values come from
        /// the Original row version, so a row whose key was edited in memory still matches the
        /// stored row.
        /// </summary>
        protected virtual void WritePSLockMatch(DataColumn[] pKey, DataRow row)
        {
            for (int i = 0; i < pKey.Length; i++)
            {
                DataColumn dc = pKey[i];
                string parmName = ConvertToParameterName(dc.ColumnName + "_ORIG");

                if (i > 0)
                    builder.Append(" AND ");

                WriteIdentifier(dc.ColumnName);
                builder.Append(" = ");
                builder.Append(parmName);
                parameters.Add(implFactory.CreateParameter(dc, parmName, row[dc, DataRowVersion.Original]));
            }
        }
                
        /// <summary>
        /// Writes FROM with the main table, then any UDF arguments or NOLOCK hint, the aliases and
        /// any JOIN clauses, and ends with a newline.
        /// </summary>
        protected virtual void WriteFrom(IFetchSpecification fetchSpec, FetchSpecificationJoin[] joins)
        {
            IEntityMap em = fetchSpec.EntityMap;
            builder.Append(" FROM ");

            WriteTableName(em);

            // A UDF view is called like a function, so eMapArgs must be non-null. The arguments
            // are written inline as SQL literals rather than as parameters, and NOLOCK is not
            // applied in this case.
            if (em.IsUDFView)
            {                
                if (fetchSpec.eMapArgs == null)
                    throw new ApplicationException("The " + fetchSpec.EntityMap.TableName + " is a UDF and needs parameters but none were passed");
                builder.Append('(');
                for (int i = 0; i < fetchSpec.eMapArgs.Length; i++)
                {
                    var parm = fetchSpec.eMapArgs[i];
                    string fVal;
                    // Null and Guid.Empty become NULL. A Guid is quoted, a DateTime is quoted in
                    // invariant yyyy-MM-ddTHH:mm:ss.fff form, and a NeoDate is quoted after
                    // invariant conversion. A string is quoted with its single quotes doubled, and
                    // anything else is written with ToString. Arguments {5, "O'Neil", null} give
                    // (5,'O''Neil',NULL).
                    if (parm == null)
                        fVal = "NULL";
                    else if (System.Guid.Empty.Equals(parm))
                        fVal = "NULL";
                    else if (parm is System.Guid)
                        fVal = "'" + parm.ToString() + "'";
                    else if (parm is System.DateTime || parm is NeoDate || parm is DateTime?)
                        fVal = "'" + (parm is System.DateTime
                            ? ((System.DateTime)parm).ToString("yyyy-MM-dd'T'HH:mm:ss.fff", CultureInfo.InvariantCulture)
                            : Convert.ToString(parm, CultureInfo.InvariantCulture)) + "'";
                    else if (parm is string || parm is String)
                    {
                        fVal = (String)parm;
                        fVal = Regex.Replace(fVal, "'", "''");
                        fVal = "'" + fVal + "'";
                    }
                    else
                        fVal = parm.ToString();
                    // An empty argument array still writes the parentheses, giving "()".
                    if (i > 0)
                        builder.Append(',');
                    builder.Append(fVal);
                }
                builder.Append(")");
            }
            else if (fetchSpec.NoLock)
                builder.Append(" (NOLOCK) ");

            // The p alias is needed for whole-table cached maps and for joins, because join
            // conditions and the column list refer to p.
            if (fetchSpec.EntityMap.IsCached == Neo.Framework.EntityMap.CacheType.WholeTable || (joins != null && joins.Length>0))
                builder.Append(" p ");

            if (joins != null && joins.Length > 0)
            {
                for (int i = 0; i < joins.Length; i++)
                {
                    FetchSpecificationJoin j = joins[i];
                    builder.AppendLine().AppendFormat("{0} JOIN ", j.LeftJoin ? "LEFT" : "INNER");
                    // A source beginning with '@' names a T-SQL variable and is written as is,
                    // without brackets or escaping; other sources are bracketed. Each joined table
                    // is aliased j plus its index: j0, j1 and so on.
                    if (j.Source[0] == '@')
                    {
                        builder.AppendFormat("{0} j{1} {2} ON ", j.Source, i, (fetchSpec.NoLock) ? "(NOLOCK)" : "");
                    }
                    else
                        builder.AppendFormat("[{0}] j{1} {2} ON ", EscapeIdentifier(j.Source), i, (fetchSpec.NoLock) ? "(NOLOCK)" : "");
                    if (j.JoinQualifier == null)
                    {
                        // Without an explicit qualifier, the join condition is derived from the
                        // relation between the joined entity map and the main one; a missing
                        // relation raises a DeveloperException.
                        RelationInfo ri = j.EntityMap.GetRelationInfo(em);
                        if (ri == null)
                            throw new DeveloperException("There was not join qualifier specified and the relationship cannot be found between " + em.TableName + " and " + j.EntityMap.TableName);
                        IEntityMap eMap;
                        string columnName;
                        j.EntityMap.GetForeignRelationInfo(ri, out eMap, out columnName);
                        // For example, a related column CustomerUid on the main table and a joined
                        // key Uid at index 0 give p.[CustomerUid] = j0.[Uid].
                        builder.AppendFormat(" p.[{0}] = j{1}.[{2}] ", EscapeIdentifier(columnName), i, EscapeIdentifier(j.EntityMap.PrimaryKeyColumn) );
                    }
                    else
                    {
                        // We need a Qualifier to work of the relationship between the tables.
                        WriteQualifier(j.JoinQualifier);
                    }      
                }
            }
            builder.AppendLine();
        }

        /// <summary>
        /// When useAlias is false, the inherited emapAlias is blanked while the qualifier is
        /// written, so column references stay unqualified. It is put back afterwards only if it
        /// held a non-empty value.
        /// </summary>
        protected virtual void WriteWhere(IFetchSpecification fetchSpec, bool useAlias)
        {
            string emapAliasBackup = string.Empty;

            if (fetchSpec.Qualifier != null)
            {
                if (!useAlias) // WriteQualifier should not use the alias!
                {
                    emapAliasBackup = this.emapAlias;
                    this.emapAlias = string.Empty;
                }

                builder.Append(" WHERE ");
                WriteQualifier(fetchSpec.Qualifier);
                // A qualifier that writes only "()" leaves " WHERE ()", which this removes.
                // Replace scans the whole builder, so such text anywhere earlier in the statement
                // goes as well.
                builder.Replace(" WHERE ()", null);

                if (emapAliasBackup != String.Empty)
                {
                    this.emapAlias = emapAliasBackup;
                }
            }
            // A newline is appended even when there is no qualifier.
            builder.AppendLine();
        }

        private static string EscapeIdentifier(string name)
        {
            // Doubles each closing bracket so the name can sit inside [ ]: "a]b" becomes "a]]b".
            // Null is returned as null.
            return name == null ? null : name.Replace("]", "]]");
        }

        #endregion

        public const string LastModifiedDate = "LastModifiedDate";
        public const string LastModifiedByUid = "LastModifiedByUid";


        /// <summary>
        /// The events are static, so a handler subscribed once receives inserts and updates from
        /// every builder instance.
        /// </summary>
        public static event PreInsertHandler PreInsertEvent;
        public static event PreUpdateHandler PreUpdateEvent;
        
    }
}
