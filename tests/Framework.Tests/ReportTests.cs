/*
 * Drives PrmLocalReportPrinter through a fake IReportDefinitionProvider that serves a report
 * definition with two parameters, one data set and one subreport. The main data set comes from
 * GetXmlReportData, which records each request, while the subreport's rows come from a table
 * placed in the main provider's ObjectContext. Export must produce PDF bytes that show the
 * parameter values, the fetched row and the subreport row. Printing must fetch the same data
 * before it fails at the printer.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Drawing.Printing;
using System.Text;
using cyviRix.Framework.Context;
using cyviRix.Framework.Interfaces;
using cyviRix.Framework.Reporting;
using Neo.Core;
using Xunit;

namespace Framework.Tests
{
    public class ReportTests
    {
        /// <summary>
        /// Patient is required and Title may be null. The subreport receives its NotePatient
        /// parameter from the Patient value.
        /// </summary>
        private const string Rdl =
            "<Report xmlns='http://schemas.microsoft.com/sqlserver/reporting/2008/01/reportdefinition'>" +
            "<ReportParameters>" +
            "<ReportParameter Name='Patient'><DataType>String</DataType></ReportParameter>" +
            "<ReportParameter Name='Title'><DataType>String</DataType><Nullable>true</Nullable></ReportParameter>" +
            "</ReportParameters>" +
            "<DataSets><DataSet Name='Visits'/></DataSets>" +
            "<Body><ReportItems><Subreport Name='Notes'><ReportName>Notes</ReportName>" +
            "<Parameters><Parameter Name='NotePatient'><Value>=Parameters!Patient.Value</Value></Parameter></Parameters>" +
            "</Subreport></ReportItems></Body></Report>";

        /// <summary>
        /// The subreport declares only NotePatient, the parameter the main report passes to it.
        /// </summary>
        private const string SubRdl =
            "<Report><ReportParameters><ReportParameter Name='NotePatient'><DataType>String</DataType></ReportParameter></ReportParameters></Report>";

        private class Provider : IReportDefinitionProvider
        {
            public string Name { get; set; }
            public string Rdl { get; set; }
            public string ReportParameters { get; set; }
            public int Modifier { get; set; }
            public Dictionary<string, IReportDefinitionProvider> SubReports { get; set; } = new Dictionary<string, IReportDefinitionProvider>();
            public IEnumerable<ReportQueryInfo> ReportQueryInfos { get; set; }
            public ObjectContext Context { get; set; }
            public bool UseBusinessObject { get; set; }
            public ReportSize ReportSize { get; set; }
            public List<string> Requests { get; } = new List<string>();
            public DataTable Served { get; private set; }

            /// <summary>
            /// Records "result set for patient" so a test can count the fetches. It returns one
            /// Visits row whose Reason includes the patient value, with Barcode left empty.
            /// </summary>
            public DataSet GetXmlReportData(IContext serverContext, NameValueCollection parameters, string resultSetName)
            {
                Requests.Add(resultSetName + " for " + parameters["Patient"]);
                var data = new DataSet();
                var table = data.Tables.Add("Visits");
                table.Columns.Add("Reason");
                table.Columns.Add("BarcodeValue");
                table.Columns.Add("Barcode", typeof(byte[]));
                table.Rows.Add("Checkup of " + parameters["Patient"], "V-42");
                Served = table;
                return data;
            }

            public bool GetReportLogic() { return false; }
            /// <summary>
            /// Subreports are looked up by the path the definition's ReportName gives, here Notes;
            /// an unknown path throws KeyNotFoundException.
            /// </summary>
            public IReportDefinitionProvider GetReportDefinitionProvider(string reportPath) { return SubReports[reportPath]; }
        }

        private static Provider MakeProvider()
        {
            // The context has no data store. Its NoteTable row is what the subreport query, named
            // NoteTable, is expected to show.
            var context = new ObjectContext((IDataStore)null);
            context.DataSet.Tables.Add("NoteTable").Columns.Add("Text");
            context.DataSet.Tables["NoteTable"].Rows.Add("Allergic to nuts");
            var notes = new Provider
            {
                Name = "Notes", Rdl = SubRdl, UseBusinessObject = true,
                ReportQueryInfos = new[] { new ReportQueryInfo { ResultSetName = "NoteData", QueryText = "NoteTable" } }
            };
            // The Visits result set has no query text, and the assertions expect it to be fetched
            // through GetXmlReportData.
            return new Provider
            {
                Name = "Visit report", Rdl = Rdl, Modifier = (int)PrmLocalReportPrinter.ModifierTypes.Xml, Context = context,
                ReportQueryInfos = new[] { new ReportQueryInfo { ResultSetName = "Visits" } },
                SubReports = { { "Notes", notes } }
            };
        }

        [Fact]
        public void ExportFillsParametersDataAndSubReportFromTheProvider()
        {
            var provider = MakeProvider();
            using (var printer = new PrmLocalReportPrinter(false))
            {
                printer.Initialize(provider);
                var bytes = printer.ExportReportBytes(new DBContext("localhost", "PRM"), new NameValueCollection { { "Patient", "Ann" } }, "PDF");

                // Code page 1252 maps each byte to one character, so the PDF's text can be
                // searched as a string.
                string pdf = Encoding.GetEncoding(1252).GetString(bytes);
                Assert.StartsWith("%PDF", pdf);
                Assert.Contains("Parameter Patient: Ann", pdf);
                // Title got no value and is nullable, so it prints as (null), with the parentheses
                // backslash-escaped as PDF strings write them.
                Assert.Contains(@"Parameter Title: \(null\)", pdf);
                Assert.Contains("Checkup of Ann", pdf);
                Assert.Contains("Notes/NoteData: 1 rows", pdf);
                Assert.Contains("Allergic to nuts", pdf);
                // The subreport's data does not go through GetXmlReportData, so exactly one
                // request is recorded.
                Assert.Equal(new[] { "Visits for Ann" }, provider.Requests);
            }
        }

        [Fact]
        public void PrintFetchesTheDataThenStopsAtThePrinter()
        {
            var provider = MakeProvider();
            using (var printer = new PrmLocalReportPrinter(false))
            {
                printer.Initialize(provider);
                // A default PrinterSettings is passed. Printing ends in InvalidPrinterException,
                // yet the data request is already recorded.
                var settings = new ReportPrintSettings { PrinterSettings = new PrinterSettings() };
                Assert.Throws<InvalidPrinterException>(() =>
                    printer.PrintReport(null, new DBContext("localhost", "PRM"), new NameValueCollection { { "Patient", "Ann" } }, settings));
                Assert.Equal(new[] { "Visits for Ann" }, provider.Requests);
            }
        }
    }
}
