using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using cyviRix.Framework.Reporting;
using Neo.Core;

namespace cyviRix.Framework.Interfaces
{
    /// <summary>
    /// Supplies a report: its definition (RDL), sub-reports, queries and the data context to run them in.
    /// </summary>
    public interface IReportDefinitionProvider
    {
        string Name { get; }
        string Rdl { get; }
        string ReportParameters { get; }
        int Modifier { get; }
        Dictionary<string, IReportDefinitionProvider> SubReports { get; }
        IEnumerable<ReportQueryInfo> ReportQueryInfos { get; }
        ObjectContext Context { get; }
        bool UseBusinessObject { get; }
        ReportSize ReportSize { get; }
        DataSet GetXmlReportData(IContext serverContext, NameValueCollection parameters, string resultSetName);
        bool GetReportLogic();
        IReportDefinitionProvider GetReportDefinitionProvider(string reportPath);
    }
}
