/*
 * The application server's start. It reads its settings from its .config, publishes the
 * ServerRuntimeContext, builds the composition root from the framework's registry, initialises
 * security, starts the persistent service tasks and hosts the services of Framework and
 * FrameworkBO over net.tcp, until Ctrl+C or the end of standard input; then it stops them.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Threading;
using cyviRix.Framework;
using cyviRix.Framework.Context;
using cyviRix.Framework.CustomAttributes;
using cyviRix.Framework.Interfaces;
using cyviRix.Framework.Security;
using cyviRix.Framework.Service;
using Framework.Activation;
using StructureMap;

namespace cyviRix.PrmAppServer
{
	public class PRMServer
	{
		private static ServiceTaskManager serviceTaskManager;

		/// <summary>
		/// The server's composition root; the framework reads it by name (Util/Utility.cs).
		/// </summary>
		public static ICompositionRoot PrmAppServerCompositionRoot { get; private set; }

		public static int Main(string[] args)
		{
			Start();
			Console.WriteLine("PRMServer listening on " + ServerRuntimeContext.CurrentRuntimeContext.GetURI + " (Ctrl+C or end of input stops it)");

			var stop = new ManualResetEvent(false);
			Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
			new Thread(() => { while (Console.In.ReadLine() != null) { } stop.Set(); }) { IsBackground = true }.Start();
			stop.WaitOne();

			Stop();
			Console.WriteLine("PRMServer stopped");
			return 0;
		}

		public static void Start()
		{
			var settings = ConfigurationManager.AppSettings;
			var context = new ServerRuntimeContext
			{
				Server = Setting("ServerName", "127.0.0.1"),
				Port = int.Parse(Setting("Port", "8000"))
			};
			AppDomain.CurrentDomain.SetData(ServerRuntimeContext.APPDOMAIN_KEY, context);
			var database = new DBContext(Setting("DatabaseServer", "localhost"), Setting("Database", "PRM"));

			// the program's business-object assemblies, so that their entity maps and task types are found
			foreach (string name in Setting("BusinessObjectAssemblies", "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
				Assembly.Load(name.Trim());

			PrmAppServerCompositionRoot = new CompositionRoot(new Container(c =>
			{
				c.AddRegistry<FrameworkRegistry>();
				c.For<IAppServerAuditor>().Use<AppServerAuditor>();
			}));

			SecurityManager.Init(settings["SecurityProviderAQN"]);

			serviceTaskManager = new ServiceTaskManager();
			foreach (Type type in TypesOf("Framework").Concat(TypesOf("FrameworkBO"))
				.Where(t => t.GetCustomAttribute<DependencyInjectionPersistentServiceTaskAttribute>() != null))
			{
				var task = (IServiceTask)PrmAppServerCompositionRoot.GetInstance(type);
				serviceTaskManager.StartServerAsyncTask(task, new object[0], false, new cyviRix.Framework.Interfaces.IContext[] { database }, Environment.MachineName);
			}

			ServiceActivation.StartServer(PrmAppServerCompositionRoot, new RelayServerSettings
			{
				ServiceBusHostEnabled = bool.Parse(Setting("ServiceBusHostEnabled", "false")),
				RelayHostUrl = settings["RelayHostUrl"],
				RelayAuthIssuerName = settings["RelayAuthIssuerName"],
				RelayAuthIssuerSecret = settings["RelayAuthIssuerSecret"]
			});
		}

		public static void Stop()
		{
			ServiceActivation.StopServer();
			serviceTaskManager.StopAllRunningTask();
			PrmAppServerCompositionRoot.Dispose();
		}

		private static IEnumerable<Type> TypesOf(string assemblyName)
		{
			try
			{
				return Assembly.Load(assemblyName).GetTypes();
			}
			catch (ReflectionTypeLoadException e)
			{
				return e.Types.Where(t => t != null); // Mono lacks some Windows assemblies
			}
		}

		private static string Setting(string name, string defaultValue)
		{
			return ConfigurationManager.AppSettings[name] ?? defaultValue;
		}
	}
}
