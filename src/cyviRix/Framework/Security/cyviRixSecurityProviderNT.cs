namespace cyviRix.Framework.Security
{
	using System;
	using System.Security.Principal;
	using System.ServiceModel;
	using System.DirectoryServices;
	using System.Diagnostics;

	using Neo.Core;

	using cyviRix.Framework.Interfaces;
	using cyviRix.Framework.Exceptions;
	using cyviRix.Framework.Security;
	using cyviRix.Framework.Util;
	using cyviRix.Framework.Context;
	using System.DirectoryServices.AccountManagement;
	using log4net;
	using System.Collections.Generic;
	using System.Text;

	/// <summary>
	/// Summary description for cyviRixSecurityProviderNT.
	/// </summary>
	class cyviRixSecurityProviderNT : IExternalcyviRixSecurityProvider
	{
		protected static ILog logger = Logging.MyLogger;

		#region IExternalcyviRixSecurityProvider Members


		public bool Logon(ref UserCredentials userCred)
		{
			bool logonSuccess = false;

			// This reads the current service security context directly. A null WindowsIdentity
			// makes the logon fail and leaves userCred unchanged.
			WindowsIdentity wi2 = ServiceSecurityContext.Current.WindowsIdentity;

			if (wi2 != null)
			{
				if (string.IsNullOrEmpty(userCred.UserName))
					userCred.UserName = wi2.Name;
				userCred.SID = wi2.User.ToString();
				logonSuccess = true;
			}
			return logonSuccess;
		}

		public void Logoff() { }

		public int GetPasswordExpiration(string domainName, string userName)
		{
			// -1 is the same value the AD provider returns for a password that never expires.
			return -1;
		}

		public DateTime GetPasswordLastChanged(string domainName, string userName)
		{
			return DateTime.Now;
		}

		/// <summary>
		/// Search the DS
		/// </summary>
		/// <param name="searchParms"></param>
		/// <returns></returns>
		public UserDirectoryEntry[] cyviRixDirectorySearch(UserDirectoryEntry searchParms)
		{
			string domainName = SecurityManager.SessionGetData("UserDomain") as string;
			if (string.IsNullOrEmpty(domainName))
			{
				domainName = Environment.UserDomainName;
			}

			try
			{
				string path = string.Format("WinNT://{0}", domainName);

				using(DirectoryEntry entryDir = new DirectoryEntry(path))
				{
					List<UserDirectoryEntry> udes = new List<UserDirectoryEntry>();
					int udeIndex = 0;

					//try exact match
					if (!string.IsNullOrEmpty(searchParms.AccountName))
					{
						try
						{
							// Asterisks are stripped because Find needs a literal name; for
							// example, "jo*" looks up "jo". A hit returns one entry immediately,
							// with names, email and phone left empty because this provider does
							// not read them. A COMException is treated as not found, and the scan
							// below runs.
							using (DirectoryEntry entryUser = entryDir.Children.Find(searchParms.AccountName.Replace("*", "")))
							{
								if (entryUser != null)
								{
									udes.Add(new UserDirectoryEntry());
									udes[udeIndex].Guid = entryUser.Guid.ToString();
									udes[udeIndex].AccountName = entryUser.Properties["Name"].Value.ToString();
									udes[udeIndex].SID = new SecurityIdentifier((byte[])entryUser.Properties["objectSid"].Value, 0).ToString();
									udes[udeIndex].Description = entryUser.Properties["Description"].Value.ToString();
									udes[udeIndex].LastName = "";
									udes[udeIndex].FirstName = "";
									udes[udeIndex].Email = "";
									udes[udeIndex].PhoneNumber = "";
									return udes.ToArray();
								}
							}
						}
						#pragma warning disable 168
						catch (System.Runtime.InteropServices.COMException ex)
						#pragma warning restore 168
						{
							//not found...
						}
					}

					// try soft lookup: the users whose account name starts with the one searched for, as the AD provider does
					foreach (DirectoryEntry entryUser in entryDir.Children)
					using (entryUser)
					{
						// Each child is disposed after inspection, and only entries of schema
						// class User qualify. With an empty AccountName all of them are listed.
						// Otherwise the names must start with the text minus its asterisks,
						// ignoring case; for example, "jo" matches John and JOAN.
						string schemaClassName = entryUser.SchemaClassName;

						if (schemaClassName == "User" && (string.IsNullOrEmpty(searchParms.AccountName) ||
							entryUser.Name.StartsWith(searchParms.AccountName.Replace("*", ""), StringComparison.OrdinalIgnoreCase)))
						{
							if (logger.IsDebugEnabled)
							{
								StringBuilder msg = new StringBuilder(entryUser.Name + " " + entryUser.Username);
								foreach (string s in entryUser.Properties.PropertyNames)
								{
									foreach (object o in entryUser.Properties[s])
									{
										msg.AppendLine("  name=" + s + "  value=" + (o == null ? null : o.ToString()));
									}
								}
								logger.Debug(msg);
							}
							udes.Add(new UserDirectoryEntry());
							// udeIndex tracks the list count, so udes[udeIndex] is the entry just
							// added.
							udes[udeIndex].Guid = entryUser.Guid.ToString();
							udes[udeIndex].AccountName = entryUser.Properties["Name"].Value.ToString();
							udes[udeIndex].SID = new SecurityIdentifier((byte[])entryUser.Properties["objectSid"].Value, 0).ToString();
							udes[udeIndex].Description = entryUser.Properties["Description"].Value.ToString();
							udes[udeIndex].LastName = "";
							udes[udeIndex].FirstName = "";
							udes[udeIndex].Email = "";
							udes[udeIndex].PhoneNumber = "";
							udeIndex++;
						}
					}
					return udes.ToArray();
				}
			}
			catch (Exception ex)
			{
				// Any failure is rethrown as a SecurityException that wraps the original
				// exception.
				throw new System.Security.SecurityException("Active Directory Error: ", ex);
			}
		}

		#endregion

	}
}
