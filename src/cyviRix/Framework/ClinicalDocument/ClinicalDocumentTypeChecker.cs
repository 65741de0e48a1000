/*
 * Parses an XML string once and answers which kind of clinical document it is by looking for
 * templateId root values, or for other elements, directly under the root element. Every XPath
 * query uses the prefix "df" from the namespace manager built by XUtil.GetDefaultNamespaceManager.
 * When the input is null, empty or not well-formed XML, clinicalDocument stays null and every
 * check returns false. IsCcdTypeDocument combines four of the checks. IsQrdaDocument,
 * isScanDocument and ContainsNonXmlBody are only called on their own.
 */
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

using cyviRix.Framework.Xml;

namespace cyviRix.Framework.ClinicalDocument
{
    public class ClinicalDocumentTypeChecker
    {
        readonly XDocument clinicalDocument;
        readonly XmlNamespaceManager namespaceManager;

        public ClinicalDocumentTypeChecker(string xml)
        {
            // Returning early leaves both fields null. The null test at the top of each check
            // relies on this.
            if (string.IsNullOrEmpty(xml))
            {
                return;
            }

            // Only XmlException is caught. Anything else thrown in this block reaches the caller.
            try
            {
                clinicalDocument = XDocument.Parse(xml);
                namespaceManager = XUtil.GetDefaultNamespaceManager(clinicalDocument, "df");
            }
            catch (XmlException)
            {
                // Likely not an XML document.
                clinicalDocument = null;
            }
        }

        /// <summary>
        /// The checks short-circuit in the order shown. The QRDA and scan checks are not part of
        /// this result.
        /// </summary>
        public bool IsCcdTypeDocument()
        {
            if (clinicalDocument == null)
            {
                return false;
            }

            if (IsCcdaCCdDocument())
            {
                return true;
            }

            if (IsC32CcdDocument())
            {
                return true;
            }

            if (IsCcrDocument())
            {
                return true;
            }

            if (IsCarePlanDocument())
            {
                return true;
            }

            return false;
        }

        public bool IsCcrDocument()
        {
            if (clinicalDocument == null)
            {
                return false;
            }

            // Matches only when ContinuityOfCareRecord is the root element in the "df" namespace.
            var continuityOfCareRecord = clinicalDocument.XPathSelectElement("df:ContinuityOfCareRecord", namespaceManager);

            return continuityOfCareRecord != null;
        }

        public bool IsCcdaCCdDocument()
        {
            if (clinicalDocument == null)
            {
                return false;
            }

            // Because the path starts at the document node, ClinicalDocument must be the root
            // element, and the root attribute must match the whole string exactly.
            var nonBlankDoc = clinicalDocument.XPathSelectElement("df:ClinicalDocument/df:templateId[@root='2.16.840.1.113883.10.20.22.1.1']", namespaceManager);
            var cCdDoc2 = clinicalDocument.XPathSelectElement("df:ClinicalDocument/df:templateId[@root='2.16.840.1.113883.10.20.22.1.2']", namespaceManager);

            // This old template is no longer in use. Keep the code in, in case it is in use by some template out there.
            var accelMdDocument = clinicalDocument.XPathSelectElement("df:ClinicalDocument/df:templateId[@root='2.16.840.1.113883.10.20.6']", namespaceManager);

            // Any one of the three template ids is enough.
            return nonBlankDoc != null || cCdDoc2 != null || accelMdDocument != null;
        }


        public bool IsC32CcdDocument()
        {
            if (clinicalDocument == null)
            {
                return false;
            }

            var c32DocTemplate = clinicalDocument.XPathSelectElement("df:ClinicalDocument/df:templateId[@root='2.16.840.1.113883.3.88.11.32.1']", namespaceManager);
            var ccdModule = clinicalDocument.XPathSelectElement("df:ClinicalDocument/df:templateId[@root='2.16.840.1.113883.10.20.1']", namespaceManager);

            // This is the IHE Basic Patient Privacy Consent (BASIC) Document which was dropped from C32 document after version 2.0
            var ihe = clinicalDocument.XPathSelectElement("df:ClinicalDocument/df:templateId[@root='1.3.6.1.4.1.19376.1.5.3.1.1.1']", namespaceManager);

            // The first template id is required, together with at least one of the other two.
            return c32DocTemplate != null && (ccdModule != null || ihe != null);
        }

        public bool IsQrdaDocument()
        {
            if (clinicalDocument == null)
            {
                return false;
            }

            // This is the same template id as the first one in IsCcdaCCdDocument. A document that
            // passes this check therefore also passes IsCcdaCCdDocument, and so IsCcdTypeDocument.
            var ccdaModuleType = clinicalDocument.XPathSelectElement("df:ClinicalDocument/df:templateId[@root='2.16.840.1.113883.10.20.22.1.1']", namespaceManager);
            var qrdaI20FinalDraft = clinicalDocument.XPathSelectElement("df:ClinicalDocument/df:templateId[@root='2.16.840.1.113883.10.20.24.1.1']", namespaceManager);
            var qrdaI20HealthDraft = clinicalDocument.XPathSelectElement("df:ClinicalDocument/df:templateId[@root='2.16.840.1.113883.10.20.24.1.2']", namespaceManager);
            var qrdaIII20CatsDraft = clinicalDocument.XPathSelectElement("df:ClinicalDocument/df:templateId[@root='2.16.840.1.113883.10.20.24.1.3']", namespaceManager);

            // The first template id is required, together with at least one of the three that
            // follow.
            return ccdaModuleType != null && (qrdaI20FinalDraft != null || qrdaI20HealthDraft != null || qrdaIII20CatsDraft != null);
        }

        public bool IsCarePlanDocument()
        {
            if (clinicalDocument == null)
            {
                return false;
            }

            // Care Plan - CCDA
            var planOfCare = clinicalDocument.XPathSelectElement("df:ClinicalDocument/df:templateId[@root='2.16.840.1.113883.10.20.22.1.15']", namespaceManager);
            return planOfCare != null;
        }

        public bool isScanDocument()
        {
            if (clinicalDocument == null)
            {
                return false;
            }

            // Scanned Document – CCDA
            var scanDocumentWithCASection = clinicalDocument.XPathSelectElement("df:ClinicalDocument/df:templateId[@root='2.16.840.1.113883.10.20.19.1']", namespaceManager);

            var documentationofOrganDonors = clinicalDocument.XPathSelectElement("df:ClinicalDocument/df:templateId[@root='2.16.840.1.113883.10.20.22.1.10']", namespaceManager);

            // Either template id on the root is enough.
            return scanDocumentWithCASection != null || documentationofOrganDonors != null;
        }

        public bool ContainsNonXmlBody()
        {
            if (clinicalDocument == null)
            {
                return false;
            }

            // Only finds a nonXMLBody that sits directly under a component child of the root
            // ClinicalDocument.
            var nonXmlBody = clinicalDocument.XPathSelectElement("df:ClinicalDocument/df:component/df:nonXMLBody", namespaceManager);
            return nonXmlBody != null;
        }
    }
}
