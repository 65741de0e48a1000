using Neo.Core;
using Neo.Core.Util;
using Neo.Framework;
using System;
using System.Data;
using System.Diagnostics;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using cyviRix.Framework.Interfaces;
using IRE = cyviRix.Framework.Interfaces.IReportException;
using NeoB = Neo.Core.ObjectContext;
using cyviRix.Framework.Util;

namespace cyviRix.Framework.NeoWrapper {
	public class BackgroundSave : IDisposable {
		#region Events, properties and fields...

		NeoTracing trace = new NeoTracing("BackgroundSave");
		Control control = null;
		NeoB sourceObjectContext = null;
		IReportException re;
		Queue<BackgroundSaveData> queue = null;
		AutoResetEvent are = null;
		CancellationTokenSource cancel = null;
		Task taskProcess;
		Task taskProcessQueue;
		List<string> verifyRowUnchanged = null;
		DisplayStatusDelegate displayStatus;
		List<AsyncManualResetEvent> listAcceptChanges;

		object lockTaskProcessQueue = new object();

		public List<string> ProcessedTableNames = new List<string>();

		#endregion Events, properties and fields...



		#region Method Region...

		#region Constructor

		public BackgroundSave(NeoB sourceObjectContext, IReportException re, Control control = null, DisplayStatusDelegate displayStatus = null) {
			queue = new Queue<BackgroundSaveData>();
			are = new AutoResetEvent(false);
			cancel = new CancellationTokenSource();
			listAcceptChanges = new List<AsyncManualResetEvent>();

			// Start
			taskProcess = Task.Run(() => Process(), cancel.Token);

			// Store fields...
			this.control = control;
			this.sourceObjectContext = sourceObjectContext;
			this.re = re;
			this.displayStatus = displayStatus;

			// Was there an extended property to check if a row had been modified?
			if (sourceObjectContext.ExtendedProperties.Contains("VerifyRowUnchanged")) {
				// Create the place to store all of the unchanged tables...
				verifyRowUnchanged = new List<string>();

				// It could be a string or an array of strings...
				if (sourceObjectContext.ExtendedProperties["VerifyRowUnchanged"] is string) {
					verifyRowUnchanged.Add((string)sourceObjectContext.ExtendedProperties["VerifyRowUnchanged"]);
				}
				else {
					System.Collections.IEnumerable er = sourceObjectContext.ExtendedProperties["VerifyRowUnchanged"] as System.Collections.IEnumerable;
					if (er != null) {
						foreach (string s in er) {
							verifyRowUnchanged.Add(s);
						}
					}
				}
			}
		}

		#endregion Constructor

		#region Dispose

		public void Dispose()
		{
			control = null;
			displayStatus = null;
			sourceObjectContext = null;
			re = null;
		}

		#endregion Dispose

		#region Adding and Subtracting objects from list to save

		public void Add(params IEntityObject[] eos) {
			Add(false, eos);
		}

		public void Add(bool ignoreInvoke, params IEntityObject[] eos)
		{
			if (eos.Length == 0)
				return;

			IDisposable displayStatusObject = null;
			if (displayStatus != null)
				displayStatusObject = displayStatus.Invoke("Background Save");

			List<StoreEntityObject> eosToSave = new List<StoreEntityObject>();
			List<ObjectId> eosToDelete = new List<ObjectId>();

			foreach (IEntityObject eo in eos) {
				AddProcessedTableNames(eo.EntityMap.TableName);
				if (eo.IsDeleted)
					eosToDelete.Add(new ObjectId(eo));
				else
					eosToSave.Add(new StoreEntityObject(eo));
			}

			StackTrace stackTrace = new StackTrace();
			string source = stackTrace.GetFrame(1).GetMethod().Name;

			BackgroundSaveData bsd = new BackgroundSaveData(stackTrace, source, displayStatusObject, ignoreInvoke, eosToSave.ToArray(), eosToDelete.ToArray());

			lock (queue) {
				queue.Enqueue(bsd);
			}
			are.Set();
		}

		#endregion Adding and Subtracting objects from list to save

		#region Cancel, Wait Till Done, and Wait Till Done Async

		public void Cancel() {
			if (trace.IsTraceInformationEnabled)
				trace.TraceInformation("BackgroundSave: Cancel has been called");
			cancel.Cancel();
			are.Set();
			taskProcess.Wait();
		}

		public void WaitTillDone() {

			ManualResetEvent done = new ManualResetEvent(false);
			Task.Run(() => WaitTillDoneInternal(done));
			// ..on the control's own thread the changes are accepted through its messages, so they are let run meanwhile...
			while (!done.WaitOne(10)) {
				if (control != null && !control.InvokeRequired)
					Application.DoEvents();
			}
		}

		public async Task WaitTillDoneAsync() {
			await WaitTillDoneInternal(null);
		}

		#endregion Cancel, Wait Till Done, and Wait Till Done Async

		#region Add and Remove processed table names

		public void AddProcessedTableNames(string tableName) {
			if (!ProcessedTableNames.Contains(tableName)) {
				ProcessedTableNames.Add(tableName);
			}
		}

		public void RemoveProcessedTableNames(string tableName) {
			if (ProcessedTableNames.Contains(tableName)) {
				ProcessedTableNames.Remove(tableName);
			}
		}

		#endregion Add and Remove processed table names

		private async Task WaitTillDoneInternal(ManualResetEvent done) {
			try {
				// Common
				if (trace.IsTraceInformationEnabled)
					trace.TraceInformation("BackgroundSave: Waiting for taskProcessQueue to complete");

				// ..are we done yet?
				lock (lockTaskProcessQueue) {
					lock (listAcceptChanges) {
						if (taskProcessQueue == null && listAcceptChanges.Count == 0 && queue.Count == 0) {
							if (done != null)
								done.Set();
							return;
						}
					}
				}

				// ..wait for the task process queue to complete, and to start if the Process loop has
				// not picked up the queue yet...
				while ((taskProcessQueue != null || queue.Count > 0) && !cancel.IsCancellationRequested)
					await (taskProcessQueue ?? Task.Delay(10));
				if (listAcceptChanges.Count > 0)
					await AsyncManualResetEvent.WaitAll(listAcceptChanges.ToArray());
				if (done != null)
					done.Set();
			}
			catch {
				if (done != null)
					done.Set();
				throw;
			}
		}

		#endregion Method Region...

		#region Processing...

		/// <summary>
		/// Processing...
		/// </summary>
		void Process() {
			while (true) {
				// Wait
				are.WaitOne();

				// Cancel?
				if (cancel.IsCancellationRequested) {
					if (trace.IsTraceInformationEnabled)
						trace.TraceInformation("BackgroundSave: CancellationRequested so breaking out of Process loop");
					break;
				}

				// ..let nobody add to taskProcessQueue while this block is being executed...
				lock (lockTaskProcessQueue) {

					// Wait in case the task completes in between; a save that failed with no reporter ends the task with
					// its error and leaves it here, so it is cleared...
					try {
						taskProcessQueue?.Wait();
					}
					catch (AggregateException) {
						taskProcessQueue = null;
					}

					// Again, check to be sure nobody else is running this...
					if (taskProcessQueue == null) {

						// ..not the best approach but it works...
						lock (queue) {
							if (queue.Count > 0) {
								if (trace.IsTraceInformationEnabled)
									trace.TraceInformation("BackgroundSave: Starting the ProcessQueue loop with count of " + queue.Count);

								// ..the field is set before the task starts, so the task's own clearing of it comes after...
								taskProcessQueue = new Task(() => ProcessQueue());
								taskProcessQueue.Start();
							}
						}
					}
				}
			}
			if (trace.IsTraceInformationEnabled)
				trace.TraceInformation("BackgroundSave: Process completed");
		}

		void ProcessQueue() {
			// Common
			int queueCount;
			lock (queue) {
				queueCount = queue.Count;
			}
			if (trace.IsTraceInformationEnabled)
				trace.TraceInformation("BackgroundSave: ProcessQueue starts with a count of " + queueCount);

			while (queueCount > 0) {
				// Common
				BackgroundSaveData bsd;
				lock (queue) {
					bsd = queue.Dequeue();
				}

				// Display
				IDisposable displayStatusObject = null;
				if (displayStatus != null)
					displayStatusObject = displayStatus.Invoke("Background Save: Write");

				// Save...
				using (NeoB newContext = sourceObjectContext.CreateSiblingContext()) {
					bool saved = false;
					try {
						// Copy the extended properties...
						foreach (object o in sourceObjectContext.ExtendedProperties.Keys) {
							newContext.ExtendedProperties[o] = sourceObjectContext.ExtendedProperties[o];
						}

						// Process...
						foreach (StoreEntityObject seo in bsd.BusinessObjectsToSave) {
							// This is not 100% safe, but still safe because we're calling SaveEntityObject and not SaveObjectContext...
							bool exists = newContext.Exists(seo.ObjectId.TableName, seo.ObjectId.PkValues);
							if (trace.IsTraceInformationEnabled)
								trace.TraceInformation("BackgroundSave: ProcessQueue: CreatingObject {0} which {1} in the database and original item array is {2}", seo.ObjectId, exists ? "exists" : "does not exist", seo.ItemArrayOriginal == null ? "null" : "not null");
							IEntityObject newEo = newContext.CreateObject(seo.Type, seo.ObjectId.PkValues);
							CopyItemArray(newEo, seo.ItemArrayOriginal, seo.ItemArray, exists);
							if (trace.IsTraceInformationEnabled) {
								trace.TraceInformation("BackgroundSave: ProcessQueue: {0}: {1}", seo.ObjectId.TableName, DataSetTracing.OutputEntityObject(newEo, false));
							}
						}
						foreach (ObjectId oid in bsd.BusinessObjectsToDelete) {
							if (trace.IsTraceInformationEnabled)
								trace.TraceInformation("BackgroundSave: ProcessQueue: DeletingObject " + oid);
							IEntityObject newEo = newContext.CreateObject(NeoB.EntityMapFactory.GetMap(oid.TableName).ConcreteObjectType, oid.PkValues);
							newEo.Row.AcceptChanges();
							// AcceptChanges is called above to simulate the way the web service works. DataRow.Delete does not exist on the web service. Instead
							// the DataRow is disposed. Calling Delete here should put the DataRow in the correct state in the database.
							newEo.Row.Delete();
						}

						// SaveChanges...
						if (trace.IsTraceInformationEnabled)
							trace.TraceInformation("BackgroundSave: ProcessQueue: SaveChanges");
						NeoUtil.SaveChangesRetry(newContext);
						saved = true;

						if (verifyRowUnchanged != null) {
							foreach (StoreEntityObject seo in bsd.BusinessObjectsToSave) {
								foreach (string vru in verifyRowUnchanged) {
									if (vru == seo.ObjectId.TableName) {
										IEntityObject eo = newContext.GetLocalObjectFromTable(seo.ObjectId.TableName, seo.ObjectId.PkValues);
										if (eo != null)
											bsd.AddLastModifiedDate(seo.ObjectId, eo.GetProperty<DateTime>("LastModifiedDate"));
									}
								}
							}
						}
					}
					catch (Exception ex) {
						if (trace.IsTraceErrorEnabled)
							trace.TraceError(ex, "BackgroundSave: ProcessQueue: Exception -> {0}{2}ObjectContext {1}", Framework.Exceptions.ExceptionHandler.ExceptionToString(ex), DataSetTracing.OutputObjectContext(newContext, false, true), Environment.NewLine);

						// In the case a re isn't passed ...
						if (re != null)
							re.ReportException(ex, "FNCBackgroundSave " + bsd.Source);
						else
							throw;
					}
					finally {
						if (displayStatusObject != null)
							displayStatusObject.Dispose();
					}

					// This thread needs to stay in sync with the main thread that owns the ObjectContext so the accept changes is calls right now is simulating a
					// non-accept changes database call. A failed save leaves the rows changed there...
					if (!saved) {
						if (bsd.DisplayStatusObject != null)
							bsd.DisplayStatusObject.Dispose();
					}
					else if (control != null && !bsd.IgnoreInvoke) {
						AsyncManualResetEvent mre = new AsyncManualResetEvent(false);
						lock (listAcceptChanges) {
							listAcceptChanges.Add(mre);
						}
						control.BeginInvoke(new AcceptChangesDelegate(AcceptChanges), bsd, mre);
					}
					else {
						AcceptChanges(bsd, null);
					}
				}

				// ..update the count and continue if there is more...
				lock (queue) {
					queueCount = queue.Count;
				}

				// Debugging
				if (trace.IsTraceInformationEnabled)
					trace.TraceInformation("BackgroundSave: ProcessQueue continuing with a count of " + queueCount);
			}
			if (trace.IsTraceInformationEnabled)
				trace.TraceInformation("BackgroundSave: ProcessQueue completed");
			taskProcessQueue = null;
		}

		void CopyItemArray(IEntityObject eo, object[] itemArrayOriginal, object[] itemArray, bool exists)
		{
			// ..we don't need to save the neo lock when we update these items and we don't need to validate because that was done in the main thread...
			// ..also use this to keep the changes out of the TS log. This option isn't available in CopyItem...
			NeoB context = eo.Context;
			context.EntityObjectLock.PerformUsingWriteLock(eo.EntityMap.TableName, () => {
				// ..the original columns cannot reference a foreign key that didn't exist when this retrieved object was retrieved so first we set these back
				// ..to the original so that we can set them back else badness in SQL Server is thrown up (e.g. see constraint violation)...
				if (exists) {
					if (itemArrayOriginal != null) {
						for (int i = 0; i < eo.Row.Table.Columns.Count; i++) {
							if (!ObjectHelper.CompareObjects(eo.Row[i], itemArrayOriginal[i]))
								eo.Row[i] = itemArrayOriginal[i];
						}
					}

					// ..we also need to accept the changes..
					RetryExceptionUtility.CollectionEnumerationRetry(() => eo.Row.AcceptChanges(), false, 1);
				}

				// ..then we may set all of the columns to what they need to be and not throw an exception...
				for (int i = 0; i < eo.Row.Table.Columns.Count; i++) {
					if (!exists || !ObjectHelper.CompareObjects(eo.Row[i], itemArray[i])) {
						// ..collection errors ("Collection was modified; enumeration operation might not execute.") were occuring
						// ..but it was not constistent. This is also a background thread so we are going to retry this operation on the exception.....
						RetryExceptionUtility.CollectionEnumerationRetry(() => eo.Row[i] = itemArray[i], true, 1);
					}
				}
			});
		}

		void AcceptChanges(BackgroundSaveData bsd, AsyncManualResetEvent mre) {

			try {
				foreach (StoreEntityObject seo in bsd.BusinessObjectsToSave) {
					IEntityObject eo = sourceObjectContext.GetLocalObjectFromTable(seo.ObjectId.TableName, seo.ObjectId.PkValues);
					if (eo == null) {
						if (trace.IsTraceInformationEnabled)
							trace.TraceInformation("BackgroundSave: AcceptChanges: " + seo.ObjectId + " does not exist in original ObjectContext");
						continue;
					}

					if (!eo.IsDeleted) {
						if (trace.IsTraceInformationEnabled)
							trace.TraceInformation("BackgroundSave: AcceptChanges: " + seo.ObjectId + " accepting changes in original ObjectContext");

						// ..it does not really matter what we pass for itemArrayOriginal because it will not be used in the REST call...
						CopyItemArray(eo, seo.ItemArray, eo.Row.ItemArray, true);

						DateTime lastModifiedDate;
						if (bsd.LastModifiedDates != null && bsd.LastModifiedDates.TryGetValue(seo.ObjectId, out lastModifiedDate)) {
							eo.SetProperty("LastModifiedDate", lastModifiedDate);
						}
					}
					else if (trace.IsTraceInformationEnabled)
						trace.TraceInformation("BackgroundSave: AcceptChanges: " + seo.ObjectId + " was deleted in original ObjectContext");
				}
				foreach (ObjectId oid in bsd.BusinessObjectsToDelete) {
					// Common
					if (trace.IsTraceInformationEnabled)
						trace.TraceInformation("BackgroundSave: AcceptChanges: " + oid + " removing from original ObjectContext");

					// ..this normally won't exist and this will be still so no worries...
					IEntityObject eo = ((IObjectStore)sourceObjectContext).ObjectTable.GetDeletedObject(oid);
					if (eo != null)
						eo.Remove(true);
				}
			}
			catch (Exception ex) {
				if (trace.IsTraceErrorEnabled)
					trace.TraceError(ex, "BackgroundSave: AcceptChanges: Exception");

				// In the case a re isn't passed ...
				if (re != null)
					re.ReportException(ex, "FNCBackgroundSaveAcceptChanges " + bsd.Source);
				else
					throw;
			}
			finally {
				if (mre != null) {
					lock (listAcceptChanges) {
						listAcceptChanges.Remove(mre);
						mre.Set();
					}
				}
				if (bsd.DisplayStatusObject != null)
					bsd.DisplayStatusObject.Dispose();
			}
		}

		private class BackgroundSaveData {
			StoreEntityObject[] businessObjectsToSave;
			ObjectId[] businessObjectsToDelete;
			string source;
			StackTrace stackTrace;
			Dictionary<ObjectId, DateTime> lastModifiedDates;
			IDisposable displayStatusObject;
			bool ignoreInvoke;

			public BackgroundSaveData(StackTrace stackTrace, string source, IDisposable displayStatusObject, bool ignoreInvoke, StoreEntityObject[] businessObjectsToSave, ObjectId[] businessObjectsToDelete) {
				this.businessObjectsToSave = businessObjectsToSave;
				this.businessObjectsToDelete = businessObjectsToDelete;
				this.stackTrace = stackTrace;
				this.source = source;
				this.displayStatusObject = displayStatusObject;
				this.ignoreInvoke = ignoreInvoke;
			}

			public void AddLastModifiedDate(ObjectId oid, DateTime lastModifiedDate) {
				if (lastModifiedDates == null)
					lastModifiedDates = new Dictionary<ObjectId, DateTime>();
				lastModifiedDates.Add(oid, lastModifiedDate);
			}

			public string Source {
				get { return source; }
			}

			public IDisposable DisplayStatusObject {
				get { return displayStatusObject; }
			}

			public StoreEntityObject[] BusinessObjectsToSave {
				get { return businessObjectsToSave; }
			}

			public ObjectId[] BusinessObjectsToDelete {
				get { return businessObjectsToDelete; }
			}

			public Dictionary<ObjectId, DateTime> LastModifiedDates {
				get { return lastModifiedDates; }
			}

			public bool IgnoreInvoke {
				get { return ignoreInvoke; }
			}
		}

		private class StoreEntityObject {
			ObjectId oid;
			object[] itemArray;
			object[] itemArrayOriginal;
			Type type;
			DataRowState rowState;

			public StoreEntityObject (IEntityObject eo) {
				type = eo.EntityMap.ConcreteObjectType;
				oid = new ObjectId(eo);
				itemArray = eo.Row.ItemArray;
				rowState = eo.RowState;

				if (rowState != DataRowState.Added)
					itemArrayOriginal = DataRowUtilities.ItemArrayOriginal(eo.Row);
			}

			public Type Type {
				get { return type; }
			}

			public ObjectId ObjectId {
				get { return oid; }
			}

			public object[] ItemArray {
				get { return itemArray; }
			}

			public object[] ItemArrayOriginal {
				get { return itemArrayOriginal; }
			}
		}

		#endregion Processing...

		#region Delegates...

		private delegate void AcceptChangesDelegate(BackgroundSaveData bsd, AsyncManualResetEvent mre);
		public delegate IDisposable DisplayStatusDelegate(string status);

		#endregion Delegates...
	}
}
