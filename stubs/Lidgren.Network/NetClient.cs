// A small stand-in for Lidgren.Network, written for this game from its callers. It has only the
// members the game uses and runs over plain UDP.
using System;
using System.Net;

namespace Lidgren.Network
{
    /// <summary>
    /// Finds servers by a discovery broadcast and connects to one of them.
    /// </summary>
    public class NetClient : NetPeer
    {
        /// <summary>
        /// Names the environment variable that holds the address discovery requests go to. When
        /// unset (or not an address) they stay on this machine.
        /// </summary>
        public const string BroadcastVariable = "GAME_NET_BROADCAST";

        // Set by Connect and cleared when the connection ends.
        private volatile IPEndPoint server;
        private volatile NetConnectionStatus status = NetConnectionStatus.Disconnected;
        // Environment.TickCount when the client last heard from or sent to the server.
        private volatile int lastHeard;
        private volatile int lastSent;

        public NetClient(NetPeerConfiguration config) : base(config)
        {
        }

        /// <summary>
        /// A free port, so a server on this machine can keep the configured one.
        /// </summary>
        protected override int LocalPort { get { return 0; } }

        public NetConnectionStatus ConnectionStatus { get { return status; } }

        public void SendMessage(NetOutgoingMessage msg, NetDeliveryMethod method)
        {
            IPEndPoint current = server;

            if (current != null && status == NetConnectionStatus.Connected)
            {
                lastSent = Environment.TickCount;
                Send(PacketKind.Data, msg.ToArray(), current);
            }
        }

        /// <summary>
        /// Sends a discovery request to the broadcast address on the given port. Servers answer
        /// with a DiscoveryResponse whose SenderEndPoint is the endpoint to connect to.
        /// </summary>
        public void DiscoverLocalPeers(int serverPort)
        {
            IPAddress broadcast;

            if (!IPAddress.TryParse(Environment.GetEnvironmentVariable(BroadcastVariable), out broadcast))
            {
                broadcast = IPAddress.Parse("127.255.255.255");
            }

            Send(PacketKind.DiscoveryRequest, new byte[0], new IPEndPoint(broadcast, serverPort));
        }

        /// <summary>
        /// Sends a connect request. A StatusChanged message with Connected follows when the server
        /// accepts, or one with Disconnected when it refuses.
        /// </summary>
        public void Connect(IPEndPoint remoteEndPoint)
        {
            server = remoteEndPoint;
            Send(PacketKind.Connect, new byte[0], remoteEndPoint);
        }

        public void Disconnect(string reason)
        {
            IPEndPoint current = server;

            if (current != null)
            {
                Send(PacketKind.Disconnect, new byte[0], current);
                server = null;
                status = NetConnectionStatus.Disconnected;
            }
        }

        protected override void SayGoodbye(string reason)
        {
            Disconnect(reason);
        }

        internal override void KeepAlive()
        {
            IPEndPoint current = server;

            if (current == null || status != NetConnectionStatus.Connected)
            {
                return;
            }

            if (Elapsed(lastHeard, TimeoutAfter))
            {
                // Ends as if the server had said goodbye.
                Receive(PacketKind.Disconnect, current, new byte[0]);
            }
            else if (Elapsed(lastSent, KeepAliveAfter))
            {
                lastSent = Environment.TickCount;
                Send(PacketKind.KeepAlive, new byte[0], current);
            }
        }

        internal override void Receive(PacketKind kind, IPEndPoint sender, byte[] payload)
        {
            lastHeard = Environment.TickCount;

            switch (kind)
            {
                case PacketKind.DiscoveryResponse:
                    Enqueue(NetIncomingMessageType.DiscoveryResponse, sender, null, payload);
                    break;

                case PacketKind.Accept:
                    if (server != null && status != NetConnectionStatus.Connected)
                    {
                        status = NetConnectionStatus.Connected;
                        EnqueueStatus(NetConnectionStatus.Connected, sender, null);
                    }
                    break;

                case PacketKind.Data:
                    if (status == NetConnectionStatus.Connected)
                    {
                        Enqueue(NetIncomingMessageType.Data, sender, null, payload);
                    }
                    break;

                case PacketKind.Disconnect:
                    if (server != null)
                    {
                        server = null;
                        status = NetConnectionStatus.Disconnected;
                        EnqueueStatus(NetConnectionStatus.Disconnected, sender, null);
                    }
                    break;
            }
        }
    }
}
