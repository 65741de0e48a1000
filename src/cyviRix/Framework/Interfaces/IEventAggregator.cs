/*
 * A publish-subscribe hub for IEventMessage types: an Action is registered per message type, and
 * one ClearAllSubscriptions overload spares the message types it is given.
 */
using System;

namespace cyviRix.Framework.Interfaces
{
    public interface IEventAggregator : IDisposable
    {
        void ClearAllSubscriptions();
        void ClearAllSubscriptions(Type[] exceptMessages);
        void Publish<TMessage>(TMessage message) where TMessage : IEventMessage;
        void Subscribe<TMessage>(Action<TMessage> action) where TMessage : IEventMessage;
        void UnSubscribe<TMessage>(Action<TMessage> action) where TMessage : IEventMessage;
    }
}
