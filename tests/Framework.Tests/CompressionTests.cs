/*
 * Round-trips data through the framework's compression helpers: byte arrays through ZipCompression
 * and CompressionLib, a set of streams, password-protected in-memory zip entries, and memory files
 * written to a zip on disk that is then read back with Ionic.Zip.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using cyviRix.Framework.Util;
using Ionic.Zip;
using Xunit;

namespace Framework.Tests
{
    public class CompressionTests
    {
        [Fact]
        public void ZipCompressionRoundTripsBytes()
        {
            // 5000 repeated characters compress well, so the packed array is expected to be
            // shorter than the input.
            var data = Encoding.UTF8.GetBytes(new string('a', 5000) + "end");
            var zip = new ZipCompression();
            var packed = zip.Compress(data);
            Assert.True(packed.Length < data.Length);
            Assert.Equal(data, zip.Decompress(packed));
            Assert.Equal(data, CompressionLib.Decompress(CompressionLib.Compress(data, 1)));
        }

        [Fact]
        public void StreamsZipAndUnzipInOrder()
        {
            var streams = new Stream[] { new MemoryStream(new byte[] { 1, 2, 3 }), null, new MemoryStream(new byte[10000]) };
            // The null stream in the middle is expected to be dropped: three streams go in and two
            // arrays come back, in their original order.
            var back = CompressionLib.DecompressStream(CompressionLib.CompressStreams(streams));
            Assert.Equal(2, back.Length);
            Assert.Equal(new byte[] { 1, 2, 3 }, back[0]);
            Assert.Equal(new byte[10000], back[1]);
        }

        [Fact]
        public void MemoryFilesZipWithPasswordAndUnzip()
        {
            byte[] zipped;
            using (var zip = new CompressMemoryFilesInMemory("secret"))
            {
                zip.AddEntry("a.txt", "alpha", DateTime.Now);
                zip.AddEntry("b.txt", "beta", DateTime.Now);
                zipped = zip.GetResultingZipFile();
            }
            var files = new UncompressFromMemoryFile("secret").UncompressInMemory(zipped);
            Assert.Equal(new[] { "a.txt", "b.txt" }, files.Select(f => f.FileName));
            Assert.Equal("beta", Encoding.UTF8.GetString(files[1].Bytes));
        }

        private class MemoryFile : ICompressableMemoryFile
        {
            public string FileName { get; set; }
            public string FileExtension { get { return ".txt"; } }
            public byte[] Bytes { get; set; }
            public int Length { get { return Bytes.Length; } }
        }

        [Fact]
        public void MemoryFilesGoToAesZipOnDiskUnderUniqueNames()
        {
            // A fresh directory under the temp path keeps the zip files of separate runs apart;
            // the finally block deletes it with its contents.
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            try
            {
                var files = new[] { new MemoryFile { FileName = "note", Bytes = Encoding.UTF8.GetBytes("one") },
                                    new MemoryFile { FileName = "note.txt", Bytes = Encoding.UTF8.GetBytes("two") } };
                var toDisk = new CompressMemoryFileToDisk();
                Assert.Equal(2, toDisk.CompressFilesOnDisk(Path.Combine(dir, "1.zip"), "pw", files, "x_"));
                // the same instance zips again (second call)
                Assert.Equal(2, toDisk.CompressFilesOnDisk(Path.Combine(dir, "2.zip"), "pw", files, "x_"));

                using (var zip = ZipFile.Read(Path.Combine(dir, "2.zip")))
                {
                    // The first file, "note", is expected to become "note.txt" once the extension
                    // is added, so the second, already named "note.txt", collides and is renamed
                    // "note (2).txt"; its content "two" shows which file got the new name.
                    Assert.Equal(new[] { "note (2).txt", "note.txt" }, zip.EntryFileNames.OrderBy(n => n));
                    var entry = zip["note (2).txt"];
                    Assert.Equal(EncryptionAlgorithm.WinZipAes256, entry.Encryption);
                    var ms = new MemoryStream();
                    entry.ExtractWithPassword(ms, "pw");
                    Assert.Equal("two", Encoding.UTF8.GetString(ms.ToArray()));
                }
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
