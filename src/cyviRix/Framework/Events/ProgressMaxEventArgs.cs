/*
 * Extends progress data with a read-only maximum, so a position can be shown against its upper
 * bound.
 */
namespace cyviRix.Framework.Events
{
	public class ProgressMaxEventArgs : ProgressEventArgs
	{
		protected int max;

		public ProgressMaxEventArgs(int pos, int max, string value)
			:base(pos,value)
		{
			this.max = max;
		}

		public int Max
		{
			get { return this.max; }
		}
	}
}
