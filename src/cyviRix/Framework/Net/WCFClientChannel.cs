/*
 * A ClientChannel<T> that WCFConnectionCache hands out and may keep for reuse: it tells its
 * contract type and state, raises ChannelFaulted when its channel faults, and remembers whether
 * it may go back to the cache after a call.
 */
using System;
using System.ServiceModel;
using Framework.Activation;

namespace cyviRix.Framework.Net
{
	public class WCFClientChannel<T> : ClientChannel<T>, IWCFClientChannel where T : class
	{
		public WCFClientChannel(string serverUri, bool poolable)
			: base(serverUri)
		{
			Poolable = poolable;
			InnerChannel.Faulted += (sender, e) => ChannelFaulted?.Invoke(this, e);
		}

		public Type Type
		{
			get { return typeof(T); }
		}

		public event ChannelFaultedHandler ChannelFaulted;

		public bool Poolable { get; private set; }

		internal string PoolKey { get; set; }

		internal bool FromCache { get; set; }
	}
}
