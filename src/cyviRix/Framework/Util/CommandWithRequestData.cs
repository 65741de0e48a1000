/*
 * Binds a request object to a receiver at construction so the pair can later run as a
 * parameterless ICommand; Execute hands that stored request to the receiver and returns nothing.
 */
using cyviRix.Framework.Interfaces;

namespace cyviRix.Framework.Util
{
    public class CommandWithRequestData<T> : ICommand
    {
        private readonly ICommandReceiverWithRequestDataNoResult<T> receiver;
        private readonly T request;

        public CommandWithRequestData(ICommandReceiverWithRequestDataNoResult<T> receiver, T request)
        {
            this.receiver = receiver;
            this.request = request;
        }

        public void Execute()
        {
            this.receiver.Execute(this.request);
        }
    }
}
