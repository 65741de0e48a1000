/*
 * Temporarily replaces the uid held in the thread's named data slot and puts the earlier value
 * back on Dispose, so it belongs in a using block. Nested calls unwind in order.
 */
using System;
using System.Threading;

namespace cyviRix.Framework.Security {
    public class KnownUserCall : IDisposable {
        protected Guid _previousUserUid = Guid.Empty;
        public KnownUserCall(Guid knownUserUid) {
            LocalDataStoreSlot slot = Thread.GetNamedDataSlot("CurentUserUid");
            object uid = Thread.GetData(slot);
            if (uid != null) {
                _previousUserUid = (Guid)uid;
            }

            Thread.SetData(slot, knownUserUid);
        }

        #region IDisposable Members

        public void Dispose() {
            LocalDataStoreSlot slot = Thread.GetNamedDataSlot("CurentUserUid");
            // A previous value of Guid.Empty is treated as no value at all: the slot is cleared
            // and its name freed instead of restored.
            if (_previousUserUid == Guid.Empty) {
                Thread.SetData(slot, null);
                Thread.FreeNamedDataSlot("CurentUserUid");
            }
            else {
                Thread.SetData(slot, _previousUserUid);
            }
        }
        #endregion
    }
}
