// A small stand-in for Lidgren.Network, written for this game from its callers. It has only the
// members the game uses and runs over plain UDP.
using System.Collections.Generic;
using System.Net;

namespace Lidgren.Network
{
    /// <summary>
    /// Listens on the configured port, answers discovery requests and accepts connect requests
    /// up to MaximumConnections.
    /// </summary>
    public class NetServer : NetPeer
    {
        private List<NetConnection> connections = new List<NetConnection>();

        public NetServer(NetPeerConfiguration config) : base(config)
        {
        }

        protected override int LocalPort { get { return configuration.Port; } }

        /// <summary>
        /// A copy, so callers may disconnect while going through it.
        /// </summary>
        public List<NetConnection> Connections
        {
            get
            {
                lock (connections)
                {
                    return new List<NetConnection>(connections);
                }
            }
        }

        public int ConnectionsCount
        {
            get
            {
                lock (connections)
                {
                    return connections.Count;
                }
            }
        }

        public void SendMessage(NetOutgoingMessage msg, NetConnection recipient, NetDeliveryMethod method)
        {
            Send(PacketKind.Data, msg.ToArray(), recipient.RemoteEndPoint);
        }

        /// <summary>
        /// Answers a discovery request from the listening socket, so the response's sender is the
        /// endpoint to connect to. A null message sends an empty response.
        /// </summary>
        public void SendDiscoveryResponse(NetOutgoingMessage msg, IPEndPoint recipient)
        {
            Send(PacketKind.DiscoveryResponse, msg == null ? new byte[0] : msg.ToArray(), recipient);
        }

        /// <summary>
        /// Drops a connection and tells the other side, which then sees Disconnected.
        /// </summary>
        internal void Drop(NetConnection connection)
        {
            lock (connections)
            {
                connections.Remove(connection);
            }

            Send(PacketKind.Disconnect, new byte[0], connection.RemoteEndPoint);
        }

        protected override void SayGoodbye(string reason)
        {
            foreach (NetConnection connection in Connections)
            {
                connection.Disconnect(reason);
            }
        }

        internal override void Receive(PacketKind kind, IPEndPoint sender, byte[] payload)
        {
            NetConnection connection;

            lock (connections)
            {
                connection = connections.Find(c => c.RemoteEndPoint.Equals(sender));
            }

            switch (kind)
            {
                case PacketKind.DiscoveryRequest:
                    Enqueue(NetIncomingMessageType.DiscoveryRequest, sender, null, payload);
                    break;

                case PacketKind.Connect:
                    if (connection != null)
                    {
                        break;
                    }

                    if (ConnectionsCount >= configuration.MaximumConnections)
                    {
                        // Refused: the client sees Disconnected.
                        Send(PacketKind.Disconnect, new byte[0], sender);
                        break;
                    }

                    connection = new NetConnection(this, sender);

                    lock (connections)
                    {
                        connections.Add(connection);
                    }

                    Send(PacketKind.Accept, new byte[0], sender);
                    EnqueueStatus(NetConnectionStatus.Connected, sender, connection);
                    break;

                case PacketKind.Data:
                    if (connection != null)
                    {
                        Enqueue(NetIncomingMessageType.Data, sender, connection, payload);
                    }
                    break;

                case PacketKind.Disconnect:
                    if (connection != null)
                    {
                        lock (connections)
                        {
                            connections.Remove(connection);
                        }

                        EnqueueStatus(NetConnectionStatus.Disconnected, sender, connection);
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// The server's side of one connected client.
    /// </summary>
    public class NetConnection
    {
        private NetServer server;
        private IPEndPoint remoteEndPoint;

        internal NetConnection(NetServer server, IPEndPoint remoteEndPoint)
        {
            this.server = server;
            this.remoteEndPoint = remoteEndPoint;
        }

        public IPEndPoint RemoteEndPoint { get { return remoteEndPoint; } }

        /// <summary>
        /// Connect requests are accepted as they arrive, so there is nothing left to approve.
        /// </summary>
        public void Approve()
        {
        }

        public void Disconnect(string reason)
        {
            server.Drop(this);
        }
    }
}
