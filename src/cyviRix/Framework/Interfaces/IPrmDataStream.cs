namespace cyviRix.Framework.Interfaces
{
    /// <summary>
    /// An object's serialized bytes, handed over in chunks.
    /// </summary>
    public interface IPrmDataStream
    {
        byte[] GetData(int size, out int bytesLeftToRead);
        void PutData(byte[] by);
        object GetObject();
        long Length { get; }
    }
}
