using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading.Tasks;

namespace cyviRix.Framework.Net
{
	/// <summary>
	/// Mono's WCF client does not carry the Task forms (XAsync) of a contract's operations: it sends
	/// them under their own action, which no service has. InvokeAsync hands its caller this view of
	/// the channel, which runs each XAsync as the contract's own operation X on a worker thread.
	/// </summary>
	internal class SyncOperationProxy<T> : RealProxy where T : class
	{
		private readonly T channel;

		private SyncOperationProxy(T channel) : base(typeof(T))
		{
			this.channel = channel;
		}

		public static T Wrap(T channel)
		{
			return (T)new SyncOperationProxy<T>(channel).GetTransparentProxy();
		}

		public override IMessage Invoke(IMessage msg)
		{
			var call = (IMethodCallMessage)msg;
			var method = (MethodInfo)call.MethodBase;
			MethodInfo sync = method.Name.EndsWith("Async") && method.ReturnType.IsGenericType && method.ReturnType.GetGenericTypeDefinition() == typeof(Task<>)
				? typeof(T).GetMethod(method.Name.Substring(0, method.Name.Length - "Async".Length), method.GetParameters().Select(p => p.ParameterType).ToArray())
				: null;
			try
			{
				object result = sync == null
					? method.Invoke(channel, call.Args)
					: typeof(SyncOperationProxy<T>).GetMethod("Run", BindingFlags.NonPublic | BindingFlags.Instance)
						.MakeGenericMethod(method.ReturnType.GetGenericArguments()[0]).Invoke(this, new object[] { sync, call.Args });
				return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
			}
			catch (TargetInvocationException ex)
			{
				return new ReturnMessage(ex.InnerException, call);
			}
		}

		private Task<R> Run<R>(MethodInfo sync, object[] args)
		{
			return Task.Run(() =>
			{
				try
				{
					return (R)sync.Invoke(channel, args);
				}
				catch (TargetInvocationException ex)
				{
					System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
					throw;
				}
			});
		}
	}
}
