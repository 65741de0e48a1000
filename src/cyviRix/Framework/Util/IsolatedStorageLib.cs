/*
 * Reads and writes files in the isolated store for the current user and assembly. The instance
 * methods CreateFile and OpenFile open the store lazily on first use and keep it in a field until
 * Dispose, and the streams they return belong to the caller. Each static method opens and disposes
 * its own store per call and shares no state with the others apart from the logger. ReadFile and
 * SaveFile use UTF-8 in both directions, and OpenXml and SaveXml round-trip an XmlDoc through the
 * same kind of file.
 */
using System.IO.IsolatedStorage;
using System;
using System.IO;
using System.Text;
using System.Xml;
using cyviRix.Framework.Xml;
using log4net;

namespace cyviRix.Framework.Util
{
    public class IsolatedStorageLib : IDisposable
    {
        /// <summary>
        /// Resolved once, when the type is initialised, through the caller-based lookup in
        /// Logging.MyLogger.
        /// </summary>
        protected static readonly ILog logger = Logging.MyLogger;
        private IsolatedStorageFile isolatedStorageFile = null;
        private bool disposed = false;

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// disposed is set even when no store was ever opened, so later calls to Dispose do
        /// nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (isolatedStorageFile != null)
                {
                    isolatedStorageFile.Dispose();
                }
            }
            disposed = true;
        }

        public FileStream CreateFile(string fileName)
        {
            if (isolatedStorageFile == null)
            {
                isolatedStorageFile = IsolatedStorageFile.GetUserStoreForAssembly();
            }
            // FileMode.Create truncates any existing file with that name.
            return new IsolatedStorageFileStream(fileName, FileMode.Create, isolatedStorageFile);
        }

        public FileStream OpenFile(string fileName)
        {
            if (isolatedStorageFile == null)
            {
                isolatedStorageFile = IsolatedStorageFile.GetUserStoreForAssembly();
            }
            // OpenOrCreate means a missing file is created empty rather than raising an error.
            return new IsolatedStorageFileStream(fileName, FileMode.OpenOrCreate, isolatedStorageFile);
        }

        public static void SaveFile(String fileName, String content)
        {
            using (IsolatedStorageFile isolatedStorageFile = IsolatedStorageFile.GetUserStoreForAssembly())
            {
                using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream(fileName, FileMode.Create, isolatedStorageFile))
                {
                    // Create mode replaces all earlier content. GetBytes encodes only the
                    // characters, so no byte-order mark is written.
                    byte[] contentBytes = Encoding.UTF8.GetBytes(content);
                    stream.Write(contentBytes, 0, contentBytes.Length);
                }
            }
        }

        public static void Log()
        {
            using (IsolatedStorageFile isolatedStorageFile = IsolatedStorageFile.GetUserStoreForAssembly())
            {
                // Nothing is logged unless debug is enabled. The "*" patterns are not recursive,
                // so only the top level of the store is listed.
                if (logger.IsDebugEnabled)
                {
                    foreach (string name in isolatedStorageFile.GetDirectoryNames("*"))
                    {
                        logger.Debug("Isolated Storage Directory Names: " + name);
                    }

                    foreach (string name in isolatedStorageFile.GetFileNames("*"))
                    {
                        logger.Debug("Isolated Storage File Names: " + name);
                    }
                }
            }
        }

        public static XmlDoc OpenXml(String fileName)
        {
            using (IsolatedStorageFile isolatedStorageFile = IsolatedStorageFile.GetUserStoreForAssembly())
            {
                XmlDocument doc = new XmlDocument();
                using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream(fileName, FileMode.OpenOrCreate, isolatedStorageFile))
                {
                    // A missing file is created empty by OpenOrCreate. Load is skipped for an
                    // empty stream, so that case returns an XmlDoc wrapping an empty document
                    // instead of raising a parse error.
                    if (stream.Length > 0)
                    {
                        doc.Load(stream);
                    }
                    return new XmlDoc(doc);
                }
            }
        }

        public static void SaveXml(String fileName, XmlDoc xml)
        {
            SaveFile(fileName, xml.ToString());
        }

        public static String ReadFile(String fileName)
        {
            Byte[] bytes = null;
            using (IsolatedStorageFile isolatedStorageFile = IsolatedStorageFile.GetUserStoreForAssembly())
            {
                using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream(fileName, FileMode.OpenOrCreate, isolatedStorageFile))
                {
                    // Reads in a loop because Read may return fewer bytes than requested; a
                    // zero-byte read ends the loop early and leaves the remaining bytes as zeros.
                    // Casting Length to int requires files under 2 GB, and a missing file is
                    // created and returned as an empty string.
                    Int32 len = (int)stream.Length;
                    Int32 bytesRead = 0;
                    bytes = new Byte[len];
                    while (bytesRead < len)
                    {
                        Int32 read = stream.Read(bytes, bytesRead, len - bytesRead);
                        if (read == 0)
                        {
                            break;
                        }
                        bytesRead += read;
                    }
                }
            }
            if (bytes != null)
            {
                return Encoding.UTF8.GetString(bytes);
            }
            return null;
        }

        public static void Delete(String fileName)
        {
            using (IsolatedStorageFile isolatedStorageFile = IsolatedStorageFile.GetUserStoreForAssembly())
            {
                // The name is used as a search pattern, so a wildcard such as "*.xml" deletes
                // every matching file at the top level of the store, and a name with no match
                // deletes nothing.
                String[] fileNames = isolatedStorageFile.GetFileNames(fileName);
                foreach (String fileInIse in fileNames)
                {
                    isolatedStorageFile.DeleteFile(fileInIse);
                }
            }
        }
    }
}
