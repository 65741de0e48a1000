/*
 * Event data whose value is a Guid, exposed again as Uid; Uid and Value read and write the same
 * inherited field.
 */
using System;
namespace cyviRix.Framework.Events
{

	public class GuidEventArgs : cyviRix.Framework.Events.GenericEventArgs<Guid>
	{
		#region Constructors (1)

        public GuidEventArgs(Guid uid) : base(uid)
		{
		}
		#endregion Constructors

		#region Properties (1)

		public Guid Uid
		{
			get { return this.Value; }
			set { this.value = value; }
		}
		#endregion Properties
	}
}
