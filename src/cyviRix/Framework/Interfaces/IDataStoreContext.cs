/*
 * Extends a database context with what a data-store call needs: audit mode, type, description and
 * patient, the modifying user and client machine, a profiler and a retry switch.
 */
using System;

namespace cyviRix.Framework.Interfaces
{
    public interface IDataStoreContext : IDBContext
    {
        string AuditDescription { get; set; }
        AuditModes AuditMode { get; set; }
        Guid LastModifiedByUid { get; }
        string ClientMachineName { get; }
        IDataStoreProfiler DataStoreProfiler { get; set; }
        string DBServer { get; }
        string AuditType { get; set; }
        Guid AuditPatientUid { get; set; }
        bool DisableRetry { get; set; }
    }
}
