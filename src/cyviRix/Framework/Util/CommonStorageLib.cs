/*
 * Reads and writes files in a shared folder built from the common application data path and a
 * product string, and creates that folder on first use. Each method that takes a bare file name
 * first calls CheckcyviRixExists, which fills the cached cyviRixDir before the name is appended to
 * it. SaveFile and SaveXml then call SetFileSecurity, which adds an allow rule for "Everyone" to
 * the file and its folder. UserBaseFolder builds a similar per-user folder, which the file methods
 * here do not use.
 */
using System;
using System.IO;
using System.Runtime.Remoting;
using System.Security.AccessControl;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using cyviRix.Framework.Xml;

namespace cyviRix.Framework.Util {
    // This object is used for data accessing (load/save)
    // The default settings have it directed at the cyviRix directory
    //	in the Common Application Data folder

    public class CommonStorageLib {
        /// <summary>
        /// Cached full paths, each ending in a directory separator; both stay empty until the
        /// matching property is first read.
        /// </summary>
        private static string cyviRixDir;
        private static string userDirectory;

        /// <summary>
        /// Builds CommonApplicationData + separator + the CompanyNameShort product string +
        /// separator once, and creates the folder if needed; the trailing separator lets callers
        /// append a bare name such as "settings.xml".
        /// </summary>
        public static string BaseFolder {
            get {
                if (string.IsNullOrEmpty(cyviRixDir)) {
                    // Build the directory string to our main cyviRix directory
                    cyviRixDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + Path.DirectorySeparatorChar +
                                 ResourceLoader.GetProductString("CompanyNameShort") + Path.DirectorySeparatorChar;

                    // Ensure this directory exists
                    if (!Directory.Exists(cyviRixDir)) {
                        Directory.CreateDirectory(cyviRixDir);
                    }
                }
                return cyviRixDir;
            }
        }

        /// <summary>
        /// Uses the same scheme under LocalApplicationData, so each user gets a separate folder.
        /// </summary>
        public static string UserBaseFolder {
            get {
                if (string.IsNullOrEmpty(userDirectory)) {
                    // Build the directory string to our per-user cyviRix directory
                    userDirectory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + Path.DirectorySeparatorChar +
                                    ResourceLoader.GetProductString("CompanyNameShort") + Path.DirectorySeparatorChar;

                    // Ensure this directory exists
                    if (!Directory.Exists(userDirectory)) {
                        Directory.CreateDirectory(userDirectory);
                    }
                }
                return userDirectory;
            }
        }

        /// <summary>
        /// Reading BaseFolder is what fills cyviRixDir, so every method below must call this before
        /// it uses cyviRixDir; otherwise null plus the file name would give a relative path. It
        /// also recreates the folder if it was deleted after the path was cached.
        /// </summary>
        private static void CheckcyviRixExists() {
            // If the directory doesn't exist, then create it

            if (Directory.Exists(BaseFolder)) {
                return;
            }
            Directory.CreateDirectory(cyviRixDir);
        }

        /// <summary>
        /// FileMode.Create truncates an existing file, and the caller must dispose the returned
        /// stream.
        /// </summary>
        public static System.IO.FileStream CreateFile(string fileName) {
            CheckcyviRixExists();
            return new FileStream((cyviRixDir + fileName), FileMode.Create, FileAccess.ReadWrite);
        }

        /// <summary>
        /// OpenOrCreate creates a missing file empty instead of throwing, so the returned stream
        /// may have length zero.
        /// </summary>
        public static System.IO.FileStream OpenFile(string fileName) {
            CheckcyviRixExists();
            return new FileStream((cyviRixDir + fileName), FileMode.OpenOrCreate, FileAccess.Read);
        }

        public static bool FileExists(string fileName) {
            CheckcyviRixExists();
            var fi = new FileInfo(cyviRixDir + fileName);
            return fi.Exists;
        }
        /// <summary>
        /// Writes the string as UTF-8 and replaces any earlier contents; the stream is closed
        /// before the permissions change, and a failure there is only logged.
        /// </summary>
        public static void SaveFile(string fileName, string content) {
            CheckcyviRixExists();
            var fileToSave = cyviRixDir + fileName;
            using (FileStream fw = new FileStream(fileToSave, FileMode.Create, FileAccess.Write)) {
                byte[] data = Encoding.UTF8.GetBytes(content);
                fw.Write(data, 0, data.Length);
            }
            SetFileSecurity(fileToSave);
        }

        /// <summary>
        /// Takes a full path, not a name relative to the storage folder. On any exception it logs
        /// and returns false instead of throwing.
        /// </summary>
        public static bool SetFileSecurity(string filename) {
            try {
                FileSecurity fs;
                FileSystemAccessRule f;
                FileInfo fi = new FileInfo(filename);
                if (fi.Directory != null) {
                    string folder = fi.Directory.FullName;
                    // The folder rule has container and object inheritance, so files and
                    // subfolders created later get it too.
                    var ds = Directory.GetAccessControl(folder);
                    FileSystemAccessRule d =
                        new FileSystemAccessRule("Everyone",
                                                 FileSystemRights.FullControl,
                                                 InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                                                 PropagationFlags.None,
                                                 AccessControlType.Allow);
                    ds.AddAccessRule(d);
                    Directory.SetAccessControl(folder, ds);
                }
                fs = File.GetAccessControl(filename);
                f =
                    new FileSystemAccessRule("Everyone",
                                             FileSystemRights.FullControl,
                                             InheritanceFlags.None,
                                             PropagationFlags.None,
                                             AccessControlType.Allow);
                fs.AddAccessRule(f);
                File.SetAccessControl(filename, fs);
                return true;
            }
            catch (Exception e) {
                Logging.LogException("Unable to reset Security on CommonStorageLib: ", e);
                return false;
            }
        }

        /// <summary>
        /// A missing file is created empty, and a zero-length file is not parsed, so the result
        /// wraps an XmlDocument with no root instead of throwing.
        /// </summary>
        public static XmlDoc OpenXml(string fileName) {
            CheckcyviRixExists();
            var xd = new XmlDocument();

            using (FileStream fs = new FileStream((cyviRixDir + fileName), FileMode.OpenOrCreate, FileAccess.Read)) {
                if (fs.Length > 0) {
                    xd.Load(fs);
                }
                return new XmlDoc(xd);
            }
        }

        /// <summary>
        /// Unlike OpenXml, this returns null for a missing or empty file and never creates one.
        /// </summary>
        public static XDocument OpenXDocument(string fileName) {
            CheckcyviRixExists();
            if( !File.Exists( cyviRixDir + fileName ) ) {
                return null;
            }
            using (var fs = new FileStream(cyviRixDir + fileName, FileMode.Open, FileAccess.Read)) {
                return fs.Length > 0 ? XDocument.Load(fs) : null;
            }
        }

        /// <summary>
        /// Output is indented with four spaces and puts each attribute on its own line. The writer
        /// is disposed before permissions are set, so the file is complete by then.
        /// </summary>
        public static void SaveXml(string fileName, XmlDoc xml) {
            CheckcyviRixExists();

            var filename = cyviRixDir + fileName;
            var xwSettings = new XmlWriterSettings();
            xwSettings.Indent = true;
            xwSettings.IndentChars = "    ";
            xwSettings.NewLineOnAttributes = true;
            using (XmlWriter xw = XmlWriter.Create(filename, xwSettings))
                xml.XmlDocument.Save(xw);
            SetFileSecurity(filename);
        }

        public static string ReadFile(string fileName) {
            byte[] b = null;
            CheckcyviRixExists();
            using (FileStream fr = new FileStream((cyviRixDir + fileName), FileMode.OpenOrCreate, FileAccess.Read)) {
                Int32 len = (int)fr.Length;
                b = new byte[len];
                int startIndex = 0;
                // Read may return fewer bytes than asked for, so this loops until len bytes have
                // arrived or Read returns 0.
                while (startIndex < len) {
                    int read = fr.Read(b, startIndex, (len - startIndex));
                    if (read == 0) {
                        break;
                    }
                    startIndex += read;
                }
            }

            return b != null ? Encoding.UTF8.GetString(b) : null;
        }

        /// <summary>
        /// A name ending in "*" is used as a search pattern: "cache*" deletes every file directly
        /// in the folder whose name starts with cache. Any other name deletes just that one file.
        /// </summary>
        public static void Delete(string fileName) {
            CheckcyviRixExists();
            // Check for a wildcard to delete
            if (fileName.EndsWith("*")) {
                string[] files = Directory.GetFiles(cyviRixDir, fileName);
                foreach (string filename in files) {
                    File.Delete(filename);
                }
            }
            else {
                File.Delete(cyviRixDir + fileName);
            }
        }
    }
}
