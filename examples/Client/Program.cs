/*
 * Example client of the application server (server/PrmAppServer, started first). Through the
 * library's own client classes it pings the server (TaskManager.PingMe), tries a database logon
 * (SecurityManagerClient), which ends where the server would reach SQL Server, and starts a
 * background task by type name and polls it to its result (ServiceTaskManagerClient).
 */
using System;
using System.Configuration;
using System.Threading;
using cyviRix.Framework.Context;
using cyviRix.Framework.Interfaces;
using cyviRix.Framework.Net;
using cyviRix.Framework.Security;
using cyviRix.Framework.Service;

namespace Example.Client
{
	/// <summary>
	/// A background task the server runs: it adds up 1..n, reporting its progress.
	/// The server finds it by name in this assembly, which is copied beside the server.
	/// </summary>
	public class SumTask : IServiceTask
	{
		private int percent;

		public bool Cancel { get; set; }

		public int StatusPercentComplete { get { return percent; } }

		public string StatusMessage { get { return "adding, " + percent + "%"; } }

		public object Start(object[] parameters, IContext[] contexts)
		{
			int n = (int)parameters[0], sum = 0;
			for (int i = 1; i <= n && !Cancel; i++)
			{
				sum += i;
				percent = i * 100 / n;
				Thread.Sleep(100);
			}
			return sum;
		}
	}

	public static class Program
	{
		public static int Main()
		{
			var settings = ConfigurationManager.AppSettings;
			var server = new PRMServerContext(settings["ServerName"], int.Parse(settings["Port"]), settings["DatabaseServer"], settings["Database"], false);
			var context = new ClientRuntimeContext(server);

			Console.WriteLine("PingMe: " + WCFConnectionCache.Invoke((ITaskManager service) => service.PingMe(), server.GetURI));

			// a database logon: the server's DatabaseAuthenticator asks SQL Server, which isn't there
			var credentials = new UserCredentials
			{
				CredentialType = UserCredentials.CredentialTypes.Database,
				UserName = "demo",
				Password = "demo",
				Hostname = Environment.MachineName,
				ConnectionURI = "dbServer=" + settings["DatabaseServer"] + "&dbName=" + settings["Database"]
			};
			try
			{
				Console.WriteLine("Logon: " + SecurityManagerClient.Logon(server, ref credentials));
			}
			catch (Exception ex)
			{
				Console.WriteLine("Logon failed: " + ex.GetType().FullName + ": " + ex.Message);
			}

			// background tasks need a logged-on session: without SQL Server (and a Windows account, which Mono
			// doesn't give) the one logon left is the second step of the smart card replacement, which trusts its SID
			credentials = new UserCredentials { CredentialType = UserCredentials.CredentialTypes.SACAForPersonPRMViaSID, UserName = "demo", SID = "S-1-5-21-1" };
			Console.WriteLine("Logon (smart card replacement, second step): " + SecurityManagerClient.Logon(server, ref credentials));

			string typeName = typeof(SumTask).FullName + ", " + typeof(SumTask).Assembly.GetName().Name;
			Guid id = ServiceTaskManagerClient.StartPollingTask(context, typeName, 10);
			string message;
			int percent;
			while (!ServiceTaskManagerClient.IsComplete(context, id, out message, out percent))
			{
				Console.WriteLine("Task " + typeName + ": " + message);
				Thread.Sleep(300);
			}
			Console.WriteLine("Task result: " + ServiceTaskManagerClient.GetResult(context, id));
			ServiceTaskManagerClient.Dispose(context, id);
			SecurityManagerClient.Logoff(server);
			return 0;
		}
	}
}
