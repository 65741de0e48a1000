using System;
using System.Data;
using cyviRix.Framework.Context;
using cyviRix.Framework.Interfaces;
using Neo.Core;
using Neo.Database;

namespace cyviRix.Framework.Audit
{
	/// <summary>
	/// Writes audit entries, called by name from the framework (SecurityAudit through ASyncNeoTasks,
	/// DatabaseAuthenticator and the report printer). Each entry is one row of the Audit table.
	/// </summary>
	public static class Auditing
	{
		private const string InsertAudit =
			"INSERT INTO Audit (AuditUid, AuditDate, UserPRMUid, PatientUid, AuditType, Description, AuditXml, Workstation) " +
			"VALUES (@AuditUid, @AuditDate, @UserPRMUid, @PatientUid, @AuditType, @Description, @AuditXml, @Workstation)";

		/// <summary>A security event of a user, written to the given database.</summary>
		public static void SecurityAudit(IDBContext database, Guid userUid, string message, string workstation)
		{
			using (ObjectContext context = database.GetObjectContext("Auditing::SecurityAudit", false))
			{
				WriteAuditExt(context, null, userUid, Guid.Empty, "security", message, workstation);
			}
		}

		/// <summary>An event about a patient with the changes it made, written to the current server database.</summary>
		public static void WriteAuditWithChanges(string description, string auditType, Guid patientUid, string changes)
		{
			var server = PRMServerContext.Current;
			using (ObjectContext context = server.PrmDatabase.GetObjectContext("Auditing::WriteAuditWithChanges", false))
			{
				Guid userUid = ClientRuntimeContext.CurrentRuntimeContext == null ? Guid.Empty : ClientRuntimeContext.CurrentRuntimeContext.CurrentUserGuid;
				WriteAuditExt(context, changes, userUid, patientUid, auditType, description, Environment.MachineName);
			}
		}

		/// <summary>An audit entry with its XML, run through the caller's object context.</summary>
		public static void WriteAuditExt(ObjectContext context, string auditXml, Guid userUid, Guid patientUid, string auditType, string description, string workstation)
		{
			var command = new DbObjectContextCommand(InsertAudit);
			command.AddParameter("@AuditUid", Guid.NewGuid());
			command.AddParameter("@AuditDate", DateTime.UtcNow);
			command.AddParameter("@UserPRMUid", userUid);
			command.AddParameter("@PatientUid", patientUid);
			command.AddParameter("@AuditType", auditType);
			command.AddParameter("@Description", description);
			command.AddParameter("@AuditXml", (object)auditXml ?? DBNull.Value);
			command.AddParameter("@Workstation", (object)workstation ?? DBNull.Value);
			context.ExecuteNonQuery(command);
		}
	}
}
