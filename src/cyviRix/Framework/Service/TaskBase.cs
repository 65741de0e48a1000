/*
 * Holds the record of one task: its id, type, start time, database context, client machine name,
 * and optional method name and data. It can also write that record into a diagnostic DataTable
 * row. Constructors chain so that a new id, the local start time and a default machine name are
 * set before more specific constructors overwrite fields. AddDebugColumns must shape the table
 * before AddDebugData fills a row from it.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using cyviRix.Framework.CustomAttributes;
using cyviRix.Framework.Interfaces;
using Neo.Core;
using Neo.Core.Util;
using System.Data;

namespace cyviRix.Framework.Service
{
    public class TaskBase
    {
        protected Guid id;
        protected Type type;
        protected DateTime start;
        protected IDBContext dbContext;
        protected string machineName;

        protected Thread thread;
        protected object data;
        protected string method;

        /// <summary>
        /// Start of every public chain: a new Guid, the local time as the start, and this machine's
        /// name as the default client name.
        /// </summary>
        public TaskBase()
        {
            this.id = Guid.NewGuid();
            this.start = DateTime.Now;
            this.machineName = Environment.MachineName;
        }

        /// <summary>
        /// Lets a subclass keep an existing id, with the same defaults for start time and machine
        /// name.
        /// </summary>
        protected TaskBase(Guid id)
        {
            this.id = id;
            this.start = DateTime.Now;
            this.machineName = Environment.MachineName;
        }

        public TaskBase(Type type)
            : this()
        {
            this.type = type;
        }

        /// <summary>
        /// When the context is an IDataStoreContext with a non-null ClientMachineName, that name
        /// replaces the local default.
        /// </summary>
        public TaskBase(Type type, IDBContext dbContext)
            : this(type)
        {
            this.dbContext = dbContext;

            IDataStoreContext dsc = dbContext as IDataStoreContext;
            if (dsc != null)
            {
                this.machineName = dsc.ClientMachineName ?? this.machineName;
            }
        }

        /// <summary>
        /// machineName is assigned after the chained constructor, so it replaces any name taken
        /// from the context, null included.
        /// </summary>
        public TaskBase(
                Type type,
                IDBContext dbContext,
                string machineName = null,
                object data = null
            )
            : this(type, dbContext)
        {
            this.machineName = machineName;
            this.data = data;
        }

        public TaskBase(
                Type type,
                string method,
                IDBContext dbContext,
                object data = null
            )
            : this(type, dbContext)
        {
            this.method = method;
            this.data = data;
        }

        public TaskBase(
                Type type,
                string method,
                IDBContext dbContext,
                string machineName = null,
                object data = null
            )
            : this(type, dbContext)
        {
            this.method = method;
            this.machineName = machineName;
            this.data = data;
        }

        public static void AddDebugColumns(DataTable dt)
        {
            dt.Columns.Add("ID", typeof(string));
            dt.Columns.Add("Type", typeof(string));
            dt.Columns.Add("Start", typeof(string));
            dt.Columns.Add("Server", typeof(string));
            dt.Columns.Add("Database", typeof(string));
            dt.Columns.Add("MachineName", typeof(string));
            dt.Columns.Add("ThreadName", typeof(string));
            dt.Columns.Add("ThreadState", typeof(string));
        }

        /// <summary>
        /// Writes by column name, so the row's table must already have the AddDebugColumns columns.
        /// Server and Database stay unset without a context, and the thread columns without a
        /// thread. type must be set, since the parameterless and Guid constructors leave it null.
        /// </summary>
        public virtual void AddDebugData(DataRow dr)
        {
            dr["ID"] = id.ToString();
            dr["Type"] = type.ToString();
            // Two-digit month/day/year with 24-hour time.
            dr["Start"] = start.ToString("MM/dd/yy HH:mm:ss");
            if (dbContext != null)
            {
                dr["Server"] = dbContext.Server;
                dr["Database"] = dbContext.Database;
            }
            dr["MachineName"] = machineName;
            if (thread != null)
            {
                dr["ThreadName"] = thread.Name;
                dr["ThreadState"] = thread.ThreadState.ToString();
            }
        }

        public Guid ID
        {
            get
            {
                return this.id;
            }
        }

        /// <summary>
        /// Requires type to be set, for the same reason as AddDebugData.
        /// </summary>
        public String TypeName
        {
            get
            {
                return type.ToString();
            }
        }

        public DateTime Start
        {
            get
            {
                return this.start;
            }
        }

        public IDBContext DBContext
        {
            get
            {
                return this.dbContext;
            }
        }

        public string MachineName
        {
            get { return this.machineName; }
        }

        public Thread Thread
        {
            get { return thread; }
        }

        public string Method
        {
            get { return method; }
        }

        public object Data
        {
            get { return data; }
        }
    }
}
