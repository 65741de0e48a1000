/*
 * Receiver contract whose Execute takes no input and returns an ActionResult.
 */
using cyviRix.Framework.Interfaces;

namespace cyviRix.Framework.Util
{
    public interface ICommandReceiverWithNoRequestDataAndResult<in T>
    {
        ActionResult Execute();
    }
}
