/*
 * Hands a security audit entry to ASyncNeoTasks.AddItem under the Auditing target and the
 * SecurityAudit task, passing database, user Guid, message and workstation in that order; nothing
 * is written here directly.
 */
using System;

using cyviRix.Framework.Util;
using cyviRix.Framework.NeoWrapper;
using cyviRix.Framework.Interfaces;


namespace cyviRix.Framework.Security
{
	
	public class SecurityAudit
	{

        #region static
        public static void WriteAuditEntry(IDBContext database, Guid userUid, string message, string workstation)
        {
            ASyncNeoTasks.AddItem("cyviRix.Framework.Audit.Auditing",
                                   "SecurityAudit",
                                   new Object[] { database, userUid, message, workstation });
        }
        #endregion static
	}
}
