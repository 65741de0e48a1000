/*
 * Static helpers that answer environment questions for the rest of the program: folder paths, the
 * entry or executing assembly's name and version, the current Windows identity, machine-name
 * comparison, and finding and loading assemblies from disk. The install directory and the
 * application name strings are cached in static fields once they are first computed, and loaded
 * assemblies are cached by file name in a shared Hashtable. Path lookups go through
 * ExpandEnvironmentVariables, which runs the system expansion first and then replaces the custom
 * %cyvirix% token with GetcyviRixDirectory plus a backslash. CheckFileExists, FileExists and
 * GetAssembly all build on that chain.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Security.Principal;
using System.Runtime.InteropServices;

namespace cyviRix.Framework.Util
{
    /// <summary>
    /// Declared abstract so it cannot be created directly; every member is static and is called
    /// through the type name.
    /// </summary>
    public abstract class EnvironmentLib
    {
        /// <summary>
        /// Cached result of GetcyviRixDirectory; it stays null until the first call and is then
        /// reused for the life of the process.
        /// </summary>
        private static string cyvirixDir = null;


		/// <summary>
		/// Imports the ANSI variant of the Win32 call; SetLastError lets a caller read the Win32
		/// error afterwards through Marshal.GetLastWin32Error.
		/// </summary>
		[DllImport("kernel32.dll", SetLastError = true)]
		static extern int SetEnvironmentVariableA(string lpName, string lpValue);


		/// <summary>
		/// Changes the variable in this process's environment block through the native call; the
		/// native return value is discarded, so the caller learns nothing about the outcome.
		/// </summary>
		public static void SetEnvironmentVariable(string name, string value) {
			SetEnvironmentVariableA(name, value);
		}

        /// <summary>
        /// Returns the user's Application Data path on this workstation outside the
        /// "\Apss Roaming" subfolder location.
        /// Windows 7: C:\Users\{user}\"\AppData\Local
        /// </summary>
        public static string PhysicalApplicationDataPath
        {
            get
            {
                string AppPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                // Replace is case-sensitive, so only an exact "System32" segment is swapped. For
                // example, a path under ...\System32\config\systemprofile\AppData\Local is turned
                // into the SysWOW64 equivalent, and that is used only if the folder exists;
                // otherwise the original path is returned.
                string NewPath = AppPath.Replace("System32", "SysWOW64");
                if (Directory.Exists(NewPath))
                {
                    return NewPath;
                }
                else
                {
                    return AppPath;
                }
            }
        }

        public static string MyApplicationDataPath
        {
            get
            {
                // GetFolderPath returns an empty string when the folder is not available for the
                // current account, and in that case the machine-wide common data folder is used
                // instead.
                string s = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                if (!string.IsNullOrEmpty(s)) {
                    return s;
                }
                return CommonApplicationDataPath;
            }
        }

        public static string CommonApplicationDataPath
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            }
        }

        public static string GetcyviRixDirectory()
        {
            if (cyvirixDir == null)
            {
                // Takes the directory of the executing assembly and then that directory's parent,
                // so a library at C:\App\bin\X.dll gives C:\App. The value is computed once and
                // cached.
                string s = System.Reflection.Assembly.GetExecutingAssembly().Location;
                s = Path.GetDirectoryName(s);
                cyvirixDir = Path.GetDirectoryName(s);
            }
            return cyvirixDir;
        }
        /// <summary>
        /// Returns the path to the running executing assembly and appends
        /// ".config" at  end.
        /// </summary>
        /// <returns></returns>
        public static string GetAppConfigFile()
        {
            // GetEntryAssembly can return null, for example when unmanaged code started the
            // process, so the assembly containing this class is used instead. C:\App\Tool.exe
            // gives C:\App\Tool.exe.config; the file is not checked for existence here.
            Assembly assembly = Assembly.GetEntryAssembly();
            if (assembly == null)
            {
                assembly = Assembly.GetExecutingAssembly();
            }
            return assembly.Location + ".config";
        }


        /// <summary>
        /// Return the value of the executing assembly directory minus the filename
        /// </summary>
        /// <returns></returns>
        public static string GetCurrentDirectory()
        {
            // This is the folder of the assembly holding this class, not
            // Environment.CurrentDirectory; GetAssembly searches both, in that order.
            string dir = System.Reflection.Assembly.GetExecutingAssembly().Location;
            dir = Path.GetDirectoryName(dir);
            return dir;
        }

        /// <summary>
        /// Returns just the name of the executing process
        /// </summary>
        /// <returns></returns>
        private static string appName = null;
        public static string ApplicationName() {
            // IsNullOrEmpty means an empty cached value is recomputed on the next call; once a
            // name is found it is reused.
            if (string.IsNullOrEmpty(appName)) {
                Assembly assembly = Assembly.GetEntryAssembly();
                if (assembly == null) {
                    assembly = Assembly.GetExecutingAssembly();
                }
                if (assembly != null) {
                    appName = assembly.GetName().Name;
                }
            }
            return appName;
        }

        private static string appNameVersion = null;
        public static string ApplicationNameWithVersion() {
            if (string.IsNullOrEmpty(appNameVersion)) {
                Assembly assembly = Assembly.GetEntryAssembly();
                if (assembly == null) {
                    assembly = Assembly.GetExecutingAssembly();
                }
                if (assembly != null) {
                    appNameVersion = String.Format("{0} - {1}", assembly.GetName().Name, assembly.GetName().Version.ToString());
                }
            }
            return appNameVersion;
        }

        public static string ApplicationVersionMajorMinor() {
            string appversion = "0.0";
            Assembly assembly = Assembly.GetEntryAssembly();
            if (assembly == null) {
                assembly = Assembly.GetExecutingAssembly();
            }
            if (assembly != null) {
                appversion = String.Format("{0}.{1}", assembly.GetName().Version.Major, assembly.GetName().Version.Minor);
            }
            return appversion;
        }

        /// <summary>
        /// Returns the current user logon Domain name
        /// </summary>
        /// <returns></returns>
        public static string CurrentLogonUserDomain()
        {
            string user = WindowsIdentity.GetCurrent().Name;
            return user.IndexOf("\\") < 0 ? Environment.UserDomainName : user.Substring(0, user.IndexOf("\\"));
        }

        /// <summary>
        /// Returns the current user logon name
        /// </summary>
        /// <returns></returns>
        public static string CurrentLogonUserName()
        {
            string user = WindowsIdentity.GetCurrent().Name;
            // IndexOf returns -1 when there is no backslash, so adding 1 gives 0 and the whole
            // name is returned; "WORKGROUP\svc" gives "svc".
            return user.Substring(user.IndexOf("\\") + 1);
        }
        /// <summary>
        /// Removes any fully qualified name from the machine name.
        /// </summary>
        /// <param name="machineName"></param>
        /// <returns></returns>
        public static string NormalizeToShortMachineName(string machineName)
        {
            // The comparison runs before ToLower, so only the exact lowercase "localhost" is
            // replaced by the local machine name. A null argument throws at ToLower.
            if (machineName == "localhost")
            {
                machineName = Environment.MachineName;
            }

            string returnString = machineName.ToLower();
            int index = returnString.IndexOf(".");
            // The test is index > 0 rather than >= 0, so a name that starts with a dot is kept
            // whole; "Server01.corp.example" becomes "server01".
            if (index > 0)
            {
                returnString = returnString.Substring(0, index);
            }
            return returnString;
        }

        /// <summary>
        /// Try to determine if two machine names are same. Normalizes the names to
        /// a short machine name without domain and validates the names accordingly.
        /// </summary>
        /// <param name="m1"></param>
        /// <param name="m2"></param>
        /// <returns></returns>
        public static bool EqualsMachineNames(string m1, string m2)
        {
            if (m1 == null || m2 == null)
            {
                return false;
            }
            m1 = m1.ToLower();
            m2 = m2.ToLower();

            // Both names are lowercased first, so localhost in any casing maps to the local
            // machine name here.
            if (m1 == "localhost")
            {
                m1 = Environment.MachineName.ToLower();
            }
            if (m2 == "localhost")
            {
                m2 = Environment.MachineName.ToLower();
            }

            // If both names are qualified they are compared in full, so "web.a.com" and
            // "web.b.com" differ. If only one is qualified, its short part is compared with the
            // other, so "web.a.com" matches "WEB". If neither is qualified they are compared
            // directly.
            int i = -1;
            if ((i = m1.IndexOf(".")) > 0)
            {
                if (m2.IndexOf(".") > 0)
                {
                    return m1 == m2;
                }
                return m1.Substring(0, i) == m2;
            }
            if ((i = m2.IndexOf(".")) > 0)
            {
                return m2.Substring(0, i) == m1;
            }
            return m1 == m2;
        }

        /// <summary>
        /// Cache used by GetAssembly, keyed by the file name including its .dll or .exe extension;
        /// entries are never removed.
        /// </summary>
        private static Hashtable _assemblies = new Hashtable();

        /// <summary>
        /// Get a fledged out string of all the loaded assemblies this app domain.
        /// </summary>
        /// <param name="showPath"></param>
        /// <returns></returns>
        public static string GetLoadedAssembliesWithPath(bool showPath)
        {
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();

            // msg is a scratch buffer for each assembly and is cleared by setting Length to 0.
            // After the loop it is reused to build the final output.
            StringBuilder msg = new StringBuilder("");

            SortedList<string, string> s_assemblies = new SortedList<string, string>();

            foreach (Assembly assembly in assemblies)
            {
                msg.Append(assembly.FullName);
                if (showPath)
                {
                    // AppendLine puts the separator and a line break after the full name, so with
                    // showPath each entry spans two lines: the full name, then the code base URI.
                    msg.AppendLine("    --  ");
                    msg.Append(assembly.GetName().CodeBase);
                }
                // Keyed by simple name, so the output is alphabetical. When two loaded assemblies
                // share a simple name, for example two versions, only the first one enumerated is
                // listed.
                if (!s_assemblies.ContainsKey(assembly.GetName().Name))
                {
                    s_assemblies.Add(assembly.GetName().Name, msg.ToString());
                }
                msg.Length = 0;
            }
            foreach (KeyValuePair<string, string> kvp in s_assemblies)
            {
                msg.Append(kvp.Key);
                msg.Append("  -  ");
                msg.AppendLine(kvp.Value);
            }

            return msg.ToString();
        }

        public static string CheckFileExists(string dir, string fileName)
        {
            string path = ExpandEnvironmentVariables(dir);
            // The trailing-backslash test uses dir as it was passed in, while the concatenation
            // uses the expanded path. Path.Combine supplies the separator in the other case.
            if (dir.EndsWith("\\"))
            {
                path += fileName;
            }
            else
            {
                path = Path.Combine(path, fileName);
            }
            if (File.Exists(path))
            {
                return path;
            }
            // The null result is the signal GetAssembly uses to move on to its next search folder.
            return null;
        }

        public static string ExpandEnvironmentVariables(string path)
        {
            // The system expansion leaves unknown %names% untouched, so any % pair that remains
            // afterwards is either the custom token or a variable the system could not resolve.
            path = Environment.ExpandEnvironmentVariables(path);
            // Then we need to substitute our own variables.
            int start;
            // Each pass replaces the first %name% pair. The name is matched without regard to
            // case, so "%CyViRix%bin" becomes "C:\App\bin" when GetcyviRixDirectory returns
            // C:\App. Any other name throws ApplicationException, including an unset system
            // variable. A lone unmatched % ends the loop and stays in the result.
            while ((start = path.IndexOf("%")) >= 0)
            {
                int end = path.IndexOf("%", start + 1);
                if (end >= 0)
                {
                    // Pull out name
                    string name = path.Substring(start + 1, end - start - 1);

                    // Translate to value
                    string value = String.Empty;
                    if (name.ToLower().Equals("cyvirix"))
                    {
                        value = GetcyviRixDirectory() + "\\";
                    }
                    else
                    {
                        throw new ApplicationException("Unknown value in ExpandEnvironmentVariables");
                    }

                    // Substitute
                    if (value != null)
                    {
                        if (end == path.Length)
                        {
                            path = path.Substring(0, start) + value;
                            break;
                        }
                        else
                        {
                            // Text after the closing % is kept; when the token ends the string,
                            // Substring(end + 1) is empty.
                            path = path.Substring(0, start) + value + path.Substring(end + 1);
                        }
                    }
                }
                else
                {
                    break;
                }
            }
            return path;
        }

        public static bool FileExists(string path)
        {
            // FileInfo.Exists returns false for directories and for paths it cannot access, rather
            // than throwing; the expansion can still throw for an unknown token.
            FileInfo file = new FileInfo(ExpandEnvironmentVariables(path));
            return file.Exists;
        }

        public static string GetAssemblyLocation()
        {
            string codeBase = Assembly.GetExecutingAssembly().CodeBase;
            if (codeBase.StartsWith("file:///"))
            {
                codeBase = codeBase.Substring("file:///".Length, codeBase.Length - "file:///".Length);
            }
            FileInfo file = new FileInfo(codeBase);
            return file.DirectoryName;
        }

        public static Assembly GetAssembly(String assemblyName)
        {
            // A name ending in neither .exe nor .dll gets .dll appended, so "Foo" and "Foo.dll"
            // share one cache key.
            assemblyName = (assemblyName.EndsWith(".exe") ? assemblyName : (assemblyName.EndsWith(".dll") ? assemblyName : assemblyName + ".dll"));

            // Check if Assembly exists in hashlist
            Assembly assembly = (Assembly)_assemblies[assemblyName];
            if (assembly == null)
            {
                // Open Assembly as DLL&EXE
                String assemblyPath = CheckFileExists(GetCurrentDirectory(), assemblyName);
                if (String.IsNullOrEmpty(assemblyPath))
                {
                    assemblyPath = CheckFileExists(Environment.CurrentDirectory, assemblyName);
                    if (String.IsNullOrEmpty(assemblyPath))
                    {
                        assemblyPath = CheckFileExists(GetAssemblyLocation(), assemblyName);
                        if (String.IsNullOrEmpty(assemblyPath))
                        {
                            throw new System.IO.FileNotFoundException(String.Format("Can't find assembly {0} on {1}.", assemblyName, Environment.MachineName));
                        }
                    }
                }
                try
                {
                    // A FileNotFoundException from LoadFrom is rethrown with the same message as a
                    // failed search. Other load errors, such as BadImageFormatException, pass
                    // through unchanged.
                    assembly = System.Reflection.Assembly.LoadFrom(assemblyPath);
                }
                catch (System.IO.FileNotFoundException)
                {
                    throw new System.IO.FileNotFoundException(String.Format("Can't find assembly {0} on {1}.", assemblyName, Environment.MachineName));
                }
                // Only successful loads are cached, so a failed lookup is tried again on the next
                // call.
                _assemblies[assemblyName] = assembly;
            }

            return assembly;
        }

        public static string GetAssemblyVersion(String assemblyName)
        {
            Assembly assembly = null;
            // First try to find the assembly
            try
            {
                assembly = GetAssembly(assemblyName);
            }
            catch (Exception ex)
            {
                // Every failure from GetAssembly is wrapped in ApplicationException with the
                // machine name and the original message; the original exception is not attached as
                // the inner exception.
                throw new System.ApplicationException(String.Format("Can't find assembly {0} on {1}.\nMessage: {2}", assemblyName, Environment.MachineName, ex.Message));
            }

            if (assembly != null)
            {
                return assembly.GetName().Version.ToString();
            }
            return null;
        }
    }
}
