// Part of the stand-in for Microsoft.Reporting.WinForms (see ReportViewer.cs): the plain listing
// that LocalReport.Render writes in place of a laid-out report, as text, tab-separated text, a
// one-font PDF, or PNG pages.
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.Reporting.WinForms
{
    internal class ReportListing
    {
        private const int LinesPerPage = 60;
        private readonly List<string> lines = new List<string>();

        public ReportListing(string displayName)
        {
            lines.Add("Report: " + displayName);
        }

        public void AddParameter(string name, IEnumerable<string> values)
        {
            lines.Add("Parameter " + name + ": " + string.Join(", ", values.Select(v => v ?? "(null)")));
        }

        public void AddDataSource(string name, DataTable table)
        {
            lines.Add("Data source " + name + ": " + (table == null ? 0 : table.Rows.Count) + " rows");
            if (table == null)
                return;
            lines.Add(string.Join("\t", table.Columns.Cast<DataColumn>().Select(c => c.ColumnName)));
            foreach (DataRow row in table.Rows)
                if (row.RowState != DataRowState.Deleted)
                    lines.Add(string.Join("\t", row.ItemArray.Select(v => Convert.ToString(v))));
        }

        public string ToText()
        {
            return string.Join(Environment.NewLine, lines);
        }

        public string ToTabSeparated()
        {
            return string.Join("\r\n", lines);
        }

        private IEnumerable<List<string>> Pages()
        {
            for (int i = 0; i < lines.Count; i += LinesPerPage)
                yield return lines.Skip(i).Take(LinesPerPage).ToList();
        }

        /// <summary>A PDF of Letter pages in Helvetica, one line of the listing per text line.</summary>
        public byte[] ToPdf()
        {
            var pages = Pages().ToList();
            var objects = new List<string>
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [" + string.Join(" ", pages.Select((p, i) => (4 + 2 * i) + " 0 R")) + "] /Count " + pages.Count + " >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>"
            };
            for (int i = 0; i < pages.Count; i++)
            {
                var content = new StringBuilder("BT /F1 10 Tf 12 TL 40 760 Td\n");
                foreach (var line in pages[i])
                    content.Append("(" + Regex.Replace(line.Replace("\t", "    "), @"[\\()]", @"\$0") + ") '\n");
                content.Append("ET");
                // Pages are always Letter size, 612 by 792 points, with 60 lines each in 10-point
                // Helvetica; the real PDF renderer uses the page size and layout of the report
                // definition.
                objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Resources << /Font << /F1 3 0 R >> >> /Contents " + (5 + 2 * i) + " 0 R >>");
                objects.Add("<< /Length " + Latin1.GetByteCount(content.ToString()) + " >>\nstream\n" + content + "\nendstream");
            }

            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Count; i++)
            {
                offsets.Add(Latin1.GetByteCount(pdf.ToString()));
                pdf.Append((i + 1) + " 0 obj\n" + objects[i] + "\nendobj\n");
            }
            int xref = Latin1.GetByteCount(pdf.ToString());
            pdf.Append("xref\n0 " + (objects.Count + 1) + "\n0000000000 65535 f \n");
            foreach (int offset in offsets)
                pdf.Append(offset.ToString("D10") + " 00000 n \n");
            pdf.Append("trailer\n<< /Size " + (objects.Count + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
            return Latin1.GetBytes(pdf.ToString());
        }

        /// <summary>One PNG a page, Letter size at the PrintDpiX/PrintDpiY of the device info (96 by default).</summary>
        public IEnumerable<byte[]> ToPngPages(string deviceInfo)
        {
            // Only PrintDpiX and PrintDpiY are read from the device info; the real Image renderer
            // also honours settings such as PageWidth, PageHeight and OutputFormat.
            int dpiX = DeviceInfoValue(deviceInfo, "PrintDpiX"), dpiY = DeviceInfoValue(deviceInfo, "PrintDpiY");
            foreach (var page in Pages())
            {
                using (var bitmap = new Bitmap((int)(8.5 * dpiX), 11 * dpiY))
                using (var graphics = Graphics.FromImage(bitmap))
                using (var font = new Font(FontFamily.GenericMonospace, 9))
                using (var stream = new MemoryStream())
                {
                    bitmap.SetResolution(dpiX, dpiY);
                    graphics.Clear(Color.White);
                    graphics.DrawString(string.Join("\n", page), font, Brushes.Black, dpiX / 2f, dpiY / 2f);
                    bitmap.Save(stream, ImageFormat.Png);
                    yield return stream.ToArray();
                }
            }
        }

        private static int DeviceInfoValue(string deviceInfo, string name)
        {
            var match = Regex.Match(deviceInfo ?? "", "<" + name + ">(\\d+)</" + name + ">");
            return match.Success ? int.Parse(match.Groups[1].Value) : 96;
        }

        private static readonly Encoding Latin1 = Encoding.GetEncoding(1252);
    }
}
