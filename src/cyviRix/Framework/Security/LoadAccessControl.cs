/*
 * Loads a user's access-control rows and turns them into a serializer for the caller. Start
 * unpacks the task parameters and calls LoadAccessControlServer. That method first checks the user
 * uid against the session's SID when the identity isn't verified yet. It then queries the rows and
 * reads the "logon" row to decide whether logon is allowed. It writes an audit entry for login
 * attempts and stores the uid in the caller's session. Session data and auditing go through
 * SecurityManager and SecurityAudit, so a connected session with a session id is needed.
 */
using System;
using Neo.Core;
using static Neo.Database.DbDataStore;
using System.Data;
using log4net;

using cyviRix.Framework.Util;
using cyviRix.Framework.Context;
using cyviRix.Framework.Interfaces;
using cyviRix.Framework.NeoWrapper;
using cyviRix.Framework.Service;

namespace cyviRix.Framework.Security
{
	#region Generic load access control
    /// <summary>
    /// Loads a users access control
    /// </summary>
    public class LoadAccessControl : SecuredSyncTask
    {
        #region members
        
        protected static ILog logger = Logging.MyLogger;

        /// <summary>Whether the last load for a login found the user's logon permission (View), as its audit entry says.</summary>
        public bool LogonAllowed { get; private set; }
        #endregion
       #region constructors

        public LoadAccessControl()
        {
            
        }
        #endregion


        #region LoadAccessControlServer 
        
        /// <summary>
        /// Runs one database context for the whole load. The steps in order are: resolve the uid,
        /// run the "LoadAccessControl" query, derive LogonAllowed, audit when forLogin is set,
        /// store the uid in the session when it wasn't verified, and finally wrap the same object
        /// context in a PrmDataSetSerializer.
        /// </summary>
        public PrmDataSetSerializer LoadAccessControlServer(IDBContext dbCtx, Guid userPRMUid, bool forLogin, bool identityVerified)
        {

            // Everything below runs inside a KnownUserCall scope for
            // KnownUser.ReadOnlyAnonymousUser, which is disposed when the method returns.
            using (new KnownUserCall(KnownUser.ReadOnlyAnonymousUser))
            {
                using ( ObjectContext objectContext = dbCtx.GetObjectContext(this.GetType().ToString(), true))
                {
                    // GetConnectedPersonUid returns the same uid only if the session SID owns it,
                    // otherwise Guid.Empty. In that case the query, the audit entry and the
                    // session value all use Guid.Empty. It throws NotAuthenticatedException when
                    // the session holds no SID.
                    if(!identityVerified)
                        userPRMUid = SecurityManager.GetConnectedPersonUid(objectContext, userPRMUid);

                    // Fills objectContext.DataSet through the named "LoadAccessControl" query,
                    // with the uid bound to @UserPRMUid.
                    objectContext.GetObjects("LoadAccessControl", new object[] { "@UserPRMUid", userPRMUid });
                    
                    using (DataSet ds = objectContext.DataSet)
                    {
                        if(logger.IsDebugEnabled)
                        {
                            if (ds.Tables.Count > 0)
                                logger.Debug("LoadAccessControl loaded SACList for " + userPRMUid.ToString() + " rowcount: " +
                                              ds.Tables[0].Rows.Count.ToString() );
                            else
                                logger.Debug("LoadAccessControl FAILED to load SACList for " + userPRMUid.ToString() + " rowcount was zero. ");

                        }

                        // did the user login successfully.
                        bool checkLogon = false;

                        // Only the first row whose ObjectName is "logon" decides, and its
                        // permission is compared for equality, so only exactly View allows logon.
                        // With no such row, logon stays denied.
                        foreach (DataRow r in ds.Tables[0].Rows)
                        {
                            if ((string)r["ObjectName"] == "logon")
                            {
                                checkLogon = ((SecurityMaskValues)r["permission"] == SecurityMaskValues.View);
                               
                                break;
                            }
                        }
                        
                        
                        LogonAllowed = checkLogon;
                        // The audit names the uid string when the identity was verified, otherwise
                        // the session's user name. GetSessionUserName throws
                        // NotAuthenticatedException when the session has none.
                        if (forLogin)
                        {
                            // Audit both the successful, unsuccessful login attemps
                            SecurityAudit.WriteAuditEntry(dbCtx,
                                                      userPRMUid,
                                                      string.Format("The user {0} was {1} login",
                                                                    identityVerified ? userPRMUid.ToString() : SecurityManager.GetSessionUserName(),
                                                                    checkLogon ? "allowed" : "denied" ),
                                                      SecurityManager.GetConnectedUri());
                        }

                        // Later calls read this value back through
                        // SecurityManager.GetSessionUserPRMUid. SessionSetData throws
                        // ApplicationException when the call carries no session id.
                        if (!identityVerified)
                        {
                            // Remember the verified UserPRM for this session
                            SecurityManager.SessionSetData("UserPRMUid", userPRMUid);
                        }



                        PrmDataSetSerializer ser = new PrmDataSetSerializer(objectContext, false);
                        ser.UseBusinessObjects = true;
                        return ser;
                    }
                }   
            }        
        }

        /// <summary>
        /// parameters[0] must be the user uid as a Guid; parameters[1] is an optional bool that
        /// marks a login. identityVerified is always passed as false, so every task run checks the
        /// uid against the session SID and stores the result in the session.
        /// </summary>
        public override object Start(IDBContext dbContext, params object[] parameters)
        {
            
            Guid userPRMUid = (Guid)parameters[0];
            bool forLogon = false;
            if(parameters.Length > 1)
                forLogon = (bool)parameters[1];
			
            return LoadAccessControlServer(dbContext, userPRMUid, forLogon, false);
            
        }

        
        #endregion

    }
    #endregion
}
