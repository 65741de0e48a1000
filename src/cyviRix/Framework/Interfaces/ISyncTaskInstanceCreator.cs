/*
 * Creates an instance of a given type for a database context; disposable.
 */
using System;

namespace cyviRix.Framework.Interfaces
{
    public interface ISyncTaskInstanceCreator : IDisposable
    {
        bool IsLegacyType { get; }
        object Create(IDBContext dbContext, Type type);
    }
}
