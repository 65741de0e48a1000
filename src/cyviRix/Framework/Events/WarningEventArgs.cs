/*
 * Event data for one warning: a category in WarningType and the warning text, kept in the
 * inherited string field and returned by both Warning and Value.
 */
namespace cyviRix.Framework.Events
{
    public class WarningEventArgs : StringEventArgs
    {
        protected string warningType;

        public WarningEventArgs(string warningType, string warning)
            : base(warning)
        {
            this.warningType = warningType;
        }

        public string WarningType
        {
            get { return this.warningType; }
        }

        public string Warning
        {
            get { return value; }
        }
    }
}
