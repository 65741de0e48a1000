namespace cyviRix.Framework.Events
{
    /// <summary>
    /// Generic event handler.
    /// </summary>
    /// <typeparam name="T">The type of object</typeparam>
    /// <param name="sender">The <c>object</c> who is raising this method (that is: <c>this</c>)</param>
    /// <param name="e">The <c>GenericEventArgs&lt;T&gt;</c> containing the type of data.</param>
    public delegate void GenericEventHandler<T>(object sender, GenericEventArgs<T> e);
}
