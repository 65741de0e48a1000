/*
 * Checks that ExportFileWithUniqueName never overwrites an existing file. It adds a counter in
 * parentheses to the base name, and it does not double an extension the name already carries. The
 * test also checks FileNameHelper's slash replacement and the guard against an empty extension,
 * and it deletes its fresh temp folder afterwards.
 */
using System;
using System.IO;
using System.Linq;
using cyviRix.Framework.Util;
using Xunit;

namespace Framework.Tests
{
    public class ExportTests
    {
        [Fact]
        public void ExportGivesEachFileAFreeName()
        {
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            try
            {
                File.WriteAllText(Path.Combine(dir, "report.pdf"), "old");
                var export = new ExportFileWithUniqueName();
                export.SaveFileContent(new byte[] { 1 }, dir, "report", ".pdf");
                // "report.pdf" with ".pdf" becomes "report (3).pdf", not "report.pdf.pdf", because
                // (2) was taken by the first save.
                export.SaveFileContent(new byte[] { 2 }, dir, "report.pdf", ".pdf");
                Assert.Equal(new[] { "report (2).pdf", "report (3).pdf", "report.pdf" },
                             Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n));
                Assert.Equal(new byte[] { 2 }, File.ReadAllBytes(Path.Combine(dir, "report (3).pdf")));
                Assert.Equal("a_b.txt", FileNameHelper.CreateFileName("a/b", "txt"));
                // An empty extension raises ArgumentNullException.
                Assert.Throws<ArgumentNullException>(() => export.SaveFileContent(new byte[0], dir, "x", ""));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
