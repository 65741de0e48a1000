namespace cyviRix.Framework.Interfaces
{
    /// <summary>
    /// A background task run by the service task manager.
    /// </summary>
    public interface IServiceTask
    {
        object Start(object[] parameters, IContext[] contexts);
        bool Cancel { get; set; }
        int StatusPercentComplete { get; }
        string StatusMessage { get; }
    }
}
