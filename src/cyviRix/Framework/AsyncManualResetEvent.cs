/*
 * Lets callers await a ManualResetEvent as a Task by parking a thread-pool thread on WaitOne until
 * Set opens the event. Reset closes it again, so waits started after a Reset block until the next
 * Set.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;

namespace cyviRix.Framework
{
    public class AsyncManualResetEvent
    {
        ManualResetEvent mre;

        public AsyncManualResetEvent(bool initialState)
        {
            this.mre = new ManualResetEvent(initialState);
        }

        public void Set()
        {
            mre.Set();
        }

        public void Reset()
        {
            mre.Reset();
        }

        public Task Wait()
        {
            // The returned task completes only when the event is signalled, and it occupies a pool
            // thread for the whole wait.
            return Task.Run(() => mre.WaitOne());
        }

        public static Task WaitAll(params AsyncManualResetEvent[] mres)
        {
            List<Task> tasks = new List<Task>();
            foreach (AsyncManualResetEvent mre in mres)
            {
                tasks.Add(mre.Wait());
            }

            // The outer task completes only after every per-event task has finished, and it holds
            // one more pool thread while it waits.
            return Task.Run(() => Task.WaitAll(tasks.ToArray()));
        }
    }
}
