/*
 * Static helpers for building file names and comparing extensions. They add or change extensions,
 * replace characters that Path.GetInvalidFileNameChars rejects, build GUID-based names and compare
 * extensions case-insensitively. For a null or empty file name, every method except
 * GetPathFromFile returns an empty string. DoExtensionsMatch falls back to comparing only the last
 * dot-separated segment.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace cyviRix.Framework.Util
{
    public static class FileNameHelper
    {
        private const string PlatformIndependentInvalidCharacters = @"^(([a-zA-Z]:|\\)\\)?(((\.)|(\.\.)|([^\\/:\*\?""\|<>\. ](([^\\/:\*\?""\|<>\. ])|([^\\/:\*\?""\|<>]*[^\\/:\*\?""\|<>\. ]))?))\\)*[^\\/:\*\?""\|<>\. ](([^\\/:\*\?""\|<>\. ])|([^\\/:\*\?""\|<>]*[^\\/:\*\?""\|<>\. ]))?$";

        /// <summary>
        /// Accepts the extension with or without a leading dot: ("report", "pdf") and ("report",
        /// ".pdf") both give "report.pdf"; an existing extension is kept, so ("a.txt", "pdf") gives
        /// "a.txt.pdf".
        /// </summary>
        public static string AddExtensionToFile(string fileName, string extension, bool returnEmptyIfNoExtension = true)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return string.Empty;
            }
            if (string.IsNullOrEmpty(extension))
            {
                return returnEmptyIfNoExtension ? string.Empty : fileName;
            }

            return extension[0].Equals('.') ? fileName + extension : fileName + "." + extension;
        }

        public static string CreateFileNameWithNewExtension(string fileName, string extension, bool returnEmptyIfNoExtension = true)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return string.Empty;
            }
            if (string.IsNullOrEmpty(extension))
            {
                return returnEmptyIfNoExtension ? string.Empty : fileName;
            }

            // Replaces only the last extension, so ("a.txt", "pdf") gives "a.pdf" and "b.tar.gz"
            // keeps ".tar".
            return Path.ChangeExtension(fileName, extension);
        }

        /// <summary>
        /// For "a.PDF" and "pdf", ".PDF" differs from "pdf" directly, but the trimmed segments
        /// "PDF" and "pdf" match, so the name is returned unchanged; "a.txt" with "pdf" gives
        /// "a.txt.pdf".
        /// </summary>
        public static string AppendExtensionIfMissing(string fileName, string extension)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return string.Empty;
            }
            if (string.IsNullOrEmpty(extension))
            {
                return fileName;
            }

            if (Path.HasExtension(fileName))
            {
                var fileExt = Path.GetExtension(fileName);
                if (DoExtensionsMatch(fileExt, extension))
                {
                    return fileName;
                }
            }
            
            return AddExtensionToFile(fileName, extension);
        }

        /// <summary>
        /// Unlike AddExtensionToFile, the default here keeps the name when the extension is empty;
        /// for example ("a/b", "txt") gives "a_b.txt", and surrounding spaces are trimmed last.
        /// </summary>
        public static string CreateFileName(string fileName, string fileExtension, bool returnEmptyIfNoExtension = false)
        {
            var fileNameSafe = ReplaceInvalidCharactersInFileName(fileName);
            var fileExtensionSafe = ReplaceInvalidCharactersInFileName(fileExtension);
            var safeName = AddExtensionToFile(fileNameSafe, fileExtensionSafe, returnEmptyIfNoExtension);
            return safeName.Trim();
        }

        /// <summary>
        /// A null or empty extension makes this return an empty string, since AddExtensionToFile is
        /// called with its default of true.
        /// </summary>
        public static string CreateFileNameWithGuid(string extension, string prefix="Attachment_")
        {
            var sGuid = prefix + Guid.NewGuid();
            return AddExtensionToFile(sGuid, extension);
        }

        public static string GetExtensionFromFileName(string fileName)
        {
            // The result includes the leading dot, as ".pdf", and is empty when the name has none.
            return string.IsNullOrEmpty(fileName) ? string.Empty : Path.GetExtension(fileName);
        }

        public static string GetPathFromFile(string filePath)
        {
            int index = filePath.LastIndexOf('\\');
            // Splits only on backslash; "C:\dir\f.txt" gives "C:\dir", while a path without a
            // backslash, or whose only one is the first character, comes back whole.
            return index > 0 ? filePath.Substring(0, index) : filePath;
        }

        public static string ReplaceInvalidCharactersInFileName(string fileName, char replacementChar = '_')
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return string.Empty;
            }

            var destinationBuilder = new StringBuilder()
                .Append(fileName);
            // Applies one Replace per invalid character in turn, each swapping every occurrence
            // for replacementChar.
            destinationBuilder = Path.GetInvalidFileNameChars()
                .Aggregate(destinationBuilder, (current, nameChar) => current.Replace(nameChar, replacementChar));

            return destinationBuilder.ToString();
        }

        /// <summary>
        /// Lists the invalid file-name characters that are not control characters, in the order the
        /// platform reports them, in a form that can be shown as text.
        /// </summary>
        public static string ListOfPrintableInvalidFileNameCharacters()
        {
            string printableChars = "";
            var invalidChars = Path.GetInvalidFileNameChars();

            foreach (var invalidChar in invalidChars)
            {
                if (!Char.IsControl(invalidChar))
                {
                    printableChars += invalidChar.ToString();
                }
            }

            return printableChars;
        }

        /// <summary>
        /// Examples: ".pdf" and "pdf" match through the trimmed segments, and ".app.config" matches
        /// "config"; an extension ending in "." trims to an empty segment and never matches.
        /// </summary>
        public static bool DoExtensionsMatch(string leftExt, string rightExt)
        {
            if (string.IsNullOrEmpty(leftExt) || string.IsNullOrEmpty(rightExt))
            {
                return false;
            }

            if (leftExt.Equals(rightExt, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            //some types have 2 extensions, like ".app.config" or "art.pdf"
            // sometimes one of them has only 1 extension and this will fail
            string leftExtWithoutFirstPeriod = GetTrimmedExtension(leftExt);
            string rightExtWithoutFirstPeriod = GetTrimmedExtension(rightExt);
            if (string.IsNullOrEmpty(leftExtWithoutFirstPeriod) || string.IsNullOrEmpty(rightExtWithoutFirstPeriod))
            {
                return false;
            }

            return leftExtWithoutFirstPeriod.Equals(rightExtWithoutFirstPeriod, 
                                                                StringComparison.OrdinalIgnoreCase);
        }

        //some types have 2 extensions, like ".app.config" or "art.pdf"
        public static string GetTrimmedExtension(string ext)
        {
            // Returns the text after the last dot, the whole string when there is no dot, and null
            // for null input.
            var allTokens = ext?.Split('.');
            var trimmedExt = allTokens?.Last();
            return trimmedExt;
        }

        /// <summary>
        /// True if any entry matches; an empty list gives false.
        /// </summary>
        public static bool DoExtensionsMatch(string leftExt, IList<string> rightExts)
        {
            if (string.IsNullOrEmpty(leftExt) || rightExts == null)
            {
                return false;
            }

            return rightExts.Any(rightExt => DoExtensionsMatch(leftExt, rightExt));
        }
    }
}
