using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using cyviRix.Framework.Interfaces;

namespace cyviRix.Framework.EventAggregator
{
    public class EventAggregator : IEventAggregator
    { 
        private IDictionary<Type, IList> eventSubscriptions;
		private bool disposed;
        private readonly ReaderWriterLockSlim readWriteLock = new ReaderWriterLockSlim();

		/// <summary>
		/// Default constructor for class EventAggregator.
		/// </summary>
		public EventAggregator()
		{			
            eventSubscriptions = new Dictionary<Type, IList>();
		}

		#region IMvpEventAggregator Members

		/// <summary>
		/// Clears all subscriptions.
		/// <remarks>Usage - this can be used if you have custom recycling infrastructure.</remarks>
		/// </summary>
		public void ClearAllSubscriptions()
		{
			this.ClearAllSubscriptions(null);
		}

		/// <summary>
		/// Clears all subscriptions except for types in exceptMessages.
		/// <remarks>Usage - this can be used if you have custom recycling infrastructure.</remarks>
		/// </summary>
		/// <param name="exceptMessages">Message types that should not be unsubscribed.</param>
		public void ClearAllSubscriptions(Type[] exceptMessages)
		{
            this.readWriteLock.EnterWriteLock();

            try
			{
                foreach (var keyPair in new Dictionary<Type, IList>(eventSubscriptions))
				{
					bool shouldClear = true;
					if (exceptMessages != null)
                        shouldClear = !exceptMessages.Contains(keyPair.Key);

					if (shouldClear)
						eventSubscriptions.Remove(keyPair);
				}
			}
			finally 
			{
                this.readWriteLock.ExitWriteLock();    
            }
		}

		#endregion

		#region IDisposable Members

        /// <summary>
        /// <see cref="IDisposable">IDisposable.Dispose</see> for further details.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

		#region IMvpEventAggregator Members

        /// <summary>
        /// <see cref="IEventAggregator">IEventAggregator.Publish </see> for further details.
        /// </summary>
        public void Publish<TMessage>(TMessage message) where TMessage : IEventMessage
        {
            if (Equals(message, default(TMessage)))
                throw new ArgumentNullException("message");

            var eventType = typeof(TMessage);
            Action<TMessage>[] eventDelegates = null;
            this.readWriteLock.EnterWriteLock();
            try
            {
                if (eventSubscriptions.ContainsKey(eventType))
                {
                    eventDelegates = eventSubscriptions[eventType].Cast<Action<TMessage>>().ToArray();
                }
            }
            finally
            {
                this.readWriteLock.ExitWriteLock();
            }

            if (eventDelegates != null)
            {
                foreach (var eventDelegate in eventDelegates)
                {
                    eventDelegate(message);
                }
            }
        }

		/// <summary>
		/// <see cref="IEventAggregator">IEventAggregator.Subscribe </see> for further details.
		/// </summary>
		public void Subscribe<TMessage>(Action<TMessage> action) where TMessage : IEventMessage
        {
            var eventType = typeof(TMessage);
            this.readWriteLock.EnterWriteLock();
            try
            {
                if (!eventSubscriptions.ContainsKey(eventType))
                {
                    eventSubscriptions.Add(eventType, new List<Action<TMessage>>()); 
                }
                eventSubscriptions[eventType].Add(action);
            }
            finally
            {
                this.readWriteLock.ExitWriteLock();
            }
		}

		/// <summary>
		/// <see cref="IEventAggregator">IEventAggregator.UnSubscribe </see> for further details.
		/// </summary>
		public void UnSubscribe<TMessage>(Action<TMessage> action) where TMessage : IEventMessage
		{
            if (eventSubscriptions == null)
                return;

            var eventType = typeof(TMessage);
            this.readWriteLock.EnterWriteLock();
            try
            {
                if (eventSubscriptions.ContainsKey(eventType))
                {
                    eventSubscriptions[eventType].Remove(action);
                }
            }
            finally
            {
                this.readWriteLock.ExitWriteLock();
            }
        }
		#endregion

		/// <summary>
        /// Disposes EventAggregator resources.
		/// </summary>
		/// <param name="disposing">The disposing.</param>
		protected virtual void Dispose(bool disposing)
		{
			if (this.disposed)
				return;

            if (disposing)
            {
                this.ClearAllSubscriptions();
                eventSubscriptions = null;
            }

			this.disposed = true;
		}
	}
}
