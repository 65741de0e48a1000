/*
 * Defines a WCF contract to query an application server: its running tasks as a DataTable, its
 * statistics, and a ping.
 */
using System.Data;
using System.ServiceModel;

namespace cyviRix.Framework.Interfaces
{
    [ServiceContract]
    public interface ITaskManager
    {
        [OperationContract]
        DataTable GetRunningTasksServer(bool async);

        [OperationContract]
        AppServerStatistics GetAppServerStatisticsServer();

        [OperationContract]
        string PingMe();
    }
}
