using System;
using System.Data;

namespace cyviRix.Framework.Interfaces
{
    /// <summary>
    /// Writes the audit rows of a save; the application server supplies it through its composition root.
    /// </summary>
    public interface IAppServerAuditor
    {
        void SaveAuditDataSet(DataSet auditLog, string server, string database, string auditType, Guid lastModifiedByUid,
            string clientMachineName, string auditDescription, Guid auditPatientUid);
    }
}
