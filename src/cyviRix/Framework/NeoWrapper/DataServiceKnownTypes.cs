using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Neo.Core;
using Neo.Core.Qualifiers;

namespace cyviRix.Framework.NeoWrapper
{
	/// <summary>
	/// The known types of the data service contracts: the classes sent in their interface-typed
	/// parameters and results, and a fetch specification with the qualifiers, predicates,
	/// orderings and extended properties it carries.
	/// </summary>
	public static class DataServiceKnownTypes
	{
		public static IEnumerable<Type> GetKnownTypes(ICustomAttributeProvider provider)
		{
			return typeof(FetchSpecification).Assembly.GetTypes()
				.Where(t => !t.IsAbstract && (t == typeof(FetchSpecification) || typeof(Qualifier).IsAssignableFrom(t)
					|| typeof(IPredicate).IsAssignableFrom(t) || typeof(PropertyComparer).IsAssignableFrom(t)))
				.Concat(new[]
				{
					typeof(System.Data.PropertyCollection), typeof(DataStoreContext), typeof(Neo.Database.DataStoreCommand),
					typeof(Neo.Database.DbObjectContextCommand), typeof(Neo.Database.DbDataParameter),
					typeof(PrmDataSetSerializer), typeof(PrmDataTableSerializer), typeof(PrmDataStream)
				});
		}

		/// <summary>A System.Type sent as a parameter: the runtime's class of it and the holder it serializes as.</summary>
		public static IEnumerable<Type> GetTypeKnownTypes(ICustomAttributeProvider provider)
		{
			return new[] { typeof(Type).GetType(), Type.GetType("System.UnitySerializationHolder") };
		}
	}
}
