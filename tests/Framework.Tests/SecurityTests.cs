using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using cyviRix.Framework.Context;
using cyviRix.Framework.Exceptions;
using cyviRix.Framework.Interfaces;
using cyviRix.Framework.Net;
using cyviRix.Framework.NeoWrapper;
using cyviRix.Framework.Security;
using cyviRix.Framework.Service;
using Framework.WCFExtensions;
using Xunit;

namespace Framework.Tests
{
    /// <summary>The security manager's session sweep, run by the tests instead of its 60 s timer.</summary>
    class SessionSweep : SecurityManager
    {
        public static void Run() => clearTimer_Elapsed(null, null);
    }

    [Collection("WcfServer")]
    public class SecurityTests : IDisposable
    {
        // the PRM database is on a SQL Server that isn't there
        const string ConnectionUri = "dbServer=127.0.0.1&dbName=PrmTest";
        static readonly DBContext Db = new DBContext("127.0.0.1", "PrmTest");
        static readonly string Session = ExceptionMarshallingMessageInspector.SessionId;

        readonly ServerRuntimeContext context = new ServerRuntimeContext { Server = "127.0.0.1" };
        readonly ServerRuntimeContextDelegate current;

        public SecurityTests(WcfServerFixture server)
        {
            // what the start does: the server's runtime context (for the test) and SecurityManager.Init (once); the fixture builds its composition root
            current = () => context;
            ServerRuntimeContext.RuntimeContextDelegate += current;
        }

        static SecurityTests()
        {
            SecurityManager.Init((string)null);
            // Mono's HttpUtility (the authenticators parse the connection URI with it) looks up its encoder in the
            // web configuration, which then replaces the process configuration unless an encoder is set
            System.Web.Util.HttpEncoder.Current = new System.Web.Util.HttpEncoder();
        }

        public void Dispose() => ServerRuntimeContext.RuntimeContextDelegate -= current;

        static bool Logon(UserCredentials.CredentialTypes type, ref UserCredentials cred)
        {
            cred.CredentialType = type;
            cred.Hostname = "j34";
            return SecurityManagerClient.Logon(WcfServerFixture.AppServer, ref cred);
        }

        // a call that VerifyAuthenticated guards: the background task service checks the caller when it is made
        static void Guarded() => WCFConnectionCache.Invoke((IServiceTaskManager s) => s.Dispose(Guid.NewGuid()), WcfServerFixture.Uri);

        static void EndSession()
        {
            SessionSweep.Run();     // an Offline session goes at the next sweep
            Assert.Null(SecurityManager.GetSessionState(Session));
        }

        [Fact]
        public void J34_logon_session_and_logoff_over_wcf()
        {
            // a session not refreshed for 300 minutes goes offline, then away
            SecurityManager.SessionSetData(Session, "Refresh", DateTime.Now.AddMinutes(-301));
            SessionSweep.Run();
            Assert.Equal("Offline", SecurityManager.GetSessionState(Session)["State"]);
            EndSession();

            Assert.Throws<NotAuthenticatedException>(() => Guarded());

            // database credentials reach DatabaseAuthenticator, which stops at SQL Server
            var cred = new UserCredentials { UserName = "j34", Password = "DA39A3EE5E6B4B0D3255BFEF95601890AFD80709", ConnectionURI = ConnectionUri };
            Exception ex = Assert.IsType<SqlException>(Record.Exception(() => Logon(UserCredentials.CredentialTypes.Database, ref cred)));
            Assert.Throws<NotAuthenticatedException>(() => Guarded());

            // smart card: the first logon hands out the challenge the session keeps
            cred = new UserCredentials { UserName = "cache1", ConnectionURI = "net.tcp://127.0.0.1/?" + ConnectionUri };
            Assert.False(Logon(UserCredentials.CredentialTypes.SCAuth, ref cred));
            byte[] challenge = cred.Challenge;
            Assert.Equal(challenge, (byte[])SecurityManager.GetSessionState(Session)["authenticationChallenge"]);

            // the answer is SHA1(token + challenge); the server reads the token from SQL Server
            cred.Challenge = new SHA1Managed().ComputeHash(Encoding.UTF8.GetBytes("token").Concat(challenge).ToArray());
            ex = Assert.IsType<Neo.Core.NeoException>(Record.Exception(() => Logon(UserCredentials.CredentialTypes.SCAuth, ref cred)));
            Assert.Contains("EXEC [GetAuthTokenForName] @name='cache1'", ex.Message);
            Assert.IsType<SqlException>(ex.GetBaseException());

            // Windows credentials go to the AD provider, which stops at the Windows boundary
            cred = new UserCredentials { UserName = "j34", Password = "pw", Domain = "localhost" };
            ex = Assert.IsType<System.IO.FileNotFoundException>(Record.Exception(() => Logon(UserCredentials.CredentialTypes.UserIdAndPassword, ref cred)));
            Assert.Contains("System.DirectoryServices.AccountManagement", ex.Message);
            Assert.Throws<NotAuthenticatedException>(() => Guarded());

            // the second step of the smart card replacement logs on: the session is known from then on
            cred = new UserCredentials { UserName = "j34", SID = "S-1-5-21-34" };
            Assert.True(Logon(UserCredentials.CredentialTypes.SACAForPersonPRMViaSID, ref cred));
            Assert.Equal("S-1-5-21-34", SecurityManager.GetSessionState(Session)["UserSID"]);
            Guarded();

            SecurityManagerClient.Logoff(WcfServerFixture.AppServer);
            Assert.Equal("Offline", SecurityManager.GetSessionState(Session)["State"]);
            EndSession();
            Assert.Throws<NotAuthenticatedException>(() => Guarded());

            // the directory search sends the server's DBContext and stops at SQL Server
            Assert.IsType<SqlException>(Record.Exception(() => SecurityManagerClient.cyviRixDirectorySearch(WcfServerFixture.AppServer, new UserDirectoryEntry())));
        }
        [Fact]
        public void J35_access_control_user_validation_and_audit()
        {
            // the access control of a user comes from the LoadAccessControl procedure on SQL Server
            Guid user = Guid.NewGuid();
            Exception ex = Assert.IsType<Neo.Core.NeoException>(Record.Exception(() => new LoadAccessControl().LoadAccessControlServer(Db, user, true, true)));
            Assert.Contains("LoadAccessControl(@UserPRMUid=" + user + ")", ex.Message);
            Assert.IsType<SqlException>(ex.GetBaseException());

            // a user is validated by the SID of the caller's session: there is none outside a service call
            Assert.Throws<NotAuthenticatedException>(() => new ValidateUserTask().Start(Db));

            // the start runs the audit queue as a background service task; the audit reaches Auditing, which stops at SQL Server,
            // and the queue goes on with the next item
            var tasks = new ServiceTaskManager();
            Guid id = tasks.StartServerAsyncTask(new ASyncNeoTasks(), new object[0], false, new cyviRix.Framework.Interfaces.IContext[] { Db }, Environment.MachineName);
            var log = new log4net.Appender.MemoryAppender();
            var appLogger = (log4net.Repository.Hierarchy.Logger)cyviRix.Framework.Util.Logging.MyAppLogger.Logger;
            appLogger.AddAppender(log);
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { tasks.GetStatus(id, out _, out string status, out _); return status == "Waiting for item in queue"; }, 10000));
                SecurityAudit.WriteAuditEntry(Db, user, "J35 audit", "j35");
                ASyncNeoTasks.AddItem(typeof(SecurityTests).FullName, nameof(QueuedAfterTheAudit));
                Assert.True(SpinWait.SpinUntil(() => queuedAfterTheAuditRan, 30000));
                Assert.False(tasks.IsComplete(id));
                Assert.Contains(log.GetEvents(), e => e.ExceptionObject?.GetBaseException() is SqlException sql && sql.StackTrace.Contains("cyviRix.Framework.Audit.Auditing.SecurityAudit"));
            }
            finally
            {
                appLogger.RemoveAppender(log);
                tasks.Dispose(id);
            }
        }

        static volatile bool queuedAfterTheAuditRan;
        public static void QueuedAfterTheAudit() => queuedAfterTheAuditRan = true;

        [Fact]
        public void Known_user_calls_nest_and_the_outer_one_frees_the_thread_slot_of_the_user()
        {
            LocalDataStoreSlot slot = Thread.GetNamedDataSlot("CurentUserUid");
            using (new KnownUserCall(KnownUser.SystemUser))
            {
                using (new KnownUserCall(KnownUser.ReadOnlyAnonymousUser))
                    Assert.Equal(KnownUser.ReadOnlyAnonymousUser, ServerRuntimeContext.CurrentUser);
                Assert.Equal(KnownUser.SystemUser, ServerRuntimeContext.CurrentUser);
            }
            Assert.Equal(Guid.Empty, ServerRuntimeContext.CurrentUser);
            Assert.NotSame(slot, Thread.GetNamedDataSlot("CurentUserUid"));
        }
    }
}
