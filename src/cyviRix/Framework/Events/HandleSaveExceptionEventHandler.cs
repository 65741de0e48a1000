using System;

namespace cyviRix.Framework.Events
{
    /// <summary>
    /// This event can used for Service related operation (Save data related operation).
    /// </summary>
    /// <param name="sender">Object, trigger this event</param>
    /// <param name="e">The event argument, HandleSaveExceptionEventArgs</param>
    public delegate void HandleSaveExceptionEventHandler(object sender, HandleSaveExceptionEventArgs e);
}
