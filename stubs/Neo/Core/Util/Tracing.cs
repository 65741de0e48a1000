// Stands in for the Neo ORM (Neo.Core.Util tracing helpers), which no package registry serves.
// Written from the calls that src makes; Neo.Core.NeoTracing is the base of src's Util/PrmTracing.cs.
// Output goes through System.Diagnostics.TraceSource: switch it on with a <source name="..."> in app.config.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Neo.Core
{
	public class NeoTracing
	{
		internal static readonly NeoTracing Default = new NeoTracing("Neo");

		readonly TraceSource source;

		public NeoTracing(string name)
		{
			source = new TraceSource(name, SourceLevels.Off);
		}

		public bool IsTraceEnabled(TraceEventType type)
		{
			return source.Switch.ShouldTrace(type);
		}

		public bool IsTraceErrorEnabled { get { return IsTraceEnabled(TraceEventType.Error); } }
		public bool IsTraceInformationEnabled { get { return IsTraceEnabled(TraceEventType.Information); } }
		public bool IsTraceVerboseEnabled { get { return IsTraceEnabled(TraceEventType.Verbose); } }

		public void TraceInformation(string message)
		{
			if (IsTraceInformationEnabled)
				source.TraceEvent(TraceEventType.Information, 0, message);
		}

		public void TraceInformation(string format, params object[] args)
		{
			if (IsTraceInformationEnabled)
				source.TraceEvent(TraceEventType.Information, 0, SafeFormat(format, args));
		}

		public virtual void TraceVerbose(string format, params object[] args)
		{
			if (IsTraceVerboseEnabled)
				source.TraceEvent(TraceEventType.Verbose, 0, SafeFormat(format, args));
		}

		public virtual void TraceError(string format, params object[] args)
		{
			if (IsTraceErrorEnabled)
				source.TraceEvent(TraceEventType.Error, 0, SafeFormat(format, args));
		}

		public virtual void TraceError(Exception ex, string format, params object[] args)
		{
			if (IsTraceErrorEnabled)
				source.TraceEvent(TraceEventType.Error, 0, SafeFormat(format, args) + Environment.NewLine + ex);
		}

		static string SafeFormat(string format, object[] args)
		{
			if (args == null || args.Length == 0)
				return format;
			try
			{
				return string.Format(CultureInfo.InvariantCulture, format, args);
			}
			catch (FormatException)
			{
				return format + " " + string.Join(", ", args.Select(a => Convert.ToString(a, CultureInfo.InvariantCulture)));
			}
		}

		/// <summary>The values as text. namedPairs: the array alternates names and values ("@a", 1, "@b", "x")
		/// and is written "@a=1, @b=x". sqlLiterals: text is quoted, nulls are NULL (as in an EXEC line).</summary>
		public static string ConvertParametersToString(object parameters, bool namedPairs = false, bool sqlLiterals = false)
		{
			object[] values = parameters as object[];
			if (values == null)
				return FormatValue(parameters, sqlLiterals);
			StringBuilder sb = new StringBuilder();
			if (namedPairs)
			{
				for (int i = 0; i < values.Length; i += 2)
				{
					if (sb.Length > 0) sb.Append(", ");
					sb.Append(values[i]);
					if (i + 1 < values.Length)
						sb.Append('=').Append(FormatValue(values[i + 1], sqlLiterals));
				}
			}
			else
			{
				for (int i = 0; i < values.Length; i++)
				{
					if (i > 0) sb.Append(", ");
					sb.Append(FormatValue(values[i], sqlLiterals));
				}
			}
			return sb.ToString();
		}

		internal static string FormatValue(object v, bool sqlLiterals)
		{
			if (v == null || v == DBNull.Value || (v is NeoDate && !((NeoDate)v).HasValue))
				return sqlLiterals ? "NULL" : "null";
			if (v is object[])
				return "[" + ConvertParametersToString(v, false, sqlLiterals) + "]";
			if (v is DateTime)
				v = ((DateTime)v).ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture);
			else if (v is NeoDate)
				v = ((NeoDate)v).DateTime.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture);
			else if (v is bool && sqlLiterals)
				return (bool)v ? "1" : "0";
			string s = Convert.ToString(v, CultureInfo.InvariantCulture);
			if (sqlLiterals && !Neo.Core.Util.ObjectHelper.IsNumber(v))
				return "'" + s.Replace("'", "''") + "'";
			return s;
		}
	}

	/// <summary>Times an operation and traces the time of each sample and the total on Dispose.</summary>
	public class PerformanceTrace : IDisposable
	{
		readonly NeoTracing trace;
		readonly string name;
		readonly Stopwatch watch = Stopwatch.StartNew();
		long last;

		public PerformanceTrace(string name)
			: this(NeoTracing.Default, name)
		{
		}

		public PerformanceTrace(NeoTracing trace, string name)
		{
			this.trace = trace ?? NeoTracing.Default;
			this.name = name;
		}

		public void AddSample(string sampleName)
		{
			long now = watch.ElapsedMilliseconds;
			if (trace.IsTraceInformationEnabled)
				trace.TraceInformation("{0}: {1} {2} ms", name, sampleName, now - last);
			last = now;
		}

		public virtual void Dispose()
		{
			if (!watch.IsRunning)
				return;
			watch.Stop();
			if (trace.IsTraceInformationEnabled)
				trace.TraceInformation("{0}: {1} ms", name, watch.ElapsedMilliseconds);
		}
	}
}

namespace Neo.Core.Util
{
	public static class DataSetTracing
	{
		public enum CommandFormat
		{
			/// <summary>The command text, then its parameters.</summary>
			FullCommand,
			/// <summary>The command text with the parameter values put in place of their names.</summary>
			Expanded
		}

		public static string CommandToString(IDbCommand command, CommandFormat format)
		{
			return CommandToString(command.CommandText, command.CommandType, command.Parameters.Cast<IDataParameter>(), format);
		}

		public static string CommandToString(IDataStoreCommand command, CommandFormat format)
		{
			return CommandToString(command.CommandText, command.CommandType, command.Parameters, format);
		}

		static string CommandToString(string text, CommandType type, IEnumerable<IDataParameter> parameters, CommandFormat format)
		{
			List<IDataParameter> ps = (parameters ?? Enumerable.Empty<IDataParameter>()).ToList();
			if (type == CommandType.StoredProcedure)
				return "EXEC " + text + " " + ObjectHelper.ConvertParametersToString(ps, true);
			if (format == CommandFormat.Expanded)
			{
				// longest names first, so that @p1 does not replace part of @p10
				foreach (IDataParameter p in ps.OrderByDescending(p => (p.ParameterName ?? "").Length))
				{
					string name = (p.ParameterName ?? "").StartsWith("@") ? p.ParameterName : "@" + p.ParameterName;
					text = text.Replace(name, NeoTracing.FormatValue(p.Value, true));
				}
				return text;
			}
			return ps.Count == 0 ? text : text + Environment.NewLine + ObjectHelper.ConvertParametersToString(ps, true);
		}

		public static string PrimaryKeyToString(object[] pkValues)
		{
			return NeoTracing.ConvertParametersToString(pkValues);
		}

		/// <summary>Table, key, state and (all or changed) values of an entity object.</summary>
		public static string OutputEntityObject(IEntityObject eo, bool changedColumnsOnly)
		{
			if (eo == null)
				return "null";
			DataRow row = eo.Row;
			StringBuilder sb = new StringBuilder();
			sb.Append(row.Table.TableName).Append('(').Append(PrimaryKeyToString(eo.PrimaryKeyValues)).Append(") ").Append(row.RowState);
			if (row.RowState == DataRowState.Deleted || row.RowState == DataRowState.Detached)
				return sb.ToString();
			foreach (DataColumn dc in row.Table.Columns)
			{
				object current = row[dc];
				bool changed = row.RowState == DataRowState.Modified && row.HasVersion(DataRowVersion.Original)
					&& !ObjectHelper.CompareObjects(current, row[dc, DataRowVersion.Original]);
				if (changedColumnsOnly && !changed && row.RowState != DataRowState.Added)
					continue;
				sb.Append(' ').Append(dc.ColumnName).Append('=').Append(NeoTracing.FormatValue(current, true));
				if (changed)
					sb.Append(" (was ").Append(NeoTracing.FormatValue(row[dc, DataRowVersion.Original], true)).Append(')');
			}
			return sb.ToString();
		}

		/// <summary>The rows of a context, one a line: all of them, or only the changed ones.</summary>
		public static string OutputObjectContext(ObjectContext context, bool changedColumnsOnly, bool changedRowsOnly)
		{
			if (context == null)
				return "null";
			if (context.IsDisposed)
				return "(disposed)";
			StringBuilder sb = new StringBuilder();
			foreach (DataTable table in context.DataSet.Tables)
			{
				foreach (DataRow row in table.Rows)
				{
					if (changedRowsOnly && row.RowState == DataRowState.Unchanged)
						continue;
					sb.AppendLine(OutputEntityObject(context.GetObjectForRow(row), changedColumnsOnly));
				}
			}
			return sb.ToString();
		}
	}

	/// <summary>Times the open, execute and read steps of a database command.</summary>
	public class PerformanceCommandTrace : PerformanceTrace
	{
		readonly IDbCommand command;

		public PerformanceCommandTrace(NeoTracing trace, string name, IDbCommand command)
			: base(trace, name + " " + (command == null ? "" : DataSetTracing.CommandToString(command, DataSetTracing.CommandFormat.Expanded)))
		{
			this.command = command;
		}

		public void Open() { AddSample("Open"); }
		public void Execute() { AddSample("Execute"); }
		public void Read() { AddSample("Read"); }
	}

	/// <summary>A name and value, for debugger views.</summary>
	[DebuggerDisplay("{Value}", Name = "{Name}")]
	public class NameValueDebugView
	{
		public NameValueDebugView(string name, object value)
		{
			Name = name;
			Value = value;
		}

		public string Name { get; }
		public object Value { get; }
	}
}
