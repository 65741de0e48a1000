/*
 * Writes bytes to, and checks for, a named file in a folder.
 */
namespace cyviRix.Framework.Interfaces
{
    public interface IFileIoWrapper
    {
        void ExportToFile(byte[] content, string exportToPath, string fileName);
        bool FileExists(string exportToPath, string fileName);
    }
}
