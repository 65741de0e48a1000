/*
 * Declares the client runtime context: IClientRuntimeContext adds the signed-in user, database
 * version, mobile API settings, connection checks and audit data on top of IPRMServerPairContext,
 * which exposes the cache, master, site master and current server contexts. Both interfaces extend
 * IContext, and a parameterless delegate type returns a ClientRuntimeContext.
 */
using System;
using System.Collections;
using cyviRix.Framework;
using cyviRix.Framework.Util;
using cyviRix.Framework.Security;
using cyviRix.Framework.Interfaces;

namespace cyviRix.Framework.Context
{
    public delegate ClientRuntimeContext ClientRuntimeContextDelegate();


    #region Interfaces
    public interface IClientRuntimeContext : IPRMServerPairContext, IContext
	{
        void SetUser(Guid userUid, bool isProviderUser, Guid clinicCenterUid, Guid providerSignatureUid, Guid patientCenterUid, string login, bool isCacheUser);
        bool IsMasterServerConnected();
        bool IsMasterServerConnected(bool showWarning);
        bool IsDatabaseConnected(bool showWarning);
        /// <summary>
        /// DatabaseVersion and DatabaseSequenceNumber have no setters on this interface, so this
        /// method is the only member that takes them; SetMobile plays the same role for the mobile
        /// values.
        /// </summary>
        void SetDatabaseVersion(string databaseVersion, int databaseSequenceNumber);
        void SetMobile(int mobilePort, bool mobileSSL, string mobileDeviceId, string mobileToken, string mobileAPIKey);

        cyviRix.Framework.Interfaces.IPRMUserContext User { get; }
        Guid CurrentProviderGuid { get; }
        Guid CurrentUserGuid { get; }
        Guid CurrentProviderSignatureGuid { get; set; }

        string DatabaseVersion { get; }
        int DatabaseSequenceNumber { get; }
		string MobileAPIKey { get; }
        int MobilePort { get; }
        string MobileUrl { get; }
        bool MobileSSL { get; }
		string MobileToken { get; }
		string MobileDeviceId { get; }
        bool IsMobileAPIAvailable { get; }
        string CustomerNumber { get; set; }
        bool IsReplicationDatabase { get; set; }
        bool UseRelayServer { get; set; }
        AuditData AuditData { get; }
    }

    public interface IPRMServerPairContext : IContext
    {
        PRMServerContext CacheServer { get; }
        PRMServerContext MasterServer { get; set; }
        PRMServerContext SiteMasterServer { get; set; }
        PRMServerContext Server { get; }
        bool ReplicationVersionCheck { get; }
        bool IsCached { get; }
        bool IsSiteToSite { get; set; }
    }

    /// <summary>
    /// Unlike the other interfaces here, IERAContext does not extend IContext; its only member is a
    /// Hashtable.
    /// </summary>
    public interface IERAContext 
	{
		Hashtable flag { get; }
	}
    #endregion
}
