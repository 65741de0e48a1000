/*
 * Builds the path of a rolling log file and manages the writer of a TextWriterTraceListener on
 * that file. The constructor resolves the folder and the file name. SetWriter opens the file for
 * appending. CheckRollover shifts older copies up by one number once the file reaches a size
 * limit, then reopens the file. LogFolder, LogFolderBase and ApplicationPort are static, so they
 * are shared by every instance and must be set before an instance is constructed.
 */
using System;
using System.IO;
using System.Diagnostics;

namespace cyviRix.Framework.Configuration
{
    public class TraceWriterUtility
    {
        /// <summary>
        /// Used when the constructor gets a null or empty name.
        /// </summary>
        private string filename = "unspecified";

        /// <summary>
        /// maxSize and logsToKeep are read lazily from the listener's attributes on the first
        /// CheckRollover call. readAttributes makes sure they are read only once per instance.
        /// </summary>
        private long maxSize;
        private int logsToKeep;
        private bool readAttributes = false;

        /// <summary>
        /// A nonzero value is added to the file name. For example, "trace.log" with port 8080
        /// becomes "trace-8080.log", and "trace" with no extension also becomes "trace-8080.log".
        /// </summary>
        public static int ApplicationPort { get; set; }

        /// <summary>
        /// Adding this CurrentFolder so we can use it for open source capability, i.e. dumping log to the installation folder
        /// </summary>
        public static string LogFolder { get; set; }

        private static Environment.SpecialFolder logFolderBase = Environment.SpecialFolder.LocalApplicationData;
        public static Environment.SpecialFolder LogFolderBase
        {
            get
            {
                return logFolderBase;
            }
            set
            {
                logFolderBase = value;
            }
        }

        public TraceWriterUtility(string _filename)
        {
            if (!string.IsNullOrEmpty(_filename))
            {
                // The prefix switches the static LogFolder to the current directory and is then
                // removed, so "CWD#app.log" gives the file name "app.log". Because LogFolder is
                // static, this also changes the folder used by instances constructed later.
                if (_filename.StartsWith("CWD#"))
                {
                    LogFolder = cyviRix.Framework.Util.EnvironmentLib.GetCurrentDirectory();
                    filename = _filename.Replace("CWD#", "");
                }
                else
                {
                    filename = _filename;
                }
            }
            else
            {
                filename = "unspecified";
            }

            /// Adding new reusable constant defined in resources
            string companyName = "Dralano";
            // If the resource lookup throws, the failure is ignored and the default name above is
            // kept.
            try
            {
                companyName = cyviRix.Framework.Util.ResourceLoader.GetProductString("CompanyNameShort");
            }
            catch (Exception)
            { }

            // The path is only built when LogFolder is still empty, so a folder set by a caller or
            // by an earlier instance wins. The path is the special folder, then the company name,
            // then PRM, the version and Logs.
            if (string.IsNullOrEmpty(LogFolder))
            {
                LogFolder = Path.Combine(Environment.GetFolderPath(LogFolderBase), companyName, "PRM", cyviRix.Framework.Util.EnvironmentLib.ApplicationVersionMajorMinor(), "Logs") + Path.DirectorySeparatorChar;
            }


            // Replace is case-sensitive, so only a lowercase "system32" is redirected, and only
            // when the redirected folder actually exists.
            string testPath = LogFolder.Replace("system32", "SysWOW64");
            if (System.IO.Directory.Exists(testPath))
            {
                // Then we are on a 64bit machine and are running the 32bit layer:
                LogFolder = testPath;
            }

            if (ApplicationPort != 0)
            {
                string testfilename = Path.GetFileNameWithoutExtension(filename);
                string ext = Path.GetExtension(filename);
                filename = testfilename + '-' + ApplicationPort.ToString() + (!string.IsNullOrEmpty(ext) ? ext : ".log");
            }
        }

        /// <summary>
        /// Closes any current writer, then opens the file in Append mode with ReadWrite sharing so
        /// that other writers and readers can keep the file open. The folder is not created here,
        /// so a missing folder or any other open failure is swallowed.
        /// </summary>
        public void SetWriter(TextWriterTraceListener listener)
        {
            try
            {
                if (listener.Writer != null)
                {
                    listener.Writer.Close();
                    listener.Writer.Dispose();
                }
                listener.Writer = new StreamWriter(new FileStream(Path.Combine(LogFolder, filename),
                    FileMode.Append, FileAccess.Write, FileShare.ReadWrite));
            }
            catch (Exception)
            {
                // Swallow;
            }
        }

        public void CheckRollover(TextWriterTraceListener listener)
        {
            bool writerClosed = false;
            try
            {
                if (!readAttributes)
                {
                    // When the attributes are missing or can't be parsed, the defaults are 10 logs
                    // and 10485760 bytes.
                    if (!int.TryParse(listener.Attributes[
                        "LogsToKeep"], out logsToKeep))
                        logsToKeep = 10;
                    if (!long.TryParse(listener.Attributes[
                        "MaxSize"], out maxSize))
                        maxSize = 10485760;
                    readAttributes = true;
                }
                var FullFilePath = Path.Combine(LogFolder, filename);
                FileInfo fi = new FileInfo(FullFilePath);
                // While the file is under the limit, nothing is touched. A missing file makes
                // FileInfo.Length throw, and the catch below swallows that.
                if (fi.Length < maxSize) return;
                // time to roll over
                writerClosed = true;
                listener.Writer.Close();
                listener.Writer.Dispose();

                var ext = Path.GetExtension(FullFilePath);
                var file = Path.GetFileNameWithoutExtension(FullFilePath);

                // The loop runs from oldest to newest so that each target name has already been
                // freed. With logsToKeep 3 and app.log: app-02 moves to app-03 (replacing it),
                // app-01 moves to app-02, and then app.log moves to app-01. A name ending in -00
                // is never used, because ii == 1 takes the live file. A value of zero or less
                // skips the loop.
                for (var ii = logsToKeep; ii >= 1; ii--)
                {
                    // the current as # 0
                    var jj = ii - 1;
                    var fname = string.Format("{0}-{1}{2}", file, jj.ToString("00"), ext);
                    var file1 = ii == 1 ?
                        FullFilePath :
                        Path.Combine(LogFolder, fname);
                    fname = string.Format("{0}-{1}{2}", file, ii.ToString("00"), ext);
                    if (File.Exists(file1))
                    {
                        var file2 = Path.Combine(LogFolder, fname);
                        if (File.Exists(file2))
                            File.Delete(file2);
                        File.Move(file1, file2);
                    }
                }
                // Reopens a new file at the original path, since the old one was moved away.
                SetWriter(listener);
            }
            catch (Exception)
            {
                // Swallow;
                if (writerClosed)
                    SetWriter(listener);
            }
        }
    }


}
