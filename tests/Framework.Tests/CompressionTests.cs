using System.Text;
using cyviRix.Framework.Util;
using Xunit;

namespace Framework.Tests
{
    public class CompressionTests
    {
        [Fact]
        public void ZipCompressionRoundTripsBytes()
        {
            var data = Encoding.UTF8.GetBytes(new string('a', 5000) + "end");
            var zip = new ZipCompression();
            var packed = zip.Compress(data);
            Assert.True(packed.Length < data.Length);
            Assert.Equal(data, zip.Decompress(packed));
        }
    }
}
