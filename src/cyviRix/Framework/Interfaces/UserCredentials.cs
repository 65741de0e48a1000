/*
 * Holds one logon's data. ISecurityManager.Logon takes it by ref, so the server can hand back a
 * changed object, for example with ForceChangePassword or the password expiry values set.
 */
using System;

namespace cyviRix.Framework.Interfaces
{
    /// <summary>
    /// What a client offers to log on, and what the server gives back about the logon.
    /// </summary>
    [Serializable]
    public class UserCredentials
    {
        /// <summary>
        /// The enum values are numbered by position from 0, so a new object has CredentialType
        /// UserIdAndPassword. Inserting or reordering members changes the numbers that serialized
        /// objects carry.
        /// </summary>
        public enum CredentialTypes
        {
            UserIdAndPassword,
            Database,
            SCAuth,
            SACAForPersonPRM,
            SACAForPersonPRMViaSID,
            ClientCert,
            RelyingParty,
            WebServerSession
        }

        public CredentialTypes CredentialType { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string NewPassword { get; set; }
        public string Domain { get; set; }
        public string SID { get; set; }
        public string Hostname { get; set; }
        public string HostIPAddress { get; set; }
        public string ConnectionURI { get; set; }
        public string DbContextString { get; set; }
        public byte[] Challenge { get; set; }
        public bool ForceChangePassword { get; set; }
        public bool IsCacheConnection { get; set; }
        public int PasswordExpirationInDays { get; set; }
        public string PasswordExpirationException { get; set; }
    }
}
