using System;

namespace cyviRix.Framework.Events
{
    /// <summary>
    /// This event can used for Exception handling.
    /// </summary>
    /// <param name="sender">Object, trigger this event</param>
    /// <param name="e">The event argument, HandleExceptionEventArgs</param>
    public delegate void HandleExceptionEventHandler(object sender, HandleExceptionEventArgs e);
}
