/*
 * Creates the object that serves a synchronous task call and later disposes it. A type marked with
 * WcfDependencyInjectionAttribute is resolved from a new composition root built for the given
 * database context. Any other type is created through its parameterless constructor and flagged as
 * legacy. Dispose releases the instance and, if one was built, that composition root.
 */
using System;
using System.Reflection;
using cyviRix.Framework.CustomAttributes;
using cyviRix.Framework.Interfaces;

namespace cyviRix.Framework.Service
{
    public class SyncTaskInstanceCreator : ISyncTaskInstanceCreator
    {
        #region fields

        private readonly ICompositionRootFactory _compositionRootFactory;

        private ICompositionRoot _compositionRoot;

        private object _instance;

        #endregion

        #region properties

        public bool IsLegacyType { get; protected set; }

        #endregion

        #region constructors

        public SyncTaskInstanceCreator(ICompositionRootFactory compositionRootFactory)
        {
            _compositionRootFactory = compositionRootFactory;
        }

        #endregion

        #region methods

        public object Create(IDBContext dbContext, Type type)
        {
            var  attribute =  type.GetCustomAttribute<WcfDependencyInjectionAttribute>();
            if (attribute != null)
            {
                return CreateInstance(dbContext, type);
            }
            IsLegacyType = true;
            return CreateLegacyInstance(type);
        }

        private object CreateInstance(IDBContext dbContext, Type type)
        {
            _compositionRoot =  _compositionRootFactory.CreateWcfCompositionRoot(dbContext);
            _instance = _compositionRoot.GetInstance(type);
            return _instance;
        }

        private object CreateLegacyInstance(Type type)
        {
            _instance = Activator.CreateInstance(type);
            return _instance;
        }

        /// <summary>
        /// The instance is disposed before the composition root that produced it.
        /// </summary>
        public void Dispose()
        {
            (_instance as IDisposable)?.Dispose();
            _compositionRoot?.Dispose();
        }

        #endregion
    }
}
