using System;

namespace cyviRix.Framework.Interfaces
{
    /// <summary>
    /// Permission bits of an access control entry.
    /// </summary>
    [Flags]
    public enum SecurityMaskValues
    {
        None = 0,
        View = 1
    }
}
