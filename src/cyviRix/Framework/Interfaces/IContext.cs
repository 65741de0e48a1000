namespace cyviRix.Framework.Interfaces
{
    /// <summary>
    /// Marker of a context (server, database, user, runtime) that is handed to tasks and services.
    /// </summary>
    public interface IContext
    {
    }
}
