/*
 * Prints a byte buffer by writing it to a uniquely named file under the user's temp folder and
 * asking the Windows shell to run the printto verb of the application registered for the file's
 * extension. Print first purges old files with the same extension from that folder, then builds
 * the path, writes the bytes and starts the print. The static writingAttachment counter is shared
 * by all instances; while it is above zero, purging is skipped so that a file still being written
 * or handed over is not deleted.
 */
using System;
using System.IO;
using System.Threading;
using System.Text;
using System.Diagnostics;
using System.Drawing.Printing;

namespace cyviRix.Framework.Util
{
    public class ShellPrintWithTempFile
    {
        private static int writingAttachment = 0;

        /// <summary>
        /// Subfolder of Path.GetTempPath used when the context has no TempPathSuffix;
        /// CreateFullPath and GetFileDirectory must resolve the same folder so that purging finds
        /// the files that printing created.
        /// </summary>
        public const string TempPathBase = "PRM\\printto\\";

        public void Print(ShellPrintContext printContext)
        {
            DeleteAgedTempFiles(printContext);

            string fullFilePath = CreateFullPath(printContext);

            writingAttachment++;
            try
            {
                WriteStatementToTempFile(printContext, fullFilePath);
                StartPrinting(printContext, fullFilePath);
            }
            finally
            {
                // Decremented in finally so that a failed write or print does not leave purging
                // switched off for later calls.
                writingAttachment--;
            }
        }

        private void DeleteAgedTempFiles(ShellPrintContext printContext)
        {
            // A PurgeTempFilesIfOlderThanHours of 0 turns purging off.
            if (writingAttachment > 0 || printContext.PurgeTempFilesIfOlderThanHours == 0)
            {
                return;
            }

            DirectoryInfo directory = GetFileDirectory(printContext);

            if (!directory.Exists)
            {
                return;
            }

            // The filter uses the extension without leading dots, so "pdf" and ".pdf" both give
            // "*.pdf", and files with other extensions are never purged.
            var fileList = directory.GetFiles("*." + printContext.FileExtension.TrimStart('.'));

            DeleteAgedFiles(fileList, printContext.PurgeTempFilesIfOlderThanHours);
        }


        private void DeleteAgedFiles(FileInfo[] fileList, int olderThanHours)
        {
            if (fileList == null)
            {
                return;
            }
            foreach (FileInfo file in fileList)
            {
                try
                {
                    // Refresh rereads the file state, because the file may have been removed after
                    // GetFiles listed it.
                    file.Refresh();

                    if (!file.Exists)
                    {
                        continue;
                    }

                    // Age is measured from creation time in UTC; with the default 4 hours, a file
                    // created 5 hours ago is deleted and one created 3 hours ago is kept.
                    if (DateTime.UtcNow - file.CreationTimeUtc <= TimeSpan.FromHours(olderThanHours))
                    {
                        continue;
                    }

                    // Clearing the attributes lets a read-only file be deleted.
                    file.Attributes = FileAttributes.Normal;

                    file.Delete();
                }
                catch (IOException)
                {
                    // Ignore file deletion failures.
                }
            }
        }

        private string CreateFullPath(ShellPrintContext printContext)
        {
            string path = Path.GetTempPath()
                        + (!String.IsNullOrEmpty(printContext.TempPathSuffix)
                                ? printContext.TempPathSuffix
                                : TempPathBase);

            // Adds a trailing separator because the file name is appended by plain string
            // concatenation.
            if (!path.EndsWith(Path.DirectorySeparatorChar.ToString()) && !path.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
            {
                path += Path.DirectorySeparatorChar;
            }

            // CreateDirectory does nothing when the folder exists and creates any missing parents.
            Directory.CreateDirectory(path);

            string specialDocumentExtension = printContext.FileExtension;
            // Makes the extension start with a dot, so "pdf" becomes ".pdf"; an empty extension
            // leaves the file name without one.
            if (specialDocumentExtension.Length > 0)
            {
                if (specialDocumentExtension.Substring(0, 1) != ".")
                {
                    specialDocumentExtension = "." + specialDocumentExtension;
                }
            }

            return CreateFullFileNameWithPath(path, printContext.DocumentType, specialDocumentExtension);
        }

        private DirectoryInfo GetFileDirectory(ShellPrintContext printContext)
        {
            var tempPath = Path.GetTempPath()
                        + (!String.IsNullOrEmpty(printContext.TempPathSuffix)
                                ? printContext.TempPathSuffix
                                : TempPathBase);
            var directory = new DirectoryInfo(tempPath);
            return directory;
        }

        private string CreateFullFileNameWithPath(string path, string documentType, string fileExtension)
        {
            StringBuilder cFullFileName = new StringBuilder();
            cFullFileName.Append(path);
            // The GUID makes names unique, for example "<temp>\PRM\printto\<guid>_Invoice.pdf" for
            // DocumentType "Invoice", and FileMode.CreateNew below depends on that because it
            // throws if the file already exists.
            cFullFileName.Append(Guid.NewGuid());
            cFullFileName.Append("_" + documentType);
            cFullFileName.Append(fileExtension);

            return cFullFileName.ToString();
        }

        private void WriteStatementToTempFile(ShellPrintContext printContext, string fullFileNameWithPath)
        {
            using (FileStream writer = new FileStream(fullFileNameWithPath, FileMode.CreateNew))
            {
                writer.Write(printContext.Content, 0, printContext.Content.Length);
                writer.Close();
            }
        }

        private void StartPrinting(ShellPrintContext printContext, string fullFileNameWithPath)
        {
            using (Process process = new Process())
            {
                process.StartInfo.ErrorDialog = true;
                process.StartInfo.FileName = fullFileNameWithPath;

                // A missing printer name is rejected before any process starts, and the message
                // names the document type and the context name.
                if (string.IsNullOrEmpty(printContext.PrinterSettings.PrinterName))
                {
                    throw new ApplicationException(
                            string.Format("Unable to print {0} for {1} No Printer specified.",
                                            printContext.DocumentType, printContext.Name));
                }

                // The printer name is quoted so that a name with spaces reaches the printto verb
                // as one argument.
                process.StartInfo.Arguments = "\"" + printContext.PrinterSettings.PrinterName + "\"";
                process.StartInfo.Verb = "printto";
                process.StartInfo.ErrorDialog = false;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                // Verbs such as printto work only through the shell, so UseShellExecute must be
                // true.
                process.StartInfo.UseShellExecute = true;

                try
                {
                    process.Start();
                }
                catch (Exception ex)
                {
                    // Start failures, such as no printto handler registered for this extension,
                    // are wrapped with the document details, and the original exception is kept as
                    // the inner exception.
                    throw new ApplicationException(
                            string.Format("Unable to print {0} for {1}", printContext.DocumentType, printContext.Name), ex);
                }

                // Give the application a moment to pickup the PrintTo() option.      
                Thread.Sleep(100);    // 100ms = 1/10th of a second.
            }
        }

        public class ShellPrintContext
        {
            /// <summary>
            /// By default files older than 4 hours are purged; pass 0 to keep all temp files.
            /// </summary>
            public ShellPrintContext(int purgeTempFilesIfOlderThanHours = 4)
            {
                this.PurgeTempFilesIfOlderThanHours = purgeTempFilesIfOlderThanHours;
            }

            public string DocumentType { get; set; }
            public string Name { get; set; }
            public string TempPathSuffix { get; set; }
            public int PurgeTempFilesIfOlderThanHours { get; set; }
            public string FileExtension { get; set; }
            public PrinterSettings PrinterSettings { get; set; }
            public byte[] Content { get; set; }
        }
    }
}
