/*
 * Runs loads through a child ObjectContext built over the caller's context, then hands the result
 * back to the callback's target. A subclass starts a worker thread with StartThread, and that
 * thread calls WaitForUI. WaitForUI can block until UICreated signals, drops the work if Abort was
 * called, and then notifies at once or, with a maxWait timer and an ISynchronizeInvoke target,
 * defers until Application.Idle or the timer fires. OnNotifyObjectLoaded marshals to the target's
 * thread; NotifyObjectLoaded saves the child context, looks the entities up again in the parent
 * context, disposes the child and invokes the callback.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections;
using System.Threading;
using System.Windows.Forms;
using Neo.Core.Util;
using Neo.Core;
using log4net;
using cyviRix.Framework.Util;

namespace cyviRix.Framework.NeoWrapper
{
	public class ObjectContextAsyncBase<T> : IDisposable
	{
		#region Fields
		protected static ILog logger = Logging.MyLogger;
		protected ObjectContext objectContext;
		protected ObjectContext childObjectContext;
		protected object[] pkvalues;
		protected object[] parameters;
		protected ObjectLoaded objectLoaded;
		protected bool abort;
		/// <summary>
		/// Null unless waitForUICreated was true; null means WaitForUI does not wait.
		/// </summary>
		protected ManualResetEvent mreUICreated;
		protected Exception loadException;
		/// <summary>
		/// Only the maxWait constructor creates this. Its presence lowers the worker's priority and
		/// turns on the idle-deferred delivery in WaitForUI.
		/// </summary>
		protected System.Timers.Timer timer;
		/// <summary>
		/// Carries the result from the worker thread to whichever of the Idle or timer handlers
		/// fires.
		/// </summary>
		private object idleResults;
		#endregion

		#region Events
		public delegate void ObjectLoaded(ObjectContextAsyncBase<T> objectContext, T result, Exception ex);
		public event EventHandler<RetryEventArgs> CommunicationExceptionEvent;
		#endregion

		#region Delegates
		protected delegate void ObjectLoadedInternal(object results);
		#endregion

		#region Methods
		public ObjectContextAsyncBase(Neo.Core.ObjectContext objectContext, bool waitForUICreated)
		{
			this.objectContext = objectContext;
			childObjectContext = new ObjectContext(objectContext, false);
			childObjectContext.CommunicationExceptionEvent += new EventHandler<RetryEventArgs>(childObjectContext_CommunicationExceptionEvent);
			if (waitForUICreated)
			{
				mreUICreated = new ManualResetEvent(false);
			}
		}
                
		public ObjectContextAsyncBase(ObjectContext objectContext, bool waitForUICreated, int maxWait) : this(objectContext, waitForUICreated)
        {
			timer = new System.Timers.Timer();
			// Timers.Timer intervals are milliseconds: maxWait 500 delivers about 500 ms after
			// scheduling even if the application never goes idle.
			timer.Interval = maxWait;
			timer.Elapsed += new System.Timers.ElapsedEventHandler(timer_Elapsed);
		}
                
		public void Abort()
		{
			// Only sets a flag; a running query is not interrupted, and WaitForUI and
			// OnNotifyObjectLoaded check it afterwards.
			abort = true;
		}

		public void UICreated()
		{
			if (mreUICreated != null)
			{
				mreUICreated.Set();
			}
		}
                
		public void Dispose()
        {
			if (mreUICreated != null)
			{
				mreUICreated.Dispose();
			}
			if (childObjectContext != null)
			{
				childObjectContext.Dispose();
			}
			childObjectContext = null;
			objectContext = null;
			objectLoaded = null;
		}
		#endregion

		#region Properties
		public ObjectContext ObjectContext
		{
			get
			{
				return objectContext;
			}
		}
		#endregion

		#region Internal Methods
		protected void StartThread(Thread thread, object parameter)
		{
			// Clearing the flag lets an instance aborted earlier run a new load.
			abort = false;
			if (timer != null)
			{
				thread.Priority = ThreadPriority.Lowest;
			}
			thread.Name = "ObjectContextAsync";
			// A ParameterizedThreadStart started this way receives null as its argument.
			if (parameter == null || parameter is string && String.IsNullOrEmpty((string)parameter))
			{
				thread.Start();
			}
			else
			{
				thread.Start(parameter);
			}
		}

		protected void WaitForUI(object results)
		{
			if (mreUICreated != null)
			{
				// Waits up to 30 seconds for UICreated; on timeout or abort, the child context is
				// released and the callback is never invoked.
				if (abort || !mreUICreated.WaitOne(30000, true))
				{
					childObjectContext.CommunicationExceptionEvent -= new EventHandler<RetryEventArgs>(childObjectContext_CommunicationExceptionEvent);
					childObjectContext.Dispose();
					childObjectContext = null;
					return;
				}
			}
			if (abort)
			{
				childObjectContext.CommunicationExceptionEvent -= new EventHandler<RetryEventArgs>(childObjectContext_CommunicationExceptionEvent);
				childObjectContext.Dispose();
				childObjectContext = null;
				return;
			}

			Control ctlTarget = objectLoaded.Target as Control;
			// The callback fires directly when there is no timer, or the target is not
			// ISynchronizeInvoke (a static method has a null Target), or the target control has no
			// handle yet.
			if (timer == null || !(objectLoaded.Target is ISynchronizeInvoke) || (ctlTarget != null && !ctlTarget.IsHandleCreated))
			{
				OnNotifyObjectLoaded(results);
			}
			else
			{
				idleResults = results;
				// This makes the timer's Elapsed handler run on the target's thread.
				timer.SynchronizingObject = (ISynchronizeInvoke)objectLoaded.Target;
				timer.Start();
				// Application.Idle is raised per thread, so the subscription is posted to the UI
				// thread with BeginInvoke rather than made on the worker.
				if (ctlTarget == null || ctlTarget.IsHandleCreated)
				{
					((ISynchronizeInvoke)objectLoaded.Target).BeginInvoke(new MethodInvoker(SubscribeApplicationIdle), new object[0]);
				}
			}
		}

		protected void SubscribeApplicationIdle()
		{
			Application.Idle += new EventHandler(Application_Idle);
		}

		protected void OnNotifyObjectLoaded(object results)
		{
			// Whichever of Idle or the timer arrives first disposes the timer and unhooks Idle, so
			// the other cannot deliver again; removing a handler that was never added does
			// nothing.
			if (timer != null)
			{
				timer.Dispose();
				timer = null;
			}
			Application.Idle -= new EventHandler(Application_Idle);
			if (abort)
			{
				return;
			}
			if (objectLoaded.Target is Control)
			{
				//Don't do call if the UI has no handle or is disposed
				if (!((Control)objectLoaded.Target).IsHandleCreated || ((Control)objectLoaded.Target).IsDisposed)
				{
					return;
				}
			}
			// BeginInvoke queues NotifyObjectLoaded on the target's thread and returns without
			// waiting.
			if (objectLoaded.Target is ISynchronizeInvoke)
			{
				((ISynchronizeInvoke)objectLoaded.Target).BeginInvoke(new ObjectLoadedInternal(NotifyObjectLoaded), new object[] { results });
			}
			else
			{
				NotifyObjectLoaded(results);
			}
		}

		protected void NotifyObjectLoaded(object results)
		{
			try
			{
				// The child is set to null after the first delivery, so a repeated call carrying
				// results stops here; a null result still reaches the callback.
				if ((childObjectContext == null || childObjectContext.IsDisposed) && results != null)
				{
					ObjectContextAsyncBase<T>.logger.Debug("The childObjectContext was disposed, so must be the 2nd event, so ignore");
					return;
				}
				if (results is IEntityObject)
				{
					IEntityObject eo = results as IEntityObject;
					// A detached entity returns without a callback, though the finally block still
					// releases the child.
					if (eo.Row.RowState == System.Data.DataRowState.Detached)
					{
						ObjectContextAsyncBase<T>.logger.Debug("The entity object of type " + eo.GetType().Name + " was detached");
						return;
					}
					// The key and table are read before SaveChanges because the entity is fetched
					// again from the parent context by them.
					object[] pkvalues = eo.PrimaryKeyValues;
					string tableName = eo.EntityMap.TableName;
					int startTime = Environment.TickCount;
					childObjectContext.SaveChanges(false, 30);
					int elapsedTime = Environment.TickCount - startTime;
					ObjectContextAsyncBase<T>.logger.Debug("Merge took " + elapsedTime + "ms");
					results = objectContext.GetObjectFromTable(tableName, pkvalues, null, ObjectContext.LoadRules.Both);
				}
				else if (results is IList && ((IList)results).Count > 0)
				{
					IList eol = results as IList;
					childObjectContext.SaveChanges(false, 30);
					// Every element is looked up in the parent under the first element's map and
					// table name.
					IEntityMap map = ((IEntityObject)eol[0]).EntityMap;
					IEntityObjectList parentEntityList = map.CreateEntityList(null);
					foreach (IEntityObject eo in eol)
					{
						IEntityObject eoParent = objectContext.GetObjectFromTable(map.TableName, eo.PrimaryKeyValues,
							null, ObjectContext.LoadRules.Both);
						parentEntityList.Add(eoParent);
					}
					results = parentEntityList;
				}
				else
				{
					if (childObjectContext != null && !childObjectContext.IsDisposed)
					{
						childObjectContext.SaveChanges(false, 30);
					}
				}
			}
			finally
			{
				// Runs even when SaveChanges throws; the exception then propagates and the
				// callback is skipped.
				if (childObjectContext != null && !childObjectContext.IsDisposed)
				{
					childObjectContext.CommunicationExceptionEvent -= new EventHandler<RetryEventArgs>(childObjectContext_CommunicationExceptionEvent);
					childObjectContext.Dispose();
					childObjectContext = null;
				}
			}
			// The control may have been disposed between queuing and running.
			if (objectLoaded.Target is Control && ((Control)objectLoaded.Target).IsDisposed)
			{
				return;
			}
			objectLoaded((ObjectContextAsyncBase<T>)this, (T)results, loadException);
		}
		#endregion

		#region Event Handlers
		/// <summary>
		/// Stops the timer and unhooks Idle before delivering, so only one of the two triggers
		/// proceeds.
		/// </summary>
		private void Application_Idle(object sender, EventArgs e)
		{
			ObjectContextAsyncBase<T>.logger.Debug("Got appliation idle event");
			if (timer != null)
			{
				timer.Stop();
			}
			Application.Idle -= new EventHandler(Application_Idle);
			OnNotifyObjectLoaded(idleResults);
		}

		private void timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			ObjectContextAsyncBase<T>.logger.Debug("Got timer event");
			if (timer != null)
			{
				timer.Stop();
			}
			Application.Idle -= new EventHandler(Application_Idle);
			OnNotifyObjectLoaded(idleResults);
		}

		private void childObjectContext_CommunicationExceptionEvent(object sender, RetryEventArgs e)
		{
			OnCommunicationExceptionEvent(e);
		}
		#endregion

		#region Event Invokers
		protected virtual void OnCommunicationExceptionEvent(RetryEventArgs e)
		{
			if (CommunicationExceptionEvent != null)
			{
				// Passes null as the sender, not the child context that raised the event.
				CommunicationExceptionEvent(null, e);
			}
		}
		#endregion
	}
}
