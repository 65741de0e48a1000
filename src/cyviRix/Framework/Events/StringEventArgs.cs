/*
 * Event data carrying one string, read-only to callers but writable by subclasses through the
 * protected field.
 */
using System;
namespace cyviRix.Framework.Events
{
    public class StringEventArgs : EventArgs
    {
        protected string value;

        public StringEventArgs(string value)
        {
            this.value = value;
        }

        public string Value
        {
            get { return this.value; }
        }
    }
}
