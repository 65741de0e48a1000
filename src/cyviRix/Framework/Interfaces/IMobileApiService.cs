/*
 * Returns a JSON Web Token string for a user, session, workstation and database.
 */
using System;

namespace cyviRix.Framework.Interfaces
{
    public interface IMobileApiService
    {
        string GetJsonWebToken(Guid userUid, string remoteSessionId, string workstation, string databaseServer, string database, bool isReplicationDb);
    }
}
