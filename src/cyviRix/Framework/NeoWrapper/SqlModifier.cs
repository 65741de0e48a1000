/*
 * Rewrites generated INSERT and UPDATE SQL held in a StringBuilder before PSSqlCommandBuilder uses
 * it, through handlers the static constructor attaches to its pre-insert and pre-update events. If
 * the table has a LastModifiedByUid column and the user id is non-empty, the @LastModifiedByUid
 * placeholder becomes a quoted Guid literal. The @LastModifiedDate placeholder becomes
 * GetUTCDate(), so the database supplies the time. AddToInsert and AddToUpdate splice an extra
 * column and quoted value into the statement text.
 */
using System;
using System.Text;

namespace cyviRix.Framework.NeoWrapper
{
	public abstract class SqlModifier
	{
		public const string LastModifiedDate = "LastModifiedDate";
		public const string LastModifiedByUid = "LastModifiedByUid";
		public readonly static Guid GuidEmpty = new Guid("D7123B3B-E558-430c-9C8A-35286E51FA02");

		public static void ModifyInsertSql(StringBuilder builder, string table, Guid lastModifiedBy)
		{
			// Replace for LastModifiedByUid with inline Guid
			if (NeoUtil.IsColumnInTable(LastModifiedByUid, table) && lastModifiedBy != Guid.Empty)
			{
				// A Guid.Empty user leaves the @LastModifiedByUid parameter in place instead of
				// inlining it.
				UpdateLastModifiedByUidToInsert(builder, lastModifiedBy);
			}

			// Datetime is calculated in the database
			if (NeoUtil.IsColumnInTable(LastModifiedDate, table))
			{
				UpdateLastModifiedDate(builder);
			}
		}

		public static void ModifyUpdateSql(StringBuilder builder, string table, Guid lastModifiedBy)
		{
			// Replace for LastModifiedByUid with inline Guid
			if (NeoUtil.IsColumnInTable(LastModifiedByUid, table) && lastModifiedBy != Guid.Empty)
			{
				UpdateLastModifiedByUidToUpdate(builder, lastModifiedBy);
			}

			// Datetime is calculated in the database
			if (NeoUtil.IsColumnInTable(LastModifiedDate, table))
			{
				UpdateLastModifiedDate(builder);
			}
		}

		public static void UpdateLastModifiedByUidToInsert(StringBuilder builder, Guid guid)
		{
			string well = "'" + guid.ToString() + "'";
			builder.Replace("@LastModifiedByUid", well);
		}

		public static void AddToInsert(StringBuilder builder, string col, string val)
		{
			string insertComplete = builder.ToString();

			// column found
			int lastIndex = insertComplete.IndexOf(')');
			// The first ')' closes the column list; for "INSERT INTO T (A) VALUES ('x')" this
			// gives "(A,B)" and then "VALUES ('x','v')" for col "B" and val "v". If no ')' is
			// found past position 1, nothing changes.
			if (lastIndex > 1)
			{
				// get column into place in column list
				builder.Insert(lastIndex, ",");
				builder.Insert(lastIndex + 1, col);

				// get value into place in value list
				lastIndex = lastIndex + col.Length + 7;
				insertComplete = builder.ToString();
				lastIndex = insertComplete.IndexOf(')', lastIndex);
				string wellInsertRow = ",'" + EscapeSqlLiteral(val) + "'";
				builder.Insert(lastIndex, wellInsertRow);
			}
		}

		public static void AddToUpdate(StringBuilder builder, string col, string val)
		{
			string updateComplete = builder.ToString();

			// column found
			int lastIndex = updateComplete.IndexOf(" WHERE ");
			// The assignment is placed before the first " WHERE ", and an UPDATE without that text
			// is left unchanged.
			if (lastIndex > 1)
			{
				// get column into place in update list
				string wellInsertRow = ", " + col + " = '" + EscapeSqlLiteral(val) + "'";
				builder.Insert(lastIndex, wellInsertRow);
			}
		}

		private static string EscapeSqlLiteral(string val)
		{
			// A null value becomes an empty literal, and each quote is doubled, so O'Brien becomes
			// O''Brien.
			return (val ?? String.Empty).Replace("'", "''");
		}

		public static void UpdateLastModifiedByUidToUpdate(StringBuilder builder, Guid guid)
		{
			string well = "'" + guid.ToString() + "'";
			builder.Replace("@LastModifiedByUid", well);
		}

		public static void UpdateLastModifiedDate(StringBuilder builder)
		{
			builder.Replace("@LastModifiedDate", "GetUTCDate()");
		}

		/// <summary>
		/// Runs once, before first use of the type, so both events get exactly one handler each.
		/// </summary>
		static SqlModifier()
		{
			PSSqlCommandBuilder.PreInsertEvent += new PreInsertHandler(ModifyInsertSql);
			PSSqlCommandBuilder.PreUpdateEvent += new PreUpdateHandler(ModifyUpdateSql);

		}

		/// <summary>
		/// Calling this does nothing itself, but touching a static member forces the static
		/// constructor to run and subscribe the handlers.
		/// </summary>
		public static void Init()
		{
		}
	}
}
