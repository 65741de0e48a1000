/*
 * Tests loading through ObjectContextAsync. Each test passes a Loaded callback to GetObject,
 * blocks on the callback's event for up to ten seconds, and then checks what the callback recorded
 * after the using block has disposed the loader. The recorded thread id shows that the load ran
 * away from the test thread. The result and error show how a success and a failure reach the
 * caller. SyncLoaded also implements ISynchronizeInvoke and logs the names of the methods
 * marshalled to it, so the delivery path through the target can be checked.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using cyviRix.Framework.NeoWrapper;
using Neo.Core;
using Xunit;

namespace Framework.Tests
{
    public class DataAsyncTests
    {
        /// <summary>
        /// Captures the single callback of a load and the thread it ran on.
        /// </summary>
        class Loaded
        {
            /// <summary>
            /// Starts unsignalled and only OnLoaded sets it, so WaitOne returning true means the
            /// callback ran.
            /// </summary>
            public readonly ManualResetEvent Done = new ManualResetEvent(false);
            public DtPatient Result;
            public Exception Error;
            public int Thread;

            public void OnLoaded(ObjectContextAsyncBase<DtPatient> oca, DtPatient result, Exception ex)
            {
                Result = result;
                Error = ex;
                // Records the callback's managed thread id so the test can compare it with its
                // own.
                Thread = System.Threading.Thread.CurrentThread.ManagedThreadId;
                // Set after the fields are written, so a thread released by WaitOne reads them
                // already filled in.
                Done.Set();
            }
        }

        // a target with a thread of its own, as a form is: it runs what it is handed at once and names it
        class SyncLoaded : Loaded, ISynchronizeInvoke
        {
            /// <summary>
            /// Method names in the order BeginInvoke received them; locked because callers may be
            /// on other threads.
            /// </summary>
            public readonly List<string> Calls = new List<string>();
            /// <summary>
            /// Always true, so the code under test must go through BeginInvoke or Invoke rather
            /// than call the target directly.
            /// </summary>
            public bool InvokeRequired => true;
            /// <summary>
            /// Logs the delegate's method name, then runs it at once on the caller's thread and
            /// hands back no IAsyncResult.
            /// </summary>
            public IAsyncResult BeginInvoke(Delegate method, object[] args) { lock (Calls) Calls.Add(method.Method.Name); method.DynamicInvoke(args); return null; }
            public object EndInvoke(IAsyncResult result) => null;
            /// <summary>
            /// Invoke is not logged, so only methods posted through BeginInvoke appear in Calls.
            /// </summary>
            public object Invoke(Delegate method, object[] args) => method.DynamicInvoke(args);
        }

        [Fact]
        public void J28_ObjectContextAsync_loads_on_its_thread_and_reports_the_parent_object()
        {
            var uid = Guid.NewGuid();
            // The parent has no data store; the patient exists only in its in-memory data set.
            var parent = new ObjectContext((IDataStore)null);
            var patient = (DtPatient)parent.CreateObject(typeof(DtPatient), new object[] { uid });
            patient.SetProperty("LastName", "Smith");
            // Accepting changes leaves the patient as an unchanged row that the child load can
            // find without a database.
            parent.DataSet.AcceptChanges();
            var loaded = new Loaded();

            using (var oca = new ObjectContextAsync<DtPatient>(parent, false))
            {
                oca.GetObject(loaded.OnLoaded, uid);
                // A false return from the ten-second wait fails the test instead of hanging the
                // run.
                Assert.True(loaded.Done.WaitOne(10000));
            }

            Assert.Null(loaded.Error);
            Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, loaded.Thread);
            Assert.Same(patient, loaded.Result);  // the child's load is merged back: the caller gets its own context's object
        }

        [Fact]
        public void J28_ObjectContextAsync_reports_a_failed_load_to_the_caller()
        {
            var loaded = new Loaded();

            // The new guid matches no row in a context without a data store, so the load has to
            // fail.
            using (var oca = new ObjectContextAsync<DtPatient>(new ObjectContext((IDataStore)null), false))
            {
                oca.GetObject(loaded.OnLoaded, Guid.NewGuid());
                Assert.True(loaded.Done.WaitOne(10000));
            }

            Assert.Null(loaded.Result);
            // The failure arrives through the callback as a NeoException with a null result.
            Assert.IsType<NeoException>(loaded.Error);
        }

        [Fact]
        public void J28_ObjectContextAsync_with_a_maximum_wait_delivers_when_the_target_is_idle()
        {
            var loaded = new SyncLoaded();

            // The extra argument, 50, is given together with a target whose InvokeRequired is
            // true.
            using (var oca = new ObjectContextAsync<DtPatient>(new ObjectContext((IDataStore)null), false, 50))
            {
                oca.GetObject(loaded.OnLoaded, Guid.NewGuid());
                Assert.True(loaded.Done.WaitOne(10000));
            }

            // the result waits for the target's idle time, or the maximum wait, before it is handed over
            Assert.Contains("SubscribeApplicationIdle", loaded.Calls);
        }
    }
}
