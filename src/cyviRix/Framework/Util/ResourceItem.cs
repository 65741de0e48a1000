using System;
using System.Diagnostics;
using System.Collections.Concurrent;

namespace cyviRix.Framework.Util
{
    /// <summary>
    /// This class is a wrapper class to help track objects for which the method Dispose should get called, but we are not sure it gets called.
    /// It creats a weak reference to the object while storing the classname as well as the stacktrace so we always know which class and where
    ///</summary>
    [Serializable]
    public class ResourceItem<TObject>
    {
        protected string className;
        protected string stackTrace;
        protected bool isDisposed;
        protected bool isAlive;

        [NonSerialized]
        protected WeakReference weakReference;

        public ResourceItem(string className, string stackTrace, TObject reference)
        {
            this.className = className;
            this.stackTrace = stackTrace;
            weakReference = new WeakReference(reference);
            isDisposed = !(reference is IDisposable);
        }

        public string Name
        {
            get
            {
                string sStatus = string.Empty;
                if (this.IsAlive)
                    sStatus = "A";
                else
                    sStatus = "a";

                if (!this.IsDisposed)
                    sStatus += "D";
                else
                    sStatus += "d";
                sStatus += this.className;
                return sStatus;
            }
        }

        public string ClassName
        {
            get { return className; }
            set { className = value; }
        }

        public string StackTrace
        {
            get { return stackTrace; }
        }

        public bool IsAlive
        {
            get
            {
                if (weakReference != null)
                {
                    isAlive = weakReference.IsAlive;
                }
                return isAlive;
            }
        }

        public TObject Reference { get { return (TObject)this.weakReference.Target; } }

        public bool IsDisposed
        {
            get { return isDisposed; }
            set { isDisposed = value; }
        }

    }
}
