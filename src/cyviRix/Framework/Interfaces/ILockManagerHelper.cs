/*
 * Supplies host and user names and a check that the caller is authenticated.
 */
namespace cyviRix.Framework.Interfaces
{
    public interface ILockManagerHelper
    {
        void VerifyAuthenticated();
        string HostName { get; }
        string UserName { get; }
    }
}
