/*
 * T is contravariant but appears in no member; Execute takes no arguments.
 */
namespace cyviRix.Framework.Util
{
    public interface ICommandReceiverNoRequestData<in T>
    {
        void Execute();
    }
}
