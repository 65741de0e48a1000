/*
 * Event data pairing a typed value with a Cancel flag that handlers can set and the raiser reads
 * afterward.
 */
namespace cyviRix.Framework.Events
{
    public class GenericCancelEventArgs<T> : GenericEventArgs<T>
    {
        protected bool cancel;

        public GenericCancelEventArgs(T value) : base(value) { }

        public bool Cancel
        {
            get { return cancel; }
            set { cancel = value; }
        }
    }
}
