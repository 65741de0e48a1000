/*
 * Unpacks a zip archive held in a byte array into a list of in-memory files using SharpZipLib.
 * UncompressInMemory reads the entries of a ZipInputStream in order and skips directory entries.
 * It passes each file entry to CreateUncompressedFile, which copies that entry's data into a new
 * byte array paired with the entry name. A password is applied only when it is non-empty.
 */
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace cyviRix.Framework.Util
{
    public class UncompressedMemoryFile
    {
        private byte[] bytes;

        public byte[] Bytes
        {
            get
            {
                return bytes;
            }
            set
            {
                bytes = value;
            }
        }

        public string FileName { get; set; }

        /// <summary>
        /// Null bytes report a length of 0.
        /// </summary>
        public int Length { get { return bytes?.Length ?? 0; } }
    }

    public class UncompressFromMemoryFile
    {
        private readonly string password;
        public UncompressFromMemoryFile(string password)
        {
            this.password = password;
        }
        public List<UncompressedMemoryFile> UncompressInMemory(byte[] bytes)
        {
            Stream inputStream = new MemoryStream(bytes);
            ZipInputStream zipInputStream = new ZipInputStream(inputStream);

            if (!string.IsNullOrEmpty(password))
            {
                zipInputStream.Password = password;
            }

            ZipEntry nextEntry = zipInputStream.GetNextEntry();
            List<UncompressedMemoryFile> list = new List<UncompressedMemoryFile>();
            while (nextEntry != null)
            {
                UncompressedMemoryFile uncompressedMemoryFile = nextEntry.IsDirectory ? null : CreateUncompressedFile(zipInputStream, nextEntry);
                if (uncompressedMemoryFile != null)
                {
                    list.Add(uncompressedMemoryFile);
                }
                nextEntry = zipInputStream.GetNextEntry();
            }
            return list;
        }

        private UncompressedMemoryFile CreateUncompressedFile(Stream inputStream, ZipEntry zipEntry)
        {
            byte[] buffer = new byte[4096];
            using (MemoryStream memoryStream = new MemoryStream())
            {
                int count;
                // ZipInputStream.Read returns 0 at the end of the current entry, not of the whole
                // archive, so this loop copies exactly one entry before GetNextEntry moves on.
                while ((count = inputStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    memoryStream.Write(buffer, 0, count);
                }
                memoryStream.Flush();
                return new UncompressedMemoryFile
                {
                    FileName = zipEntry.Name,
                    Bytes = memoryStream.ToArray()
                };
            }
        }
    }
}
