/*
 * Keeps warnings grouped by a category string, each category holding an optional header and
 * messages keyed by Guid, and raises Updated after changes. Every method that changes the
 * collection locks on this instance, as do ToString and the ten-second timer handler, so a change
 * cannot collide with a timer pass. Each timer tick counts down the timed warnings and drops those
 * whose count reaches zero. Adding a warning with a positive time starts the timer, and the timer
 * stops itself once no timed warning is left counting. ToString renders each category that has
 * messages, indenting them under its header when one is set. Dispose releases only the timer.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Timers;
using cyviRix.Framework.Exceptions;

namespace cyviRix.Framework.Events
{
    public class WarningList : IDisposable
    {
        /// <summary>
        /// Maps a category name to its header and Guid-keyed messages; a category can exist with a
        /// header and no messages.
        /// </summary>
        private Dictionary<string, WarningType> warnings;
        protected System.Timers.Timer timer;

        #region Constructors (1)

        public WarningList()
        {
            warnings = new Dictionary<string, WarningType>();

            // AutoReset keeps its default, so once started the timer ticks every ten seconds until
            // timer_Elapsed stops it; Elapsed runs on a thread-pool thread, so Updated can be
            // raised off the caller's thread.
            timer = new System.Timers.Timer(10000.0);  // 10 seconds
            timer.Elapsed += new ElapsedEventHandler(timer_Elapsed);
        }

        #endregion Constructors

        #region Methods (7)

        // Public Methods (7)

        public Dictionary<Guid, String> GetAllWarnings(String warningType)
        {
            // Returns null for an unknown category but an empty dictionary for one that only has a
            // header; this read takes no lock.
            if (!warnings.ContainsKey(warningType))
            {
                return null;
            }

            Dictionary<Guid, String> retVal = new Dictionary<Guid, String>();
            foreach (Guid key in warnings[warningType].Warnings.Keys)
            {
                retVal.Add(key, warnings[warningType].Warnings[key].Warning);
            }
            return retVal;
        }

        public String GetWarning(String warningType, Guid uid)
        {
            if (!warnings.ContainsKey(warningType))
            {
                return null;
            }
            if (!warnings[warningType].Warnings.ContainsKey(uid))
            {
                return null;
            }

            return warnings[warningType].Warnings[uid].Warning;
        }

        public void AddWarning(string warningType, string warning)
        {
            // Warnings added without a uid all use Guid.Empty as their key, so a second one in the
            // same category replaces the first.
            AddWarning(warningType, Guid.Empty, warning, 0);
        }

        public void AddWarning(string warningType, Guid uid, string warning)
        {
            AddWarning(warningType, uid, warning, 0);
        }

        public void AddWarning(string warningType, Guid uid, string warning, int warningTime)
        {
            // Added a lock so that collection is not changed between timer updates which can result in an exception.
            lock (this)
            {
                // Null or empty text means removal; RemoveWarning re-enters the same lock, which
                // Monitor allows, and raises Updated itself only if an entry was actually removed.
                if (String.IsNullOrEmpty(warning))
                {
                    RemoveWarning(warningType, uid);
                    return;
                }

                WarningType type;

                if (!warnings.ContainsKey(warningType))
                {
                    type = new WarningType();
                    warnings.Add(warningType, type);
                }
                else
                {
                    type = warnings[warningType];
                }

                if (!type.Warnings.ContainsKey(uid))
                {
                    type.Warnings.Add(uid, new WarningInfo(warning, warningTime));
                }
                else
                {
                    // Replacing an entry also restarts its countdown from the new warningTime.
                    type.Warnings[uid] = new WarningInfo(warning, warningTime);
                }

                // Only a positive warningTime makes a timed warning; zero or negative ones stay
                // until removed and never start the timer.
                if (warningTime > 0 && !timer.Enabled)
                {
                    timer.Start();
                }
            }
            // Raised after the lock is released.
            OnUpdated();
        }

        public void RemoveWarning(string warningType)
        {
            lock (this)
            {
                if (warnings.ContainsKey(warningType))
                {
                    // A category with a header is emptied rather than removed, so the header
                    // survives for later warnings; Updated is raised even if the category did not
                    // exist.
                    if (string.IsNullOrEmpty(warnings[warningType].Header))
                    {
                        warnings.Remove(warningType);
                    }
                    else
                    {
                        warnings[warningType].Clear();
                    }
                }
            }
            OnUpdated();
        }

        public void RemoveWarning(string warningType, Guid uid)
        {
            lock (this)
            {
                if (!warnings.ContainsKey(warningType))
                {
                    return;
                }
                // Nothing matched, so return without raising Updated.
                if (!warnings[warningType].Warnings.ContainsKey(uid))
                {
                    return;
                }

                warnings[warningType].Warnings.Remove(uid);
            }
            OnUpdated();
        }

        /// <summary>
        /// Removes all warnings.
        /// </summary>
        public void Clear()
        {
            lock (this)
            {
                // Drops headers as well as messages.
                warnings.Clear();
            }
            OnUpdated();
        }

        public void AddWarningHeader(string warningType, String header)
        {
            lock (this)
            {
                if (!warnings.ContainsKey(warningType))
                {
                    // A header-only category is neither shown by ToString nor counted by
                    // HasWarnings until it gets a message.
                    warnings.Add(warningType, new WarningType(header));
                }
                else
                {
                    warnings[warningType].Header = header;
                }
            }
            OnUpdated();
        }

        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            lock (this)
            {
                //alerts various sources
                foreach (string key in warnings.Keys)
                {
                    // Categories without messages are skipped entirely, header included.
                    if (warnings[key].Warnings.Keys.Count == 0)
                    {
                        continue;
                    }

                    if (sb.Length > 0)
                    {
                        sb.AppendLine();
                    }

                    //alert headers
                    string header = warnings[key].Header;
                    if (!String.IsNullOrEmpty(header))
                    {
                        sb.AppendLine(header);
                    }

                    //alert warnings
                    foreach (WarningInfo warningInfo in warnings[key].Warnings.Values)
                    {
                        //alert tab
                        if (!String.IsNullOrEmpty(header))
                        {
                            // Example: header "Disk" with messages "a" and "b" gives the lines
                            // "Disk", "     a" and "     b"; a blank line separates this block
                            // from the previous category.
                            sb.Append("     ");
                        }
                        sb.AppendLine(warningInfo.Warning);
                    }
                }

                return sb.ToString();
            }
        }

        #endregion Methods

        private void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            bool warningRemoved = false;
            // Added a lock so that collection is not changed between timer updates which can result in an exception.
            lock (this)
            {
                bool warningFound = false;
                foreach (WarningType type in warnings.Values)
                {
                    // Keys are collected here and removed after the loop, because a Dictionary
                    // cannot be changed while it is being enumerated.
                    List<Guid> removedKey = new List<Guid>();

                    foreach (Guid key in type.Warnings.Keys)
                    {
                        WarningInfo info = type.Warnings[key];
                        if (info.TimedWarning)
                        {
                            // Reading WarningTime decrements it, so each tick reads it exactly
                            // once; a warning added with 3 reads 2, then 1, then 0 and is removed
                            // on the third tick.
                            if (info.WarningTime == 0)
                            {
                                removedKey.Add(key);
                                warningRemoved = true;
                            }
                            else
                            {
                                warningFound = true;
                            }
                        }
                    }

                    foreach (Guid key in removedKey)
                    {
                        type.Warnings.Remove(key);
                    }
                }
                // Untimed warnings do not keep the timer alive; it stops once no timed warning is
                // still counting down, and a later timed AddWarning restarts it.
                if (!warningFound)
                    timer.Stop();
            }
            if (warningRemoved)
                OnUpdated();
        }

        #region Properties (1)

        public bool HasWarnings
        {
            get
            {
                // True only if some category holds at least one message; takes no lock.
                foreach (WarningType type in warnings.Values)
                {
                    if (type.Warnings.Count > 0)
                        return true;
                }
                return false;
            }
        }

        #endregion Properties

        #region Events (1)

        public event EventHandler Updated;

        protected virtual void OnUpdated()
        {
            // Handlers run synchronously, and when called from timer_Elapsed they run on the
            // timer's thread.
            if (Updated != null)
                Updated(this, EventArgs.Empty);
        }

        #endregion Events

        #region IDisposable Members

        public void Dispose()
        {
            // Only the timer is released; the warnings and Updated subscribers are left as they
            // are.
            timer.Dispose();
        }

        #endregion

        #region Protected Classes

        /// <summary>
        /// One category: an optional header plus messages keyed by Guid; Clear empties the messages
        /// but keeps the header.
        /// </summary>
        protected class WarningType
        {
            protected string header;
            protected Dictionary<Guid, WarningInfo> warnings;

            public WarningType()
            {
                warnings = new Dictionary<Guid, WarningInfo>();
            }

            public WarningType(string header)
                : this()
            {
                this.header = header;
            }

            public string Header
            {
                get { return header; }
                set { header = value; }
            }

            public Dictionary<Guid, WarningInfo> Warnings
            {
                get { return warnings; }
            }

            public void Clear()
            {
                warnings.Clear();
            }
        }

        /// <summary>
        /// One message and, for a timed one, its remaining tick count.
        /// </summary>
        protected class WarningInfo
        {
            protected string warning;
            protected int warningTime;
            protected bool timedWarning;

            public WarningInfo(String warning)
            {
                this.warning = warning;
            }

            public WarningInfo(String warning, int warningTime)
                : this(warning)
            {
                this.warningTime = warningTime;
                // Set once at construction and never changed, so it stays true even after the
                // count reaches zero.
                timedWarning = warningTime > 0;
            }

            public string Warning
            {
                get { return warning; }
            }

            public int WarningTime
            {
                get
                {
                    // Has a side effect: each read of a nonzero count lowers it by one and returns
                    // the new value, so any read outside timer_Elapsed shortens the countdown.
                    if (warningTime != 0)
                        return --warningTime;
                    return 0;
                }
            }

            public bool TimedWarning
            {
                get { return timedWarning; }
            }
        }
        #endregion
    }
}
