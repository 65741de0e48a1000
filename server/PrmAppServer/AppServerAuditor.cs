using System;
using System.Data;
using System.IO;
using cyviRix.Framework.Context;
using cyviRix.Framework.Interfaces;
using cyviRix.Framework.Util;
using Neo.Core;

namespace cyviRix.PrmAppServer
{
	/// <summary>
	/// The server's auditor of saves (SqlDataServiceCommon.HandleAudit, through the composition root):
	/// the saved changes, as a DiffGram, become one audit entry in the saving database (Auditing.WriteAuditExt).
	/// </summary>
	public class AppServerAuditor : IAppServerAuditor
	{
		public void SaveAuditDataSet(DataSet auditLog, string server, string database, string auditType, Guid lastModifiedByUid,
			string clientMachineName, string auditDescription, Guid auditPatientUid)
		{
			string changes = null;
			if (auditLog != null)
			{
				var xml = new StringWriter();
				auditLog.WriteXml(xml, XmlWriteMode.DiffGram);
				changes = xml.ToString();
			}
			using (ObjectContext context = new DBContext(server, database).GetObjectContext("AppServerAuditor::SaveAuditDataSet", false))
			{
				VirtualStaticMethodCall.Invoke("cyviRix.Framework.Audit.Auditing", "WriteAuditExt",
					context, changes, lastModifiedByUid, auditPatientUid, auditType, auditDescription, clientMachineName);
			}
		}
	}
}
