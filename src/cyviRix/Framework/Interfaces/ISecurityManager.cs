/*
 * Defines the WCF contract for logging on and off, getting the session id, searching the directory
 * and storing local login data. DBContext is declared as a known type so that IDBContext arguments
 * can travel as that class.
 */
using System;
using System.ServiceModel;

namespace cyviRix.Framework.Interfaces
{
    [ServiceContract]
    [ServiceKnownType(typeof(Context.DBContext))]
    public interface ISecurityManager
    {
        [OperationContract]
        string GetSessionId();

        [OperationContract]
        bool Logon(ref UserCredentials userCred);

        [OperationContract]
        bool LogonMobile(Guid userUid, string workstation, IDBContext dbContext, bool isReplicationDb,
            out int port, out bool ssl, out string jsonWebToken, out string remoteSessionId, out string mobileAPIKey);

        [OperationContract]
        void Logoff();

        [OperationContract]
        UserDirectoryEntry[] cyviRixDirectorySearch(IDBContext dbContext, UserDirectoryEntry searchParms);

        [OperationContract]
        bool SetUserPRMLocalData(IDBContext dbContext, string localSID, string localLogin);
    }
}
