/*
 * Keeps one process-wide Lidgren NetClient, and the configuration it was built from, as static
 * state shared by every caller. Initialize replaces both with a fresh configuration and a newly
 * started client, so Client is null until it has run. Shutdown closes the current client when
 * there is one.
 */
using System.Net.Sockets;

using Lidgren.Network;

namespace MeteorMadness
{
    public static class GameClient
    {
        /// <summary>
        /// Replaced on every call to Initialize, which also creates the client.
        /// </summary>
        static NetPeerConfiguration configuration = new NetPeerConfiguration("MeteorMadness");
        static NetClient client;

        #region Accessors and Mutators

        public static NetPeerConfiguration Configuration
        {
            get { return GameClient.configuration; }
            set { GameClient.configuration = value; }
        }
        public static NetClient Client
        {
            get { return GameClient.client; }
            set { GameClient.client = value; }
        }

        #endregion

        /// <summary>
        /// Begin Game Client initializing variables
        /// </summary>
        public static void Initialize()
        {
            configuration = new NetPeerConfiguration("MeteorMadness");
            // Lidgren hands a message type to ReadMessage only once it is enabled, so lobby
            // discovery and status handling depend on these four calls.
            configuration.EnableMessageType(NetIncomingMessageType.StatusChanged);
            configuration.EnableMessageType(NetIncomingMessageType.Data);
            configuration.EnableMessageType(NetIncomingMessageType.DiscoveryRequest);
            configuration.EnableMessageType(NetIncomingMessageType.DiscoveryResponse);
            configuration.AutoExpandMTU = true;
            // The port hosts listen on and that discovery and direct connects target.
            configuration.Port = 14242;
            // Any earlier client is overwritten rather than shut down here, so callers shut the
            // old one down first, as the lobby's Browse mode does.
            client = new NetClient(configuration);

            GameClient.Client.Start();
        }
        
        public static void Shutdown()
        {
            // The null check lets this run before Initialize has ever created a client.
            if (Client != null)
            {
                Client.Shutdown("Closing Game");
            }             
        }
    }
}
