/*
 * Base of XmlDoc: holds one XmlDocument. The storage libraries open a file into it, save it through
 * the XmlDocument property, or save the text that ToString gives.
 */
using System.Xml;

namespace cyviRix.Framework.Xml
{
    public class XmlLib
    {
        protected XmlDocument node;

        public XmlLib()
        {
            node = new XmlDocument();
        }

        public XmlLib(XmlDocument xml)
        {
            node = xml;
        }

        public XmlDocument XmlDocument
        {
            get { return node; }
        }

        /// <summary>
        /// The XML of the document.
        /// </summary>
        public override string ToString()
        {
            return node.OuterXml;
        }
    }
}
