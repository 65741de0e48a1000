// Stand-in for Microsoft.Reporting.WinForms (the ReportViewer control and its LocalReport), a
// Windows-only renderer that no registry serves. It keeps the members that the framework calls:
// the main and named sub-report definitions, the <ReportParameters> of an RDL and the values that
// SetParameters gives, the data sources by name, and SubreportProcessing raised for each
// <Subreport> of the main definition. It lays nothing out: Render writes a plain listing of the
// parameters and data sources it was given (see ReportListing).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;

namespace Microsoft.Reporting.WinForms
{
    public delegate void SubreportProcessingEventHandler(object sender, SubreportProcessingEventArgs e);
    public delegate void DrillthroughEventHandler(object sender, DrillthroughEventArgs e);
    public delegate void HyperlinkEventHandler(object sender, HyperlinkEventArgs e);
    public delegate void ReportErrorEventHandler(object sender, ReportErrorEventArgs e);
    public delegate void ExportEventHandler(object sender, ReportExportEventArgs e);

    public enum ParameterDataType { String, Boolean, DateTime, Integer, Float }

    public class ReportParameterInfo
    {
        public string Name { get; internal set; }
        public ParameterDataType DataType { get; internal set; }
        public bool Nullable { get; internal set; }
        public bool AllowBlank { get; internal set; }
        public IList<string> Values { get; internal set; } = new List<string>();
    }

    public class ReportParameterInfoCollection : ReadOnlyCollection<ReportParameterInfo>
    {
        internal ReportParameterInfoCollection(IList<ReportParameterInfo> list) : base(list) { }
    }

    public class ReportParameter
    {
        public ReportParameter(string name, string value)
        {
            Name = name;
            Values.Add(value);
        }

        public string Name { get; set; }
        public StringCollection Values { get; } = new StringCollection();
    }

    public class ReportDataSource
    {
        public ReportDataSource(string name, DataTable dataSourceValue)
        {
            Name = name;
            Value = dataSourceValue;
        }

        public string Name { get; set; }
        public object Value { get; set; }
    }

    public class ReportDataSourceCollection : Collection<ReportDataSource>
    {
    }

    public class Warning
    {
        public string Message { get; internal set; }
    }

    public class RenderingExtension
    {
        public string Name { get; internal set; }
        public string LocalizedName { get; internal set; }
    }

    public class SubreportProcessingEventArgs : EventArgs
    {
        public string ReportPath { get; internal set; }
        public ReportParameterInfoCollection Parameters { get; internal set; }
        public ReportDataSourceCollection DataSources { get; } = new ReportDataSourceCollection();
    }

    public class DrillthroughEventArgs : CancelEventArgs
    {
        public string ReportPath { get; internal set; }
        public Report Report { get; internal set; }
    }

    public class HyperlinkEventArgs : CancelEventArgs
    {
        public string Hyperlink { get; internal set; }
    }

    public class ReportErrorEventArgs : EventArgs
    {
        public Exception Exception { get; internal set; }
        public bool Handled { get; set; }
    }

    public class ReportExportEventArgs : CancelEventArgs
    {
        public RenderingExtension Extension { get; internal set; }
        public string DeviceInfo { get; internal set; }
    }

    public abstract class Report
    {
        public string DisplayName { get; set; }
    }

    public class LocalReport : Report, IDisposable
    {
        private XDocument definition;
        private readonly Dictionary<string, XDocument> subreportDefinitions = new Dictionary<string, XDocument>();
        private readonly Dictionary<string, ReportParameter> parameterValues = new Dictionary<string, ReportParameter>();

        public event SubreportProcessingEventHandler SubreportProcessing;

        public bool EnableHyperlinks { get; set; }
        public bool EnableExternalImages { get; set; }
        public ReportDataSourceCollection DataSources { get; } = new ReportDataSourceCollection();
        public IList<ReportParameter> OriginalParametersToDrillthrough { get; } = new List<ReportParameter>();

        public void LoadReportDefinition(TextReader report)
        {
            definition = XDocument.Load(report);
            parameterValues.Clear();
        }

        public void LoadSubreportDefinition(string reportName, TextReader report)
        {
            subreportDefinitions[reportName] = XDocument.Load(report);
        }

        public ReportParameterInfoCollection GetParameters()
        {
            return ReadParameters(definition, name => parameterValues.TryGetValue(name, out var p) ? p.Values.Cast<string>().ToList() : null);
        }

        public void SetParameters(IEnumerable<ReportParameter> parameters)
        {
            var known = GetParameters().Select(p => p.Name).ToList();
            foreach (var parameter in parameters)
            {
                if (!known.Contains(parameter.Name))
                    throw new ArgumentException("The report has no parameter named " + parameter.Name);
                parameterValues[parameter.Name] = parameter;
            }
        }

        /// <summary>
        /// Empty in this stub; the real LocalReport.Refresh processes the report again, while here
        /// processing happens only inside Render.
        /// </summary>
        public void Refresh()
        {
        }

        public byte[] Render(string format, string deviceInfo, out string mimeType, out string encoding, out string fileNameExtension, out string[] streams, out Warning[] warnings)
        {
            var listing = Process();
            streams = new string[0];
            // Warnings and streams always come back empty here, where the real renderer returns
            // the ones it produces.
            warnings = new Warning[0];
            encoding = "utf-8";
            switch ((format ?? "").ToUpperInvariant())
            {
                case "PDF":
                    mimeType = "application/pdf";
                    fileNameExtension = "pdf";
                    return listing.ToPdf();
                // Excel gives UTF-8 tab-separated text under an xls name and type, not the binary
                // workbook of the real Excel renderer.
                case "EXCEL":
                    mimeType = "application/vnd.ms-excel";
                    fileNameExtension = "xls";
                    return Encoding.UTF8.GetBytes(listing.ToTabSeparated());
                // Only the first page is returned, always as PNG; the real Image renderer writes
                // TIFF unless the device info's OutputFormat names another image type.
                case "IMAGE":
                    mimeType = "image/png";
                    fileNameExtension = "png";
                    return listing.ToPngPages(deviceInfo).First();
                // Any other format, null included, falls back to plain text here; the real control
                // throws for a format it has no renderer for.
                default:
                    mimeType = "text/plain";
                    fileNameExtension = "txt";
                    return Encoding.UTF8.GetBytes(listing.ToText());
            }
        }

        public void Render(string format, string deviceInfo, Func<string, string, Encoding, string, bool, Stream> createStream, out Warning[] warnings)
        {
            var listing = Process();
            warnings = new Warning[0];
            // Every format other than PDF gives PNG pages in this stub, whatever the format asks
            // for.
            var pages = string.Equals(format, "PDF", StringComparison.OrdinalIgnoreCase)
                ? new[] { listing.ToPdf() }
                : listing.ToPngPages(deviceInfo);
            int page = 0;
            foreach (var bytes in pages)
            {
                var stream = createStream(DisplayName + "_" + (++page), format == "PDF" ? "pdf" : "png", Encoding.UTF8, format == "PDF" ? "application/pdf" : "image/png", true);
                stream.Write(bytes, 0, bytes.Length);
            }
        }

        public void Dispose()
        {
            DataSources.Clear();
        }

        /// <summary>
        /// Raises SubreportProcessing for each sub-report of the main definition, and gathers what
        /// the report was given into a listing.
        /// </summary>
        private ReportListing Process()
        {
            if (definition == null)
                throw new InvalidOperationException("A report definition has not been loaded.");
            var listing = new ReportListing(DisplayName);
            foreach (var parameter in GetParameters())
                listing.AddParameter(parameter.Name, parameter.Values);
            foreach (var dataSource in DataSources)
                listing.AddDataSource(dataSource.Name, dataSource.Value as DataTable);

            foreach (var subreport in Elements(definition, "Subreport"))
            {
                string reportName = (string)Elements(subreport, "ReportName").FirstOrDefault();
                if (reportName == null || !subreportDefinitions.TryGetValue(reportName, out var subDefinition))
                    throw new InvalidOperationException("The subreport " + reportName + " has not been loaded.");
                var args = new SubreportProcessingEventArgs
                {
                    ReportPath = reportName,
                    Parameters = ReadParameters(subDefinition, name => SubreportParameterValue(subreport, name))
                };
                // Raised once per Subreport element at each render; the real control raises it for
                // each instance of a subreport as it processes the report.
                SubreportProcessing?.Invoke(this, args);
                foreach (var dataSource in args.DataSources)
                    listing.AddDataSource(reportName + "/" + dataSource.Name, dataSource.Value as DataTable);
            }
            return listing;
        }

        /// <summary>
        /// The value that a &lt;Subreport&gt; passes to one parameter: a literal, or the value of a
        /// parameter of the main report (=Parameters!Name.Value).
        /// </summary>
        private List<string> SubreportParameterValue(XElement subreport, string name)
        {
            var parameter = Elements(subreport, "Parameter").FirstOrDefault(p => (string)p.Attribute("Name") == name);
            string value = parameter == null ? null : (string)Elements(parameter, "Value").FirstOrDefault();
            if (value == null)
                return null;
            const string prefix = "=Parameters!";
            if (value.StartsWith(prefix) && value.EndsWith(".Value"))
            {
                string mainName = value.Substring(prefix.Length, value.Length - prefix.Length - ".Value".Length);
                return GetParameters().FirstOrDefault(p => p.Name == mainName)?.Values.ToList();
            }
            return new List<string> { value };
        }

        private static ReportParameterInfoCollection ReadParameters(XDocument rdl, Func<string, List<string>> valueOf)
        {
            var list = new List<ReportParameterInfo>();
            if (rdl != null)
            {
                foreach (var element in Elements(rdl, "ReportParameter"))
                {
                    string name = (string)element.Attribute("Name");
                    Enum.TryParse((string)Elements(element, "DataType").FirstOrDefault(), out ParameterDataType dataType);
                    list.Add(new ReportParameterInfo
                    {
                        Name = name,
                        DataType = dataType,
                        Nullable = (bool?)Elements(element, "Nullable").FirstOrDefault() ?? false,
                        AllowBlank = (bool?)Elements(element, "AllowBlank").FirstOrDefault() ?? false,
                        Values = valueOf(name) ?? Elements(element, "DefaultValue").SelectMany(d => Elements(d, "Value")).Select(v => (string)v).ToList()
                    });
                }
            }
            return new ReportParameterInfoCollection(list);
        }

        private static IEnumerable<XElement> Elements(XContainer container, string localName)
        {
            return container.Descendants().Where(e => e.Name.LocalName == localName);
        }
    }

    /// <summary>
    /// Not a WinForms control here, unlike the real ReportViewer, which is a UserControl; nothing
    /// in this stub raises its four events.
    /// </summary>
    public class ReportViewer : IDisposable
    {
        public event DrillthroughEventHandler Drillthrough;
        public event HyperlinkEventHandler Hyperlink;
        public event ReportErrorEventHandler ReportError;
        public event ExportEventHandler ReportExport;

        public LocalReport LocalReport { get; } = new LocalReport();
        public Cursor Cursor { get; set; }
        public bool IsDisposed { get; private set; }

        /// <summary>Renders the local report with the given extension into the file.</summary>
        public void ExportDialog(RenderingExtension extension, string deviceInfo, string fileName)
        {
            File.WriteAllBytes(fileName, LocalReport.Render(extension.Name, deviceInfo, out _, out _, out _, out _, out _));
        }

        public void Dispose()
        {
            LocalReport.Dispose();
            IsDisposed = true;
        }
    }
}
