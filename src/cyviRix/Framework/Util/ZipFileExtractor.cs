/*
 * Unpacks an in-memory zip archive into a list of documents, keeping only entries with a known
 * extension and, optionally, only CCD-type XML. Extract resets the per-call state, returns early
 * for null or non-zip input, detects the IHE XDM layout, and then ExtractFiles sends each file
 * entry to the XML or the non-XML path. XML and .txt entries become text in Document; other known
 * types become bytes in Content. The extractedDocuments and isXdmZipFile fields carry state
 * between these steps, so one instance should not run two extractions at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ionic.Zip;

namespace cyviRix.Framework.Util
{
    public class ZipFileExtractor
    {
        public class ExtractedDocument
        {
            public class Details
            {
                /// <summary>
                /// IsText decides whether an entry is decoded as a string or kept as bytes.
                /// </summary>
                public readonly bool IsText;
                public string ContentType;

                public Details(string contentType, bool isText)
                {
                    this.ContentType = contentType;
                    this.IsText = isText;
                }
            }


            /// <summary>
            /// Keys are lowercase and include the leading dot, matching what GetDetails looks up.
            /// .xml is listed, but ExtractFiles sends XML entries down their own path before this
            /// table is checked.
            /// </summary>
            private static readonly Dictionary<string, Details> DocumentTypes = new Dictionary<string, Details>
            {
                {".txt", new Details("text/plain", true)},
                {".xml", new Details("application/xml", true)},

                {".pdf", new Details("application/pdf", false)},
                {".rtf", new Details("application/rtf", false)},
                {".doc", new Details("application/msword", false)},
                {
                    ".docx",
                    new Details("application/vnd.openxmlformats-officedocument.wordprocessingml.document", false)
                },
                {".gif", new Details("image/gif", false)},
                {".tif", new Details("image/tiff", false)},
                {".jpg", new Details("image/jpeg", false)},
                {".png", new Details("image/png", false)}
            };

            /// <summary>
            /// Content is set only for binary documents, and Document only for text and XML ones;
            /// the other stays null.
            /// </summary>
            public byte[] Content { get; private set; }
            public string ContentType { get; private set; }
            public string Document { get; private set; }
            public string FileName { get; private set; }

            public static ExtractedDocument CreateDocument(byte[] content, string contentType, string fileName)
            {
                return new ExtractedDocument
                {
                    Content = content,
                    FileName = fileName,
                    ContentType = contentType
                };
            }

            public static ExtractedDocument CreateTextDocument(string text, string contentType, string fileName, bool replaceCarriageReturnWithNewLine)
            {
                // The first replacement folds \r\n into \n, and the second turns every \n into
                // Environment.NewLine, so mixed line endings come out uniform: "a\r\nb\nc" becomes
                // "a\r\nb\r\nc" on Windows. Null or empty text, or a false flag, leaves the text
                // unchanged.
                var t = (!string.IsNullOrEmpty(text) & replaceCarriageReturnWithNewLine) ? text.Replace("\r\n", "\n").Replace("\n", Environment.NewLine) : text;

                return new ExtractedDocument
                {
                    Document = t,
                    FileName = fileName,
                    ContentType = contentType
                };
            }

            public static ExtractedDocument CreateXmlDocument(string text, string contentType, string fileName)
            {
                return new ExtractedDocument
                {
                    Document = text,
                    FileName = fileName,
                    ContentType = contentType
                };
            }

            public static Details GetDetails(string fileNameWithExtension)
            {
                // Path.GetExtension keeps the dot and the lookup lowercases it, so "scan.PNG"
                // finds ".png". A missing or unlisted extension returns null.
                var extension = Path.GetExtension(fileNameWithExtension);
                if (string.IsNullOrEmpty(extension))
                {
                    return null;
                }

                Details details;
                DocumentTypes.TryGetValue(extension.ToLower(), out details);
                return details;
            }

            public static bool IsSupported(string fileNameWithExtension)
            {
                var details = GetDetails(fileNameWithExtension);
                return details != null;
            }

            public static bool IsTextDocument(string fileNameWithExtension)
            {
                var details = GetDetails(fileNameWithExtension);

                return (details != null && details.IsText);
            }
        }

        private List<ExtractedDocument> extractedDocuments;
        private bool isXdmZipFile = false;

        /// <summary>
        /// By default only CCD-type XML is kept, archives are extracted whether or not they are
        /// XDM, and line endings in text documents are normalized.
        /// </summary>
        public ZipFileExtractor(bool extractOnlyCcdTypeXmlDocuments = true, bool extractOnlyIfXdmZipFile = false, bool replaceCarriageReturnWithNewLine = true)
        {
            this.ExtractOnlyIfXdmZipFile = extractOnlyIfXdmZipFile;
            this.ExtractOnlyCcdTypeXmlDocuments = extractOnlyCcdTypeXmlDocuments;
            this.ReplaceCarriageReturnWithNewLine = replaceCarriageReturnWithNewLine;
        }

        public bool ExtractOnlyCcdTypeXmlDocuments { get; set; }

        public bool ExtractOnlyIfXdmZipFile { get; set; }

        /// <summary>
        /// ZipFile can contains compressed files made in different environments. The environment can be Linux, Windows environments.
        /// For carriage return we need 2 common characters (\n\r). 
        /// In Linux environment the character that composes the Carriage Return is the (\n). 
        /// Doing a transference between this type of environment to an other, the carriage return would have losses.
        /// With the true value, all instances of the Carriage Return character (\n) would be replaced by the the end line character (Environment.NewLine).
        /// Avoiding this way the character loss. 
        /// With the false value, the carriage return character could be losted, and a mess could be made when the document be create.
        /// </summary>
        public bool ReplaceCarriageReturnWithNewLine { get; set; }

        public static bool IsZipFile(byte[] zipFileAsBytes)
        {
            // A null array throws here, so Extract checks for null before calling this.
            using (var memoryStream = new MemoryStream(zipFileAsBytes))
            {
                return ZipFile.IsZipFile(memoryStream, true);
            }
        }

        public List<ExtractedDocument> Extract(byte[] zipFileAsBytes)
        {
            // Both fields are reset and a new list is created on every call, so a list returned
            // earlier is not changed by later calls.
            this.isXdmZipFile = false;
            this.extractedDocuments = new List<ExtractedDocument>();
            if (zipFileAsBytes == null || !IsZipFile(zipFileAsBytes))
            {
                return extractedDocuments;
            }

            using (var zipFile = ZipFile.Read(new MemoryStream(zipFileAsBytes)))
            {
                // XDM detection must run before ExtractFiles, because the CCD filter reads
                // isXdmZipFile to decide whether to skip METADATA.XML.
                this.isXdmZipFile = IsXdmTypeZipFile(zipFile);
                if (this.ExtractOnlyIfXdmZipFile)
                {
                    if (!this.isXdmZipFile)
                    {
                        return extractedDocuments;
                    }
                }
                
                ExtractFiles(zipFile);
            }

            return extractedDocuments;
        }

        private void ExtractFiles(ZipFile zf)
        {

            foreach (var e in zf)
            {
                if (e.IsDirectory)
                {
                    continue;
                }

                // Only the file name part is kept, so folders are dropped and same-named entries
                // in different folders produce documents with the same FileName.
                var fileName = Path.GetFileName(e.FileName);
                var extension = Path.GetExtension(fileName);

                // Entries without an extension are skipped before any content is read.
                if (string.IsNullOrEmpty(extension))
                {
                    continue;
                }

                // The .xml match ignores case. Every other extension goes through the document
                // type table, which drops unknown types.
                if (0 == string.Compare(".xml", extension, StringComparison.OrdinalIgnoreCase))
                {
                    AddXmlDocument(extractedDocuments, e, fileName);
                }
                else
                {
                    AddNonXmlDocument(extractedDocuments, e, fileName);
                }
            }
        }

        private byte[] GetContents(ZipEntry e)
        {
            using (var ms = new MemoryStream())
            {
                // The whole entry is decompressed into memory.
                e.Extract(ms);
                return ms.ToArray();
            }
        }

        private string GetTextContents(ZipEntry e)
        {
            using (var ms = new MemoryStream())
            {
                e.Extract(ms);
                // Extract leaves the stream at its end, so it is rewound before reading.
                // StreamReader then decodes with its default UTF-8 and honors a byte order mark.
                ms.Position = 0;

                var sr = new StreamReader(ms);
                var contents = sr.ReadToEnd();
                return contents;
            }
        }

        private bool IsXdmTypeZipFile(ZipFile zf)
        {
            // Each directory entry whose path contains "IHE_XDM" (case-sensitive) adds one. So
            // does each file named INDEX.HTM or README.TXT in any folder, compared without case.
            // Three or more marks the archive as XDM; for example, directory entries "IHE_XDM/"
            // and "IHE_XDM/SUBSET01/" plus INDEX.HTM are enough without a README.
            var indicatorCount = 0;
            foreach (var e in zf)
            {
                if (e.IsDirectory)
                {
                    var directoryName = Path.GetDirectoryName(e.FileName);
                    if (!string.IsNullOrEmpty(directoryName) && directoryName.Contains("IHE_XDM"))
                    {
                        indicatorCount++;
                    }

                    continue;
                }

                var fileName = Path.GetFileName(e.FileName);
                if (0 == string.Compare("INDEX.HTM", fileName, StringComparison.OrdinalIgnoreCase))
                {
                    indicatorCount++;
                }

                if (0 == string.Compare("README.TXT", fileName, StringComparison.OrdinalIgnoreCase))
                {
                    indicatorCount++;
                }
            }

            return indicatorCount >= 3;
        }

        private void AddXmlDocumentIfCcdTypeDocument(List<ExtractedDocument> extractedDocument, ZipEntry e,
            string fileName)
        {
            // METADATA.XML is skipped only inside an XDM archive. Anywhere else, a file of that
            // name goes through the CCD check like any other.
            if (this.isXdmZipFile && 0 == string.Compare("METADATA.XML", fileName, StringComparison.OrdinalIgnoreCase))
            {
                // Skip IHE_XDM's XDSDocumentEntry XML file as it is an internal "metadata" format that we don't need to archive.
                return;
            }

            var text = GetTextContents(e);

            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            // The checker decides from the XML text alone, and entries it rejects are dropped
            // without any record.
            var checker = new ClinicalDocument.ClinicalDocumentTypeChecker(text);

            if (!checker.IsCcdTypeDocument())
            {
                return;
            }
            extractedDocument.Add(ExtractedDocument.CreateXmlDocument(text, "application/xml", fileName));
        }

        private void AddXmlDocument(List<ExtractedDocument> extractedDocument, ZipEntry e, string fileName)
        {
            // With the CCD filter on, the entry is handled entirely by
            // AddXmlDocumentIfCcdTypeDocument; otherwise any non-empty XML text is kept. XML text
            // never gets line-ending normalization.
            if (ExtractOnlyCcdTypeXmlDocuments)
            {
                AddXmlDocumentIfCcdTypeDocument(extractedDocuments, e, fileName);
                return;
            }

            var text = GetTextContents(e);

            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            extractedDocument.Add(ExtractedDocument.CreateXmlDocument(text, "application/xml", fileName));
        }

        private void AddNonXmlDocument(List<ExtractedDocument> extractedDocument, ZipEntry e, string fileName)
        {
            var details = ExtractedDocument.GetDetails(fileName);

            if (details == null)
            {
                return;
            }

            // Text types are decoded and go through the line-ending option. All other types are
            // kept as the raw decompressed bytes.
            if (details.IsText)
            {
                var text = GetTextContents(e);
                extractedDocument.Add(ExtractedDocument.CreateTextDocument(text, details.ContentType, fileName, replaceCarriageReturnWithNewLine: ReplaceCarriageReturnWithNewLine));
            }
            else
            {
                var contents = GetContents(e);
                extractedDocument.Add(ExtractedDocument.CreateDocument(contents, details.ContentType, fileName));
            }
        }

    }

}
