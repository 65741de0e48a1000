using System;
using System.Data;
using cyviRix.Framework.Interfaces;
using Neo.Core;
using Neo.Database;

namespace cyviRix.FrameworkBO.Util
{
	/// <summary>
	/// Hands a reporting request to the Corepoint interface engine through the database, and
	/// gives back the uid of the report instance that it will fill.
	/// </summary>
	public class CorepointUtil : ICorepointUtil
	{
		/// <summary>The sync-task form: the framework puts the database context first.</summary>
		public Guid CallCorepointSyncForReporting(IDBContext dbContext, string transmissionType, string requestXml, int timeoutSeconds)
		{
			using (ObjectContext context = dbContext.GetObjectContext("CorepointUtil::CallCorepointSyncForReporting", false))
			{
				var command = new DbObjectContextCommand("CorepointSyncForReporting") { CommandType = CommandType.StoredProcedure };
				command.AddParameter("@TransmissionType", transmissionType);
				command.AddParameter("@RequestXml", requestXml);
				command.AddParameter("@TimeoutSeconds", timeoutSeconds);
				return (Guid)context.ExecuteScalar(command);
			}
		}

		public Guid CallCorepointSyncForReportingInterface(IDBContext dbContext, string transmissionType, string requestXml)
		{
			return CallCorepointSyncForReporting(dbContext, transmissionType, requestXml, 5);
		}
	}
}
