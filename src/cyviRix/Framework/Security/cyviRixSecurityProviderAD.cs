/*
 * Authenticates Windows domain users and searches the domain directory for people. It implements
 * the external security-provider interface on top of the WCF caller identity,
 * System.DirectoryServices.AccountManagement, ADSI and the Win32 LogonUser call. Logon prefers the
 * caller's WCF Windows identity, otherwise validates the supplied password against the domain,
 * optionally changes the password, and fills the credential's user name and SID; if any of that
 * throws, it falls back to LogonUser with a network logon. The password queries look up the user
 * through a PrincipalContext and read the underlying IADsUser. The directory search builds an LDAP
 * path and filter, runs a subtree search and maps the results to UserDirectoryEntry objects.
 */
namespace cyviRix.Framework.Security
{
	using System;
	using System.Security.Principal;
	using System.ServiceModel;
	using System.DirectoryServices;
	using System.Diagnostics;
	using System.Runtime.InteropServices;
	using System.Text;

	using cyviRix.Framework.Interfaces;
	using cyviRix.Framework.Exceptions;
	using cyviRix.Framework.Security;
	using cyviRix.Framework.Util;
	using cyviRix.Framework.Context;
	using System.DirectoryServices.AccountManagement;

	using log4net;

	/// <summary>
	/// Summary description for cyviRixSecurityProviderAD.
	/// </summary>
	class cyviRixSecurityProviderAD : IExternalcyviRixSecurityProvider
	{
		protected ILog logger = Logging.MyLogger;
		/// <summary>
		/// This trace source named Logon is used here to record who changed a password, when its
		/// switch allows Information events.
		/// </summary>
		protected System.Diagnostics.TraceSource logLogon = new System.Diagnostics.TraceSource("Logon");

		#region IExternalcyviRixSecurityProvider Members

		public const int ERROR_PASSWORD_MUST_CHANGE = 1907;
		public const int ERROR_LOGON_FAILURE = 1326;
		public const int ERROR_ACCOUNT_RESTRICTION = 1327;
		public const int ERROR_ACCOUNT_DISABLED = 1331;
		public const int ERROR_INVALID_LOGON_HOURS = 1328;
		public const int ERROR_NO_LOGON_SERVERS = 1311;
		public const int ERROR_INVALID_WORKSTATION = 1329;
		public const int ERROR_ACCOUNT_LOCKED_OUT = 1909;
		public const int ERROR_ACCOUNT_EXPIRED = 1793;
		public const int ERROR_PASSWORD_EXPIRED = 1330;

		/// <summary>
		/// The Win32 logon is used by the fallback path. SetLastError lets
		/// Marshal.GetLastWin32Error report the failure code. The returned token has to be
		/// released, which the fallback does through CloseHandle.
		/// </summary>
		[DllImport("advapi32.dll", SetLastError = true)]
		static extern bool LogonUser(string principal, string authority, string password, LogonTypes logonType, LogonProviders logonProvider, out IntPtr token);

		/// <summary>
		/// The result is true when a Windows identity was obtained by one of the routes below.
		/// sLogonReport builds up a step-by-step trace. The trace goes to the debug log at the end,
		/// and to System.Diagnostics.Trace when an exception occurs.
		/// </summary>
		public bool Logon(ref UserCredentials userCred)
		{
			bool logonSuccess = false;
			bool isTryLogonUser = false;
			string sLogonReport = "";
			WindowsIdentity wiCreated = null;
			try
			{ 
				sLogonReport = "Logon start - get wi2. ";
				// This is set when the WCF caller authenticated with Windows credentials. It is
				// null when there is no service security context or the caller has no Windows
				// identity, and then the supplied user name and password are checked instead.
				WindowsIdentity wi2 = ServiceSecurityContext.Current?.WindowsIdentity;
				
				if (wi2 == null)
				{
					sLogonReport += "wi2 is null. ";
					using (var pc = new System.DirectoryServices.AccountManagement.PrincipalContext(
						System.DirectoryServices.AccountManagement.ContextType.Domain,
						userCred.Domain))
					{
						sLogonReport += "pc created for domain:" + userCred.Domain + ". ";
						// A false result leaves wi2 null and throws nothing. The logon then fails
						// without trying the LogonUser fallback, which is reached only through an
						// exception.
						if (pc.ValidateCredentials(userCred.UserName, userCred.Password, System.DirectoryServices.AccountManagement.ContextOptions.Negotiate))
						{
							sLogonReport += "ValidateCredentials for user:" + userCred.UserName + ". ";
							// The identity is built from the user principal name user@domain.
							// wiCreated keeps a reference so the finally block disposes only an
							// identity created here, not the one owned by the service context.
							wi2 = wiCreated = new WindowsIdentity(userCred.UserName + "@" + userCred.Domain);
						}
					}
				}
				//Null WindowsIdentity means that the logon failed


				//if we are forcing a password change
				//then we need to change it before we allow the logon to happen.
				//This will happen if the anonymous user logs in and changes the password here
				//Then we let the logon pass through to verify the new password
				//The code can be reentered and another password change performed here, so we would just fail the logon
				//But that would cause another UI prompt for the anon user which is not really possible
				if (wi2 != null && userCred.ForceChangePassword)
				{
					// The change uses userCred.Password as the old password and NewPassword as the
					// new one. Any lookup step that yields null throws, which sends control to the
					// catch. There a pending ForceChangePassword makes the exception propagate
					// instead of trying the fallback.
					using (var pc = new System.DirectoryServices.AccountManagement.PrincipalContext(
						System.DirectoryServices.AccountManagement.ContextType.Domain,
						userCred.Domain))
					{
						using (var up = System.DirectoryServices.AccountManagement.UserPrincipal.FindByIdentity(pc, userCred.UserName))
						{
							if (up == null)
								throw new cyviRix.Framework.Exceptions.DeveloperException("The User Prinicipal could not be created");

							using (var deUser = up.GetUnderlyingObject() as DirectoryEntry)
							{
								if (deUser == null)
									throw new cyviRix.Framework.Exceptions.DeveloperException("The Directory Entry could not be created");

								var adUser = deUser.NativeObject as ActiveDs.IADsUser;

								if (adUser == null)
									throw new cyviRix.Framework.Exceptions.DeveloperException("The IADsUser could not be created");

								adUser.ChangePassword(userCred.Password, userCred.NewPassword);

								if (logLogon.Switch.ShouldTrace(TraceEventType.Information))
									logLogon.TraceInformation("*User:" + userCred.UserName + " Password changed by " + wi2.Name);
							}
						}
					}
					// The flag is cleared after a successful change so the caller, which gets
					// userCred back by ref, sees the change as done.
					userCred.ForceChangePassword = false;
				}


				if (wi2 != null)
				{
					sLogonReport += "wi2 is NOT null. ";
					if (string.IsNullOrEmpty(userCred.UserName))
						userCred.UserName = wi2.Name;
					// The SID string comes from the authenticated identity, not from the input
					// credentials.
					userCred.SID = wi2.User.ToString();
					logonSuccess = true;
				}
			}
			catch (Exception ex)
			{
				// Any exception in the identity steps above schedules the LogonUser fallback,
				// unless a password change was requested, in which case it is rethrown.
				isTryLogonUser = true;
				sLogonReport += "Exception: " + ex.ToString() + ". ";
                System.Diagnostics.Trace.WriteLine($"{DateTime.Now} {sLogonReport}");

                Logging.LogException("cyviRixSecurityProviderAD:Logon", ex);

				if (userCred.ForceChangePassword)
					throw;
			}
			finally
			{
				wiCreated?.Dispose();
			}


			// Fallback logon test
			if (isTryLogonUser)
			{
				sLogonReport += $"{Environment.NewLine}trying LogonUser. ";
				IntPtr userToken;
				userToken = default(IntPtr);
				try
				{
					// This is a network logon with the default provider. A false return records
					// the Win32 error code in the report and leaves logonSuccess false.
					if (!LogonUser(userCred.UserName, userCred.Domain, userCred.Password, LogonTypes.Network, LogonProviders.Default, out userToken))
					{
						var iError = Marshal.GetLastWin32Error();
						sLogonReport += $"LogonUser error. {iError} ";
					}
					else
					{
						sLogonReport += $"LogonUser success! ";

						// The identity built from the token supplies the account name and SID. It
						// is disposed right afterwards, and the token itself is closed in the
						// finally below.
						using (WindowsIdentity wiLogonUser = new WindowsIdentity(userToken))
						if (wiLogonUser != null)
						{
							sLogonReport += $"WILogonUser is NOT null. ";
							if (string.IsNullOrEmpty(userCred.UserName))
							{
								userCred.UserName = wiLogonUser.Name;
							}
							userCred.SID = wiLogonUser.User.ToString();
							logonSuccess = true;
						}
					}
				}
				catch (Exception ex)
				{
					sLogonReport += "LogonUser Exception: " + ex.Message + ".";
					Trace.WriteLine($"{DateTime.Now} {sLogonReport}");
					// The exception is rethrown after tracing, and the finally still closes the
					// token.
					throw;
				}
				finally
				{
					CloseHandle(userToken);
				}
			}
			// End - Fallback logon test

			if (logger.IsDebugEnabled)
			{
				logger?.Debug(sLogonReport);
			}

			return logonSuccess;
		}

		public void Logoff() {}

		/// <summary>
		/// Returns -1 when the password never expires; otherwise it returns the whole days until
		/// PasswordExpirationDate, truncated toward zero by the int cast. Example: 2.7 days left
		/// gives 2, 12 hours left gives 0, and an expiry 3.5 days ago gives -3. An empty domainName
		/// falls back to the domain of the current process user.
		/// </summary>
		public int GetPasswordExpiration(string domainName, string userName)
		{
			using (var pc = new System.DirectoryServices.AccountManagement.PrincipalContext(
				System.DirectoryServices.AccountManagement.ContextType.Domain,
				string.IsNullOrEmpty(domainName) ? Environment.UserDomainName : domainName))
			{
				if (pc == null)
					throw new cyviRix.Framework.Exceptions.DeveloperException("The Domain Prinicipal could not be created");

				using (var up = System.DirectoryServices.AccountManagement.UserPrincipal.FindByIdentity(pc, userName))
				{
					if (up == null)
						throw new cyviRix.Framework.Exceptions.DeveloperException("The User Prinicipal could not be created");

					if (up.PasswordNeverExpires)
						return -1;

					using (var deUser = up.GetUnderlyingObject() as DirectoryEntry)
					{
						if (deUser == null)
							throw new cyviRix.Framework.Exceptions.DeveloperException("The Directory Entry could not be created");

						var adUser = deUser.NativeObject as ActiveDs.IADsUser;

						if (adUser == null)
							throw new cyviRix.Framework.Exceptions.DeveloperException("The IADsUser could not be created");

						return (int)(adUser.PasswordExpirationDate - DateTime.Now).TotalDays;
					}
				}
			}
		}

		/// <summary>
		/// This uses the same lookup chain as GetPasswordExpiration and returns the IADsUser
		/// PasswordLastChanged value as it is.
		/// </summary>
		public DateTime GetPasswordLastChanged(string domainName, string userName)
		{
			using (var pc = new System.DirectoryServices.AccountManagement.PrincipalContext(
				System.DirectoryServices.AccountManagement.ContextType.Domain,
				string.IsNullOrEmpty(domainName) ? Environment.UserDomainName : domainName))
			{
				if (pc == null)
					throw new cyviRix.Framework.Exceptions.DeveloperException("The Domain Prinicipal could not be created");

				using (var up = System.DirectoryServices.AccountManagement.UserPrincipal.FindByIdentity(pc, userName))
				{
					if (up == null)
						throw new cyviRix.Framework.Exceptions.DeveloperException("The User Prinicipal could not be created");

					using (var deUser = up.GetUnderlyingObject() as DirectoryEntry)
					{
						if (deUser == null)
							throw new cyviRix.Framework.Exceptions.DeveloperException("The Directory Entry could not be created");

						var adUser = deUser.NativeObject as ActiveDs.IADsUser;

						if (adUser == null)
							throw new cyviRix.Framework.Exceptions.DeveloperException("The IADsUser could not be created");

						return adUser.PasswordLastChanged;
					}
				}
			}
		}

		/// <summary>
		/// Search the Active Directory
		/// </summary>
		/// <param name="searchParms"></param>
		/// <returns></returns>
		public UserDirectoryEntry[] cyviRixDirectorySearch(UserDirectoryEntry searchParms)
		{
			// searchPath collects the path, the progress of each step and the final filter. The
			// wrapped ApplicationException and the debug log therefore show how far the search
			// got.
			DirectoryEntry entryDir;
			
			string searchPath = "Directory Path: ";
			try
			{
				string path = GetSearchPath(searchParms);
				searchPath += path;

				using (entryDir = new DirectoryEntry(path))
				{
					searchPath += " :DirectoryEntry ok ";

					//using DirectorySearcher to query your active directory
					using (DirectorySearcher dsTest = new DirectorySearcher(entryDir))
					{
						searchPath += " :DirectorySearcher ok ";
						//setting the filter
						StringBuilder filter = new StringBuilder("(&(objectClass=user)(objectCategory=person)");
						if (!string.IsNullOrEmpty(searchParms.AccountName))
						{
							filter.AppendFormat("(sAMAccountName={0}*)", EscapeLdapFilterValue(searchParms.AccountName));
						}
						if (!string.IsNullOrEmpty(searchParms.LastName))
						{
							filter.AppendFormat("(sn={0}*)", EscapeLdapFilterValue(searchParms.LastName));
						}
						if (!string.IsNullOrEmpty(searchParms.FirstName))
						{
							filter.AppendFormat("(givenName={0}*)", EscapeLdapFilterValue(searchParms.FirstName));
						}
						if (!string.IsNullOrEmpty(searchParms.Email))
						{
							filter.AppendFormat("(mail={0}*)", EscapeLdapFilterValue(searchParms.Email));
						}
						if (!string.IsNullOrEmpty(searchParms.Guid))
						{
							// objectGUID is binary, so the 16 bytes from ToByteArray are written
							// as backslash-hex escapes; for example, a byte 0x0A becomes \0a. An
							// invalid Guid string throws a FormatException, which ends up in the
							// ApplicationException below.
							filter.AppendFormat("(objectGUID={0})", string.Concat(Array.ConvertAll(new System.Guid(searchParms.Guid).ToByteArray(), b => "\\" + b.ToString("x2"))));
						}
						if (!string.IsNullOrEmpty(searchParms.SID))
						{
							// The SID is matched as escaped text, exactly and without a wildcard.
							filter.AppendFormat("(objectSID={0})", EscapeLdapFilterValue(searchParms.SID));
						}
						filter.Append(")");

						searchPath += " filter: " + filter.ToString();

						dsTest.Filter = filter.ToString();
						//setting a property
						dsTest.SearchScope = SearchScope.Subtree;

						using (SearchResultCollection srcList = dsTest.FindAll())
						{
							searchPath += " :SearchResultCollection ok " ;
							// The array is sized for every result. An entry lacking both names is
							// nulled, and because udeIndex does not advance, the next result
							// reuses its slot. Example: three results where the second has neither
							// sn nor givenName leave two entries.
							UserDirectoryEntry[] udes = new UserDirectoryEntry[srcList.Count];
							int udeIndex = 0;

							foreach (SearchResult src in srcList)
							{
								udes[udeIndex] = new UserDirectoryEntry();
								
								udes[udeIndex].LastName = GetProperty(src, "sn");
								udes[udeIndex].FirstName = GetProperty(src, "givenName");
								
								// at least one of the names must be populated
								if (string.IsNullOrEmpty(udes[udeIndex].LastName) && string.IsNullOrEmpty(udes[udeIndex].FirstName))
								{
									udes[udeIndex] = null;
								}
								else
								{
									udes[udeIndex].AccountName = GetProperty(src, "sAMAccountName");
									udes[udeIndex].Email = GetProperty(src, "mail");
									udes[udeIndex].PhoneNumber = GetProperty(src, "telephonenumber");
									udes[udeIndex].Description = GetProperty(src, "description");
									udes[udeIndex].Guid = GetProperty(src, "objectGUID");
									udes[udeIndex].SID = GetProperty(src, "objectSid");

									if (logger.IsDebugEnabled)
									{
										StringBuilder msg = new StringBuilder(src.Path);
										msg.AppendLine();
										msg.AppendFormat("AccountName {0}, LastName {1}, FirstName {2}, Email {3}, PhoneNumber {4}, Description {5}, SID {6}, Guid {7} "
											, udes[udeIndex].AccountName, udes[udeIndex].LastName, udes[udeIndex].FirstName, udes[udeIndex].Email, udes[udeIndex].PhoneNumber, udes[udeIndex].Description, udes[udeIndex].SID, udes[udeIndex].Guid);
										msg.AppendLine();
										logger.Debug(msg);
									}
									udeIndex++;
								}
							}

							// This trims the unused tail, including a null left in the last slot
							// when the final result was skipped.
							Array.Resize(ref udes, udeIndex);

							if (logger.IsDebugEnabled)
							{
								logger.Debug(searchPath);
							}

							return udes;
						}
					}
				}
			}
			catch (Exception ex)
			{
				Logging.LogException(searchPath, ex);
				// Every failure, including path or filter errors, surfaces as an
				// ApplicationException that carries the progress text and keeps the original
				// exception as its inner exception.
				throw new ApplicationException("Active Directory Error: " + searchPath, ex);
			}
		}

		/// <summary>
		/// Escapes backslash, parentheses and NUL as backslash-hex codes; for example, "a(b)"
		/// becomes a\28b\29. An asterisk is left unchanged, so it acts as a wildcard inside the
		/// prefix match.
		/// </summary>
		private static string EscapeLdapFilterValue(string value)
		{
			if (string.IsNullOrEmpty(value))
				return value;

			StringBuilder escaped = new StringBuilder(value.Length);
			foreach (char ch in value)
			{
				switch (ch)
				{
					case '\\':
						escaped.Append(@"\5c");
						break;
					case '(':
						escaped.Append(@"\28");
						break;
					case ')':
						escaped.Append(@"\29");
						break;
					case '\0':
						escaped.Append(@"\00");
						break;
					default:
						escaped.Append(ch);
						break;
				}
			}
			return escaped.ToString();
		}

		/// <summary>
		/// Returns null when the attribute is missing or has no values. objectSid bytes become the
		/// S-1-... string form and objectGUID bytes become a Guid string. Other attributes use the
		/// first value's ToString.
		/// </summary>
		private string GetProperty(SearchResult searchResult, string name)
		{
			string val = null;
			if (searchResult.Properties[name] != null && searchResult.Properties[name].Count > 0)
			{
				if (name == "objectSid")
				{ 
					var sid = new System.Security.Principal.SecurityIdentifier((byte[])searchResult.Properties[name][0], 0);
					val = sid.ToString();
				}
				else if (name == "objectGUID")
				{
					System.Guid newGuid = new System.Guid((byte[])searchResult.Properties[name][0]);
					val = newGuid.ToString();
				}
				else { 
					val = searchResult.Properties[name][0].ToString();
				}
			}
			return val;
		}

		private string GetSearchPath(UserDirectoryEntry searchParms)
		{
			const string root = "LDAP://";
			string domain = "";
			string path = root;

			ServerRuntimeContext serverRuntime = ServerRuntimeContext.CurrentRuntimeContext;
			if (serverRuntime != null)
			{
				domain = serverRuntime.ServerSecurityContext.Domain;
			}
			if (string.IsNullOrEmpty(domain))
			{
				domain = SecurityManager.SessionGetData("UserDomain") as string;
				if (string.IsNullOrEmpty(domain))
				{
					domain = Environment.UserDomainName;
				}

				path += domain;
			}
			else
			{
				if (searchParms.ContainsKey("searchOU"))
				{
					if (searchParms.SearchOU.StartsWith(root))
					{
						path = searchParms.SearchOU;
					}
					else
					{
						string OUdomain = "";
						// The prefix test is case-insensitive, so ou=Staff is kept as given.
						if (searchParms.SearchOU.ToUpper().StartsWith("OU"))
						{
							OUdomain = searchParms.SearchOU ?? "";
						}
						else
						{
							OUdomain = "OU=" + searchParms.SearchOU;
						}

						// This section splits the domain name into the needed
						// format by seperating it by parcing on the '.'.
						string[] split = domain.Split(new char[] { '.' });
						foreach (string s in split)
						{
							OUdomain = string.Format("{0},dc={1}", OUdomain, s);
						}
						path += OUdomain;
					}
				}
				else
				{
					path += Environment.UserDomainName;
				}
			}
			return path;
		}

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool CloseHandle(IntPtr hObject);

        #endregion

        /// <summary>
        /// Implicit numbering continues from the last explicit value. Network is 3, Batch 4 and
        /// Service 5; after Unlock = 7, NetworkCleartext is 8 and NewCredentials 9. These are the
        /// values passed to LogonUser.
        /// </summary>
        private enum LogonTypes : uint
		{
			Interactive = 2,
			Network,
			Batch,
			Service,
			Unlock = 7,
			NetworkCleartext,
			NewCredentials
		}

		/// <summary>
		/// By implicit numbering, WinNT35, WinNT40 and WinNT50 take the values 1, 2 and 3.
		/// </summary>
		private enum LogonProviders : uint
		{
			Default = 0, // default for platform (use this!)
			WinNT35,
			WinNT40,     // uses NTLM
			WinNT50      // negotiates Kerb or NTLM
		}
	}
}
