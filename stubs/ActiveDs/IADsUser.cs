// Stand-in for the ActiveDs COM interop assembly (Active Directory Service Interfaces), which is
// Windows-only and served by no registry. It declares only the IADsUser members that the AD
// security provider calls; nothing here implements it, so on this machine the provider's
// "as ActiveDs.IADsUser" gives null and it reports that the IADsUser could not be created.
using System;

namespace ActiveDs
{
    public interface IADsUser
    {
        void ChangePassword(string oldPassword, string newPassword);
        DateTime PasswordExpirationDate { get; }
        DateTime PasswordLastChanged { get; }
    }
}
