/*
 * Command contract like ICommand, but its Execute returns an ActionResult.
 */
using cyviRix.Framework.Interfaces;

namespace cyviRix.Framework.Util
{
    public interface ICommandWithActionResult
    {
        ActionResult Execute();
    }
}
