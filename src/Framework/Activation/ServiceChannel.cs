/*
 * Client-side counterpart to the service hosting. ClientChannel and DuplexClientChannel open WCF
 * proxies at the server base URI plus the contract name, add the same exception-marshalling and
 * known-type extensions the hosts use, and stay registered with ChannelLib's shared resource
 * tracker until disposed. ChannelLib also holds the saved Windows credential every channel copies
 * and the client NetworkStats, which Init must create before the stats are read. NetworkStats
 * reads this process's networking performance counters, choosing the counter category and instance
 * name once at construction. RegisterCOM registers COM libraries, and the handle-based form
 * unregisters and frees them on Dispose.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Text;
using Microsoft.ServiceBus;
using Framework.WCFExtensions;
using cyviRix.Framework.Context;
using cyviRix.Framework.Interfaces;
using cyviRix.Framework.Net;
using cyviRix.Framework.Util;

namespace Framework.Activation
{
    public static class ChannelLib
    {
        /// <summary>
        /// Copied into each channel's factory by InitChannel when the channel is built. Assigning a
        /// new credential later does not change channels that already exist.
        /// </summary>
        public static NetworkCredential SavedClientCredential { get; set; }

        /// <summary>
        /// Each ClientChannel and DuplexClientChannel adds itself here with its contract name and
        /// creation stack trace. It removes itself at the start of its Dispose.
        /// </summary>
        static ResourceTracker<ICommunicationObject> resourceTracker = new ResourceTracker<ICommunicationObject>("ClientChannel", true);

        public static NetworkStats NetworkStats { get; private set; }

        /// <summary>
        /// Must run before GetClientDataStats; until then NetworkStats is null.
        /// </summary>
        public static void Init()
        {
            NetworkStats = new NetworkStats();
        }

        /// <summary>
        /// shortForm adds only the sent and received byte counts under short keys, while the long
        /// form also adds the connection count. Any exception, such as a duplicate key or Init not
        /// having run, is swallowed and leaves the table as far as it got.
        /// </summary>
        public static void GetClientDataStats(ref Hashtable ht, bool shortForm)
        {
            try
            {
                if (shortForm == true)
                {
                    ht.Add("SB", NetworkStats.GetBytesSent().ToString("###,###,##0"));
                    ht.Add("RB", NetworkStats.GetBytesReceived().ToString("###,###,##0"));
                }
                else
                {
                    ht.Add("Client Sent", NetworkStats.GetBytesSent().ToString("###,###,##0"));
                    ht.Add("Client Recv", NetworkStats.GetBytesReceived().ToString("###,###,##0"));
                    ht.Add("Client Conn", NetworkStats.GetConnections().ToString("###,##0"));
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Times one PingMe round trip, including getting the client from the cache and disposing
        /// it, and returns text such as "12 ms".
        /// </summary>
        public static string SpeedCheck(PRMServerContext server)
        {
            Stopwatch sw = System.Diagnostics.Stopwatch.StartNew(  );
            using (var prox = WCFConnectionCache.GetClient<ITaskManager>(server.GetURI, null, null, true))
            {
                prox.Call.PingMe();
            }
            return string.Format("{0} ms", sw.ElapsedMilliseconds.ToString());
        }

        public static ResourceTracker<ICommunicationObject> ResourceTracker
        {
            get
            {
                return resourceTracker;
            }
        }
    }

    /// <summary>
    /// Proxy whose endpoint configuration is looked up by the contract's simple name. Its address
    /// is serverUri, a slash and that name, matching the address ServiceActivation gives each host.
    /// </summary>
    public class ClientChannel<T> : ClientBase<T>, IDisposable where T : class
    {

        public ClientChannel(string serverUri, bool useHTTPSessionID)
            : base(typeof(T).Name, new EndpointAddress(new Uri(serverUri + "/" + typeof(T).Name), new SpnEndpointIdentity("")) )
        {
            // Set on the inspector type rather than on this channel, so the last value any
            // constructor assigns is the one in effect.
            ExceptionMarshallingMessageInspector.UseHTTPSessionID = useHTTPSessionID;
            InitChannel();
        }

        public ClientChannel(string serverUri)
            : base(typeof(T).Name, new EndpointAddress(new Uri(serverUri + "/" + typeof(T).Name), new SpnEndpointIdentity("")) )
        {
            InitChannel();
        }

        /// <summary>
        /// Must run before the factory opens, because a channel factory's credentials and behaviors
        /// can no longer be changed once it is open.
        /// </summary>
        public void InitChannel()
        {
            // Identification lets the service learn who the caller is but not act as the caller.
            this.ChannelFactory.Credentials.Windows.AllowedImpersonationLevel = System.Security.Principal.TokenImpersonationLevel.Identification;

            this.ChannelFactory.Credentials.Windows.ClientCredential = ChannelLib.SavedClientCredential;
            this.ChannelFactory.Endpoint.Behaviors.Add(new ExceptionMarshallingBehavior());
            KnownTypesOperationBehavior.Apply(this.ChannelFactory.Endpoint.Contract);

            // The stack trace stored with the entry shows where this channel was created.
            ChannelLib.ResourceTracker.AddResource(typeof(T).Name, new StackTrace(true).ToString(), this);
        }

        public T Call { get { return this.Channel; } }


        /// <summary>
        /// An explicit implementation, so it is reached only through a using block or a cast to
        /// IDisposable. A faulted channel is aborted, since Close would throw on it. Close is then
        /// attempted, and any failure such as a timeout falls back to Abort.
        /// </summary>
        void IDisposable.Dispose()
        {
            ChannelLib.ResourceTracker.DisposeResource(this);

            if (this.State == CommunicationState.Faulted)
            {
                this.Abort();
            }

            try
            {
                this.Close();
            }
            catch
            {
                this.Abort();
            }
        }
    }

    /// <summary>
    /// Duplex variant; instance receives the server's callbacks through the InstanceContext built
    /// in the base call.
    /// </summary>
    public class DuplexClientChannel<T> : DuplexClientBase<T>, IDisposable where T : class
    {
        public DuplexClientChannel(object instance, string serverUri, bool useRelay)
            : base(new InstanceContext(instance), typeof(T).Name, new EndpointAddress(new Uri(serverUri + "/" + typeof(T).Name), new SpnEndpointIdentity("")))
        {
            // With the relay, the configured binding and address are replaced. The contract name
            // is appended to serverUri with no slash, so serverUri must already end in a
            // separator, as the "tcp/" relay URL built by ServiceActivation.StartServer does.
            if (useRelay == true)
            {
                Uri uri = new Uri(serverUri + typeof(T).Name);
                this.ChannelFactory.Endpoint.Binding =

                   new NetTcpRelayBinding(EndToEndSecurityMode.Transport, RelayClientAuthenticationType.RelayAccessToken, false)
                   {
                       MaxReceivedMessageSize = 104857600, // 100MB
                       ReaderQuotas =
                            {
                                MaxArrayLength = 104857600, // 100MB
                                MaxBytesPerRead = 4096,
                                MaxDepth = 320,
                                MaxNameTableCharCount = 163840,
                                MaxStringContentLength = 104857600 // 100MB
                            }
                   };

                this.ChannelFactory.Endpoint.Address = new EndpointAddress(uri);

                // The token provider uses a fixed issuer name and key here, not the
                // RelayServerSettings the host side reads.
                this.ChannelFactory.Endpoint.EndpointBehaviors.Add(
                    new TransportClientEndpointBehavior
                    {
                        TokenProvider = TokenProvider.CreateSharedAccessSignatureTokenProvider("RootManageSharedAccessKey", "<SHARED_ACCESS_KEY>")
                    });
            }

            InitChannel();
        }

        public void InitChannel()
        {
            this.ChannelFactory.Credentials.Windows.AllowedImpersonationLevel = System.Security.Principal.TokenImpersonationLevel.Identification;

            this.ChannelFactory.Credentials.Windows.ClientCredential = ChannelLib.SavedClientCredential;
            this.ChannelFactory.Endpoint.Behaviors.Add(new ExceptionMarshallingBehavior());
            KnownTypesOperationBehavior.Apply(this.ChannelFactory.Endpoint.Contract);

            ChannelLib.ResourceTracker.AddResource(typeof(T).Name, new StackTrace(true).ToString(), this);
        }

        public T Call { get { return this.Channel; } }


        void IDisposable.Dispose()
        {
            ChannelLib.ResourceTracker.DisposeResource(this);

            if (this.State == CommunicationState.Faulted)
            {
                this.Abort();
            }

            try
            {
                this.Close();
            }
            catch
            {
                this.Abort();
            }
        }
    }

    /// <summary>
    /// Wraps three read-only performance counters for this process's network traffic; each getter
    /// returns the counter's raw value.
    /// </summary>
    public class NetworkStats
    {
        private PerformanceCounter bytesSentPerformanceCounter;
        private PerformanceCounter bytesReceivedPerformanceCounter;
        private PerformanceCounter connectionsPerformanceCounter;

        public NetworkStats()
        {
            string instanceName = string.Empty;
            string categoryName = string.Empty;

            // In framework 4.0 the new perfmon category is introduced
            Version ver = Environment.Version;
            // On CLR 4 or later, the instance is looked up in the 4.0 category. An empty result,
            // from no match or from any error, falls back to the older category with a name built
            // by GetInstanceName.
            if (ver.Major >= 4)
            {
                categoryName = ".NET CLR Networking 4.0.0.0";
                instanceName = GetInstanceNameByQueryingPerfmonCategory(categoryName);
            }

            // If we dont get the instance name by querying the 4.0 perfmon category, we assume we are
            // dealing with framework older than version 4
            if (string.IsNullOrEmpty(instanceName))
            {
                instanceName = GetInstanceName();
                categoryName = ".NET CLR Networking";
            }

            // All three counters share the category and instance chosen above and are opened
            // read-only, since they are only read.
            this.bytesSentPerformanceCounter = new PerformanceCounter();
            this.bytesSentPerformanceCounter.CategoryName = categoryName;
            this.bytesSentPerformanceCounter.CounterName = "Bytes Sent";
            this.bytesSentPerformanceCounter.InstanceName = instanceName;
            this.bytesSentPerformanceCounter.ReadOnly = true;

            this.bytesReceivedPerformanceCounter = new PerformanceCounter();
            this.bytesReceivedPerformanceCounter.CategoryName = categoryName;
            this.bytesReceivedPerformanceCounter.CounterName = "Bytes Received";
            this.bytesReceivedPerformanceCounter.InstanceName = instanceName;
            this.bytesReceivedPerformanceCounter.ReadOnly = true;

            this.connectionsPerformanceCounter = new PerformanceCounter();
            this.connectionsPerformanceCounter.CategoryName = categoryName;
            this.connectionsPerformanceCounter.CounterName = "Connections Established";
            this.connectionsPerformanceCounter.InstanceName = instanceName;
            this.connectionsPerformanceCounter.ReadOnly = true;
        }

        /// <summary>
        /// RawValue is a long; converting it to float keeps about seven significant digits. Above
        /// 16,777,216 values are rounded, so 16,777,217 bytes reads back as 16,777,216.
        /// </summary>
        public float GetBytesSent()
        {
            float value = this.bytesSentPerformanceCounter.RawValue;
            return value;
        }

        public float GetBytesReceived()
        {
            float value = this.bytesReceivedPerformanceCounter.RawValue;
            return value;
        }

        public float GetConnections()
        {
            float value = this.connectionsPerformanceCounter.RawValue;
            return value;
        }

        /// <summary>
        /// Builds the legacy instance name from the entry assembly name, or the AppDomain friendly
        /// name when there is none. It maps # / and \ to _, turns parentheses into square brackets,
        /// then appends the process id in brackets. For "My(App)#1" in process 42 the result is
        /// "My[App]_1[42]".
        /// </summary>
        public static string GetInstanceName()
        {
            // The assembly name is used for the instance name. 
            // For ASP.NET apps this means that the application domain (appdomain) name is used.
            string processName = GetAssemblyName();

            // If we have no assembly name we can try using Appdomain.Friendlyname.
            if (processName == null || processName.Length == 0)
            {
                processName = AppDomain.CurrentDomain.FriendlyName;
            }

            // Instance name cannot contain any of the following characters: #\/()
            StringBuilder instanceName = new StringBuilder(processName);
            for (int i = 0; i < instanceName.Length; i++)
            {
                switch (instanceName[i])
                {
                    case '#':
                    case '/':
                    case '\\':
                        instanceName[i] = '_';
                        break;
                    case '(':
                        instanceName[i] = '[';
                        break;
                    case ')':
                        instanceName[i] = ']';
                        break;
                    default:
                        break;
                }
            }

            // We append the process id to the instance name, because it does not contain any of the
            // characters that are invalid according to the perfmon infrastructure.
            return string.Format(CultureInfo.CurrentCulture, "{0}[{1}]", instanceName.ToString(), Process.GetCurrentProcess().Id);
        }

        /// <summary>
        /// Applies the same character mapping to the AppDomain friendly name.
        /// VersioningHelper.MakeVersionSafeName then adapts that AppDomain-scoped name for use at
        /// Machine scope.
        /// </summary>
        public static string GetInstanceName4()
        {
            string processName = AppDomain.CurrentDomain.FriendlyName;
            // Instance name cannot contain any of the following characters: #\/()
            StringBuilder instanceName = new StringBuilder(processName);
            for (int i = 0; i < instanceName.Length; i++)
            {
                switch (instanceName[i])
                {
                    case '#':
                    case '/':
                    case '\\':
                        instanceName[i] = '_';
                        break;
                    case '(':
                        instanceName[i] = '[';
                        break;
                    case ')':
                        instanceName[i] = ']';
                        break;
                    default:
                        break;
                }
            }

            string vTemp = VersioningHelper.MakeVersionSafeName(instanceName.ToString(), ResourceScope.Machine, ResourceScope.AppDomain);
            return vTemp;
        }

        /// <summary>
        /// Returns null when there is no entry assembly, as when the process was started from
        /// unmanaged code.
        /// </summary>
        private static string GetAssemblyName()
        {
            string processName = null;
            Assembly assembly = Assembly.GetEntryAssembly();
            if (assembly != null)
            {
                AssemblyName assemblyName = assembly.GetName();
                if (assemblyName != null)
                {
                    processName = assemblyName.Name;
                }
            }
            return processName;
        }

        /// <summary>
        /// In the future new counters and counter categories can be added. 
        /// We support V4 CLR Networking Counters
        /// </summary>
        /// 
        /// <param name="sPerfmonCategoryName">
        /// A string represents name of the counter category to query foor the instance name
        /// </param>
        private static string GetInstanceNameByQueryingPerfmonCategory(string sPerfmonCategoryName)
        {
            // return empty string if this method is unable to find the instance name based on process name and appdomain name
            // The calling methods have to formulate the instance name themselves in this case
            string sRetVal = string.Empty;

            int nPID = 0;
            string sAssemblyName = string.Empty;

            try
            {
                nPID = Process.GetCurrentProcess().Id;
                // If this returns null, the ToUpper call below throws. The catch then returns
                // empty, and the constructor falls back to the legacy name.
                sAssemblyName = GetAssemblyName();

                // get an list of all instances for "sPerfmonCategoryName" performance category
                PerformanceCounterCategory performanceCounterCategory = new PerformanceCounterCategory(sPerfmonCategoryName);
                // Throws if the category does not exist on this machine, which also ends in the
                // empty result.
                string[] arrayOfInstanceNames = performanceCounterCategory.GetInstanceNames();

                // We will search the instance corresponding to the current app domain of the current process. 
                foreach (string instanceName in arrayOfInstanceNames)
                {
                    // An instance matches when it contains the process id digits and, ignoring
                    // case, the assembly name. The first match in the category's listing is
                    // returned.
                    if ((instanceName.IndexOf(nPID.ToString()) >= 0) &&
                        (instanceName.ToUpper().IndexOf(sAssemblyName.ToUpper()) >= 0))
                    {
                        sRetVal = instanceName;
                        break;
                    }
                }//end of for
            }
            catch
            {
                // We will just return empty string. 
                sRetVal = string.Empty;
            }

            return sRetVal;

        }
    }
    /// <summary>
    /// Registers COM libraries in one of two ways. The first runs regsvr32 per file. The second
    /// loads each library into this process and calls its DllRegisterServer export, keeping the
    /// handles so Dispose can call DllUnregisterServer and free them.
    /// </summary>
    public class RegisterCOM : IDisposable
    {
        protected static log4net.ILog logger = cyviRix.Framework.Util.Logging.MyLogger;

        protected FileInfo fileInfo;
        /// <summary>
        /// Handles of libraries loaded from the first COM file's directory; a zero entry means that
        /// library was not loaded.
        /// </summary>
        protected IntPtr[] dependentLibraries;
        protected IntPtr[] comLibraries;

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr LoadLibrary(string fileName);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool FreeLibrary(IntPtr lib);

        [DllImport("kernel32", SetLastError = true)]
        private static extern UIntPtr GetProcAddress(IntPtr hModule, string lpProcName);

        /// <summary>
        /// Reached only through the protected CallWindowProc overload, which passes an export's
        /// address and zeros for the remaining arguments.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr CallWindowProc(UIntPtr lpPrevWndFunc, IntPtr hWnd, uint Msg, UIntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Runs a silent regsvr32 for each file and waits up to five seconds before reading its
        /// output. Standard output is logged at debug level and standard error as an error. No
        /// handles are kept, so Dispose then neither unregisters nor frees anything.
        /// </summary>
        public RegisterCOM(string[] fileNames)
        {
            foreach (string filename in fileNames)
            {
                using (System.Diagnostics.Process p = new System.Diagnostics.Process())
                {
                    p.StartInfo.ErrorDialog = true;
                    p.StartInfo.FileName = "regsvr32";
                    // /s suppresses regsvr32's message boxes, and the quotes keep a path
                    // containing spaces as one argument.
                    p.StartInfo.Arguments = "/s \"" + filename + "\"";
                    p.StartInfo.RedirectStandardError = true;
                    p.StartInfo.RedirectStandardOutput = true;
                    // Redirecting the standard streams requires UseShellExecute to be false.
                    p.StartInfo.UseShellExecute = false;

                    p.Start();
                    p.WaitForExit(5000);
                    string stdOut = p.StandardOutput.ReadToEnd();
                    if (!string.IsNullOrEmpty(stdOut))
                    {
                        logger.Debug(stdOut);
                    }

                    string errors = p.StandardError.ReadToEnd();
                    if (!string.IsNullOrEmpty(errors))
                    {
                        logger.Error(errors);
                    }
                }
            }
        }

        public RegisterCOM(string[] fileNames, string[] dependentLibraryNames)
        {
            // An empty fileNames leaves every field null, so Dispose then does nothing.
            if (fileNames.Length == 0)
            {
                return;
            }

            // Only the first file's directory is used to locate dependent libraries.
            fileInfo = new FileInfo(fileNames[0]);

            try
            {
                if (dependentLibraryNames != null)
                {
                    // Dependent libraries are all loaded before any COM library, so they are
                    // already in the process when the COM libraries load.
                    dependentLibraries = new IntPtr[dependentLibraryNames.Length];
                    for (int i = 0; i < dependentLibraries.Length; i++)
                    {
                        string dependentLibraryName = dependentLibraryNames[i];
                        dependentLibraries[i] = GetLibrary(fileInfo.DirectoryName + "\\" + dependentLibraryName);
                    }
                }

                comLibraries = new IntPtr[fileNames.Length];
                for (int i = 0; i < comLibraries.Length; i++)
                {
                    FileInfo fi = new FileInfo(fileNames[i]);
                    comLibraries[i] = GetLibrary(fi.FullName);

                    // DllRegisterServer returns an HRESULT; zero (S_OK) is success and any other
                    // value is treated as failure.
                    IntPtr result = CallWindowProc(comLibraries[i], "DllRegisterServer");
                    if (result != IntPtr.Zero)
                    {
                        int err = Marshal.GetLastWin32Error();
                        // The message uses the thread's last Win32 error, or the returned HRESULT
                        // when that error is zero.
                        throw new ApplicationException("Failed to register the file " + fi.FullName + " because of error " + (err != 0 ? err.ToString() : result.ToString()));
                    }
                }
            }
            catch
            {
                // Frees whatever was loaded before the failure, then rethrows the original
                // exception to the caller.
                FreeLibraries();
                throw;
            }
        }

        /// <summary>
        /// Unregisters the COM libraries in load order. The first nonzero result throws and skips
        /// the remaining unregistrations, while the finally block still frees every loaded library.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (comLibraries != null)
                {
                    for (int i = 0; i < comLibraries.Length; i++)
                    {
                        if (CallWindowProc(comLibraries[i], "DllUnregisterServer") != IntPtr.Zero)
                        {
                            throw new ApplicationException("Failed to unregister the file " + fileInfo.FullName + " because of error " + Marshal.GetLastWin32Error().ToString());
                        }
                    }
                }
            }
            finally
            {
                FreeLibraries();
            }
        }

        /// <summary>
        /// Frees the libraries loaded so far; a registration that failed part way leaves the rest unloaded (zero).
        /// </summary>
        private void FreeLibraries()
        {
            if (dependentLibraries != null)
            {
                for (int i = 0; i < dependentLibraries.Length; i++)
                {
                    if (dependentLibraries[i] != IntPtr.Zero)
                    {
                        FreeLibrary(dependentLibraries[i]);
                    }
                }
            }

            if (comLibraries != null)
            {
                for (int i = 0; i < comLibraries.Length; i++)
                {
                    if (comLibraries[i] != IntPtr.Zero)
                    {
                        FreeLibrary(comLibraries[i]);
                    }
                }
            }
        }

        protected IntPtr GetLibrary(string fileName)
        {
            IntPtr library = IntPtr.Zero;
            library = LoadLibrary(fileName);
            // LoadLibrary returns a null handle on failure. The thread's last error, preserved by
            // SetLastError = true, goes into the message.
            if (library == IntPtr.Zero)
            {
                throw new ApplicationException("LoadLibrary call failed for " + fileName + " with error " + Marshal.GetLastWin32Error().ToString());
            }
            return library;
        }

        protected IntPtr CallWindowProc(IntPtr library, string function)
        {
            UIntPtr functionPtr = GetProcAddress(library, function);
            // A zero address means the export is missing, so the method throws before any call is
            // made.
            if (functionPtr == UIntPtr.Zero)
            {
                throw new ApplicationException("DllRegisterServer procedure could not be found for " + fileInfo.FullName + " with error " + Marshal.GetLastWin32Error().ToString());
            }

            // The export is invoked with zeroed arguments, and its return value goes back to the
            // caller to check.
            return CallWindowProc(functionPtr, IntPtr.Zero, 0, UIntPtr.Zero, IntPtr.Zero);
        }
    }
}
