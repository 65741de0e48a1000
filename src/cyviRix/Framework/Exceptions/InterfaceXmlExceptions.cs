/*
 * Builds XML error reports. FormatError writes an ErrorData element with number and description
 * attributes. GetException writes one exception element per exception in the InnerException chain,
 * nesting each inner one inside its outer one, with the stack trace as CDATA.
 */
using System;
using System.Diagnostics;
using System.Xml;

namespace cyviRix.Framework.Exceptions
{
	public static class InterfaceXmlExceptions
	{
		public static XmlDocument FormatError(string errorNumber, string errorDescription)
		{
			XmlDocument doc = new XmlDocument();
			FormatError(ref doc, errorNumber, errorDescription);
			return doc;
		}

		public static void FormatError(ref XmlDocument doc, string errorNumber, string errorDescription)
		{
			XmlElement element = doc.CreateElement("ErrorData");
			element.SetAttribute("ErrorNumber", errorNumber);
			element.SetAttribute("ErrorDescription", errorDescription);
			// Goes under the existing root when there is one; an empty document takes the element
			// as its root.
			if (doc.DocumentElement != null)
			{
				doc.DocumentElement.AppendChild(element);
			}
			else
			{
				doc.AppendChild(element);
			}
		}

		public static XmlDocument GetException(Exception ex, XmlNode node)
		{
			XmlElement exceptionNode;

			if (node == null)
			{
				node = new XmlDocument();
				exceptionNode = ((XmlDocument)node).CreateElement("exception");
			}
			else
			{
				// node may be a document itself or any node inside one, so the element is created
				// by whichever document owns it.
				exceptionNode = (node as XmlDocument ?? node.OwnerDocument).CreateElement("exception");
			}

			exceptionNode.SetAttribute("message", ex.Message);
			exceptionNode.SetAttribute("source", ex.Source);
			node.AppendChild(exceptionNode);

			XmlCDataSection cdatadetail = exceptionNode.OwnerDocument.CreateCDataSection(ex.StackTrace);
			exceptionNode.AppendChild(cdatadetail);

			if (ex.InnerException != null)
			{
				GetException(ex.InnerException, exceptionNode);
			}

			// Only the outermost call, on a document, writes a trace line; nested calls receive an
			// element and return its owner document.
			if (node is XmlDocument)
			{
				Trace.WriteLine(string.Format("{0}:: Exception {1}", System.DateTime.Now.ToString(), ex.ToString()));
				return node as XmlDocument;
			}
			else
				return node.OwnerDocument;
		}

	}
}
