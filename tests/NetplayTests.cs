using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Lidgren.Network;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace MeteorMadness.Tests
{
    /// <summary>
    /// The game runs as the guest. The test plays the host through GameServer, pumping it between
    /// the guest's frames as the host's lobby does.
    /// </summary>
    public class NetplayTests
    {
        private static void RunWithHost(GameHarness harness, Action pumpHost, Func<bool> condition)
        {
            harness.RunUntil(() => { pumpHost(); return condition(); }, TimeSpan.FromSeconds(5));
        }

        [Fact]
        public void GuestFindsTheHostJoinsReadiesAndRacesItsLevelUntilTheHostDrops()
        {
            using (GameHarness harness = new GameHarness())
            {
                GameSettings.PlayerOneControl = ControlInput.CONTROL_KEYBOARD;
                Messages.MessageIndeces.Clear();
                harness.Choose("2 Player Vs.", "Netplay");
                NetLobby lobby = harness.Screen<NetLobby>();
                GameServer.Initialize();
                try
                {
                    // Just after a refresh that found the host, a second game joins the list and is
                    // selected; the next refresh finds the host alone, and Enter still joins it.
                    List<NetGameInfo> games = GameHarness.Field<List<NetGameInfo>>(lobby, "waitingGames");
                    RunWithHost(harness, GameServer.UpdateWaitForClient, () => games.Count == 1 &&
                        GameHarness.Field<GameTime>(harness.Game, "gameTime").TotalGameTime - GameHarness.Field<TimeSpan>(lobby, "lastRefresh") < TimeSpan.FromSeconds(0.5));
                    games.Add(games[0]);
                    harness.Press(Keys.Down);
                    Assert.Equal(1, GameHarness.Field<int>(lobby, "selectedGame"));
                    RunWithHost(harness, GameServer.UpdateWaitForClient, () => games.Count == 1);
                    harness.Press(Keys.Enter);
                    RunWithHost(harness, GameServer.UpdateWaitForClient,
                        () => GameServer.HasOpponentConnected && GameHarness.Field<LobbyMenuMode>(lobby, "menuMode") == LobbyMenuMode.Wait);

                    harness.Press(Keys.Enter);
                    RunWithHost(harness, GameServer.UpdateWaitToStart, () => GameServer.IsOpponentReady);

                    // The host's start: the skill, then the cell layout as the host's race sends it.
                    GameSettings.Skill = 3;
                    GameServer.StartGame();
                    NetOutgoingMessage layout = GameServer.Server.CreateMessage();
                    layout.Write((byte)NetDataFormat.StartRaceSignal);
                    layout.Write(3);
                    foreach (int[] cell in new[] { new[] { 0, 0 }, new[] { 2, 0 }, new[] { 0, 1 } })
                    {
                        layout.Write(cell[0]);
                        layout.Write(cell[1]);
                    }
                    GameServer.Server.SendMessage(layout, GameServer.Server.Connections[0], NetDeliveryMethod.ReliableOrdered);
                    Entity.HighestUniqueEntityID = 500;

                    harness.RunUntil(() => harness.Screen<GameMain>() != null, TimeSpan.FromSeconds(5));
                    LevelData level = GameHarness.Field<LevelData>(harness.Screen<GameMain>(), "levelData");
                    Assert.Equal(3U, GameSettings.Skill);
                    Assert.Equal(-1800, level.FinishLine);
                    // Entity ids start again from zero, as on the host.
                    Assert.Equal(0, level.CellList.SelectMany(cell => cell.EntityList).Min(entity => entity.UniqueID));

                    NetIncomingMessage answer = null;
                    RunWithHost(harness, () => answer = answer ?? GameServer.Server.ReadMessage(),
                        () => answer != null && answer.MessageType == NetIncomingMessageType.Data);
                    Assert.Equal(NetDataFormat.StartRaceSignal, (NetDataFormat)answer.ReadByte());
                }
                finally
                {
                    GameServer.Shutdown();
                }

                harness.RunUntil(() => harness.Screen<MainMenu>() != null, TimeSpan.FromSeconds(5));
                Assert.Equal(Messages.MessageList[6], GameHarness.Field<string>(harness.Screen<MainMenu>(), "currentMessage"));
            }
        }

        /// <summary>
        /// Checks the condition every 20 ms, as a frame would, until it holds or the time is up.
        /// </summary>
        private static void Poll(Func<bool> condition, TimeSpan limit, bool mustHold = true)
        {
            DateTime end = DateTime.UtcNow + limit;
            while (!condition() && DateTime.UtcNow < end)
                Thread.Sleep(20);
            if (mustHold)
                Assert.True(condition(), "condition not reached in " + limit);
        }

        private static void JoinTheHost()
        {
            GameClient.Initialize();
            GameClient.Client.Connect(new IPEndPoint(IPAddress.Loopback, GameClient.Configuration.Port));
            Poll(() => { GameServer.UpdateWaitForClient(); return GameServer.HasOpponentConnected; }, TimeSpan.FromSeconds(5));
        }

        /// <summary>
        /// Closes a peer's socket without the goodbye that Shutdown sends, as when its process is
        /// killed.
        /// </summary>
        private static void Silence(NetPeer peer)
        {
            FieldInfo field = typeof(NetPeer).GetField("socket", BindingFlags.NonPublic | BindingFlags.Instance);
            Socket socket = (Socket)field.GetValue(peer);
            field.SetValue(peer, null);
            socket.Close();
        }

        [Fact]
        public void AnIdlePeerStaysConnectedAndOneThatStopsAnsweringIsReportedAsDisconnected()
        {
            // The other netplay test leaves its host's flag set.
            GameServer.HasOpponentConnected = false;
            GameServer.Initialize();
            try
            {
                // A guest waiting in the lobby sends nothing, and stays past the timeout.
                JoinTheHost();
                Poll(() => { GameServer.UpdateWaitToStart(); return !GameServer.HasOpponentConnected; }, TimeSpan.FromSeconds(6), false);
                Assert.True(GameServer.HasOpponentConnected);
                Assert.Equal(NetConnectionStatus.Connected, GameClient.Client.ConnectionStatus);

                // The guest goes silent: the host's lobby lets it go.
                Silence(GameClient.Client);
                Poll(() => { GameServer.UpdateWaitToStart(); return !GameServer.HasOpponentConnected; }, TimeSpan.FromSeconds(8));
                Assert.Equal(0, GameServer.Server.ConnectionsCount);

                // The host goes silent: the guest is disconnected.
                JoinTheHost();
                Silence(GameServer.Server);
                Poll(() => GameClient.Client.ConnectionStatus == NetConnectionStatus.Disconnected, TimeSpan.FromSeconds(8));
                NetIncomingMessage message, last = null;
                while ((message = GameClient.Client.ReadMessage()) != null)
                    last = message;
                Assert.Equal(NetConnectionStatus.Disconnected, (NetConnectionStatus)last.ReadByte());
            }
            finally
            {
                GameServer.Shutdown();
                GameClient.Shutdown();
                GameServer.HasOpponentConnected = false;
            }
        }
    }
}
