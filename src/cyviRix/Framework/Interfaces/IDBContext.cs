namespace cyviRix.Framework.Interfaces
{
    public interface IDBContext : IContext
    {
        string Server { get; set; }
        int Port { get; set; }
        string Database { get; set; }
        string ConnectString { get; }
        string DBContextString { get; }
    }
}
