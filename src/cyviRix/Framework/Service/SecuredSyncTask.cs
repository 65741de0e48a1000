/*
 * Base for synchronous tasks that always report Secured as true; subclasses must override Start,
 * because the base version throws ApplicationException.
 */
using cyviRix.Framework.Interfaces;

namespace cyviRix.Framework.Service
{
    public abstract class SecuredSyncTask : ISyncTask
    {
        public bool Secured
        {
            get { return true; }
        }

        public virtual object Start(IDBContext dbContext, params object[] parameters)
        {
            throw new System.ApplicationException("Not implemented in base class");
        }
    }
}
