/*
 * Takes a database context, a transmission type and request XML; returns a Guid.
 */
using System;

namespace cyviRix.Framework.Interfaces
{
    public interface ICorepointUtil
    {
        Guid CallCorepointSyncForReportingInterface(IDBContext dbContext, string transmissionType, string requestXml);
    }
}
