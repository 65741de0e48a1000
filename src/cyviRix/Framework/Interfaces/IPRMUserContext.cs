/*
 * A user's ids (user, provider, clinic center, patient center), login and cache flag; only
 * ProviderSignatureGuid is settable.
 */
using System;

namespace cyviRix.Framework.Interfaces
{
    public interface IPRMUserContext
    {
        Guid UserGuid { get; }
        Guid ProviderGuid { get; }
        Guid ClinicCenterUid { get; }
        Guid ProviderSignatureGuid { get; set; }
        Guid PatientCenterGuid { get; }
        string Login { get; }
        bool IsCacheUser { get; }
    }
}
