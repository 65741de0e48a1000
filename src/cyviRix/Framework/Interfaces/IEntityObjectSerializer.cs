using System.Collections.Generic;
using Neo.Core;

namespace cyviRix.Framework.Interfaces
{
    /// <summary>
    /// Carries entity objects to the server, where they are loaded into an object context again.
    /// </summary>
    public interface IEntityObjectSerializer
    {
        void AddEntityObjects(IEntityObject[] entityObjects);
        IEnumerable<IEntityObject> GetEntityObjects(ObjectContext objectContext);
    }
}
