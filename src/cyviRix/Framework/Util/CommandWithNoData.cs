/*
 * Wraps a receiver that takes no request data behind ICommand, so Execute just forwards to the
 * receiver's own Execute and returns nothing.
 */
using cyviRix.Framework.Interfaces;

namespace cyviRix.Framework.Util
{
    public class CommandWithNoData<T> : ICommand
    {
        private readonly ICommandReceiverNoRequestData<T> receiver;

        public CommandWithNoData(ICommandReceiverNoRequestData<T> receiver)
        {
            this.receiver = receiver;
        }

        public void Execute()
        {
            this.receiver.Execute();
        }
    }
}
