/*
 * Checks that the four command wrappers call the matching Execute on one receiver, passing the
 * stored request where there is one and returning the receiver's own ActionResult.
 */
using System.Collections.Generic;
using cyviRix.Framework.Interfaces;
using cyviRix.Framework.Util;
using Xunit;

namespace Framework.Tests
{
    public class CommandTests
    {
        /// <summary>
        /// Implements all four receiver interfaces explicitly, so each command can reach only the
        /// overload its interface names, and each overload logs a different entry.
        /// </summary>
        private class Receiver : ICommandReceiverNoRequestData<string>, ICommandReceiverWithRequestDataNoResult<string>,
            ICommandReceiverWithNoRequestDataAndResult<string>, ICommandReceiverWithRequestDataAndResult<string>
        {
            public readonly List<string> Calls = new List<string>();
            public readonly ActionResult Result = new ActionResult();
            void ICommandReceiverNoRequestData<string>.Execute() { Calls.Add("none"); }
            void ICommandReceiverWithRequestDataNoResult<string>.Execute(string request) { Calls.Add(request); }
            ActionResult ICommandReceiverWithNoRequestDataAndResult<string>.Execute() { Calls.Add("result"); return Result; }
            ActionResult ICommandReceiverWithRequestDataAndResult<string>.Execute(string command) { Calls.Add(command + "+result"); return Result; }
        }

        [Fact]
        public void CommandsPassRequestsToReceiversAndReturnResults()
        {
            var receiver = new Receiver();
            var commands = new ICommand[] { new CommandWithNoData<string>(receiver), new CommandWithRequestData<string>(receiver, "req") };
            foreach (var command in commands)
                command.Execute();
            var withResults = new ICommandWithActionResult[] { new CommandWithNoDataWithResult<string>(receiver), new CommandWithRequestDataAndResult<string>(receiver, "req") };
            foreach (var command in withResults)
                Assert.Same(receiver.Result, command.Execute());
            // The expected order follows the two loops: the plain commands first, then those with
            // results, each in array order.
            Assert.Equal(new[] { "none", "req", "result", "req+result" }, receiver.Calls);
        }
    }
}
