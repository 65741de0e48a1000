/*
 * Event data holding one value of type T, set by the constructor and replaceable through Value;
 * the field is protected so subclasses can write it directly.
 */
using System;
namespace cyviRix.Framework.Events
{
    public class GenericEventArgs<T> : EventArgs
    {
        protected T value;

        #region Constructors (1)

        public GenericEventArgs(T value)
        {
            this.value = value;
        }

        #endregion Constructors

        #region Properties (1)

        public T Value
        {
            get { return value; }
            set { this.value = value; }
        }
        #endregion Properties
    }
}
