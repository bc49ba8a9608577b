// A small stand-in for Lidgren.Network, written for this game from its callers. It has only the
// members the game uses and runs over plain UDP.
using System.IO;
using System.Net;

namespace Lidgren.Network
{
    /// <summary>
    /// A message to send. Values are written one after another, little-endian, and read back in
    /// the same order on the other side.
    /// </summary>
    public class NetOutgoingMessage
    {
        private MemoryStream stream = new MemoryStream();
        private BinaryWriter writer;

        internal NetOutgoingMessage()
        {
            writer = new BinaryWriter(stream);
        }

        public void Write(byte source) { writer.Write(source); }
        public void Write(bool source) { writer.Write(source); }
        public void Write(int source) { writer.Write(source); }
        public void Write(uint source) { writer.Write(source); }
        public void Write(float source) { writer.Write(source); }

        internal byte[] ToArray()
        {
            return stream.ToArray();
        }
    }

    /// <summary>
    /// A received message. Each Read takes the next value from the payload; a StatusChanged
    /// message holds just the status byte.
    /// </summary>
    public class NetIncomingMessage
    {
        private NetIncomingMessageType messageType;
        private IPEndPoint senderEndPoint;
        private NetConnection senderConnection;
        private byte[] payload;
        private BinaryReader reader;

        internal NetIncomingMessage(NetIncomingMessageType messageType, IPEndPoint senderEndPoint,
            NetConnection senderConnection, byte[] payload)
        {
            this.messageType = messageType;
            this.senderEndPoint = senderEndPoint;
            this.senderConnection = senderConnection;
            this.payload = payload;
            reader = new BinaryReader(new MemoryStream(payload));
        }

        public NetIncomingMessageType MessageType { get { return messageType; } }

        public IPEndPoint SenderEndPoint { get { return senderEndPoint; } }

        /// <summary>
        /// The server's connection to the sender; null on a client and for discovery messages.
        /// </summary>
        public NetConnection SenderConnection { get { return senderConnection; } }

        /// <summary>
        /// The status a StatusChanged message carries, whether or not it has been read.
        /// </summary>
        internal NetConnectionStatus Status { get { return (NetConnectionStatus)payload[0]; } }

        public byte ReadByte() { return reader.ReadByte(); }
        public bool ReadBoolean() { return reader.ReadBoolean(); }
        public uint ReadUInt32() { return reader.ReadUInt32(); }
        public int ReadInt32() { return reader.ReadInt32(); }
        public float ReadFloat() { return reader.ReadSingle(); }
    }
}
