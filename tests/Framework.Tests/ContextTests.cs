/*
 * Builds client, server, database and security contexts from settings and checks the URIs and
 * connection strings derived from them: the cached and the uncached client, the mobile URL with
 * and without a relay, and the per-thread PRMServerContext lookup. Tests that set process-wide or
 * thread-wide state (the AppDomain data key, the named thread slot) reset it in finally blocks so
 * later tests don't see it.
 */
using System;
using System.Data.SqlClient;
using System.Threading;
using System.Xml;
using cyviRix.Framework.Context;
using cyviRix.Framework.Interfaces;
using cyviRix.Framework.Util;
using Xunit;

namespace Framework.Tests
{
    public class ContextTests
    {
        private static ClientRuntimeContext ClientFromSettings(bool isCached)
        {
            var values = new NameObjectCollection();
            values.Add(ClientRuntimeContext.APPLICATION_SERVER, "127.0.0.1");
            values.Add(ClientRuntimeContext.REMOTEPORT, "2520");
            values.Add(ClientRuntimeContext.DATABASE_SERVER, "localhost");
            values.Add(ClientRuntimeContext.SERVER_DATABASE, "PRM");
            values.Add(ClientRuntimeContext.IS_CACHED, isCached.ToString());
            values.Add(ClientRuntimeContext.LOCAL_APP_SERVER, "localhost");
            values.Add(ClientRuntimeContext.LOCALPORT, "2530");
            values.Add(ClientRuntimeContext.LOCAL_DATABASE_SERVER, "127.0.0.1");
            values.Add(ClientRuntimeContext.LOCAL_DATABASE, "PRMCache");
            return ClientRuntimeContext.CreateClientRuntimeContext(values);
        }

        // J40
        [Fact]
        public void ContextsBuiltFromSettingsGiveUriAndConnectionString()
        {
            ClientRuntimeContext client = ClientFromSettings(true);
            Assert.Equal("net.tcp://localhost:2530", client.Server.GetURI);
            Assert.Equal("net.tcp://127.0.0.1:2520", client.MasterServer.GetURI);
            var cs = new SqlConnectionStringBuilder(client.Server.PrmDatabase.ConnectString);
            Assert.Equal("127.0.0.1", cs.DataSource);
            Assert.Equal("PRMCache", cs.InitialCatalog);
            Assert.Equal("DBContext", cs.ApplicationName);

            // DBContextString is expected in a short Server/Database form, while ConnectString
            // keeps the full string passed in.
            var db = new DBContext(client.MasterServer.PrmDatabase.ConnectString);
            Assert.Equal("Server=localhost;Database=PRM;", db.DBContextString);
            Assert.Equal(client.MasterServer.PrmDatabase.ConnectString, db.ConnectString);

            var server = new ServerRuntimeContext { Server = "127.0.0.1", Port = 2540 };
            AppDomain.CurrentDomain.SetData(ServerRuntimeContext.APPDOMAIN_KEY, server);
            try
            {
                Assert.Equal("net.tcp://127.0.0.1:2540", ServerRuntimeContext.CurrentRuntimeContext.GetURI);
            }
            finally
            {
                AppDomain.CurrentDomain.SetData(ServerRuntimeContext.APPDOMAIN_KEY, null);
            }

            var doc = new XmlDocument();
            doc.LoadXml("<Security Port=\"2550\" Domain=\"example.local\"/>");
            var security = new SecurityContext(doc.DocumentElement);
            Assert.Equal(2550, security.Port);
            Assert.Equal("example.local", security.Domain);
            // Timeout and SecurityProviderAQN are missing from the XML, so 240 and the AD provider
            // name are the expected defaults.
            Assert.Equal(240, security.Timeout);
            Assert.Equal("cyviRix.Framework.Security.cyviRixSecurityProviderAD", security.SecurityProviderAQN);
        }

        [Fact]
        public void UncachedClientUsesMasterAndMobileUrlFollowsRelayOrPort()
        {
            ClientRuntimeContext client = ClientFromSettings(false);
            // Without caching, Server and MasterServer are expected to be one object, and
            // MobileUrl stays null until SetMobile is called.
            Assert.Same(client.MasterServer, client.Server);
            Assert.Null(client.MobileUrl);

            client.SetMobile(8443, true, "device", "token", "key");
            Assert.Equal("https://127.0.0.1:8443", client.MobileUrl);

            ClientRuntimeContext relayed = ClientFromSettings(false);
            relayed.UseRelayServer = true;
            relayed.Server.RelayServer = new RelayServerSettings { ServiceBusHostEnabled = true, RelayHostUrl = "relay.example" };
            Assert.Equal("https://relay.example/client", relayed.MobileUrl);
            relayed.Server.RelayServer.RelayHostUrl = "relay.example/";
            Assert.Equal("sb://relay.example/tcp/", relayed.Server.GetURI);
        }

        [Fact]
        public void PrmServerContextCurrentComesFromThreadSlotOrFails()
        {
            LocalDataStoreSlot slot = Thread.GetNamedDataSlot("PRMServerContext");
            Thread.SetData(slot, null);
            // An empty slot is expected to make Current throw ApplicationException rather than
            // return null.
            Assert.Throws<ApplicationException>(() => PRMServerContext.Current);

            Thread.SetData(slot, new PRMServerContext("app", 2560, "127.0.0.1", "PRM", true));
            try
            {
                PRMServerContext current = PRMServerContext.Current;
                Assert.Equal(2560, current.Port);
                Assert.Equal("Server=127.0.0.1;Database=PRM;", current.PrmDatabase.DBContextString);
                Assert.True(current.IsCached);
            }
            finally
            {
                Thread.SetData(slot, null);
            }
        }
    }
}
