/*
 * Records a synchronous task run on the calling thread for the debug table; its duration always
 * runs from start to the moment the row is written.
 */
using System;
using System.Data;
using System.Threading;
using cyviRix.Framework.Context;
using cyviRix.Framework.Interfaces;
using cyviRix.Framework.Util;

namespace cyviRix.Framework.Service
{
    public class SyncTask : TaskBase
    {
        public SyncTask(Type type, IDBContext dbContext) :
            base(type, dbContext)
        {
            this.thread = Thread.CurrentThread;

        }

        public SyncTask(Type type, IDBContext dbContext, string machineName) :
            base(type, dbContext, machineName, null)
        {
            this.thread = Thread.CurrentThread;
        }

        /// <summary>
        /// Takes the machine name from the Workstation ID entry of the connection string, if there
        /// is one. For "Server=a;Workstation ID=PC1;Database=b" the entry starts at 9, the value at
        /// 24 and the next ';' at 27, which gives "PC1".
        /// </summary>
        public SyncTask(Type type, string connectionString) :
            base(type)
        {
            this.thread = Thread.CurrentThread;
            dbContext = new DBContext(connectionString);
            int machineStart = dbContext.ConnectString.IndexOf("Workstation ID=") + 15;
            int machineEnd = dbContext.ConnectString.IndexOf(";", machineStart);
            // When Workstation ID is the last entry with no trailing ';', the value runs to the
            // end of the string.
            if (machineEnd < 0)
            {
                machineEnd = dbContext.ConnectString.Length;
            }
            // A missing entry makes IndexOf return -1 and machineStart 14; this check rejects that
            // case and leaves machineName unchanged.
            if (machineStart >= 15 && machineEnd > 0)
            {
                machineName = dbContext.ConnectString.Substring(machineStart, machineEnd - machineStart);
            }
        }
        public static void AddDebugColumns(DataTable dt)
        {
            TaskBase.AddDebugColumns(dt);
            dt.Columns.Add("Duration", typeof(string));
        }

        public override void AddDebugData(DataRow dr)
        {
            base.AddDebugData(dr);
            string duration;
            TimeSpan timeSpan = DateTime.Now.Subtract(start);
            duration = PrmDateTimeUtil.GetDurationToString(timeSpan);
            dr["Duration"] = duration;
        }
    }
}
