// A small stand-in for Lidgren.Network, written for this game from its callers. It has only the
// members the game uses and runs over plain UDP.
using System.Collections.Generic;

namespace Lidgren.Network
{
    /// <summary>
    /// The kinds of message ReadMessage can hand back.
    /// </summary>
    public enum NetIncomingMessageType
    {
        StatusChanged,
        Data,
        DiscoveryRequest,
        DiscoveryResponse
    }

    /// <summary>
    /// The status sent as the first byte of a StatusChanged message.
    /// </summary>
    public enum NetConnectionStatus
    {
        Connected,
        Disconnecting,
        Disconnected
    }

    /// <summary>
    /// Every message goes out as one UDP datagram, whichever method is asked for.
    /// </summary>
    public enum NetDeliveryMethod
    {
        Unreliable,
        ReliableOrdered
    }

    /// <summary>
    /// Settings for a server or client. Only peers with the same app identifier talk to each
    /// other, and only enabled message types are delivered.
    /// </summary>
    public class NetPeerConfiguration
    {
        private string appIdentifier;
        private HashSet<NetIncomingMessageType> enabledTypes = new HashSet<NetIncomingMessageType>();

        public NetPeerConfiguration(string appIdentifier)
        {
            this.appIdentifier = appIdentifier;
            MaximumConnections = 32;
        }

        internal string AppIdentifier { get { return appIdentifier; } }

        /// <summary>
        /// The port a server listens on. A client binds a free port instead and uses this one
        /// only as the target of its discovery request.
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// Kept for the callers; every message fits in one datagram, so it changes nothing.
        /// </summary>
        public bool AutoExpandMTU { get; set; }

        /// <summary>
        /// A server turns away connect requests once it has this many connections (32 unless
        /// set).
        /// </summary>
        public int MaximumConnections { get; set; }

        public void EnableMessageType(NetIncomingMessageType type)
        {
            enabledTypes.Add(type);
        }

        internal bool IsMessageTypeEnabled(NetIncomingMessageType type)
        {
            return enabledTypes.Contains(type);
        }
    }
}
