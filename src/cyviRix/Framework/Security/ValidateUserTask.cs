/*
 * Validates the Windows user of the current session against the database by running the
 * ValidateUser query with the session's SID, under a read-only anonymous known-user scope. Execute
 * returns the raw result set wrapped for serialization. The CheckUserAccount variants go through
 * CallValidateUser, which writes a security audit entry and returns null when no matching person
 * is found. When the query reports that no PRM user is set up, the code stores KnownUser.FirstUser
 * as the session's UserPRMUid so PRM data can still be reached. The mobile and site-master checks
 * also load access control for the matched person.
 */
namespace cyviRix.Framework.Security
{
	using System;
	using Neo.Core;
	using cyviRix.Framework.Interfaces;
	using System.Xml;
	using cyviRix.Framework.Service;
	using cyviRix.Framework.NeoWrapper;
	using System.Data;

	public class ValidateUserTask : SecuredSyncTask
	{
		public ValidateUserTask() : base() {}

		/// <summary>
		/// This hides the base Execute rather than overriding it, so a caller holding a
		/// SecuredSyncTask reference reaches this version through Start.
		/// </summary>
		public new PrmDataSetSerializer Execute(IDBContext dbContext)
		{
			using (new KnownUserCall(KnownUser.ReadOnlyAnonymousUser))
			{
				using (ObjectContext oc = dbContext.GetObjectContext(this.GetType().ToString(), true))
				{
					string sid = SecurityManager.GetSessionUserSID();
					oc.GetObjects("ValidateUser", new object[] { "@sid", sid });
					System.Data.DataSet ds = oc.DataSet;

					// A failed validation is audited but does not stop the method; the serializer
					// is still built and returned.
					if (ds.Tables.Count < 2 /*No table 2, no PRM user*/ || ds.Tables[0].Rows.Count == 0 || ds.Tables[0].Rows[0]["PersonUid"] == System.DBNull.Value)
					{
						SecurityAudit.WriteAuditEntry(dbContext, Guid.Empty, string.Format("Failed to validate {0} with sid {1}", SecurityManager.GetSessionUserName(), sid), SecurityManager.GetConnectedUri());
					}
					// This needs exactly two tables and a single row whose UserPRMCount is 0. The
					// check is independent of the audit condition above.
					if (ds.Tables.Count == 2 && ds.Tables[0].Rows.Count == 1 && (int)ds.Tables[0].Rows[0]["UserPRMCount"] == 0)
					{
						//temporarily post FirstUser as Person.Uid to get at PRM data
						SecurityManager.SessionSetData("UserPRMUid", KnownUser.FirstUser);
					}

					var prmDataSetSerializer = new PrmDataSetSerializer(oc, false);
					prmDataSetSerializer.UseBusinessObjects = true;
					return prmDataSetSerializer;
				}
			}
		}

		/// <summary>
		/// This version of CheckUserAccount is used only for External User Managment.
		/// It just calls the function that validates the user.
		/// </summary>
		/// <param name="dbContext"></param>
		/// <returns> Email/Username or NULL</returns>
		public string CheckUserAccountExternal(IDBContext dbContext)
		{
			// The resolved person id is discarded. The method returns null when validation fails;
			// otherwise it returns the name from CheckUserAccount, which is an empty string when
			// FirstUser was substituted.
			Guid userPRMUid = Guid.Empty;
			return CheckUserAccount(dbContext, out userPRMUid);
		}

		private Neo.Core.IEntityObjectList CallValidateUser(IDBContext dbContext)
		{
			using (new KnownUserCall(KnownUser.ReadOnlyAnonymousUser))
			{
				using (ObjectContext oc = dbContext.GetObjectContext("CallValidateUser", true))
				{
					string sid = SecurityManager.GetSessionUserSID();
					Neo.Core.IEntityObjectList prmEO = oc.GetObjects("ValidateUser", new object[] { "@sid", sid });

					// An empty result and a first row without a PersonUid both count as an unknown
					// user; later rows are not examined here.
					if (prmEO.Count == 0 /*No results, no PRM user*/ || prmEO[0].Row["PersonUid"] == System.DBNull.Value)
					{
						SecurityAudit.WriteAuditEntry(dbContext, Guid.Empty, string.Format("Failed to validate {0} with sid {1}", SecurityManager.GetSessionUserName(), sid), SecurityManager.GetConnectedUri());
						return null;
					}

					return prmEO;
				}
			}
		}
		/// <summary>
		/// Returns null when validation fails. With exactly one row and a UserPRMCount of 0, the
		/// out id and the session's UserPRMUid become KnownUser.FirstUser and the returned name
		/// stays empty. Otherwise the first row's PersonUid and Name are returned. Example: two
		/// rows with a UserPRMCount of 0 still take the second branch, because the FirstUser rule
		/// needs exactly one row.
		/// </summary>
		public string CheckUserAccount(IDBContext dbContext, out Guid userPRMUid)
		{
			userPRMUid = Guid.Empty;
			string userEmail = "";

			Neo.Core.IEntityObjectList prmEO = CallValidateUser(dbContext);
			if (prmEO == null)return null;

			if (prmEO.Count == 1 && (int)prmEO[0].Row["UserPRMCount"] == 0)
			{
				userPRMUid = KnownUser.FirstUser;
				//temporarily post FirstUser as Person.Uid to get at PRM data
				SecurityManager.SessionSetData("UserPRMUid", KnownUser.FirstUser); 
			}
			else if (prmEO.Count >= 1)
			{
				userPRMUid = (System.Guid)prmEO[0].Row["PersonUid"];
				userEmail = prmEO[0].Row["Name"] as string;
			}
			return userEmail;
		}

		public string CheckUserAccountMobile(IDBContext dbContext)
		{
            Guid userPRMUid = Guid.Empty;
			// The method starts from the failure response <Root><Login UserName=""
			// Licensed="false" /></Root>. That response is returned unchanged when validation
			// fails or the PersonUid is empty.
			XmlDocument doc = new XmlDocument();
			XmlElement userRoot_xe = doc.CreateElement("Root");
			doc.AppendChild(userRoot_xe);
			XmlElement login_xe = doc.CreateElement("Login");
			doc.DocumentElement.AppendChild(login_xe);
			login_xe.SetAttribute("UserName", "");
			login_xe.SetAttribute("Licensed", "false");

			Neo.Core.IEntityObjectList prmEO = CallValidateUser(dbContext);

			if (prmEO == null)return doc.OuterXml;

			if (prmEO.Count >= 1)
			{
				Guid PRMUid = (System.Guid)prmEO[0].Row["PersonUid"];

				if (PRMUid != Guid.Empty)
				{

					var accessControl = new LoadAccessControl();
					accessControl.LoadAccessControlServer(dbContext, PRMUid, true, true);
					login_xe.SetAttribute("SID", PRMUid.ToString());
					login_xe.SetAttribute("UserName", prmEO[0].Row["Name"] as string);
					// A missing or non-boolean DralanoMobileLicense value reads as null and is
					// reported as "false"; a true value becomes lower-case "true".
					bool? licensed = prmEO[0].Row["DralanoMobileLicense"] as bool?;
					login_xe.SetAttribute("Licensed", (!licensed.HasValue ? "false" : licensed.ToString().ToLower()));
				}
			}
			return doc.OuterXml;
		}

		public bool CheckUserAccountSiteMaster(IDBContext dbContext)
		{
			bool returnValue = false;
			Neo.Core.IEntityObjectList prmEO = CallValidateUser(dbContext);

			if (prmEO == null)
                return returnValue;

            if (prmEO.Count >= 1)
			{
				Guid userPRMUid = (System.Guid)prmEO[0].Row["PersonUid"];

				if (userPRMUid != Guid.Empty)
				{

					var accessControl = new LoadAccessControl();
					// This is the same access-control load as in the mobile check except that the
					// last argument is false. The method returns true once the load completes
					// without throwing.
					accessControl.LoadAccessControlServer(dbContext, userPRMUid, true, false);
					returnValue = true;
				}
			}
			return returnValue;
		}

		#region ITask Members

		public override object Start(IDBContext dbContext, params object[] parameters)
		{
			return Execute(dbContext);
		}
		#endregion
	}
}
