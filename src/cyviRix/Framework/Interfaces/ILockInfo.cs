/*
 * Describes a lock: the locked id, holder, instance, type, last read time, group flag and
 * validity.
 */
using System;

namespace cyviRix.Framework.Interfaces
{
    public interface ILockInfo
    {
        Guid OidToLock { get; }
        Guid LockBy { get; }
        Guid LockInstance { get; }
        LockType LockType { get; }
        DateTime? LastReadDate { get; }
        bool IsGroup { get; }
        bool ValidLock { get; }
    }
}
