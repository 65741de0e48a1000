// Stands in for the Neo ORM (Neo.Extensions), which no package registry serves.
using Neo.Core;

namespace Neo.Extensions
{
	public static class ObjectContextExtensions
	{
		/// <summary>Marks the context's calls as not to be audited: sets the "NoAudit" extended property of the
		/// context and of its data store (where the store reads it). Gives the same context.</summary>
		public static ObjectContext NoAudit(this ObjectContext context)
		{
			if (context == null)
				return null;
			context.ExtendedProperties["NoAudit"] = true;
			if (context.DbDataStore != null && context.DbDataStore.ExtendedProperties != null)
				context.DbDataStore.ExtendedProperties["NoAudit"] = true;
			return context;
		}
	}
}
