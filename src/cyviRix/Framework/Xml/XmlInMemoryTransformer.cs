/*
 * Applies a stylesheet held as a string to XML text and returns the result as an XDocument.
 * Transform strips backslashes from the input and parses it. When a namespace is configured, it
 * declares an hl7 prefix for that namespace on the root. It then compiles the stylesheet, which
 * happens again on every call, writes the transform output to a string and parses that string.
 * XML, XSLT and ArgumentNullException errors come back wrapped in DeveloperException.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Xsl;

using cyviRix.Framework.Exceptions;

namespace cyviRix.Framework.Xml
{
    public class XmlInMemoryTransformer
    {
        private readonly string xmlNamespaceName;

        private readonly string xslt;

        public XmlInMemoryTransformer(string xmlNamespaceName, string xslt)
        {
            this.xmlNamespaceName = xmlNamespaceName;
            this.xslt = xslt;
        }

        /// <summary>
        /// Transforms a string containing xml into a new xml document using a preconfigured xsl transform.
        /// </summary>
        /// <param name="xml">Contains xml to transform.</param>
        /// <returns>Transformed XDocument.</returns>
        public XDocument Transform(string xml)
        {
            try
            {
                var document = this.CreateDocumentFromXml(xml);
                var compiledTransform = this.LoadXslt();
                return this.TransformDocument(compiledTransform, document);
            }
            catch (XmlException xmlEx)
            {
                throw new DeveloperException("XML Transform Error", xmlEx);
            }
            catch (XsltException xsltEx)
            {
                throw new DeveloperException("XML Transform Error", xsltEx);
            }
            catch (System.ArgumentNullException anEx)
            {
                throw new DeveloperException("XML Transform Error", anEx);
            }
        }

        private XDocument CreateDocumentFromXml(string xml)
        {
            // Every backslash is removed before parsing, so <a>C:\x</a> becomes <a>C:x</a>. A null
            // xml throws NullReferenceException here, and the catch clauses in Transform do not
            // handle that exception type.
            var document = XDocument.Parse(xml.Replace(@"\", string.Empty));

            this.AddNamespace(document);

            return document;
        }

        private void AddNamespace(XDocument document)
        {
            // Nothing is added when the document has no root or no namespace was configured.
            if (document.Root == null || string.IsNullOrEmpty(this.xmlNamespaceName))
            {
                return;
            }

            XNamespace hl7Namespace = this.xmlNamespaceName;
            // Only the prefix is declared, and element namespaces stay unchanged. A root that
            // already has an xmlns:hl7 attribute makes Add throw InvalidOperationException.
            document.Root.Add(new XAttribute(XNamespace.Xmlns + "hl7", hl7Namespace));
        }

        private XslCompiledTransform LoadXslt()
        {
            var compiledTransform = new XslCompiledTransform();
            using (var sr = new StringReader(this.xslt))
            using (var xmlReader = XmlReader.Create(sr))
            {
                compiledTransform.Load(xmlReader);
                return compiledTransform;
            }
        }

        private XDocument TransformDocument(XslCompiledTransform compiledTransform, XDocument document)
        {
            string output;
            using (var sr = new StringReader(document.ToString()))
            using (var xmlReader = XmlReader.Create(sr))
            {
                using (StringWriter writer = new StringWriter())
                {
                    // The null argument list means the stylesheet receives no parameters or
                    // extension objects.
                    compiledTransform.Transform(xmlReader, null, writer);
                    output = writer.ToString();
                }
            }

            // The output must be a single well-formed document, so text-only or multi-root output
            // throws XmlException here, which Transform wraps.
            return XDocument.Parse(output);
        }
    }
}
