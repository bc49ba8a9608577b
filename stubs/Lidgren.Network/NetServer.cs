// A small stand-in for Lidgren.Network, written for this game from its callers. It has only the
// members the game uses and runs over plain UDP.
using System;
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
        // The connections the game sees. They change only on the game's thread, as ReadMessage
        // hands on their StatusChanged messages or the game disconnects them, so a count the game
        // has checked stays true until its next read.
        private List<NetConnection> connections = new List<NetConnection>();
        // Every connection the receive thread knows, including those whose news waits in the
        // queue.
        private List<NetConnection> peers = new List<NetConnection>();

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
                return new List<NetConnection>(connections);
            }
        }

        public int ConnectionsCount
        {
            get
            {
                return connections.Count;
            }
        }

        public void SendMessage(NetOutgoingMessage msg, NetConnection recipient, NetDeliveryMethod method)
        {
            recipient.lastSent = Environment.TickCount;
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
            connections.Remove(connection);

            lock (peers)
            {
                peers.Remove(connection);
            }

            Send(PacketKind.Disconnect, new byte[0], connection.RemoteEndPoint);
        }

        protected override void SayGoodbye(string reason)
        {
            List<NetConnection> known;

            lock (peers)
            {
                known = new List<NetConnection>(peers);
            }

            foreach (NetConnection connection in known)
            {
                connection.Disconnect(reason);
            }
        }

        internal override void Deliver(NetIncomingMessage message)
        {
            if (message.MessageType == NetIncomingMessageType.StatusChanged)
            {
                connections.Remove(message.SenderConnection);

                if (message.Status == NetConnectionStatus.Connected)
                {
                    connections.Add(message.SenderConnection);
                }
            }
        }

        internal override void KeepAlive()
        {
            lock (peers)
            {
                for (int i = peers.Count - 1; i >= 0; i--)
                {
                    NetConnection connection = peers[i];

                    if (Elapsed(connection.lastHeard, TimeoutAfter))
                    {
                        peers.RemoveAt(i);
                        EnqueueStatus(NetConnectionStatus.Disconnected, connection.RemoteEndPoint, connection);
                    }
                    else if (Elapsed(connection.lastSent, KeepAliveAfter))
                    {
                        connection.lastSent = Environment.TickCount;
                        Send(PacketKind.KeepAlive, new byte[0], connection.RemoteEndPoint);
                    }
                }
            }
        }

        internal override void Receive(PacketKind kind, IPEndPoint sender, byte[] payload)
        {
            NetConnection connection;

            lock (peers)
            {
                connection = peers.Find(c => c.RemoteEndPoint.Equals(sender));

                if (connection != null)
                {
                    connection.lastHeard = Environment.TickCount;
                }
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

                    lock (peers)
                    {
                        if (peers.Count < configuration.MaximumConnections)
                        {
                            connection = new NetConnection(this, sender);
                            peers.Add(connection);
                        }
                    }

                    if (connection == null)
                    {
                        // Refused: the client sees Disconnected.
                        Send(PacketKind.Disconnect, new byte[0], sender);
                        break;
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
                        lock (peers)
                        {
                            peers.Remove(connection);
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
        // Environment.TickCount when this connection last heard from or sent to the client.
        internal volatile int lastHeard = Environment.TickCount;
        internal volatile int lastSent = Environment.TickCount;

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
