using cyviRix.Framework.Interfaces;
using cyviRix.Framework.Util;
using System;
using System.Collections.Generic;
using System.Threading;

namespace cyviRix.Framework.Context
{
    public delegate ServerRuntimeContext ServerRuntimeContextDelegate();

    /// <summary>
    /// The settings of the running application server: its own address, the security, mobile API and
    /// web proxy settings, and the replication clients it serves. The host publishes it through
    /// RuntimeContextDelegate or the AppDomain data "ServerRuntimeContext".
    /// </summary>
    [Serializable]
    public class ServerRuntimeContext : ServerContext, IContext
    {
        public const string APPDOMAIN_KEY = "ServerRuntimeContext";
        public static ServerRuntimeContextDelegate RuntimeContextDelegate;

        public ServerRuntimeContext()
        {
            ServerSecurityContext = new SecurityContext();
            MobileAPISettings = new MobileAPISettings();
            WebProxySettings = new ProxySettings();
            ReplicationClients = new List<PRMServerPairContext>();
        }

        public SecurityContext ServerSecurityContext { get; set; }

        public int MobileAPIPort { get; set; }

        public string MobileAPIKey { get; set; }

        public MobileAPISettings MobileAPISettings { get; set; }

        public ProxySettings WebProxySettings { get; set; }

        public List<PRMServerPairContext> ReplicationClients { get; set; }

        public static bool EnableUncommittedReads { get; set; }

        public static ServerRuntimeContext CurrentRuntimeContext
        {
            get
            {
                ServerRuntimeContext context = null;

                if (RuntimeContextDelegate != null)
                {
                    context = RuntimeContextDelegate();
                }
                else
                {
                    context = AppDomain.CurrentDomain.GetData(APPDOMAIN_KEY) as ServerRuntimeContext;
                }
                return context;
            }
        }

        /// <summary>
        /// The user the current thread works for, as KnownUserCall and AsyncTask set it.
        /// </summary>
        public static Guid CurrentUser
        {
            get
            {
                object uid = Thread.GetData(Thread.GetNamedDataSlot("CurentUserUid"));
                return uid is Guid ? (Guid)uid : Guid.Empty;
            }
        }
    }
}
