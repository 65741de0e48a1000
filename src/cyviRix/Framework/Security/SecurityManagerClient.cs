/*
 * Client-side wrapper that forwards directory search, logon, mobile logon, logoff and local-data
 * calls to a remote ISecurityManager service at the URI each server context supplies. The calls go
 * through WCFConnectionCache, either through Invoke or by taking a client channel, using it, and
 * disposing it in a finally block. Logon first stores a transport credential in
 * ChannelLib.SavedClientCredential. It then records the service's answer in the static
 * LogonSuccessful flag, which Logoff reads to decide whether to contact the server at all. Logon
 * and LogonMobile retry a failed call once on a fresh channel.
 */
namespace cyviRix.Framework.Security
{
	using System;
	using System.Net;
	using System.ServiceModel;

	using Neo.Core;
	using Neo.Core.Util;

	using cyviRix.Framework;
	using cyviRix.Framework.Context;
	using cyviRix.Framework.Interfaces;
	using cyviRix.Framework.Exceptions;
	using cyviRix.Framework.Net;
	using cyviRix.Framework.Util;

	using log4net;

	/// <summary>
	/// Summary description for SecurityManagerClient.
	/// </summary>
	public static class SecurityManagerClient
	{
		/// <summary>
		/// Indicates whether the logon was successful
		/// </summary>
		public static bool LogonSuccessful { get; private set; }

		/// <summary>
		/// cyviRix Directory Search
		/// </summary>
		/// <param name="server"></param>
		/// <param name="udeSearch"></param>
		/// <returns></returns>
		public static UserDirectoryEntry[] cyviRixDirectorySearch(PRMServerContext server, UserDirectoryEntry udeSearch)
		{
			// WCFConnectionCache.Invoke handles the channel, and the search runs against the
			// server's PrmDatabase with the given criteria.
			return WCFConnectionCache.Invoke<ISecurityManager, UserDirectoryEntry[]>
				(service =>
				{
					return service.cyviRixDirectorySearch(server.PrmDatabase, udeSearch);
				}
			, server.GetURI);
		}

		/// <summary>
		/// Connect to the server
		/// </summary>
		/// <param name="server"></param>
		/// <param name="userCred">UserCredentials</param>
		/// <param name="useHTTPSessionID"></param>
		/// <returns></returns>
		public static bool Logon(ServerContext server, ref UserCredentials userCred
			, bool useHTTPSessionID = false, NetworkCredential transportCredential = null)
		{
			// The saved credential is reset to an empty one first so that a credential saved by an
			// earlier logon does not carry over. For certificate, relying-party and web-session
			// logons without a transportCredential, the empty one stays in place.
			global::Framework.Activation.ChannelLib.SavedClientCredential = new NetworkCredential();
			switch (userCred.CredentialType)
			{
				case UserCredentials.CredentialTypes.UserIdAndPassword:
					global::Framework.Activation.ChannelLib.SavedClientCredential = new NetworkCredential(userCred.UserName, userCred.Password, userCred.Domain);
					break;
				case UserCredentials.CredentialTypes.ClientCert:
				case UserCredentials.CredentialTypes.RelyingParty:
				case UserCredentials.CredentialTypes.WebServerSession:
					if (transportCredential != null)
						global::Framework.Activation.ChannelLib.SavedClientCredential = transportCredential;
					break;
			}
			// The flag is only switched on here, never off, so it stays set for later calls unless
			// other code clears it.
			if (useHTTPSessionID)
				global::Framework.WCFExtensions.ExceptionMarshallingMessageInspector.UseHTTPSessionID = true;

			WCFClientChannel<ISecurityManager> proxy = null;
			try
			{
				// There are at most two attempts. A CommunicationException on the first attempt
				// that WCFConnectionCache.AutoRetry accepts discards the channel and loops. Any
				// other case, including a failure on the second attempt, rethrows.
				for (int retry = 0; retry < 2; retry++)
				{
					try
					{
						proxy = WCFConnectionCache.GetClient<ISecurityManager>(server.GetURI);
						// userCred is passed by ref, so changes the service makes to it reach the
						// caller.
						LogonSuccessful = proxy.Call.Logon(ref userCred);
						return LogonSuccessful;
					}
					catch (CommunicationException ex)
					{
						if (retry == 0 && WCFConnectionCache.AutoRetry(ex))
						{
							if (proxy != null)
								WCFConnectionCache.DisposeAndCloseClient(proxy);
							// The field is cleared so the finally block does not dispose the same
							// channel again if the next GetClient call throws.
							proxy = null;
						}
						else
							throw;
					}
				}
				return false;
			}
			finally
			{
				// This also runs after a successful return, so the channel is closed once the
				// result has been read.
				if (proxy != null)
					WCFConnectionCache.DisposeAndCloseClient(proxy);
			}
		}

		/// <summary>
		/// Connect to the server
		/// </summary>
		/// <param name="server"></param>
		/// <param name="userUid"></param>
		/// <param name="workstation"></param>
		/// <param name="dbContext"></param>
		/// <param name="isReplicationDb"></param>
		/// <param name="port"></param>
		/// <param name="ssl"></param>
		/// <param name="jsonWebToken"></param>
		public static void LogonMobile(ServerContext server, Guid userUid, string workstation
			, IDBContext dbContext, bool isReplicationDb
			, out int port, out bool ssl, out string jsonWebToken, out string sessionID, out string mobileAPIKey
			)
		{
			WCFClientChannel<ISecurityManager> proxy = null;
			try
			{
				// Unlike Logon, the first CommunicationException is retried without consulting
				// AutoRetry; the second is rethrown.
				for (int retry = 0; retry < 2; retry++)
				{
					try
					{
						proxy = WCFConnectionCache.GetClient<ISecurityManager>(server.GetURI);
						proxy.Call.LogonMobile(userUid, workstation, dbContext, isReplicationDb, out port, out ssl, out jsonWebToken, out sessionID, out mobileAPIKey);
						return;
					}
					catch (CommunicationException)
					{
						if (retry == 0)
						{
							if (proxy != null)
								WCFConnectionCache.DisposeAndCloseClient(proxy);
							proxy = null;
						}
						else
							throw;
					}
				}
				// Out parameters must be assigned on every returning path, hence these defaults.
				port = 0;
				ssl = false;
				jsonWebToken = null;
				sessionID = null;
				mobileAPIKey = null;
				return;
			}
			finally
			{
				if (proxy != null)
					WCFConnectionCache.DisposeAndCloseClient(proxy);
			}
		}

		/// <summary>
		/// Logoff of the server
		/// </summary>
		/// <param name="server"></param>
		public static void Logoff(ServerContext server)
		{
			// The remote call is skipped unless a logon through this class succeeded. Errors from
			// the call are logged and swallowed, so a failing logoff does not propagate to the
			// caller.
			if (LogonSuccessful)
			{
				try
				{
					WCFConnectionCache.Invoke<ISecurityManager>(service => { service.Logoff(); }, server.GetURI);
				}
				catch (Exception ex)
				{
					Logging.LogException("Logoff error", ex);
				}
			}
		}
      
		public static bool SetUserPRMLocalData(PRMServerContext server)
		{
			// This sends the SID string and name of the current Windows identity together with the
			// PRM database name. The identity and the channel are both disposed when the call
			// returns.
			using (WCFClientChannel<ISecurityManager> proxy = WCFConnectionCache.GetClient<ISecurityManager>(server.GetURI))
			{
				using (System.Security.Principal.WindowsIdentity identity = System.Security.Principal.WindowsIdentity.GetCurrent())
				{
					return proxy.Call.SetUserPRMLocalData(server.PrmDatabase, identity.User.ToString(), identity.Name);
				}
			}
		}

		static ILog logger = Logging.MyLogger;
	}
}
