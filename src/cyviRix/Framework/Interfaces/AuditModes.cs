using System;

namespace cyviRix.Framework.Interfaces
{
    /// <summary>
    /// How the data service audits the work done for a data store context.
    /// </summary>
    [Flags]
    public enum AuditModes
    {
        None = 0,
        Append = 1,
        Read = 2,
        EnableReadAudit = Read
    }
}
