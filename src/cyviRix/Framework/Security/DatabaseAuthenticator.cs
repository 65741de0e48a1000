/*
 * Authenticates a user against the database named in the connection URI and returns whether the
 * logon is allowed. Logon runs the AuthenticateWebUser procedure with the user name and password
 * under the read-only anonymous known user, treats a Guid result as a match, and loads access
 * control for that Guid to decide the outcome. Two helpers build an XML audit entry, write it
 * through the same object context and commit it, one for each case Logon chooses to audit.
 */
using System;
using System.Collections.Specialized;
using System.Web;
using Neo.Core;
using Neo.Core.Util;
using Neo.Database;
using cyviRix.Framework.Context;
using cyviRix.Framework.Interfaces;
using cyviRix.Framework.Util;

namespace cyviRix.Framework.Security {
    class DatabaseAuthenticator {
        public static bool Logon(ref UserCredentials userCred) {
            bool result = false;
			// Logon needs a server runtime context and throws before touching the database if
			// there is none.
			ServerRuntimeContext rc = ServerRuntimeContext.CurrentRuntimeContext;
			if (rc == null) {
				throw new ApplicationException("Unable to get server runtime context -- are you calling this from the client?");
			}
            // For the whole block, the thread's current user uid is the read-only anonymous known
            // user. KnownUserCall puts back the previous value on dispose, even when an exception
            // below escapes.
            using (KnownUserCall kuc = new KnownUserCall(KnownUser.ReadOnlyAnonymousUser)) {
                if (string.IsNullOrEmpty(userCred.ConnectionURI) == false) {
                    // The whole URI string is parsed as a query string. Both dbServer and dbName
                    // must be present, because a missing key gives null and Replace then throws.
                    // Single quotes are stripped from both values before they build the DBContext.
                    NameValueCollection values = HttpUtility.ParseQueryString(userCred.ConnectionURI);
                    string server = values["dbServer"].Replace("'", "");
                    string database = values["dbName"].Replace("'", "");

                    DBContext dbCtx = new DBContext(server, database);
                    using (ObjectContext occ = dbCtx.GetObjectContext("DatabaseAuthenticator", true)) {
                        DbObjectContextCommand oCtxCmd = new DbObjectContextCommand("EXEC AuthenticateWebUser @username, @passHash");
                        oCtxCmd.AddParameter("@username", userCred.UserName);
                        // The password is passed unchanged as @passHash; no hashing happens here.
                        oCtxCmd.AddParameter("@passHash", userCred.Password);
                        object gotIt = occ.ExecuteScalar(oCtxCmd);
                        // Only a Guid scalar counts as a match. Null, DBNull or any other type
                        // leaves result false.
                        if (gotIt is Guid) {
                            //Load Access Control
                            LoadAccessControl lac = new LoadAccessControl();
                            lac.LoadAccessControlServer(dbCtx, (Guid)gotIt, true, true);
                            // SID is set even when LogonAllowed turns out false, so the return
                            // value, not the SID, tells whether the logon succeeded.
                            userCred.SID = ((Guid)gotIt).ToString();
                            // the logon is granted as the audit says: where the user's logon permission allows it
                            result = lac.LogonAllowed;
                            // Guid.ToString() gives lowercase hex, so the case-insensitive compare
                            // is what lets the uppercase literal match.
                            if (String.Compare(gotIt.ToString(), "03318404-0BE0-4963-92E9-6C673EA541EB", true) == 0) {
                                //It's the anonymous user.  We must audit anonymous logins.
                                anonymousLoginRequestGranted(occ, userCred.UserName, userCred.Password, userCred.Hostname, userCred.HostIPAddress);
                            }
                        }
                        else {
                            // The comparison ignores case. Any other failed password writes no
                            // audit entry.
                            if (string.Compare(userCred.Password, "DAA86147D90102B46804A49E717020B11B4C204C", true) == 0) {
                                // Create the auditing entry for the failed login assistance request
                                loginAssistanceRequestFailed(occ, userCred.UserName, userCred.Hostname, userCred.HostIPAddress);
                            }
                        }
                    }
                }
                else {
                    // A null or empty URI raises an exception rather than returning false.
                    throw new ApplicationException("Database Authenticator Logon requires a connection URI.");
                }
            }
            return result;
        }

        /// <summary>
        /// User-supplied fields go through HtmlEncode, so characters such as &lt; and &amp; become
        /// entities, and each value is wrapped in square brackets. The date is local time on a
        /// 12-hour clock with an AM/PM marker.
        /// </summary>
        protected static void loginAssistanceRequestFailed(ObjectContext occ, string sUsername, string sHostName, string sHostIPAddress) {
            string auditXML = "<Audit>";
            auditXML = auditXML + "<Date>[" + System.DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss tt") + "]</Date>";
            auditXML = auditXML + "<UserName>[" + HttpUtility.HtmlEncode(sUsername) + "]</UserName>";
            auditXML = auditXML + "<HostName>[" + HttpUtility.HtmlEncode(sHostName) + "]</HostName>";
            auditXML = auditXML + "<HostIPAddress>[" + HttpUtility.HtmlEncode(sHostIPAddress) + "]</HostIPAddress>";
            auditXML = auditXML + "<Description>Password reset failed for a Patient Portal user.  UserName was not found by AuthenticateWebUser.</Description>";
            auditXML = auditXML + "</Audit>";

            // The audit writer is reached through its type and method names as strings.
            VirtualStaticMethodCall.Invoke("cyviRix.Framework.Audit.Auditing",
                "WriteAuditExt",
                occ,
                auditXML,
                Guid.Empty,
                Guid.Empty,
                "security",
                "Password reset failed for a Patient Portal user.",
                string.Empty);

            occ.SaveChanges(true, 30);
        }

        protected static void anonymousLoginRequestGranted(ObjectContext occ, string sUsername, string sPassword, string sHostName, string sHostIPAddress) {
            string auditXML = "<Audit>";
            auditXML = auditXML + "<Date>[" + System.DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss tt") + "]</Date>";
            auditXML = auditXML + "<UserName>[" + HttpUtility.HtmlEncode(sUsername) + "]</UserName>";
            // The password itself is never written. A non-empty one shows as eight asterisks, so
            // not even its length is recorded.
            auditXML = auditXML + "<PassWord>[" + (string.IsNullOrEmpty(sPassword) ? string.Empty : "********") + "]</PassWord>";
            auditXML = auditXML + "<HostName>[" + HttpUtility.HtmlEncode(sHostName) + "]</HostName>";
            auditXML = auditXML + "<HostIPAddress>[" + HttpUtility.HtmlEncode(sHostIPAddress) + "]</HostIPAddress>";
            auditXML = auditXML + "<Description>Anonymous Patient Portal login request granted.</Description>";
            auditXML = auditXML + "</Audit>";

            VirtualStaticMethodCall.Invoke("cyviRix.Framework.Audit.Auditing",
                "WriteAuditExt",
                occ,
                auditXML,
                Guid.Empty,
                Guid.Empty,
                "security",
                "Anonymous Patient Portal login request granted.",
                string.Empty);

            occ.SaveChanges(true, 30);
        }
    }
}
