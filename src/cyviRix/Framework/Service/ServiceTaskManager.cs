/*
 * A WCF service that runs IServiceTask objects on pool threads and lets clients track them by ID.
 * Start registers an AsyncTask in the static runningTasks registry and then queues
 * StartServiceTask, which runs the task and records its result or exception. Cancel, GetStatus,
 * IsComplete and GetResult look the task up under a lock on that registry, and CheckException
 * first rethrows any stored failure. Tasks leave the registry through Dispose, through Complete,
 * or right after running when autoDispose is set. StopAllRunningTask cancels everything and aborts
 * threads that do not stop.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;
using Framework.Activation;
using cyviRix.Framework.Context;
using cyviRix.Framework.Interfaces;
using cyviRix.Framework.Security;
using cyviRix.Framework.Util;

namespace cyviRix.Framework.Service
{
    /// <summary>
    /// Each session gets its own instance and calls may run concurrently, so shared state lives in
    /// the static registry and every access here takes its lock.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple, AddressFilterMode = AddressFilterMode.Any)]
    public class ServiceTaskManager : TaskManager, IServiceTaskManager
    {
        /// <summary>
        /// The caller must be authenticated before a service instance can be created.
        /// </summary>
        public ServiceTaskManager()
        {
            SecurityManager.VerifyAuthenticated();
        }

        public Guid StartServerAsyncTask(string typeName, object[] args, bool autoDispose, IContext[] contexts)
        {
            return StartServerAsyncTask(typeName, args, autoDispose, contexts, System.Environment.MachineName);
        }

        public Guid StartServerAsyncTask(string typeName, object[] args, bool autoDispose, IContext[] contexts, string machineName)
        {
            Type type = TypeResolver.GetTypeWithPartialName(typeName, true);
            return StartServerAsyncTaskType(type, args, autoDispose, contexts, machineName);
        }

        public Guid StartServerAsyncTaskType(Type type, object[] args, bool autoDispose, IContext[] contexts)
        {
            return StartServerAsyncTaskType(type, args, autoDispose, contexts, System.Environment.MachineName);
        }

        /// <summary>
        /// A null type also ends here with InvalidCastException. The type needs a public
        /// parameterless constructor for Activator.CreateInstance.
        /// </summary>
        public Guid StartServerAsyncTaskType(Type type, object[] args, bool autoDispose, IContext[] contexts, string machineName)
        {
            if (type == null || !typeof(IServiceTask).IsAssignableFrom(type))
            {
                throw new InvalidCastException(string.Format("Type {0} does not implement {1}.", type, typeof(IServiceTask).FullName));
            }
            IServiceTask serviceTask = (IServiceTask)Activator.CreateInstance(type);
            return StartServerAsyncTask(serviceTask, args, autoDispose, contexts, machineName);
        }

        /// <summary>
        /// Only the first DBContext in contexts goes into the debug entry. BeginTask and EndTask
        /// bracket only the creation and queuing of the task, because Start returns as soon as the
        /// work item is queued; the returned ID is what clients poll with.
        /// </summary>
        public Guid StartServerAsyncTask(IServiceTask service, object[] args, bool autoDispose, IContext[] contexts, string machineName )
        {
            SecurityManager.VerifyAuthenticated();
            DBContext dbContext = null;
            Guid debugID;
            if (contexts != null)
            {
                foreach (IContext context in contexts)
                {
                    if (context is DBContext)
                    {
                        dbContext = (DBContext)context;
                        break;
                    }
                }
            }
            debugID = BeginTask(service.GetType(), dbContext, machineName);
            try
            {
                var asyncTask = Start(service, autoDispose, machineName, args, contexts);
                return asyncTask.ID;
            }
            finally
            {
                EndTask(debugID);
            }
        }

        /// <summary>
        /// CheckException runs first, so cancelling a task that already threw rethrows its
        /// exception. A completed task is left as it is, and an unknown or disposed ID throws
        /// ObjectDisposedException. Only flags are set here, so the running task must check its own
        /// Cancel property to stop.
        /// </summary>
        public void Cancel(Guid taskID)
        {
            CheckException(taskID);
            AsyncTask task;
            lock (runningTasks)
            {
                task = GetTask(taskID) as AsyncTask;
            }
            if (task != null)
            {
                if (task.IsCompleted)
                {
                    return;
                }
                task.Instance.Cancel = true;
                task.IsCancelled = true;
            }
            else
            {
                throw new ObjectDisposedException(taskID.ToString());
            }
        }

        /// <summary>
        /// The percentage comes from the task while it runs and is forced to 100 once ResultObject
        /// is set, whatever the task last reported. A failed task throws through CheckException
        /// instead of reporting status.
        /// </summary>
        public void GetStatus(Guid taskID, out bool isComplete, out string message, out int percentComplete)
        {
            CheckException(taskID);
            AsyncTask task;
            lock (runningTasks)
            {
                task = GetTask(taskID) as AsyncTask;
            }
            if (task == null)
            {
                throw new ObjectDisposedException(taskID.ToString());
            }
            if (!task.IsCompleted)
            {
                percentComplete = task.Instance.StatusPercentComplete;
            }
            else
            {
                percentComplete = 100;
            }
            message = task.Instance.StatusMessage;
            isComplete = task.IsCompleted;
        }

        /// <summary>
        /// Unlike GetStatus, an unknown or disposed ID gives false rather than an exception.
        /// </summary>
        public bool IsComplete(Guid taskID)
        {
            CheckException(taskID);
            AsyncTask task;
            lock (runningTasks)
            {
                task = GetTask(taskID) as AsyncTask;
            }
            return (task != null) && (task.IsCompleted);
        }

        /// <summary>
        /// Returns null both for an unknown ID and for a task that has not finished yet, so callers
        /// should check IsComplete first.
        /// </summary>
        public object GetResult(Guid taskID)
        {
            CheckException(taskID);
            AsyncTask task;
            lock (runningTasks)
            {
                task = GetTask(taskID) as AsyncTask;
            }
            if (task != null)
            {
                return task.ResultObject;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// This only drops the registry entry: a task still running is not cancelled and keeps
        /// running, but its ID can no longer be polled.
        /// </summary>
        public void Dispose(Guid taskID)
        {
            lock (runningTasks)
            {
                runningTasks.Remove(taskID);
            }
        }

        public bool Exists(Guid taskID)
        {
            return TasksExists(taskID);
        }

        /// <summary>
        /// Used by clients, must close
        /// </summary>
        public static void Complete(object instance)
        {
            // Finds the task by reference equality on its service instance and removes only the
            // first match.
            lock (runningTasks)
            {
                foreach (TaskBase baseTask in runningTasks.Values)
                {
                    if (baseTask is AsyncTask)
                    {
                        AsyncTask asyncTask = (AsyncTask)baseTask;
                        if (asyncTask.Instance != null)
                        {
                            if (asyncTask.Instance == instance)
                            {
                                RemoveTask(asyncTask);
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Used by server, protects locking
        /// </summary>
		public static AsyncTask[] GetAsyncTask(Type type)
		{
			// Matches are copied into an array under the lock, so callers can iterate the result
			// without holding the registry lock.
			List<AsyncTask> instances = new List<AsyncTask>();
			lock (runningTasks)
			{
                foreach (TaskBase baseTask in runningTasks.Values)
                {
                    if (baseTask is AsyncTask)
                    {
                        AsyncTask asyncTask = (AsyncTask)baseTask;
                        if (asyncTask.Instance != null)
                        {
                            if (type.IsInstanceOfType(asyncTask.Instance))
                            {
                                instances.Add(asyncTask);
                            }
                        }
                    }
                }
			
			}
			return instances.ToArray();		
		}

		public static bool BeginTaskwithCheck(AsyncTask asyncTask)
		{
			return BeginTaskWithCheck(asyncTask);
		}

		/// <summary>
		/// Registers the task without queuing any work, so the caller must run it.
		/// </summary>
		public static Guid BeginTask(AsyncTask asyncTask)
		{
            
			AddTask(asyncTask);
			return asyncTask.ID;
		}
		/// <summary>
		/// Cancels cooperatively in passes. Each pass sets Cancel on every task whose thread is
		/// alive, and marks job-engine tasks that have no thread as cancelled. Passes repeat every
		/// 500 ms until one finds nothing to cancel, at most 30 times (about 15 seconds). Threads
		/// still alive after that are aborted.
		/// </summary>
		public void StopAllRunningTask()
		{
            
            if (logger.IsDebugEnabled)
            {
                logger.Debug("Canceling all running task at: " + DateTime.Now.ToString());    
            }
			bool stopAll = false;
			int attempts = 0;
			do
			{
				stopAll = true;
	            foreach (TaskBase baseTask in TaskManager.RunningTasks)
	            {
					if (baseTask is AsyncTask)
					{
						AsyncTask task = (AsyncTask)baseTask;
						if ((task.Thread != null) && (task.Thread.IsAlive))
						{
							task.Instance.Cancel = true;
							stopAll = false;
						}
						// A threadless job task blocks stopping only on the pass that first
						// cancels it; its IsCancelled flag keeps it out of later passes.
						if (task.Thread == null && task.JobEngineID != Guid.Empty && !task.IsCancelled)
						{
							task.Instance.Cancel = true;
							task.IsCancelled = true;
							stopAll = false;
						}
					}
	            }

				if (!stopAll)
				{
					attempts ++;
					Thread.Sleep(500);
				}
			} while (!stopAll && attempts < 30);

			if (stopAll)
			{
                if (logger.IsDebugEnabled)
                {
				    logger.Debug("All task have stopped by canceling at: " + DateTime.Now.ToString());    
                }
			}
			else
			{
                if (logger.IsDebugEnabled)
                {
                    logger.Debug("All task that could not be canceled will be aborted at: " + DateTime.Now.ToString()); 
                }
				foreach (TaskBase baseTask in TaskManager.RunningTasks)
				{
					if (baseTask is AsyncTask)
					{
						AsyncTask task = (AsyncTask)baseTask;
						if ((task.Thread != null) && (task.Thread.IsAlive))
						{
							task.Thread.Abort();
						}
					}
				}
                if (logger.IsDebugEnabled)
                {
				    logger.Debug("All running task that could not be canceled have been aborted at: " + DateTime.Now.ToString()); 
                }
			}
		}

		#region Thread Tasks
        /// <summary>
        /// Starts an asynchronous service task
        /// </summary>
        public AsyncTask Start(IServiceTask serviceTask, bool autoDispose, object[] args, IContext[] contexts)
        {
            return Start(serviceTask, autoDispose, System.Environment.MachineName, args, contexts);
        }

        /// <summary>
        /// Starts an asynchronous service task with a designated machine name
        /// </summary>
        public AsyncTask Start(IServiceTask serviceTask, bool autoDispose, string machineName, object[] args, IContext[] contexts)
        {
            return Start(serviceTask, machineName, args, contexts, autoDispose);
        }

        /// <summary>
        /// Starts an asynchronous service task
        /// </summary>
        public AsyncTask Start(IServiceTask serviceTask, string machineName, object[] args, IContext[] contexts, bool autoDispose)
		{
            AsyncTask asyncTask = new AsyncTask(serviceTask, args, contexts, autoDispose);
            // Registering before queuing means a fast autoDispose worker cannot finish and remove
            // the task before its entry exists, and the returned ID can be polled at once.
            AddTask(asyncTask);
            ThreadPool.QueueUserWorkItem(StartServiceTask, asyncTask);
            return asyncTask;
		}

      
        /// <summary>
        /// Start the asynchronous service task
        /// </summary>
		protected void StartServiceTask(object o)
		{
			AsyncTask t = (AsyncTask)o;
			try
			{
				// Init must come first so the thread reference and user slot are in place while
				// the task runs.
				t.Init();
                if (logger.IsDebugEnabled)
                {
                    logger.Debug("Starting task " + t.Instance?.ToString());
                }
                // Setting ResultObject marks the task complete. If Start throws, the task stays
                // incomplete and the exception is stored for CheckException to rethrow to the next
                // poller.
                t.ResultObject = t.Instance.Start(t.Arguments, t.Contexts);
				if (logger.IsDebugEnabled)
				{
					logger.Debug(string.Format("Service task {0} : {1} completed successfully.", t.Instance, t.ID));
				}

			}
			catch (Exception ex)
			{
				t.ThrownException = ex;
				if (logger.IsErrorEnabled)
                {
                    Logging.LogException(logger, "Exception in running service task" + t.Instance?.ToString(), ex);
				}
			}
			finally
			{
                // Destroy runs whether the task succeeded or failed, so the thread name and user
                // slot are reset before the pool thread is reused. With autoDispose, a failed task
                // is then removed, so its failure is only logged and cannot be polled.
                t.Destroy();
				if (t.AutoDispose)
				{
				    RemoveTask(t);
				}
			}
		}
		#endregion
         
        /// <summary>
        /// The stored exception is wrapped as the InnerException of a new Exception, so every later
        /// call for that ID throws until the task is disposed.
        /// </summary>
        protected void CheckException(Guid taskID)
        {
            lock (runningTasks)
            {
                AsyncTask asyncTask = GetTask(taskID) as AsyncTask;
                if (asyncTask != null && asyncTask.ThrownException != null)
                {
                     throw new Exception("AsyncTask Exception. See InnerException for details.", asyncTask.ThrownException);
                }
            }
        }
    }
}
