/*
 * Captures a receiver and its request when constructed, then on Execute passes that same stored
 * request to the receiver and returns the ActionResult it produces, fitting the
 * ICommandWithActionResult interface.
 */
using cyviRix.Framework.Interfaces;

namespace cyviRix.Framework.Util
{
    public class CommandWithRequestDataAndResult<T> : ICommandWithActionResult
    {
        private readonly ICommandReceiverWithRequestDataAndResult<T> commandReceiver;
        private readonly T request;

        public CommandWithRequestDataAndResult(ICommandReceiverWithRequestDataAndResult<T> commandReceiver, T request)
        {
            this.commandReceiver = commandReceiver;
            this.request = request;
        }

        public ActionResult Execute()
        {
            return this.commandReceiver.Execute(this.request);
        }
    }
}
