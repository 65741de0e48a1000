/*
 * A server endpoint (host and port) paired with the database it uses and a flag marking it as a
 * local cache server. IsServerConnected tests the host with a TCP connection; IsDatabaseConnected
 * runs a ConnectionTest task through SyncTaskManagerClient and treats a null result as success.
 * The static Current and CurrentMaster properties resolve the active server from
 * ClientRuntimeContext, or from a thread named data slot when there is no client context, and
 * throw when neither source has one.
 */
using System;
using System.Net.Sockets;
using cyviRix.Framework.Interfaces;
using cyviRix.Framework.Service;
using cyviRix.Framework.Util;


namespace cyviRix.Framework.Context
{
	[Serializable]
	public class PRMServerContext : ServerContext, IPrmServerContext
	{
		protected DBContext _prmDb;

		private bool _isCacheServer;

		public PRMServerContext(string serverName, int serverPort, string prmDbServer, string prmDbName, bool isCached)
			: base(serverName, serverPort)
		{
			_isCacheServer = isCached;
			_prmDb = new DBContext(prmDbServer, prmDbName);
		}
		public  bool IsDatabaseConnected(out string message)
		{
			bool isDBConnected = false;
			// The value the task returns is read as an error message; null means the database was
			// reached.
			message = (string) SyncTaskManagerClient.StartSyncTask(this, typeof(ConnectionTest), new object[] { "IsDatabaseConnected" });
			if (message == null)
			{
				isDBConnected = true;
			}
			return isDBConnected;
		}

		public bool IsServerConnected
		{
			get
			{
				try
				{
					// True means only that the TCP connect succeeded; any exception, such as an
					// unresolved host or a refused connection, yields false.
					using (TcpClient client = new TcpClient(Server, Port))
					{
						client.Close();
						return true;
					}
				}
				catch (Exception)
				{
					return false;
				}
			}
		}
		#region IPRMContext Members

		public IDBContext PrmDatabase
		{
			get { return _prmDb; }
		}
		public bool IsCached
		{
			get { return _isCacheServer; }
		}
		#endregion
		#region Static Members
		protected static PRMServerContext CurrentServer(bool forceMaster)
		{
			PRMServerContext server = null;
			ClientRuntimeContext context = ClientRuntimeContext.CurrentRuntimeContext;
			if (context != null)
			{
				// forceMaster picks MasterServer even when the context is cached.
				server = forceMaster ? context.MasterServer : context.Server;
			}
			else
			{
				PRMServerContext serverContext;
				serverContext = System.Threading.Thread.GetData(System.Threading.Thread.GetNamedDataSlot("PRMServerContext")) as PRMServerContext;
				if (serverContext != null)
				{
					// Builds a copy with an empty server name, carrying over only the port, the
					// database names and the cached flag.
					server = new PRMServerContext(String.Empty, serverContext.Port, serverContext.PrmDatabase.Server,
						serverContext.PrmDatabase.Database, serverContext.IsCached);
				}
			}
			if (server == null)
			{
				// Thrown when neither source yields a server, so Current and CurrentMaster never
				// return null.
				throw new ApplicationException("Unable to retrieve server context");
			}
			return server;
		}

		public static PRMServerContext Current
		{
			get
			{
				return CurrentServer(false);
			}
		}
		public static PRMServerContext CurrentMaster
		{
			get
			{
				return CurrentServer(true);
			}
		}
		#endregion
	}
}
