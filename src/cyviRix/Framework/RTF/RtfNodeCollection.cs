/*
 * Typed list of RtfTreeNode items built on CollectionBase: Add returns the new item's index, and
 * the indexer casts stored items back to RtfTreeNode.
 */
using System.Collections;
using System.Collections.Generic;

namespace cyviRix.Framework.RTF
{
	public class RtfNodeCollection : CollectionBase
	{
		#region Public Methods
		public int Add(RtfTreeNode node)
		{
			base.List.Add(node);
			return base.List.Count - 1;
		}
		#endregion

		#region Class Properties
		public RtfTreeNode this[int index]
		{
			get
			{
				return (RtfTreeNode)base.List[index];
			}
			set
			{
				base.List[index] = value;
			}
		}
		#endregion

		public RtfNodeCollection()
		{
		}
	}
}
