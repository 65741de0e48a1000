/*
 * Queues trace calls from any thread and writes them on one background worker. The overridden
 * Error, Information and Verbose methods check the level on the caller's thread, add a TraceItem
 * to a static queue under a lock, and signal an AutoResetEvent. The first constructed instance
 * starts OutputQueue as the single worker for all instances. The worker waits for the signal,
 * drains the queue, and writes each item through the NeoTracing implementation of the instance
 * that queued it. Cancel stops the loop.
 */
using Neo.Core;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace cyviRix.Framework.Util
{
    public class PrmTracing : NeoTracing
    {
        /// <summary>
        /// One queued trace call. prmTracing records the tracer that made the call, so the worker
        /// writes the item through that instance. exception stays null except for the exception
        /// overload of TraceError.
        /// </summary>
        private struct TraceItem
        {
            public PrmTracing prmTracing;

            public string format;

            public object[] args;

            public TraceEventType traceEventType;

            public Exception exception;
        }

        /// <summary>
        /// Shared by every PrmTracing instance and by the worker thread; each Enqueue and Dequeue
        /// takes a lock on it.
        /// </summary>
        private static Queue<TraceItem> queue = new Queue<TraceItem>();

        /// <summary>
        /// Null until the first instance is constructed. Once it is non-null, later constructors
        /// skip starting another worker.
        /// </summary>
        private static CancellationTokenSource taskCancel = null;

        /// <summary>
        /// Wake-up signal for the worker. Set stays latched until WaitOne consumes it, so an item
        /// queued while the worker is draining still wakes it for another pass.
        /// </summary>
        private static AutoResetEvent are = new AutoResetEvent(false);

        public PrmTracing(string name)
            : base(name)
        {
            if (taskCancel == null)
            {
                taskCancel = new CancellationTokenSource();
                Task.Run(delegate
                {
                    OutputQueue();
                }, taskCancel.Token);
            }
        }

        public override void TraceError(string format, params object[] args)
        {
            // The level check runs on the calling thread, so calls for disabled levels never reach
            // the queue.
            if (IsTraceEnabled(TraceEventType.Error))
            {
                lock (queue)
                {
                    queue.Enqueue(new TraceItem
                    {
                        prmTracing = this,
                        format = format,
                        args = args,
                        traceEventType = TraceEventType.Error
                    });
                }
                // Several Set calls before one WaitOne collapse into a single wake-up. That is
                // enough because each wake-up drains the whole queue.
                are.Set();
            }
        }

        public override void TraceError(Exception ex, string format, params object[] args)
        {
            if (IsTraceEnabled(TraceEventType.Error))
            {
                lock (queue)
                {
                    queue.Enqueue(new TraceItem
                    {
                        prmTracing = this,
                        format = format,
                        args = args,
                        traceEventType = TraceEventType.Error,
                        exception = ex
                    });
                }
                are.Set();
            }
        }

        /// <summary>
        /// args is left null here; the worker uses that to choose the single-string overload when
        /// it writes the item.
        /// </summary>
        public virtual void TraceInformation(string message)
        {
            if (IsTraceEnabled(TraceEventType.Information))
            {
                lock (queue)
                {
                    queue.Enqueue(new TraceItem
                    {
                        prmTracing = this,
                        format = message,
                        traceEventType = TraceEventType.Information
                    });
                }
                are.Set();
            }
        }

        public virtual void TraceInformation(string format, params object[] args)
        {
            if (IsTraceEnabled(TraceEventType.Information))
            {
                lock (queue)
                {
                    queue.Enqueue(new TraceItem
                    {
                        prmTracing = this,
                        format = format,
                        args = args,
                        traceEventType = TraceEventType.Information
                    });
                }
                are.Set();
            }
        }

        public override void TraceVerbose(string format, params object[] args)
        {
            if (IsTraceEnabled(TraceEventType.Verbose))
            {
                lock (queue)
                {
                    queue.Enqueue(new TraceItem
                    {
                        prmTracing = this,
                        format = format,
                        args = args,
                        traceEventType = TraceEventType.Verbose
                    });
                }
                are.Set();
            }
        }

        public void OutputQueue()
        {
            // Cancellation is checked only between wake-ups. After Cancel signals the event, the
            // worker drains what is still queued and then leaves the loop.
            while (!taskCancel.IsCancellationRequested)
            {
                are.WaitOne();
                while (queue.Count > 0)
                {
                    TraceItem traceItem;
                    lock (queue)
                    {
                        traceItem = queue.Dequeue();
                    }
                    if (traceItem.prmTracing != null)
                    {
                        switch (traceItem.traceEventType)
                        {
                            case TraceEventType.Error:
                                {
                                    if (traceItem.exception != null)
                                    {
                                        // Error items that carry an exception use the exception
                                        // overload. Both continue and break end this item and move
                                        // on to the next one in the queue.
                                        traceItem.prmTracing.BaseTraceError(traceItem.exception, traceItem.format, traceItem.args);
                                        continue;
                                    }
                                    traceItem.prmTracing.BaseTraceError(traceItem.format, traceItem.args);
                                    continue;
                                }
                            // The cast binds the call to NeoTracing's TraceInformation rather than
                            // the virtual one declared in this class, which would queue the item
                            // again instead of writing it.
                            case TraceEventType.Information:
                                // Items from TraceInformation(string) carry null args and go to
                                // the one-argument overload; an empty args array is treated the
                                // same way.
                                if (traceItem.args == null || traceItem.args.Length == 0)
                                {
                                    ((NeoTracing)traceItem.prmTracing).TraceInformation(traceItem.format);
                                }
                                else
                                {
                                    ((NeoTracing)traceItem.prmTracing).TraceInformation(traceItem.format, traceItem.args);
                                }
                                break;
                            case TraceEventType.Verbose:
                                traceItem.prmTracing.BaseTraceVerbose(traceItem.format, traceItem.args);
                                break;
                        }
                    }
                }
            }
        }

        // The worker writes queued items through NeoTracing; the overrides above only queue them.
        private void BaseTraceError(string format, object[] args)
        {
            base.TraceError(format, args);
        }

        private void BaseTraceError(Exception ex, string format, object[] args)
        {
            base.TraceError(ex, format, args);
        }

        private void BaseTraceVerbose(string format, object[] args)
        {
            base.TraceVerbose(format, args);
        }

        /// <summary>
        /// Requests cancellation, then sets the event so a worker blocked in WaitOne wakes up,
        /// drains the queue, sees the request and exits.
        /// </summary>
        public static void Cancel()
        {
            if (taskCancel != null)
            {
                taskCancel.Cancel();
                are.Set();
            }
        }
    }
}
