/*
 * Runs the network lobby screen as a state machine over four modes: browsing LAN games, choosing a
 * skill to host, waiting for both sides to be ready, and typing an address to connect to. Update
 * refreshes keyboard and pad input, then hands the frame to the handler for the current mode. Draw
 * renders the title, that mode's lines and the local address. SetMode is the only place that
 * changes the mode, and it also shuts down and restarts the shared GameClient or GameServer, so a
 * mode change can reset networking. Both events are invoked directly, so handlers must be attached
 * before Update runs.
 */
using System;
using System.Collections.Generic;
using Lidgren.Network;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System.Net;
namespace MeteorMadness
{
    public class NetLobby : DrawableGameComponent
    {
        #region Events and Delegates

        public delegate void StartGameHandler(object sender);
        /// <summary>
        /// Raised on the guest when the host's start signal arrives, and on the host once it has a
        /// connected opponent and both sides are ready.
        /// </summary>
        public event StartGameHandler StartGame;

        public delegate void ExitHandler(object sender);
        /// <summary>
        /// Raised from Browse after both the client and the server have been shut down.
        /// </summary>
        public event ExitHandler Exit;

        #endregion
  
        #region Menu Coordinate Variables

        /// <summary>
        /// These offsets centre an 800x600 layout on the screen. At 1280x720, for example, the
        /// horizontal offset is 1280/2-400 = 240 and the vertical offset is 720/2-300 = 60. They
        /// are read once, when the lobby is constructed.
        /// </summary>
        int horizontalOffset = RendererSettings.HorizontalResolution / 2 - 400;
        int verticalOffset = RendererSettings.VerticalResolution / 2 - 300;

        #endregion

        #region Lobby Variables

        /// <summary>
        /// Only SetMode changes this after construction, and Update and Draw both branch on it.
        /// </summary>
        LobbyMenuMode menuMode = LobbyMenuMode.Browse;
        
        Controller playerController = new Controller(1);
        KeyWrapper keyController = new KeyWrapper();

        /// <summary>
        /// Serves as the layout reference inside the 800x600 area. Its centre X is 32+737/2 = 400
        /// and its bottom is 32+536 = 568, before the offsets are added.
        /// </summary>
        Rectangle backgroundRectangle = new Rectangle(32, 32, 737, 536);

        #endregion

        #region Content

        ContentManager contentManager;
        ContentManager soundManager;

        SpriteBatch spriteBatch;
        SpriteFont menuFont;

        Texture2D boxBGColor, boxBorderColor;

        Texture2D netlobbyBG;
        Texture2D faceButtonTex;

        string screenTitle;

        string lobbyBrowseTitle = "Currently waiting games:";
        string lobbyCreateTitle = "Create a game!";
        string lobbyJoinTitle = "Waiting for game to begin...";
        string lobbyDirectConnectTitle = "Enter an Ip address to connect to!";

        string browseFooter = "A/Enter: Join | U/D: Select | Y/F3: Host Game | F4: Direct Connect";
        /// <summary>
        /// waitFooter and clientReadyText are changed by SetMode and the wait handlers. The
        /// constructor's SetMode(Browse) replaces this starting waitFooter before anything is
        /// drawn.
        /// </summary>
        string createFooter = "Select a skill setting then press A/Enter to wait for opponent.";
        string createCommandText = "Press K to kick the opponent";
        string waitFooter = "Host is Ready - press A to toggle ready flag";
        string clientReadyText = "guest is NOT ready";

        /// <summary>
        /// Built up one character at a time in DirectConnect mode. Nothing clears it when the mode
        /// is left, so the text is still there on the next visit.
        /// </summary>
        string ipAddressText = "";
        string localIPText = "";

        #endregion

        #region Network Variables

        List<NetGameInfo> waitingGames = new List<NetGameInfo>();
        /// <summary>
        /// Holds -1 when nothing is selectable, and otherwise an index into waitingGames.
        /// Refreshing rebuilds the list without resetting this index; Browse brings it back to
        /// the first game when the list has shrunk below it.
        /// </summary>
        int selectedGame = -1;
        
        /// <summary>
        /// Set only in DirectConnect mode, from the typed address and the client's configured port.
        /// </summary>
        IPEndPoint hostEndpoint;

        IPAddress localAddress;

        /// <summary>
        /// Toggled by the guest in the Wait screen; its current value is sent to the host on each
        /// toggle.
        /// </summary>
        bool clientReady;

        /// <summary>
        /// Set when a Connect is issued. While it is true, Browse and DirectConnect only poll for
        /// the connection result or the 3-second timeout and read no menu input.
        /// </summary>
        bool isWaitingForResponse;

        /// <summary>
        /// Starts at zero, so the first Browse frame after one second of game time triggers a
        /// refresh.
        /// </summary>
        TimeSpan lastRefresh = new TimeSpan();
        TimeSpan requestIssueTime;

        #endregion

        #region Miscellaneous Variables

        bool showDisconnect;

        #endregion

        /// <summary>
        /// The order matters here. GameClient.Initialize must run before SetMode(Browse), because
        /// Browse calls GameClient.Client.Shutdown directly and would need a client to exist.
        /// Browse then restarts that client, and LobbyRefresh sends the first discovery request.
        /// </summary>
        public NetLobby(Game game, SpriteBatch spriteBatch) : base(game)
        {
            this.spriteBatch = spriteBatch;

            contentManager = new ContentManager(game.Services, "Content");
            soundManager = new ContentManager(game.Services, "Content/snd");

            boxBGColor = ColorTexture.Create(game.GraphicsDevice, new Color(88, 88, 97));
            boxBorderColor = ColorTexture.Create(game.GraphicsDevice, new Color(141, 5, 5));


            netlobbyBG = contentManager.Load<Texture2D>("gfx/ui/netlobby/background");

            menuFont = contentManager.Load<SpriteFont>("GeneralFont");

            faceButtonTex = contentManager.Load<Texture2D>("gfx/ui/faceButton");

            // Clears both ready flags so that a previous session's readiness cannot start a new
            // game.
            GameServer.IsHostReady = false;
            GameServer.IsOpponentReady = false;
            
            GameClient.Initialize();

            IPAddress netMask;

            // Only the address is kept, for display; the net mask is discarded.
            localAddress = NetUtility.GetMyAddress(out netMask);

            SetMode(LobbyMenuMode.Browse);
            LobbyRefresh();
        }

        /// <summary>
        /// Clears the list, broadcasts a discovery request on the lobby port, then drains every
        /// queued message. Each DiscoveryResponse already received adds one entry, and every other
        /// message is dropped. Replies to this request usually arrive later, so they appear on the
        /// next refresh. A host that replied twice before a read is listed twice.
        /// </summary>
        private void LobbyRefresh()
        {
            waitingGames.Clear();

            GameClient.Client.DiscoverLocalPeers(GameClient.Configuration.Port);

            NetIncomingMessage inMessage;
            while ((inMessage = GameClient.Client.ReadMessage()) != null)
            {
                switch (inMessage.MessageType)
                {
                    case NetIncomingMessageType.DiscoveryResponse:
                        // The display text is just the sender's IP address.
                        waitingGames.Add(new NetGameInfo(String.Format("{0}", inMessage.SenderEndPoint.Address), inMessage.SenderEndPoint));
                        break;
                }
            }
        }

        /// <summary>
        /// Browse shuts down the server and the client and then starts a fresh client, which drops
        /// any pending connection. Create shuts down the client and starts the server. Wait and
        /// DirectConnect change only the text, the title and isHost.
        /// </summary>
        private void SetMode(LobbyMenuMode mode)
        {
            switch (mode)
            {
                case LobbyMenuMode.Browse:
                    menuMode = mode;
                    screenTitle = lobbyBrowseTitle;

                    GameSettings.isHost = false;

                    GameServer.Shutdown();
                    GameClient.Client.Shutdown("Restarting client");

                    waitFooter = "Waiting for opponent";

                    GameClient.Initialize();

                    break;
                case LobbyMenuMode.Create:
                    menuMode = mode;
                    screenTitle = lobbyCreateTitle;

                    GameSettings.isHost = true;

                    GameClient.Shutdown();
                    GameServer.Initialize();

                    waitFooter = "Waiting for opponent";

                    break;
                case LobbyMenuMode.Wait:
                    menuMode = mode;

                    // A guest sees the ready prompt, while a host keeps the waiting text until
                    // UpdateCreateGame replaces it.
                    if (GameSettings.isHost == false)
                        waitFooter = "Host is Ready - press A / Enter to be Ready";
                    else
                        waitFooter = "Waiting for opponent";

                    screenTitle = lobbyJoinTitle;

                    break;
                case LobbyMenuMode.DirectConnect:
                    menuMode = mode;

                    GameSettings.isHost = false;

                    screenTitle = lobbyDirectConnectTitle;

                    break;
            }
        }

        /// <summary>
        /// Has two phases: reading menu input while idle, and, after a Connect, polling for the
        /// result until a 3-second timeout.
        /// </summary>
        private void BrowseUpdate(GameTime gameTime)
        {
            if (isWaitingForResponse == false)
            {
                #region Game Refreshing

                // Refreshes at most about once a second. If the last refresh ran at 5.0 s, the
                // next one runs on the first frame after 6.0 s.
                if (gameTime.TotalGameTime > lastRefresh.Add(new TimeSpan(0, 0, 1)))
                {
                    LobbyRefresh();
                    lastRefresh = gameTime.TotalGameTime;
                }

                if (waitingGames.Count > 0)
                {
                    // When games appear, or the list shrinks below the selection, the first one is
                    // selected. The index wraps at both ends, so with 3 games Up from 0 moves to 2.
                    if (selectedGame == -1 || selectedGame >= waitingGames.Count)
                    {
                        selectedGame = 0;
                    }

                    if (playerController.LStickUpReleased() || playerController.DUpReleased() || keyController.KeyReleased(Microsoft.Xna.Framework.Input.Keys.Up))
                    {
                        if (selectedGame == 0)
                        {
                            selectedGame = waitingGames.Count - 1;
                        }
                        else
                        {
                            selectedGame--;
                        }
                    }

                    if (playerController.LStickDownReleased() || playerController.DDownReleased() || keyController.KeyReleased(Microsoft.Xna.Framework.Input.Keys.Down))
                    {
                        if (selectedGame == waitingGames.Count - 1)
                        {
                            selectedGame = 0;
                        }
                        else
                        {
                            selectedGame++;
                        }
                    }
                }
                else
                {
                    selectedGame = -1;
                }

                // Ignored while nothing is selected, that is while selectedGame is -1. Otherwise
                // it connects to the highlighted host and switches to the polling phase.
                if ((playerController.AButtonReleased() || keyController.KeyReleased(Microsoft.Xna.Framework.Input.Keys.Enter)))
                {
                    if (selectedGame >= 0)
                    {
                        GameClient.Client.Connect(waitingGames[selectedGame].GameEndpoint);
                        requestIssueTime = gameTime.TotalGameTime;
                        isWaitingForResponse = true;
                    }
                }
                #endregion

                #region Menu Changes

                if ((playerController.YButtonReleased() || keyController.KeyReleased(Microsoft.Xna.Framework.Input.Keys.F3)))
                {
                    GameSettings.isHost = false;
                    SetMode(LobbyMenuMode.Create);
                }

                // Both network peers are shut down before Exit is raised, so the next screen
                // starts with no lobby connection.
                if (playerController.BButtonReleased() || keyController.KeyReleased(Microsoft.Xna.Framework.Input.Keys.Escape))
                {
                    GameClient.Shutdown();
                    GameServer.Shutdown();
                    Exit(this);
                }

                if (keyController.KeyReleased(Microsoft.Xna.Framework.Input.Keys.F4))
                {
                    GameSettings.isHost = false;
                    SetMode(LobbyMenuMode.DirectConnect);
                }

                #endregion
            }
            else
            {
                // Gives up three seconds after the request. A request issued at 10 s is abandoned
                // on the first frame after 13 s, and the Browse restart discards the attempt.
                if (gameTime.TotalGameTime > requestIssueTime.Add(new TimeSpan(0, 0, 3)))
                {
                    SetMode(LobbyMenuMode.Browse);
                    isWaitingForResponse = false;
                }

                else
                {
                    NetIncomingMessage inMessage;

                    // Reads at most one message per frame. Only a StatusChanged message reporting
                    // Connected acts, moving to Wait; every other message or status is discarded.
                    if ((inMessage = GameClient.Client.ReadMessage()) != null)
                    {
                        switch(inMessage.MessageType)
                        {
                            case NetIncomingMessageType.StatusChanged:
                                NetConnectionStatus status = (NetConnectionStatus)inMessage.ReadByte();
                                
                                switch(status)
                                {
                                    case NetConnectionStatus.Connected:
                                        SetMode(LobbyMenuMode.Wait);
                                        break;
                                }
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles the guest side of the Wait screen. Each frame it reads one message, for the
        /// start signal or a disconnect, and then checks the ready and leave inputs.
        /// </summary>
        private void UpdateClientWait(GameTime gameTime)
        {
            NetIncomingMessage inMessage;

            if ((inMessage = GameClient.Client.ReadMessage()) != null)
            {
                switch(inMessage.MessageType)
                {
                    case NetIncomingMessageType.Data:
                        // The first byte is the message tag. For StartGameSignal the next field is
                        // read as a UInt32 skill, so the host must write them in that order.
                        NetDataFormat messageType = (NetDataFormat)inMessage.ReadByte();
                        switch(messageType)
                        {
                            case NetDataFormat.StartGameSignal:
                                GameSettings.isHost = false;
                                GameSettings.isNetworkGame = true;

                                GameSettings.Skill = inMessage.ReadUInt32();
                                
                                StartGame(this);
                                break;
                        }
                        break;
                    case NetIncomingMessageType.StatusChanged:
                        NetConnectionStatus status = (NetConnectionStatus)inMessage.ReadByte();
                        switch(status)
                        {
                            // When the host drops the guest, the guest returns to Browse, which
                            // restarts the client, and the disconnect flag is raised.
                            case NetConnectionStatus.Disconnected:
                                SetMode(LobbyMenuMode.Browse);
                                showDisconnect = true;
                                break;
                        }

                        break;
                }
            }

            // Each press flips readiness and sends the tag byte followed by the new bool.
            // ReliableOrdered makes quick toggles arrive in the order they were pressed, so the
            // host ends up with the latest value.
            if (playerController.AButtonReleased() || keyController.KeyReleased(Microsoft.Xna.Framework.Input.Keys.Enter))
            {
                clientReady = !clientReady;

                NetOutgoingMessage clientReadyMessage = GameClient.Client.CreateMessage();
                clientReadyMessage.Write((byte)NetDataFormat.ReadySignal);
                clientReadyMessage.Write(clientReady);
                GameClient.Client.SendMessage(clientReadyMessage, NetDeliveryMethod.ReliableOrdered);
                if (clientReady == true)
                    clientReadyText = "You are Ready";
                else
                    clientReadyText = "You are NOT ready";
            }

            if (playerController.BButtonReleased() || keyController.KeyReleased(Microsoft.Xna.Framework.Input.Keys.Escape))
            {
                // Browse shuts the client down straight after this disconnect is queued.
                GameClient.Client.Disconnect("Not joining your game");
                SetMode(LobbyMenuMode.Browse);
            }
        }
        /// <summary>
        /// Handles the host side. In Create it edits the skill and moves to Wait. In Wait it polls
        /// the server, updates the status text, and starts, cancels or kicks.
        /// </summary>
        private void UpdateCreateGame(GameTime gameTime)
        {
            if (menuMode == LobbyMenuMode.Create)
            {

                #region Selection Changes
                if (playerController.LStickLeftReleased() || playerController.DLeftReleased() || keyController.KeyReleased(Microsoft.Xna.Framework.Input.Keys.Left))
                {
                    // The guard stops Skill from going below zero. Right has no upper limit.
                    if (GameSettings.Skill > 0)
                        GameSettings.Skill--;
                }

                if (playerController.LStickRightReleased() || playerController.DRightReleased() || keyController.KeyReleased(Microsoft.Xna.Framework.Input.Keys.Right))
                {
                    GameSettings.Skill++;
                }

                #endregion

                // SetMode(Wait) runs first, and since isHost is already true it shows the waiting
                // text; the host is then marked ready.
                if (playerController.AButtonReleased() || keyController.KeyReleased(Microsoft.Xna.Framework.Input.Keys.Enter))
                {
                    SetMode(LobbyMenuMode.Wait);
                    GameServer.IsHostReady = true;
                }

                else if (playerController.BackButtonReleased() || keyController.KeyReleased(Microsoft.Xna.Framework.Input.Keys.Escape))
                {
                    SetMode(LobbyMenuMode.Browse);
                }
            }

            else if (menuMode == LobbyMenuMode.Wait)
            {
                // Until an opponent connects the server handles joins; after that it handles the
                // exchange leading to the start.
                if (GameServer.HasOpponentConnected == false)
                    GameServer.UpdateWaitForClient();
                else
                    GameServer.UpdateWaitToStart();

                if (GameServer.HasOpponentConnected == true)
                {
                    // Shows the first connection's remote endpoint, or an error line if that slot
                    // is null.
                    if (GameServer.Server.Connections[0] != null)
                        waitFooter = String.Format("Opponent has connected from: {0}", GameServer.Server.Connections[0].RemoteEndPoint);
                    else
                        waitFooter = "Opponent connection Error";
                }
                else
                    waitFooter = "Waiting for opponent";
             
                if (GameServer.IsOpponentReady == true)
                    clientReadyText = "Guest is Ready";
                else
                    clientReadyText = "Guest is NOT Ready";

                // All three flags must hold together. GameServer.StartGame runs before StartGame
                // is raised, so the server has acted before the lobby's subscribers respond.
                if (GameServer.HasOpponentConnected == true &&
                    GameServer.IsOpponentReady == true &&
                    GameServer.IsHostReady == true)
                {
                    GameSettings.isHost = true;
                    GameSettings.isNetworkGame = true;
                    GameServer.StartGame();

                    StartGame(this);
                }

                if (playerController.BButtonReleased() || keyController.KeyReleased(Microsoft.Xna.Framework.Input.Keys.Escape))
                {
                    // Disconnects every connection, then Browse shuts the server down and restarts
                    // the client.
                    foreach (NetConnection clientConnection in GameServer.Server.Connections)
                    {
                        clientConnection.Disconnect("The host has closed the game");
                    }

                    SetMode(LobbyMenuMode.Browse);
                }

                // Kicks every connection but stays in Wait. Clearing HasOpponentConnected sends
                // the next frame back to UpdateWaitForClient so a new guest can join.
                if (keyController.KeyReleased(Microsoft.Xna.Framework.Input.Keys.K))
                {
                    foreach (NetConnection clientConnection in GameServer.Server.Connections)
                    {
                        clientConnection.Disconnect("The host has kicked you");
                    }

                    GameServer.HasOpponentConnected = false;
                }
            }
        }
        /// <summary>
        /// Has two phases: editing the address text and, after a Connect, polling for the result
        /// with the same 3-second timeout as Browse.
        /// </summary>
        private void UpdateDirectConnect(GameTime gameTime)
        {
            if (isWaitingForResponse == false)
            {
                if (playerController.BButtonReleased() || keyController.KeyReleased(Microsoft.Xna.Framework.Input.Keys.Escape))
                {
                    SetMode(LobbyMenuMode.Browse);
                    return;
                }

                if (keyController.KeyReleased(Microsoft.Xna.Framework.Input.Keys.D0))
                {
                    ipAddressText += "0";
                }

                if (keyController.KeyReleased(Microsoft.Xna.Framework.Input.Keys.D1))
                {
                    ipAddressText += "1";
                }

                if (keyController.KeyReleased(Microsoft.Xna.Framework.Input.Keys.D2))
                {
                    ipAddressText += "2";
                }

                if (keyController.KeyReleased(Microsoft.Xna.Framework.Input.Keys.D3))
                {
                    ipAddressText += "3";
                }

                if (keyController.KeyReleased(Microsoft.Xna.Framework.Input.Keys.D4))
                {
                    ipAddressText += "4";
                }

                if (keyController.KeyReleased(Microsoft.Xna.Framework.Input.Keys.D5))
                {
                    ipAddressText += "5";
                }

                if (keyController.KeyReleased(Microsoft.Xna.Framework.Input.Keys.D6))
                {
                    ipAddressText += "6";
                }

                if (keyController.KeyReleased(Microsoft.Xna.Framework.Input.Keys.D7))
                {
                    ipAddressText += "7";
                }

                if (keyController.KeyReleased(Microsoft.Xna.Framework.Input.Keys.D8))
                {
                    ipAddressText += "8";
                }

                if (keyController.KeyReleased(Microsoft.Xna.Framework.Input.Keys.D9))
                {
                    ipAddressText += "9";
                }
                 
                if (keyController.KeyReleased(Microsoft.Xna.Framework.Input.Keys.NumPad0))
                {
                    ipAddressText += "0";
                }

                if (keyController.KeyReleased(Microsoft.Xna.Framework.Input.Keys.NumPad1))
                {
                    ipAddressText += "1";
                }

                if (keyController.KeyReleased(Microsoft.Xna.Framework.Input.Keys.NumPad2))
                {
                    ipAddressText += "2";
                }

                if (keyController.KeyReleased(Microsoft.Xna.Framework.Input.Keys.NumPad3))
                {
                    ipAddressText += "3";
                }

                if (keyController.KeyReleased(Microsoft.Xna.Framework.Input.Keys.NumPad4))
                {
                    ipAddressText += "4";
                }

                if (keyController.KeyReleased(Microsoft.Xna.Framework.Input.Keys.NumPad5))
                {
                    ipAddressText += "5";
                }

                if (keyController.KeyReleased(Microsoft.Xna.Framework.Input.Keys.NumPad6))
                {
                    ipAddressText += "6";
                }

                if (keyController.KeyReleased(Microsoft.Xna.Framework.Input.Keys.NumPad7))
                {
                    ipAddressText += "7";
                }

                if (keyController.KeyReleased(Microsoft.Xna.Framework.Input.Keys.NumPad8))
                {
                    ipAddressText += "8";
                }

                if (keyController.KeyReleased(Microsoft.Xna.Framework.Input.Keys.NumPad9))
                {
                    ipAddressText += "9";
                }

                if (keyController.KeyReleased(Microsoft.Xna.Framework.Input.Keys.OemPeriod) ||
                    keyController.KeyReleased(Microsoft.Xna.Framework.Input.Keys.Decimal))
                {
                    ipAddressText += ".";
                }

                if (keyController.KeyReleased(Microsoft.Xna.Framework.Input.Keys.Back) ||
                    keyController.KeyReleased(Microsoft.Xna.Framework.Input.Keys.Delete))
                {
                    // Back or Delete removes the last character and does nothing when the text is
                    // empty.
                    if (ipAddressText.Length > 0)
                        ipAddressText = ipAddressText.Remove(ipAddressText.Length - 1);
                }

                if (keyController.KeyReleased(Microsoft.Xna.Framework.Input.Keys.Enter))
                {
                    System.Net.IPAddress hostIP;

                    // Text that does not parse is ignored, and the user can keep editing it. When
                    // parsing succeeds the connection uses the lobby port the client is set to.
                    if (IPAddress.TryParse(ipAddressText, out hostIP))
                    {
                        hostEndpoint = new System.Net.IPEndPoint(hostIP, GameClient.Configuration.Port);
                        GameClient.Client.Connect(hostEndpoint);
                        requestIssueTime = gameTime.TotalGameTime;
                        isWaitingForResponse = true;
                        return;
                    }
                }
            }
            else
            {
                // After three seconds with no Connected status, the lobby goes back to Browse,
                // whose client restart drops the attempt.
                if (gameTime.TotalGameTime > requestIssueTime.Add(new TimeSpan(0, 0, 3)))
                {
                    SetMode(LobbyMenuMode.Browse);
                    isWaitingForResponse = false;
                }
                else
                {
                    NetIncomingMessage inMessage;

                    // As in Browse, one message is read per frame and only Connected leads to
                    // Wait.
                    if ((inMessage = GameClient.Client.ReadMessage()) != null)
                    {
                        switch (inMessage.MessageType)
                        {
                            case NetIncomingMessageType.StatusChanged:
                                NetConnectionStatus status = (NetConnectionStatus)inMessage.ReadByte();

                                switch (status)
                                {
                                    case NetConnectionStatus.Connected:
                                        SetMode(LobbyMenuMode.Wait);
                                        break;
                                }
                                break;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Input snapshots are taken before the mode handler runs, so the Released checks compare
        /// this frame with the previous one. Wait goes to the host or the guest handler depending
        /// on isHost.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            keyController.Update();
            playerController.Update();
            
            switch (menuMode)
            {
                case LobbyMenuMode.Browse:
                    BrowseUpdate(gameTime);
                    break;
                case LobbyMenuMode.Create:
                    UpdateCreateGame(gameTime);
                    break;
                case LobbyMenuMode.Wait:
                    if (GameSettings.isHost)
                        UpdateCreateGame(gameTime);
                    else
                        UpdateClientWait(gameTime);

                    break;
                case LobbyMenuMode.DirectConnect:
                    UpdateDirectConnect(gameTime);
                    break;
            }
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            // Clears the screen, then draws the background centred at its own size; an 800x600
            // texture on a 1280x720 screen lands at (240, 60).
            GraphicsDevice.Clear(Color.Black);
           
            spriteBatch.Begin();

            spriteBatch.Draw(netlobbyBG, new Rectangle(RendererSettings.HorizontalResolution / 2 - netlobbyBG.Width / 2, RendererSettings.VerticalResolution / 2 - netlobbyBG.Height / 2, netlobbyBG.Width, netlobbyBG.Height), Color.White);

            // The title and every line below it sit at rectangle coordinates plus the centring
            // offsets.
            spriteBatch.DrawString(menuFont, screenTitle, new Vector2(backgroundRectangle.X + 40 + horizontalOffset, backgroundRectangle.Y + 80 + verticalOffset), Color.White);

            switch (menuMode)
            {
                case LobbyMenuMode.Browse:
                    // Rows are 18 pixels apart from Y 102 inside the rectangle, and the selected
                    // row is yellow. For example, game 2 is drawn at Y 32+102+36 = 170 plus the
                    // vertical offset.
                    for (int i = 0; i < waitingGames.Count; i++)
                    {
                        Color drawColor = Color.White;

                        if (i == selectedGame)
                        {
                            drawColor = Color.Yellow;
                        }

                        spriteBatch.DrawString(menuFont, waitingGames[i].Location, new Vector2(backgroundRectangle.X + 40 + horizontalOffset, backgroundRectangle.Y + 102 + i * 18 + verticalOffset), drawColor);
                    }

                    spriteBatch.Draw(faceButtonTex, new Rectangle(355 + horizontalOffset, 528 + verticalOffset, faceButtonTex.Width, faceButtonTex.Height), Color.Orange);
                    spriteBatch.Draw(faceButtonTex, new Rectangle(70 + horizontalOffset, 528 + verticalOffset, faceButtonTex.Width, faceButtonTex.Height), Color.Green);
                    // Footers are centred on the rectangle's centre X (400) and sit 16 pixels
                    // above its bottom (568), measured by the text's own size.
                    spriteBatch.DrawString(menuFont, browseFooter, new Vector2(backgroundRectangle.Center.X - menuFont.MeasureString(browseFooter).X / 2 + horizontalOffset, backgroundRectangle.Bottom - menuFont.MeasureString(browseFooter).Y - 16 + verticalOffset), Color.White);

                    break;
                case LobbyMenuMode.Create:
                    spriteBatch.DrawString(menuFont, String.Format("Skill setting: {0}", GameSettings.Skill), new Vector2(backgroundRectangle.X + 40 + horizontalOffset, backgroundRectangle.Y + 102 + verticalOffset), Color.White);
                    

                    spriteBatch.DrawString(menuFont, createFooter, new Vector2(backgroundRectangle.Center.X - menuFont.MeasureString(createFooter).X / 2 + horizontalOffset, backgroundRectangle.Bottom - menuFont.MeasureString(createFooter).Y - 16 + verticalOffset), Color.White);
                    break;
                case LobbyMenuMode.Wait:
                    if (GameSettings.isHost == false)
                    {
                        spriteBatch.Draw(faceButtonTex, new Rectangle(399 + horizontalOffset, 528 + verticalOffset, faceButtonTex.Width, faceButtonTex.Height), Color.Green);
                    }

                    // The X position uses browseFooter's width, not this text's width, so this
                    // line starts at the browse footer's left edge.
                    spriteBatch.DrawString(menuFont, clientReadyText, new Vector2(backgroundRectangle.Center.X - menuFont.MeasureString(browseFooter).X / 2 + horizontalOffset, backgroundRectangle.Y + 102 + verticalOffset), Color.White);

                    if (GameSettings.isHost == true && GameServer.HasOpponentConnected == true)
                    {
                        // Adds verticalOffset like the other lines, so it stays just above the
                        // footer on any screen.
                        spriteBatch.DrawString(menuFont, createCommandText, new Vector2(backgroundRectangle.Center.X - menuFont.MeasureString(createCommandText).X / 2 + horizontalOffset, backgroundRectangle.Bottom - menuFont.MeasureString(createCommandText).Y + verticalOffset - 23), Color.White);
                    }

                    spriteBatch.DrawString(menuFont, waitFooter, new Vector2(backgroundRectangle.Center.X - menuFont.MeasureString(waitFooter).X / 2 + horizontalOffset, backgroundRectangle.Bottom - menuFont.MeasureString(waitFooter).Y - 16 + verticalOffset), Color.White);

                    break;
                case LobbyMenuMode.DirectConnect:
                    // The typed address is centred horizontally on the same row where the waiting
                    // notice is drawn.
                    spriteBatch.DrawString(menuFont, ipAddressText, new Vector2(backgroundRectangle.Center.X - menuFont.MeasureString(ipAddressText).X / 2 + horizontalOffset, backgroundRectangle.Y + 102 + verticalOffset), Color.White);

                    if (isWaitingForResponse)
                    {
                        spriteBatch.DrawString(menuFont, "Waiting for response from host", new Vector2(backgroundRectangle.X + 40 + horizontalOffset, backgroundRectangle.Y + 102 + verticalOffset), Color.White);
                    }

                    break;
            }

            // The local address is drawn in every mode, near the top of the rectangle.
            spriteBatch.DrawString(menuFont, String.Format("Your Address is: {0}", localAddress), new Vector2(backgroundRectangle.X + 315 + horizontalOffset, backgroundRectangle.Y + 20 + verticalOffset), Color.White);

            spriteBatch.End();
        }

    }
}
