/*
 * The library's way to call its services. GetClient gives a WCFClientChannel<T> for the server
 * at uri (the endpoint named after T in the configuration, at uri/T.Name, on the port that
 * endpoint's address gives, if it gives one); a poolable one comes
 * from, and after an Invoke goes back to, a cache of open channels per contract and server.
 * Invoke makes the call and, when it fails on the connection (AutoRetry), raises the retry
 * event and, unless a handler cancels, calls once more on a new channel; InvokeNoRetry calls once; InvokeAsync calls a
 * task-returning operation once and leaves retrying to its caller. A channel whose connection
 * failed is closed, never cached.
 */
using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.Threading.Tasks;
using cyviRix.Framework.Exceptions;
using cyviRix.Framework.Interfaces;
using Neo.Core;

namespace cyviRix.Framework.Net
{
	public static class WCFConnectionCache
	{
		private const int MaxTries = 2;

		private static readonly ConcurrentDictionary<string, ConcurrentBag<IWCFClientChannel>> pool =
			new ConcurrentDictionary<string, ConcurrentBag<IWCFClientChannel>>();

		/// <summary>
		/// A client of the service T at uri. timeout, in seconds, sets how long each call may
		/// take on this channel.
		/// </summary>
		public static WCFClientChannel<T> GetClient<T>(string uri, IDataStoreProfiler profiler = null, int? timeout = null, bool poolable = false) where T : class
		{
			string key = typeof(T).FullName + "|" + uri;
			WCFClientChannel<T> client = null;

			ConcurrentBag<IWCFClientChannel> idle;
			if (poolable && pool.TryGetValue(key, out idle))
			{
				IWCFClientChannel cached;
				while (client == null && idle.TryTake(out cached))
				{
					if (cached.State == CommunicationState.Opened)
					{
						client = (WCFClientChannel<T>)cached;
						client.FromCache = true;
					}
					else
						cached.Dispose();
				}
			}

			if (client == null)
				client = new WCFClientChannel<T>(ServiceUri<T>(uri), poolable) { PoolKey = key };

			if (timeout.HasValue && timeout.Value > 0)
				client.InnerChannel.OperationTimeout = TimeSpan.FromSeconds(timeout.Value);

			profiler?.InitChannelCall();
			return client;
		}

		/// <summary>
		/// The server's uri with the port that the configuration's client endpoint for T names, if
		/// it names one: each service listens on a port of its own, as Mono's net.tcp transport
		/// can't share a port between service hosts.
		/// </summary>
		private static string ServiceUri<T>(string uri)
		{
			ClientSection section = ConfigurationManager.GetSection("system.serviceModel/client") as ClientSection;
			if (section == null)
				return uri;
			Uri server = new Uri(uri);
			foreach (ChannelEndpointElement endpoint in section.Endpoints)
			{
				if (endpoint.Name == typeof(T).Name && endpoint.Address != null && endpoint.Address.IsAbsoluteUri
					&& endpoint.Address.Scheme == server.Scheme && !endpoint.Address.IsDefaultPort)
				{
					return server.Scheme + "://" + server.Host + ":" + endpoint.Address.Port;
				}
			}
			return uri;
		}

		public static R Invoke<T, R>(Func<T, R> func, string uri, EventHandler<RetryEventArgs> retryHandler) where T : class
		{
			return Invoke(func, uri, null, retryHandler);
		}

		public static R Invoke<T, R>(Func<T, R> func, string uri, IDataStoreProfiler profiler = null, EventHandler<RetryEventArgs> retryHandler = null, int? timeout = null, bool poolable = false) where T : class
		{
			for (int tries = 1; ; tries++)
			{
				WCFClientChannel<T> client = null;
				try
				{
					client = GetClient<T>(uri, profiler, timeout, poolable);
					R result = func(client.Call);
					Release(client);
					return result;
				}
				catch (Exception ex)
				{
					// A cached channel whose server has gone fails on Mono with an immediate timeout.
					if (!AutoRetry(ex) && !(client != null && client.FromCache && ex is System.TimeoutException))
					{
						Release(client);
						throw;
					}
					DisposeAndCloseClient(client);
					if (tries >= MaxTries)
						throw;
					RetryEventArgs args = new RetryEventArgs(ex, tries);
					retryHandler?.Invoke(null, args);
					if (args.Cancel)
						throw;
				}
			}
		}

		public static void Invoke<T>(Action<T> action, string uri, IDataStoreProfiler profiler = null, EventHandler<RetryEventArgs> retryHandler = null, int? timeout = null, bool poolable = false) where T : class
		{
			Invoke<T, object>(service => { action(service); return null; }, uri, profiler, retryHandler, timeout, poolable);
		}

		public static R InvokeNoRetry<T, R>(Func<T, R> func, string uri, IDataStoreProfiler profiler, int timeout) where T : class
		{
			WCFClientChannel<T> client = null;
			try
			{
				client = GetClient<T>(uri, profiler, timeout);
				R result = func(client.Call);
				Release(client);
				return result;
			}
			catch
			{
				DisposeAndCloseClient(client);
				throw;
			}
		}

		public static Task<R> InvokeAsync<T, R>(Func<T, Task<R>> func, string uri, EventHandler<RetryEventArgs> retryHandler) where T : class
		{
			return InvokeAsync(func, uri, null, retryHandler);
		}

		public static async Task<R> InvokeAsync<T, R>(Func<T, Task<R>> func, string uri, IDataStoreProfiler profiler = null, EventHandler<RetryEventArgs> retryHandler = null) where T : class
		{
			WCFClientChannel<T> client = null;
			try
			{
				client = GetClient<T>(uri, profiler);
				R result = await func(SyncOperationProxy<T>.Wrap(client.Call)).ConfigureAwait(false);
				Release(client);
				return result;
			}
			catch (Exception ex)
			{
				DisposeAndCloseClient(client);
				if (AutoRetry(ex))
					retryHandler?.Invoke(null, new RetryEventArgs(ex, 1));
				throw;
			}
		}

		/// <summary>
		/// Whether a call that failed with ex may succeed on a new channel: a failure of the
		/// connection (Mono reports some as the bare socket or stream error), not an error the
		/// service reported (a FaultException).
		/// </summary>
		public static bool AutoRetry(Exception ex)
		{
			if (ex is FaultException)
				return false;
			return ex is CommunicationException || ex is System.Net.Sockets.SocketException || ex is System.IO.IOException
				|| RetryableWebExceptionMapper.IsRetryableException(ex);
		}

		public static void DisposeAndCloseClient(IWCFClientChannel client)
		{
			client?.Dispose();
		}

		private static void Release<T>(WCFClientChannel<T> client) where T : class
		{
			if (client == null)
				return;
			if (client.Poolable && client.State == CommunicationState.Opened)
				pool.GetOrAdd(client.PoolKey, k => new ConcurrentBag<IWCFClientChannel>()).Add(client);
			else
				DisposeAndCloseClient(client);
		}
	}
}
