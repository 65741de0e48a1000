/*
 * Read-only view of an in-memory file: name, extension, bytes and length.
 */
namespace cyviRix.Framework.Util
{
    public interface ICompressableMemoryFile
    {
        string FileName { get; }
        string FileExtension { get; }
        byte[] Bytes { get; }
        int Length { get; }
    }
}
