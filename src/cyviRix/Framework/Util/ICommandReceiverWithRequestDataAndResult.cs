/*
 * Receiver contract that executes a T request and returns an ActionResult.
 */
using cyviRix.Framework.Interfaces;

namespace cyviRix.Framework.Util
{
    public interface ICommandReceiverWithRequestDataAndResult<in T>
    {
        ActionResult Execute(T command);
    }
}
