/*
 * Resolves the paths of the Windows known folders named by the three GUID fields for the current
 * user through the shell32 SHGetKnownFolderPath call, and turns a failing HRESULT into a .NET
 * exception. Each public getter passes a different GUID through the same call-and-check steps.
 */
using System;
using System.Runtime.InteropServices;

namespace cyviRix.Framework.Util
{
    /// <summary>
    /// This class exposes some netive windows functions
    /// </summary>
    public static class ShellHelpers
    {
        // Known Folder ID Guids found from here
        //http://msdn.microsoft.com/en-us/library/bb762494(v=vs.85).aspx
        private static readonly Guid FOLDERID_Desktop = new Guid("B4BFCC3A-DB2C-424C-B029-7FE99A87C641");
        private static readonly Guid FOLDERID_DocumentsLibrary = new Guid("FDD39AD0-238F-46AF-ADB4-6C85480369C7");
        private static readonly Guid FOLDERID_Downloads = new Guid("374DE290-123F-4565-9164-39C4925E467B");

        // Function that can be found from MSDN page here
        //http://msdn.microsoft.com/en-us/library/dd378457(v=vs.85).aspx (SHGetKnownFolderPath)
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern Int32 SHGetKnownFolderPath(
            [MarshalAs(UnmanagedType.LPStruct)] Guid rfid,
            UInt32 dwFlags, IntPtr hToken, out String pszPath);

        /// <summary>
        /// SHGetKnownFolderPath returns an HRESULT; S_OK is zero, and any other value goes to
        /// ThrowExceptionForHR.
        /// </summary>
        private const Int32 Noerror = 0;

        public static string GetDesktopFolder()
        {
            string path;
            // Flags 0 asks for default behavior, and a zero token asks for the calling user's
            // folder; the marshaller fills path from the returned native string.
            int result = SHGetKnownFolderPath(FOLDERID_Desktop, 0, IntPtr.Zero, out path);
            if (result != Noerror)
            {
                // ThrowExceptionForHR throws only for failure HRESULTs, so a nonzero success code
                // falls through and path is still returned.
                Marshal.ThrowExceptionForHR((result));
            }

            return path;
        }

        public static string GetDocumentsFolder()
        {
            string path;
            // Same call-and-check steps as GetDesktopFolder, using the FOLDERID_DocumentsLibrary
            // GUID.
            int result = SHGetKnownFolderPath(FOLDERID_DocumentsLibrary, 0, IntPtr.Zero, out path);
            if (result != Noerror)
            {
                Marshal.ThrowExceptionForHR((result));
            }

            return path;
        }

        public static string GetDownloadsFolder()
        {
            string path;
            // Same call-and-check steps as GetDesktopFolder, using the FOLDERID_Downloads GUID.
            int result = SHGetKnownFolderPath(FOLDERID_Downloads, 0, IntPtr.Zero, out path);
            if (result != Noerror)
            {
                Marshal.ThrowExceptionForHR((result));
            }

            return path;
        }
    }
}
