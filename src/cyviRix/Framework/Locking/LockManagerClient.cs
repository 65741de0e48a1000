/*
 * Client-side helpers built on ClientLock for a form-based caller: GetLock keeps the ClientLock
 * only when the lock it reports is valid, and IsLocked uses a short-lived one just to query.
 */
using System;
using System.Windows.Forms;
using cyviRix.Framework.Context;
using cyviRix.Framework.Interfaces;

namespace cyviRix.Framework.Locking
{
    public static class LockManagerClient
    {
        public static ClientLock GetLock(IPRMServerPairContext ctx, Guid oidToLock, Guid lockBy, Guid lockInstance, LockType lockType, out ILockInfo responseLockInfo, Form owner)
        {
            responseLockInfo = null;
            // An empty owner GUID is replaced by the current user from ServerRuntimeContext.
            if (lockBy == Guid.Empty)
                lockBy = ServerRuntimeContext.CurrentUser;

            ClientLock retVal = new ClientLock(ctx, owner);

            responseLockInfo = retVal.Lock(oidToLock, lockBy, lockInstance, lockType);
            if (responseLockInfo.ValidLock)
                return retVal;

            // A refused lock disposes the ClientLock and returns null; the reason stays available
            // through responseLockInfo.
            retVal.Dispose();
            return null;
        }

        public static bool IsLocked(IPRMServerPairContext ctx, Guid oidToLock, out ILockInfo responseLockInfo)
        {
            responseLockInfo = null;
            using (ClientLock retVal = new ClientLock(ctx, null))
            {
                responseLockInfo = retVal.IsLocked(oidToLock);
                return responseLockInfo.ValidLock;
            }
        }
    }
}
