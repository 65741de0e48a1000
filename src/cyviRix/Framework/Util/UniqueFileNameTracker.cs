using System;
using System.Collections.Generic;
using System.IO;

namespace cyviRix.Framework.Util
{
    /// <summary>
    /// This class tracks unique file names and will increment an internal 
    /// version number if a file is already in use.  The internal version number isn't reset until
    /// a new instance of this class is used.
    /// </summary>
    public class UniqueFileNameTracker
    {
        private readonly Dictionary<string, string> uniqueFiles;
        private readonly string prefix;

        /// <summary>
        /// Empty File Name Prefix field defines what name will be prefix if 
        /// the parameter file Name is set to String.Empty or not supplied.
        /// </summary>
        public UniqueFileNameTracker(string emptyFileNamePrefix = "dralano_")
        {
            uniqueFiles = new Dictionary<string, string>();
            prefix = emptyFileNamePrefix;
        }

        public string MakeFileNameUnique(string filename, string extension)
        {
            if (string.IsNullOrEmpty(extension))
            {
                throw new ArgumentNullException("extension");
            }

            var originalFileNameWithExtension = AppendFileNameAndExtension(filename, extension);

            var versionInfo = CreateVersionedFileNameIfNeeded(filename, extension, 1);
            var versionedFileName = versionInfo.Item1;
            uniqueFiles.Add(versionedFileName.ToLower(), originalFileNameWithExtension);
            return versionedFileName;
        }

        public Tuple<string, int> MakeFileNameUnique(string filename, string extension, int startingVersion = 1)
        {
            if (string.IsNullOrEmpty(extension))
            {
                throw new ArgumentNullException("extension");
            }
           
            var originalFileNameWithExtension = AppendFileNameAndExtension(filename, extension);

            var versionInfo = CreateVersionedFileNameIfNeeded(filename, extension, startingVersion);
            var versionedFileName = versionInfo.Item1;
            uniqueFiles.Add(versionedFileName.ToLower(), originalFileNameWithExtension);
            return versionInfo;
        }

        private Tuple<string, int> CreateVersionedFileNameIfNeeded(string fileName, string extension, int startingVersion)
        {
            var currentVersion = startingVersion;
           
            while (true)
            {
                var versionedFileName = BuildFileName(fileName, extension, currentVersion, prefix);
                if (!uniqueFiles.ContainsKey(versionedFileName.ToLower()))
                {
                    return new Tuple<string, int>(versionedFileName, currentVersion);
                }
               
                currentVersion += 1;
            }
        }

        private string BuildFileName(string fileName, string extension, int version, string fileNamePrefix)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                fileName = fileNamePrefix + Guid.NewGuid().ToString();
            }

            // Remove the extension, if it exists.  Note:  all the extensions should be in ".ext" form with
            // the leading ".".
            if (fileName.EndsWith(extension))
            {
                fileName = Path.GetFileNameWithoutExtension(fileName);
            }

            if (version > 1)
            {
                fileName = string.Format("{0} ({1})", fileName, version);
            }

            if (extension[0] != '.')
                extension = "." + extension;

            return AppendFileNameAndExtension(fileName, extension);
        }

        private string AppendFileNameAndExtension(string fileName, string extension)
        {
            var fileNameWithExtension = fileName ?? string.Empty;
            if (!fileNameWithExtension.EndsWith(extension))
            {
                fileNameWithExtension += extension;
            }

            return fileNameWithExtension;
        }
    }
}
