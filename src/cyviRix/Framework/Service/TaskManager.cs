/*
 * Keeps a process-wide registry of running tasks keyed by ID and serves it over WCF. The static
 * Begin and End methods add and remove entries, and TaskManagerUsing pairs them around a block of
 * work. GetRunningTasks and GetAppServerStatistics call another server's ITaskManager through
 * WCFConnectionCache. That server answers with the *Server methods, which read its own registry
 * and process.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Threading;
using System.ServiceModel;

using log4net;

using cyviRix.Framework.Context;
using cyviRix.Framework.Interfaces;
using cyviRix.Framework.Util;
using cyviRix.Framework.Net;

namespace cyviRix.Framework.Service {
    /// <summary>
    /// With one instance per session and multiple concurrency, calls can overlap, so the shared
    /// static registry is locked on every access.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple, AddressFilterMode = AddressFilterMode.Any)]
    public class TaskManager : ITaskManager {
        protected static ILog logger = Logging.MyLogger;


        /// <summary>
        /// The registry is static and so shared by every service instance in the process.
        /// </summary>
        protected static Dictionary<Guid, TaskBase> runningTasks = new Dictionary<Guid, TaskBase>();

        public TaskManager(){
        }

        /// <summary>
        /// This returns a snapshot built under the lock, so callers can iterate without holding it.
        /// The task objects themselves are shared.
        /// </summary>
        public static List<TaskBase> RunningTasks {
            get {
                List<TaskBase> runningTaskList = new List<TaskBase>();
                lock (runningTasks) {
                    foreach (TaskBase taskBase in runningTasks.Values)
                        runningTaskList.Add(taskBase);
                }
                return runningTaskList;
            }
        }

        public static List<AsyncTask> RunningAsyncTasks {
            get {
                List<AsyncTask> runningTaskList = new List<AsyncTask>();
                lock (runningTasks) {
                    foreach (TaskBase taskBase in runningTasks.Values)
                        if (taskBase is AsyncTask) runningTaskList.Add((AsyncTask)taskBase);
                }
                return runningTaskList;
            }
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException if the ID is already registered.
        /// </summary>
        protected static void AddTask(TaskBase taskBase) {
            lock (runningTasks) {
                runningTasks.Add(taskBase.ID, taskBase);
            }
        }

        /// <summary>
        /// Removing an ID that is not registered does nothing.
        /// </summary>
        protected static void RemoveTask(Guid id) {
            lock (runningTasks) {
                runningTasks.Remove(id);
            }
        }

        protected static void RemoveTask(TaskBase taskBase) {
            RemoveTask(taskBase.ID);
        }

        /// <summary>
        /// Turns the enum into display text. Unknown and any value not listed give "Unknown".
        /// </summary>
        public string ThreadWaitReasonToString(ThreadWaitReason reason) {
            switch (reason) {
                case ThreadWaitReason.EventPairHigh: return "EventPairHigh";
                case ThreadWaitReason.EventPairLow: return "EventPairLow";
                case ThreadWaitReason.ExecutionDelay: return "Execution Delay";
                case ThreadWaitReason.Executive: return "Executive";
                case ThreadWaitReason.FreePage: return "FreePage";
                case ThreadWaitReason.LpcReceive: return "LPC Recieve";
                case ThreadWaitReason.LpcReply: return "LPC Reply";
                case ThreadWaitReason.PageIn: return "Page In";
                case ThreadWaitReason.PageOut: return "Page Out";
                case ThreadWaitReason.Suspended: return "Suspended";
                case ThreadWaitReason.SystemAllocation: return "System Allocation";
                case ThreadWaitReason.UserRequest: return "User Request";
                case ThreadWaitReason.VirtualMemory: return "Virtual Memory";
                case ThreadWaitReason.Unknown:
                default:
                    return "Unknown";
            }
        }

        /// <summary>
        /// The returned ID is the key the caller later passes to EndTask.
        /// </summary>
        public static Guid BeginTask(Type type, IDBContext dbContext, string machineName, object data) {
            TaskBase taskBase = new TaskBase(type, dbContext, machineName, data);
            AddTask(taskBase);

            return taskBase.ID;
        }

        public static Guid BeginTask(Type type, IDBContext dbContext, string machineName) {
            TaskBase taskBase = new TaskBase(type, dbContext, machineName, null);
            AddTask(taskBase);

            return taskBase.ID;
        }

        /// <summary>
        /// The machine name defaults to the local machine.
        /// </summary>
        public static Guid BeginTask(Type type, DBContext dbContext) {
            return BeginTask(type, dbContext, Environment.MachineName);
        }

        /// <summary>
        /// A task whose ID is already registered makes this throw; BeginTaskWithCheck avoids that.
        /// </summary>
        public static Guid BeginTask(TaskBase taskBase) {
            AddTask(taskBase);
            return taskBase.ID;
        }

        /// <summary>
        /// The check and the add happen under one lock, so two callers racing with the same ID
        /// cannot both succeed. The second gets false instead of an exception.
        /// </summary>
        public static bool BeginTaskWithCheck(AsyncTask asyncTask) {
            bool added = false;
            lock (runningTasks) {
                if (false == runningTasks.ContainsKey(asyncTask.ID)) {
                    runningTasks.Add(asyncTask.ID, asyncTask);
                    added = true;
                }
            }
            return added;
        }

        /// <summary>
        /// Guid.Empty is ignored, so an unregistered or cleared ID is harmless.
        /// </summary>
        public static void EndTask(Guid id) {
            if (id != Guid.Empty)
                RemoveTask(id);
        }

        public static bool TasksExists(Guid uid) {
            lock (runningTasks) {
                return runningTasks.ContainsKey(uid);
            }
        }

        public static TaskBase GetTask(Guid uid) {
            lock (runningTasks) {
                TaskBase result;
                if (runningTasks.TryGetValue(uid, out result)) {
                    return result;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns an AsyncTask of the same type, compared by full type name, whose context names
        /// the same database and server. A null context matches only a task whose context is also
        /// null. If several tasks match, dictionary enumeration decides which one is returned.
        /// </summary>
        public static AsyncTask GetAsyncTask(Type type, IDBContext context) {
            lock (runningTasks) {
                foreach (TaskBase task in runningTasks.Values) {
                    if (task is AsyncTask) {
                        AsyncTask asyncTask = (AsyncTask)task;
                        if (asyncTask.TypeName == type.ToString()) {
                            if (context == null && asyncTask.DBContext == null)
                                return asyncTask;
                            else {
                                if (context != null && asyncTask.DBContext != null) {
                                    if (context.Database == asyncTask.DBContext.Database && context.Server == asyncTask.DBContext.Server) {
                                        return asyncTask;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// Runs on the remote server named by servers.Server and returns that server's table, not
        /// this process's.
        /// </summary>
        public static DataTable GetRunningTasks(IPRMServerPairContext servers, bool async) {
            return WCFConnectionCache.Invoke((ITaskManager service) =>
            {
                return service.GetRunningTasksServer(async);
            }, servers.Server.GetURI, null, null, null, true);
        }

        public static AppServerStatistics GetAppServerStatistics(IPRMServerPairContext servers) {
            return WCFConnectionCache.Invoke((ITaskManager service) =>
            {
                return service.GetAppServerStatisticsServer();
            }, servers.Server.GetURI, null, null, null, true);
        }



        #region ITaskManager Members

        /// <summary>
        /// The columns come from the chosen task type's static AddDebugColumns, and each task fills
        /// its own row. The flag selects exactly one side: true lists only AsyncTask entries, and
        /// false lists every other task.
        /// </summary>
        public DataTable GetRunningTasksServer(bool async) {
            DataTable runningTaskTable = new DataTable("RunningTasks");
            //Generate columns Debug Columns
            VirtualStaticMethodCall.Invoke(async ? typeof(AsyncTask) : typeof(SyncTask), "AddDebugColumns", runningTaskTable);

            lock (runningTasks) {
                foreach (TaskBase taskBase in runningTasks.Values) {
                    if (async && (taskBase is AsyncTask) == false) continue;
                    if (async == false && (taskBase is AsyncTask)) continue;

                    DataRow row = runningTaskTable.NewRow();
                    taskBase.AddDebugData(row);
                    runningTaskTable.Rows.Add(row);
                }
            }

            return runningTaskTable;
        }

        /// <summary>
        /// Collects thread-pool limits and process memory into string properties, then lists every
        /// process thread with its state.
        /// </summary>
        public AppServerStatistics GetAppServerStatisticsServer() {
            using (Process myProcess = Process.GetCurrentProcess()) {
                AppServerStatistics statistics = new AppServerStatistics();
                Hashtable properties = new Hashtable();
                int avW, avC;
                System.Threading.ThreadPool.GetAvailableThreads(out avW, out avC);
                properties.Add("AvailableWorkerThreads", avW.ToString());
                properties.Add("AvailableCompletionPortThreads", avC.ToString());
                int maxW, maxC;
                System.Threading.ThreadPool.GetMaxThreads(out maxW, out maxC);
                properties.Add("MaxWorkerThreads", maxW.ToString());
                properties.Add("MaxCompletionPortThreads", maxC.ToString());
                // The format adds group separators, so 1234567 becomes "1,234,567".
                properties.Add("Private Memory Size", myProcess.PrivateMemorySize64.ToString("###,###,##0"));
                properties.Add("Virtual Memory Size", myProcess.VirtualMemorySize64.ToString("###,###,##0"));
                // The affinity is reported as the integer bitmask of allowed processors.
                properties.Add("ProcessAffinity", myProcess.ProcessorAffinity.ToInt64().ToString());

                // The hashtable is passed by ref so that activation code can add its own entries.
                global::Framework.Activation.ServiceActivation.GetServerDataStats(ref properties);

                statistics.PropertyValues = properties;

                DataTable table = new DataTable("ThreadTable");
                table.Columns.Add("ID", typeof(string));
                table.Columns.Add("ThreadState", typeof(string));
                table.Columns.Add("WaitReason", typeof(string));
                ProcessThreadCollection myProcessThreadCollection = myProcess.Threads;
                foreach (ProcessThread myProcessThread in myProcessThreadCollection) {
                    if (myProcessThread == null) continue; // Mono lists threads it can't read as null
                    DataRow row = table.NewRow();
                    row["ID"] = myProcessThread.Id;
                    row["ThreadState"] = myProcessThread.ThreadState.ToString();
                    // ProcessThread.WaitReason throws unless the thread is in the Wait state, so
                    // other rows leave WaitReason empty.
                    if (myProcessThread.ThreadState == System.Diagnostics.ThreadState.Wait)
                        row["WaitReason"] = ThreadWaitReasonToString(myProcessThread.WaitReason);

                    table.Rows.Add(row);
                }
                statistics.ThreadTable = table;

                return statistics;
            }
        }

        public string PingMe() {
            return EnvironmentLib.ApplicationNameWithVersion() + " - " + Environment.UserName + " @ " + Environment.MachineName;
        }
        #endregion
    }


    /// <summary>
    /// Registers a task for the lifetime of a using block and unregisters it on Dispose. It can
    /// also check that the caller is authenticated, and it measures elapsed time.
    /// </summary>
    public class TaskManagerUsing : IDisposable {
        protected TaskBase taskBase;
        protected int start;
        public TaskManagerUsing(TaskBase taskBase, bool verifySecurity = true) {
            // Environment.TickCount wraps, but unchecked int subtraction in Duration still gives
            // the right elapsed milliseconds for intervals under about 24.9 days.
            start = Environment.TickCount;
            this.taskBase = taskBase;
            TaskManager.BeginTask(taskBase);
            try {
                if (verifySecurity) {
                    Framework.Security.SecurityManager.VerifyAuthenticated();
                }
            } catch (Exception) {
                // A constructor that throws never reaches Dispose in a using statement, so the
                // task is removed here before the exception is rethrown.
                TaskManager.EndTask(taskBase.ID);
                throw;
            }
        }

        public int Duration {
            get {
                return Environment.TickCount - start;
            }
        }

        #region IDisposable Members

        public void Dispose() {
            // The guard skips a task whose ID was cleared to Guid.Empty.
            if (taskBase.ID != Guid.Empty)
                TaskManager.EndTask(taskBase.ID);
        }
        #endregion
    }
}
