// A small stand-in for Lidgren.Network, written for this game from its callers. It has only the
// members the game uses and runs over plain UDP.
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Lidgren.Network
{
    /// <summary>
    /// What a datagram is for. It follows the app identifier at the start of every datagram.
    /// </summary>
    internal enum PacketKind : byte
    {
        Connect,
        Accept,
        Disconnect,
        Data,
        DiscoveryRequest,
        DiscoveryResponse,
        KeepAlive
    }

    /// <summary>
    /// One UDP socket. A background thread receives while the game is busy elsewhere and queues
    /// what arrives for ReadMessage.
    /// </summary>
    public abstract class NetPeer
    {
        // A connection that has sent nothing for KeepAliveAfter milliseconds sends a keep-alive;
        // one from which nothing has been heard for TimeoutAfter has ended.
        internal const int KeepAliveAfter = 1000;
        internal const int TimeoutAfter = 4000;

        protected NetPeerConfiguration configuration;
        // Length byte and app identifier; datagrams that do not start with it are dropped.
        private byte[] header;
        private volatile Socket socket;
        private ConcurrentQueue<NetIncomingMessage> received = new ConcurrentQueue<NetIncomingMessage>();

        protected NetPeer(NetPeerConfiguration config)
        {
            configuration = config;
            byte[] appIdentifier = Encoding.UTF8.GetBytes(config.AppIdentifier);
            header = new byte[appIdentifier.Length + 1];
            header[0] = (byte)appIdentifier.Length;
            appIdentifier.CopyTo(header, 1);
        }

        /// <summary>
        /// The port the socket binds; 0 picks a free one.
        /// </summary>
        protected abstract int LocalPort { get; }

        public void Start()
        {
            Socket newSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            newSocket.EnableBroadcast = true;
            // The receive thread wakes at least this often to look after its connections.
            newSocket.ReceiveTimeout = 250;
            newSocket.Bind(new IPEndPoint(IPAddress.Any, LocalPort));
            socket = newSocket;

            Thread receiveThread = new Thread(() => ReceiveLoop(newSocket));
            receiveThread.IsBackground = true;
            receiveThread.Start();
        }

        /// <summary>
        /// Tells the other side goodbye and closes the socket, so its port is free again at once.
        /// Calling it again does nothing.
        /// </summary>
        public void Shutdown(string reason)
        {
            if (socket == null)
            {
                return;
            }

            SayGoodbye(reason);
            Socket closing = socket;
            socket = null;
            closing.Close();
        }

        public NetOutgoingMessage CreateMessage()
        {
            return new NetOutgoingMessage();
        }

        /// <summary>
        /// Returns the oldest waiting message of an enabled type, or null when nothing waits.
        /// </summary>
        public NetIncomingMessage ReadMessage()
        {
            NetIncomingMessage message;

            while (received.TryDequeue(out message))
            {
                Deliver(message);

                if (configuration.IsMessageTypeEnabled(message.MessageType))
                {
                    return message;
                }
            }

            return null;
        }

        /// <summary>
        /// Milliseconds since the given Environment.TickCount are more than the limit.
        /// </summary>
        internal static bool Elapsed(int since, int milliseconds)
        {
            return unchecked(Environment.TickCount - since) > milliseconds;
        }

        /// <summary>
        /// Sends the disconnect notices for Shutdown.
        /// </summary>
        protected abstract void SayGoodbye(string reason);

        /// <summary>
        /// Handles one datagram from this app, on the receive thread.
        /// </summary>
        internal abstract void Receive(PacketKind kind, IPEndPoint sender, byte[] payload);

        /// <summary>
        /// Sends keep-alives and ends the connections that have gone silent, on the receive
        /// thread.
        /// </summary>
        internal abstract void KeepAlive();

        /// <summary>
        /// Sees each message as ReadMessage takes it from the queue, on the game's thread.
        /// </summary>
        internal virtual void Deliver(NetIncomingMessage message)
        {
        }

        /// <summary>
        /// Sends one datagram; does nothing once the peer is shut down.
        /// </summary>
        internal void Send(PacketKind kind, byte[] payload, IPEndPoint recipient)
        {
            Socket current = socket;

            if (current == null)
            {
                return;
            }

            byte[] packet = new byte[header.Length + 1 + payload.Length];
            header.CopyTo(packet, 0);
            packet[header.Length] = (byte)kind;
            payload.CopyTo(packet, header.Length + 1);
            current.SendTo(packet, recipient);
        }

        /// <summary>
        /// Queues a message for ReadMessage, which drops it if its type is not enabled.
        /// </summary>
        internal void Enqueue(NetIncomingMessageType type, IPEndPoint sender, NetConnection connection, byte[] payload)
        {
            received.Enqueue(new NetIncomingMessage(type, sender, connection, payload));
        }

        internal void EnqueueStatus(NetConnectionStatus status, IPEndPoint sender, NetConnection connection)
        {
            Enqueue(NetIncomingMessageType.StatusChanged, sender, connection, new byte[] { (byte)status });
        }

        private void ReceiveLoop(Socket listening)
        {
            byte[] buffer = new byte[65536];

            // Runs until Shutdown closes this socket.
            while (socket == listening)
            {
                try
                {
                    EndPoint sender = new IPEndPoint(IPAddress.Any, 0);
                    int length = listening.ReceiveFrom(buffer, ref sender);

                    if (length > header.Length && buffer.AsSpan(0, header.Length).SequenceEqual(header))
                    {
                        byte[] payload = buffer.AsSpan(header.Length + 1, length - header.Length - 1).ToArray();
                        Receive((PacketKind)buffer[header.Length], (IPEndPoint)sender, payload);
                    }
                }
                catch (SocketException)
                {
                    // The receive timeout and closing the socket end the wait this way; Windows
                    // also reports an earlier send to a peer that has gone, which is not a reason
                    // to stop.
                }
                catch (ObjectDisposedException)
                {
                }

                KeepAlive();
            }
        }
    }
}
