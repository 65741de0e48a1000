/*
 * Parameterless command contract whose Execute takes no input and returns nothing.
 */
namespace cyviRix.Framework.Util
{
    public interface ICommand
    {
        void Execute();
    }
}
