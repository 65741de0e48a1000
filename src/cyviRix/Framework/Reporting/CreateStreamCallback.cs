using System.IO;
using System.Text;

namespace cyviRix.Framework.Reporting
{
    /// <summary>
    /// creates rendering stream
    /// </summary>
    /// <param name="name">Name of the report file.</param>
    /// <param name="extension">File extension for the report file.</param>
    /// <param name="encoding">Character encoding for the report file.</param>
    /// <param name="mimeType">MIME type of the report file.</param>
    /// <param name="willSeek">Boolean value indicating whether the report processor will use the stream's 
    /// seeking capabilities. If false, the report processor will build the report in memory, and persist it 
    /// to the stream using the underlying report renderer.</param>
    /// <returns>A stream to persist the report</returns>
    public delegate Stream CreateStreamCallback(string name, string extension, Encoding encoding, string mimeType, bool willSeek);
}
