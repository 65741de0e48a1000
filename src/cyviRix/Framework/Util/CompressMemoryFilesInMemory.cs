/*
 * Builds a zip archive entirely in memory with SharpZipLib, from text entries. A ZipOutputStream
 * writes into a private MemoryStream, and a password, when given, is applied to the entries
 * written. Call AddEntry once per file, then GetResultingZipFile once at the end. It writes the
 * archive's closing directory and closes the streams, so no entry can be added after it.
 */
using System;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;

namespace cyviRix.Framework.Util
{
    public class CompressMemoryFilesInMemory : IDisposable
    {
        private readonly MemoryStream outputStream;
        private readonly ZipOutputStream zipOutputStream;
        private bool disposed;

        public CompressMemoryFilesInMemory(string password)
        {
            this.outputStream = new MemoryStream();
            this.zipOutputStream = new ZipOutputStream(this.outputStream);
            if (!string.IsNullOrEmpty(password))
            {
                this.zipOutputStream.Password = password;
            }
        }

        public void AddEntry(string fileName, string dataToZip, DateTime fileDateTime)
        {
            // Text is stored as UTF-8, and Size is the encoded byte count, not the character
            // count; for example, "é" is one character but two bytes.
            var bytesToZip = Encoding.UTF8.GetBytes(dataToZip);
            var entry = new ZipEntry(fileName)
            {
                DateTime = fileDateTime,
                Size = bytesToZip.Length
            };
            this.zipOutputStream.PutNextEntry(entry);
            this.zipOutputStream.Write(bytesToZip, 0, bytesToZip.Length);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        public byte[] GetResultingZipFile()
        {
            // Finish writes the central directory; without it the bytes would not form a readable
            // archive.
            this.zipOutputStream.Finish();
            this.zipOutputStream.Close();
            // MemoryStream.ToArray still returns the contents after the stream has been closed,
            // which is why this follows Close.
            return this.outputStream.ToArray();
        }

        /// <summary>
        /// Guarded by the disposed flag, so a second Dispose does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (this.disposed)
            {
                return;
            }
            if (disposing)
            {
                this.outputStream.Dispose();
                this.zipOutputStream.Dispose();
            }
            this.disposed = true;
        }
    }
}
