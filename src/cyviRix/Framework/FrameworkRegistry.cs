/*
 * Registers StructureMap bindings from the runtime-context repository, composition root,
 * composition-root factory and sync-task creator factory interfaces to their concrete classes. A
 * container built with this registry resolves each of those four interfaces to the type listed
 * beside it.
 */
using StructureMap;
using StructureMap.Graph;

using cyviRix.Framework;
using cyviRix.Framework.Interfaces;
using cyviRix.Framework.Context;
using cyviRix.Framework.Service;

namespace cyviRix.Framework
{
    public class FrameworkRegistry : Registry
    {
        public FrameworkRegistry()
        {
            For<IServerRuntimeContextRepository>()
                .Use<ServerRuntimeContextRepository>();
            For<ICompositionRoot>().Use<CompositionRoot>();
            For<ICompositionRootFactory>().Use<CompositionRootFactory>();
            For<ISyncTaskInstanceCreatorFactory>().Use<SyncTaskInstanceCreatorFactory>();
        }
    }
}
