/*
 * A WCF contract for checking, taking, releasing and deleting locks. Each call pairs an ILockInfo
 * with a database context, and DBContext and LockInfo are declared as known types so that those
 * interface parameters serialize.
 */
using System.ServiceModel;

namespace cyviRix.Framework.Interfaces
{
    [ServiceContract]
    [ServiceKnownType(typeof(Context.DBContext))]
    [ServiceKnownType(typeof(Locking.LockInfo))]
    public interface ILockManager
    {
        [OperationContract]
        ILockInfo IsLocked(ILockInfo lockInfo, IDBContext dbContext);

        [OperationContract]
        ILockInfo Lock(ILockInfo lockInfo, IDBContext dbContext);

        [OperationContract]
        bool Unlock(ILockInfo lockInfo, IDBContext dbContext);

        [OperationContract]
        bool DeleteLock(ILockInfo lockInfo, IDBContext dbContext);

        [OperationContract]
        bool CreateResolvedLock(ILockInfo lockInfo, IDBContext dbContext);
    }
}
