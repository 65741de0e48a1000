/*
 * Extends XmlLib with a factory that loads an XML file into an XmlDocument and stores it as the
 * new instance's node.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;

namespace cyviRix.Framework.Xml
{
    public class XmlDoc : XmlLib
    {
        #region construction
        public XmlDoc() : base()
        {
        }

        public XmlDoc(XmlDocument xml) : base(xml)
        {
        }
        #endregion

        public static XmlDoc ReadXml(string path)
        {
            XmlDocument node = new XmlDocument();
            XmlTextReader xmlTextReader = new XmlTextReader(System.Environment.ExpandEnvironmentVariables(path));
            xmlTextReader.WhitespaceHandling = WhitespaceHandling.None;
            // Whitespace-only nodes are dropped, and with no resolver the reader fetches no
            // external DTDs or entities.
            xmlTextReader.XmlResolver = null;
            try
            {
                // The reader is advanced one node first, so Load starts from that first node
                // instead of from the reader's initial state.
                xmlTextReader.Read();
                node.Load(xmlTextReader);
            }
            finally
            {
                // The reader is closed even when loading throws, which releases the file handle.
                xmlTextReader.Close();
            }
            XmlDoc xml = new XmlDoc();
            xml.node = node;
            return xml;
        }
    }
}
