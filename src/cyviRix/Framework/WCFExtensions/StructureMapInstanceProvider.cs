/*
 * Supplies WCF with service objects by resolving one fixed type from the StructureMap container
 * for each request, and passes each object back to the container's Release when WCF is done with
 * it.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;

namespace cyviRix.Framework.WCFExtensions
{
	public class StructureMapInstanceProvider : IInstanceProvider
	{
		private readonly StructureMap.IContainer _container;
		private readonly Type _type;

		public StructureMapInstanceProvider(StructureMap.IContainer container, Type type)
		{
			_container = container;
			_type = type;
		}

		public object GetInstance(InstanceContext instanceContext)
		{
            try
            {
                //Returning the service implementation from StructureMap
                return _container.GetInstance(_type);
            }
            catch (Exception ex)
            {
                // When the resolution error wraps another exception, a new Exception carrying the
                // inner message and cause is thrown; otherwise the original is rethrown unchanged.
                if (ex.InnerException != null)
                {
                    throw new Exception(ex.InnerException.Message, ex.InnerException);
                }
                throw;
            }
		}

		public object GetInstance(InstanceContext instanceContext, Message message)
		{
			return GetInstance(instanceContext);
		}

		public void ReleaseInstance(InstanceContext instanceContext, object instance)
		{
			_container.Release(instance);
		}
	}
}
