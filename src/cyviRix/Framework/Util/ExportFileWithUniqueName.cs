/*
 * Saves bytes into a folder under a name that does not yet exist there. It asks the
 * UniqueFileNameTracker for a candidate name and checks it through the IFileIoWrapper, advancing a
 * counter until the wrapper reports the name free. The wrapper is passed in, so disk access can be
 * replaced, for example in tests. Both constructors use the same fixed tracker prefix.
 */
using System;
using cyviRix.Framework.Interfaces;

namespace cyviRix.Framework.Util
{
    public class ExportFileWithUniqueName
    {
        private readonly UniqueFileNameTracker uniqueFileNameTracker;
        private readonly IFileIoWrapper fileIoWrapper;

        public ExportFileWithUniqueName()
        {
            this.uniqueFileNameTracker = new UniqueFileNameTracker("dralano_");
            this.fileIoWrapper = new FileIoWrapper();
        }

        public ExportFileWithUniqueName(IFileIoWrapper fileIoWrapper)
        {
            this.fileIoWrapper = fileIoWrapper;
            this.uniqueFileNameTracker = new UniqueFileNameTracker("dralano_");
        }

        public void SaveFileContent(byte[] content, string path, string origFileName, string fileExtension)
        {
            // Counter threaded through the tracker: each call returns a candidate name in Item1
            // and the count to use next in Item2.
            int currentCount = 1;
            if (content == null)
            {
                throw new ArgumentNullException("content");
            }
            // Empty strings are rejected here as well, though the exception type is
            // ArgumentNullException.
            if (string.IsNullOrEmpty(origFileName))
            {
                throw new ArgumentNullException("origFileName");
            }
            if (string.IsNullOrEmpty(fileExtension))
            {
                throw new ArgumentNullException("fileExtension");
            }
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path");
            }

            var uniqueNameGeneratorReturn = this.uniqueFileNameTracker.MakeFileNameUnique(origFileName, fileExtension, currentCount);
            var fileName = uniqueNameGeneratorReturn.Item1;
            currentCount = uniqueNameGeneratorReturn.Item2;

            // Ends only once FileExists returns false, so each advanced count must produce a name
            // not tried before.
            while (this.fileIoWrapper.FileExists(path, fileName))
            {
                uniqueNameGeneratorReturn = this.uniqueFileNameTracker.MakeFileNameUnique(origFileName, fileExtension, currentCount);
                fileName = uniqueNameGeneratorReturn.Item1;
                currentCount = uniqueNameGeneratorReturn.Item2;
            }

            this.fileIoWrapper.ExportToFile(content, path, fileName);
        }
    }
}
