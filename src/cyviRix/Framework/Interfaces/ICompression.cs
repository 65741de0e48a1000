/*
 * Converts byte arrays to a compressed form and back again.
 */
namespace cyviRix.Framework.Interfaces
{
    public interface ICompression
    {
        byte[] Compress(byte[] data);
        byte[] Decompress(byte[] data);
    }
}
