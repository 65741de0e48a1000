/*
 * Records one background run of an IServiceTask: its arguments and contexts, the first DBContext
 * among them, and the server user captured when the record is built. The manager's worker thread
 * calls Init before running the task. It then assigns ResultObject on success or ThrownException
 * on failure, and calls Destroy afterwards. Other threads poll IsCompleted, IsCancelled and the
 * exception. AddDebugColumns and AddDebugData turn the record into a row of a diagnostic table.
 */
using System;
using System.Data;
using System.Security.Principal;
using System.Threading;
using cyviRix.Framework.Context;
using cyviRix.Framework.Interfaces;
using cyviRix.Framework.Util;

namespace cyviRix.Framework.Service
{
    public class AsyncTask : TaskBase
    {
        /// <summary>
        /// Only the ResultObject setter sets this, so a task that threw stays incomplete and is
        /// reported through thrownException instead.
        /// </summary>
        protected bool isCompleted;
        protected bool isCancelled;
        protected Guid jobEngineID;
        protected IServiceTask instance;
        protected object[] args;
        protected IContext[] contexts;
        protected DateTime timeCompleted;
        protected Exception thrownException;
        protected object resultObject;
        protected string jobScheduleName;
        protected Guid currentUser;
        /// <summary>
        /// When true, the worker removes the task from the manager's registry as soon as it
        /// finishes, so its ID can no longer be polled.
        /// </summary>
        protected bool autoDispose;
        protected string oldThreadName;

        public AsyncTask(Guid id, IServiceTask instance, object[] args, IContext[] contexts, bool autoDispose)
            : base(id)
        {
            Init(instance, args, contexts, autoDispose);
        }

        /// <summary>
        /// No ID is passed here, so the ID comes from TaskBase's parameterless constructor.
        /// </summary>
        public AsyncTask(IServiceTask instance, object[] args, IContext[] contexts, bool autoDispose)
        {
            Init(instance, args, contexts, autoDispose);
        }

        public AsyncTask(IServiceTask instance, object[] args, IContext[] contexts) 
            : this(instance, args, contexts, false)
        { }

        public AsyncTask(Guid id, IServiceTask instance, object[] args, IContext[] contexts) 
            : this(id, instance, args, contexts, false)
        { }

        /// <summary>
        /// A null instance throws at GetType. Only the first DBContext in contexts is kept. The
        /// current user is read only when contexts is non-null, on the thread building the task, so
        /// that Init can later hand it to the worker thread.
        /// </summary>
        protected void Init(IServiceTask instance, object[] args, IContext[] contexts, bool autoDispose)
        {
            if (contexts != null)
            {
                foreach (IContext context in contexts)
                {
                    if (context is DBContext)
                    {
                        this.dbContext = (DBContext)context;
                        break;
                    }
                }
                currentUser = ServerRuntimeContext.CurrentUser;
            }
            this.type = instance.GetType();
            this.instance = instance;
            this.args = args;
            this.contexts = contexts;
            this.AutoDispose = autoDispose;
        }

        /// <summary>
        /// Call this on the table before AddDebugData writes a row, because the named DataRow
        /// indexer throws for a column the table lacks.
        /// </summary>
        public static void AddDebugColumns(DataTable dt)
        {
            TaskBase.AddDebugColumns(dt);
            dt.Columns.Add("Duration", typeof(string));
            dt.Columns.Add("Completed", typeof(string));
            dt.Columns.Add("Cancelled", typeof(string));
            dt.Columns.Add("Exception", typeof(string));
            dt.Columns.Add("JobEngineID", typeof(string));
            dt.Columns.Add("JobScheduleName", typeof(string));
        }

        public override void AddDebugData(DataRow dr)
        {
            base.AddDebugData(dr);
            string duration;
            TimeSpan timeSpan;
            // A finished task reports its fixed run time. A task that started 90 seconds ago and
            // is still running shows 90 seconds.
            if (this.isCompleted)
            {
                timeSpan = timeCompleted.Subtract(start);
            }
            else
            {
                timeSpan = DateTime.Now.Subtract(start);
            }
            duration = PrmDateTimeUtil.GetDurationToString(timeSpan);
            dr["Duration"] = duration;

            dr["Completed"] = isCompleted.ToString();
            dr["Cancelled"] = isCancelled.ToString();
            // The job columns stay empty for tasks not started by a job engine.
            if (JobEngineID != Guid.Empty)
            {
                dr["JobEngineID"] = this.jobEngineID.ToString();
                dr["JobScheduleName"] = this.jobScheduleName;
            }
                            
            if (thrownException != null)
            {
                dr["Exception"] = thrownException.ToString();
            }
        }

        public Guid JobEngineID 
        { 
            get { return jobEngineID; }
            set { jobEngineID = value; }
        }

        public string JobScheduleName
        {
            get { return jobScheduleName; }
            set { jobScheduleName = value; }
        }

        public IServiceTask Instance
        {
            get { return instance; }
        }

        public object[] Arguments
        {
            get { return args; }
        }

        public IContext[] Contexts
        {
            get { return contexts; }
        }

        public DateTime TimeCompleted
        {
            get { return timeCompleted; }
        }

        public bool IsCompleted
        {
            get { return isCompleted; }
        }

        public bool IsCancelled 
        {
            get { return isCancelled; }
            set { isCancelled = value; }
        }

        public Exception ThrownException 
        {
            get { return thrownException; }
            set { thrownException = value; }
        }

        public object ResultObject 
        {
            get { return resultObject; }
            // Assigning a result is what marks the task complete and stamps the completion time,
            // so it must be the last step of a successful run; assigning null still counts as
            // completion.
            set
            {
                resultObject = value;
                isCompleted = true;
                timeCompleted = DateTime.Now;
            }
        }

        public bool AutoDispose
        {
            get { return autoDispose; }
            set { autoDispose = value; }
        }

        /// <summary>
        /// Runs on the pool thread that will execute the task. It records the thread so the manager
        /// can check IsAlive or abort it, and copies the captured user into the thread's named data
        /// slot so code on that thread sees the caller's identity.
        /// </summary>
        internal void Init()
        {
            thread = Thread.CurrentThread;
            if (Instance != null && thread.Name == null) // a thread's name is set once only (Mono names its pool threads; a reused thread keeps its name)
            {
                oldThreadName = thread.Name;
                thread.Name = Instance.GetType().ToString();
            }
            if (currentUser != Guid.Empty)
            {
                LocalDataStoreSlot lds = Thread.GetNamedDataSlot("CurentUserUid");
                Thread.SetData(lds, currentUser);
            }
        }

        /// <summary>
        /// Clearing the thread reference makes StopAllRunningTask treat the task as no longer
        /// running. The user slot is cleared and freed so a reused pool thread does not carry the
        /// user into its next work item.
        /// </summary>
        internal void Destroy()
        {
            if (!string.IsNullOrEmpty(oldThreadName))
            {
                thread.Name = oldThreadName;
            }
            thread = null;
            LocalDataStoreSlot lds = Thread.GetNamedDataSlot("CurentUserUid");
            Thread.SetData(lds, null);
            Thread.FreeNamedDataSlot("CurentUserUid");
        }
    }
}
