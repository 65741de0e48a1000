/*
 * Disk implementation of IFileIoWrapper. Building the full path first creates the target
 * directory. Because of that, even FileExists leaves the folder in place as a side effect, and
 * ExportToFile never fails for a missing folder.
 */
using System.IO;
using cyviRix.Framework.Interfaces;

namespace cyviRix.Framework.Util
{
    public class FileIoWrapper : IFileIoWrapper
    {
        public void ExportToFile(byte[] content, string exportToPath, string fileName)
        {
            var fileNameWithPath = this.CreateFullPath(fileName, exportToPath);
            this.WriteContentToFile(content, fileNameWithPath);
        }

        public bool FileExists(string exportToPath, string fileName)
        {
            var fileNameWithPath = this.CreateFullPath(fileName, exportToPath);
            var fileExists = File.Exists(fileNameWithPath);
            return fileExists;
        }

        public string CreateFullPath(string fileName, string exportToPath)
        {
            // CreateDirectory also creates missing parent folders and does nothing when the
            // directory already exists.
            Directory.CreateDirectory(exportToPath);
            var fileNameWithPath = Path.Combine(exportToPath, fileName);
            return fileNameWithPath;
        }

        public void WriteContentToFile(byte[] content, string fileNameWithPath)
        {
            // FileMode.Create truncates an existing file, so writing to a taken name overwrites
            // it.
            using (var attachmentFile = new FileStream(fileNameWithPath, FileMode.Create))
            {
                attachmentFile.Write(content, 0, content.Length);
                attachmentFile.Close();
            }
        }
    }
}
