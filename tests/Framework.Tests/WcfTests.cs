/*
 * Hosts the WCF services in-process through ServiceActivation and calls them through
 * WCFConnectionCache to check container-built services, STA operations, server exceptions, message
 * compression and the server's stop and restart. One fixture starts the server once for the
 * "WcfServer" collection; tests that change the compression switch or stop the server restore that
 * state in finally. The proxy test joins the same collection, so it never runs alongside a test
 * that has its own runtime context attached.
 */
using System;
using System.Configuration;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using cyviRix.Framework;
using cyviRix.Framework.Context;
using cyviRix.Framework.CustomAttributes;
using cyviRix.Framework.Exceptions;
using cyviRix.Framework.Interfaces;
using cyviRix.Framework.Net;
using cyviRix.Framework.Service;
using cyviRix.PrmAppServer;
using Framework.Activation;
using Framework.WCFExtensions;
using Xunit;

// The tests share process-wide state (ServerRuntimeContext.CurrentRuntimeContext, CustomMessageHandler's
// switch, the hosted services): they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Framework.Tests
{
    // A service of the product's business-object assembly: ServiceActivation loads "FrameworkBO" by
    // name, and the fixture lets this test assembly answer for it.
    [ServiceContract]
    public interface IWcfTestService
    {
        /// <summary>
        /// Returns the text of the IGreeting that the container put into the service.
        /// </summary>
        [OperationContract] string Greet();
        /// <summary>
        /// Reports the apartment state of the thread running the call, which the test expects to be
        /// STA.
        /// </summary>
        [OperationContract, STAOperationBehavior] string Apartment();
        /// <summary>
        /// Always throws NotAuthenticatedException with the given message, for testing how server
        /// exceptions reach the client.
        /// </summary>
        [OperationContract] void Fail(string message);
        /// <summary>
        /// True when the request arrived with a "GZip" header in the empty namespace.
        /// </summary>
        [OperationContract] bool RequestWasCompressed(string payload);
    }

    public interface IGreeting { string Text { get; } }
    public class Greeting : IGreeting { public string Text { get { return "from the container"; } } }

    [DependencyInjectionWcfService]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, AddressFilterMode = AddressFilterMode.Any)]
    public class WcfTestService : IWcfTestService
    {
        private readonly IGreeting greeting;
        /// <summary>
        /// The only constructor needs an IGreeting, so the service can be built only by the
        /// container, not by a default constructor.
        /// </summary>
        public WcfTestService(IGreeting greeting) { this.greeting = greeting; }
        public string Greet() { return greeting.Text; }
        public string Apartment() { return Thread.CurrentThread.GetApartmentState().ToString(); }
        public void Fail(string message) { throw new NotAuthenticatedException(message); }
        public bool RequestWasCompressed(string payload)
        {
            return OperationContext.Current.IncomingMessageHeaders.FindHeader("GZip", "") >= 0;
        }
    }

    public class WcfServerFixture : IDisposable
    {
        /// <summary>
        /// The port comes from the "WcfTestPort" app setting; int.Parse throws if that setting is
        /// missing or not a number.
        /// </summary>
        public static readonly PRMServerContext AppServer =
            new PRMServerContext("127.0.0.1", int.Parse(ConfigurationManager.AppSettings["WcfTestPort"]), "127.0.0.1", "PRM", false);
        public static readonly string Uri = AppServer.GetURI;

        public WcfServerFixture()
        {
            // Any load request for a name starting with "FrameworkBO" is answered with this test
            // assembly, so the test service is found where the business-object assembly is
            // expected.
            AppDomain.CurrentDomain.AssemblyResolve += (s, e) => e.Name.StartsWith("FrameworkBO") ? typeof(WcfTestService).Assembly : null;
            Start();
        }

        public void Start()
        {
            // The context delegate stays attached only while StartServer runs, and the finally
            // removes it even if start-up throws.
            var context = new ServerRuntimeContext { Server = AppServer.Server, Port = AppServer.Port };
            ServerRuntimeContextDelegate current = () => context;
            ServerRuntimeContext.RuntimeContextDelegate += current;
            try
            {
                // the composition root as PRMServer.Start builds it, with what the test service adds
                var root = new CompositionRoot(new StructureMap.Container(c =>
                {
                    c.AddRegistry<FrameworkRegistry>();
                    c.For<IAppServerAuditor>().Use<AppServerAuditor>();
                    c.For<IGreeting>().Use<Greeting>();
                }));
                // The composition root is set on PRMServer by reflection through its property
                // before the server starts.
                typeof(PRMServer).GetProperty(nameof(PRMServer.PrmAppServerCompositionRoot)).SetValue(null, root);
                ServiceActivation.StartServer(root, new RelayServerSettings());
            }
            finally
            {
                ServerRuntimeContext.RuntimeContextDelegate -= current;
            }
        }

        public void Dispose()
        {
            ServiceActivation.StopServer();
        }
    }

    [CollectionDefinition("WcfServer")]
    public class WcfServerCollection : ICollectionFixture<WcfServerFixture> { }

    [Collection("WcfServer")]
    public class WcfTests
    {
        private readonly WcfServerFixture server;
        public WcfTests(WcfServerFixture server) { this.server = server; }

        /// <summary>
        /// Invokes one operation of the test service at the fixture's URI through the connection
        /// cache.
        /// </summary>
        private static R Call<R>(Func<IWcfTestService, R> f) { return WCFConnectionCache.Invoke(f, WcfServerFixture.Uri); }

        [Fact]
        public void TaskManagerAnswersItsClients()
        {
            var servers = new PRMServerPairContext(WcfServerFixture.AppServer);
            var tasks = TaskManager.GetRunningTasks(servers, false);
            // The running-tasks table must have a Duration column; only its shape is checked, not
            // its rows.
            Assert.Contains("Duration", tasks.Columns.Cast<System.Data.DataColumn>().Select(c => c.ColumnName));
            var stats = TaskManager.GetAppServerStatistics(servers);
            Assert.True(stats.PropertyValues.ContainsKey("MaxWorkerThreads"));
            Assert.Equal("ThreadTable", stats.ThreadTable.TableName);
            // SpeedCheck returns a time ending in " ms".
            Assert.EndsWith(" ms", ChannelLib.SpeedCheck(WcfServerFixture.AppServer));
            // PingMe answers with text that holds the server's machine name, and the server runs
            // on this machine.
            Assert.Contains(Environment.MachineName, WCFConnectionCache.Invoke((ITaskManager s) => s.PingMe(), WcfServerFixture.Uri));
        }

        [Fact]
        public void ServicesAreBuiltByTheContainerAndRunStaOperationsOnAnStaThread()
        {
            Assert.Equal("from the container", Call(s => s.Greet()));
            // Apartment is marked STAOperationBehavior, so it runs on an STA thread although
            // Greet, with no such mark, does not need one.
            Assert.Equal("STA", Call(s => s.Apartment()));
        }

        [Fact]
        public void ServerExceptionComesBackAsItselfWithoutRetry()
        {
            // The error total is read before the call, so the check below counts only the error
            // this call causes.
            int errors = WCFErrorCount.TotalErrors, retries = 0;
            var ex = Assert.Throws<NotAuthenticatedException>(() => WCFConnectionCache.Invoke((IWcfTestService s) => s.Fail("no session"), WcfServerFixture.Uri, retryHandler: (o, e) => retries++));
            Assert.Equal("no session", ex.Message);
            // The retry handler is never called, so a server-side exception is not retried.
            Assert.Equal(0, retries);
            // WCF reports the error to the handler after the reply has gone.
            Assert.True(SpinWait.SpinUntil(() => WCFErrorCount.TotalErrors == errors + 1, 5000));
        }

        [Fact]
        public void CompressionOnAndOff()
        {
            // DoCompression is a static switch; its value is saved and restored so later tests see
            // what they started with.
            var doCompression = typeof(CustomMessageHandler).GetProperty("DoCompression");
            object saved = doCompression.GetValue(null);
            string payload = new string('x', 4000);
            try
            {
                doCompression.SetValue(null, false);
                // With the switch off, even a 4000-character payload arrives without the GZip
                // header.
                Assert.False(Call(s => s.RequestWasCompressed(payload)));
                doCompression.SetValue(null, true);
                Assert.True(Call(s => s.RequestWasCompressed(payload)));
                // With the switch on, a short payload still goes uncompressed, so compression also
                // depends on message size.
                Assert.False(Call(s => s.RequestWasCompressed("short")));
                // A full statistics reply still decodes while compression is on.
                Assert.True(WCFConnectionCache.Invoke((ITaskManager s) => s.GetAppServerStatisticsServer(), WcfServerFixture.Uri).PropertyValues.Count > 0);
            }
            finally
            {
                doCompression.SetValue(null, saved);
            }
        }

        [Fact]
        public void StopServerClosesEveryHostAndClientsReconnectAfterRestart()
        {
            string uri = WcfServerFixture.Uri;
            // A poolable call first puts a connection into the cache, so the call after the stop
            // meets a closed server.
            WCFConnectionCache.Invoke((ITaskManager s) => s.PingMe(), uri, poolable: true);
            ServiceActivation.StopServer();
            int retries = 0;
            try
            {
                Assert.All(ServiceActivation.Hosts, h => Assert.Equal(CommunicationState.Closed, h.State));
                Assert.ThrowsAny<Exception>(() => WCFConnectionCache.Invoke((ITaskManager s) => s.PingMe(), uri, (o, e) => retries++));
                // The failing call retries exactly once before the exception reaches the test.
                Assert.Equal(1, retries);
            }
            finally
            {
                // Restarting in finally leaves the server running for the other tests in the
                // collection, even when an assertion here fails.
                server.Start();
            }
            // After the restart a poolable call gets through again.
            Assert.Contains(Environment.MachineName, WCFConnectionCache.Invoke((ITaskManager s) => s.PingMe(), uri, poolable: true));
        }
    }
}

namespace Framework.Tests
{
    [Collection("WcfServer")]
    public class WebProxyTests
    {
        [Fact]
        public void WebProxyComesFromTheServerRuntimeContext()
        {
            // The proxy address and credentials are set on a fresh context, which only the
            // delegate below exposes.
            var context = new ServerRuntimeContext();
            context.WebProxySettings.address = "http://127.0.0.1:3128";
            context.WebProxySettings.username = "proxyuser";
            context.WebProxySettings.password = "proxypass";
            ServerRuntimeContextDelegate current = () => context;
            ServerRuntimeContext.RuntimeContextDelegate += current;
            try
            {
                var proxy = Assert.IsType<System.Net.WebProxy>(Framework.Net.PRMWebProxy.GetConfigWebProxy());
                // System.Uri adds the trailing slash, so the expected address has one.
                Assert.Equal(new Uri("http://127.0.0.1:3128/"), proxy.Address);
                Assert.Equal("proxyuser", ((System.Net.NetworkCredential)proxy.Credentials).UserName);
            }
            finally
            {
                ServerRuntimeContext.RuntimeContextDelegate -= current;
            }
        }
    }
}
