namespace cyviRix.Framework.Interfaces
{
    /// <summary>
    /// A task the sync task manager runs on the server for a database.
    /// </summary>
    public interface ISyncTask
    {
        bool Secured { get; }
        object Start(IDBContext dbContext, params object[] parameters);
    }
}
