// SKELETON (to be replaced by the working stand-in)
using System;
using System.Collections.Generic;
using System.Net;

namespace Lidgren.Network
{
    public enum NetIncomingMessageType { StatusChanged, Data, DiscoveryRequest, DiscoveryResponse }
    public enum NetConnectionStatus { Connected, Disconnecting, Disconnected }
    public enum NetDeliveryMethod { Unreliable, ReliableOrdered }

    public class NetPeerConfiguration
    {
        public NetPeerConfiguration(string appId) { }
        public void EnableMessageType(NetIncomingMessageType type) { }
        public int Port { get; set; }
        public bool AutoExpandMTU { get; set; }
        public int MaximumConnections { get; set; }
    }
    public class NetConnection
    {
        public void Approve() { }
        public void Disconnect(string reason) { }
        public IPEndPoint RemoteEndPoint { get { return null; } }
    }
    public class NetIncomingMessage
    {
        public NetIncomingMessageType MessageType { get { return 0; } }
        public IPEndPoint SenderEndPoint { get { return null; } }
        public NetConnection SenderConnection { get { return null; } }
        public byte ReadByte() { throw new NotImplementedException(); }
        public bool ReadBoolean() { throw new NotImplementedException(); }
        public uint ReadUInt32() { throw new NotImplementedException(); }
        public int ReadInt32() { throw new NotImplementedException(); }
        public float ReadFloat() { throw new NotImplementedException(); }
    }
    public class NetOutgoingMessage
    {
        public void Write(byte v) { }
        public void Write(bool v) { }
        public void Write(int v) { }
        public void Write(uint v) { }
        public void Write(float v) { }
    }
    public class NetPeer
    {
        public NetPeer(NetPeerConfiguration config) { }
        public void Start() { }
        public void Shutdown(string reason) { }
        public NetOutgoingMessage CreateMessage() { return new NetOutgoingMessage(); }
        public NetIncomingMessage ReadMessage() { return null; }
    }
    public class NetServer : NetPeer
    {
        public NetServer(NetPeerConfiguration config) : base(config) { }
        public void SendMessage(NetOutgoingMessage msg, NetConnection to, NetDeliveryMethod method) { }
        public List<NetConnection> Connections { get { return new List<NetConnection>(); } }
        public int ConnectionsCount { get { return 0; } }
        public void SendDiscoveryResponse(NetOutgoingMessage msg, IPEndPoint to) { }
    }
    public class NetClient : NetPeer
    {
        public NetClient(NetPeerConfiguration config) : base(config) { }
        public void SendMessage(NetOutgoingMessage msg, NetDeliveryMethod method) { }
        public void DiscoverLocalPeers(int port) { }
        public void Connect(IPEndPoint ep) { }
        public void Disconnect(string reason) { }
        public NetConnectionStatus ConnectionStatus { get { return NetConnectionStatus.Disconnected; } }
    }
    public static class NetUtility
    {
        public static IPAddress GetMyAddress(out IPAddress mask) { mask = null; return IPAddress.Loopback; }
    }
}
