/*
 * Exception event data for saves, adding a nullable ReturnOnSave that stays null until a handler
 * sets it to true or false.
 */
using System;

namespace cyviRix.Framework.Events
{
    public class HandleSaveExceptionEventArgs : HandleExceptionEventArgs
    {
        protected bool? returnOnSave;

        public HandleSaveExceptionEventArgs(Exception e)
            : base(e) { }

        public bool? ReturnOnSave
        {
            get { return returnOnSave; }
            set { returnOnSave = value; }
        }
    }
}
