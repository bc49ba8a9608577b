/*
 * Runs the game as a set of screens, each a game component. The main menu acts as the hub. Every
 * transition follows the same pattern: remove the current screen from Components, disable it,
 * dispose it, then build the next one, subscribe to its select or exit events, and add it. The
 * sprite batch, font and latest GameTime held here are passed into each new screen. Settings,
 * statistics, the leaderboard and save data are loaded at start-up and written back on exit. At
 * most one achievement banner is shown at a time.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace MeteorMadness
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Main : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        SpriteFont menuFont;
        Texture2D achievementBackgroundTex;
        Texture2D achievementBorderTex;

        MainMenu mainMenu;
        GameMain gameMain;
        OptionsMenu optionsMenu;
        CreditsRoll creditsScreen;
        SkillScreen skillScreen;
        HighScoreScreen highScoreScreen;
        NetLobby netLobby;
        AchievementDisplay achievmentDisplay;
        AchievementScreen achievementScreen;

        /// <summary>
        /// Both time fields are refreshed with the same snapshot in every Update. Screens receive
        /// whichever one was current when they were created.
        /// </summary>
        GameTime currentTime;
        GameTime gameTime;

        public Main()
        {
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = RendererSettings.HorizontalResolution;
            graphics.PreferredBackBufferHeight = RendererSettings.VerticalResolution;
            graphics.IsFullScreen = RendererSettings.FullScreen;
            // Publishes the graphics device manager through RendererSettings so that other code
            // can reach it.
            RendererSettings.GraphicsDeviceMan = graphics;
            Content.RootDirectory = "Content";
        }


        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            // base.Initialize runs LoadContent first, so spriteBatch, menuFont and GraphicsDevice
            // are ready before the textures and the first menu are built below.
            base.Initialize();
            GameSettings.LoadSettings();
            GameStatistics.LoadStats();
            GameStatistics.LoadLeaderBoard();
            SaveFile.LoadData();
            // Counts each launch of the game. The value is saved with the other statistics in
            // OnExiting.
            GameStatistics.PowerCount++;
            // Gives SaveFile a reference back to this game.
            SaveFile.gameReference = this;
            achievementBackgroundTex = ColorTexture.Create(GraphicsDevice, Color.SlateGray);
            achievementBorderTex = ColorTexture.Create(GraphicsDevice, Color.SlateBlue);
            StartMainMenu();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            menuFont = Content.Load<SpriteFont>("GeneralFont");
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
            Content.Unload();
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            this.gameTime = gameTime;
            currentTime = gameTime;
            
            // Updates every registered screen component, including any achievement banner.
            base.Update(gameTime);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.CornflowerBlue);
            // Draws the registered components on top of the cleared background.
            base.Draw(gameTime);
        }

        /// <summary>
        /// Later requests are dropped, not queued, while a banner is on screen. The field is
        /// cleared again only by achievmentDisplay_DistroyDisplay.
        /// </summary>
        public void SpawnAchievmentDisplay(string message, string title)
        {
            if (achievmentDisplay != null)
                return;
            // The banner's two-second lifetime starts at the time of the last Update, not at the
            // moment of this call.
            achievmentDisplay = new AchievementDisplay(this,currentTime, spriteBatch, menuFont, message,title,achievementBackgroundTex,achievementBorderTex);
            achievmentDisplay.DistroyDisplay += new AchievementDisplay.DestroyDisplayHandler(achievmentDisplay_DistroyDisplay);
            this.Components.Add(achievmentDisplay);
        }

        /// <summary>
        /// Builds a fresh menu on every return to the hub, since screens are disposed when they are
        /// left. It also clears the network flags so that a finished network game does not carry
        /// them back into menu choices.
        /// </summary>
        private void StartMainMenu()
        {
            mainMenu = new MainMenu(this, Content);
            mainMenu.SelectArcade += new MainMenu.MainMenuAracdeEvent(mainMenu_SelectArcade);
            mainMenu.SelectPractice += new MainMenu.MainMenuPracticeEvent(mainMenu_SelectPractice);
            mainMenu.SelectLocalMultiPlayer += new MainMenu.MainMenuLocalMultiPlayerEvent(mainMenu_SelectMultiPlayer);
            mainMenu.SelectNetplayLobby += new MainMenu.MainMenuLobbyEvent(mainMenu_SelectNetplayLobby);
            mainMenu.SelectAchievements += new MainMenu.MainMenuAchievementsEvent(mainMenu_SelectAchievements);
            mainMenu.SelectOptions += new MainMenu.MainMenuOptionsEvent(mainMenu_SelectOptions);
            mainMenu.SelectHighScore += new MainMenu.MainMenuHighScoreEvent(mainMenu_SelectHighScore);
            mainMenu.SelectCredits += new MainMenu.MainMenuCreditsEvent(mainMenu_SelectCredits);
            mainMenu.SelectExit += new MainMenu.MainMenuExitEvent(mainMenu_SelectExit);
            mainMenu.Enabled = true;
            Components.Add(mainMenu);
            GameSettings.isNetworkGame = false;
            GameSettings.isHost = false;
            // The menu is initialised explicitly right after it is added.
            mainMenu.Initialize();
        }



        /// <summary>
        /// Adds this session's total game time to the lifetime play time. It then saves all
        /// persistent data before shutting down networking and exiting.
        /// </summary>
        protected override void OnExiting(object sender, EventArgs args)
        {
            GameStatistics.PowerTime = GameStatistics.PowerTime.Add(gameTime.TotalGameTime);
            GameStatistics.SaveStats();
            GameStatistics.SaveLeaderBoard();
            SaveFile.SaveData();
            GameServer.Shutdown();
            GameClient.Shutdown();
            base.OnExiting(sender, args);
        }

        #region Event Functions
        /// <summary>
        /// The null check makes repeated destroy events harmless. Clearing the field lets
        /// SpawnAchievmentDisplay show the next banner.
        /// </summary>
        void achievmentDisplay_DistroyDisplay(object sender, EventArgs e)
        {
            if (achievmentDisplay == null)
                return;
            this.Components.Remove(achievmentDisplay);
            achievmentDisplay.Dispose();
            achievmentDisplay.Enabled = false;
            achievmentDisplay = null;
        }

        private void mainMenu_SelectExit(object sender, EventArgs e)
        {
            Components.Remove(mainMenu);
            mainMenu.Enabled = false;
            mainMenu.Dispose();
            this.Exit();
        }

        private void mainMenu_SelectArcade(object sender, EventArgs e)
        {
            // The tutorials setting is passed only for arcade. Games started from the skill screen
            // or the lobby pass false.
            gameMain = new GameMain(this, currentTime,spriteBatch, menuFont,GameSettings.ShowTutorials, gameMain_Exit);
            // Resets the arcade score so that the high-score check in gameMain_Exit only considers
            // this run.
            GameSettings.ArcadeScore = 0;
            Components.Remove(mainMenu);
            mainMenu.Enabled = false;
            mainMenu.Dispose();
            Components.Add(gameMain);
            gameMain.Enabled = true;
        }

        private void mainMenu_SelectPractice(object sender, EventArgs e)
        {
            // Practice and local multiplayer share SkillScreen and differ only in the boolean
            // flag; both report back to skillScreen_Select.
            skillScreen = new SkillScreen(this,Content, spriteBatch, menuFont, true);
            skillScreen.Select += new SkillScreen.ScreenFinishedHandler(skillScreen_Select);
            skillScreen.Exit += new SkillScreen.ScreenExitHandler(skillScreen_Exit);
            Components.Remove(mainMenu);
            mainMenu.Enabled = false;
            mainMenu.Dispose();
            Components.Add(skillScreen);
            skillScreen.Enabled = true;
        }

        private void skillScreen_Select(object sender, bool practiceMode)
        {
            gameMain = new GameMain(this, currentTime, spriteBatch, menuFont, false, gameMain_Exit);
            Components.Remove(skillScreen);
            skillScreen.Enabled = false;
            skillScreen.Dispose();
            Components.Add(gameMain);
            gameMain.Enabled = true;
        }

        private void mainMenu_SelectMultiPlayer(object sender, EventArgs e)
        {
            skillScreen = new SkillScreen(this, Content,spriteBatch, menuFont, false);
            skillScreen.Select += new SkillScreen.ScreenFinishedHandler(skillScreen_Select);
            skillScreen.Exit += new SkillScreen.ScreenExitHandler(skillScreen_Exit);
            Components.Remove(mainMenu);
            mainMenu.Enabled = false;
            mainMenu.Dispose();
            Components.Add(skillScreen);
            skillScreen.Enabled = true;
        }

        private void mainMenu_SelectNetplayLobby(object sender, EventArgs e)
        {
            netLobby = new NetLobby(this, spriteBatch);
            netLobby.Exit += new NetLobby.ExitHandler(netLobby_Exit);
            netLobby.StartGame += new NetLobby.StartGameHandler(netLobby_StartGame);
            Components.Remove(mainMenu);
            mainMenu.Enabled = false;
            mainMenu.Dispose();
            Components.Add(netLobby);
            netLobby.Enabled = true;
        }

        /// <summary>
        /// Switches the shared settings to networked multiplayer before GameMain is built, so the
        /// game is created in that mode.
        /// </summary>
        void netLobby_StartGame(object sender)
        {
            this.Components.Remove(netLobby);
            netLobby.Enabled = false;
            netLobby.Dispose();
            // GameMain is given a fresh GameTime here rather than the last frame's snapshot. The
            // next Update overwrites this field again.
            gameTime = new GameTime();
            GameSettings.Mode = GameMode.GAME_MULTI;
            GameSettings.isNetworkGame = true;
            
            gameMain = new GameMain(this, gameTime, spriteBatch, menuFont, false, gameMain_Exit);
            Components.Add(gameMain);
            gameMain.Enabled = true;
        }

        private void mainMenu_SelectAchievements(object sender, EventArgs e)
        {
            achievementScreen = new AchievementScreen(this, spriteBatch, menuFont);
            achievementScreen.Exit += new AchievementScreen.AchievementsExitEvent(achievementScreen_Exit);
            Components.Remove(mainMenu);
            mainMenu.Enabled = false;
            mainMenu.Dispose();
            Components.Add(achievementScreen);
            achievementScreen.Enabled = true;
        }

        private void mainMenu_SelectOptions(object sender, EventArgs e)
        {
            optionsMenu = new OptionsMenu(this,spriteBatch,gameTime);
            optionsMenu.Exit += new OptionsMenu.OptionsExitEvent(optionsMenu_Exit);
            Components.Remove(mainMenu);
            mainMenu.Enabled = false;
            mainMenu.Dispose();
            Components.Add(optionsMenu);
            optionsMenu.Enabled = true;
        }

        private void mainMenu_SelectHighScore(object sender, EventArgs e)
        {
            Components.Remove(mainMenu);
            mainMenu.Enabled = false;
            mainMenu.Dispose();
            highScoreScreen = new HighScoreScreen(this, GraphicsDevice, HighScoreMode.MODE_SHOW,spriteBatch,menuFont);
            highScoreScreen.Enabled = true;
            highScoreScreen.Exit +=new HighScoreScreen.HighScoreExitEvent(highScoreScreen_Exit);
            Components.Add(highScoreScreen);

        }

        private void mainMenu_SelectCredits(object sender, EventArgs e)
        {
            creditsScreen = new CreditsRoll(this, gameTime, Content, menuFont, spriteBatch);
            creditsScreen.Exit += new CreditsRoll.CreditsExitEvent(creditsScreen_Exit);
            Components.Remove(mainMenu);
            mainMenu.Enabled = false;
            mainMenu.Dispose();
            Components.Add(creditsScreen);
            creditsScreen.Enabled = true;
        }

        private void optionsMenu_Exit(object sender, EventArgs e)
        {
            Components.Remove(optionsMenu);
            optionsMenu.Enabled = false;
            optionsMenu.Dispose();
            StartMainMenu();
            // The label must match a main-menu item's text so the cursor returns to the entry the
            // player came from.
            mainMenu.SetSelection("Options");
        }

        private void netLobby_Exit(object sender)
        {
            Components.Remove(netLobby);
            netLobby.Enabled = false;
            netLobby.Dispose();
            StartMainMenu();
            mainMenu.SetSelection("2 Player Vs.");
        }

        private void creditsScreen_Exit(object sender, EventArgs e)
        {
            Components.Remove(creditsScreen);
            creditsScreen.Enabled = false;
            creditsScreen.Dispose();
            StartMainMenu();
            mainMenu.SetSelection("Credits");
        }

        private void skillScreen_Exit(object sender)
        {
            Components.Remove(skillScreen);
            skillScreen.Enabled = false;
            skillScreen.Dispose();
            StartMainMenu();
        }

        /// <summary>
        /// Closes any client or server connection that is still open whenever a game ends, even a
        /// local one. It then either offers high-score entry or returns to the menu.
        /// </summary>
        private void gameMain_Exit(object sender, bool scoreScreen)
        {
            Components.Remove(gameMain);
            gameMain.Enabled = false;
            gameMain.Dispose();
            if (GameClient.Client != null)
            {
                GameClient.Client.Shutdown("Normal Close");
            }
            if (GameServer.Server != null)
            {
                GameServer.Server.Shutdown("Normal Close");
            }
            if (scoreScreen)
            {
                // The scores are sorted first, so the comparison below checks the last entry of
                // the sorted board.
                GameStatistics.SortScores();
                // While the table has free rows, any finished game may enter a score. An empty
                // board takes this branch whenever tableRows is positive.
                if (GameStatistics.LeaderBoardEntries.Count < HighScoreScreen.tableRows)
                {
                    highScoreScreen = new HighScoreScreen(this, GraphicsDevice, HighScoreMode.MODE_ENTER, spriteBatch, menuFont);
                    highScoreScreen.Enabled = true;
                    highScoreScreen.Exit += new HighScoreScreen.HighScoreExitEvent(highScoreScreen_Exit);
                    Components.Add(highScoreScreen);

                }
                else if (GameSettings.ArcadeScore > GameStatistics.LeaderBoardEntries[GameStatistics.LeaderBoardEntries.Count - 1].ScoreValue)
                {
                    highScoreScreen = new HighScoreScreen(this, GraphicsDevice, HighScoreMode.MODE_ENTER, spriteBatch, menuFont);
                    highScoreScreen.Enabled = true;
                    highScoreScreen.Exit += new HighScoreScreen.HighScoreExitEvent(highScoreScreen_Exit);
                    Components.Add(highScoreScreen);
                }
                else
                {
                    StartMainMenu();
                }
            }
            else
            {
                StartMainMenu();
                // Returns the cursor to the multiplayer entry after a multiplayer game. Other
                // modes leave the menu's default selection.
                if (GameSettings.Mode == GameMode.GAME_MULTI)
                    mainMenu.SetSelection("2 Player Vs.");
            }
           
        }

        /// <summary>
        /// Entry and show modes both exit here and return to the menu with High Scores selected.
        /// </summary>
        private void highScoreScreen_Exit(object sender, EventArgs e)
        {
            Components.Remove(highScoreScreen);
            highScoreScreen.Enabled = false;
            highScoreScreen.Dispose();
            StartMainMenu();
            mainMenu.SetSelection("High Scores");
        }

        private void achievementScreen_Exit(object sender, EventArgs e)
        {
            Components.Remove(achievementScreen);
            achievementScreen.Enabled = false;
            achievementScreen.Dispose();
            StartMainMenu();
            mainMenu.SetSelection("Achievements");
        }

        #endregion
    }
}
