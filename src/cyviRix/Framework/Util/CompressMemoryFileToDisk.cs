/*
 * Writes a zip archive to disk from files held in memory, using DotNetZip. Each input gets a name
 * from a UniqueFileNameTracker built with the caller's prefix. Each entry is registered with open
 * and close delegates rather than with its bytes. The dictionary maps each registered name to its
 * bytes so the open delegate can find them when Save writes the archive. A non-empty password
 * switches on WinZip AES-256 encryption for the entries.
 */
using System.Collections.Generic;
using System.IO;
using Ionic.Zip;

namespace cyviRix.Framework.Util
{
    public class CompressMemoryFileToDisk
    {
        private readonly Dictionary<string, AddedFile> filesAddedToZipContainer;
        private UniqueFileNameTracker uniqueFileNameTracker;

        public CompressMemoryFileToDisk()
        {
            this.filesAddedToZipContainer = new Dictionary<string, AddedFile>();
            this.uniqueFileNameTracker = new UniqueFileNameTracker("dralano_");
        }

        public int CompressFilesOnDisk(string outPathname, string password, IEnumerable<ICompressableMemoryFile> filesToCompress, string fileNamePrefix)
        {
            int filesCompressed = 0;
            // Tracker and dictionary are reset on every call, so names and byte buffers from an
            // earlier archive neither collide with nor leak into this one.
            this.uniqueFileNameTracker = new UniqueFileNameTracker(fileNamePrefix);
            this.filesAddedToZipContainer.Clear();

            using (var zipFile = new ZipFile())
            {
                if (!string.IsNullOrEmpty(password))
                {
                    zipFile.Encryption = EncryptionAlgorithm.WinZipAes256;
                    zipFile.Password = password;
                }

                foreach (var fileToCompress in filesToCompress)
                {
                    var uniqueFilename = this.uniqueFileNameTracker.MakeFileNameUnique(fileToCompress.FileName, fileToCompress.FileExtension);
                    // An input for which the tracker returns an empty name is skipped and not
                    // counted.
                    if (!string.IsNullOrEmpty(uniqueFilename))
                    {
                        zipFile.AddEntry(uniqueFilename, this.CompressFilesOpenDegate, this.CompressFilesCloseDelegate);
                        // Dictionary.Add throws on a duplicate key, so this depends on the tracker
                        // never returning a name twice within one call.
                        this.filesAddedToZipContainer.Add(uniqueFilename, new AddedFile(fileToCompress.Bytes, fileToCompress.Length));
                        filesCompressed++;
                    }
                }
                // With no entries nothing is saved, so no file is created at outPathname and the
                // method returns 0.
                if (filesCompressed > 0)
                {
                    zipFile.Save(outPathname);
                }
            }
            return filesCompressed;
        }

        /// <summary>
        /// Closes the stream the open delegate created for an entry once the library has finished
        /// reading it; a null stream is ignored.
        /// </summary>
        private void CompressFilesCloseDelegate(string name, Stream stream)
        {
            if (stream == null)
            {
                return;
            }
            stream.Close();
        }

        /// <summary>
        /// Looks up the entry name in the dictionary and wraps only the first Length bytes of the
        /// stored buffer; an unknown name yields an empty stream, so the entry is written with no
        /// content.
        /// </summary>
        private Stream CompressFilesOpenDegate(string name)
        {
            AddedFile file;
            return !this.filesAddedToZipContainer.TryGetValue(name, out file)
                ? new MemoryStream()
                : new MemoryStream(file.Bytes, 0, file.Length);
        }

        /// <summary>
        /// Pairs a byte buffer with the count of bytes in it that belong to the file, since the
        /// buffer may be longer than the content.
        /// </summary>
        private class AddedFile
        {
            public AddedFile(byte[] bytes, int length)
            {
                this.Bytes = bytes;
                this.Length = length;
            }

            public byte[] Bytes { get; private set; }

            public int Length { get; private set; }
        }
    }
}
