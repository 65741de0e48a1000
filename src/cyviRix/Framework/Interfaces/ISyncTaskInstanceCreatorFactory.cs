/*
 * Supplies ISyncTaskInstanceCreator objects through its one Create method.
 */
namespace cyviRix.Framework.Interfaces
{
    public interface ISyncTaskInstanceCreatorFactory
    {
        ISyncTaskInstanceCreator Create();
    }
}
