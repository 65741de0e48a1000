using System.Xml;
using System.Xml.Linq;

namespace cyviRix.Framework.Xml
{
    public static class XmlElementExtensions
    {
        /// <summary>
        /// Converts an XmlElement to an XElement.
        /// </summary>
        /// <param name="element">An XmlElement.</param>
        /// <returns>An XElement.</returns>
        public static XElement ToXElement(this XmlElement element)
        {
            return XElement.Parse(element.OuterXml);
        }

        /// <summary>
        /// Converts an XElement to an XmlElement.
        /// </summary>
        /// <param name="element">An XElement.</param>
        /// <returns>An XmlElement.</returns>
        public static XmlElement ToXmlElement(this XElement element)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(element.ToString());
            return document.DocumentElement;
        }

        /// <summary>
        /// Return the InnerText of an XmlElement.
        /// </summary>
        /// <param name="element">The XmlElement.</param>
        /// <param name="node">The node name to search for.</param>
        /// <returns>A string.</returns>
        public static string GetValueFromXml(this XmlElement element, string node)
        {
            XmlElement xmlNode = (XmlElement)element.SelectSingleNode(".//" + node);
            if (xmlNode == null)
            {
                return string.Empty;
            }
            else
            {
                return xmlNode.InnerText;
            }
        }
    }
}
