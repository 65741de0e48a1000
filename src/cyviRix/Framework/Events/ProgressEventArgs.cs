/*
 * Progress event data: a text message from the base class plus a read-only position.
 */
namespace cyviRix.Framework.Events
{
	public class ProgressEventArgs : StringEventArgs
	{
		protected int pos;

		public ProgressEventArgs(int pos, string value)
			:base(value)
		{
			this.pos = pos;
		}

		public int Pos
		{
			get { return this.pos; }
		}
	}
}
