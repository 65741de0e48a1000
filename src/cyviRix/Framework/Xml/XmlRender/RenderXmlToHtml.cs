/*
 * Renders an XML document as HTML through one of the XSLT stylesheets kept in the Xml2Html
 * resources; the XslTransformType names the stylesheet.
 */
using System.IO;
using System.Xml;
using System.Xml.Xsl;

using cyviRix.Framework.Xml.Xml2Html;

namespace cyviRix.Framework.Xml.XmlRender
{
    public static class RenderXmlToHtml
    {
        public enum XslTransformType
        {
            XSL,
            XmlToHtml10,
            XmlToHtml10Basic,
            XmlToHtml10Cdata,
            XmlToHtml10Plus,
            XSLTHtml20
        }

        public static string Render(XmlDocument xml, XslTransformType type)
        {
            XslCompiledTransform xslt = new XslCompiledTransform();
            using (var reader = XmlReader.Create(new StringReader(GetXslt(type))))
            {
                xslt.Load(reader);
            }

            // The stylesheets strip white space, which XslCompiledTransform does only while it reads
            // the input, so the document is given to it as a reader.
            using (var input = new XmlNodeReader(xml))
            using (var writer = new StringWriter())
            {
                xslt.Transform(input, null, writer);
                return writer.ToString();
            }
        }

        private static string GetXslt(XslTransformType type)
        {
            switch (type)
            {
                case XslTransformType.XmlToHtml10:
                    return Resources.XmlToHtml10;
                case XslTransformType.XmlToHtml10Basic:
                    return Resources.XmlToHtml10Basic;
                case XslTransformType.XmlToHtml10Cdata:
                    return Resources.XmlToHtml10Cdata;
                case XslTransformType.XmlToHtml10Plus:
                    return Resources.XmlToHtml10Plus;
                case XslTransformType.XSLTHtml20:
                    return Resources.XSLTHtml20;
                default:
                    return Resources.XMLToHTML;
            }
        }
    }
}
