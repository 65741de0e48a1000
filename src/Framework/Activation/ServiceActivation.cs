/*
 * Starts and stops the process's WCF services. StartServer scans the FrameworkBO and Framework
 * assemblies for classes marked with ServiceBehaviorAttribute and pairs each with one service
 * contract as a RemoteInterface. CreateServiceHost then builds and opens one ServiceHost per
 * contract. Each host starts from its configured endpoints, which are adjusted (reliable-session
 * channel limit, compression, known types, exception marshalling, optional dependency injection)
 * or, when the relay is enabled, replaced by a single relay endpoint. Opened hosts go into a
 * shared static list that StopServer later closes. StartServer must run before GetServerDataStats,
 * because it creates the NetworkStats those stats read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using Microsoft.ServiceBus;
using Framework.WCFExtensions;

namespace Framework.Activation
{
    public static class ServiceActivation
    {
        /// <summary>
        /// Assigned by the public StartServer and read by CreateServiceHost for every host, so it
        /// must be set before any host is built.
        /// </summary>
        public static cyviRix.Framework.Interfaces.RelayServerSettings RelayServer;

        /// <summary>
        /// Created anew on each StartServer call. Before that it is null, so GetServerDataStats
        /// fails and only logs the exception.
        /// </summary>
        public static NetworkStats NetworkStats { get; private set; }

        private static log4net.ILog logger = cyviRix.Framework.Util.Logging.MyLogger;

        /// <summary>
        /// Each host StartServer creates is appended here in discovery order. StopServer disposes
        /// them but does not empty the list.
        /// </summary>
        private static List<ServiceHost> hosts = new List<ServiceHost>();

        /// <summary>
        /// Builds, configures and opens the host for one contract, with uriServer as the base
        /// address. Any exception inside is caught, and whatever host was assigned so far is
        /// returned; that may be null or a host that was never opened.
        /// </summary>
        private static ServiceHost CreateServiceHost(RemoteInterface serviceType, string uriServer, cyviRix.Framework.Interfaces.ICompositionRoot compositionRoot)
        {
            ServiceHost host = null;

            try
            {
                // A ready object is handed over only for InstanceContextMode.Single services,
                // since ServiceHost(object) accepts only single-instance services. Other services
                // are given to WCF as a type and instantiated by it.
                if (serviceType.Singleton == true)
                {
                    object instance = null;
                    if (serviceType.CreateThroughDI == true)
                    {
                        // Resolved from the composition root for classes marked with
                        // DependencyInjectionWcfServiceAttribute, so the instance gets its
                        // dependencies injected.
                        instance = compositionRoot.GetInstance(serviceType.ClassType);
                    }
                    else
                    {
                        instance = Activator.CreateInstance(serviceType.ClassType);
                    }

                    host = new ServiceHost(instance, new Uri(uriServer));
                }
                else
                {
                    host = new ServiceHost(serviceType.ClassType, new Uri(uriServer));
                }

                // Endpoints come from the application configuration for this service type. An
                // empty set means the service was never configured.
                if (host.Description.Endpoints.Count == 0)
                {
                    throw new ApplicationException("The configuration for the Service Endpoint (" + serviceType.InterfaceName + ") has not been configured in app.config");
                }

                foreach (var endpoint in host.Description.Endpoints)
                {
                    // The element collection is built from the binding, so the MaxPendingChannels
                    // change takes effect only through the CustomBinding made from it and assigned
                    // back to the endpoint.
                    var bindingElements = endpoint.Binding.CreateBindingElements();
                    var reliableBinding = bindingElements.Find<ReliableSessionBindingElement>();
                    if (reliableBinding != null)
                    {
                        reliableBinding.MaxPendingChannels = 128;
                        // A CustomBinding built from elements has its own default timeouts, name
                        // and namespace, so the original binding's values are copied across.
                        var customBinding = new CustomBinding(bindingElements)
                        {
                            CloseTimeout = endpoint.Binding.CloseTimeout,
                            OpenTimeout = endpoint.Binding.OpenTimeout,
                            ReceiveTimeout = endpoint.Binding.ReceiveTimeout,
                            SendTimeout = endpoint.Binding.SendTimeout,
                            Name = endpoint.Binding.Name,
                            Namespace = endpoint.Binding.Namespace
                        };
                        endpoint.Binding = customBinding;
                    }

                    //WCF Compression
                    CustomMessageHandler.SetWCFCompression(endpoint);
                    KnownTypesOperationBehavior.Apply(endpoint.Contract);
                }

                // ClientChannel and DuplexClientChannel add the same ExceptionMarshallingBehavior
                // and KnownTypesOperationBehavior, so faults and known types are handled alike on
                // both ends.
                host.Description.Behaviors.Add(new ExceptionMarshallingBehavior());

                if (serviceType.CreateThroughDI == true)
                {
                    // Added only for classes created through DI. It receives the same composition
                    // root used for the singleton instance above.
                    host.Description.Behaviors.Add(new cyviRix.Framework.WCFExtensions.DependencyInjectionServiceBehavior(compositionRoot));
                }

                // With the relay enabled, the configured endpoints (already adjusted above) are
                // discarded. The host then listens only at RelayHostUrl followed by the interface
                // name; the public StartServer has already rewritten that URL to end in "tcp/".
                if (RelayServer.ServiceBusHostEnabled == true)
                {
                    host.Description.Endpoints.Clear();
                    var uri = new Uri(RelayServer.RelayHostUrl + serviceType.InterfaceName);
                    host.AddServiceEndpoint(
                        serviceType.InterfaceType,
                        new NetTcpRelayBinding(EndToEndSecurityMode.Transport, RelayClientAuthenticationType.None, false)
                        {
                            MaxReceivedMessageSize = 104857600, // 100MB
                            ReaderQuotas =
                            {
                                MaxArrayLength = 104857600, // 100MB
                                MaxBytesPerRead = 4096,
                                MaxDepth = 320,
                                MaxNameTableCharCount = 163840,
                                MaxStringContentLength = 104857600 // 100MB
                            }
                        }, 
                        uri)
                    .Behaviors.Add(new TransportClientEndpointBehavior
                    {
                        TokenProvider = TokenProvider.CreateSharedAccessSignatureTokenProvider(RelayServer.RelayAuthIssuerName, RelayServer.RelayAuthIssuerSecret)
                    });

                    host.Authorization.PrincipalPermissionMode = System.ServiceModel.Description.PrincipalPermissionMode.Always;
                }

                // Open must follow every description change above, since the description is
                // applied when the host opens.
                host.Open();

                // Runs after Open so it logs the endpoints actually in use; with the relay enabled
                // that is only the relay endpoint.
                foreach (var endpoint in host.Description.Endpoints)
                {
                    var bindingElements = endpoint.Binding.CreateBindingElements();
                    var reliableBinding = bindingElements.Find<ReliableSessionBindingElement>();
                    if (reliableBinding != null)
                    {
                        logger.DebugFormat("WCF Service {0} MaxPendingChannels: {1}", serviceType.InterfaceName, reliableBinding.MaxPendingChannels);
                    }

                    cyviRix.Framework.Util.Logging.LogMessage(logger, "WCF Service " + serviceType.InterfaceName + " is open on Uri: " + endpoint.ListenUri?.ToString(), null);
                }

            }
            catch (Exception)
            {
            }
            return host;
        }

        /// <summary>
        /// Stores the relay settings and normalizes the relay URL once. It then hosts every service
        /// under the base URI of the current server runtime context.
        /// </summary>
        public static void StartServer(cyviRix.Framework.Interfaces.ICompositionRoot compositionRoot, cyviRix.Framework.Interfaces.RelayServerSettings relayServer) 
        {
            RelayServer = relayServer;
            if (relayServer.ServiceBusHostEnabled)
            {
                // Switches the https scheme to sb, strips trailing slashes and appends "tcp/"
                // directly. Each relay address built later is this value plus the interface name.
                RelayServer.RelayHostUrl = relayServer.RelayHostUrl.Replace("https://", "sb://").TrimEnd(new char[] { '/' }) + "tcp/";
            }
            StartServer(compositionRoot, cyviRix.Framework.Context.ServerRuntimeContext.CurrentRuntimeContext.GetURI);
        }

        private static void StartServer(cyviRix.Framework.Interfaces.ICompositionRoot compositionRoot, string uriServer)
        {
            // Replaced on every call, so later counter reads use the instance from the latest
            // start.
            NetworkStats = new NetworkStats();
            List<RemoteInterface> remoteInterfaces = new List<RemoteInterface>();
            // FrameworkBO is scanned first. GetRemoteInterfacesFromAssembly skips an interface
            // name already in the list, so a FrameworkBO class wins over a Framework class for the
            // same contract name.
            GetRemoteInterfacesFromAssembly("FrameworkBO", remoteInterfaces);
            GetRemoteInterfacesFromAssembly("Framework", remoteInterfaces);

            if (remoteInterfaces == null)
                return;

            //create the service host for each interface

            foreach (RemoteInterface ri in remoteInterfaces)
            {
                // Each host address is the base URI, a slash and the contract name, the same shape
                // ClientChannel builds to reach it.
                ServiceHost host = CreateServiceHost(ri, uriServer + "/" + ri.InterfaceName, compositionRoot);
                hosts.Add(host);
            }

        }

        /// <summary>
        /// Faulted hosts are aborted first, since closing a faulted communication object throws.
        /// Every host is then disposed, which closes it. An exception from one host ends the loop
        /// and is logged, and the list is not cleared.
        /// </summary>
        public static void StopServer()
        {
            try
            {
                foreach (ServiceHost host in hosts)
                {
                    try
                    {
                        if (host.State == CommunicationState.Faulted)
                            host.Abort();
                    }
                    finally
                    {
                        ((IDisposable)host).Dispose();
                    }
                }
            }
            catch (Exception exception)
            {
                cyviRix.Framework.Util.Logging.LogException(logger, exception.Message, exception);
            }
        }

        /// <summary>
        /// Adds three formatted counters to the caller's table. Hashtable.Add throws on a key
        /// already present, so a table that already holds these keys keeps only the entries added
        /// before the duplicate, and the error is logged. The format groups digits, so 1234567
        /// becomes "1,234,567" with the current culture's separator.
        /// </summary>
        public static void GetServerDataStats(ref Hashtable ht)
        {
            try
            {
                ht.Add("Server Sent", NetworkStats.GetBytesSent().ToString("###,###,##0"));
                ht.Add("Server Recv", NetworkStats.GetBytesReceived().ToString("###,###,##0"));
                ht.Add("Server Conn", NetworkStats.GetConnections().ToString("###,##0"));
            }
            catch (Exception exception)
            {
                cyviRix.Framework.Util.Logging.LogException(logger, exception.Message, exception);
            }
        }

        /// <summary>
        /// Returns the live list itself, so callers see hosts added later and can change it.
        /// </summary>
        public static List<ServiceHost> Hosts
        {
            get
            {
                return hosts;
            }
        }

        /// <summary>
        /// Appends to list and also returns it. Each class carrying ServiceBehaviorAttribute is
        /// paired with the last service contract in its ordered interface list. Classes with no
        /// service contract are skipped.
        /// </summary>
        private static List<RemoteInterface> GetRemoteInterfacesFromAssembly(string assemblyString, List<RemoteInterface> list)
        {
            System.Reflection.Assembly a = System.Reflection.Assembly.Load(assemblyString);

            if (a == null)
                throw new ApplicationException("The Assembly " + assemblyString + " could not be loaded");

            Type[] assemblyTypes;
            try { assemblyTypes = a.GetTypes(); }
            catch (ReflectionTypeLoadException e) { assemblyTypes = e.Types.Where(t => t != null).ToArray(); } // Mono lacks some Windows assemblies

            IEnumerable<Type> types = from t in assemblyTypes let attributes = t.GetCustomAttributes(typeof(ServiceBehaviorAttribute), false) where attributes != null && attributes.Length > 0 select t;

            foreach (Type c in types)
            {
                ServiceBehaviorAttribute sba = c.GetCustomAttributes(typeof(ServiceBehaviorAttribute), false)[0] as ServiceBehaviorAttribute;
                var customAttr = c.GetCustomAttribute<cyviRix.Framework.CustomAttributes.DependencyInjectionWcfServiceAttribute>(false);

                // Contracts the class inherits come first, so the last one is the class's own (Mono lists them last).
                IEnumerable<Type> interfaces = from i in c.GetInterfaces().OrderBy(i => !i.IsAssignableFrom(c.BaseType)) let attributes = i.GetCustomAttributes(typeof(ServiceContractAttribute), false) where attributes != null && attributes.Length > 0 select i;
                // The sort key is false for contracts the base type already implements, and false
                // sorts before true. ElementAt(interfaceCount - 1) below therefore picks a
                // contract the base type lacks whenever one exists.
                int interfaceCount = interfaces.Count();

                if (interfaceCount > 0)
                {
                    // Singleton follows InstanceContextMode.Single on the class's
                    // ServiceBehaviorAttribute. CreateThroughDI is true when
                    // DependencyInjectionWcfServiceAttribute is present.
                    RemoteInterface ri = new RemoteInterface(interfaces.ElementAt(interfaceCount - 1), c, interfaces.ElementAt(interfaceCount - 1).Name, sba.InstanceContextMode == InstanceContextMode.Single, customAttr != null) { };

                    // Names are compared without their namespace. Two contracts with the same
                    // simple name count as one, and only the first one found is hosted.
                    if ((from r in list where r.InterfaceName == ri.InterfaceName select true).Count() == 0)
                        list.Add(ri);
                }
            }

            return list;
        }

    }
    /// <summary>
    /// Read-only description of one service to host: its contract, its implementing class, the
    /// contract's simple name used in addresses and messages, and how its instance is created.
    /// </summary>
    public class RemoteInterface
    {
        public RemoteInterface(Type interfaceType, Type classType, string interfaceName, bool singleton, bool createThroughDI)
        {
            InterfaceType = interfaceType;
            ClassType = classType;
            InterfaceName = interfaceName;
            Singleton = singleton;
            CreateThroughDI =createThroughDI;
        }

        public Type InterfaceType { get; private set; }
        public Type ClassType { get; private set; }
        public string InterfaceName { get; private set; }
        public bool Singleton { get; private set; }
        public bool CreateThroughDI { get; private set; }
    }
}
