/*
 * Implements the security service contract and keeps per-client session data in a static
 * SessionState store, keyed by a session id taken from a "CustomSessionId" header. Init picks the
 * external security provider and starts a one-minute sweep that ages sessions from Online to
 * Disconnected to Offline and then removes them. Logon authenticates through one of several paths
 * chosen by credential type, then fills the session with the user's name, SID, host and address.
 * VerifyAuthenticated and the GetSessionUser helpers then read that data on later calls.
 * Init(string) must run before Logon's default branch, Logoff or the directory search, because
 * they call the provider field directly.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;
using System.Timers;
using System.Diagnostics;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Runtime.InteropServices;
using System.Linq;

using cyviRix.Framework.Exceptions;
using cyviRix.Framework.Interfaces;
using cyviRix.Framework.Util;
using cyviRix.Framework.NeoWrapper;
using cyviRix.Framework.Service;
using cyviRix.Framework.Context;

using Neo.Core;
using Neo.Database;
using static Neo.Database.DbDataStore;

using log4net;

namespace cyviRix.Framework.Security
{
    /// <summary>
    /// One instance serves every call (InstanceContextMode.Single), and AddressFilterMode.Any
    /// accepts messages whatever their To address. Per-client state therefore lives in the static
    /// session store keyed by session id, not in instance fields.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, AddressFilterMode = AddressFilterMode.Any)]
    public class SecurityManager : ISecurityManager
    {
        #region crypto
        /// <summary>
        /// Win32 import that converts a string SID into a native SID pointer; SetLastError lets a
        /// caller read the failure code through Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool ConvertStringSidToSid(string StringSid, out IntPtr ptrSid);

        #endregion crypto

        #region init static
        /// <summary>
        /// Set by Init(string). It stays null when loading fails, and Logon's default branch,
        /// Logoff and cyviRixDirectorySearch call it without a null check.
        /// </summary>
        [NonSerializedAttribute]
        public static IExternalcyviRixSecurityProvider securityProviderExt;
        /// <summary>
        /// Created and started by Init(string); each tick runs clearTimer_Elapsed over every
        /// session.
        /// </summary>
        [NonSerialized]
        private static System.Timers.Timer clearTimer;
        /// <summary>
        /// Set by Init(IMobileApiService); while it is null, LogonMobile returns false with empty
        /// out values.
        /// </summary>
        [NonSerializedAttribute]
        static IMobileApiService _mobileApiService;
        /// <summary>
        /// A null or empty type name selects the directory provider cyviRixSecurityProviderAD;
        /// otherwise TypeResolver builds the named type. Load errors are logged and swallowed so
        /// startup continues, and the sweep timer starts either way.
        /// </summary>
        public  static void Init(string securityProviderAQN)
        {
            if(logger.IsInfoEnabled)
                logger.Info("Loading IExternalcyviRixSecurityProvider from: " + securityProviderAQN);

            try
            {

                if (string.IsNullOrEmpty(securityProviderAQN))
                {
                    securityProviderExt = new cyviRixSecurityProviderAD();
                }
                else
                {
                    Object o = global::Framework.Activation.TypeResolver.CreateInstance(securityProviderAQN, new object[] {});
                    // The "as" cast leaves the field null when the created object doesn't
                    // implement the provider interface; the null check below logs that case.
                    securityProviderExt = o as IExternalcyviRixSecurityProvider;
                }
            }
            catch (Exception e)
            {
                Logging.LogException("SecurityInit() error loading IExternalcyviRixSecurityProvider", e);
            }

            if (securityProviderExt == null)
            {
                Logging.LogMessage(logger, "Unable to load the IExternalcyviRixSecurityProvider from : " + securityProviderAQN);
            }

            // 60000 ms, so sessions are swept once a minute.
            clearTimer = new Timer(60000);
            clearTimer.Elapsed+=new ElapsedEventHandler(clearTimer_Elapsed);
            clearTimer.Start();
            
        }
        public static void Init(IMobileApiService mobileApiService)
        {
            _mobileApiService = mobileApiService;
        }
        [NonSerialized]
        protected static ILog logger = Logging.MyLogger;
        [NonSerialized]
        private TraceSource logLogon = new TraceSource("Logon");
        [NonSerialized]
        private static SessionState _sessionState = new SessionState();
        #endregion init static

        #region object properties
        /// <summary>
        /// Returns Guid.Empty when there is no session id, no session, or no "UserPRMUid" entry.
        /// LoadAccessControl and Logon's smart-card branches write this key.
        /// </summary>
        public static Guid GetSessionUserPRMUid( )
        {
            Guid userPRMUid = Guid.Empty;
            object oUserPRMUid = SessionGetData("UserPRMUid");
            if (oUserPRMUid != null)
                userPRMUid = (Guid)oUserPRMUid;
            return userPRMUid;
        }

        /// <summary>
        /// Get session id for current service method invocation 
        /// </summary>
        /// <returns></returns>
        public static string GetRemoteSessionId()
        {
            string remoteSessionId = null;
            if (OperationContext.Current != null)
            {
                MessageHeaders headers = OperationContext.Current.IncomingMessageHeaders;
                // Looks for a SOAP header named "CustomSessionId" in the empty namespace. Only
                // when it is absent and the call is a web request is the HTTP header of the same
                // name read. Outside a service call the result is null.
                int idx = headers.FindHeader("CustomSessionId", "");
                if (idx == -1 && WebOperationContext.Current != null)
                {
                    remoteSessionId = WebOperationContext.Current.IncomingRequest.Headers.Get("CustomSessionId");
                }
                // A SOAP header, when present, takes precedence over the HTTP header.
                if (idx != -1)
                {
                    remoteSessionId = headers.GetHeader<string>(idx);
                }
            }

            return remoteSessionId;
        }
        /// <summary>
        /// Writes into the caller's own session; the overload below throws ApplicationException
        /// when the call carries no session id.
        /// </summary>
        public static void SessionSetData(string key, object value)
        {

            string sessionId = GetRemoteSessionId();
            
            SessionSetData(sessionId, key, value);
        }

        public static void SessionSetData(string id, string key, object value)
        {
            // An empty id means the caller isn't connected, so no session may be created for it.
            if (string.IsNullOrEmpty(id))
            {
                throw new ApplicationException("Attempt to set Session Data while not connected.");
            }

            SessionState.SessionData sd = _sessionState.GetSessionData(id);

            // if the session data doesn't exist, create it
            if (sd == null)
            {
                // The first write for an id creates the session with empty defaults for every key
                // the listing and the sweep read. Refresh is set to now so the sweep doesn't
                // expire it at once, and State is empty so it is never marked Disconnected until
                // something sets it to Online.
                sd = new SessionState.SessionData();
                sd["UserName"] = "";
                sd["UserSID"] = "";
                sd["UserDomain"] = "";
                sd["Hostname"] = "";
                sd["IP"] = "";
                sd["State"] = "";
                sd["Date"] = "";
                sd["Refresh"] = DateTime.Now;
                sd["SessionID"] = id; 
                _sessionState.SetSessionData(id, sd);
            }

            // Overwrites any existing value, so the last write for a key wins.
            sd[key] = value;
        }
        /// <summary>
        /// Gets Session Data for current object method call using intercepted HTTP headers.
        /// </summary>
        /// <param name="key"></param> 
        /// <returns></returns>
        public static object SessionGetData(string key)
        {
            string sessionId = GetRemoteSessionId();
            // Reading is lenient where writing is strict: no session id or no session gives null
            // instead of an exception.
            if (string.IsNullOrEmpty(sessionId))
            {
                return null;
            }

            SessionState.SessionData sd = _sessionState.GetSessionData(sessionId);
            if (sd == null)
            {
                return null;
            }
            return sd[key];
        }

        public static SessionState.SessionData GetSessionState(string id)
        {
            // Returns null both for an empty id and for an id with no session; VerifyAuthenticated
            // uses the null to spot a session's first call.
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }

            SessionState.SessionData sd = _sessionState.GetSessionData(id);
            return sd;

        }
        public static List<string> SessionDataList()
        {
            List<string> retVal = new List<string>();
            SessionState.SessionData[] sdList = _sessionState.GetSessionDataList();

            foreach (SessionState.SessionData sd in sdList)
            {
                // One line per session in the form "User: name - state  Date ...  Refresh ...
                // Hostname: ...  IP: ...", using whatever values the session holds.
                retVal.Add(string.Format("User: {0} - {1}  Date {2}  Refresh {3}  Hostname: {4}  IP: {5}",
                    sd["UserName"], sd["State"], sd["Date"], sd["Refresh"],
                    sd["Hostname"], sd["IP"]));
            }
            return retVal;
            
        }
        /// <summary>
        /// Ages each session by its Refresh time. Example with Refresh at 09:00: an Online session
        /// becomes Disconnected on the first tick after 09:30, Offline on the first tick after
        /// 14:00 (300 minutes), and is removed on the tick after that. A Disconnected session only
        /// moves on at the 300-minute mark. VerifyAuthenticated resets Refresh and State on every
        /// checked call.
        /// </summary>
        protected static void clearTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Dictionary<string,SessionState.SessionData> sessions = _sessionState.GetSessionList();
            foreach (var k in sessions.Keys)
            {
                SessionState.SessionData sd = sessions[k];
                string id = k;
                string s = sd["State"] as string;
                // Offline sessions, whether set by Logoff or by the 300-minute rule, are removed
                // on the next tick, so they can last up to a minute.
                if (!string.IsNullOrEmpty(s) && (s == "Offline"))
                {
                    _sessionState.RemoveSessionData(k);
                }
                else if (sd["Refresh"] != null)
                {
                    DateTime time = (DateTime)sd["Refresh"];
                    if (DateTime.Now.CompareTo(time.AddMinutes(300)) > 0)
                    {
                        sd["State"] = "Offline";
                    }
                    else if (DateTime.Now.CompareTo(time.AddMinutes(30)) > 0 && !string.IsNullOrEmpty(s) && s == "Online")
                    {
                        sd["State"] = "Disconnected";
                    }
                }
            }
        }

        #endregion object properties

        #region help methods
        /// <summary>
        /// Opens its own context on the given server and database, then runs the same check as the
        /// overload below.
        /// </summary>
        public static Guid GetConnectedPersonUid(string dbserver, string db, Guid userPRMUid)
        {
            DBContext dbCtx = new DBContext(dbserver, db);

            using (ObjectContext objectContext = dbCtx.GetObjectContext("GetConnectedPersonUid", true))
            {
                return GetConnectedPersonUid(objectContext, userPRMUid);
            }
        }

        /// <summary>
        /// Gets the person_uid for the signed-on user at the server. 
        /// </summary>
        /// <param name="objectContext"></param>
        /// <returns></returns>
        public static Guid GetConnectedPersonUid(ObjectContext objectContext, Guid userPRMUid)
        {
            //must browse through the list of users to relate SID to person_id
            string sid = GetSessionUserSID();
            // GetSessionUserSID above throws NotAuthenticatedException when the session has no
            // SID, so this check needs a logged-on session.
            if(logger.IsDebugEnabled)
                logger.Debug("Trying to validate user " + userPRMUid.ToString() + " with SID " + sid);
            // now lookup their person_uid
            DbObjectContextCommand cmd = new DbObjectContextCommand("SELECT PersonUid FROM UserPRM WHERE (SID = @Sid OR LocalSid = @Sid ) AND PersonUid = @UserPRMUid");
            cmd.AddParameter("@Sid", sid);
            cmd.AddParameter("@UserPRMUid", userPRMUid);
            // The session SID may match either the domain SID or the LocalSid column, and
            // PersonUid must also equal the given uid. The result is therefore that same uid or
            // nothing.
            object result = objectContext.ExecuteScalar(cmd);
            // Reuses the parameter as the result: it becomes Guid.Empty unless the row was found.
            // For example, a uid owned by a different SID comes back as Guid.Empty.
            userPRMUid = Guid.Empty;
            if (result != null)
                userPRMUid = (Guid)result;

            return userPRMUid;
        }
        #endregion help methods

        #region verify authentication
        /// <summary>
        /// Verifies authenticated Identity of connected user.
        /// 
        /// If the user is not authenticated a NotAuthenticatedException will be thrown.
        /// </summary>
        public static void VerifyAuthenticated()
        {
            // Outside a WCF call there is no caller to check, so it returns without throwing.
            if (OperationContext.Current == null)
                return;

            object o;
            // A request property "Prm_DoNotVerifyAuthenticate" set to true skips every check
            // below, including the Refresh and State update.
            if(OperationContext.Current.RequestContext != null
               && OperationContext.Current.RequestContext.RequestMessage != null
               && OperationContext.Current.RequestContext.RequestMessage.Properties != null
               && OperationContext.Current.RequestContext.RequestMessage.Properties.TryGetValue("Prm_DoNotVerifyAuthenticate", out o)
               && o is bool && (bool) o )
            {
                return;
            }
           if (OperationContext.Current != null && OperationContext.Current.IncomingMessageHeaders != null)
           {
               string remoteSessionId = GetRemoteSessionId();
               // Only for a session id the store doesn't know yet: it builds the session from the
               // PRM_SID and PRM_UserName headers. This happens only when both headers exist and
               // the header SID matches the caller's Windows identity SID, ignoring case.
               // Otherwise nothing is stored and the user-name check below fails.
               if (!string.IsNullOrEmpty(remoteSessionId) && GetSessionState(remoteSessionId) == null)
               {
                   if (OperationContext.Current.IncomingMessageHeaders.FindHeader("PRM_SID", "" ) >= 0 &&
                       OperationContext.Current.IncomingMessageHeaders.FindHeader("PRM_UserName", "") >= 0)
                   {
                       string clientUserSID = OperationContext.Current.IncomingMessageHeaders.GetHeader<string>("PRM_SID", "");
                       string clientUserName = OperationContext.Current.IncomingMessageHeaders.GetHeader<string>("PRM_UserName", "");
                       WindowsIdentity callerIdentity = ServiceSecurityContext.Current != null ? ServiceSecurityContext.Current.WindowsIdentity : null;
                       if (callerIdentity != null && callerIdentity.User != null &&
                           string.Equals(callerIdentity.User.Value, clientUserSID, StringComparison.OrdinalIgnoreCase))
                       {
                           SessionSetData(remoteSessionId, "UserSID", clientUserSID);
                           SessionSetData(remoteSessionId, "UserName", clientUserName);
                           SessionSetData(remoteSessionId, "IP", CallingClientIPAddress);
                       }
                   }
               }
           }
           // This is the actual check: GetSessionUserName throws NotAuthenticatedException when
           // the session has no user name. It also throws when there is no session id; the
           // returned name itself is discarded.
           GetSessionUserName();
           // Reached only after the check passes; setting Refresh and Online restarts the sweep's
           // 30- and 300-minute clocks.
           SessionSetData("Refresh", DateTime.Now);
           SessionSetData("State", "Online");
           
        }
        
        public static string GetSessionUserSID()
        {
            // Logon stores "Unknown SID" when the provider gave none, so a successful logon always
            // passes this check.
            string v = SessionGetData("UserSID") as string;
            if(string.IsNullOrEmpty(v))
                throw new NotAuthenticatedException("The user is not logged in. Please restart the application and login.");

            return v;
        }

        public static string GetSessionUserName()
        {
            string v = SessionGetData("UserName") as string;
            if(string.IsNullOrEmpty(v))
                throw new NotAuthenticatedException("The user is not logged in. Please restart the application and login.");
            return v;
        }

        public static string GetConnectedUri()
        {
            // Returns the host name the client sent at logon (or "Unknown Hostname"), not an
            // address; it is null when the call has no session.
            return SessionGetData("Hostname") as string;
        }

        /// <summary>
        /// Gets IP address of the client connected to. The remote endpoint is used first,
        /// then the X-Forwarded-For header of an HTTP request.
        /// </summary>
        /// <returns></returns>
        protected static string CallingClientIPAddress
        {
            get
            {
                string ipAddress = "0.0.0.0";
                OperationContext oc = OperationContext.Current;
                if (oc != null)
                {
                    MessageProperties op = oc.IncomingMessageProperties;
                    if (op != null)
                    {
                        if (op.Keys.Contains(RemoteEndpointMessageProperty.Name))
                        {
                            // TCP
                            var remoteEndpoint
                                = op[RemoteEndpointMessageProperty.Name] as RemoteEndpointMessageProperty;
                            if (remoteEndpoint != null)
                            {
                                // For example, an endpoint at port 51234 gives "address:51234";
                                // the port is part of the stored value.
                                ipAddress
                                    = string.Format("{0}:{1}",
                                                    remoteEndpoint.Address,
                                                    remoteEndpoint.Port);
                            }
                        }
                        if (ipAddress == "0.0.0.0")
                        {
                            if (op.Keys.Contains(HttpRequestMessageProperty.Name))
                            {
                                // HTTP
                                var httpEndpoint
                                    = op[HttpRequestMessageProperty.Name] as HttpRequestMessageProperty;
                                if (httpEndpoint != null && httpEndpoint.Headers["X-Forwarded-For"] != null)
                                {
                                    // The raw header value is stored as given, so a header listing
                                    // several addresses is kept whole.
                                    ipAddress = httpEndpoint.Headers["X-Forwarded-For"];
                                }
                            }
                        }
                        if (ipAddress == "0.0.0.0")
                        {
                            foreach (var key in op.Keys)
                            {
                                System.Diagnostics.Trace.WriteLine("messageProperties.Key = " + key + " " + op[key].ToString());
                            }
                        }
                    }
                }
                return ipAddress;
            }
        }

        /// <summary>
        /// Exposes the store's session list keyed by session id, as returned by GetSessionList.
        /// </summary>
        public static Dictionary<String, SessionState.SessionData> SessionState
        {
            get
            {
                return _sessionState.GetSessionList();
            }
        }
        #endregion verify authentication

        #region ISECURITYMANAGER - CONTRACT IMPLEMENTATION 
        
        string ISecurityManager.GetSessionId()
        {
            // Gives the client the id taken from its own headers, or null outside a service call.
            return GetRemoteSessionId();
        }
        
        /// <summary>
        /// Logon the user.
        /// Check against PRM configured authentication source.
        /// </summary>
        /// <param name="userCred"></param>
        /// <returns></returns>
        bool ISecurityManager.Logon(ref UserCredentials userCred)
        {

            bool bLogonSuccess = false;
            
            // Written before authentication so the failure audit at the end can report the host
            // through GetConnectedUri. It also needs a session id: without one SessionSetData
            // throws ApplicationException before any authentication is tried.
            SessionSetData("Hostname",
                           string.IsNullOrEmpty(userCred.Hostname) ? "Unknown Hostname" : userCred.Hostname);
            
            if (userCred.CredentialType == UserCredentials.CredentialTypes.Database)
            {
                // Database credentials are checked by DatabaseAuthenticator, which receives
                // userCred by reference.
                bLogonSuccess = DatabaseAuthenticator.Logon(ref userCred);

                if (bLogonSuccess && logLogon.Switch.ShouldTrace(TraceEventType.Information))
                    logLogon.TraceInformation("LogonDBAuth - User:{0}, Connection:{1}, IP:{2}",
                                              userCred.UserName, 
                                              userCred.ConnectionURI,
                                              GetConnectedUri());
            }
            else if (userCred.CredentialType == UserCredentials.CredentialTypes.SCAuth) // smart card auth
            {
                // Smart-card challenge-response. The session's UserPRMUid is then set to
                // KnownUser.SystemUser whatever the outcome.
                bLogonSuccess = ChallengeResponseAuthenticator.Logon(ref userCred);

                if (bLogonSuccess && logLogon.Switch.ShouldTrace(TraceEventType.Information))
                    logLogon.TraceInformation("LogonCRAuth - Connection:{0}, IP:{1}",
                                              userCred.ConnectionURI,
                                              GetConnectedUri());

                SessionSetData("UserPRMUid", KnownUser.SystemUser);

                // With a database string, the result is written into the ListCacheMachine row
                // whose URL equals the user name. The value takes the form "MM/dd/yyyy hh:mm:ss tt
                // - Logon Successful" or "... - Logon Failed".
                if (!string.IsNullOrEmpty(userCred.DbContextString))
                {
                    DBContext dbContext = new DBContext(userCred.DbContextString);

                    using (ObjectContext serverContext = dbContext.GetObjectContext("SecurityManager::Logon", true))
                    {
                        DbObjectContextCommand cmd = new DbObjectContextCommand("UPDATE ListCacheMachine SET Status = @flag WHERE URL = @username");
                        cmd.AddParameter("@username",userCred.UserName);
                        string logonStatus = string.Format("{0} - {1}", DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss tt"),
                                                            (bLogonSuccess) ? "Logon Successful" : "Logon Failed");
                        cmd.AddParameter("@flag",logonStatus);
                        serverContext.ExecuteNonQuery(cmd);
                    }
                }


            }
            else if (userCred.CredentialType == UserCredentials.CredentialTypes.SACAForPersonPRM) // smart card replacement part 1
            {
                // Same authenticator as SCAuth, and the session again gets KnownUser.SystemUser,
                // but no ListCacheMachine status is written.
                bLogonSuccess = ChallengeResponseAuthenticator.Logon(ref userCred);
                if (bLogonSuccess && logLogon.Switch.ShouldTrace(TraceEventType.Information))
                    logLogon.TraceInformation("LogonCRAuth - Connection:{0}, IP:{1}",
                                              userCred.ConnectionURI,
                                              GetConnectedUri());

                SessionSetData("UserPRMUid", KnownUser.SystemUser);
            }
            else if (userCred.CredentialType == UserCredentials.CredentialTypes.SACAForPersonPRMViaSID)// smart card replacemt part 2
            {
                // This branch sets success without calling an authenticator; the session below
                // then takes the user name, SID and domain from userCred as sent.
                bLogonSuccess = true;
                if (bLogonSuccess && logLogon.Switch.ShouldTrace(TraceEventType.Information))
                    logLogon.TraceInformation("LogonSIDAuth - Connection:{0}, IP:{1}",
                                              userCred.ConnectionURI,
                                              GetConnectedUri());
            }
            else
            {
                // Every other credential type goes to the provider loaded by Init(string).
                bLogonSuccess = securityProviderExt.Logon(ref userCred);

                if (bLogonSuccess)
                {
                    #region log
                    if (logLogon.Switch.ShouldTrace(TraceEventType.Information))
                    {
                        logLogon.TraceInformation("User Logged on " + userCred.UserName +
                                                    " SID:" + userCred.SID +
                                                    ", Domain:" + userCred.Domain +
                                                    ", IP:" + GetConnectedUri());
                    }


                    #endregion log


                    //PASSWORD EXPIRATION CHECK  after this check the user is logged in;
                    try
                    {
                        // Each setting is read from ListProductParameter when userCred has a
                        // database string. The defaults (1 day for the forced change, 14 days for
                        // the warning) apply when there is no string or no row.
                        int passwordExpireDaysCheckParm = GetSecurityManagerParameter(userCred, "PasswordExpirationDaysCheck", 1);

                        int userExpDays = securityProviderExt.GetPasswordExpiration(userCred.Domain, userCred.UserName);

                        DateTime passwordResetDateTime = GetSecurityManagerParameter(userCred, "PasswordResetDate");
                        // DateTime.MinValue means no reset date is configured, and that disables
                        // the forced-change rule below.
                        bool resetDateEnabled = !passwordResetDateTime.Equals(DateTime.MinValue);

                        DateTime passwordlastChanged = securityProviderExt.GetPasswordLastChanged(userCred.Domain, userCred.UserName);

                        int passwordExpireWarningDaysParm = GetSecurityManagerParameter(userCred, "PasswordExpirationWarningCheck", 14);

                        if (logLogon.Switch.ShouldTrace(TraceEventType.Information))
                        {
                            logLogon.TraceInformation(" PasswordResetDate:" + (resetDateEnabled ? passwordResetDateTime.ToString() : "None") + " " +
                                                String.Format("LastChangedDate:{0} ExpirationDays:{1} PasswordExpirationDaysCheck:{2}",
                                                               passwordlastChanged, userExpDays, passwordExpireDaysCheckParm));
                        }


                        // Forcing a change needs a configured reset date, a connection that isn't
                        // a cache connection, and an expiry count other than -1. With the default
                        // check of 1 day, userExpDays of 1 forces a change. So does a password
                        // last changed before the reset date.
                        if (resetDateEnabled && !userCred.IsCacheConnection && userExpDays != -1)
                        {
                            if ((userExpDays > 0 && userExpDays <= passwordExpireDaysCheckParm) || //password has already expired because of setting at AD
                                passwordlastChanged < passwordResetDateTime                        //password is older than the password reset date setting
                                )
                            {
                                userCred.ForceChangePassword = true;
                                if (logLogon.Switch.ShouldTrace(TraceEventType.Information))
                                    logLogon.TraceInformation(" " + userCred.UserName + " force change password returned.");
                                // Returns early with success, so the session block below is
                                // skipped. The session keeps no UserName or SID, and later
                                // GetSessionUserName/GetSessionUserSID calls throw until a logon
                                // passes this check.
                                return bLogonSuccess;
                            }
                        }


                        if (passwordExpireWarningDaysParm > 0)
                        {
                            if (logLogon.Switch.ShouldTrace(TraceEventType.Information))
                            {
                                logLogon.TraceInformation(String.Format(" {0} password expires in {1} day(s).  The warning is set to {2} day(s).", userCred.UserName, userExpDays, passwordExpireWarningDaysParm));
                            }
                            // With the default warning of 14 days, userExpDays 10 sets
                            // PasswordExpirationInDays to 10, while 20 sets -1. When the warning
                            // setting is 0 or less, the field is left as it was.
                            if (userExpDays >= 0 && userExpDays <= passwordExpireWarningDaysParm)
                            {
                                userCred.PasswordExpirationInDays = userExpDays;
                            }
                            else
                            {
                                userCred.PasswordExpirationInDays = -1;
                            }
                        }
                        else
                        {
                            if (logLogon.Switch.ShouldTrace(TraceEventType.Information))
                                logLogon.TraceInformation(String.Format("Password warning is disabled and set to {0} day(s).", passwordExpireWarningDaysParm));
                        }
                    }
                    catch (Exception e)
                    {
                        if (logLogon.Switch.ShouldTrace(TraceEventType.Information))
                        {
                            logLogon.TraceInformation("Password warning is disabled: " + e.Message);
                        }
                        // Any failure in these checks leaves the logon successful; -2 and the
                        // exception message tell the client the expiry data couldn't be read.
                        userCred.PasswordExpirationException = e.Message;
                        userCred.PasswordExpirationInDays = -2;
                    }
                }
            }

            // if authenticated, record in session
            if (bLogonSuccess)
            {
                string remoteSessionId = GetRemoteSessionId();

                // set user name
				SessionSetData("UserName",
                               string.IsNullOrEmpty(userCred.UserName) ? "Unknown User" : userCred.UserName);
				// set sid
                SessionSetData("UserSID",
					           string.IsNullOrEmpty(userCred.SID) ? "Unknown SID" : userCred.SID);
                // set user domain
                SessionSetData("UserDomain",
					           string.IsNullOrEmpty(userCred.Domain) ? "" : userCred.Domain);
                // set hostname
                SessionSetData("Hostname",
                               string.IsNullOrEmpty(userCred.Hostname) ? "Unknown Hostname" : userCred.Hostname);
                // set ip
                SessionSetData("IP", CallingClientIPAddress);

                SessionSetData("State", "Online");
                SessionSetData("Date", DateTime.Now);
                SessionSetData("Refresh", DateTime.Now);
                SessionSetData("SessionID", remoteSessionId);
            }
                        else if (!string.IsNullOrEmpty(userCred.DbContextString))
            {
                                  // A failed logon is audited only when a database string was
                                  // given, and it is recorded under KnownUser.SystemUser because
                                  // the user isn't known.
                                  DBContext dbContext = new DBContext(userCred.DbContextString);

                // audit failed login attempt
                SecurityAudit.WriteAuditEntry(dbContext, 
												KnownUser.SystemUser, 
                                                string.Format("The user {0} failed authentication",
                                                               string.IsNullOrEmpty(userCred.UserName) ? "unknown user" : userCred.UserName) ,
                                                GetConnectedUri());
            }
            

            return bLogonSuccess;
        }

        /// <summary>
        /// Logs the user on to the mobile APIs and generates a session token when appropriate.  Also supplies the 
        /// port to use for the mobile APIs.
        /// </summary>
        bool ISecurityManager.LogonMobile(Guid userUid, string workstation, IDBContext dbContext, bool isReplicationDb,
                    out int port, out bool ssl, out string jsonWebToken, out string remoteSessionId, out string mobileAPIKey)
        {
            // If the mobile API port is 0 or we have not been provided an IMobileApiService, then we are not hosting mobile APIs and we should return false.
            if (ServerRuntimeContext.CurrentRuntimeContext.MobileAPIPort == 0 || _mobileApiService == null)
            {
                // Out parameters must be assigned on every path, so the not-hosted case returns
                // zero, false and nulls.
                port = 0;
                ssl = false;
                jsonWebToken = null;
                remoteSessionId = null;
                mobileAPIKey = null;
                
                return false;
            }

            // Use the current remote session id for the mobile logon.
            remoteSessionId = GetRemoteSessionId();

            // Get the port to use for the mobile APIs and whether to use ssl:
            port = ServerRuntimeContext.CurrentRuntimeContext.MobileAPIPort;
            // The port, SSL flag and API key come from the server runtime settings. The token
            // below gets null server and database names when dbContext is null.
            ssl = ServerRuntimeContext.CurrentRuntimeContext.MobileAPISettings.Ssl;

            // Generate a web token for the mobile logon.
            jsonWebToken = _mobileApiService.GetJsonWebToken(
                userUid,
                remoteSessionId,
                workstation,
                dbContext?.Server,
                dbContext?.Database,
                isReplicationDb);

            // Get the API Key to be used to make mobile API calls
            mobileAPIKey = ServerRuntimeContext.CurrentRuntimeContext.MobileAPIKey;

            // True means mobile APIs are hosted and a token was generated. remoteSessionId can
            // still be null when the call carried no session header.
            return true;
        }

        void ISecurityManager.Logoff()
        {
			// Marking the session Offline lets the next sweep remove it. Without a session id this
			// throws before the provider's Logoff runs.
			SessionSetData("State", "Offline");
			securityProviderExt.Logoff();
        }

        UserDirectoryEntry[] ISecurityManager.cyviRixDirectorySearch(IDBContext dbContext, UserDirectoryEntry searchParms)
        {
            //safety, if null
            if (dbContext == null || searchParms == null)
            {
                // With a missing context or search parameters the client's channel is aborted and
                // null is returned instead of throwing.
                OperationContext.Current.Channel.Abort();
                return null;
            }

            using (ObjectContext objectContext = dbContext.GetObjectContext("SecurityManager", true))
            {
                DbObjectContextCommand cmd = new DbObjectContextCommand("SELECT StringValue FROM ListProductParameter WHERE ParameterName = @ParameterName");
                cmd.AddParameter("@ParameterName", "DirectorySearchOU");
                // A non-empty DirectorySearchOU product parameter replaces the caller's SearchOU
                // on the same object before the provider search.
                string searchOU = objectContext.ExecuteScalar(cmd) as string;
                if (!string.IsNullOrEmpty(searchOU))
                    searchParms.SearchOU = searchOU;
            }

            return securityProviderExt.cyviRixDirectorySearch(searchParms);
        }

        public DateTime GetSecurityManagerParameter(UserCredentials Credentials, String ParameterName)
        {
            // Without a database string, or with no matching row, the result is DateTime.MinValue;
            // Logon reads that as "not configured".
            if (!string.IsNullOrEmpty(Credentials.DbContextString))
            {
                DBContext dbcontext = new DBContext(Credentials.DbContextString);

                using (ObjectContext objectContext = dbcontext.GetObjectContext("SecurityManager", true))
                {
                    DbObjectContextCommand cmd = new DbObjectContextCommand("SELECT DateTimeValue FROM ListProductParameter WHERE ParameterName = @ParameterName");
                    cmd.AddParameter("@ParameterName", ParameterName);

                    Object o = objectContext.ExecuteScalar(cmd);

                    return (null == o) ? DateTime.MinValue : (DateTime)o;
                }
            }

            return DateTime.MinValue;
        }

        public int GetSecurityManagerParameter(UserCredentials Credentials, String ParameterName, Int32 DefaultValue)
        {
            // Same lookup as the DateTime overload but on IntegerValue; DefaultValue covers both a
            // missing database string and a missing row.
            if (!string.IsNullOrEmpty(Credentials.DbContextString))
            {
                DBContext dbcontext = new DBContext(Credentials.DbContextString);

                using (ObjectContext objectContext = dbcontext.GetObjectContext("SecurityManager", true))
                {
                    DbObjectContextCommand cmd = new DbObjectContextCommand("SELECT IntegerValue FROM ListProductParameter WHERE ParameterName = @ParameterName");
                    cmd.AddParameter("@ParameterName", ParameterName);

                    Object o = objectContext.ExecuteScalar(cmd);

                    return (o == null) ? DefaultValue : (int)o;
                    }
                }

            return DefaultValue;
        }
        public bool SetUserPRMLocalData(IDBContext dbContext, string localSID, string localLogin)
        {
            using (ObjectContext objectContext = dbContext.GetObjectContext("SetUserPRMLocalData", true))
            {
                // Updates the UserPRM row whose domain SID equals the session's SID;
                // GetSessionUserSID throws NotAuthenticatedException when the session has none.
                string cmd = string.Format("UPDATE UserPRM Set LocalLogin=@localLogin, LocalSID=@localSID WHERE SID = @Sid");
                DbObjectContextCommand dbCmd = new DbObjectContextCommand(cmd);
                dbCmd.AddParameter("@localSID", localSID);
                dbCmd.AddParameter("@localLogin", localLogin);
                dbCmd.AddParameter("@Sid", SecurityManager.GetSessionUserSID());

                int i = objectContext.ExecuteNonQuery(dbCmd);
                // True only when exactly one row changed: zero matches and several matches both
                // give false.
                return (i == 1);
            }
        }

        #endregion ISECURITYMANAGER - CONTRACT IMPLEMENTATION 
    }
}
