/*
 * Supplies the LockManager with authentication and caller identity from SecurityManager,
 * substituting the text Serverside Call when the connected URI or the session UserName is missing
 * or empty.
 */
using cyviRix.Framework.Interfaces;
using cyviRix.Framework.Security;

namespace cyviRix.Framework.Locking
{
	public class SecurityManagerLockManagerHelper: ILockManagerHelper
	{
		#region ILockManagerHelper Members

		public void VerifyAuthenticated()
		{
			SecurityManager.VerifyAuthenticated();
		}

		#region HostName

		// Get host name and username for callers
		public string HostName
		{
			get
			{
				var retVal = SecurityManager.GetConnectedUri();
				if (string.IsNullOrEmpty(retVal)) retVal = "Serverside Call";
				return retVal;
			}
		}
		#endregion

		#region UserName

		public string UserName
		{
			get
			{
				// A session value that is not a string also falls back, since as yields null.
				var retVal = SecurityManager.SessionGetData("UserName") as string;
				if (string.IsNullOrEmpty(retVal)) retVal = "Serverside Call";
				return retVal;
			}
		}

		#endregion
		#endregion
	}
}
