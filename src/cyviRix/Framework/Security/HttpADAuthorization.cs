/*
 * Checks a user name and password against a directory store, then requires the user to belong to a
 * configured group or to Administrators. The constructor resolves both groups once and keeps them
 * for every later Validate call. Validate opens a fresh user context for each call, checks the
 * credentials, finds the user by account name and then tests group membership.
 */
using System;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Security.Principal;
using System.Web;
using cyviRix.Framework.Context;
using cyviRix.Framework.Util;
using log4net;

namespace cyviRix.Framework.Security {
	public class HttpADAuthorization {
		protected ContextType userContextType;
		protected ContextType groupContextType;

		protected string groupName;
		protected string defaultDomain;

		protected SecurityIdentifier administratorsSID;
		protected SecurityIdentifier groupSID;
		protected GroupPrincipal groupPrincipal;
		protected GroupPrincipal administratorsPrincipal;

        /// <summary>
        /// This trace is static and shared by every instance, so all messages go out under one
        /// name.
        /// </summary>
        public static PrmTracing trace = new PrmTracing("CustomUserNameValidator");

		public HttpADAuthorization(string userContextType, string groupContextType, string groupName, string defaultDomain) {
			this.userContextType = ConvertToContextType(userContextType);
			this.groupContextType = ConvertToContextType(groupContextType);
			this.groupName = groupName;
			this.defaultDomain = defaultDomain;

			// The context is created without a name, so group lookups use the default store for
			// the group context type.
			PrincipalContext groupContext = new PrincipalContext(this.groupContextType);
			administratorsPrincipal = GroupPrincipal.FindByIdentity(groupContext, IdentityType.Name, "Administrators");
			if (administratorsPrincipal != null) {
				trace.TraceInformation("SID for " + this.groupContextType.ToString() + "/Administrators validated");
				administratorsSID = administratorsPrincipal.Sid;
			}
			else
				trace.TraceInformation("Could not find SID for Administrators");

			// With no group name, only Administrators membership can pass Validate.
			if (string.IsNullOrEmpty(groupName) == false) {
				groupPrincipal = GroupPrincipal.FindByIdentity(groupContext, IdentityType.Name, groupName);

				if (groupPrincipal != null) {
					trace.TraceInformation("SID for " + this.groupContextType.ToString() + "/" + groupName + " validated");
					groupSID = groupPrincipal.Sid;
				}
				else {
					trace.TraceInformation("Could not find SID for " + this.groupContextType.ToString() + "/" + groupName);
				}
			}
		}

		public bool Validate(string userName, string password) {
			trace.TraceInformation("Validating user " + userContextType.ToString() + "/" + userName);
			using (PrincipalContext userContext = new PrincipalContext(userContextType, defaultDomain)) {
				trace.TraceInformation("Validating user " + userContextType.ToString() + "/" + userName);

				// Bad credentials return false before any user or group lookup.
				if (userContext.ValidateCredentials(userName, password, ContextOptions.Negotiate) == false) {
					trace.TraceInformation(" failed for username/password");
					return false;
				}

				trace.TraceInformation(" passed");

				// The user is found by SAM account name in the same context. A user whose
				// credentials pass but who is not found still fails.
				using (UserPrincipal userPrincipal = UserPrincipal.FindByIdentity(userContext, IdentityType.SamAccountName, userName)) {
					if (userPrincipal == null) {
						trace.TraceInformation(userName + " was not found");
						return false;
					}

					// Membership in either group is enough. If a group was not found in the
					// constructor, its principal is null and UserMemberOfGroup reports that the
					// user is not a member.
					if ((groupPrincipal != null && UserMemberOfGroup(groupPrincipal, userPrincipal)) ||
							UserMemberOfGroup(administratorsPrincipal, userPrincipal))
						return true;

					// Both branches return false; they differ only in the trace message.
					if (string.IsNullOrEmpty(groupName)) {
						trace.TraceInformation("Group validated failed for " + userName + " in Administrators group");
						return false;
					}
					else {
						trace.TraceInformation("Group validated failed for " + userName + " in " + groupContextType.ToString() + "/" + groupName + " group");
						return false;
					}
				}
			}
		}

		/// <summary>
		/// The match ignores case. Null, "domain" and any unrecognised value map to Domain; for
		/// example, "Machine" gives Machine and "ldap" gives Domain.
		/// </summary>
		protected ContextType ConvertToContextType(string contextType) {
			switch (contextType == null ? string.Empty : contextType.ToLower()) {
				case "machine":
					return ContextType.Machine;
				case "applicationdirectory":
					return ContextType.ApplicationDirectory;
				case "domain":
				default:
					return ContextType.Domain;
			}
		}

		protected bool UserMemberOfGroup(GroupPrincipal gp, UserPrincipal up) {
			if (gp == null)
				return false;

			// GetMembers(true) expands nested groups, so a user inside a member group counts. Each
			// enumerated principal is disposed, and item serves only as a found marker.
			using (PrincipalSearchResult<Principal> groupMembers = gp.GetMembers(true)) {
				Principal item = null;
				foreach (Principal u in groupMembers) {
					using (u) {
						// SecurityIdentifier equality compares SID values, not references.
						if (u.Sid == up.Sid) {
							item = u;
							break;
						}
					}
				}
				if (item != null) {
					trace.TraceInformation(gp.Name + " Group validated for " + up.Name);
					return true;
				}
				else
					return false;
			}
		}

	}
}
