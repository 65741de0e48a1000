/*
 * Checks the XML helpers: object-to-element round trips, typed reads and create-on-demand writes
 * by path, repair of broken markup, XSLT transforms, HTML rendering and the workflow log's XML and
 * HTML forms. Each test builds its input inline and compares exact strings where the output format
 * matters.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using cyviRix.Framework.Reporting;
using cyviRix.Framework.Xml;
using cyviRix.Framework.Xml.XmlRender;
using Xunit;

namespace Framework.Tests
{
    public class XmlTests
    {
        public class Patient
        {
            public string Name;
            public int Age;
        }

        [Fact]
        public void J18_ObjectToXElementAndBackKeepsNonAsciiText()
        {
            // The element is built without namespaces, so Element("Name") finds it by its plain
            // name.
            var element = new Patient { Name = "Zoë Ünal", Age = 42 }.ToXElementWithoutNamespaces();
            Assert.Equal("Zoë Ünal", element.Element("Name").Value);
            var back = element.FromXElement<Patient>();
            Assert.Equal("Zoë Ünal", back.Name);
            Assert.Equal(42, back.Age);
        }

        enum Kind { Note, Order }

        [Fact]
        public void J18_TypedValuesByPathWithXUtilAndXmlUtil()
        {
            var root = XElement.Parse("<order id='3fa85f64-5717-4562-b3fc-2c963f66afa6' kind='Order' urgent='1'><lines><count>12</count><color>Red</color></lines></order>");
            Assert.Equal(new Guid("3fa85f64-5717-4562-b3fc-2c963f66afa6"), root.GetAttributeValue<Guid>("id"));
            // Enum values are read by their member name.
            Assert.Equal(Kind.Order, root.GetAttributeValue<Kind>("kind"));
            // "1" reads as true and "0" as false, besides the words.
            Assert.True(root.GetAttributeValue<bool>("urgent"));
            Assert.False(XElement.Parse("<order urgent='0'/>").GetAttributeValue<bool>("urgent"));
            Assert.Equal(12, XUtil.GetElementValue<int>(root, "lines/count"));
            Assert.Equal(System.Drawing.Color.Red, XUtil.GetElementValue<System.Drawing.Color>(root, "lines/color"));
            // A missing path returns the given default of 5 instead of throwing.
            Assert.Equal(5, XUtil.GetElementValue(root, "lines/missing", 5));
            // Passing true creates the missing "state" element, and the bool is written as "True".
            root.Element("state", true).SetAttributeValue("open", true, true);
            Assert.Equal("True", root.Element("state").Attribute("open").Value);

            var doc = new XmlDocument();
            // With create set, every missing step of the path is built, including the no='2'
            // attribute from the predicate.
            var line = XmlUtil.GetElement(doc, "order/lines/line[@no='2']", true);
            line.SetAttributeValue("qty", 4);
            // A null value leaves no "note" attribute, as the expected XML shows.
            line.SetAttributeValue("note", (string)null);
            Assert.Equal("<order><lines><line no=\"2\" qty=\"4\" /></lines></order>", doc.OuterXml);
            // A second lookup without create returns the same node instead of a new one.
            Assert.Same(line, XmlUtil.GetElement(doc, "order/lines/line[@no='2']", false));
            XmlUtil.GetElement(doc, "order/total", true).InnerText = "true";
            // The text "true" reads as the int 1.
            Assert.Equal(1, XmlUtil.GetElementValue<int>(doc.DocumentElement, "total"));
            Assert.Equal(4, line.GetAttributeValue<int?>("qty"));
            // A missing attribute read as int gives 0, while the nullable read above returns the
            // stored 4.
            Assert.Equal(0, line.GetAttributeValue<int>("missing"));

            string path = System.IO.Path.GetTempFileName();
            System.IO.File.WriteAllText(path, "<?xml version=\"1.0\"?>\n<settings>\n  <a>1</a>\n</settings>");
            // Whitespace between elements is dropped on reading, so the text comes back on one
            // line.
            Assert.Equal("<?xml version=\"1.0\"?><settings><a>1</a></settings>", XmlDoc.ReadXml(path).ToString());
            System.IO.File.Delete(path);
        }

        [Fact]
        public void J18_BrokenDocumentsRepaired()
        {
            var blank = XmlUtil.SafeLoadXml("<order><line></order>", null, "order");
            // The input cannot be parsed, so an empty root element named by the third argument is
            // returned.
            Assert.Equal("<order />", blank.OuterXml);

            // The bare "<" in the attribute and the "&" in the text are escaped before parsing, so
            // both read back as written.
            var fixedOne = XUtil.TryParse("<notes>\n  <note author=\"A<B\">fish & chips</note>\n</notes>");
            Assert.Equal("A<B", fixedOne.Element("note").Attribute("author").Value);
            Assert.Equal("fish & chips", fixedOne.Element("note").Value);
            // a quote in element text after a quoted attribute: the text is repaired, not the span between the quotes
            Assert.Equal("fish & \"chips\"", XUtil.TryParse("<notes><note author=\"A\">fish & \"chips\"</note></notes>").Element("note").Value);
        }

        /// <summary>
        /// Copies the first path element's text into an out element; the XML declaration is left
        /// out so the output compares as a plain string.
        /// </summary>
        const string Xsl = "<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'>" +
                           "<xsl:output method='xml' omit-xml-declaration='yes'/>" +
                           "<xsl:template match='/'><out><xsl:value-of select='//path'/></out></xsl:template></xsl:stylesheet>";

        [Fact]
        public void J19_TransformAndRenderXmlToHtml()
        {
            // The backslash in the path passes through the transform unchanged.
            Assert.Equal("<out>C:\\temp</out>", XmlTransform.Transform("<a><path>C:\\temp</path></a>", Xsl));
            Assert.Equal("note.txt", new XmlInMemoryTransformer("urn:hl7-org:v3", Xsl).Transform("<a><path>note.txt</path></a>").Root.Value);

            const string xml = "<x:patient xmlns:x='urn:p' id='7'><name>Ann &amp; Bo</name><note><![CDATA[a < b]]></note></x:patient>";
            // The rendered page parses as XML and keeps the patient element with its id and
            // decoded text.
            var patient = XDocument.Parse(XmlTransform.RenderXmlToHtml(xml)).Descendants("patient").Single();
            Assert.Equal("7", (string)patient.Attribute("id"));
            Assert.Equal("Ann & Bo", patient.Element("name").Value);

            var doc = new XmlDocument();
            doc.LoadXml(xml);
            // Every render type must produce HTML with the ampersand and the CDATA "<" escaped.
            foreach (RenderXmlToHtml.XslTransformType type in Enum.GetValues(typeof(RenderXmlToHtml.XslTransformType)))
            {
                var page = RenderXmlToHtml.Render(doc, type);
                Assert.Contains("<html>", page);
                Assert.Contains("Ann &amp; Bo", page);
                Assert.Contains("a &lt; b", page);
            }
        }

        [Fact]
        public void J22_WorkflowLogToXmlLoadAndHtml()
        {
            var log = WorkflowLog.Create("Import");
            var added = new System.Collections.Generic.List<string>();
            // The event fires for every step, nested ones included, in the order they are added.
            log.StepAdded += added.Add;
            log.Add("read file");
            var rows = log.AddNode("Rows");
            // Tags are written comma-separated, in the order given.
            rows.Add("row 1 failed", WorkflowLogStepTagEnum.FinancialsError, WorkflowLogStepTagEnum.AccountChange);
            rows.Add("row 2");
            Assert.Equal(new[] { "read file", "row 1 failed", "row 2" }, added);

            string xml = log.ToXML();
            Assert.Equal("<WorkflowLog><Step section=\"Import\"><Step>read file</Step><Step section=\"Rows\">" +
                         "<Step tags=\"FinancialsError,AccountChange\">row 1 failed</Step><Step>row 2</Step></Step></Step></WorkflowLog>", xml);

            var loaded = WorkflowLog.Load(xml);
            // Loading and writing again gives the same XML, so nothing is lost in the round trip.
            Assert.Equal(xml, loaded.ToXML());
            // Row 1 holds the only tags in the log, so they are what set ContainsErrorTag.
            Assert.True(loaded.ContainsErrorTag);
            // Only steps carrying the AccountChange tag are listed.
            Assert.Equal(new[] { "row 1 failed" }, loaded.ToStepList(WorkflowLogStepTagEnum.AccountChange));

            string html = loaded.ToHTML();
            // Each section starts with a "Starting:" row, and each step is a row with an empty
            // first cell.
            Assert.StartsWith("<html><body><table width=100%><tr><td>Starting:</td><td>Import</td></tr><tr><td></td><td>read file</td></tr>", html);
            Assert.Contains("<tr><td>Starting:</td><td>Rows</td></tr><tr><td></td><td>row 1 failed</td></tr>", html);
        }
    }
}
