using System.Collections.Specialized;

namespace cyviRix.Framework.Reporting
{
	/// <summary>
	/// One query of a report: the text and type of the query, its parameters, and the name of the
	/// data source that its result set fills.
	/// </summary>
	public class ReportQueryInfo
	{
		public string ResultSetName { get; set; }
		public string QueryText { get; set; }
		public string QueryType { get; set; }
		public NameValueCollection QueryParameters { get; set; } = new NameValueCollection();
	}
}
