/*
 * Builds zip files in memory with the Ionic zip library and checks which entries ZipFileExtractor
 * returns, then checks how ClinicalDocumentTypeChecker classes documents by their template ids,
 * root element and body. Invalid input yields an empty result or false rather than an exception.
 */
using System.IO;
using System.Linq;
using System.Text;
using cyviRix.Framework.ClinicalDocument;
using cyviRix.Framework.Util;
using Ionic.Zip;
using Xunit;

namespace Framework.Tests
{
    public class ZipExtractorTests
    {
        /// <summary>
        /// Wraps the given template ids in a minimal clinical document in the HL7 v3 namespace, one
        /// templateId element per id.
        /// </summary>
        static string Cda(params string[] templateIds)
        {
            return "<?xml version=\"1.0\"?><ClinicalDocument xmlns=\"urn:hl7-org:v3\">" +
                   string.Concat(templateIds.Select(t => "<templateId root=\"" + t + "\"/>")) +
                   "<title>Summary</title></ClinicalDocument>";
        }

        [Fact]
        public void J2_DocumentsOutOfAnXdmZip()
        {
            byte[] zipBytes;
            using (var zip = new ZipFile())
            using (var ms = new MemoryStream())
            {
                zip.AddDirectoryByName("IHE_XDM/SUBSET01");
                zip.AddEntry("INDEX.HTM", "<html>index</html>");
                zip.AddEntry("README.TXT", "line 1\nline 2");
                // The metadata file and the index page are part of the XDM layout and must not
                // come back as documents.
                zip.AddEntry("IHE_XDM/SUBSET01/METADATA.XML", Cda("2.16.840.1.113883.10.20.22.1.1"));
                zip.AddEntry("IHE_XDM/SUBSET01/DOC0001.XML", Cda("2.16.840.1.113883.10.20.22.1.1", "2.16.840.1.113883.10.20.22.1.2"));
                zip.AddEntry("IHE_XDM/SUBSET01/OTHER.XML", "<other/>");
                zip.AddEntry("IHE_XDM/SUBSET01/SCAN.PDF", new byte[] { 37, 80, 68, 70 });
                zip.Save(ms);
                zipBytes = ms.ToArray();
            }

            Assert.True(ZipFileExtractor.IsZipFile(zipBytes));
            // Only the readme, the clinical document and the PDF are returned, in the order they
            // were added.
            var docs = new ZipFileExtractor(extractOnlyIfXdmZipFile: true).Extract(zipBytes);

            Assert.Equal(new[] { "README.TXT", "DOC0001.XML", "SCAN.PDF" }, docs.Select(d => d.FileName));
            // The readme's "\n" line breaks come back as Environment.NewLine.
            Assert.Equal("line 1" + System.Environment.NewLine + "line 2", docs[0].Document);
            Assert.Equal("text/plain", docs[0].ContentType);
            Assert.Contains("<title>Summary</title>", docs[1].Document);
            Assert.Equal("application/pdf", docs[2].ContentType);
            Assert.Equal(new byte[] { 37, 80, 68, 70 }, docs[2].Content);

            // A zip without the IHE_XDM folder gives nothing when extraction is limited to XDM
            // zips.
            Assert.Empty(new ZipFileExtractor(extractOnlyIfXdmZipFile: true).Extract(Zip("a.xml", Cda("2.16.840.1.113883.10.20.22.1.1"))));
            // Bytes that are not a zip give an empty result, even without the XDM limit.
            Assert.Empty(new ZipFileExtractor().Extract(Encoding.ASCII.GetBytes("not a zip")));
        }

        /// <summary>
        /// Makes a zip holding one text entry, for the non-XDM case.
        /// </summary>
        static byte[] Zip(string name, string content)
        {
            using (var zip = new ZipFile())
            using (var ms = new MemoryStream())
            {
                zip.AddEntry(name, content);
                zip.Save(ms);
                return ms.ToArray();
            }
        }

        [Fact]
        public void J2_ClinicalDocumentType()
        {
            Assert.True(new ClinicalDocumentTypeChecker(Cda("2.16.840.1.113883.3.88.11.32.1", "2.16.840.1.113883.10.20.1")).IsCcdTypeDocument());
            // The first template id alone is not enough; the second one must be present too.
            Assert.False(new ClinicalDocumentTypeChecker(Cda("2.16.840.1.113883.3.88.11.32.1")).IsCcdTypeDocument());
            Assert.True(new ClinicalDocumentTypeChecker("<ContinuityOfCareRecord xmlns=\"urn:astm-org:CCR\"/>").IsCcrDocument());
            Assert.True(new ClinicalDocumentTypeChecker(Cda("2.16.840.1.113883.10.20.22.1.15")).IsCarePlanDocument());
            var scan = new ClinicalDocumentTypeChecker(Cda("2.16.840.1.113883.10.20.19.1").Replace("<title>", "<component><nonXMLBody/></component><title>"));
            // A document with a nonXMLBody component counts as a scan and is not a CCD.
            Assert.True(scan.isScanDocument() && scan.ContainsNonXmlBody() && !scan.IsCcdTypeDocument());
            // Text that is not XML gives false instead of throwing.
            Assert.False(new ClinicalDocumentTypeChecker("not xml").IsCcdTypeDocument());
        }
    }
}
