/*
 * Wraps an ADO.NET DataRow so the debugger shows a one-line summary of table name, row state,
 * error flag and primary key values. Through the nested proxy it also shows one name/value entry
 * per column instead of the raw row internals.
 */
using System.Data;
using System.Diagnostics;

using Neo.Core;
using Neo.Core.Util;

namespace cyviRix.Framework.NeoWrapper {
	[DebuggerDisplay("{TableName,nq} {RowState,nq}{(HasErrors ? \" HasErrors\" : \"\"),nq} PrimaryKey={PrimaryKeyValuesString}"), DebuggerTypeProxy(typeof(PrmDataRowDebugView))]
	public class PrmDataRow {
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected DataRow row;

		public PrmDataRow(DataRow row) {
			this.row = row;
		}

		internal string TableName { get { return row.Table.TableName; } }

		internal DataRowState RowState { get { return row.RowState; } }

		internal bool HasErrors { get { return row.HasErrors; } }

		/// <summary>
		/// Gets the row's primary key values from DataRowUtilities and formats them with NeoTracing
		/// for the debugger summary.
		/// </summary>
		internal string PrimaryKeyValuesString {
			get { return NeoTracing.ConvertParametersToString(DataRowUtilities.GetPrimaryKeyValues(row), false, false); }
		}

		internal class PrmDataRowDebugView {
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			protected PrmDataRow dr;

			public PrmDataRowDebugView(PrmDataRow dr) {
				this.dr = dr;
			}

			[DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
			public NameValueDebugView[] Values {
				get {
					NameValueDebugView[] list = new NameValueDebugView[dr.row.Table.Columns.Count];
					int x = 0;
					foreach (DataColumn dc in dr.row.Table.Columns) {
						list[x++] = new NameValueDebugView(dc.ColumnName, dr.row[dc]);
					}
					return list;
				}
			}
		}
	}
}
