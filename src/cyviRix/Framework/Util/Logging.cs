/*
 * Hands out log4net loggers, picking one for each caller, and gives every logger its own
 * size-based rolling log file unless the configuration already attached one. The static
 * constructor registers the ALWAYS level, finds a config file next to the entry assembly or this
 * assembly, and calls Setup, which loads the XML config with a file watch and reads the
 * customLogging settings into customLoggerKeys. MyLogger then tries method, class, namespace and
 * calling assembly in turn, returns the first name listed in those keys, and otherwise returns the
 * application logger. GetLogger creates loggers under a lock and caches them in the shared loggers
 * table.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using cyviRix.Framework.Configuration;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;

namespace cyviRix.Framework.Util
{
    public static class Logging
    {
        /// <summary>
        /// When set, it is appended to each new log file name, so a logger named "Svc" with port
        /// "8080" writes Svc-8080.log; appenders created before it is set keep their old file.
        /// </summary>
        public static string ApplicationPort { get; set; }

        /// <summary>
        /// The ApplicationName getter returns AppName ?? the assembly name. AppName is still null
        /// while this initialiser runs, so the field starts out as the entry assembly's simple
        /// name.
        /// </summary>
        private static string AppName = ApplicationName;
        private static ILog appLogger = null;
        /// <summary>
        /// Holds every logger handed out, keyed by name. It is read without a lock on the fast path
        /// and written only inside lock(loggers).
        /// </summary>
        private static Hashtable loggers = new Hashtable();
        /// <summary>
        /// Names taken from the customLogging settings; only these names can be chosen by MyLogger
        /// or GetLoggerByCustomKey. ReadCustomLoggers fills it and it is never cleared.
        /// </summary>
        private static ArrayList customLoggerKeys = new ArrayList();

        /// <summary>
        /// The level sits just below Int32.MaxValue, which log4net uses for Off, so it passes every
        /// threshold except Off; LogMessage uses it to write regardless of the configured level.
        /// </summary>
        public static readonly log4net.Core.Level Always = new log4net.Core.Level(Int32.MaxValue - 1, "ALWAYS", log4net.Core.Level.Info.DisplayName);
        private static readonly Type ThisType = typeof(Logging);
        private static string _logFolder = null;
        private static Environment.SpecialFolder _logFolderBase = Environment.SpecialFolder.LocalApplicationData;

        public static ILog GetDefaultLogger()
        {
            return MyLogger;
        }

        /// <summary>
        /// Returns this caller's method logger if configured.
        /// Otherwise this caller's class logger if configured.
        /// Otherwise this caller's namespace logger if configured.
        /// Otherwise the External Assembly logger if configured.
        /// Otherwise returns this application logger.
        /// </summary>
        public static ILog MyLogger {
            get {
                ILog logger = null;
                // Get the method name
                MethodBase caller = TypeLib.GetCaller();
                // DeclaringType can be null for a global method, and then the method, class and
                // namespace steps are skipped.
                string fullClassName = caller.DeclaringType?.FullName;
                if (fullClassName != null)
                {
                    // We don't want to add caller information for this class everytime this method get called.
                    // We want this loggers class name.
                    if (fullClassName == "cyviRix.JobEngine.Jobs.JobBase")
                    {
                        // Each job overrides a DoWork method, but the logger created is defaulting
                        // to cyviRix.JobEngine.Jobs.JobBase. So we getting the real caller stuff.
                        var st = new StackTrace();
                        // The fixed depth of 3 relies on the exact chain of calls between the
                        // job's method and this getter; an added wrapper or inlined frame would
                        // pick a different method.
                        caller = st.GetFrame(3).GetMethod();
                        fullClassName = caller.DeclaringType?.FullName ?? fullClassName;
                    }

                    string callerName = fullClassName + "." + caller.Name;
                    // Is there a logger for this method
                    if (CheckLogger(callerName, out logger))
                    {
                        return logger;
                    }
                    // Is there a logger for this class
                    if (CheckLogger(fullClassName, out logger))
                    {
                        return logger;
                    }
                    // For a class a.b.C the namespace key is "a.b"; this requires the class name
                    // to contain a dot.
                    string namespaceName = fullClassName.Substring(0, fullClassName.LastIndexOf("."));
                    // Is there a logger for this namespace
                    if (CheckLogger(namespaceName, out logger))
                    {
                        return logger;
                    }
                }
                // The last custom key tried is the simple name of the calling assembly.
                string assemblyname = Assembly.GetCallingAssembly().GetName().Name;
                if (CheckLogger(assemblyname, out logger))
                {
                    return logger;
                }

                return MyAppLogger;
            }
        }

        /// <summary>
        /// Returns the application class logger.
        /// </summary>
        public static ILog MyAppLogger {
            get {
                // Created on first use from AppName, so assigning ApplicationName afterwards does
                // not replace an application logger that already exists.
                if (appLogger == null) {
                    appLogger = GetLogger(AppName);
                }
                return appLogger;
            }
        }

        /// <summary>
        /// Returns the calling assembly logger, and if it doesn't exist, it is created.
        /// </summary>
        public static ILog MyAssemblyLogger {
            get {
                // Unlike MyLogger, this always creates or returns the logger for the name, whether
                // or not it appears in the custom keys.
                string assemblyname = Assembly.GetCallingAssembly().GetName().Name;
                ILog logger = GetLogger(assemblyname);
                return logger;
            }
        }

        /// <summary>
        /// Returns the current class namespace logger, and if it doesn't exists, it is created
        /// using the current assembly logger.
        /// </summary>
        public static ILog GetMyNamespaceLogger {
            get {
                string typename = TypeLib.GetCallerType().FullName;
                // For a caller type a.b.C this gives the logger "a.b".
                string name = typename.Substring(0, typename.LastIndexOf("."));
                ILog logger = GetLogger(name);
                return logger;
            }
        }

        public static ILog MyClassLogger {
            get {
                string name = TypeLib.GetCallerType().FullName;
                return GetLogger(name);
            }
        }

        public static ILog MyMethodLogger {
            get {
                MethodBase caller = TypeLib.GetCaller();
                string name = caller.DeclaringType.FullName + "." + caller.Name;

                ILog logger = GetLogger(name);
                return logger;
            }
        }

        /// <summary>
        /// Gets a logger by a custom key value, whether it is a specific method,class,namespace,or assembly name.
        /// </summary>
        public static ILog GetLoggerByCustomKey(string key)
        {
            ILog logger;
            if (!string.IsNullOrWhiteSpace(key) && CheckLogger(key, out logger))
            {
                return logger;
            }
            return MyAppLogger;
        }

        public static ILog GetLogger(string name, log4net.Core.Level level) {
            // The level is set on the shared cached logger, so it affects every holder of that
            // name.
            ILog logger = GetLogger(name);
            ((Logger)logger.Logger).Level = level;

            return logger;
        }

        public static ILog GetLogger(string name) {
            // Double-checked lookup: the unlocked read returns cached loggers cheaply, and the
            // second read inside the lock keeps two threads from both attaching a new appender to
            // the same logger.
            ILog logger = (ILog)loggers[name];
            if (logger != null)
            {
                return logger;
            }

            lock (loggers) {
                logger = (ILog)loggers[name];
                if (logger != null)
                {
                    return logger;
                }
                logger = LogManager.GetLogger(name);
                bool useRootLoggerAppender = true;
                // A RollingFileAppender attached by the configuration suppresses the generated
                // file, and its folder becomes _logFolder for loggers created later.
                foreach (IAppender appender in ((Logger)logger.Logger).Appenders) {
                    if (appender is RollingFileAppender) {
                        useRootLoggerAppender = false;
                        _logFolder = Path.GetDirectoryName(((RollingFileAppender)appender).File) + Path.DirectorySeparatorChar;
                    }
                }
                // Additivity is turned off below, so events go only to this logger's own appenders
                // and not to the root's as well.
                if (useRootLoggerAppender)
                {
                    RollingFileAppender rollingLogAppender = CreateRollingFileAppender(name);
                    ((Logger)logger.Logger).AddAppender(rollingLogAppender);
                }
                ((Logger)logger.Logger).Additivity = false;
                // Add to loggers
                loggers[name] = logger;
                return logger;
            }
        }

        public static void LogMessage(ILog logger, String msg, Exception exception = null) {
            // Passing this class as the boundary type makes log4net report the caller of
            // LogMessage as the location. This skips the Is*Enabled checks the other helpers make.
            logger.Logger.Log(ThisType, Always, msg, exception);
        }

        public static void LogWarning(ILog logger, String msg) {
            if (logger.IsWarnEnabled) {
                logger.Warn(msg);
            }
        }

        public static void LogError(ILog logger, String msg) {
            if (logger.IsErrorEnabled) {
                logger.Error(msg);
            }
        }

        public static void LogError(ILog logger, String msg, Exception ex) {
            if (logger.IsErrorEnabled) {
                logger.Error(msg, ex);
            }
        }

        public static void LogFatal(ILog logger, String msg) {
            if (logger.IsFatalEnabled) {
                logger.Fatal(msg);
            }
        }

        public static void LogFatal(ILog logger, String msg, Exception ex) {
            if (logger.IsFatalEnabled) {
                logger.Fatal(msg, ex);
            }
        }

        public static void LogInfo(ILog logger, String msg) {
            if (logger.IsInfoEnabled) {
                logger.Info(msg);
            }
        }

        public static void LogException(ILog logger, String msg, Exception ex) {
            if (logger.IsErrorEnabled) {
                logger.Error(msg, ex);
            }
        }

        public static void LogException(String msg, Exception ex) {
            // The logger is looked up through MyLogger on every call rather than passed in.
            MyLogger.Error(msg, ex);
        }

        public static int AppenderCount(ILog logger) {
            return ((Logger)logger.Logger).Appenders.Count;
        }

        public static void Shutdown() {
            // Flushes and closes all appenders; loggers handed out earlier stop writing.
            LogManager.Shutdown();
        }

        public static string ApplicationName {
            get { return AppName ?? EnvironmentLib.ApplicationName(); }
            set { AppName = value; }
        }

        public static string LogFolder {
            get {
                string companynameshort = "Dralano";
                // Any failure reading the product string leaves the built-in short name in place.
                try {
                    companynameshort = ResourceLoader.GetProductString("CompanyNameShort");
                } catch (Exception) { }
                // Built once as LocalApplicationData\<short name>\PRM\<major.minor>\Logs with a
                // trailing separator, because CreateRollingFileAppender concatenates the file name
                // directly.
                if (string.IsNullOrEmpty(_logFolder))
                {
                    var appver = EnvironmentLib.ApplicationVersionMajorMinor();
                    _logFolder = Path.Combine(Environment.GetFolderPath(LogFolderBase), companynameshort, "PRM", appver, "Logs") + Path.DirectorySeparatorChar;
                }
                // Replace is case-sensitive, so only a lowercase system32 segment is swapped, and
                // only when that folder exists.
                string newFolder = _logFolder.Replace("system32","SysWOW64");
                if (Directory.Exists(newFolder)) {
                    return newFolder;
                }
                return _logFolder;
            }
            // A value set here replaces the default path; GetLogger overwrites it again when it
            // finds a configured RollingFileAppender.
            set { _logFolder = value; }
        }

        public static Environment.SpecialFolder LogFolderBase
        {
            get { return _logFolderBase; }
            set { _logFolderBase = value; }
        }

        /// <summary>
        /// The root level is also forced to Debug, so loggers without their own level log at Debug
        /// whatever level is passed in.
        /// </summary>
        public static void ChangeAppLogLevel(log4net.Core.Level level) {
            ((Logger)MyAppLogger.Logger).Level = level;
            ((Hierarchy)LogManager.GetRepository()).Root.Level = log4net.Core.Level.Debug;
        }

        public static RollingFileAppender CreateDefaultRollingFileAppender()
        {
            return CreateRollingFileAppender(ApplicationName);
        }

        public static RollingFileAppender CreateRollingFileAppender(string name)
        {
            // create new appendeer and configure it 
            RollingFileAppender rollingLogAppender = new RollingFileAppender();
            // The appender name is taken before the port suffix is added, so it stays the plain
            // logger name while the file name gets the suffix.
            rollingLogAppender.Name = name;
            if (!string.IsNullOrEmpty(ApplicationPort))
            {
                name = name + "-" + ApplicationPort;
            }
            // Size-based rolling keeps 10 backups of 1MB each. PreserveLogFileNameExtension keeps
            // .log at the end, so rolled files are named like Svc.1.log.
            rollingLogAppender.MaxSizeRollBackups = 10;
            rollingLogAppender.RollingStyle = RollingFileAppender.RollingMode.Size;
            rollingLogAppender.File = LogFolder + name + ".log";
            rollingLogAppender.PreserveLogFileNameExtension = true;
            rollingLogAppender.MaximumFileSize = "1MB";
            rollingLogAppender.Layout = new PatternLayout("%d{MM/dd HH:mm:ss} %p %m [%x][%t]%n");
            // BasicConfigurator also attaches this appender to the root logger. ActivateOptions
            // must come after the properties are set, because it opens the file with them.
            BasicConfigurator.Configure(rollingLogAppender);
            rollingLogAppender.ActivateOptions();

            return rollingLogAppender;
        }

        private static bool CheckLogger(string key, out ILog logger)
        {
            // Returns true only for names listed in customLoggerKeys and creates the logger on
            // first request; logger is null whenever false is returned.
            logger = null;
            if (customLoggerKeys.Contains(key))
            {
                logger = (ILog)loggers[key];
                if (logger == null)
                {
                    logger = GetLogger(key);
                }
                return true;
            }
            return false;
        }

        private static void ReadCustomLoggers(string file)
        {
            // The four settings are comma-separated lists merged into one key set without their
            // category, so a name matches at whichever step of MyLogger first produces it; "A.B,
            // A.C" adds "A.B" and "A.C".
            NameValueCollection values =DllConfigurationSettings.MyAppSettings(file, "customLogging");

            var keys = values["class"];
            if (keys != null)
            {
                var typeslist = keys.Split(',');
                foreach (var item in typeslist)
                {
                    customLoggerKeys.Add(item.Trim());
                }
            }
            keys = values["assembly"];
            if (keys != null)
            {
                var typeslist = keys.Split(',');
                foreach (var item in typeslist)
                {
                    customLoggerKeys.Add(item.Trim());
                }
            }
            keys = values["namespace"];
            if (keys != null)
            {
                var typeslist = keys.Split(',');
                foreach (var item in typeslist)
                {
                    customLoggerKeys.Add(item.Trim());
                }
            }
            keys = values["method"];
            if (keys != null)
            {
                var typeslist = keys.Split(',');
                foreach (var item in typeslist)
                {
                    customLoggerKeys.Add(item.Trim());
                }
            }
         }

        public static void Setup(string configFile)
        {
            try
            {
                // Returns quietly when the file is missing. Only NullReferenceException is caught
                // and traced; other configuration errors propagate. ConfigureAndWatch reloads the
                // config when the file changes.
                if (!EnvironmentLib.FileExists(configFile))
                {
                    return;
                }
                FileInfo fi = new FileInfo(configFile);
                XmlConfigurator.ConfigureAndWatch(fi);
                ReadCustomLoggers(configFile);
            }
            catch (NullReferenceException nullex)
            {
                Trace.WriteLine(string.Format("{0} Logging Setup exception: {1}", DateTime.Now, nullex.ToString()));
            }

        }

        static Logging()
        {
            try
            {
                // Registered before Setup so that the level name is known to the repository when
                // the XML config is parsed.
                LogManager.GetRepository().LevelMap.Add(Always);
                string configFile = EnvironmentLib.GetAppConfigFile();
                if (!EnvironmentLib.FileExists(configFile))
                {
                    configFile = Assembly.GetExecutingAssembly().CodeBase;
                    configFile = configFile.Replace("file:///", "");
                    configFile += ".config";
                }
                Setup(configFile);
            }
            catch (NullReferenceException nullex)
            {
                Trace.WriteLine(string.Format("{0} Logging init exception: {1}", DateTime.Now, nullex.ToString()));
            }
        }
    }
}
