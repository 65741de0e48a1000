using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Neo.Core;
using Neo.Core.Qualifiers;

namespace cyviRix.Framework.NeoWrapper
{
	/// <summary>
	/// The known types of the data contracts for a fetch specification: the class itself and the
	/// qualifiers, predicates, orderings and extended properties it carries.
	/// </summary>
	public static class FetchKnownTypes
	{
		public static IEnumerable<Type> GetKnownTypes(ICustomAttributeProvider provider)
		{
			return typeof(FetchSpecification).Assembly.GetTypes()
				.Where(t => !t.IsAbstract && (t == typeof(FetchSpecification) || typeof(Qualifier).IsAssignableFrom(t)
					|| typeof(IPredicate).IsAssignableFrom(t) || typeof(PropertyComparer).IsAssignableFrom(t)))
				.Concat(new[] { typeof(System.Data.PropertyCollection) });
		}
	}
}
