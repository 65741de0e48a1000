/*
 * Hooks error handling and message compression into WCF. The class works as an attribute, a
 * service behaviour, an endpoint behaviour or a contract behaviour, and
 * ExceptionMarshallingElement lets it be named in configuration. On the service side it adds one
 * ExceptionMarshallingErrorHandler to each channel dispatcher and one CustomMessageInspector to
 * each endpoint's dispatch runtime. On the client side it adds one
 * ExceptionMarshallingMessageInspector. Each addition first checks for an instance of the same
 * type, so applying the behaviour at several levels still installs each handler once. The Validate
 * methods only trace the binary encoder's compression format when compression logging is on.
 */
using System;

using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Collections.ObjectModel;

using System.Diagnostics;

namespace Framework.WCFExtensions
{
    public class ExceptionMarshallingBehavior : System.Attribute, IServiceBehavior, IEndpointBehavior, IContractBehavior
    {
        /// <summary>
        /// Needs no binding parameters. The empty AddBindingParameters methods below are empty for
        /// the same reason.
        /// </summary>
        void IContractBehavior.AddBindingParameters(ContractDescription contract, ServiceEndpoint endpoint, System.ServiceModel.Channels.BindingParameterCollection parameters)
        {

        }

        void IContractBehavior.ApplyClientBehavior(ContractDescription contract, ServiceEndpoint endpoint, ClientRuntime runtime)
        {
            ApplyClientBehavior(runtime);
        }

        void IContractBehavior.ApplyDispatchBehavior(ContractDescription contract, ServiceEndpoint endpoint, DispatchRuntime runtime)
        {
            ApplyDispatchBehavior(runtime.ChannelDispatcher);
        }

        void IContractBehavior.Validate(ContractDescription contract, ServiceEndpoint endpoint)
        {

        }

        void IEndpointBehavior.AddBindingParameters(ServiceEndpoint endpoint, System.ServiceModel.Channels.BindingParameterCollection parameters)
        {

        }

        void IEndpointBehavior.ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime runtime)
        {
            ApplyClientBehavior(runtime);
        }

        void IEndpointBehavior.ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher dispatcher)
        {
            ApplyDispatchBehavior(dispatcher.ChannelDispatcher);
        }

        /// <summary>
        /// Only traces, and never changes or rejects the endpoint.
        /// </summary>
        void IEndpointBehavior.Validate(ServiceEndpoint endpoint)
        {
            var bindings = endpoint.Binding.CreateBindingElements();

            foreach( var b in bindings )
            {
                if( b is System.ServiceModel.Channels.BinaryMessageEncodingBindingElement && Framework.WCFExtensions.CustomMessageHandler.doCompressLogging == true )
                {
                    Trace.WriteLine(string.Format("{0,12} Validate {1} - {2}", DateTime.Now, endpoint.Binding.GetType().FullName, b.GetType().Name));
                    Trace.WriteLine(string.Format("{0,12} Validate {1} - {2}", DateTime.Now, "Compression is: ", (b as System.ServiceModel.Channels.BinaryMessageEncodingBindingElement).CompressionFormat));
                }
            }
        }

        void IServiceBehavior.AddBindingParameters(ServiceDescription service, ServiceHostBase host, Collection<ServiceEndpoint> endpoints, System.ServiceModel.Channels.BindingParameterCollection parameters)
        {

        }

        /// <summary>
        /// Covers every channel dispatcher on the host, and so every endpoint the host listens on.
        /// </summary>
        void IServiceBehavior.ApplyDispatchBehavior(ServiceDescription service, ServiceHostBase host)
        {
            foreach (ChannelDispatcher dispatcher in host.ChannelDispatchers)
            {
                ApplyDispatchBehavior(dispatcher);
            }
        }

        /// <summary>
        /// Performs the same tracing as the endpoint Validate, but for every endpoint of the
        /// service.
        /// </summary>
        void IServiceBehavior.Validate(ServiceDescription service, ServiceHostBase host)
        {
            foreach (ServiceEndpoint endpoint in service.Endpoints)
            {
                var bindings = endpoint.Binding.CreateBindingElements();

                foreach (var b in bindings)
                {
                    if (b is System.ServiceModel.Channels.BinaryMessageEncodingBindingElement && Framework.WCFExtensions.CustomMessageHandler.doCompressLogging == true)
                    {
                        Trace.WriteLine(string.Format("{0,12} Validate {1} - {2}", DateTime.Now, endpoint.Binding.GetType().FullName, b.GetType().Name));
                        Trace.WriteLine(string.Format("{0,12} Validate {1} - {2}", DateTime.Now, "Compression is: ", (b as System.ServiceModel.Channels.BinaryMessageEncodingBindingElement).CompressionFormat));
                    }
                }
            }
        }

        /// <summary>
        /// If the behaviour is applied both as a contract behaviour and as an endpoint behaviour,
        /// the type check here means only one inspector is added.
        /// </summary>
        private void ApplyClientBehavior(ClientRuntime runtime)
        {
            foreach (var c in runtime.MessageInspectors)
            {
                if (c is ExceptionMarshallingMessageInspector)
                {
                    return;
                }
            }

            runtime.MessageInspectors.Add(new ExceptionMarshallingMessageInspector());
        }

        /// <summary>
        /// The error handler is added once per channel dispatcher. Then each endpoint of that
        /// dispatcher gets the compression inspector once.
        /// </summary>
        private void ApplyDispatchBehavior(ChannelDispatcher dispatcher)
        {
            bool foundExceptionHandler = false;
            foreach (var c in dispatcher.ErrorHandlers)
            {
                if (c is ExceptionMarshallingErrorHandler)
                {
                    foundExceptionHandler = true;
                    break;
                }
            }

            if (!foundExceptionHandler)
            {
                dispatcher.ErrorHandlers.Add(new ExceptionMarshallingErrorHandler());
            }

            // This step routes every request and reply on the endpoint through
            // CustomMessageHandler, by way of CustomMessageInspector.
            foreach (var endpoint in dispatcher.Endpoints)
            {
                bool foundCompressHandler = false;
                foreach (var c in endpoint.DispatchRuntime.MessageInspectors)
                {
                    if (c is CustomMessageInspector )
                    {
                        foundCompressHandler = true;
                        break;
                    }
                }

                if (!foundCompressHandler)
                {
                    endpoint.DispatchRuntime.MessageInspectors.Add(new CustomMessageInspector());
                }
            }
        }
    }

    /// <summary>
    /// Registering this extension lets configuration name the behaviour. Each call to
    /// CreateBehavior returns a new instance.
    /// </summary>
    public class ExceptionMarshallingElement : BehaviorExtensionElement
    {
        public override Type BehaviorType
        {
            get
            {
                return typeof(ExceptionMarshallingBehavior);
            }
        }

        protected override object CreateBehavior()
        {
            return new ExceptionMarshallingBehavior();
        }
    }
}
