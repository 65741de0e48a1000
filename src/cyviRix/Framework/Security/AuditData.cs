/*
 * Serializable holder that pairs a user's Guid with a login name and a workstation string, all set
 * by the constructor and writable afterwards.
 */
using System;

namespace cyviRix.Framework.Security
{
	[System.Serializable]
	public class AuditData
	{
        public Guid UserUid { get; set; }
        public String Login { get; set; }
        public String Workstation { get; set; }

        public AuditData(Guid userUid, String login, String workstation)
        {
            UserUid = userUid;
            Login = login;
            Workstation = workstation;
        }
	}
}
