using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using cyviRix.Framework.Interfaces;
using Neo.Core;

namespace cyviRix.FrameworkBO.Util
{
	/// <summary>
	/// Runs the stored procedure of a user-defined report (ReportsGetData) with the report's
	/// parameters. An error comes back as a first table named ERROR holding its message, as the
	/// report printer expects.
	/// </summary>
	public class DatabaseGetReportData
	{
		public DataSet GetData(IDBContext dbContext, Guid reportUid, int timeout, string[] spParameters, NameValueCollection prmParameters)
		{
			try
			{
				using (ObjectContext context = dbContext.GetObjectContext("DatabaseGetReportData::GetData", false))
				{
					// The stored procedure parameters come as name, value pairs, after the report's uid.
					var parameters = new List<object> { "@ReportUid", reportUid };
					parameters.AddRange(spParameters);
					return context.DbDataStore.FetchDataSet("ReportsGetData", parameters.ToArray());
				}
			}
			catch (Exception ex)
			{
				var error = new DataSet();
				error.Tables.Add("ERROR").Columns.Add("Message");
				error.Tables[0].Rows.Add(ex.Message);
				return error;
			}
		}
	}
}
