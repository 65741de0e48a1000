/*
 * Exercises the utility classes against real files, images, trace output, processes and crypto,
 * each test working in a fresh temp folder from TempDir. Several tests change shared state: an
 * environment variable, a private static field or a key container. Where the test restores it, it
 * does so in finally or by setting the container to drop its key.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Threading;
using System.Xml;
using cyviRix.Framework.Util;
using cyviRix.Framework.Util.RsaSignatureDescriptions;
using cyviRix.Framework.Xml;
using Neo.Core;
using Xunit;

namespace Framework.Tests
{
    public class UtilTests
    {
        /// <summary>
        /// A GUID in the folder name keeps each call's files apart, so tests never read one
        /// another's output.
        /// </summary>
        private static string TempDir()
        {
            var dir = Path.Combine(Path.GetTempPath(), "UtilTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Builds a solid red PNG of the given size as bytes, for tests that need a real image to
        /// decode.
        /// </summary>
        private static byte[] Png(int width, int height)
        {
            using (var bmp = new Bitmap(width, height))
            using (var g = Graphics.FromImage(bmp))
            using (var ms = new MemoryStream())
            {
                g.Clear(Color.Red);
                bmp.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }

        // J3
        [Fact]
        public void ThumbnailAndJpegShrinkOfAnImage()
        {
            float zoom;
            using (var image = Image.FromStream(new MemoryStream(Png(200, 100))))
            using (var thumb = ThumbnailGenerator.CreateThumbnail(image, out zoom))
            {
                // A 200 x 100 image is scaled by 0.48 to 96 x 48, keeping its 2:1 shape.
                Assert.Equal(new Size(96, 48), thumb.Size);
                Assert.Equal(0.48f, zoom, 3);
            }

            // The 850 x 1110 source is larger than the limit checked below, so the compressor must
            // shrink it.
            var jpeg = new JPEGCompression().Compress(Png(850, 1110));
            using (var shrunk = new Bitmap(new MemoryStream(jpeg)))
            {
                Assert.True(ImageFormat.Jpeg.Equals(shrunk.RawFormat));
                // Height is the binding side: 1098 / 1110 ≈ 0.989, and 850 × 0.989 ≈ 841, which is
                // under 844; scaling by the width would leave the height too tall.
                Assert.Equal(new Size(841, 1098), shrunk.Size); // within 844 x 1098
                var pixel = shrunk.GetPixel(10, 10);
                // The source was pure red, so near-equal R, G and B at a sample pixel show the
                // colour was removed.
                Assert.True(Math.Abs(pixel.R - pixel.G) < 8 && Math.Abs(pixel.G - pixel.B) < 8); // made grey
            }
        }

        // J4
        [Fact]
        public void SerializationLibRoundTripsObjects()
        {
            var list = new List<string> { "a", "b" };
            // The clone is compared by contents, so the list must come back with the same items in
            // the same order.
            Assert.Equal(list, (List<string>)SerializationLib.Clone(list));

            var file = Path.Combine(TempDir(), "obj.bin");
            // The file is written and read back from disk, not from memory.
            SerializationLib.SaveToFile(list, file);
            Assert.Equal(list, (List<string>)SerializationLib.ReadFromFile(file));
        }

        // J4
        [Fact]
        public void DataSetXmlSerializerWritesRowsWithTheirChildren()
        {
            var ds = new DataSet();
            var parent = ds.Tables.Add("Patient");
            parent.Columns.Add("Id", typeof(int));
            parent.Columns.Add("Name");
            var child = ds.Tables.Add("Visit");
            child.Columns.Add("PatientId", typeof(int));
            child.Columns.Add("Note");
            // The relation from Patient.Id to Visit.PatientId is what lets the serializer find
            // each patient's visits.
            ds.Relations.Add(parent.Columns["Id"], child.Columns["PatientId"]);
            parent.Rows.Add(1, "Doe");
            child.Rows.Add(1, "first");
            var gone = parent.Rows.Add(2, "Gone");
            // AcceptChanges first, then Delete, so row 2 is in the Deleted state and must be left
            // out of the output.
            ds.AcceptChanges();
            gone.Delete();

            var xml = new DataSetXmlSerializer().GetXmlSerializedDataTable(parent, 1);
            // With a depth of 1 the related Visit row is nested inside its Patient, with columns
            // written as attributes.
            Assert.Equal("<Patients><Patient Id=\"1\" Name=\"Doe\"><Visit PatientId=\"1\" Note=\"first\" /></Patient></Patients>", xml.OuterXml);
            // With a depth of 0 only the parent rows appear, and no children are nested.
            Assert.Equal("<Patients><Patient Id=\"1\" Name=\"Doe\" /></Patients>", new DataSetXmlSerializer().GetXmlSerializedDataTable(parent, 0).OuterXml);
        }

        // J7
        [Fact]
        public void AgesAndDateSpans()
        {
            PrmDateTimeUtil.AgeUnits units;
            // The tenth birthday falls one day after the second date, so the age is still 9 years.
            Assert.Equal(9, PrmDateTimeUtil.GetAge(new DateTime(2000, 1, 15), new DateTime(2010, 1, 14), out units));
            Assert.Equal(PrmDateTimeUtil.AgeUnits.Year, units);
            // Ten days between the two dates are reported in days, not in a larger unit.
            Assert.Equal("10 Days", PrmDateTimeUtil.GetAge(new NeoDate(new DateTime(2020, 1, 1)), new NeoDate(new DateTime(2020, 1, 11))));
            // From 2010-01-01 to 2013-03-05 gives 3 years and 2 months; the leftover 4 days are
            // not shown.
            Assert.Equal("3 Years 2 Months", PrmDateTimeUtil.GetPatientAge(new DateTime(2010, 1, 1), new DateTime(2013, 3, 5)));
            // NeoDate.Null as the second date makes the age run to today, so 30 years lies inside
            // 18–65.
            Assert.True(PrmDateTimeUtil.AgeInRange(new NeoDate(DateTime.Today.AddYears(-30)), NeoDate.Null, 18, 65, PrmDateTimeUtil.AgeInYears));
            Assert.False(PrmDateTimeUtil.AgeInRange(new NeoDate(DateTime.Today.AddYears(-70)), NeoDate.Null, 18, 65, PrmDateTimeUtil.AgeInYears));

            var today = DateTime.Today;
            var month = new TimespanCalculator("<root unitUid='" + TimespanCalculator.TimespanMonth + "' quantity='0'/>");
            // A quantity of 0 months means the current month, from its first day to its last
            // millisecond.
            Assert.Equal(new DateTime(today.Year, today.Month, 1), month.StartDate);
            Assert.Equal(new DateTime(today.Year, today.Month, 1).AddMonths(1).AddMilliseconds(-1), month.EndDate);
            var lastDays = new TimespanCalculator("<root unitUid='" + TimespanCalculator.TimespanDay + "' quantity='2'/>");
            // A quantity of 2 days starts two days before today and ends at the last millisecond
            // of today.
            Assert.Equal(today.AddDays(-2), lastDays.StartDate);
            Assert.Equal(today.AddDays(1).AddMilliseconds(-1), lastDays.EndDate);
            var custom = new TimespanCalculator("<root unitUid='" + TimespanCalculator.TimespanCustom + "' startdate='2024-01-01' enddate='2024-01-31'/>");
            Assert.Equal(new DateTime(2024, 1, 1), custom.StartDate);
            // A custom span takes both dates as given; the end is not pushed to the end of that
            // day.
            Assert.Equal(new DateTime(2024, 1, 31), custom.EndDate);
        }

        // Collects what the "UtilTests" trace source writes (switched on in App.config).
        public class TraceCollector : TraceListener
        {
            /// <summary>
            /// WriteLine locks the list, and the test polls the same list while the trace is being
            /// written.
            /// </summary>
            public static readonly List<string> Lines = new List<string>();
            public override void Write(string message) { }
            public override void WriteLine(string message) { lock (Lines) Lines.Add(message); }
        }

        // J11
        [Fact]
        public void PrmTracingWritesAnErrorItem()
        {
            new PrmTracing("UtilTests").TraceError("failed {0}", 42);
            // Up to 100 polls of 50 ms give the line about 5 seconds to arrive before the
            // assertion runs.
            for (int i = 0; i < 100 && !TraceCollector.Lines.Contains("failed 42"); i++)
                Thread.Sleep(50);
            Assert.Contains("failed 42", TraceCollector.Lines);
        }

        // J11
        [Fact]
        public void LoggingConfiguredFromAConfigWritesToItsFile()
        {
            var dir = TempDir();
            var log = Path.Combine(dir, "util.log");
            var config = Path.Combine(dir, "logging.config");
            // The config holds the log4net section plus a customLogging key naming the class whose
            // logger Logging.MyLogger becomes; the pattern "%p %m%n" writes the level, then the
            // message.
            File.WriteAllText(config, "<configuration><configSections><section name='log4net' type='log4net.Config.Log4NetConfigurationSectionHandler, log4net'/></configSections>"
                + "<log4net><appender name='UtilFile' type='log4net.Appender.RollingFileAppender'><file value='" + log + "'/>"
                + "<layout type='log4net.Layout.PatternLayout'><conversionPattern value='%p %m%n'/></layout></appender>"
                + "<logger name='Framework.Tests.UtilTests'><level value='ALL'/><appender-ref ref='UtilFile'/></logger></log4net>"
                + "<customLogging><add key='class' value='Framework.Tests.UtilTests'/></customLogging></configuration>");

            Logging.Setup(config);
            Logging.LogError(Logging.MyLogger, "util test message");

            // The appender still holds the log file open for writing, so the reader must share
            // write access to open it.
            using (var reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                Assert.Contains("ERROR util test message", reader.ReadToEnd());
        }

        // J12 (the company folder name comes from ProductResources.dll beside Framework.dll)
        [Fact]
        public void StorageLibrariesStoreAndReadBackASetting()
        {
            var dir = TempDir();
            var settings = new XmlDoc();
            settings.XmlDocument.LoadXml("<settings><printer>P1</printer></settings>");
            Func<XmlDoc, string> printer = x => x.XmlDocument.SelectSingleNode("settings/printer").InnerText;
            var old = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            // The old value is kept so the finally block can put it back for later tests.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir); // Mono's ApplicationData and isolated storage root
            try
            {
                PersonalStorageLib.SaveXml("settings.xml", settings);
                Assert.Equal("P1", printer(PersonalStorageLib.OpenXml("settings.xml")));
                // The personal store is a named folder under the redirected root, with a trailing
                // separator.
                Assert.Equal(Path.Combine(dir, "Dralano") + Path.DirectorySeparatorChar, PersonalStorageLib.BaseFolder);

                IsolatedStorageLib.SaveXml("settings.xml", settings);
                Assert.Equal("P1", printer(IsolatedStorageLib.OpenXml("settings.xml")));
                IsolatedStorageLib.Delete("settings.xml");
                // After Delete, ReadFile returns an empty string rather than throwing.
                Assert.Equal("", IsolatedStorageLib.ReadFile("settings.xml"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", old);
            }

            // Mono's CommonApplicationData is the fixed /usr/share, so the common store is pointed at the temp folder
            typeof(CommonStorageLib).GetField("cyviRixDir", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Path.Combine(dir, "common") + Path.DirectorySeparatorChar);
            // This store is written after the environment variable is restored, because it depends
            // only on the field set above.
            CommonStorageLib.SaveXml("settings.xml", settings);
            Assert.Equal("P1", printer(CommonStorageLib.OpenXml("settings.xml")));
            // The same file read as an XDocument gives the same printer value as the XmlDoc read.
            Assert.Equal("P1", CommonStorageLib.OpenXDocument("settings.xml").Root.Element("printer").Value);
        }

        // J14
        [Fact]
        public void RunCommandRunsACommand()
        {
            var file = Path.Combine(TempDir(), "out.txt");
            // The shell writes "hello" into the file, and the returned handle is signalled when
            // the command has finished.
            using (var wait = RunCommand.ExecuteWaitCommand("sh", "-c", "'echo hello > " + file + "'"))
            {
                // Waits at most 10 seconds, so a hung command fails the test instead of blocking
                // it.
                Assert.True(wait.WaitOne(10000));
            }
            Assert.Equal("hello", File.ReadAllText(file).Trim());
        }

        // J14: no printer and no shell32 here: the print stops at the printer after writing its temp file
        [Fact]
        public void ShellPrintWritesTheFileAndStopsAtThePrinter()
        {
            // A unique folder suffix lets the single-file check below count only this test's
            // output.
            var suffix = "UtilTests" + Guid.NewGuid().ToString("N") + "/";
            var context = new ShellPrintWithTempFile.ShellPrintContext
            {
                DocumentType = "Statement", Name = "Doe", TempPathSuffix = suffix, FileExtension = "txt",
                PrinterSettings = new PrinterSettings(), Content = new byte[] { 65 }
            };
            var ex = Assert.Throws<ApplicationException>(() => new ShellPrintWithTempFile().Print(context));
            // The message names both the document type and the name from the context.
            Assert.Equal("Unable to print Statement for Doe No Printer specified.", ex.Message);
            // Exactly one temp file ending in "_Statement.txt" was written before printing failed.
            Assert.Single(Directory.GetFiles(Path.Combine(Path.GetTempPath(), suffix), "*_Statement.txt"));
            Assert.Throws<DllNotFoundException>(() => ShellHelpers.GetDesktopFolder()); // shell32 is the Windows boundary
        }

        // J15
        [Fact]
        public void XmlSignedAndVerifiedWithRsaSha256()
        {
            // Registers the RSA-SHA256 description with CryptoConfig, so the algorithm URI below
            // can be created by name.
            SignatureDescriptionUtil.AddSignatureDescriptions();
            Assert.IsType<RsaPkCs1Sha256SignatureDescription>(CryptoConfig.CreateFromName("http://www.w3.org/2001/04/xmldsig-more#rsa-sha256"));
            // PreserveWhitespace keeps the parsed text unchanged, so the digest computed on
            // signing matches the one computed on checking.
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.LoadXml("<doc><item>value</item></doc>");
            using (var key = new RSACryptoServiceProvider(2048, new CspParameters(24) { KeyContainerName = "UtilTests" }))
            {
                var signed = new SignedXml(doc) { SigningKey = key };
                signed.SignedInfo.SignatureMethod = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";
                // An empty URI signs the whole document, and the enveloped transform leaves the
                // Signature element out of the digest so appending it does not break the
                // signature.
                var reference = new Reference("") { DigestMethod = "http://www.w3.org/2001/04/xmlenc#sha256" };
                reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                signed.AddReference(reference);
                signed.ComputeSignature();
                doc.DocumentElement.AppendChild(doc.ImportNode(signed.GetXml(), true));

                var check = new SignedXml(doc);
                check.LoadXml((XmlElement)doc.GetElementsByTagName("Signature")[0]);
                Assert.True(check.CheckSignature(key));
                doc.SelectSingleNode("doc/item").InnerText = "changed";
                // Any edit to the signed content after signing makes the check fail.
                Assert.False(check.CheckSignature(key));
                key.PersistKeyInCsp = false; // drops the test's key container
            }
        }
    }
}
