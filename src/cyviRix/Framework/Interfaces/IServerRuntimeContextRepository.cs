/*
 * Declares an interface that has no members to implement.
 */
namespace cyviRix.Framework.Interfaces
{
    public interface IServerRuntimeContextRepository
    {
    }
}
