/*
 * Builds the outgoing web proxy from the current server runtime context's proxy settings and can
 * install it as the process-wide default. Without a context the existing default is returned; an
 * empty address keeps the default proxy but may still attach credentials.
 */
using cyviRix.Framework.Context;
using cyviRix.Framework.Interfaces;
using System;
using System.Net;

namespace Framework.Net
{
	public static class PRMWebProxy
	{
		/// <summary>
		///
		///			Return an instance of WebProxy from the proxy settings from the connection profile
		///
		/// </summary>
		/// <returns>A configured WebProxy</returns>
		public static IWebProxy GetConfigWebProxy()
		{
			#region Check for web proxy settings

			// No runtime context means no settings to read, so no credentials are applied either.
			if (ServerRuntimeContext.CurrentRuntimeContext == null)
				return WebRequest.DefaultWebProxy;

			ProxySettings setting = ServerRuntimeContext.CurrentRuntimeContext.WebProxySettings;

			string username = setting.username;
			string password = setting.password;
			String configAddress = setting.address;
			IWebProxy webProxy;

			if (string.IsNullOrEmpty(configAddress))
			{
				webProxy = WebRequest.DefaultWebProxy;
			}
			else
			{
				webProxy = new WebProxy(configAddress);
			}

			// Credentials are set only when both values are non-empty; with an empty address this
			// changes the shared default proxy object itself.
			if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
			{
				webProxy.Credentials = new NetworkCredential(username, password);
			}
			return webProxy;
			#endregion

		}

		/// <summary>
		/// Set the default proxy settings for all WCF service communication
		/// </summary>
		public static void SetWCFWebProxy()
		{
			// Affects only requests that read the default proxy after this call.
			WebRequest.DefaultWebProxy = GetConfigWebProxy();
		}
	}
}
