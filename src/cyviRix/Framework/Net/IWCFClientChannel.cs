using System;
using System.ServiceModel;               

namespace cyviRix.Framework.Net
{
    /// <summary>
    /// Channel Faulted Handler to indicate a client channel has been faulted.
    /// </summary>
    /// <param name="clientChannel">The <see cref="IWCFClientChannel"/></param>
    /// <param name="e"><see cref="EventArgs"/></param>
    public delegate void ChannelFaultedHandler(IWCFClientChannel clientChannel, EventArgs e);

    /// <summary>
    /// Interface Definition of a WCF Client Channel.
    /// </summary>
    public interface IWCFClientChannel : IDisposable
    {
        /// <summary>
        /// the type of the client channel (required to force the channel to be recreated)
        /// </summary>
        /// <value>the type</value>
        Type Type { get; }

        /// <summary>
        /// Raised when the channel has enter the faulted state
        /// </summary>
        event ChannelFaultedHandler ChannelFaulted;

        /// <summary>
        /// the state of the Client Channel
        /// </summary>
        CommunicationState State { get; }
    }
}
