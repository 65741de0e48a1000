/*
 * Gives application-server jobs access to services from a dependency container, and formats byte
 * counts and millisecond durations as short strings. The container is found by reflection: the
 * static PrmAppServerCompositionRoot property of the cyviRix.PrmAppServer.PRMServer type supplies
 * a root, and that root's ICompositionRootFactory builds a job root for a given database context.
 */
using System;
using log4net;
using log4net.Config;
using cyviRix.Framework.Interfaces;

namespace cyviRix.Framework.Util
{
    public class AppServerCompositionRoot : IDisposable
    {
        /// <summary>
        /// Null until Initialize runs, so GetService called before Initialize fails, and Dispose
        /// then does nothing.
        /// </summary>
        protected ICompositionRoot CompositionRoot  { get; private set; }

        public void Initialize(IDBContext dbContext)
        {
            CompositionRoot = CreateContainerForAppServer(dbContext);
        }

        private static ICompositionRoot CreateContainerForAppServer(IDBContext dbContext)
        {
                       
            // The factory comes from the server's own root and then builds a separate root for
            // jobs on the given context.
            var factory = CircularDependencyCompositionRootFactory.GetCompositionRootFactory();

            var compositionRoot = factory.CreateJobCompositionRoot(dbContext);
            
            return compositionRoot;
        }
        public T GetService<T>() where T : class
        {
            return CompositionRoot.GetInstance<T>();
        }
        public object GetService(Type type)
        {
            return CompositionRoot.GetInstance(type);
        }
        public void Dispose()
        {
            CompositionRoot?.Dispose();
        }
    }

    public static class BaseTypeExtensionMethods
    {
        /// <summary>
        /// Get string value(in KB, MB, GB) from value in Byte
        /// </summary>
        /// <returns>string</returns>
        public static string ToSizeString(this long bytes)
        {
            // Each unit is chosen when the value is below the next power of 1024, with two
            // decimals for everything above bytes: 1023 gives 1023B and 1536 gives 1.50KB.
            if(bytes < 1024){
                return string.Format("{0}B", bytes);
            }
            if(bytes < 1024*1024){
                return string.Format("{0:0.00}KB", (double)bytes/1024);
            }
            if (bytes < 1024 * 1024 * 1024)
            {
                return string.Format("{0:0.00}MB", (double)bytes / 1024 / 1024);
            }
            // The double literal keeps 1024 to the fourth power from overflowing int, since that
            // value exceeds Int32.MaxValue.
            if (bytes < 1024.0 * 1024 * 1024 * 1024)
            {
                return string.Format("{0:0.00}GB", (double)bytes / 1024 / 1024 / 1024);
            }
            return string.Format("{0:0.00}TB", (double)bytes / 1024 / 1024 / 1024 / 1024);
        }

        /// <summary>
        /// Get string value(in s) from value in ms
        /// </summary>
        /// <returns>string</returns>
        public static string ToTimeString(this long ms)
        {
            // Under a second prints whole milliseconds, and under a minute prints seconds with two
            // decimals, so 1500 gives 1.50s.
            if (ms < 1000)
            {
                return string.Format("{0}ms", ms);
            }
            if (ms < 60*1000)
            {
                return string.Format("{0:0.00}s", (double)ms / 1000);
            }
            if (ms < 3600 * 1000)
            {
                var t = TimeSpan.FromMilliseconds(ms);
                // The .000 format prints the millisecond fraction without a leading zero, so 90500
                // ms gives 1:30.500m.
                return string.Format("{0}:{1:D2}{2:.000}m", t.Minutes, t.Seconds, (double)t.Milliseconds / 1000);
            }
            if (ms < 24* 3600 * 1000)
            {
                var t = TimeSpan.FromMilliseconds(ms);
                // 3723004 ms gives 1:02:03.004; from 24 hours on, the days are put in front, so
                // 90000000 ms gives 1 days 1:00:00.000.
                return string.Format("{0}:{1:D2}:{2:D2}{3:.000}", t.Hours, t.Minutes, t.Seconds, (double)t.Milliseconds / 1000);
            }
            var t2 = TimeSpan.FromMilliseconds(ms);
            return string.Format("{0} days {1}:{2:D2}:{3:D2}{4:.000}", t2.Days, t2.Hours, t2.Minutes, t2.Seconds, (double)t2.Milliseconds / 1000);
        }
    }

    static class CircularDependencyCompositionRootFactory
    {
        internal static ICompositionRootFactory GetCompositionRootFactory()
        {
            var prmServerCompositionRoot = GetCompositionRoot();
            var compositionRootFactory = prmServerCompositionRoot.GetInstance<ICompositionRootFactory>();
            return compositionRootFactory;
        }

        internal static ICompositionRoot GetCompositionRoot()
        {
            // The PRMServer type is resolved by name at run time, and its static public property
            // is read through reflection and cast to ICompositionRoot.
            var prmServerType = global::Framework.Activation.TypeResolver.GetTypeWithPartialName("cyviRix.PrmAppServer.PRMServer", true);
            var prop = prmServerType.GetProperty("PrmAppServerCompositionRoot", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);
            var value = prop.GetValue(null);
            return (ICompositionRoot)value;
        }
    }
}
