/*
 * Converts objects to and from LINQ to XML elements through XmlSerializer, using UTF-8 in-memory
 * streams as the bridge. Reading encodes the element or string as UTF-8 bytes and deserializes a T
 * from them. Writing serializes the T into a memory stream and parses the decoded text back into
 * an XElement. Writing can take a namespace set, which the namespace-free variant uses to drop the
 * default declarations.
 */
using System.IO;
using System.Text;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace cyviRix.Framework.Xml
{
    public static class XElementObjectSerializer
    {
        public static T FromXElement<T>(this XElement xElement)
        {
            // Passing a null root attribute leaves XmlSerializer to use the root name from T's own
            // mapping.
            return xElement.FromXElement<T>(null);
        }

        public static T FromXElement<T>(this XElement xElement, XmlRootAttribute rootAttribute)
        {
            // A non-null root attribute overrides the element name and namespace that T's mapping
            // expects at the root.
            var xmlSerializer = new XmlSerializer(typeof(T), rootAttribute);
            using (var xmlStream = new MemoryStream(Encoding.UTF8.GetBytes(xElement.ToString())))
            {
                return (T)xmlSerializer.Deserialize(xmlStream);
            }
        }

        public static T FromXmlString<T>(this string xml)
        {
            var xmlSerializer = new XmlSerializer(typeof(T));
            using (var xmlStream = new MemoryStream(Encoding.UTF8.GetBytes(xml)))
            {
                return (T)xmlSerializer.Deserialize(xmlStream);
            }
        }

        public static XElement ToXElement<T>(this T obj)
        {
            var xmlSerializer = new XmlSerializer(typeof(T));
            using (var memoryStream = new MemoryStream())
            {
                // UTF8Encoding(false) writes no byte order mark, so the bytes decoded below begin
                // with the XML text itself.
                using (var xw = new StreamWriter(memoryStream, new UTF8Encoding(false)))
                {
                    xmlSerializer.Serialize(xw, obj);
                    // The text is decoded with the same UTF-8 encoding the writer used, so it
                    // round-trips before XElement.Parse.
                    return XElement.Parse(Encoding.UTF8.GetString(memoryStream.ToArray()));
                }
            }
        }

        public static XElement ToXElement<T>(this T obj, XmlSerializerNamespaces ns)
        {
            var xmlSerializer = new XmlSerializer(typeof(T));
            using (var memoryStream = new MemoryStream())
            {
                using (var xw = new StreamWriter(memoryStream, new UTF8Encoding(false)))
                {
                    xmlSerializer.Serialize(xw, obj, ns);
                    return XElement.Parse(Encoding.UTF8.GetString(memoryStream.ToArray()));
                }
            }
        }

        /// <summary>
        /// Serializes a POCO class to XML and removes the xmlns:xsi 
        /// and xmlns:xsd attributes.
        /// </summary>
        /// <typeparam name="T">The type of POCO object that needs to be serialized to XML.</typeparam>
        /// <param name="obj">The object to be serialized.</param>
        /// <returns>The serialized XML string.</returns>
        public static XElement ToXElementWithoutNamespaces<T>(this T obj)
        {
            var ns = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace replaces the serializer's default
            // namespace list, so no xsi or xsd prefixes are declared.
            ns.Add("", "");
            return obj.ToXElement(ns);
        }
    }
}
