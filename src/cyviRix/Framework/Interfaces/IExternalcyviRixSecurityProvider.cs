/*
 * Logon receives the credentials by ref, so the provider may replace them; the interface also
 * covers logoff, password expiry, last-change date and directory search by a sample entry.
 */
using System;

namespace cyviRix.Framework.Interfaces
{
    public interface IExternalcyviRixSecurityProvider
    {
        bool Logon(ref UserCredentials userCred);
        void Logoff();
        int GetPasswordExpiration(string domainName, string userName);
        DateTime GetPasswordLastChanged(string domainName, string userName);
        UserDirectoryEntry[] cyviRixDirectorySearch(UserDirectoryEntry searchParms);
    }
}
