/*
 * Holds the client's runtime state: a master server with an optional local cache server, the
 * signed-in user, the database version and the mobile API settings. CreateClientRuntimeContext
 * builds the server pair from a name/value collection and uses the cache-plus-master constructor
 * only when the isCached entry is true. The static CurrentRuntimeContext finds the active instance
 * through RuntimeContextDelegate when one is registered, and otherwise reads the AppDomain data
 * slot "RuntimeContext". MobileUrl is built on first read and kept in mobileUrl; SetMobile and the
 * UseRelayServer setter clear it so the next read builds it again.
 */
using System;
using cyviRix.Framework.Interfaces;
using cyviRix.Framework.DB;
using cyviRix.Framework.Security;
using System.Net.Sockets;


namespace cyviRix.Framework.Context
{
	[Serializable]
	public class ClientRuntimeContext : PRMServerPairContext, IClientRuntimeContext
	{
		/// <summary>
		/// Keys that CreateClientRuntimeContext reads from the collection passed to it.
		/// </summary>
		public const string APPLICATION_SERVER = "application server";
		public const string DATABASE_SERVER = "database server";
		public const string SERVER_DATABASE = "serverDB";
		public const string LOCAL_DATABASE = "localDB";
		public const string LOCAL_DATABASE_SERVER = "localDBServer";
		public const string LOCAL_APP_SERVER = "localAppServer";
		public const string IS_CACHED = "isCached";
		public const string IS_ONLINE = "isOnline";
		public const string LOCALPORT = "localport";
		public const string REMOTEPORT = "remoteport";
		/// <summary>
		/// When set, CurrentRuntimeContext calls this instead of reading the AppDomain data slot.
		/// </summary>
		public static ClientRuntimeContextDelegate RuntimeContextDelegate;
		protected string databaseVersion;
		protected int databaseSequenceNumber;
		protected int mobilePort = 0;
		protected bool mobileSSL = false;

		protected string mobileToken;
		protected string mobileAPIKey;
		protected string mobileDeviceId;
		protected String customerNumber;
		protected String mobileUrl;

		/// <summary>
		/// Starts as a user with all-empty GUIDs and a blank login until SetUser replaces it, so
		/// User and the Current*Guid properties never return null.
		/// </summary>
		protected PRMUserContext _user = new PRMUserContext(Guid.Empty, false, Guid.Empty, Guid.Empty, Guid.Empty, "", false);

		/// <summary>
		/// Passes true as IsCached, so Server resolves to localServer whenever localServer is not
		/// null.
		/// </summary>
		public ClientRuntimeContext(PRMServerContext localServer, PRMServerContext remoteServer)
			: base(localServer, remoteServer, true)
		{
		}

		/// <summary>
		/// Master-only form: IsCached stays false and Server returns remoteServer.
		/// </summary>
		public ClientRuntimeContext(PRMServerContext remoteServer)
			: base(remoteServer)
		{
		}

		static public ClientRuntimeContext CreateClientRuntimeContext(Util.NameObjectCollection values)
		{
			ClientRuntimeContext context = null;
			PRMServerContext masterServer;
			PRMServerContext cacheServer;
			// The master is always built from the remote entries and flagged as not cached,
			// whether or not a cache server follows.
			masterServer = new PRMServerContext(Convert.ToString(values[APPLICATION_SERVER]), Convert.ToInt32(values[REMOTEPORT]), Convert.ToString(values[DATABASE_SERVER]),
				Convert.ToString(values[SERVER_DATABASE]), false);

			bool isCached = Convert.ToBoolean(values[IS_CACHED]);
			if (isCached)
			{

				// The cache server uses the local entries and is flagged as cached; it is passed
				// first so it becomes Server while MasterServer stays reachable.
				cacheServer = new PRMServerContext(Convert.ToString(values[LOCAL_APP_SERVER]), Convert.ToInt32(values[LOCALPORT]), Convert.ToString(values[LOCAL_DATABASE_SERVER]),
					Convert.ToString(values[LOCAL_DATABASE]), true);

				context = new ClientRuntimeContext(cacheServer, masterServer);
			}
			else
			{
				context = new ClientRuntimeContext(masterServer);
			}
			return context;
		}

		public void SetUser(Guid userUid, bool isProviderUser, Guid clinicCenterUid, Guid providerSignatureUid, Guid patientCenterUid, string login, bool isCacheUser)
		{
			// Replaces the whole user object, so a ProviderSignatureGuid set earlier through
			// CurrentProviderSignatureGuid is lost unless it is passed again here.
			_user = new PRMUserContext(userUid, isProviderUser, clinicCenterUid, providerSignatureUid, patientCenterUid, login, isCacheUser);
		}
		public bool IsMasterServerConnected()
		{
			return IsMasterServerConnected(true);
		}
		public bool IsMasterServerConnected(bool showWarning)
		{
			// Opens a TCP connection to the master's host and port on every call, so the call
			// blocks while the connection is attempted.
			bool isServerConnected = MasterServer.IsServerConnected;
			if (!isServerConnected && showWarning)
			{
				System.Windows.Forms.MessageBox.Show("You are not currently connected to the master server. This operation can't be performed");
			}
			return isServerConnected;
		}


		public bool IsDatabaseConnected(bool showWarning)
		{
			string exceptionMessage;
			// Tests Server, which is the cache server when the context is cached, not necessarily
			// the master.
			bool isConnected = Server.IsDatabaseConnected(out exceptionMessage);
			// A null message counts as connected whatever flag came back; PRMServerContext returns
			// true exactly when the message is null, so the two agree.
			if (exceptionMessage == null)
			{
				isConnected = true;
			}


			if (!isConnected && showWarning)
			{
				System.Windows.Forms.MessageBox.Show("The client is unable to connect to the SQL Server called: " + Server.PrmDatabase.Server + " or the SQL Database called: " + Server.PrmDatabase.Database + "\nPlease check the message below for more information...\n\n" + exceptionMessage, "Application Error");
			}
			return isConnected;
		}

		public void SetDatabaseVersion(string databaseVersion, int databaseSequenceNumber)
		{
			this.databaseVersion = databaseVersion;
			this.databaseSequenceNumber = databaseSequenceNumber;
		}

		public void SetMobile(int mobilePort, bool mobileSSL, string mobileDeviceId, string mobileToken, string mobileAPIKey)
		{
			this.mobilePort = mobilePort;
			this.mobileSSL = mobileSSL;
			this.mobileToken = mobileToken;
			this.mobileDeviceId = mobileDeviceId;
			this.mobileAPIKey = mobileAPIKey;
			// Clears the stored URL so the next MobileUrl read rebuilds it from the new port and
			// SSL flag.
			this.mobileUrl = null;
		}

		#region Properties
		public IPRMUserContext User
		{
			get
			{
				return _user;
			}
		}
		public Guid CurrentProviderGuid
		{
			get
			{
				return _user.ProviderGuid;
			}
		}
		public Guid CurrentUserGuid
		{
			get
			{
				return _user.UserGuid;
			}
		}
		public Guid CurrentProviderSignatureGuid
		{
			get
			{
				return _user.ProviderSignatureGuid;
			}
			set
			{
				_user.ProviderSignatureGuid = value;
			}
		}
		public string DatabaseVersion
		{
			get
			{
				return databaseVersion;
			}
		}
		public int DatabaseSequenceNumber
		{
			get
			{
				return databaseSequenceNumber;
			}
		}
		public string MobileAPIKey
		{
			get
			{
				return mobileAPIKey;
			}
		}
		public int MobilePort
		{
			get
			{
				return mobilePort;
			}
		}


		public String MobileUrl
		{
			get
			{
				if (String.IsNullOrEmpty(mobileUrl))
					if ((UseRelayServer))
					{
						// The relay form takes precedence and is built even when mobilePort is 0.
						mobileUrl = string.Format("https://{0}/client", Server.RelayServer.RelayHostUrl);
					}
					else
					{
						if (mobilePort == 0)
							return null;

						mobileUrl = string.Format("http{0}://{1}:{2}", (MobileSSL) ? "s" : "", Server.Server, mobilePort);
					}
				return mobileUrl;
			}
		}

		public bool MobileSSL
		{
			get
			{
				return mobileSSL;
			}
		}
		public string MobileToken
		{
			get
			{
				return mobileToken;
			}
		}
		public string MobileDeviceId
		{
			get
			{
				return mobileDeviceId;
			}
		}
		/// <summary>
		/// Availability depends only on the port being positive; the relay setting is not
		/// considered.
		/// </summary>
		public bool IsMobileAPIAvailable
		{
			get
			{
				return mobilePort > 0;
			}
		}
		public String CustomerNumber
		{
			get { return customerNumber; }
			set { customerNumber = value; }
		}
		/// <summary>
		/// Allows methods to obtain the user guid and machine namespace automatically.
		/// </summary>
		public AuditData AuditData
		{
			get
			{
				// Built fresh on each read from the current user and the local machine name.
				var retVal = new AuditData(CurrentUserGuid, User.Login, Environment.MachineName);
				return retVal;
			}
		}


		public static ClientRuntimeContext CurrentRuntimeContext
		{
			get
			{
				ClientRuntimeContext context = null;

				// The delegate takes precedence over the AppDomain slot; the result is null if
				// neither yields a context.
				if (RuntimeContextDelegate != null)
				{
					context = RuntimeContextDelegate();
				}
				else
				{
					context = AppDomain.CurrentDomain.GetData("RuntimeContext") as ClientRuntimeContext;
				}
				return context;
			}
		}

		public static bool IsCacheMachine
		{
			get
			{
				ClientRuntimeContext context = ClientRuntimeContext.CurrentRuntimeContext;
				// False when there is no current context, instead of throwing.
				return context != null && context.IsCached;
			}
		}
		#endregion

		#region IClientRuntimeContext Members
		public bool IsReplicationDatabase
		{
			get;
			set;
		}

		private bool useRelayServer;
		public bool UseRelayServer
		{
			get { return useRelayServer; }
			set
			{
				useRelayServer = value;
				// Clearing mobileUrl makes the next MobileUrl read switch between the relay form
				// and the direct host:port form.
				mobileUrl = null;
			}
		}
		#endregion
	}
}
