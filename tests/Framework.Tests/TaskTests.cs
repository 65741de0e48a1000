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
using Framework.Activation;
using Framework.WCFExtensions;
using Xunit;

namespace Framework.Tests
{
    // A background task of the business objects: counts to its argument until cancelled.
    public class CountingTask : IServiceTask
    {
        public bool Cancel { get; set; }
        public int StatusPercentComplete { get; private set; }
        public string StatusMessage { get; private set; }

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
            return dbContext.Database + ":" + parameters[0];
        }
    }

    [Collection("WcfServer")]
    public class TaskTests : IDisposable
    {
        private readonly ClientRuntimeContext client = new ClientRuntimeContext(WcfServerFixture.AppServer);
        private readonly ClientRuntimeContextDelegate current;

        public TaskTests()
        {
            current = () => client;
            ClientRuntimeContext.RuntimeContextDelegate += current;
            LogOn("tasktester");
        }

        public void Dispose()
        {
            LogOn(null);
            ClientRuntimeContext.RuntimeContextDelegate -= current;
        }

        // What a logon leaves in the server's session of this client (logon itself needs SQL Server).
        private static void LogOn(string userName)
        {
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
            Assert.Throws<ActivationException>(() => SyncTaskManagerClient.StartSyncTask(server, "No.Such.SyncTask", "x"));
        }

        private static void WaitForCompletion(IClientRuntimeContext ctx, Guid id)
        {
            string message;
            int percent;
            Assert.True(SpinWait.SpinUntil(() => ServiceTaskManagerClient.IsComplete(ctx, id, out message, out percent), 10000));
        }

        // J38
        [Fact]
        public void BackgroundTaskRunsUntilCompleteOrCancelled()
        {
            // StartPollingTask sends its contexts as IContext, whose known types Mono's WCF drops on synchronous
            // operations: the task starts on the server's manager in process, and the client polls it over WCF.
            var manager = new ServiceTaskManager();
            var contexts = new IContext[] { client.Server.PrmDatabase, client };
            Guid id = manager.StartServerAsyncTask(typeof(CountingTask).AssemblyQualifiedName, new object[] { 5 }, false, contexts);
            WaitForCompletion(client, id);
            string message;
            int percent;
            Assert.True(ServiceTaskManagerClient.IsComplete(client, id, out message, out percent));
            Assert.Equal(100, percent);
            Assert.Equal("counted 5", message);
            Assert.Equal("counted to 5", ServiceTaskManagerClient.GetResult(client, id));
            ServiceTaskManagerClient.Dispose(client, id);

            // Tasks run on pool threads one after another, each renaming its thread.
            Guid running = manager.StartServerAsyncTaskType(typeof(CountingTask), new object[] { 100000 }, false, contexts);
            ServiceTaskManagerClient.Cancel(client, running);
            WaitForCompletion(client, running);
            Assert.Equal("cancelled", ServiceTaskManagerClient.GetResult(client, running));
            ServiceTaskManagerClient.Dispose(client, running);
        }

        [Fact]
        public void UnknownTaskIdHasNoResultAndCannotBeCancelled()
        {
            Guid unknown = Guid.NewGuid();
            Assert.Null(ServiceTaskManagerClient.GetResult(client, unknown));
            Assert.Throws<ObjectDisposedException>(() => ServiceTaskManagerClient.Cancel(client, unknown));
        }
    }
}
