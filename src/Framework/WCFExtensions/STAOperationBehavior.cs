/*
 * Used as an attribute on a service operation, it replaces that operation's dispatcher invoker
 * with an STAInvoker wrapping the previous one; the client, binding and validation hooks do
 * nothing.
 */
using System;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Framework.WCFExtensions
{
	public class STAOperationBehavior : Attribute, IOperationBehavior
	{
		public void AddBindingParameters(OperationDescription operationDescription, BindingParameterCollection bindingParameters)
		{
		}

		public void ApplyClientBehavior(OperationDescription operationDescription, ClientOperation clientOperation)
		{
		}

		public void ApplyDispatchBehavior(OperationDescription operationDescription, DispatchOperation dispatchOperation)
		{
			// Runs only on the service side, so client proxies of the same contract are
			// unaffected.
			dispatchOperation.Invoker = new STAInvoker(dispatchOperation.Invoker);
		}

		public void Validate(OperationDescription operationDescription)
		{
		}
	}
}
