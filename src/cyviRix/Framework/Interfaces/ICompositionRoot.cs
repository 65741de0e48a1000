using System;

namespace cyviRix.Framework.Interfaces
{
    /// <summary>
    /// A dependency container that hands out instances.
    /// </summary>
    public interface ICompositionRoot : IDisposable
    {
        T GetInstance<T>();
        object GetInstance(Type type);
    }
}
