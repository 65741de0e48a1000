/*
 * Makes composition roots bound to a database context; the StructureMap factory builds both kinds
 * identically.
 */
namespace cyviRix.Framework.Interfaces
{
    public interface ICompositionRootFactory
    {
        ICompositionRoot CreateWcfCompositionRoot(IDBContext dbContext);
        ICompositionRoot CreateJobCompositionRoot(IDBContext dbContext);
    }
}
