/*
 * Receiver contract that executes a T request and returns nothing.
 */
namespace cyviRix.Framework.Util
{
    public interface ICommandReceiverWithRequestDataNoResult<in T>
    {
        void Execute(T request);
    }
}
