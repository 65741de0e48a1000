namespace cyviRix.Framework.Interfaces
{
    /// <summary>
    /// Marker of a message published through IEventAggregator.
    /// </summary>
    public interface IEventMessage
    {
    }
}
