using System;
using StructureMap;
using cyviRix.Framework.Interfaces;

namespace cyviRix.Framework
{
    /// <summary>
    /// An ICompositionRoot over a StructureMap container.
    /// </summary>
    public class CompositionRoot : ICompositionRoot
    {
        private readonly IContainer container;

        public CompositionRoot(IContainer container)
        {
            this.container = container;
        }

        public T GetInstance<T>()
        {
            return container.GetInstance<T>();
        }

        public object GetInstance(Type type)
        {
            return container.GetInstance(type);
        }

        public void Dispose()
        {
            container.Dispose();
        }
    }

    /// <summary>
    /// Builds the roots of jobs and WCF calls: nested containers of the server's container that
    /// hand out the database context they work on.
    /// </summary>
    public class CompositionRootFactory : ICompositionRootFactory
    {
        private readonly IContainer container;

        public CompositionRootFactory(IContainer container)
        {
            this.container = container;
        }

        public ICompositionRoot CreateJobCompositionRoot(IDBContext dbContext)
        {
            IContainer nested = container.GetNestedContainer();
            nested.Inject<IDBContext>(dbContext);
            return new CompositionRoot(nested);
        }

        public ICompositionRoot CreateWcfCompositionRoot(IDBContext dbContext)
        {
            return CreateJobCompositionRoot(dbContext);
        }
    }
}
