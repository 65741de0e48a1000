using System.Runtime.CompilerServices;

// The data layer's tests reach its internal classes (PSSqlImplFactory, DataStoreContext) as the data layer joins them.
[assembly: InternalsVisibleTo("Framework.Tests")]
