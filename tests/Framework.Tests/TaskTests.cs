/*
 * Tests tasks run on the WcfServer fixture's server: sync tasks found by type name, where secured
 * ones need a logged-on session; polled background tasks with progress, cancel and result; service
 * tasks run inline on one thread; lock requests; and ClientLock renewal. Each test instance
 * installs its own ClientRuntimeContext through the static delegate and fakes a logon by writing
 * UserName into the server session. Dispose clears that user and removes the delegate.
 * CountingTask and SecuredEcho are loaded on the server by name.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using cyviRix.Framework.Context;
using cyviRix.Framework.Exceptions;
using cyviRix.Framework.Interfaces;
using cyviRix.Framework.Locking;
using cyviRix.Framework.Security;
using cyviRix.Framework.Service;
using cyviRix.Framework.Util;
using Framework.WCFExtensions;
using Xunit;

namespace Framework.Tests
{
    // A background task of the business objects: counts to its argument until cancelled.
    public class CountingTask : IServiceTask
    {
        /// <summary>
        /// Set from another thread by a cancel request; the loop reads it before each step.
        /// </summary>
        public bool Cancel { get; set; }
        public int StatusPercentComplete { get; private set; }
        public string StatusMessage { get; private set; }

        /// <summary>
        /// parameters[0] must be a boxed int. For n = 5 the percent goes 20, 40, …, 100, ending
        /// with "counted 5" and "counted to 5". For n = 0 the loop never runs, so the task returns
        /// "counted to 0" with percent 0 and no message. A cancel stops the loop and returns
        /// "cancelled".
        /// </summary>
        public object Start(object[] parameters, IContext[] contexts)
        {
            int n = (int)parameters[0];
            for (int i = 1; i <= n && !Cancel; i++)
            {
                Thread.Sleep(10);
                StatusPercentComplete = 100 * i / n;
                StatusMessage = "counted " + i;
            }
            return Cancel ? "cancelled" : "counted to " + n;
        }
    }

    // A secured sync task of the business objects.
    public class SecuredEcho : SecuredSyncTask
    {
        public override object Start(IDBContext dbContext, params object[] parameters)
        {
            // Needs at least one parameter; the server's context has Database "PRM", so "hello"
            // comes back as "PRM:hello".
            return dbContext.Database + ":" + parameters[0];
        }

        /// <summary>
        /// Called by name through StartSync and StartAsync rather than through Start.
        /// </summary>
        public string Echo(IDBContext dbContext, string text) => dbContext.Database + ":" + text;

        /// <summary>
        /// Builds a context with one DtPatient and no data store; GetDataFromServer returns it as a
        /// PrmDataSetSerializer whose DtPatient table holds the row.
        /// </summary>
        public Neo.Core.ObjectContext Patients(IDBContext dbContext, string lastName)
        {
            var context = new Neo.Core.ObjectContext((Neo.Core.IDataStore)null);
            context.CreateObject(typeof(DtPatient), new object[] { Guid.NewGuid() }).SetProperty("LastName", lastName);
            return context;
        }
    }

    [Collection("WcfServer")]
    public class TaskTests : IDisposable
    {
        private readonly ClientRuntimeContext client = new ClientRuntimeContext(WcfServerFixture.AppServer);
        private readonly ClientRuntimeContextDelegate current;

        /// <summary>
        /// Logs on in the constructor so every test starts with a known user in the session.
        /// </summary>
        public TaskTests()
        {
            current = () => client;
            ClientRuntimeContext.RuntimeContextDelegate += current;
            LogOn("tasktester");
        }

        public void Dispose()
        {
            // Clears the session user before removing the delegate that this instance added.
            LogOn(null);
            ClientRuntimeContext.RuntimeContextDelegate -= current;
        }

        // What a logon leaves in the server's session of this client (logon itself needs SQL Server).
        private static void LogOn(string userName)
        {
            // Writes directly into the in-process server's session for the shared session id; null
            // removes the user, which makes secured tasks throw NotAuthenticatedException.
            SecurityManager.SessionSetData(ExceptionMarshallingMessageInspector.SessionId, "UserName", userName);
        }

        // J37
        [Fact]
        public void SyncTasksRunOnTheServerByTypeName()
        {
            PRMServerContext server = WcfServerFixture.AppServer;
            Assert.Equal("PRM:hello", SyncTaskManagerClient.StartSyncTask(server, typeof(SecuredEcho), "hello"));
            LogOn(null);
            Assert.Throws<NotAuthenticatedException>(() => SyncTaskManagerClient.StartSyncTask(server, typeof(SecuredEcho), "hello"));
            // An unsecured task runs without a logged-on session.
            Assert.Equal("Framework", SyncTaskManagerClient.StartSyncTask(server, typeof(VersionCheck).FullName, "Framework"));
            string local, remote;
            int seconds;
            Assert.True(VersionCheck.CompareVersion("Framework", server, out local, out remote, out seconds));
            // An unknown type name fails on the server with ActivationException instead of
            // returning null.
            Assert.Throws<ActivationException>(() => SyncTaskManagerClient.StartSyncTask(server, "No.Such.SyncTask", "x"));
            // The forms that send the server's context, their Task form and a DataSet that comes back.
            LogOn("tasktester");
            Assert.Equal("PRM:sync", SyncTaskManagerClient.StartSync(server, typeof(SecuredEcho), "Echo", "sync"));
            // StartAsync returns a Task; Result blocks until the server's answer arrives.
            Assert.Equal("PRM:task", SyncTaskManagerClient.StartAsync(server, typeof(SecuredEcho), "Echo", "task").Result);
            var rows = ((cyviRix.Framework.NeoWrapper.PrmDataSetSerializer)SyncTaskManagerClient.GetDataFromServer(server, typeof(SecuredEcho), "Patients", "Ann")).LoadIntoNewDataSet();
            Assert.Equal("Ann", rows.Tables["DtPatient"].Rows[0]["LastName"]);
        }

        /// <summary>
        /// Polls every 20 ms for up to 30 s; on timeout SpinUntil returns false and the Assert
        /// fails.
        /// </summary>
        private static void WaitForCompletion(IClientRuntimeContext ctx, Guid id)
        {
            string message;
            int percent;
            // The client polls now and again, as a progress display would.
            Assert.True(SpinWait.SpinUntil(() => { Thread.Sleep(20); return ServiceTaskManagerClient.IsComplete(ctx, id, out message, out percent); }, 30000));
        }

        // J38
        [Fact]
        public void BackgroundTaskRunsUntilCompleteOrCancelled()
        {
            // Five steps of 10 ms each: done in about 50 ms, then polled until complete.
            Guid id = ServiceTaskManagerClient.StartPollingTask(client, typeof(CountingTask).AssemblyQualifiedName, 5);
            WaitForCompletion(client, id);
            string message;
            int percent;
            Assert.True(ServiceTaskManagerClient.IsComplete(client, id, out message, out percent));
            Assert.Equal(100, percent);
            Assert.Equal("counted 5", message);
            Assert.Equal("counted to 5", ServiceTaskManagerClient.GetResult(client, id));
            ServiceTaskManagerClient.Dispose(client, id);

            // Tasks run on pool threads one after another, each renaming its thread.
            Guid running = ServiceTaskManagerClient.StartPollingTask(client, typeof(CountingTask).AssemblyQualifiedName, 100000);
            // Cancels right away: uncancelled, 100000 steps of 10 ms would take far longer than
            // the 30 s wait, and a cancel that lands before the first step still returns
            // "cancelled".
            ServiceTaskManagerClient.Cancel(client, running);
            WaitForCompletion(client, running);
            Assert.Equal("cancelled", ServiceTaskManagerClient.GetResult(client, running));
            ServiceTaskManagerClient.Dispose(client, running);

            // Started by its Type, as by its name.
            Guid byType = ServiceTaskManagerClient.StartPollingTask(client, typeof(CountingTask), 2);
            WaitForCompletion(client, byType);
            Assert.Equal("counted to 2", ServiceTaskManagerClient.GetResult(client, byType));
        }

        private class InlineTaskManager : ServiceTaskManager
        {
            /// <summary>
            /// Exposes the protected StartServiceTask so a task runs on the caller's thread instead
            /// of being queued.
            /// </summary>
            public void RunHere(AsyncTask task) { StartServiceTask(task); }
        }

        [Fact]
        public void ServiceTasksRunOneAfterAnotherOnTheSameNamedThread()
        {
            var manager = new InlineTaskManager();
            var tasks = new[] { new AsyncTask(new CountingTask(), new object[] { 1 }, null), new AsyncTask(new CountingTask(), new object[] { 1 }, null) };
            Exception thrown = null;
            // The worker thread is named as a pool thread. An exception on it would not reach
            // xUnit, so it is caught into "thrown" and checked after Join.
            var worker = new Thread(() => { try { foreach (var t in tasks) manager.RunHere(t); } catch (Exception e) { thrown = e; } }) { Name = "Thread Pool Worker" };
            worker.Start();
            worker.Join();
            Assert.Null(thrown);
            Assert.All(tasks, t => Assert.Equal("counted to 1", t.ResultObject));
        }

        [Fact]
        public void UnknownTaskIdHasNoResultAndCannotBeCancelled()
        {
            Guid unknown = Guid.NewGuid();
            // An unknown id yields no result, but Cancel throws ObjectDisposedException.
            Assert.Null(ServiceTaskManagerClient.GetResult(client, unknown));
            Assert.Throws<ObjectDisposedException>(() => ServiceTaskManagerClient.Cancel(client, unknown));
        }

        // J36
        [Fact]
        public void LockRequestReachesTheLockManagerAndStopsAtSqlServer()
        {
            // The client asks the server's lock manager over WCF; no SQL Server answers its stored procedure.
            Guid oid = Guid.NewGuid(), user = Guid.NewGuid();
            ILockInfo info;
            // Without SQL Server the request comes back as no lock. Info still carries the
            // requested oid and user, with an empty instance and ValidLock false.
            Assert.Null(LockManagerClient.GetLock(new PRMServerPairContext(WcfServerFixture.AppServer), oid, user, Guid.NewGuid(), new LockType("Test"), out info, null));
            Assert.False(info.ValidLock);
            Assert.Equal(oid, info.OidToLock);
            Assert.Equal(user, info.LockBy);
            Assert.Equal(Guid.Empty, info.LockInstance);
            Assert.IsType<LockInfo>(info); // the type a save's "VerifyLock" property holds
            // whether another holds it is not known without SQL Server: that is an error, not "free"
            Assert.IsType<System.Data.SqlClient.SqlException>(Record.Exception(() => LockManagerClient.IsLocked(new PRMServerPairContext(WcfServerFixture.AppServer), oid, out info)).GetBaseException());
        }

        // Stands for the lock manager's stored procedure, which needs SQL Server: grants every lock.
        private class GrantingLockManager : ILockManager
        {
            /// <summary>
            /// Records each Lock (by database) and Unlock (by lock instance) in call order; the
            /// members that throw make any other call fail the test.
            /// </summary>
            public readonly List<string> Calls = new List<string>();
            public ILockInfo IsLocked(ILockInfo lockInfo, IDBContext dbContext) { throw new NotSupportedException(); }
            public ILockInfo Lock(ILockInfo lockInfo, IDBContext dbContext)
            {
                Calls.Add("lock " + dbContext.Database);
                // Echoes the requested identifiers as a valid lock, standing in for a grant from
                // SQL Server.
                return new LockInfo(lockInfo.OidToLock, lockInfo.LockBy, lockInfo.LockInstance, "host", lockInfo.LockType, DateTime.Now, true);
            }
            public bool Unlock(ILockInfo lockInfo, IDBContext dbContext) { Calls.Add("unlock " + lockInfo.LockInstance); return true; }
            public bool DeleteLock(ILockInfo lockInfo, IDBContext dbContext) { throw new NotSupportedException(); }
            public bool CreateResolvedLock(ILockInfo lockInfo, IDBContext dbContext) { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Reads private ClientLock fields by name, so renaming those fields breaks these tests.
        /// </summary>
        private static FieldInfo ClientLockField(string name)
        {
            return typeof(ClientLock).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
        }

        private static void TimerElapses(ClientLock clientLock)
        {
            // Calls the private timer handler directly, so a renewal is tested without waiting for
            // the 45 s interval.
            typeof(ClientLock).GetMethod("RenewLockTimer_Elapsed", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(clientLock, new object[] { null, null });
        }

        [Fact]
        public void ClientLockRenewsOnItsTimerAndUnlocksWhenItsOwnerIsGone()
        {
            var manager = new GrantingLockManager();
            var owner = new Control();
            // Creates the control's handle, so the owner counts as alive until it is disposed.
            owner.CreateControl();
            var clientLock = new ClientLock(new PRMServerPairContext(WcfServerFixture.AppServer), owner);
            // Swaps in the granting fake so Lock and renewal never reach SQL Server.
            ClientLockField("_client").SetValue(clientLock, manager);
            Guid instance = Guid.NewGuid();
            Assert.True(clientLock.Lock(Guid.NewGuid(), Guid.NewGuid(), instance, new LockType("Test")).ValidLock);
            var timer = (System.Timers.Timer)ClientLockField("RenewLockTimer").GetValue(clientLock);
            Assert.True(timer.Enabled);
            Assert.Equal(45000, timer.Interval);

            // One elapse renews the lock, so the fake sees a second "lock PRM".
            TimerElapses(clientLock);
            Assert.Equal(new[] { "lock PRM", "lock PRM" }, manager.Calls);
            Assert.True(clientLock.LockInfo.ValidLock);

            // With the owner disposed, the next elapse unlocks by instance and sets both LockInfo
            // and the timer to null.
            owner.Dispose();
            TimerElapses(clientLock);
            Assert.Equal(new[] { "lock PRM", "lock PRM", "unlock " + instance }, manager.Calls);
            Assert.Null(clientLock.LockInfo);
            Assert.Null(ClientLockField("RenewLockTimer").GetValue(clientLock));
        }
    }
}
