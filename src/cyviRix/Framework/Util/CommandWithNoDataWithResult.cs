/*
 * Adapts a receiver that needs no request data but yields an ActionResult to
 * ICommandWithActionResult; Execute forwards the call and passes the receiver's result back
 * unchanged.
 */
using cyviRix.Framework.Interfaces;

namespace cyviRix.Framework.Util
{
    public class CommandWithNoDataWithResult<T> : ICommandWithActionResult
    {
        private readonly ICommandReceiverWithNoRequestDataAndResult<T> receiver;

        public CommandWithNoDataWithResult(ICommandReceiverWithNoRequestDataAndResult<T> receiver)
        {
            this.receiver = receiver;
        }

        public ActionResult Execute()
        {
            return this.receiver.Execute();
        }
    }
}
