/*
 * Detects object contexts opened and left undisposed during the tracker's lifetime. The
 * constructor snapshots the live contexts known to ObjectContextFactory.ResourceTracker, keyed by
 * hash code with their names. Dispose takes a second snapshot, drops every key present in the
 * first, and logs whatever remains.
 */
using System;
using System.Collections.Generic;
using cyviRix.Framework.Exceptions;
using cyviRix.Framework.Util;
using log4net;
using Neo.Core;

namespace cyviRix.Framework.NeoWrapper
{
    public class ObjectContextTracker : IDisposable
    {
        private bool _disposing = false;
        private readonly Dictionary<int, String> _currentlyActiveContexts;

        public ObjectContextTracker()
        {
            _currentlyActiveContexts = currentlyActiveContexts;
        }

        public void Dispose()
        {
            lock (this)
            {
                // Checked under lock(this), so repeated or concurrent Dispose calls compare and
                // log at most once.
                if (_disposing)
                {
                    return;
                }
                _disposing = true;
                Dictionary<int, String> activeContexts = currentlyActiveContexts;
                // If 3 contexts were live at construction and 5 are live now with those 3 still
                // open, 2 remain and are logged.
                foreach (KeyValuePair<int, String> pair in _currentlyActiveContexts)
                {
                    if (activeContexts.ContainsKey(pair.Key))
                    {
                        activeContexts.Remove(pair.Key);
                    }
                }
                if (activeContexts.Count == 0)
                {
                    return;
                }
                // The exception is built only to format the message and is never thrown.
                ObjectContextTrackerException exception = new ObjectContextTrackerException(activeContexts);
                Logging.LogMessage(Logger, "ObjectContextTracker:Dispose Found Leak - " + exception.Message);
                exception = null;
            }
        }

        private static readonly ILog Logger = Logging.MyLogger;

        /// <summary>
        /// Each read builds a new dictionary; keys are hash codes, so two live contexts with equal
        /// hash codes would make Add throw.
        /// </summary>
        private Dictionary<int, String> currentlyActiveContexts
        {
            get
            {
                Dictionary<int, String> temp = new Dictionary<int, String>();
                foreach (ResourceItem< ObjectContext> item in ObjectContextFactory.ResourceTracker.Resources)
                {
                    if (item.Reference is ObjectContext && item.IsDisposed == false)
                    {
                        temp.Add(item.Reference.GetHashCode(), item.Name);
                    }
                }
                return temp;
            }
        }
    }

    public class ObjectContextTrackerException : DeveloperException
    {
        private readonly Dictionary<int, String> _extraContextDictionary;

        public ObjectContextTrackerException(Dictionary<int, String> extraContextDictionary)
        {
            _extraContextDictionary = extraContextDictionary;
        }

        public override String Message
        {
            get
            {
                System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();

                foreach (KeyValuePair<int, String> pair in _extraContextDictionary)
                {
                    if (stringBuilder.Length > 0)
                    {
                        stringBuilder.Append(Environment.NewLine);
                    }
                    stringBuilder.Append(pair.Value);
                }

                // Names are listed one per line after a fixed header; an empty dictionary gives
                // only the header and a trailing newline.
                return "ObjectContextTracker found Object Context increase." + Environment.NewLine + stringBuilder.ToString();
            }
        }
    }
}
