/*
 * Runs a service operation on a new single-threaded-apartment thread (for COM objects that need
 * one), carrying the caller's OperationContext over; STAOperationBehavior installs it.
 */
using System;
using System.Runtime.ExceptionServices;
using System.ServiceModel;
using System.ServiceModel.Dispatcher;
using System.Threading;

namespace Framework.WCFExtensions
{
	/// <summary>
	/// Wraps another invoker so that each call runs on a fresh thread, which is joined before
	/// Invoke returns. The result, the outputs and any exception come back through captured locals.
	/// The asynchronous entry points throw, and IsSynchronous reports true so that the dispatcher
	/// calls Invoke.
	/// </summary>
	public class STAInvoker : IOperationInvoker
	{
		private readonly IOperationInvoker innerInvoker;

		public STAInvoker(IOperationInvoker innerInvoker)
		{
			this.innerInvoker = innerInvoker;
		}

		public object[] AllocateInputs()
		{
			return innerInvoker.AllocateInputs();
		}

		public object Invoke(object instance, object[] inputs, out object[] outputs)
		{
			object result = null;
			object[] innerOutputs = null;
			ExceptionDispatchInfo failure = null;
			OperationContext context = OperationContext.Current;

			Thread thread = new Thread(() =>
			{
				// OperationContext.Current is per thread, so without this line the operation would
				// see no context on the new thread.
				OperationContext.Current = context;
				try
				{
					result = innerInvoker.Invoke(instance, inputs, out innerOutputs);
				}
				catch (Exception ex)
				{
					// Catching the exception here and rethrowing it on the caller's thread after
					// Join keeps its original stack trace. An unhandled exception on the new
					// thread would otherwise end the process.
					failure = ExceptionDispatchInfo.Capture(ex);
				}
			});
			// This must come before Start, because apartment state cannot be changed once the
			// thread is running.
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			thread.Join();

			failure?.Throw();
			// Outputs are assigned only after a call that did not fail.
			outputs = innerOutputs;
			return result;
		}

		public IAsyncResult InvokeBegin(object instance, object[] inputs, AsyncCallback callback, object state)
		{
			throw new NotSupportedException();
		}

		public object InvokeEnd(object instance, out object[] outputs, IAsyncResult result)
		{
			throw new NotSupportedException();
		}

		public bool IsSynchronous
		{
			get { return true; }
		}
	}
}
