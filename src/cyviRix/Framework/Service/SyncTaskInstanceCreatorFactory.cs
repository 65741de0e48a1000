/*
 * Hands out SyncTaskInstanceCreator objects resolved from the composition root, so the container
 * supplies each creator's ICompositionRootFactory and decides whether a creator is shared or new
 * on each call.
 */
using cyviRix.Framework.Interfaces;

namespace cyviRix.Framework.Service
{
    public class SyncTaskInstanceCreatorFactory : ISyncTaskInstanceCreatorFactory
    {
        #region fields

        private readonly ICompositionRoot _compositionRoot;

        #endregion

        #region constructors

        public SyncTaskInstanceCreatorFactory(ICompositionRoot compositionRoot)
        {
            _compositionRoot = compositionRoot;
        }

        #endregion

        #region methods

        public ISyncTaskInstanceCreator Create()
        {
            return _compositionRoot.GetInstance<SyncTaskInstanceCreator>();
        }
        #endregion
    }
}
