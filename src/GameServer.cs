/*
 * Runs the host side of a two-player network match on a static Lidgren server. Initialize must
 * come first, because every other method uses the server it creates and starts. The caller then
 * polls UpdateWaitForClient each frame until HasOpponentConnected turns true, and polls
 * UpdateWaitToStart while readiness is exchanged. It then calls StartGame to send the start signal
 * and skill to the single connected client. The connection and ready flags are shared static state
 * that these methods set and the caller reads or resets through the public properties.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

using Lidgren.Network;

namespace MeteorMadness
{
    /// <summary>
    /// Holds both players' X and Y positions as one value; the fields are set only by the
    /// constructor and exposed read-only.
    /// </summary>
    public struct PlayerNetData
    {
        private float player1X;
        private float player1Y;
        private float player2X;
        private float player2Y;

        public float Player1X { get { return player1X; } }

        public float Player1Y { get { return player1Y; } }

        public float Player2X { get { return player2X; } }

        public float Player2Y { get { return player2Y; } }

        public PlayerNetData(float player1X, float player1Y, float player2X, float player2Y)
        {
            this.player1X = player1X;
            this.player1Y = player1Y;

            this.player2X = player2X;
            this.player2Y = player2Y;
        }
    }

    public static class GameServer
    {
        // a flag that is set when an opponent connects successfully
        private static bool hasOpponentConnected = false;

        // flags to indicate whether or not the client/server is ready
        private static bool isHostReady = false;
        private static bool isOpponentReady = false;

        private static NetPeerConfiguration configuration;
        private static NetServer netServer;

        public static NetPeerConfiguration Configuration { get { return configuration; } }
        public static NetServer Server { get { return netServer; } }
        public static bool HasOpponentConnected { get { return hasOpponentConnected; } set { hasOpponentConnected = value; } }
        public static bool IsHostReady { get { return isHostReady; } set { isHostReady = value; } }
        public static bool IsOpponentReady { get { return isOpponentReady; } set { isOpponentReady = value; } }

        // initialize a new server instance
        public static void Initialize()
        {
            // Lidgren only lets peers configured with this same application identifier discover
            // and connect to this server.
            configuration = new NetPeerConfiguration("MeteorMadness");
            configuration.EnableMessageType(NetIncomingMessageType.StatusChanged);
            configuration.EnableMessageType(NetIncomingMessageType.Data);
            // Discovery requests are off by default in Lidgren, so without this line the server
            // never sees a client's search and UpdateWaitForClient cannot answer it.
            configuration.EnableMessageType(NetIncomingMessageType.DiscoveryRequest);
            configuration.EnableMessageType(NetIncomingMessageType.DiscoveryResponse);
            configuration.Port = 14242;
            configuration.AutoExpandMTU = true;
            // A single connection is allowed, which StartGame relies on when it sends to
            // Connections[0].
            configuration.MaximumConnections = 1;

            netServer = new NetServer(configuration);
            netServer.Start();
        }

        // shut down the server instance
        public static void Shutdown()
        {
            if (GameServer.Server != null)
            {
                GameServer.Server.Shutdown("Closing Game");
            }
        }

        // tell a client that the host is ready to start
        public static void StartGame()
        {
            // The payload is one signal byte followed by the skill value, so the client must read
            // them in that order. Call this only after an opponent has connected, since the
            // message goes to Connections[0].
            NetOutgoingMessage message = netServer.CreateMessage();

            message.Write((byte)NetDataFormat.StartGameSignal);

            message.Write(GameSettings.Skill);

            // Sent reliably, so a lost packet is resent and the guest still starts with this skill.
            netServer.SendMessage(message, netServer.Connections[0], NetDeliveryMethod.ReliableOrdered);
        }

        // update an instance of the server
        // gets called at the start of the game
        public static void UpdateWaitForClient()
        {
            // read a message from the server

            NetIncomingMessage message = netServer.ReadMessage();

            // ReadMessage returns null when nothing is queued, so each call handles at most one
            // message and the caller must keep polling every frame.
            if (message != null)
            {
                switch (message.MessageType)
                {
                    // responds to a client search request
                    case NetIncomingMessageType.DiscoveryRequest:
                        // Replies to the searching client's endpoint with no payload; the reply
                        // alone lets that client find this host.
                        netServer.SendDiscoveryResponse(null, message.SenderEndPoint);
                        break;

                    // handles incoming status changes
                    case NetIncomingMessageType.StatusChanged:

                        // A status-change message carries the new connection status as its first
                        // byte.
                        NetConnectionStatus status = (NetConnectionStatus)message.ReadByte();

                        if (status == NetConnectionStatus.Connected)
                        {
                            message.SenderConnection.Approve();
                            // Set only on a Connected status; this method never clears it, so
                            // disconnects are handled in UpdateWaitToStart.
                            hasOpponentConnected = true;
                        }

                        break;

                    default:
                        break;
                }
            }
        }

        // update an instance of the server
        // gets called when waiting to start the game
        public static void UpdateWaitToStart()
        {
            NetIncomingMessage message = netServer.ReadMessage();

            if (message != null)
            {
                switch (message.MessageType)
                {
                    // handles incoming status changes
                    case NetIncomingMessageType.StatusChanged:

                        NetConnectionStatus status = (NetConnectionStatus)message.ReadByte();

                        // Clearing the ready flag as well means a client that reconnects must send
                        // its ready signal again.
                        if (status == NetConnectionStatus.Disconnected)
                        {
                            hasOpponentConnected = false;

                            isOpponentReady = false;
                        }

                        break;

                    case NetIncomingMessageType.Data:

                        // The first byte names the data's content. Only the ready signal is
                        // handled, and it is followed by one boolean, so a client can also
                        // withdraw readiness by sending false.
                        NetDataFormat dataType = (NetDataFormat)message.ReadByte();

                        switch (dataType)
                        {
                            case NetDataFormat.ReadySignal:

                                isOpponentReady = message.ReadBoolean();

                                break;
                        }

                        break;
                }
            }

            // handles unexpected client disconnections
            if (netServer.ConnectionsCount == 0 && hasOpponentConnected == true)
            {
                hasOpponentConnected = false;
            }
        }
    }
}
