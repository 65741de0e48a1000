/*
 * An IIdentity whose values are fixed at construction and exposed read-only. Besides the name and
 * authentication state, it carries the user uid, SID, server, database and session id, and it
 * always reports "PRM" as its authentication type.
 */
using System;
using System.Security.Principal;

namespace cyviRix.Framework.Security {
    public class PrmIdentity:IIdentity {
        protected string username;
        protected Guid uid;
        protected string sid;
        protected bool isAuthenticated;
        protected string server;
        protected string database;
        protected string sessionId;

        public PrmIdentity(string username, Guid uid, string sid, bool isAuthenticated, string server, string database, string sessionId) {
            this.username = username;
            this.uid = uid;
            this.sid = sid;
            this.isAuthenticated = isAuthenticated;
            // Forward slashes become backslashes, so "host/instance" is stored as "host\instance".
            // A null server throws here.
            this.server = server.Replace('/', '\\');
            this.database = database;
            this.sessionId = sessionId;
        }

        #region IIdentity Members

        public string AuthenticationType {
            get { return "PRM"; }
        }

        public bool IsAuthenticated {
            get { return this.isAuthenticated; }
        }

        public string Name {
            get { return this.username; }
        }

        public Guid Uid {
            get { return this.uid; }
        }

        public string SID {
            get { return this.sid; }
        }

        public string Server {
            get { return this.server; }
        }

        public string Database {
            get { return this.database; }
        }

        public string SessionId {
            get { return this.sessionId; }
        }
        #endregion
    }
}
