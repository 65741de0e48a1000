/*
 * Extension and static helpers over LINQ to XML that read attributes and XPath-selected element
 * text into typed values, build namespace managers, convert XElement to XmlElement, edit
 * attributes and child elements, and parse text with an optional repair loop. All typed reads go
 * through ConvertValue(Type, string), which maps text to Guid, dates, enums, colors, nullables and
 * IConvertible types. The generic readers return the caller's default for missing nodes or empty
 * text. TryParse drives the private Fix methods: each XmlException's line and position choose an
 * attribute value or an element text to escape, and parsing is retried until it succeeds or stops
 * making progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using cyviRix.Framework.Types;
using System.Drawing;
using Neo.Core;
using System.Net;
using System.Security;
using System.Windows.Forms;

namespace cyviRix.Framework.Xml
{
	/// <summary>
	/// Contains a bunch of extension methods to read/write values to/from an XElement
	/// fast and easily
	/// </summary>
	public static class XUtil
	{
		#region Value Converter
		
		/// <summary>
		/// Converts a string value to the specified type
		/// </summary>
		/// <param name="type"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public static object ConvertValue(Type type, string value)
		{
			// Null or empty text always yields null, which the generic overload turns into the
			// caller's default.
			if (string.IsNullOrEmpty(value))
				return null;

			// Branches are tested in order and the first match returns. Bool accepts "1" and "0"
			// as well as whatever Convert.ToBoolean takes. Int maps "true" and "false" to 1 and 0, and
			// other text drops through to Convert.ChangeType at the end. The int?, double? and
			// short? types are parsed directly because Convert.ChangeType does not accept Nullable
			// target types. Enums parse by name or by number.
			if (type == typeof(Guid))
			{
				// new Guid throws FormatException on malformed text; none of these branches catch
				// parse errors.
				return new Guid(value);
			}
			else if (type == typeof(PrmDateTime))
				return new PrmDateTime(DateTime.Parse(value));
			else if (type == typeof(NeoDate))
			{
				return new NeoDate(value);
			}
			else if (type == typeof(string))
				return value;
			else if (type == typeof(bool))
				// try to read a boolean for different representations of boolean
				// example: 1, true, 0
				return value == "1" || (value != "0" && Convert.ToBoolean(value));
			else if (type == typeof(Type))
				return Type.GetType(value);
			else if (type == typeof(int))
			{
				// convert boolean text to its int value
				if (value.ToLower() == "false")
					return 0;
				else if (value.ToLower() == "true")
					return 1;
			}
			else if (type == typeof(int?))
				return Convert.ToInt32(value);
			else if (type == typeof(double?))
				return Convert.ToDouble(value);
			else if (type == typeof(short?))
				return Convert.ToInt16(value);
			
			else if (type.IsEnum)
				return Enum.Parse(type, value);
			else if (typeof(Color).IsAssignableFrom(type))
			{
				// Integer text is taken as a packed ARGB value, e.g. "-16777216" gives opaque
				// black; any other text is looked up as a color name.
				int colorValue;
				// we have just a number
				if (Int32.TryParse(value, out colorValue))
					return Color.FromArgb(colorValue);
				// we have the name of the color as string
				else
					return Color.FromName(value.ToString());
			}

			// Every other type, including int text that is not a boolean word, goes through
			// Convert.ChangeType with the current culture, and text the type cannot parse (e.g.
			// "abc" for int) throws.
			return Convert.ChangeType(value, type);
		}
		
		/// <summary>
		/// A generic function to convert a value to type T
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="value"></param>
		/// <param name="defaultValue"></param>
		/// <returns></returns>
		public static T ConvertValue<T>(string value, T defaultValue)
		{
			var result = ConvertValue(typeof(T), value);

			// Only empty input yields null here, so ConvertValue<int>("", 5) returns 5, while
			// ConvertValue<int>("true", 0) returns 1 through the int branch.
			if (result == null || result == DBNull.Value)
				return defaultValue;

			// The cast unboxes the converted object, so T must match the type ConvertValue
			// produced; a boxed int also unboxes into int?.
			return (T)result;
		}
		#endregion

		#region Count
		/// <summary>
		/// Counts direct child elements only, not deeper descendants or text nodes.
		/// </summary>
		public static int Count(this XElement element)
		{
			return element.Elements().Count();
		}
		#endregion

		#region Standard Functions

		/// <summary>
		/// Creates a new XmlNamespaceManager for the specified XML docuement using the specified
		/// list of namespaces.
		/// </summary>
		/// <param name="doc">The XML document</param>
		/// <param name="xmlNamespaces">The list of namespaces</param>
		/// <returns></returns>
		public static XmlNamespaceManager CreateXmlNameSpaceManager(XDocument doc, IEnumerable<Tuple<string, string>> xmlNamespaces)
		{

			// XmlNamespaceManager needs a name table, which is taken from a reader created over
			// the document.
			var nameTable = doc.CreateReader().NameTable;

			var ns = new XmlNamespaceManager(nameTable);

			// Each tuple is (prefix, URI); a pair with an empty prefix or an empty URI is skipped
			// rather than registered.
			var xlist = xmlNamespaces.Where(xns => !string.IsNullOrEmpty(xns.Item1) && !string.IsNullOrEmpty(xns.Item2));

			foreach (var entry in xlist)
			{
				ns.AddNamespace(entry.Item1, entry.Item2);
			}

			return ns;
		}
		
		#endregion

		#region Read Value Functions

	
		/// <summary>
		/// Reads and converts an attribute of an element to type T
		/// or returns "defaultValue" if the attribute does not exist or
		/// if no conversion possible
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="element"></param>
		/// <param name="defaultValue"></param>
		/// <returns></returns>
		public static T GetAttributeValue<T>(this XElement element, string attributeName, T defaultValue = default(T))
		{
			// A null element, a missing attribute or an empty value all return defaultValue; text
			// that fails to convert throws from ConvertValue instead of falling back.
			if (element == null)
				return defaultValue;

			var att = element.Attribute(attributeName);

			// check if attribute exist
			if (att == null)
				return defaultValue;
			
			var value = att.Value;
			if (string.IsNullOrEmpty(value))
				return defaultValue;

			return ConvertValue<T>(value, defaultValue);
		}

		/// <summary>
		/// Reads the vsalue of the specified attribute
		/// </summary>
		/// <param name="element"></param>
		/// <param name="attributeName"></param>
		/// <returns></returns>
		public static string GetAttributeValue(this XElement element, string attributeName)
		{
			// Never returns null: a null element, a missing attribute or an absent value all give
			// an empty string, so a missing attribute cannot be told apart from an empty one.
			if (element == null)
				return string.Empty;

			var att = element.Attribute(attributeName);

			// check if attribute exist
			if (att == null)
				return string.Empty;

			var value = att.Value;
			if (value == null)
				return string.Empty;

			return value;
		}

		public static object GetAttributeValue(this XElement element, Type type, string attributeName)
		{
			// Returns null rather than a default for a missing or empty value; otherwise returns
			// the boxed result of ConvertValue.
			if (element == null)
				return null;

			var att = element.Attribute(attributeName);

			// check if attribute exist
			if (att == null)
				return null;

			var value = att.Value;
			if (string.IsNullOrEmpty(value))
				return null;

			return ConvertValue(type, value);
		}

		/// <summary>
		/// Creates a new default namespace manager.
		/// </summary>
		/// <param name="doc">The XML document.</param>
		/// <param name="ns">The namespace name.</param>
		/// <returns></returns>
		public static XmlNamespaceManager GetDefaultNamespaceManager(XDocument doc, string ns)
		{
			// The caller's prefix is bound to the root's default namespace, so XPath can reach
			// default-namespace elements, which unprefixed XPath names never match.
			var nameTable = doc.CreateReader().NameTable;

			if (nameTable == null)
				return null;

			var result = new XmlNamespaceManager(nameTable);
			var root = doc.Root;
			// With no root element there is no namespace to map, so null is returned instead of an
			// empty manager.
			if (root == null)
				return null;

			result.AddNamespace(ns, root.GetDefaultNamespace().ToString());

			return result;
		}

		/// <summary>
		/// Returns the value of an element attribute using a standard XPath
		/// with namespaces search.
		/// </summary>
		/// <param name="doc">The XML document.</param>
		/// <param name="element">The element.</param>
		/// <param name="attribute">The attribute.</param>
		/// <param name="namespaceManager">The namespace manager.</param>
		/// <returns></returns>
		public static string GetElementAttributeValue(XDocument doc, string element, string attribute, XmlNamespaceManager namespaceManager)
		{
			string res = "";
			// Only the first element the XPath selects is read; an unmatched path or a missing
			// attribute both give an empty string.
			var xeResult = doc.XPathSelectElement(element, namespaceManager);

			if (xeResult == null)
				return res;

			var xa = xeResult.Attribute(attribute);
			if (xa != null)
				res = xa.Value;

			return res;
		}

		/// <summary>
		/// Returns the value of an element attribute using a standard XPath.
		/// </summary>
		/// <param name="doc">The XML document</param>
		/// <param name="element">The element.</param>
		/// <param name="attribute">The attribute.</param>
		/// <returns></returns>
		public static string GetElementAttributeValue(XDocument doc, string element, string attribute)
		{
			string res = "";
			// Behaves like the namespaced overload, for paths without prefixes.
			var xeResult = doc.XPathSelectElement(element);

			if (xeResult == null)
				return res;

			var xa = xeResult.Attribute(attribute);
			if (xa != null)
				res = xa.Value;

			return res;
		}

		/// <summary>
		/// Returns a collection of XElement from a standard XPath with namespaces search.
		/// </summary>
		/// <param name="doc">The XML document</param>
		/// <param name="node">The node.</param>
		/// <param name="attribute">The attribute.</param>
		/// <param name="namespaceManager">The namespace manager.</param>
		/// <returns></returns>
		public static IEnumerable<XElement> GetElements(XDocument doc, string node, string attribute, XmlNamespaceManager namespaceManager)
		{
			var xes = doc.XPathSelectElements(node, namespaceManager);

			return xes;
		}

		/// <summary>
		/// Returns the value of an element text using a standard XPath
		/// with namespaces search.
		/// </summary>
		/// <param name="doc">The XML document.</param>
		/// <param name="element">The element.</param>
		/// <param name="namespaceManager">The namespace manager.</param>
		/// <returns></returns>
		public static string GetElementText(XDocument doc, string element, XmlNamespaceManager namespaceManager)
		{
			// Value joins all descendant text, so for an element with children it returns their
			// text run together without separators.
			var xeResult = doc.XPathSelectElement(element, namespaceManager);
			if (xeResult == null)
				return "";

			return xeResult.Value;
		}

		/// <summary>
		/// Returns the value of an element text using a standard XPath.
		/// </summary>
		/// <param name="doc">The XML document</param>
		/// <param name="element">The element.</param>
		/// <returns></returns>
		public static string GetElementText(XDocument doc, string element)
		{
			var xeResult = doc.XPathSelectElement(element);
			if (xeResult == null)
				return "";

			return xeResult.Value;
		}
		
		/// <summary>
		/// Reads and converts an element text value.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="root"></param>
		/// <param name="xpath"></param>
		/// <param name="defaultValue"></param>
		/// <returns></returns>
		public static T GetElementValue<T>(XElement root, string xpath, T defaultValue = default(T))
		{
			if (root == null)
				return defaultValue;

			// The XPath is evaluated relative to root; only the first match is used, and an
			// element with empty text falls back to defaultValue.
			var result = root.XPathSelectElements(xpath).FirstOrDefault();

			if (result == null || string.IsNullOrEmpty(result.Value))
				return defaultValue;

			// Resolves to the generic ConvertValue<T>(string, T) by inference, so unparsable text
			// throws rather than returning the default.
			return ConvertValue(result.Value, defaultValue);
		}

		/// <summary>
		/// Reads and converts an element text value using a standard XPath
		/// with namespaces search.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="root">The element root.</param>
		/// <param name="xpath">The XPath.</param>
		/// <param name="namespaceManager">The namespace manager.</param>
		/// <param name="defaultValue">The default value.</param>
		/// <returns></returns>
		public static T GetElementValue<T>(XElement root, string xpath, XmlNamespaceManager namespaceManager, T defaultValue = default(T))
		{
			if (root == null)
				return defaultValue;

			// Prefixed names in xpath are resolved through namespaceManager; a prefix it does not
			// define makes the XPath evaluation throw.
			var result = root.XPathSelectElements(xpath, namespaceManager).FirstOrDefault();

			if (result == null || string.IsNullOrEmpty(result.Value))
				return defaultValue;

			return ConvertValue(result.Value, defaultValue);
		}

		/// <summary>
		/// Gets the element value.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="xdoc">The xdoc.</param>
		/// <param name="xpath">The xpath.</param>
		/// <param name="defaultValue">The default value.</param>
		/// <returns></returns>
		public static T GetElementValue<T>(XDocument xdoc, string xpath, T defaultValue = default(T))
		{
			// Evaluation starts at the root element, not the document node, so paths are relative
			// to the root; a document without a root returns defaultValue.
			return GetElementValue<T>(xdoc.Root, xpath, defaultValue);
		}

		/// <summary>
		/// Gets the element value.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="xdoc">The xdoc.</param>
		/// <param name="xpath">The xpath.</param>
		/// <param name="namespaceManager">The namespace manager.</param>
		/// <param name="defaultValue">The default value.</param>
		/// <returns></returns>
		public static T GetElementValue<T>(XDocument xdoc, string xpath, XmlNamespaceManager namespaceManager, T defaultValue = default(T))
		{
			return GetElementValue<T>(xdoc.Root, xpath, namespaceManager, defaultValue);
		}

		#endregion

		#region Element Selector

		/// <summary>
		/// Selects a sub element based on the element and an attribute name.
		/// </summary>
		/// <param name="root"></param>
		/// <param name="elementName"></param>
		/// <param name="attributeName"></param>
		/// <returns></returns>
		public static XElement GetElementWithAttribute(this XElement parentElement, string elementName, string attributeName)
		{
			if (parentElement == null)
				return null;

			// Picks the first child with the given name that carries the attribute at all,
			// whatever its value; returns null if there is none.
			var el = parentElement.Elements(elementName)
				.FirstOrDefault(e => e.Attributes(attributeName).Count() > 0);

			return el;
		}

		/// <summary>
		/// Reads a child element value based on the element and an attribute name.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="root"></param>
		/// <param name="elementName"></param>
		/// <param name="attributeName"></param>
		/// <param name="defaultValue"></param>
		/// <returns></returns>
		public static T GetElementWithAttributeValue<T>(this XElement parentElement, string elementName, 
			string attributeName, T defaultValue = default(T))
		{
			if (parentElement == null)
				return defaultValue;

			var el = parentElement.Elements(elementName)
				.FirstOrDefault(e => e.Attributes(attributeName).Count() > 0);

			if (el == null)
				return defaultValue;
			
			// Reuses the typed attribute reader, so an empty attribute value still returns
			// defaultValue.
			return el.GetAttributeValue<T>(attributeName, defaultValue);
		}

		/// <summary>
		/// Returns all child xml element(s) having the specified attribute and value.
		/// </summary>
		/// <param name="root"></param>
		/// <param name="attributeName"></param>
		/// <param name="attributeValue"></param>
		/// <returns></returns>
		public static IEnumerable<XElement> GetElementsWithAttribute(this XElement parentElement,
			string attributeName, string attributeValue)
		{
			// Only direct children are checked, and parentElement must not be null. A child
			// without the attribute reads as an empty string, so it matches when attributeValue is
			// empty.
			var els = parentElement.Elements().Where(e => e.GetAttributeValue(attributeName) == attributeValue);

			return els;
		}
		
		#endregion
		#region Parsing Functions

		/// <summary>
		/// Parse a string to an XML element
		/// returns NULL if string empty or invalid
		/// </summary>
		/// <param name="text"></param>
		/// <returns></returns>
		public static XElement Parse(string text)
		{
			// Invalid text makes XElement.Parse throw XmlException; only null or empty text
			// returns null. TryParse is the variant that returns null for bad XML.
			if (!string.IsNullOrEmpty(text))
				return XElement.Parse(text);

			return null;
		}

		/// <summary>
		/// Replaces special characters with valid XML characters.
		/// </summary>
		/// <param name="xml">source xml</param>
		/// <returns></returns>
		public static string ReplaceXmlSpecialCharacters(string xml)
		{
			string unsafeXml = xml;
			// SecurityElement.Escape replaces <, >, &, double and single quotes with entity
			// references, e.g. "a<b" becomes "a&lt;b".
			return SecurityElement.Escape(unsafeXml);
		}

		/// <summary>
		/// Replaces special XML characters with real characters
		/// </summary>
		/// <param name="escapedxml">escapedxml</param>
		/// <returns>encodedxml</returns>
		public static string XmlSpecialCharactersUnescape(string escapedxml)
		{
			// HtmlDecode also decodes HTML named and numeric entities, so it accepts more than
			// ReplaceXmlSpecialCharacters produces.
			return WebUtility.HtmlDecode(escapedxml);
		}

		/// <summary>
		/// Selects elements using the specified xpath expression
		/// </summary>
		/// <param name="el"></param>
		/// <param name="xpath"></param>
		/// <returns></returns>
		public static XmlElement[] SelectNodes(XElement sections, string xpath)
		{
			// The string is matched as the name of direct child elements, not evaluated as an
			// XPath expression; e.g. "section" takes the children named section.
			var parsedElements = sections.Elements(xpath);

			// Each match is loaded into its own new XmlDocument, so the returned elements belong
			// to different documents.
			return parsedElements.Select(ToXmlElement).ToArray();
		}

		/// <summary>
		/// Convert a LINQXElement to an XmlElement
		/// </summary>
		/// <param name="el"></param>
		/// <returns></returns>
		public static XmlElement ToXmlElement(XElement el)
		{
			// A fresh XmlDocument is loaded from the element and its root is returned. Putting it
			// into another XmlDocument needs ImportNode or the overload that takes a document.
			var doc = new XmlDocument();
			using (var reader = el.CreateReader())
			{
				doc.Load(reader);

				return doc.DocumentElement;
			}
		}

		/// <summary>
		/// Converts the LINQXElement to an XmlElement using
		/// the specified XML document.
		/// </summary>
		/// <param name="element"></param>
		/// <param name="doc"></param>
		/// <returns></returns>
		public static XmlElement ToXmlElement(this XElement element, XmlDocument doc)
		{
			using (var reader = element.CreateReader())
			{
				// ReadNode creates the node owned by doc but does not attach it; the caller
				// decides where it goes.
				return doc.ReadNode(reader) as XmlElement;
			}
		}

		/// <summary>
		/// Appends the specified element as child of the specified parent.
		/// </summary>
		/// <param name="element"></param>
		/// <param name="parent"></param>
		/// <returns></returns>
		public static XmlElement AppendXmlElement(this XElement element, XmlElement parent)
		{
			using (var reader = element.CreateReader())
			{
				// Creating the node through the parent's owner document lets AppendChild accept it
				// without an import; a node from another document would make AppendChild throw.
				var el = parent.OwnerDocument.ReadNode(reader) as XmlElement;
				parent.AppendChild(el);

				return el;
			}
		}
		
		#endregion

		#region SetAttributeValue
		public static void SetAttributeValue<T>(this XElement element, XName name, T value, bool createIfNotExist)
		{
			// An existing attribute is overwritten. A missing one is added only when
			// createIfNotExist is true; otherwise the call does nothing. value must not be null
			// because ToString is called on it.
			if (element == null)
				return;

			var att = element.Attribute(name);

			if (att != null)
				// for enums we need to use ToString
				att.Value = value.ToString();
			else if (createIfNotExist)
			{
				att = new XAttribute(name, value.ToString());
				element.Add(att);
			}
		}
		#endregion

		#region Element & Attribute Extensions
		/// <summary>
		/// test if the specified element has the attribute (Safe for NULL)
		/// </summary>
		/// <param name="element"></param>
		/// <param name="attributeName"></param>
		/// <returns></returns>
		public static bool HasAttribute(this XElement element, string attributeName)
		{
			if (element == null)
				return false;

			// Compares local names only, so an attribute in any namespace with that local name
			// counts, unlike element.Attribute(name).
			return element.Attributes().Any(s => s.Name.LocalName.Equals(attributeName));
		}

		/// <summary>
		/// Removes an attribute
		/// </summary>
		/// <param name="element"></param>
		/// <param name="attributeName"></param>
		public static bool RemoveAttribute(this XElement element, string attributeName)
		{
			// element must not be null. Returns whether an attribute of that name without a
			// namespace existed and was removed.
			var at = element.Attribute(attributeName);
			if (at == null)
				return false;

			at.Remove();
			return true;
		}
		
		/// <summary>
		/// Takes the specified target element and "promotes" it to an attribute of
		/// the current element (the target element is removed). If no target element is found, a null
		/// value is returned.
		/// </summary>
		/// <param name="element"></param>
		/// <param name="name"></param>
		/// <returns></returns>
		public static string ConvertElementToAttribute(this XElement element, string name)
		{
			// Only the first direct child with that name is used. Its full text becomes the
			// attribute, replacing any attribute of the same name; e.g. <a><id>7</id></a> becomes
			// <a id="7"/> and "7" is returned.
			var targetElement = element.Element(name);

			if (targetElement == null)
				return null;

			element.SetAttributeValue(name, targetElement.Value);

			targetElement.Remove();

			// The detached element keeps its content, so its Value can still be returned after
			// Remove.
			return targetElement.Value;
		}
		#endregion

		#region XElement Extensions

		/// <summary>
		/// Copies the attributes of the source element to the destination element.
		/// </summary>
		/// <param name="src"></param>
		/// <param name="dst"></param>
		/// <param name="replace"></param>
		public static void CopyAttributesTo(this XElement src, XElement dst, bool replace = true)
		{
			if (src == null || dst == null)
				return;

			// When replace is false, attributes already on dst keep their values and only the
			// missing ones are copied.
			foreach (var att in src.Attributes())
			{
				var xatt = dst.Attribute(att.Name);
				if (xatt == null || replace)
					dst.SetAttributeValue(att.Name, att.Value);
			}
		}

		/// <summary>
		/// Returns child element or creates it if it doesn't exist
		/// </summary>
		/// <param name="root"></param>
		/// <param name="name"></param>
		/// <param name="create"></param>
		/// <returns></returns>
		public static XElement Element(this XElement root, XName name, bool create)
		{
			// When create is false this behaves like XElement.Element and may return null; when
			// create is true a new empty child is appended at the end of root.
			var item = root.Element(name);

			if (item == null & create)
			{
				// create anyway
				item = new XElement(name);
				// add to root
				root.Add(item);
			}

			return item;
		}
		/// <summary>
		/// Fixes the value.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="line">The line.</param>
		/// <param name="pos">The pos.</param>
		private static bool FixValue(ref string value, int line, int pos)
		{
			// Walks the text counting 1-based line and column, as XmlException reports them, with
			// both CRLF and LF ending a line. The character at the reported position is passed to
			// FixValueBetweenGtLt. Returns false if the position lies beyond the text.
			int currLine = 1;
			int currPos = 1;

			for (int i = 0; i < value.Length; i++)
			{
				if (value[i] == '\r' && (i < (value.Length - 1)) && value[i + 1] == '\n')
				{
					currLine++;
					currPos = 1;
					// Skips the LF of a CRLF pair so the pair counts as one line break.
					i++;
				}
				else if (value[i] == '\n')
				{
					// The reported position can fall on a bare LF, so the position is checked
					// before the line counter moves on.
					if (currLine == line && currPos == pos)
					{
						return FixValueBetweenGtLt(ref value, i);
					}

					currLine++;
					currPos = 1;
				}
				else
				{
					if (currLine == line && currPos == pos)
					{
						return FixValueBetweenGtLt(ref value, i);
					}

					currPos++;
				}
			}

			return false;
		}

		/// <summary>
		/// Fixes the value between gt lt.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="i">The i.</param>
		private static bool FixValueBetweenGtLt(ref string value, int i)
		{
			// Escapes the text between the nearest '>' at or before i and the nearest '<' at or
			// after i. Example: in "<a>x & y</a>" with i on '&' (index 5), start is 2 and end is
			// 8, so "x & y" becomes "x &amp; y" and the result is "<a>x &amp; y</a>".
			int start = -1;
			int end = -1;
			int j;

			for (j = i; j >= 0; j--)
			{
				if (value[j] == '>')
				{
					start = j;
					break;
				}
			}

			for (j = i; j < value.Length; j++)
			{
				if (value[j] == '<')
				{
					end = j;
					break;
				}
			}

			// If either delimiter is missing, the text is left unchanged and false is returned.
			if (start != -1 && end != -1 && start != end)
			{
				value = string.Format("{0}{1}{2}", value.Substring(0, start + 1),
					@ReplaceXmlSpecialCharacters(value.Substring(start + 1, end - start - 1)),
					value.Substring(end));
				return true;
			}

			return false;
		}


		/// <summary>
		/// Fixes the attribute.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="line">The line.</param>
		/// <param name="pos">The pos.</param>
		private static bool FixAttribute(ref string value, int line, int pos)
		{
			// Finds the reported line and column by walking the text, then escapes the span
			// between the nearest double quotes around that position, which repairs an attribute
			// value. Example: in <a b="x<y"/> an error at '<' finds the two quotes and the value
			// becomes x&lt;y.
			int currLine = 1;
			int currPos = 1;

			for (int i = 0; i < value.Length; i++)
			{
				if (value[i] == '\r' && (i < (value.Length - 1)) && value[i + 1] == '\n')
				{
					currLine++;
					currPos = 1;
					i++;
				}
				else if (value[i] == '\n')
				{
					currLine++;
					currPos = 1;
				}
				else
				{
					if (currLine == line && currPos == pos)
					{
						int start = -1;
						int end = -1;
						int j;

						for (j = i; j >= 0; j--)
						{
							if (value[j] == '\"')
							{
								start = j;
								break;
							}
						}

						for (j = i; j < value.Length; j++)
						{
							if (value[j] == '\"')
							{
								end = j;
								break;
							}
						}

						// If the position falls on a quote, start and end are the same index, and if
						// the quote before it doesn't follow '=' the position lies in element text; both
						// return false, so TryParse falls back to FixValue.
						if (start != -1 && end != -1 && start != end && value.Substring(0, start).TrimEnd().EndsWith("="))
						{
							value = string.Format("{0}{1}{2}", value.Substring(0, start + 1),
								@ReplaceXmlSpecialCharacters(value.Substring(start + 1, end - start - 1)),
								value.Substring(end));
							return true;
						}

						return false;
					}

					currPos++;
				}
			}

			return false;
		}
		#endregion
		#region HACK: Fixes invalid xml

		/// <summary>
		/// Tries to parse the given text into xml and fix it if possible
		/// </summary>
		/// <param name="text"></param>
		/// <param name="tryToFix"></param>
		/// <returns>returns NULL if not possible</returns>
		public static XElement TryParse(string text, bool tryToFix = true, IWin32Window parent = null)
		{
			// isAsked limits the prompt to once per call. lastline and lastpos keep the previous
			// error position so the loop can see that a repair made no progress.
			bool isAsked = false;
			int lastline = -1;
			int lastpos = -1;

			do
			{
				try
				{
					if (string.IsNullOrEmpty(text))
						return null;

					return XElement.Parse(text);
				}
				catch (XmlException ex)
				{
					// With tryToFix false the first XmlException returns null, so the loop never
					// repeats.
					if (!tryToFix)
						return null;

					// Without a parent window no prompt appears and the repair goes ahead
					// directly; answering No returns null.
					if (parent != null && !isAsked)
					{
						if (MessageBox.Show(parent, @"The XML document is not valid, would you like to try and fix it
" + text, "Invalid XML", MessageBoxButtons.YesNo) == DialogResult.No)
							return null;
						else
							isAsked = true;
					}

					// check if we could be in infinite loop
					if (ex.LineNumber == lastline && ex.LinePosition == lastpos)
					{
						// The same error position twice means the last repair changed nothing
						// there, so the loop gives up instead of running forever.
						return null;
					}

					// The attribute repair is tried first. Only if it finds no quoted span is the
					// element text between '>' and '<' escaped; whether that helped shows in the
					// next parse attempt.
					if (!FixAttribute(ref text, ex.LineNumber, ex.LinePosition))
						FixValue(ref text, ex.LineNumber, ex.LinePosition);

					lastline = ex.LineNumber;
					lastpos = ex.LinePosition;
				}
			}
			while (tryToFix);

			return null;
		}

		/// <summary>
		/// MoveToContent places the reader on the element. ReadInnerXml then returns the markup of
		/// its children and text without the element's own start and end tags.
		/// </summary>
		public static string InnerXml(this XElement e)
		{
			using (var r = e.CreateReader())
			{
				r.MoveToContent();

				return r.ReadInnerXml();
			}
		}
		#endregion

        #region HasElement
        /// <summary>
        /// Checks direct children by local name only, ignoring namespaces; a null element returns
        /// false.
        /// </summary>
        public static bool HasElement(this XElement element, string elementName)
        {
            if (element == null)
                return false;

            return element.Elements().Any(s => s.Name.LocalName.Equals(elementName));
        }
        #endregion
    }
}
