/*
 * Extends the Neo SQL implementation factory with a settable data store context.
 */
using Neo.Database;
using cyviRix.Framework.Interfaces;

namespace cyviRix.Framework.NeoWrapper
{
	public interface IAMSSqlImplFactory: ISqlImplementationFactory
	{
		cyviRix.Framework.Interfaces.IDataStoreContext Context { get; set; }

	}
}
