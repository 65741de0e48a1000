/*
 * Builds an exception whose message carries a per-table, per-row, per-column summary of a
 * DataSet's constraint errors, which the DataSet otherwise keeps only on its rows. The text is
 * produced by a static helper before the base constructor runs, and any failure while producing it
 * is written into the text rather than escaping the constructor.
 */
using System;
using System.Data;
using System.Runtime.Serialization;
using System.Text;

namespace cyviRix.Framework.Exceptions
{
	[ Serializable ]
	public class ConstraintExceptionDetail : System.ApplicationException
	{
		public ConstraintExceptionDetail()
			: base("Developer: The method or operation is not implemented.")
		{
		}

		public ConstraintExceptionDetail(string message)
			: base(message)
		{
		}

		public ConstraintExceptionDetail(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		public ConstraintExceptionDetail(DataSet dataSet, string message, Exception innerException)
			: this(dataSet, null, message, innerException)
		{
		}

		/// <summary>
		/// Message and detail are joined with a newline; a null initial flag, as passed by the
		/// three-argument constructor, leaves out the initial-state part.
		/// </summary>
		public ConstraintExceptionDetail(DataSet dataSet, bool? initialEnforceConstraints, string message, Exception innerException)
			: base(message + "\n" + BuildConstraintErrorString(dataSet, initialEnforceConstraints), innerException)
		{
		}

		private static string BuildConstraintErrorString(DataSet ds, bool? initialEnforceConstraints)
		{
			var sb = new StringBuilder();

			try
			{
				foreach (DataTable dt in ds.Tables)
				{
					if (dt.HasErrors)
					{
						sb.AppendFormat("Constraint Exception {0}: ", dt.TableName);
						int i = 0;
						foreach (DataRow dr in dt.GetErrors())
						{
							if (dr.HasErrors)
							{
								// The index counts only the rows reported in error, not their
								// position in the table; e.g. two bad rows print Row 0 and Row 1,
								// each followed by its first column value, or an empty string when
								// the row has no columns.
								sb.AppendFormat(" Row {0} {1}: ", i++, dr.ItemArray.Length > 0 ? dr[0].ToString() : string.Empty);
								foreach (DataColumn dc in dr.GetColumnsInError())
									sb.AppendFormat(" Col {0} {1}", dc.ColumnName, dr.GetColumnError(dc));
							}
						}
					}
				}
				if (initialEnforceConstraints != null)
					sb.AppendFormat(" initial DataSet.EnforceConstraints = {0}", initialEnforceConstraints);

				sb.AppendFormat(" DataSet.EnforceConstraints = {0}", ds.EnforceConstraints);
			}
			#region unhandled exception

			catch (Exception ex)
			{
				sb.AppendFormat("\nException trying to build ConstraintExceptionDetail: {0}\n", ex.Message);
			}

			#endregion

			return sb.ToString();
		}

		protected ConstraintExceptionDetail( SerializationInfo info, StreamingContext context ) : base( info, context ) {}
	}
}
