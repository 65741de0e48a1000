namespace cyviRix.Framework.Interfaces
{
    /// <summary>
    /// The result of a command executed through ICommandWithActionResult.
    /// </summary>
    public class ActionResult
    {
    }
}
