/*
 * Runs XSLT stylesheets over XML given as strings or XmlDocuments and returns the output text. It
 * also loads an XML string and passes it to XmlRender.RenderXmlToHtml with the XSL transform type.
 */
using System.IO;
using System.Xml;

using cyviRix.Framework.Xml;

using System.Xml.Xsl;

namespace cyviRix.Framework.Xml
{
    public static class XmlTransform
    {
        public static string Transform(string xml_string, string xsl_string)
        {
            var xml = new XmlDocument();
            // Malformed XML or XSL text throws XmlException during these loads, before any
            // transform runs.
            xml.LoadXml(xml_string);
            var xsl = new XmlDocument();
            xsl.LoadXml(xsl_string);
            return Transform(xml, xsl);
        }

        public static string Transform(XmlDocument xml, XmlDocument xsl)
        {
            XslCompiledTransform xslt = new XslCompiledTransform();
            // The stylesheet is compiled on every call, and nothing is cached between calls.
            xslt.Load(xsl);

            using (var writer = new StringWriter())
            {
                // The output is returned as raw text without being parsed, so stylesheets that
                // produce HTML or plain text also work here.
                xslt.Transform(xml, null, writer);
                return writer.ToString();
            }
        }

        static public string RenderXmlToHtml(string xml_string)
        {
            var xml = new XmlDocument();
            // A malformed string throws XmlException here, before rendering starts.
            xml.LoadXml(xml_string);

            return XmlRender.RenderXmlToHtml.Render(xml, XmlRender.RenderXmlToHtml.XslTransformType.XSL);
        }
    }
}
