using cyviRix.Framework.Util;

namespace cyviRix.Framework.Service
{
    /// <summary>
    /// SyncTaskManager for callers in the server process that have no client runtime context: it
    /// creates its task instances through the application server's own composition root.
    /// </summary>
    public class LegacySyncTaskManager : SyncTaskManager
    {
        public LegacySyncTaskManager()
            : base(new SyncTaskInstanceCreatorFactory(CircularDependencyCompositionRootFactory.GetCompositionRoot()))
        {
        }
    }
}
