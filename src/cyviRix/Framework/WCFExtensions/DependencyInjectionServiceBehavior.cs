/*
 * Makes a WCF service host create its service objects through a StructureMap container. The
 * container is fetched once from the composition root when the behavior is built. When the host
 * applies dispatch behaviors, every endpoint of every channel dispatcher gets a
 * StructureMapInstanceProvider for the service type.
 */
using cyviRix.Framework.Interfaces;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Linq;

namespace cyviRix.Framework.WCFExtensions
{
	public class DependencyInjectionServiceBehavior : IServiceBehavior
	{
		private readonly StructureMap.IContainer _container;
		
		public DependencyInjectionServiceBehavior(ICompositionRoot compositionRoot)
		{
			_container = compositionRoot.GetInstance<StructureMap.IContainer>();
		}

		public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
		{

		}

		public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
		{

		}

		/// <summary>
		/// WCF calls this while the host opens, so the behavior must be added to the host's
		/// behaviors before Open.
		/// </summary>
		public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
		{
            foreach (var channelDispatcherBase in serviceHostBase.ChannelDispatchers.OfType<ChannelDispatcher>())
            {
                foreach (var endpointDispatcher in channelDispatcherBase.Endpoints)
                {
                    endpointDispatcher.DispatchRuntime.InstanceProvider = new StructureMapInstanceProvider(_container,
                                                                                                           serviceDescription.ServiceType);
                }
            }
		}
	}
}
