// Stands in for the Neo ORM (Neo.Framework namespaces), which no package registry serves.
// src only imports most of these namespaces; each needs a type to exist for the compiler.
namespace Neo.Framework.EntityMap
{
	/// <summary>How an entity's rows are cached. None and NoCache are the same: not cached.</summary>
	public enum CacheType
	{
		None = 0,
		NoCache = None,
		/// <summary>The whole table is read and kept.</summary>
		WholeTable,
		/// <summary>Loaded before use.</summary>
		PreCached,
		/// <summary>A cached table of primitive values.</summary>
		Primitives
	}
}

namespace Neo.Framework
{
	internal static class NamespaceDeclaration { }
}

namespace Neo.Framework.DataStores
{
	internal static class NamespaceDeclaration { }
}

namespace Neo.Framework.DataStoreKeys
{
	internal static class NamespaceDeclaration { }
}

namespace Neo.Framework.PrimengTypes.Common
{
	internal static class NamespaceDeclaration { }
}

namespace Neo.Framework.Util
{
	internal static class NamespaceDeclaration { }
}
