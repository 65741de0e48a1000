using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml.XPath;
using System.Windows.Forms;
using Neo.Core;
using cyviRix.Framework.Types;
using cyviRix.Framework.Util;
using cyviRix.Framework.Interfaces;
using cyviRix.Framework.Exceptions;

namespace cyviRix.Framework.Xml
{
    public static class XmlUtil
    {
        /// <summary>
        /// This will copy the attributes from the src to the dst
        /// </summary>
        public static void CopyAttributes(XmlElement src, XmlElement dst, bool replace = true)
        {
            if (src == null)
                return;

            foreach (XmlAttribute attribute in src.Attributes)
            {
                if (replace || !dst.HasAttribute(attribute.Name))
                {
                    string value = src.GetAttribute(attribute.Name);
                    dst.SetAttribute(attribute.Name, value);
                }
            }
        }

        /// <summary>
        /// Gets a value from the attribute
        /// </summary>
        public static T GetAttributeValue<T>(this XmlElement element, string name, T defaultValue = default(T))
        {
            if (element == null)
                return defaultValue;

            // Step 1: Convert it to a string from the attribute
            string value = element.GetAttribute(name);

            // Step 2: Convert it to the T
            return ConvertValue<T>(value, defaultValue);
        }


        /// <summary>
        /// Extensionmethod for Xml elements that add an attribute that with non-string values
        /// Unlike the GetAttribute method it will not add the element if the value is null or the default value (i.e. empty string, 0, 0.0, null)
        /// </summary>
        public static void SetAttributeValue<T>(this XmlElement element, string name, T value)
        {
            // Remove the attribute if the value is the default
            if (value == null || value.Equals(default(T)))
            {
                // Remove the attribute if it exists
                if (element.HasAttribute(name))
                    element.RemoveAttribute(name);
                return;
            }

            // If it's not the default set it
            element.SetAttribute(name, value.ToString());
        }

        /// <summary>
        /// Gets the inner text for an XmlElement and converts it to T
        /// </summary>
        public static T GetElementValue<T>(this XmlNode node, T defaultValue = default(T))
        {
            // If it's null then retrun the default value
            if (node == null)
                return defaultValue;

            // Grab the inner text
            string value = node.InnerText;

	        // Step 2: Convert it to the T
            return ConvertValue<T>(value, defaultValue);
        }


        public static T GetElementValue<T>(this XmlNode node, string elementName, T defaultValue = default(T))
        {
            // If it's null then retrun the default value
            if (node == null || node[elementName] == null)
                return defaultValue;

            // Grab the inner text
            string value = node[elementName].InnerText;

            // Step 2: Convert it to the T
            return ConvertValue<T>(value, defaultValue);
        }
        public static T GetElementValue<T>(XmlElement root, string path)
        {
            return GetElementValue<T>(root, path, default(T));
        }

        public static T GetElementValue<T>(this XmlElement root, string path, T defaultValue = default(T))
        {
            // Grab the element or return null if it does not exist
            XmlElement element = root.SelectSingleNode(path) as XmlElement;
            if (element == null)
                return defaultValue;

            // If it does exist, return the value as a generic type
            return GetElementValue<T>(element, defaultValue);
        }

        public static XmlElement GetElement(XmlDocument document, string path, bool create)
        {
            XmlElement element;
            if (document.DocumentElement == null & create)
            {
                int index = path.IndexOf('/');
                string nodeName;
                if (index == -1)
                    nodeName = path;
                else
                    nodeName = path.Substring(0, index);
                element = document.CreateElement(nodeName);
                document.AppendChild(element);
            }
            else
            {
                element = document.DocumentElement;
            }
            return element == null ? null : GetElement(element,
                              path,
                              create);
        }

        public static XmlElement GetElement(XmlElement root, string path, bool create)
        {
            XmlElement current = root;

            // Remove any initial // or /
            if (path.StartsWith("//"))
                path = path.Substring(2);
            else if (path.StartsWith("/"))
                path = path.Substring(1);

            string[] paths = path.Split('/');
            if (paths.Length == 0)
                return null;

            // Always validate the root ELEMENT
            if (root.Name != paths[0] && paths[0] != ".")
                throw new ApplicationException("The initial node " + current.Name + " doesn't match the root of the path " + paths[0]);

            for (int i = 1; i < paths.Length; i++)
            {
                string seg = paths[i];
                XmlElement element = current.SelectSingleNode(seg) as XmlElement;
                if (element == null)
                {
                    if (!create)
                        return null;

                    // See if we have attributes
                    string nodeName = seg;
                    string attributes = null;
                    int attrIndex = seg.IndexOf('[');
                    if (attrIndex != -1)
                    {
                        int attrEndIndex = seg.IndexOf(']', attrIndex);
                        if (attrEndIndex == -1)
                            throw new ApplicationException("Invalid xpath: The attribute ] is missing");
                        nodeName = seg.Substring(0, attrIndex);
                        attributes = seg.Substring(attrIndex, attrEndIndex - attrIndex);
                    }

                    // Otherwise, creating a new element
                    element = root.OwnerDocument.CreateElement(nodeName);
                    current.AppendChild(element);

                    // Add in any attributes
                    if (!String.IsNullOrEmpty(attributes))
                    {
                        string[] attrs = attributes.Split(new string[] { " and " }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (string attr in attrs)
                        {
                            string attrName = StringLib.ParseTrim(attr, '@', '=');
                            string attrValue = StringLib.ParseTrim(attr, '=', '\0');
                            attrValue = StringLib.ParseTrim(attrValue, '\'', '\'');
                            attrValue = StringLib.ParseTrim(attrValue, '\"', '\"');
                            if (String.IsNullOrEmpty(attrName))
                                throw new ApplicationException("Invalid xpath: The attribute name is missing");
                            element.SetAttribute(attrName, attrValue);
                        }
                    }
                }

                current = element;
            }
            return current;
        }

        public static XmlElement CreateAppendElement(XmlElement root, string name)
        {
            XmlElement element = root.OwnerDocument.CreateElement(name);
            root.AppendChild(element);
            return element;
        }

        // GetSortedChildNodes
        public static List<XmlElement> GetSortedChildNodes(XmlElement root, string name, string sortProperty, bool isNumeric)
        {
            List<XmlElement> list = new List<XmlElement>();
            if (root == null)
                return list;

            // Get the elements
            XPathNavigator nav = root.CreateNavigator();
            XPathExpression expr = nav.Compile("./" + name);
            expr.AddSort("@" + sortProperty, XmlSortOrder.Ascending, XmlCaseOrder.None, "", isNumeric ? XmlDataType.Number : XmlDataType.Text);
            XPathNodeIterator iterator = nav.Select(expr);
            while (iterator.MoveNext())
            {
                // Add the item to the list
                XmlElement element = iterator.Current.UnderlyingObject as XmlElement;
                list.Add(element);
            }
            return list;
        }
        public static T ConvertValue<T>(string value, T defaultValue)
        {
            // Check for the empty case
            if (String.IsNullOrEmpty(value))
                return defaultValue;

            if (typeof(T) == typeof(Guid))
            {
                return (T)(object)new Guid(value);
            }
            else if (typeof(T) == typeof(PrmDateTime))
            {
                return (T)(object)new PrmDateTime(DateTime.Parse(value));
            }
            else if (typeof(T) == typeof(NeoDate))
            {
                return (T)(object)new NeoDate(value);
            }
            else if (typeof(T) == typeof(string))
            {
                return (T)(object)value;
            }
            else if (typeof(T) == typeof(bool))
            {
                return (T)(object)(value == "1" || (value != "0" && Convert.ToBoolean(value)));
            }
            else if (typeof(T) == typeof(Type))
                return (T)(object)Type.GetType(value);

            // Handle string to int, since this could be true or false
            else if (typeof(T) == typeof(int))
            {
                if (value.ToLower() == "false") return (T)(object)0;
                if (value.ToLower() == "true") return (T)(object)1;
            }

            // These are nullables, really T here is always a nullable, but we have to resolve to the real type, i.e. int, double, etc.
            else if (typeof(T) == typeof(int?))
                return (T)(object)Convert.ToInt32(value);
            else if (typeof(T) == typeof(double?))
                return (T)(object)Convert.ToDouble(value);
            else if (typeof(T) == typeof(short?))
                return (T)(object)Convert.ToInt16(value);
            else if (typeof(T).IsEnum)
                return (T)Enum.Parse(typeof(T), value);

            // Convert the type to a genericf
            return (T)Convert.ChangeType(value, typeof(T));
        }

        private static readonly String XML_PATTERN = @"^\<{1}(?<xmlTag>\w+)" + 
            @"(((\w|\W)*\>{1}(?<data>.*)\<{1}/{1}\k<xmlTag>)|(\s*/{1}))\>{1}$";
        public static bool IsXml(String value)
        {
            if (String.IsNullOrEmpty(value))
                return false;
            return Regex.IsMatch(value, XML_PATTERN);
        }

        public static string ValidXmlName(String name, bool returnNullForEmpty = true, bool replaceSpaceWithUnderscore = false)
        {
            // Check for NULL
            if (string.IsNullOrEmpty(name))
            {
                if (!returnNullForEmpty)
                    return string.Empty;
                return "NULL";
            }

            string rs = string.Empty;
            foreach (char ch in name)
            {
                if (ch >= 'a' && ch <= 'z')
                {
                    rs += ch;
                }
                else if (ch >= 'A' && ch <= 'Z')
                {
                    rs += ch;
                }
                else if (ch >= '0' && ch <= '9')
                {
                    if (rs.Length == 0) rs += "_";
                    rs += ch;
                }
                else if (Char.IsSeparator(ch))
                {
                    rs += "_";
                }
                else if (ch == '_')
                {
                    rs += ch;
                }
            }
            return rs;
        }

        /// <summary>
        /// Obtains the first element name from any given XML Element
        /// </summary>
        /// <param name="root">The xml element to parse</param>
        /// <returns>String Name of the </returns>
        public static string FirstElementName(this XmlElement root)
        {
            foreach (XmlElement element in root.SelectNodes("./*"))
            {
                // Return the first one we find
                if (!string.IsNullOrEmpty(element.Name))
                    return element.Name;
            }

            return null;
        }

        public static XmlElement GetChildElement(XmlElement root, string name, string[][] attributes = null)
        {
            // Grab the element, if it's found, return it
            XmlElement element = root.SelectSingleNode("./" + name) as XmlElement;
            if (element != null)
                return element;

            // Create the new element and add in the attributes
            element = root.OwnerDocument.CreateElement(name);
            root.AppendChild(element);
            if (attributes != null)
            {
                foreach (string[] attributeArray in attributes)
                {
                    if (attributeArray.Length == 2)
                        element.SetAttribute(attributeArray[0], attributeArray[1]);
                }
            }
            return element;
        }

        public static string[][] GetAttributes(XmlElement element)
        {
            // Return null if empty
            if (element.Attributes.Count == 0)
                return null;

            // Add all the attributes
            string[][] attributes = new string[element.Attributes.Count][];
            for(int i = 0; i < element.Attributes.Count; i++)
            {
                    XmlAttribute attribute = element.Attributes[i];
                    attributes[i] = new string[] { attribute.Name, attribute.Value };
            }
            return attributes;
        }

        public static void IncrementAttribute(XmlElement element, string attributeName)
        {
            // Grab the count and increment
            string attributeCount = element.GetAttribute(attributeName);
            int count = String.IsNullOrEmpty(attributeCount) ? 0 : Convert.ToInt32(attributeCount);
            element.SetAttribute(attributeName, Convert.ToString(++count));
        }

        /// <summary>
        /// Converts an XmlNodeList to an array of XmlElements
        /// </summary>
        /// <param name="doc">The document to assign the element to</param>
        /// <param name="xpath">The xpath where we want the elements (for example, ./Element). Make sure to use the leading ./, like before</param>
        public static XmlElement[] SelectNodes(XmlDocument doc, string xpath)
        {
            // First get the list of nodes
            XmlNodeList list = doc.SelectNodes(xpath);
            List<XmlElement> elements = new List<XmlElement>();
            foreach (XmlElement node in list)
            {
                elements.Add(node);
            }

            // Return the values
            return elements.ToArray();
        }

        public static XmlDocument SafeLoadXml(string xml, IWin32Window parent, string rootNode = null)
        {
            // Create the xml document, and try to assign
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            try
            {
                if (!String.IsNullOrEmpty(xml))
                    document.LoadXml(xml);
            }
            catch (Exception ex)
            {
                if (parent != null)
                {
                    if (MessageBox.Show(parent,
                        "The XML was not valid and could not be loaded.  Would you like to start a blank document?  " +
                        "If you select Yes, you could lose the data that was saved previously.  The error was " + ex.Message,
                        "XML Load Error", MessageBoxButtons.YesNo) == DialogResult.No)
                    {
                        // If the user hits no throw the error
                        throw;
                    }
                }
            }

            // If it's blank add the default root notde
            if (document.DocumentElement == null && !String.IsNullOrEmpty(rootNode))
                document.AppendChild(document.CreateElement(rootNode));

            // Return the document
            return document;
        }
    }

    public class XmlWriterStream : IXmlWriterStream, IDisposable
    {
        protected XmlWriter writer;
        protected MemoryStream stream;

        public XmlWriterStream(bool fragment = false)
        {
            stream = new MemoryStream();
            if (fragment)
            {
                XmlWriterSettings xws = new XmlWriterSettings();
                xws.ConformanceLevel = ConformanceLevel.Fragment;
                writer = XmlWriter.Create(stream, xws);
            }
            else
                writer = XmlWriter.Create(stream);
        }

        public XmlWriterStream(XmlWriterSettings xws)
        {
            stream = new MemoryStream();
            writer = XmlWriter.Create(stream, xws);
        }

        public void WriteRaw(string data)
        {
            writer.WriteRaw(data);
        }

        public void WriteString(string text)
        {
            writer.WriteString(text);
        }

        public void WriteStartElement(string localName)
        {
            writer.WriteStartElement(localName);
        }

        public void WriteEndElement()
        {
            writer.WriteEndElement();
        }

        public void WriteAttributeString(string localName, string value)
        {
            writer.WriteAttributeString(localName, value);
        }

        public string Value
        {
            get
            {
                // If writer is null it's already been retrieved
                // or it was disposed (which is a developer mistake)
                if (writer == null)
                    throw new DeveloperException("The Value of the Writer was already returned or it was Disposed");

                // Close the writer
                writer.Close();
                writer = null;

                // Now get the string
                stream.Position = 0;
                string value;
                using (StreamReader sr = new StreamReader(stream))
                {
                    value = sr.ReadToEnd();
                }

                // Dispose of the stream
                stream.Dispose();
                stream = null;
                return value;
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            if (writer != null)
            {
                writer.Close();
                writer = null;
            }
            if (stream != null)
                stream.Dispose();
        }

        #endregion
    }
}
