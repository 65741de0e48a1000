/*
 * A remote front-end data store that can also be cloned.
 */
using System;

namespace cyviRix.Framework.Interfaces
{
    public interface IFrontEndDbDataStore : IRemoteFrontEndDbDataStore, ICloneable
    {
    }
}
