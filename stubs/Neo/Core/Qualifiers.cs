// Stands in for the Neo ORM (Neo.Core qualifiers and predicates), which no package registry serves.
// Written from the calls that src makes: Qualifier.Format parses the forms the callers write, the
// SQL writers in src walk the result with an IQualifierVisitor, and ObjectContext evaluates it
// against rows in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Neo.Core.Qualifiers;
using Neo.Core.Util;

namespace Neo.Core
{
	/// <summary>A condition on the rows of an entity.</summary>
	[Serializable]
	public abstract class Qualifier
	{
		/// <summary>Parses a qualifier. Accepted forms (keywords in any case):
		/// <c>Col = {0}</c>, <c>Col != 'text'</c> (also &lt;&gt;, &lt;, &lt;=, &gt;, &gt;=, LIKE, =* for case-insensitive equals,
		/// &amp;= for a bit mask, IN {0} or IN (1, 2)), values as {n} placeholders, 'quoted' or "quoted" text, numbers,
		/// NULL, TRUE, FALSE; <c>Table.Col = Alias.Col</c> (a path on the left, a join on the right; names may be in [brackets]);
		/// <c>Func(a.b, {0}) = {1}</c>; <c>Relation IN (qualifier)</c>; AND, OR and parentheses.</summary>
		public static Qualifier Format(string format, params object[] parameters)
		{
			return new QualifierParser(format, parameters ?? new object[0]).Parse();
		}

		public abstract object AcceptVisitor(IQualifierVisitor visitor);

		/// <summary>True when the row meets the condition. Throws NotSupportedException for conditions
		/// only a database can answer (relations, functions, sub-queries, joins).</summary>
		public abstract bool EvaluateWithRow(DataRow row);

		internal static object ColumnValue(DataRow row, string property)
		{
			string column = property;
			if (!row.Table.Columns.Contains(column))
			{
				IEntityMap emap = ObjectContext.EntityMapFactory.GetMap(row.Table.TableName, false);
				column = emap == null ? null : emap.GetColumnForAttribute(property, false);
				if (column == null || !row.Table.Columns.Contains(column))
					throw new NotSupportedException("The table " + row.Table.TableName + " has no column " + property);
			}
			DataRowVersion version = row.RowState == DataRowState.Deleted ? DataRowVersion.Original : DataRowVersion.Default;
			return row[column, version];
		}
	}
}

namespace Neo.Core.Qualifiers
{
	public interface IQualifierVisitor
	{
		object VisitAndQualifier(AndQualifier q);
		object VisitOrQualifier(OrQualifier q);
		object VisitColumnQualifier(ColumnQualifier q);
		object VisitPathQualifier(PathQualifier q);
		object VisitPropertyQualifier(PropertyQualifier q);
		object VisitFunctionQualifier(FunctionQualifier q);
		object VisitInSubQueryQualifier(InSubQueryQualifier q);
	}

	[Serializable]
	public abstract class ClauseQualifier : Qualifier
	{
		protected ClauseQualifier(params Qualifier[] qualifiers)
		{
			Qualifiers = qualifiers;
		}

		public Qualifier[] Qualifiers { get; }

		protected string Join(string op)
		{
			return "(" + string.Join(" " + op + " ", Qualifiers.Select(q => q.ToString())) + ")";
		}
	}

	[Serializable]
	public class AndQualifier : ClauseQualifier
	{
		public AndQualifier(params Qualifier[] qualifiers) : base(qualifiers) { }

		public override object AcceptVisitor(IQualifierVisitor visitor) { return visitor.VisitAndQualifier(this); }

		public override bool EvaluateWithRow(DataRow row) { return Qualifiers.All(q => q.EvaluateWithRow(row)); }

		public override string ToString() { return Join("AND"); }
	}

	[Serializable]
	public class OrQualifier : ClauseQualifier
	{
		public OrQualifier(params Qualifier[] qualifiers) : base(qualifiers) { }

		public override object AcceptVisitor(IQualifierVisitor visitor) { return visitor.VisitOrQualifier(this); }

		public override bool EvaluateWithRow(DataRow row) { return Qualifiers.Any(q => q.EvaluateWithRow(row)); }

		public override string ToString() { return Join("OR"); }
	}

	/// <summary>A condition on a property (attribute) of the entity.</summary>
	[Serializable]
	public class PropertyQualifier : Qualifier
	{
		public PropertyQualifier(string property, IPredicate predicate)
		{
			Property = property;
			Predicate = predicate;
		}

		public string Property { get; }
		public IPredicate Predicate { get; }
		public bool HandledTableAlias { get; set; }

		public override object AcceptVisitor(IQualifierVisitor visitor) { return visitor.VisitPropertyQualifier(this); }

		public override bool EvaluateWithRow(DataRow row)
		{
			return ((Predicate)Predicate).IsTrueForValue(ColumnValue(row, Property));
		}

		public override string ToString() { return Property + " " + Predicate; }
	}

	/// <summary>A condition on a database column.</summary>
	[Serializable]
	public class ColumnQualifier : Qualifier
	{
		public ColumnQualifier(string column, Type columnType, IPredicate predicate)
		{
			Column = column;
			ColumnType = columnType;
			Predicate = predicate;
		}

		public string Column { get; }
		public Type ColumnType { get; }
		public IPredicate Predicate { get; }
		public bool HandledAlias { get; set; }

		public override object AcceptVisitor(IQualifierVisitor visitor) { return visitor.VisitColumnQualifier(this); }

		public override bool EvaluateWithRow(DataRow row)
		{
			return ((Predicate)Predicate).IsTrueForValue(ColumnValue(row, Column));
		}

		public override string ToString() { return Column + " " + Predicate; }
	}

	/// <summary>A condition reached through a path: a table or alias, a relation, or the elements of an XML column.</summary>
	[Serializable]
	public class PathQualifier : Qualifier
	{
		public enum PathQualifierTypes
		{
			Path,
			TableContains
		}

		public PathQualifier(string path, Qualifier qualifier)
			: this(path, qualifier, PathQualifierTypes.Path)
		{
		}

		public PathQualifier(string path, Qualifier qualifier, PathQualifierTypes type)
		{
			Path = path;
			PathElements = path.Split('.');
			Qualifier = qualifier;
			PathQualifierType = type;
		}

		public string Path { get; }
		public string[] PathElements { get; }
		public Qualifier Qualifier { get; }
		public PathQualifierTypes PathQualifierType { get; }
		public bool IsTableContains { get { return PathQualifierType == PathQualifierTypes.TableContains; } }

		public override object AcceptVisitor(IQualifierVisitor visitor) { return visitor.VisitPathQualifier(this); }

		/// <summary>In memory only a path that names the row's own table can be answered.</summary>
		public override bool EvaluateWithRow(DataRow row)
		{
			if (PathElements.Length == 1 && string.Equals(PathElements[0], row.Table.TableName, StringComparison.OrdinalIgnoreCase))
				return Qualifier.EvaluateWithRow(row);
			throw new NotSupportedException("The path " + Path + " can only be evaluated by the database");
		}

		public override string ToString() { return Path + "." + Qualifier; }
	}

	/// <summary>A condition on the result of a database function.</summary>
	[Serializable]
	public class FunctionQualifier : Qualifier
	{
		public FunctionQualifier(string functionName, object[] parameters, IPredicate predicate)
		{
			FunctionName = functionName;
			Parameters = parameters;
			Predicate = predicate;
		}

		public string FunctionName { get; }
		/// <summary>Each is a value, or a string[] path of a column.</summary>
		public object[] Parameters { get; }
		public IPredicate Predicate { get; }

		public override object AcceptVisitor(IQualifierVisitor visitor) { return visitor.VisitFunctionQualifier(this); }

		public override bool EvaluateWithRow(DataRow row)
		{
			throw new NotSupportedException("The function " + FunctionName + " can only be evaluated by the database");
		}

		public override string ToString()
		{
			return FunctionName + "(" + string.Join(", ", Parameters.Select(p => p is string[] ? string.Join(".", (string[])p) : Neo.Core.Qualifiers.Predicate.Format(p))) + ") " + Predicate;
		}
	}

	/// <summary>The key of the entity is among the rows of a relation that meet a qualifier.</summary>
	[Serializable]
	public class InSubQueryQualifier : Qualifier
	{
		public InSubQueryQualifier(string relationName, Qualifier qualifier)
		{
			RelationName = relationName;
			Qualifier = qualifier;
		}

		public string RelationName { get; }
		public Qualifier Qualifier { get; }

		public override object AcceptVisitor(IQualifierVisitor visitor) { return visitor.VisitInSubQueryQualifier(this); }

		public override bool EvaluateWithRow(DataRow row)
		{
			throw new NotSupportedException("The sub-query on " + RelationName + " can only be evaluated by the database");
		}

		public override string ToString() { return RelationName + " IN (" + Qualifier + ")"; }
	}

	/// <summary>Turns property qualifiers into column qualifiers with the column and type from the entity map.</summary>
	public class QualifierConverter
	{
		readonly IEntityMap emap;

		public QualifierConverter(IEntityMap emap)
		{
			this.emap = emap;
		}

		public ColumnQualifier ConvertToColumnQualifier(PropertyQualifier q)
		{
			string column = q.Property;
			Type type = null;
			if (emap != null)
			{
				if (!emap.HasColumn(column))
					column = emap.GetColumnForAttribute(q.Property, false) ?? q.Property;
				type = emap.HasColumn(column) ? emap.GetPropertyType(column) : null;
			}
			return new ColumnQualifier(column, type, q.Predicate) { HandledAlias = q.HandledTableAlias };
		}
	}

	public interface IPredicate
	{
		object Value { get; }
	}

	[Serializable]
	public abstract class Predicate : IPredicate
	{
		protected Predicate(object value)
		{
			Value = value;
		}

		public object Value { get; }

		public abstract bool IsTrueForValue(object value);

		protected abstract string Operator { get; }

		public override string ToString() { return Operator + " " + Format(Value); }

		internal static bool IsNull(object v)
		{
			return v == null || v == DBNull.Value || (v is NeoDate && !((NeoDate)v).HasValue);
		}

		internal static string Format(object v)
		{
			if (IsNull(v))
				return "NULL";
			if (v is string)
				return "'" + ((string)v).Replace("'", "''") + "'";
			if (v is object[])
				return "(" + string.Join(", ", ((object[])v).Select(Format)) + ")";
			return Convert.ToString(v, CultureInfo.InvariantCulture);
		}
	}

	[Serializable]
	public class EqualsPredicate : Predicate
	{
		public EqualsPredicate(object value) : base(value) { }
		protected override string Operator { get { return "="; } }
		public override bool IsTrueForValue(object value) { return ObjectHelper.CompareValues(value, Value) == 0; }
	}

	[Serializable]
	public class NotEqualPredicate : Predicate
	{
		public NotEqualPredicate(object value) : base(value) { }
		protected override string Operator { get { return "!="; } }
		public override bool IsTrueForValue(object value) { return ObjectHelper.CompareValues(value, Value) != 0; }
	}

	[Serializable]
	public class LessThanPredicate : Predicate
	{
		public LessThanPredicate(object value) : base(value) { }
		protected override string Operator { get { return "<"; } }
		public override bool IsTrueForValue(object value) { return !IsNull(value) && ObjectHelper.CompareValues(value, Value) < 0; }
	}

	[Serializable]
	public class LessOrEqualPredicate : Predicate
	{
		public LessOrEqualPredicate(object value) : base(value) { }
		protected override string Operator { get { return "<="; } }
		public override bool IsTrueForValue(object value) { return !IsNull(value) && ObjectHelper.CompareValues(value, Value) <= 0; }
	}

	[Serializable]
	public class GreaterThanPredicate : Predicate
	{
		public GreaterThanPredicate(object value) : base(value) { }
		protected override string Operator { get { return ">"; } }
		public override bool IsTrueForValue(object value) { return !IsNull(value) && ObjectHelper.CompareValues(value, Value) > 0; }
	}

	[Serializable]
	public class GreaterOrEqualPredicate : Predicate
	{
		public GreaterOrEqualPredicate(object value) : base(value) { }
		protected override string Operator { get { return ">="; } }
		public override bool IsTrueForValue(object value) { return !IsNull(value) && ObjectHelper.CompareValues(value, Value) >= 0; }
	}

	/// <summary>SQL LIKE: % for any text, _ for one character; case-insensitive as SQL Server's default collation.</summary>
	[Serializable]
	public class LikePredicate : Predicate
	{
		public LikePredicate(object value) : base(value) { }
		protected override string Operator { get { return "LIKE"; } }

		public override bool IsTrueForValue(object value)
		{
			if (IsNull(value) || IsNull(Value))
				return false;
			string pattern = "^" + Regex.Escape(Value.ToString()).Replace("%", ".*").Replace("_", ".") + "$";
			return Regex.IsMatch(value.ToString(), pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
		}
	}

	[Serializable]
	public class CaseInsensitiveEqualsPredicate : Predicate
	{
		public CaseInsensitiveEqualsPredicate(object value) : base(value) { }
		protected override string Operator { get { return "=*"; } }

		public override bool IsTrueForValue(object value)
		{
			if (IsNull(value) || IsNull(Value))
				return IsNull(value) && IsNull(Value);
			return string.Equals(value.ToString(), Value.ToString(), StringComparison.OrdinalIgnoreCase);
		}
	}

	[Serializable]
	public class InPredicate : Predicate
	{
		public InPredicate(object[] values) : base(values) { }
		protected override string Operator { get { return "IN"; } }

		public override bool IsTrueForValue(object value)
		{
			return ((object[])Value).Any(v => ObjectHelper.CompareValues(value, v) == 0);
		}
	}

	/// <summary>value &amp; mask = mask.</summary>
	[Serializable]
	public class BitMaskEqualPredicate : Predicate
	{
		public BitMaskEqualPredicate(object mask) : base(mask) { }
		protected override string Operator { get { return "&="; } }

		public override bool IsTrueForValue(object value)
		{
			if (IsNull(value))
				return false;
			long mask = Convert.ToInt64(Value, CultureInfo.InvariantCulture);
			return (Convert.ToInt64(value, CultureInfo.InvariantCulture) & mask) == mask;
		}
	}

	/// <summary>Equal to a column of another table (a join): TableName.Property.</summary>
	[Serializable]
	public class JoinPredicate : Predicate
	{
		public JoinPredicate(string tableName, string property) : base(tableName + "." + property)
		{
			TableName = tableName;
			Property = property;
		}

		public string TableName { get; }
		public string Property { get; }
		protected override string Operator { get { return "="; } }

		public override bool IsTrueForValue(object value)
		{
			throw new NotSupportedException("A join on " + TableName + "." + Property + " can only be evaluated by the database");
		}

		public override string ToString() { return "= " + TableName + "." + Property; }
	}

	/// <summary>Equal to the key column of a table in the query.</summary>
	[Serializable]
	public class TableContainsPredicate : Predicate
	{
		public TableContainsPredicate(string tableName, string columnName) : base(tableName + "." + columnName)
		{
			TableName = tableName;
			ColumnName = columnName;
		}

		public string TableName { get; }
		public string ColumnName { get; }
		protected override string Operator { get { return "="; } }

		public override bool IsTrueForValue(object value)
		{
			throw new NotSupportedException("TableContains can only be evaluated by the database");
		}

		public override string ToString() { return "= " + TableName + "." + ColumnName; }
	}

	/// <summary>Recursive-descent parser of the qualifier format.</summary>
	internal class QualifierParser
	{
		enum Kind { Name, Text, Number, Placeholder, Op, LParen, RParen, Comma, Dot, End }

		struct Token
		{
			public Kind Kind;
			public string Text;
			public override string ToString() { return Text; }
		}

		readonly string format;
		readonly object[] parameters;
		readonly List<Token> tokens = new List<Token>();
		int pos;

		public QualifierParser(string format, object[] parameters)
		{
			this.format = format;
			this.parameters = parameters;
			Tokenize();
		}

		Exception Error(string message)
		{
			return new NeoException("Cannot parse qualifier \"" + format + "\": " + message);
		}

		void Tokenize()
		{
			string s = format;
			int i = 0;
			while (i < s.Length)
			{
				char c = s[i];
				if (char.IsWhiteSpace(c)) { i++; continue; }
				int start = i;
				if (c == '[')
				{
					int end = s.IndexOf(']', i);
					while (end >= 0 && end + 1 < s.Length && s[end + 1] == ']')
						end = s.IndexOf(']', end + 2);
					if (end < 0) throw Error("unclosed [");
					Add(Kind.Name, s.Substring(i + 1, end - i - 1).Replace("]]", "]"));
					i = end + 1;
				}
				else if (c == '\'' || c == '"')
				{
					StringBuilder sb = new StringBuilder();
					i++;
					while (true)
					{
						if (i >= s.Length) throw Error("unclosed text");
						if (s[i] == c)
						{
							if (i + 1 < s.Length && s[i + 1] == c) { sb.Append(c); i += 2; continue; }
							i++;
							break;
						}
						sb.Append(s[i++]);
					}
					Add(Kind.Text, sb.ToString());
				}
				else if (c == '{')
				{
					int end = s.IndexOf('}', i);
					if (end < 0) throw Error("unclosed {");
					Add(Kind.Placeholder, s.Substring(i + 1, end - i - 1).Trim());
					i = end + 1;
				}
				else if (char.IsDigit(c) || (c == '-' && i + 1 < s.Length && char.IsDigit(s[i + 1]) && PreviousIsOperator()))
				{
					i++;
					while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) i++;
					Add(Kind.Number, s.Substring(start, i - start));
				}
				else if (char.IsLetter(c) || c == '_' || c == '@' || c == '#')
				{
					while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '@' || s[i] == '#' || s[i] == '$')) i++;
					Add(Kind.Name, s.Substring(start, i - start));
				}
				else if (c == '(') { Add(Kind.LParen, "("); i++; }
				else if (c == ')') { Add(Kind.RParen, ")"); i++; }
				else if (c == ',') { Add(Kind.Comma, ","); i++; }
				else if (c == '.') { Add(Kind.Dot, "."); i++; }
				else
				{
					string[] ops = { "!=", "<>", "<=", ">=", "=*", "&=", "==", "&&", "||", "=", "<", ">" };
					string op = ops.FirstOrDefault(o => string.CompareOrdinal(s, i, o, 0, o.Length) == 0);
					if (op == null) throw Error("unexpected '" + c + "'");
					Add(Kind.Op, op);
					i += op.Length;
				}
			}
			Add(Kind.End, "");
		}

		bool PreviousIsOperator()
		{
			return tokens.Count == 0 || tokens[tokens.Count - 1].Kind == Kind.Op || tokens[tokens.Count - 1].Kind == Kind.LParen
				|| tokens[tokens.Count - 1].Kind == Kind.Comma;
		}

		void Add(Kind kind, string text)
		{
			tokens.Add(new Token { Kind = kind, Text = text });
		}

		Token Peek(int ahead = 0) { return tokens[Math.Min(pos + ahead, tokens.Count - 1)]; }
		Token Next() { return tokens[pos++]; }

		bool IsKeyword(Token t, string word)
		{
			return t.Kind == Kind.Name && string.Equals(t.Text, word, StringComparison.OrdinalIgnoreCase);
		}

		void Expect(Kind kind)
		{
			Token t = Next();
			if (t.Kind != kind) throw Error("expected " + kind + " but found '" + t.Text + "'");
		}

		public Qualifier Parse()
		{
			Qualifier q = ParseOr();
			if (Peek().Kind != Kind.End) throw Error("unexpected '" + Peek().Text + "'");
			return q;
		}

		Qualifier ParseOr()
		{
			List<Qualifier> list = new List<Qualifier> { ParseAnd() };
			while (IsKeyword(Peek(), "OR") || (Peek().Kind == Kind.Op && Peek().Text == "||"))
			{
				Next();
				list.Add(ParseAnd());
			}
			return list.Count == 1 ? list[0] : new OrQualifier(list.ToArray());
		}

		Qualifier ParseAnd()
		{
			List<Qualifier> list = new List<Qualifier> { ParseFactor() };
			while (IsKeyword(Peek(), "AND") || (Peek().Kind == Kind.Op && Peek().Text == "&&"))
			{
				Next();
				list.Add(ParseFactor());
			}
			return list.Count == 1 ? list[0] : new AndQualifier(list.ToArray());
		}

		Qualifier ParseFactor()
		{
			if (Peek().Kind == Kind.LParen)
			{
				Next();
				Qualifier q = ParseOr();
				Expect(Kind.RParen);
				return q;
			}
			return ParseComparison();
		}

		List<string> ParsePath()
		{
			List<string> path = new List<string>();
			Token t = Next();
			if (t.Kind != Kind.Name) throw Error("expected a name but found '" + t.Text + "'");
			path.Add(t.Text);
			while (Peek().Kind == Kind.Dot)
			{
				Next();
				t = Next();
				if (t.Kind != Kind.Name) throw Error("expected a name after '.'");
				path.Add(t.Text);
			}
			return path;
		}

		Qualifier ParseComparison()
		{
			// a function: Name(args) op value
			if (Peek().Kind == Kind.Name && Peek(1).Kind == Kind.LParen)
			{
				string name = Next().Text;
				Next();
				List<object> args = new List<object>();
				if (Peek().Kind != Kind.RParen)
				{
					do
					{
						if (Peek().Kind == Kind.Name && !IsValueKeyword(Peek()))
							args.Add(ParsePath().ToArray());
						else
							args.Add(ParseValue());
					} while (Peek().Kind == Kind.Comma && Next().Kind == Kind.Comma);
				}
				Expect(Kind.RParen);
				return new FunctionQualifier(name, args.ToArray(), ParsePredicate());
			}

			List<string> lhs = ParsePath();

			// Relation IN (qualifier)
			if (IsKeyword(Peek(), "IN") && Peek(1).Kind == Kind.LParen && Peek(2).Kind == Kind.Name && !IsValueKeyword(Peek(2))
				&& lhs.Count == 1)
			{
				Next();
				Next();
				Qualifier sub = ParseOr();
				Expect(Kind.RParen);
				return new InSubQueryQualifier(lhs[0], sub);
			}

			IPredicate predicate = ParsePredicate();
			Qualifier q = new PropertyQualifier(lhs[lhs.Count - 1], predicate);
			if (lhs.Count > 1)
				q = new PathQualifier(string.Join(".", lhs.Take(lhs.Count - 1)), q);
			return q;
		}

		IPredicate ParsePredicate()
		{
			Token op = Next();
			string o;
			if (op.Kind == Kind.Op)
				o = op.Text;
			else if (IsKeyword(op, "LIKE") || IsKeyword(op, "IN"))
				o = op.Text.ToUpperInvariant();
			else
				throw Error("expected an operator but found '" + op.Text + "'");

			if (o == "IN")
			{
				object v;
				if (Peek().Kind == Kind.LParen)
				{
					Next();
					List<object> values = new List<object>();
					if (Peek().Kind != Kind.RParen)
					{
						do { values.Add(ParseValue()); } while (Peek().Kind == Kind.Comma && Next().Kind == Kind.Comma);
					}
					Expect(Kind.RParen);
					v = values.ToArray();
				}
				else
					v = ParseValue();
				IEnumerable e = v as IEnumerable;
				if (v is string || e == null)
					return new InPredicate(new[] { v });
				return new InPredicate(e.Cast<object>().ToArray());
			}

			// the right side is a column of another table: a join
			if (Peek().Kind == Kind.Name && !IsValueKeyword(Peek()) && Peek(1).Kind == Kind.Dot && (o == "=" || o == "=="))
			{
				List<string> path = ParsePath();
				return new JoinPredicate(string.Join(".", path.Take(path.Count - 1)), path[path.Count - 1]);
			}

			object value = ParseValue();
			switch (o)
			{
				case "=":
				case "==": return new EqualsPredicate(value);
				case "!=":
				case "<>": return new NotEqualPredicate(value);
				case "<": return new LessThanPredicate(value);
				case "<=": return new LessOrEqualPredicate(value);
				case ">": return new GreaterThanPredicate(value);
				case ">=": return new GreaterOrEqualPredicate(value);
				case "LIKE": return new LikePredicate(value);
				case "=*": return new CaseInsensitiveEqualsPredicate(value);
				case "&=": return new BitMaskEqualPredicate(value);
			}
			throw Error("unknown operator " + o);
		}

		bool IsValueKeyword(Token t)
		{
			return IsKeyword(t, "NULL") || IsKeyword(t, "TRUE") || IsKeyword(t, "FALSE");
		}

		object ParseValue()
		{
			Token t = Next();
			switch (t.Kind)
			{
				case Kind.Placeholder:
					int index;
					if (!int.TryParse(t.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out index) || index < 0 || index >= parameters.Length)
						throw Error("no parameter for {" + t.Text + "}");
					return parameters[index];
				case Kind.Text:
					return t.Text;
				case Kind.Number:
					if (t.Text.Contains("."))
						return decimal.Parse(t.Text, CultureInfo.InvariantCulture);
					long l = long.Parse(t.Text, CultureInfo.InvariantCulture);
					return l >= int.MinValue && l <= int.MaxValue ? (object)(int)l : l;
				case Kind.Name:
					if (IsKeyword(t, "NULL")) return null;
					if (IsKeyword(t, "TRUE")) return true;
					if (IsKeyword(t, "FALSE")) return false;
					break;
			}
			throw Error("expected a value but found '" + t.Text + "'");
		}
	}
}
