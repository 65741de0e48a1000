/*
 * Tests the hashing and password-zip helpers of EncryptHashLib. One SHA-1 hash is checked against
 * a fixed Base64 value. Archives are written to a temporary file and to a stream, then read back
 * with DotNetZip to check the encryption method, the rejection of a wrong password and the
 * restored content.
 */
using System.IO;
using Framework.Util;
using Ionic.Zip;
using Xunit;

namespace Framework.Tests
{
    public class EncryptHashTests
    {
        [Fact]
        public void HashSHA1IsBase64OfTheUtf8Digest()
        {
            Assert.Equal("qZk+NkcGgWq6PiVxeFDCbJzQ2J0=", EncryptHashLib.HashSHA1("abc"));
        }

        [Fact]
        public void EncryptedZipRoundTripsOnlyWithThePassword()
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // MakeZip appends .zip to the given path and returns true once the archive is written.
            Assert.True(EncryptHashLib.MakeZip("note.txt", "secret text", "pw1", path));
            using (ZipFile zip = ZipFile.Read(path + ".zip"))
            {
                Assert.Equal(EncryptionAlgorithm.WinZipAes128, zip["note.txt"].Encryption);
                Assert.Throws<BadPasswordException>(() => zip["note.txt"].ExtractWithPassword(new MemoryStream(), "wrong"));
                var text = new MemoryStream();
                zip["note.txt"].ExtractWithPassword(text, "pw1");
                text.Position = 0;
                Assert.Equal("secret text", new StreamReader(text).ReadToEnd());
            }
            File.Delete(path + ".zip");

            var archive = new MemoryStream();
            // The stream overload writes the 5000-byte entry into archive, and a copy of its bytes
            // is read back to check the full length.
            EncryptHashLib.MakeZip("data.bin", new MemoryStream(new byte[5000]), archive, "pw2");
            using (ZipFile zip = ZipFile.Read(new MemoryStream(archive.ToArray())))
            {
                var data = new MemoryStream();
                zip["data.bin"].ExtractWithPassword(data, "pw2");
                Assert.Equal(5000, data.Length);
            }
        }
    }
}
