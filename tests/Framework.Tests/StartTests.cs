using System;
using System.Configuration;
using cyviRix.Framework.Context;
using cyviRix.Framework.Interfaces;
using cyviRix.Framework.Net;
using cyviRix.PrmAppServer;
using Xunit;

namespace Framework.Tests
{
    // The start hosts the same services as the WcfServer fixture, on the same ports: a collection of its own.
    [CollectionDefinition("Start")]
    public class StartCollection { }

    [Collection("Start")]
    public class StartTests
    {
        [Fact]
        public void J0_start_hosts_the_services_on_the_configured_port_and_stop_closes_them()
        {
            // in this process the test assembly answers for FrameworkBO, as in WcfServerFixture
            ResolveEventHandler frameworkBO = (s, e) => e.Name.StartsWith("FrameworkBO") ? typeof(StartTests).Assembly : null;
            AppDomain.CurrentDomain.AssemblyResolve += frameworkBO;
            string uri;
            try
            {
                PRMServer.Start();
                uri = ServerRuntimeContext.CurrentRuntimeContext.GetURI;
                Assert.Equal("net.tcp://127.0.0.1:" + ConfigurationManager.AppSettings["Port"], uri);
                Assert.Contains(Environment.MachineName, WCFConnectionCache.Invoke((ITaskManager s) => s.PingMe(), uri));
                Assert.Contains(AppDomain.CurrentDomain.GetAssemblies(), a => a.GetName().Name == ConfigurationManager.AppSettings["BusinessObjectAssemblies"]);
            }
            finally
            {
                PRMServer.Stop();
                AppDomain.CurrentDomain.SetData(ServerRuntimeContext.APPDOMAIN_KEY, null);
                AppDomain.CurrentDomain.AssemblyResolve -= frameworkBO;
            }
            // closed: the call fails on the connection (Mono reports the refused socket itself)
            Exception closed = Record.Exception(() => WCFConnectionCache.Invoke((ITaskManager s) => s.PingMe(), uri));
            Assert.True(WCFConnectionCache.AutoRetry(closed), closed?.ToString());
        }
    }
}
