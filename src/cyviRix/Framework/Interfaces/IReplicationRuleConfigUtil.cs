/*
 * Loads the replication configuration for a database, or returns it as XML validated against
 * entity maps, optionally reloading it.
 */
namespace cyviRix.Framework.Interfaces
{
    public interface IReplicationRuleConfigUtil
    {
        string GetConfigXmlWithEntityMapValidation(IDBContext context, bool reload);
        bool LoadReplicationConfig(IDBContext context, bool reload);
    }
}
