/*
 * Receives hooks for a data-store call: channel start, remote call length, load and database
 * duration.
 */
namespace cyviRix.Framework.Interfaces
{
    public interface IDataStoreProfiler
    {
        void InitChannelCall();
        void RemoteCall(long length);
        void Load();
        void SetDatabaseDuration(int duration);
    }
}
