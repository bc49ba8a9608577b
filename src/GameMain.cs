/*
 * Runs one race as an XNA drawable component. It loads assets, builds a level and steers two
 * players by local input, by AI or over a Lidgren connection. It then decides the winner and draws
 * split or single screens with the results. The constructor starts the first level through
 * InitGame for local play, or through InitGameHost or InitGameGuest for a network match, and
 * InitGame runs again for every replay or next level. Each Update polls input and may stop early
 * for a missing pad, a tutorial or the pause menu; otherwise it triggers cells, walks the
 * entities, applies the queued removals and fragments, checks the finish line, steers the players
 * and, in network play, exchanges messages through CollectNetData and SendNetData. Score, skill,
 * unlocks and counters are read from and written to GameSettings, GameStatistics and SaveFile.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.IO;
using Lidgren.Network;
using System.Linq;

namespace MeteorMadness
{
    /// <summary>
    /// One instance lasts for a whole run of levels. FinishLevel and ReplayLevel reinitialise it in
    /// place, and only the Exit event hands control back to the owner.
    /// </summary>
    public class GameMain : DrawableGameComponent
    {
        /// <summary>
        /// scoreScreen is true only when player two beats player one on a non-warp arcade, hard or
        /// unchained level; every other Exit call passes false.
        /// </summary>
        public delegate void ExitEventHandler(object sender, bool scoreScreen);
        /// <summary>
        /// The constructor subscribes the caller's handler here. Each Exit call invokes the event
        /// directly, so it needs at least one subscriber.
        /// </summary>
        public event ExitEventHandler Exit;

        /// <summary>
        /// Player one's Back button in Update cycles through these values in order, and DrawScene
        /// reads the value to pick the HUD. DEBUG_AI also makes Draw show player two's scene
        /// instead of player one's.
        /// </summary>
        private enum DebugType
        {
            DEBUG_NONE     = 0,
            DEBUG_PLAYER   = 1,
            DEBUG_ENTITIES = 2,
            DEBUG_AI = 3
        }

        /// <summary>
        /// NONE is the default value of winningPlayer and pausingPlayer. The guest casts a received
        /// byte straight to this enum, so the numbers must agree with what the host writes.
        /// </summary>
        private enum PlayerIdentifier
        {
            NONE = 0,
            PLAYER1 = 1,
            PLAYER2 = 2
        }

        /// <summary>
        /// -1 marks a bonus not yet worked out. CalculateBonuses fills only a negative value, and
        /// InitGame banks the pair into the score when distanceBonus is positive, then resets both
        /// to -1.
        /// </summary>
        int distanceBonus = -1;
        int energyBonus = -1;
        /// <summary>
        /// Counts black hole triggers during one level. InitGame zeroes it, and BlackHoleTriggered
        /// grants its achievement on the sixth.
        /// </summary>
        int blackHoleCounter = 0;
        /// <summary>
        /// Token replays since the last level advance. FinishLevel zeroes it whenever Skill goes
        /// up.
        /// </summary>
        int replayCounter = 0;
        /// <summary>
        /// Starts at 3 in arcade and unchained, 0 otherwise. ReplayLevel spends one per replay, and
        /// AddReplayToken adds one up to a cap of 9.
        /// </summary>
        int replayTokens = 0;
        
        /// <summary>
        /// Host-only pair. Update clears them each frame, the cell trigger loop records at most one
        /// dumped cell, and SendNetData sends that ID to the guest.
        /// </summary>
        bool broadcastCellDump;
        int broadcastCellID = -1;

        /// <summary>
        /// Entities to take out of levelData.EntityList. EntityDestroy and
        /// ProcessClientEntityUpdates fill it while the list is in use, and CleanupEntityList
        /// empties it.
        /// </summary>
        List<Entity> cleanupList = new List<Entity>();
        /// <summary>
        /// Meteor fragments spawned by EntityDestroy. CleanupEntityList adds them to the entity
        /// list only after the walk.
        /// </summary>
        List<Entity> additionList = new List<Entity>();
        /// <summary>
        /// Used in two directions. On the host, EntityBroadcastChange fills it and SendNetData
        /// drains it; on the guest, CollectNetData fills it and ProcessClientEntityUpdates applies
        /// and clears it.
        /// </summary>
        List<EntityInfo> netUpdateList = new List<EntityInfo>();
        /// <summary>
        /// Last positions received from the other side. The host reads only the player two fields,
        /// which come from the guest; the guest reads only the player one fields, which come from
        /// the host.
        /// </summary>
        PlayerNetData lastPlayerData;
        /// <summary>
        /// True in GAME_MULTI and in every network game, and never set back to false. InitGame uses
        /// it for split screen and a human player two. Update uses it for player two's starfield,
        /// pause and the boost music rule, and Draw uses it for the two-scene layout and the
        /// cursor.
        /// </summary>
        bool multiplayer;

        /// <summary>
        /// Kept for its IsActive flag, which gates mouse capture.
        /// </summary>
        Game thisGame;

        /// <summary>
        /// Copied from GameTime at the top of Update. EntityDestroy gets no GameTime, so it uses
        /// this value for the fragments it spawns.
        /// </summary>
        TimeSpan currentTime;
        
        /// <summary>
        /// While true in a local game, Update only drives the pause menu and returns early. In
        /// network games Update clears it.
        /// </summary>
        bool paused;
        /// <summary>
        /// Set when a player crosses the finish line, when the guest receives the finish signal, or
        /// on disconnect. It switches Update to the results phase and Draw to the results overlay.
        /// </summary>
        bool finished;

        /// <summary>
        /// Only this player's input moves the pause menu.
        /// </summary>
        PlayerIdentifier pausingPlayer;
        VerticalCenteredMenu pauseMenu;

        /// <summary>
        /// matchStartedTime is when play begins after any tutorial. matchFinishedTimer is when the
        /// line was crossed, and matchEndTimer is 15 seconds after that; once past it, Update stops
        /// moving the cameras and sending network data.
        /// </summary>
        TimeSpan matchStartedTime;
        TimeSpan matchFinishedTimer;
        TimeSpan matchEndTimer;            

        /// <summary>
        /// Read by Draw for the result banner and by FinishLevel to choose between the next level
        /// and leaving.
        /// </summary>
        PlayerIdentifier winningPlayer;        
        LevelData levelData;

        /// <summary>
        /// Start of the tutorial screen; Update ignores dismiss input for two seconds after it.
        /// Only the constructor sets it.
        /// </summary>
        TimeSpan tutorialStart = new TimeSpan(0);
        bool tutorialRunning;

        /// <summary>
        /// Set while a local game waits for a pad to come back. Draw shows the reconnect box from
        /// it and from controllerDisconnectedPlayer.
        /// </summary>
        bool controllerDisconnect;
        PlayerIdentifier controllerDisconnectedPlayer;

        /// <summary>
        /// Asset names of the level tracks found on disk, in ascending order of their number. Built
        /// once in the constructor and used each time a level starts.
        /// </summary>
        List<string> trackNames;
        /// <summary>
        /// Each level has a main and a boost version of its music. Both loop together from the
        /// start and Update swaps only their volumes, so switching never restarts either track.
        /// </summary>
        SoundEffect mainMusicTrack;
        SoundEffect boostMusicTrack;
        SoundEffect replayTokenGet;
        SoundEffectInstance musicTrackInstance;
        SoundEffectInstance boostTrackInstance;
        SoundEffectInstance replayTokenGetInstance;

        /// <summary>
        /// Three managers on the same root, so assets can be dropped by group. commonContent lives
        /// as long as the component, while levelContent and soundContent are unloaded at the start
        /// of every level.
        /// </summary>
        ContentManager commonContent;
        ContentManager levelContent;
        ContentManager soundContent;
        GraphicsDevice graphicsDevice;
        SpriteBatch spriteBatch;

        SpriteFont globalFont;
        Texture2D pauseTex;
        Texture2D playerOneText;
        Texture2D playerTwoText;
        Texture2D winsText;
        Texture2D youWinText;
        Texture2D youLostText;
        Texture2D returnTex;
        Texture2D tutorialTex;
        Texture2D progressBarTex;
        Texture2D playerIconTex;
        Texture2D mouseCursor;
        Texture2D debugRectangleTex;
        Texture2D debugSensorTex;
        Texture2D boostBarBlueTex;
        Texture2D boostBarRedTex;
        Texture2D faceButtonTex;
        Texture2D disconnectBGColor;
        Texture2D disconnectBorderColor;

        string tokenDisplay;
        string continueDisplay;
        string scoreDisplay;
        string bonusDisplay;
        string energyBonusDisplay;
        string totalDisplay;

        /// <summary>
        /// entireScreen is the full viewport, used for overlays. In local split screen player one
        /// gets the left half and player two the right. In single play and on the host,
        /// playerOneViewport is the whole screen; on the guest, playerTwoViewport is.
        /// </summary>
        Viewport entireScreen;
        Viewport playerOneViewport;
        Viewport playerTwoViewport;

        /// <summary>
        /// One starfield per player; each is updated with its own player so it scrolls with that
        /// ship.
        /// </summary>
        Starfield playerOneStarfield;
        Starfield playerTwoStarfield;

        DebugType debugMode;        

        /// <summary>
        /// Both players are also entries of levelData.EntityList, so the general entity walk
        /// updates and draws them as well as their own Update calls.
        /// </summary>
        Player playerOne;
        Player playerTwo;
        /// <summary>
        /// World Y of each player's camera, recomputed at the end of Update from position and
        /// speed. DrawScene passes it to every entity draw.
        /// </summary>
        Vector2 playerOneScreenPosition = new Vector2(0, 0);
        Vector2 playerTwoScreenPosition = new Vector2(0, 0);
        /// <summary>
        /// Distance left to the finish line, and the same as a percentage for the progress icons;
        /// both are recomputed every frame until the finish.
        /// </summary>
        int p1DistToFinish;
        int p2DistToFinish;
        int p1Percentage;
        int p2Percentage;
        /// <summary>
        /// Gap between a player's Y and its camera's Y, shown in the player debug HUD.
        /// </summary>
        float playerOneScreenOffset;
        float playerTwoScreenOffset;

        /// <summary>
        /// An 800-wide, 8-high strip at the camera nearer the finish. Meteors touching it get
        /// Meteor.SetSpeed.
        /// </summary>
        Rectangle onscreenTriggerVolume = new Rectangle(0, 0, 0, 0);

        /// <summary>
        /// aiModule steers player two whenever that player is CPU-controlled, and it also feeds the
        /// DEBUG_AI overlay. aiModuleP1 exists only in GAME_AUTO, where it steers player one.
        /// </summary>
        AI aiModule;
        AI aiModuleP1;

        /// <summary>
        /// Volume actually applied to the tracks. InitGame drops it to 0, and Update raises it by
        /// 0.0125 per frame up to GameSettings.MusicVolume.
        /// </summary>
        float localMusicVolume = GameSettings.MusicVolume;

        /// <summary>
        /// Transform for the world scenes and the mouse cursor. InitGame halves its X scale for
        /// local split screen, to match the half-width viewports.
        /// </summary>
        Matrix viewMatrix = Matrix.CreateScale(1f, 1f, 1f) * RendererSettings.ViewMatrix;

        /// <summary>
        /// Gamepad wrappers for pads 1 and 2 plus a keyboard wrapper. All three are updated once at
        /// the top of each Update, before any input is read.
        /// </summary>
        Controller playerOneController = new Controller(1);
        Controller playerTwoController = new Controller(2);
        KeyWrapper keyController = new KeyWrapper();
        /// <summary>
        /// Kept as a pair so a left-button click can be seen as Pressed last frame and Released
        /// this frame.
        /// </summary>
        MouseState oldMouseState = new MouseState();
        MouseState currentMouseState = new MouseState();

        /// <summary>
        /// Holds four remote control flags. The host fills it from ControlData messages, and the
        /// guest overwrites it with its local input each frame.
        /// </summary>
        NetController netController = new NetController();

        /// <summary>
        /// Loads the assets shared by all levels, builds the pause menu, sets the replay tokens and
        /// lists the level music on disk. It then starts the first level locally, as host or as
        /// guest. In a network game the constructor does not return until the start handshake with
        /// the other side completes or the link drops.
        /// </summary>
        public GameMain(
            Game game, 
            GameTime currentTime, 
            SpriteBatch inputBatch, 
            SpriteFont spriteFont, 
            bool showTutorial, 
            ExitEventHandler gameMain_Exit)
            : base(game)
        {
            // Stops whatever MediaPlayer was playing; the level music here goes through
            // SoundEffect instances instead.
            MediaPlayer.Stop();
            this.Exit += gameMain_Exit;
            commonContent = new ContentManager(game.Services, "Content");
            levelContent = new ContentManager(game.Services, "Content");
            soundContent = new ContentManager(game.Services, "Content");

            spriteBatch = inputBatch;
            thisGame = game;
            graphicsDevice = game.GraphicsDevice;
            pauseTex = commonContent.Load<Texture2D>("gfx/paused");
            faceButtonTex = commonContent.Load<Texture2D>("gfx/ui/faceButton");

            globalFont = commonContent.Load<SpriteFont>("GeneralFont");

            // Banner textures are loaded only for the mode that shows them: the two-player banners
            // in GAME_MULTI, the win and lose banners otherwise.
            if (GameSettings.Mode == GameMode.GAME_MULTI)
            {
                playerOneText = commonContent.Load<Texture2D>("gfx/ui/game/playerone");
                playerTwoText = commonContent.Load<Texture2D>("gfx/ui/game/playertwo");
                winsText = commonContent.Load<Texture2D>("gfx/ui/game/wins");
            }
            else
            {
                youLostText = commonContent.Load<Texture2D>("gfx/ui/game/youlost");
                youWinText = commonContent.Load<Texture2D>("gfx/ui/game/youwin");
            }

            returnTex = commonContent.Load<Texture2D>("gfx/ui/game/pressback");
            progressBarTex = commonContent.Load<Texture2D>("gfx/ui/game/progressbar");
            playerIconTex = commonContent.Load<Texture2D>("gfx/ui/game/playericon");
            mouseCursor = commonContent.Load<Texture2D>("gfx/ui/mousecursor");
            // Solid colour textures, stretched over rectangles for the debug overlay and the
            // disconnect box.
            debugRectangleTex = ColorTexture.Create(graphicsDevice, Color.Red);
            debugSensorTex = ColorTexture.Create(graphicsDevice, Color.Green);
            boostBarBlueTex = commonContent.Load<Texture2D>("gfx/ui/game/boostbar");
            boostBarRedTex = commonContent.Load<Texture2D>("gfx/ui/game/boostbarred");
            disconnectBGColor = ColorTexture.Create(game.GraphicsDevice, new Color(88, 88, 97));
            disconnectBorderColor = ColorTexture.Create(game.GraphicsDevice, new Color(141, 5, 5));
            replayTokenGet = commonContent.Load<SoundEffect>("snd/token");
            
            pauseMenu = new VerticalCenteredMenu(graphicsDevice, "Pause Menu", 320, 240, new Color(88, 88, 97), new Color(141, 5, 5)); //Maroon)

            // pauseMenu_MenuSelect maps items by index, so Resume must stay first and Exit second.
            pauseMenu.AddItem("Resume", commonContent, "gfx/ui/resume");
            pauseMenu.AddItem("Exit", commonContent, "gfx/ui/exit");
            pauseMenu.MenuSelect += pauseMenu_MenuSelect;
            pauseMenu.SetSelectSound(commonContent.Load<SoundEffect>("snd/cursor"));

            // The constructor's flag starts the tutorial and its two-second input delay. InitGame
            // may still raise or clear tutorialRunning from the level's skill.
            tutorialRunning = showTutorial;

            if (showTutorial)
            {
                tutorialStart = currentTime.TotalGameTime;
            }

            // Modes not named here keep the field's default of 0 tokens.
            if (GameSettings.Mode == GameMode.GAME_ARCADE || GameSettings.Mode == GameMode.GAME_UNCHAINED)
            {
                replayTokens = 3;
            }
            else if (GameSettings.Mode == GameMode.GAME_HARD)
            {
                replayTokens = 0;
            }

            // Level music is looked up under the content root next to the executable.
            DirectoryInfo trackDirectory = new DirectoryInfo(
                              string.Format("{0}/{1}/snd/bgm/Level/",
                              AppContext.BaseDirectory,
                              soundContent.RootDirectory));
            
            // The file count only bounds the probe below, and it includes boost files and any
            // other files. For example, level0 to level5 with their _b files make 12 files, so
            // numbers 0 to 11 are tried and 6 tracks are found.
            int trackCount = trackDirectory.GetFiles().Count();
            trackNames = new List<string>();

            for (int i = 0; i < trackCount; i++)
            {
                string fileName = string.Format("{0}/{1}/snd/bgm/Level/level{2}.xnb",
                              AppContext.BaseDirectory,
                              soundContent.RootDirectory,
                              i);

                // Only main track files are probed, and gaps in the numbering are skipped, so a
                // track's list position can differ from the number in its file name.
                if (File.Exists(fileName))
                {
                    trackNames.Add(string.Format("snd/bgm/Level/level{0}", i));
                }
            }
            
            // Exactly one of the three start paths runs, and each loads the music, builds
            // LevelData and creates both players.
            if (GameSettings.isNetworkGame == false)
            {
                InitGame(true, currentTime, false);
            }
            else
            {
                if (GameSettings.isHost == true)
                {
                    InitGameHost(currentTime);
                }
                else
                {
                    InitGameGuest();
                }
            }
        }

        /// <summary>
        /// Starts or restarts a local level. It banks the previous level's bonus, unloads per-level
        /// content, loads music, tutorial and level data, creates both players and the AI, and sets
        /// up viewports and statistics. constructing is true only from the constructor, so nothing
        /// is banked on the first level. replay is true only from ReplayLevel, so a replay shows no
        /// tutorial. Music starts here unless a tutorial is up; in that case Update starts it when
        /// the tutorial is dismissed.
        /// </summary>
        private void InitGame(bool constructing, GameTime currentTime, bool replay)
        {
            if (GameSettings.Mode == GameMode.GAME_MULTI)
            {
                multiplayer = true;
            }

            finished = false;

            // Everything loaded through these two managers, including the previous players' and
            // level's assets, is released before the new level loads.
            levelContent.Unload();
            soundContent.Unload();

            // Banks the bonus of the level just ended before the values are reset below. Nothing
            // is added when distanceBonus is zero or below, so a level where player one trailed
            // banks no energy bonus either.
            if (!constructing)
            {
                if (distanceBonus > 0)
                {
                    GameSettings.AddScore((ulong)(distanceBonus + energyBonus), this);
                }
            }

            // Checked after banking, so the bonus just added can reach the 150000 threshold.
            if (GameSettings.ArcadeScore >= 150000 )
            {
                if (GameSettings.Mode == GameMode.GAME_ARCADE || GameSettings.Mode == GameMode.GAME_HARD || GameSettings.Mode == GameMode.GAME_UNCHAINED)
                {
                    SaveFile.SetUnlock((int)Unlockable.UNLOCKABLE_GAMEMODE_UNCHAINED);
                }
            }

            // Resets the per-level results. The -1 values let CalculateBonuses compute the bonuses
            // afresh at the next finish.
            distanceBonus = -1;
            energyBonus = -1;
            blackHoleCounter = 0;            

            // When a level track carries the current skill's number, that track is loaded.
            // Otherwise the skill wraps around the list of tracks found on disk. For example,
            // with 12 tracks and skill 15, 15 % 12 = 3, so trackNames[3] is used. This is a
            // position in the list, not the number in the file name. Every main track needs a
            // matching "_b" boost track.
            if (trackNames.Contains(string.Format("snd/bgm/Level/level{0}", GameSettings.Skill)))
            {
                mainMusicTrack = soundContent.Load<SoundEffect>(string.Format("snd/bgm/Level/level{0}", GameSettings.Skill));
                boostMusicTrack = soundContent.Load<SoundEffect>(string.Format("snd/bgm/Level/level{0}_b", GameSettings.Skill));
            }
            else
            {
                ulong musicNumber = GameSettings.Skill % (ulong) trackNames.Count;

                mainMusicTrack = soundContent.Load<SoundEffect>(trackNames[(int) musicNumber]);
                boostMusicTrack = soundContent.Load<SoundEffect>(trackNames[(int) musicNumber] + "_b");
            }

            // Music starts silent and Update fades it in. The boost copy stays silent until a
            // player boosts.
            localMusicVolume = 0;
            musicTrackInstance = mainMusicTrack.CreateInstance();
            musicTrackInstance.Volume = localMusicVolume;
            musicTrackInstance.IsLooped = true;

            boostTrackInstance = boostMusicTrack.CreateInstance();
            boostTrackInstance.IsLooped = true;
            boostTrackInstance.Volume = 0;

            // Tutorial textures load through levelContent, so they are released with the level.
            if (GameSettings.ShowTutorials == true)
            {
                if (GameSettings.Mode == GameMode.GAME_ARCADE || GameSettings.Mode == GameMode.GAME_HARD || GameSettings.Mode == GameMode.GAME_UNCHAINED)
                {
                    if (!replay)
                    {
                        // Skills 1, 5, 7 and 8 force a tutorial screen. Any other skill loads the
                        // general screen without touching tutorialRunning, so that screen only
                        // shows when the constructor asked for it.
                        switch (GameSettings.Skill)
                        {
                            case 1:
                                tutorialTex = levelContent.Load<Texture2D>("gfx/ui/tutorials/tutorialscreen");
                                tutorialRunning = true;
                                break;
                            case 5:
                                tutorialTex = levelContent.Load<Texture2D>("gfx/ui/tutorials/blackholes");
                                tutorialRunning = true;
                                break;
                            case 7:
                                tutorialTex = levelContent.Load<Texture2D>("gfx/ui/tutorials/comets");
                                tutorialRunning = true;
                                break;
                            case 8:
                                tutorialTex = levelContent.Load<Texture2D>("gfx/ui/tutorials/warpzone");
                                tutorialRunning = true;
                                break;
                            default:
                                tutorialTex = levelContent.Load<Texture2D>("gfx/ui/tutorials/tutorialscreen");
                                break;
                        }
                    }
                    else
                    {
                        // A replayed level never shows its tutorial again.
                        tutorialRunning = false;
                    }
                }
            }

            // Skills 8, 14 and 20 are warp levels. On these levels losing still advances, and no
            // replay token can be spent.
            if (GameSettings.Skill == 8 || GameSettings.Skill == 14 || 
                GameSettings.Skill == 20)
            {
                GameSettings.IsWarpLevel = true;
            }
            else
            {
                GameSettings.IsWarpLevel = false;
            }

            // LevelData builds the level's cells and entity list; the players are added to that
            // list further down.
            levelData = new LevelData(levelContent, soundContent);

            // Arcade progress markers are granted on reaching a level, not on winning it.
            if (GameSettings.Mode == GameMode.GAME_ARCADE)
            {
                if (GameSettings.Skill == 15)
                {
                    SaveFile.SetAchievement((int)Achievements.HALFWAY);
                }

                if (GameSettings.Skill == 30)
                {
                    SaveFile.SetAchievement((int)Achievements.THE_END);
                }

                if (GameSettings.Skill >= 20)
                {
                    SaveFile.SetUnlock((int)Unlockable.UNLOCKABLE_GAME_CREDITS);
                }
            }

            // Player one starts at (300, 500) and player two at (600, 500), each tinted with its
            // chosen colour.
            playerOne = new Player(new Vector2(300, 500),
                                   commonContent,
                                   soundContent,
                                   PlayerIndex.One,
                                   PlayerColors.ColorList[GameSettings.PlayerOneColor]);

            playerTwo = new Player(new Vector2(600, 500),
                                   commonContent,
                                   soundContent,
                                   PlayerIndex.Two,
                                   PlayerColors.ColorList[GameSettings.PlayerTwoColor]);

            // Without a second human, player two is driven by aiModule.
            playerTwo.IsCPU = !multiplayer;
            
            aiModule = new AI(playerTwo, (int)GameSettings.Skill);

            // GAME_AUTO hands player one to a second AI, so ProcessLocalControls uses aiModuleP1
            // for it.
            if (GameSettings.Mode == GameMode.GAME_AUTO)
            {
                aiModuleP1 = new AI(playerOne, (int)GameSettings.Skill);
                playerOne.IsCPU = true;
            }

            // Adding the players to the entity list lets the general entity walk and DrawScene's
            // layer passes include them.
            levelData.EntityList.Add(playerOne);
            levelData.EntityList.Add(playerTwo);
                                    
            playerOneScreenPosition = new Vector2(0, 0);
            playerTwoScreenPosition = new Vector2(0, 0);
            
            // Copied before playerOneViewport is narrowed below, so overlays can still cover the
            // whole screen.
            entireScreen = new Viewport(graphicsDevice.Viewport.X,
                                        graphicsDevice.Viewport.Y,
                                        graphicsDevice.Viewport.Width,
                                        graphicsDevice.Viewport.Height);

            playerOneViewport = graphicsDevice.Viewport;

            // Split screen gives each player half the width. For example, at 1280 pixels player
            // one covers 0 to 639 and player two 640 to 1279, and the view matrix halves X to
            // match.
            if (multiplayer)
            {
                playerOneViewport.Width = RendererSettings.HorizontalResolution / 2;
                playerOneViewport.Height = RendererSettings.VerticalResolution;

                playerTwoViewport = graphicsDevice.Viewport;
                playerTwoViewport.X = RendererSettings.HorizontalResolution / 2;
                playerTwoViewport.Width = RendererSettings.HorizontalResolution / 2;
                playerTwoViewport.Height = RendererSettings.VerticalResolution;

                viewMatrix = Matrix.CreateScale(0.5f, 1.0f, 1f) * RendererSettings.ViewMatrix;
            }

            // New starfields each level, so scrolling starts fresh.
            playerOneStarfield = new Starfield(commonContent);
            playerTwoStarfield = new Starfield(commonContent);

            // Counted once per started level, replays included, since ReplayLevel also comes
            // through here.
            switch (GameSettings.Mode)
            {
                case GameMode.GAME_PRACTICE:
                    GameStatistics.PracticeMatches++;
                    break;
                case GameMode.GAME_MULTI:
                    GameStatistics.MatchesStarted++;

                    if (GameStatistics.MatchesStarted >= 60)
                    {
                        SaveFile.SetAchievement((int)Achievements.MULTIPLAYER);
                    }
                    break;
                default:
                    break;
            }
            // With a tutorial up, the music and the match clock wait for Update to dismiss it.
            if (!tutorialRunning)
            {
                musicTrackInstance.Play();
                boostTrackInstance.Play();
                matchStartedTime = currentTime.TotalGameTime;
            }
        }

        /// <summary>
        /// Sets up a network match on the host. It does the same music and level setup as InitGame,
        /// but without tutorials, AI, split screen, bonus banking, achievements or statistics. It
        /// then sends the cell layout and waits for the guest's start signal before starting the
        /// music and the match clock.
        /// </summary>
        private void InitGameHost(GameTime currentTime)
        {
            multiplayer = true;
            
            finished = false;

            levelContent.Unload();
            soundContent.Unload();

            if (trackNames.Contains(string.Format("snd/bgm/Level/level{0}", GameSettings.Skill)))
            {
                mainMusicTrack = soundContent.Load<SoundEffect>(string.Format("snd/bgm/Level/level{0}", GameSettings.Skill));
                boostMusicTrack = soundContent.Load<SoundEffect>(string.Format("snd/bgm/Level/level{0}_b", GameSettings.Skill));
            }
            else
            {
                ulong musicNumber = GameSettings.Skill % (ulong) trackNames.Count;

                mainMusicTrack = soundContent.Load<SoundEffect>(trackNames[(int)musicNumber]);
                boostMusicTrack = soundContent.Load<SoundEffect>(trackNames[(int)musicNumber] + "_b");
            }

            localMusicVolume = 0;
            musicTrackInstance = mainMusicTrack.CreateInstance();
            musicTrackInstance.Volume = localMusicVolume;
            musicTrackInstance.IsLooped = true;

            boostTrackInstance = boostMusicTrack.CreateInstance();
            boostTrackInstance.IsLooped = true;
            boostTrackInstance.Volume = 0;

            // Network games never show a tutorial; a plain black texture fills tutorialTex.
            tutorialRunning = false;
            tutorialTex = ColorTexture.Create(graphicsDevice, Color.Black);

            if (GameSettings.Skill == 8 || GameSettings.Skill == 14 ||
                GameSettings.Skill == 20)
            {
                GameSettings.IsWarpLevel = true;
            }
            else
            {
                GameSettings.IsWarpLevel = false;
            }

            // The host builds the level here, and its CellIDList becomes the layout the guest
            // receives.
            levelData = new LevelData(levelContent, soundContent);

            playerOne = new Player(new Vector2(300, 500),
                                   commonContent,
                                   soundContent,
                                   PlayerIndex.One,
                                   PlayerColors.ColorList[GameSettings.PlayerOneColor]);

            playerTwo = new Player(new Vector2(600, 500),
                                   commonContent,
                                   soundContent,
                                   PlayerIndex.Two,
                                   PlayerColors.ColorList[GameSettings.PlayerTwoColor]);

            // Both players are human. The host steers player one and updates player two from the
            // guest's messages.
            playerOne.IsCPU = false;
            playerTwo.IsCPU = false;

            levelData.EntityList.Add(playerOne);
            levelData.EntityList.Add(playerTwo);

            playerOneScreenPosition = new Vector2(0, 0);
            playerTwoScreenPosition = new Vector2(0, 0);

            entireScreen = new Viewport(graphicsDevice.Viewport.X,
                                        graphicsDevice.Viewport.Y,
                                        graphicsDevice.Viewport.Width,
                                        graphicsDevice.Viewport.Height);

            // The host draws only player one, full screen.
            playerOneViewport = graphicsDevice.Viewport;

            playerOneStarfield = new Starfield(commonContent);
            playerTwoStarfield = new Starfield(commonContent);

            // Handshake layout: the signal byte, the cell count, then for each cell its key and
            // its density as an int. InitGameGuest reads the same fields in the same order.
            NetOutgoingMessage omsg = GameServer.Server.CreateMessage();
            omsg.Write((byte)NetDataFormat.StartRaceSignal);
            omsg.Write(levelData.CellIDList.Count);
            for (int i = 0; i < levelData.CellIDList.Count; i++)
            {
                omsg.Write(levelData.CellIDList[i].Key);
                omsg.Write((int) levelData.CellIDList[i].Value);
            }

            // Connections[0] assumes exactly one guest is connected when the host starts. Both
            // sides wait for this handshake, so it goes reliably.
            GameServer.Server.SendMessage(omsg, GameServer.Server.Connections[0], NetDeliveryMethod.ReliableOrdered);

            //Get the greenlight from the client.
            NetIncomingMessage inc;
            // Blocks inside the constructor until the guest answers, with no timeout. Data of any
            // other format and messages of other types are read and dropped.
            while (true)
            {
                inc = GameServer.Server.ReadMessage();
                if (inc != null)
                {
                    if (inc.MessageType == NetIncomingMessageType.Data)
                    {
                        NetDataFormat format = (NetDataFormat)inc.ReadByte();

                        if (format == NetDataFormat.StartRaceSignal)
                        {
                            break;
                        }
                    }
                    else if (inc.MessageType == NetIncomingMessageType.StatusChanged)
                    {
                        // A status message carries the new connection status as its first byte.
                        NetConnectionStatus status = (NetConnectionStatus)inc.ReadByte();
                        switch (status)
                        {
                            // Disconnected and Disconnecting end the start the same way: disable
                            // the component, queue the disconnect message and exit before any
                            // music starts.
                            case NetConnectionStatus.Disconnected:
                                Enabled = false;
                                Messages.MessageIndeces.Add((int) MessageIndex.MESSAGE_DISCONNECT);
                                Exit(this, false);
                                return;
                            case NetConnectionStatus.Disconnecting:
                                Enabled = false;
                                Messages.MessageIndeces.Add((int) MessageIndex.MESSAGE_DISCONNECT);
                                Exit(this, false);
                                return;
                        }
                    }
                }
            }

            // Reached only after the guest's signal, so the host's clock starts once both sides
            // are ready.
            musicTrackInstance.Play();
            boostTrackInstance.Play();
            matchStartedTime = currentTime.TotalGameTime;
        }

        /// <summary>
        /// Sets up a network match on the guest. It loads music, waits for the host's start signal
        /// with the cell layout, builds the level from that layout, creates the players and answers
        /// with its own start signal. The guest draws and steers player two.
        /// </summary>
        private void InitGameGuest()
        {
            multiplayer = true;

            finished = false;

            levelContent.Unload();
            soundContent.Unload();

            if (trackNames.Contains(string.Format("snd/bgm/Level/level{0}", GameSettings.Skill)))
            {
                mainMusicTrack = soundContent.Load<SoundEffect>(string.Format("snd/bgm/Level/level{0}", GameSettings.Skill));
                boostMusicTrack = soundContent.Load<SoundEffect>(string.Format("snd/bgm/Level/level{0}_b", GameSettings.Skill));
            }
            else
            {
                ulong musicNumber = GameSettings.Skill % (ulong)trackNames.Count;

                mainMusicTrack = soundContent.Load<SoundEffect>(trackNames[(int)musicNumber]);
                boostMusicTrack = soundContent.Load<SoundEffect>(trackNames[(int)musicNumber] + "_b");
            }

            localMusicVolume = 0;
            musicTrackInstance = mainMusicTrack.CreateInstance();
            musicTrackInstance.Volume = localMusicVolume;
            musicTrackInstance.IsLooped = true;

            boostTrackInstance = boostMusicTrack.CreateInstance();
            boostTrackInstance.IsLooped = true;
            boostTrackInstance.Volume = 0;

            tutorialRunning = false;
            tutorialTex = ColorTexture.Create(graphicsDevice, Color.Black);

            if (GameSettings.Skill == 8 || GameSettings.Skill == 14 ||
                GameSettings.Skill == 20)
            {
                GameSettings.IsWarpLevel = true;
            }
            else
            {
                GameSettings.IsWarpLevel = false;
            }

            // Filled from the host's handshake, so both sides build the level from the same cell
            // list.
            List<KeyValuePair<int, CellDensity>> cellDensityList = new List<KeyValuePair<int,CellDensity>>();

            //Get the greenlight from the server
            NetIncomingMessage inc;
            while (true)
            {
                inc = GameClient.Client.ReadMessage();
                if (inc != null)
                {
                    if (inc.MessageType == NetIncomingMessageType.Data)
                    {
                        NetDataFormat format = (NetDataFormat)inc.ReadByte();

                        if (format == NetDataFormat.StartRaceSignal)
                        {
                            // Reads the fields in the order InitGameHost writes them; a change on
                            // one side must be mirrored on the other.
                            int cellCount = inc.ReadInt32();
                            for (int i = 0; i < cellCount; i++)
                            {
                                int cellID = inc.ReadInt32();
                                CellDensity cellDensity = (CellDensity)inc.ReadInt32();
                                cellDensityList.Add(new KeyValuePair<int, CellDensity>(cellID, cellDensity));
                            }
                            break;
                        }
                    }
                    else if (inc.MessageType == NetIncomingMessageType.StatusChanged)
                    {
                        NetConnectionStatus status = (NetConnectionStatus)inc.ReadByte();
                        switch (status)
                        {
                            // On disconnect the method returns before levelData and the players
                            // exist. Disabling the component makes Update return at once instead
                            // of touching them.
                            case NetConnectionStatus.Disconnected:
                                Exit(this, false);
                                Enabled = false;
                                return;
                            case NetConnectionStatus.Disconnecting:
                                Exit(this, false);
                                Enabled = false;
                                return;
                        }
                    }
                }
            }

            // Built from the host's cell list, through a different LevelData overload than the one
            // InitGameHost uses.
            levelData = new LevelData(cellDensityList, levelContent, soundContent);

            playerOne = new Player(new Vector2(300, 500),
                                   commonContent,
                                   soundContent,
                                   PlayerIndex.One,
                                   PlayerColors.ColorList[GameSettings.PlayerOneColor]);

            playerTwo = new Player(new Vector2(600, 500),
                                   commonContent,
                                   soundContent,
                                   PlayerIndex.Two,
                                   PlayerColors.ColorList[GameSettings.PlayerTwoColor]);

            playerOne.IsCPU = false;
            playerTwo.IsCPU = false;

            levelData.EntityList.Add(playerOne);
            levelData.EntityList.Add(playerTwo);

            playerOneScreenPosition = new Vector2(0, 0);
            playerTwoScreenPosition = new Vector2(0, 0);

            entireScreen = new Viewport(graphicsDevice.Viewport.X,
                                        graphicsDevice.Viewport.Y,
                                        graphicsDevice.Viewport.Width,
                                        graphicsDevice.Viewport.Height);

            // The guest draws only player two, full screen.
            playerTwoViewport = graphicsDevice.Viewport;

            playerOneStarfield = new Starfield(commonContent);
            playerTwoStarfield = new Starfield(commonContent);

            // This reply ends the host's wait loop in InitGameHost.
            NetOutgoingMessage omsg = GameClient.Client.CreateMessage();
            omsg.Write((byte)NetDataFormat.StartRaceSignal);
            GameClient.Client.SendMessage(omsg, NetDeliveryMethod.ReliableOrdered);

            musicTrackInstance.Play();
            boostTrackInstance.Play();
        }

        /// <summary>
        /// Reads pending network messages for this frame. It returns false, after calling Exit,
        /// when the link is gone; Update then marks the match finished and returns. The host stops
        /// reading after the first control or position message and leaves the rest for later
        /// frames. The guest reads everything queued unless a finish signal arrives first.
        /// </summary>
        private bool CollectNetData()
        {
            if (GameSettings.isHost == true)
            {
                // The host treats zero connections as a disconnect. The message is queued only
                // while the race is still running, so a finished race does not report a dropped
                // link.
                if (GameServer.Server.Connections.Count == 0)
                {
                    if (finished == false)
                    {
                        Messages.MessageIndeces.Add((int)MessageIndex.MESSAGE_DISCONNECT);
                    }

                    Exit(this, false);

                    return false;
                }

                NetIncomingMessage incomingData;
                while ((incomingData = GameServer.Server.ReadMessage()) != null)
                {
                    if (incomingData != null)
                    {
                        if (incomingData.MessageType == NetIncomingMessageType.Data)
                        {
                            NetDataFormat format = (NetDataFormat)incomingData.ReadByte();

                            switch (format)
                            {
                                // Four booleans, read in the order NetController.Update takes
                                // them.
                                case NetDataFormat.ControlData:
                                    netController.Update(
                                        incomingData.ReadBoolean(), 
                                        incomingData.ReadBoolean(), 
                                        incomingData.ReadBoolean(), 
                                        incomingData.ReadBoolean());
                                    return true;
                                case NetDataFormat.PlayerPositionUpdate:
                                    // The first pair is the guest's copy of player one and is
                                    // discarded. The host keeps its own player one and takes only
                                    // player two from the guest.
                                    incomingData.ReadFloat();
                                    incomingData.ReadFloat();
                                    float p2x = incomingData.ReadFloat();
                                    float p2y = incomingData.ReadFloat();

                                    lastPlayerData = new PlayerNetData(playerOne.Position.X,
                                                                       playerOne.Position.Y, 
                                                                       p2x, 
                                                                       p2y);
                                    return true;
                                default:
                                    continue;
                            }
                        }
                    }
                }
            }
            else
            {
                // The guest checks its client's connection status instead of a connection count.
                if (GameClient.Client.ConnectionStatus == NetConnectionStatus.Disconnected)
                {
                    if (finished == false)
                    {
                        Messages.MessageIndeces.Add((int) MessageIndex.MESSAGE_DISCONNECT);
                    }

                    Exit(this, false);

                    return false;
                }

                NetIncomingMessage incomingData;
                while ((incomingData = GameClient.Client.ReadMessage()) != null)
                {
                    if (incomingData != null)
                    {
                        if (incomingData.MessageType == NetIncomingMessageType.Data)
                        {
                            NetDataFormat format = (NetDataFormat)incomingData.ReadByte();

                            switch (format)
                            {
                                // Each position update overwrites the last, so only the final one
                                // read this frame is kept.
                                case NetDataFormat.PlayerPositionUpdate:
                                    float p1x = incomingData.ReadFloat();
                                    float p1y = incomingData.ReadFloat();
                                    float p2x = incomingData.ReadFloat();
                                    float p2y = incomingData.ReadFloat();

                                    lastPlayerData = new PlayerNetData(p1x, p1y, p2x, p2y);
                                    break;
                                case NetDataFormat.DumpCell:
                                    int cell = incomingData.ReadInt32();

                                    // Cell IDs outside the local list are ignored.
                                    if (cell >= 0 && cell < levelData.CellList.Count)
                                    {
                                        // Marking the cell active first stops the guest's own
                                        // trigger loop in Update from dumping the same cell again.
                                        levelData.CellList[cell].Active = true;
                                        levelData.DumpCellToLevel(cell, 
                                            EntityDestroy, 
                                            EntityBroadcastChange, 
                                            BlackHoleTriggered);
                                    }
                                    break;
                                // Destroy and move updates are only queued here;
                                // ProcessClientEntityUpdates applies them later in the same
                                // Update.
                                case NetDataFormat.EntityDestroy:
                                    {
                                        int UID = incomingData.ReadInt32();
                                        EntityInfo info = new EntityInfo(UID, 
                                            0, 0, 
                                            EntityExistentialChange.DESTROY);
                                        netUpdateList.Add(info);
                                    }
                                    break;
                                case NetDataFormat.EntityMove:
                                    {
                                        int UID = incomingData.ReadInt32();
                                        float posX = incomingData.ReadFloat();
                                        float posY = incomingData.ReadFloat();
                                        EntityInfo info = new EntityInfo(UID,
                                            posX, posY,
                                            EntityExistentialChange.NONE);
                                        netUpdateList.Add(info);
                                    }
                                    break;
                                // Ends the read at once, leaving any further messages for the next
                                // call. The winner byte is cast directly to PlayerIdentifier, and
                                // pending message indices are cleared before the result shows.
                                case NetDataFormat.FinishRaceSignal:
                                    {
                                        PlayerIdentifier winner = 
                                            (PlayerIdentifier) incomingData.ReadByte();
                                        Messages.MessageIndeces.Clear();
                                        finished = true;
                                        winningPlayer = winner;
                                        return true;
                                    }
                            }
                        }
                    }
                }
            }

            // Reached when the queue runs dry; the host also gets here when only other formats
            // were waiting.
            return true;
        }
        
        /// <summary>
        /// Sends this frame's state to the other side, all unreliably. The host sends both player
        /// positions, at most one cell dump and one message per queued entity change, then clears
        /// the queue. The guest sends both positions, of which the host uses only player two. A
        /// host with no connection left exits and marks the race finished instead.
        /// </summary>
        private void SendNetData()
        {
            if (GameSettings.isHost == true)
            {
                if (GameServer.Server.Connections.Count == 0)
                {
                    if (finished == false)
                    {
                        Messages.MessageIndeces.Add((int)MessageIndex.MESSAGE_DISCONNECT);
                    }

                    Exit(this, false);
                    Enabled = false;
                    finished = true;

                    return;
                }

                // Layout: format byte, player one X and Y, player two X and Y, then the count of
                // queued entity changes as an int.
                NetOutgoingMessage playerPositionMsg = GameServer.Server.CreateMessage();
                playerPositionMsg.Write((byte)NetDataFormat.PlayerPositionUpdate);
                playerPositionMsg.Write(playerOne.Position.X);
                playerPositionMsg.Write(playerOne.Position.Y);
                playerPositionMsg.Write(playerTwo.Position.X);
                playerPositionMsg.Write(playerTwo.Position.Y);
                playerPositionMsg.Write(netUpdateList.Count);
                GameServer.Server.SendMessage(playerPositionMsg, GameServer.Server.Connections[0],
                    NetDeliveryMethod.Unreliable);

                // broadcastCellID holds one cell, which is why the trigger loop in Update stops
                // after the first dump on the host.
                if (broadcastCellDump)
                {
                    NetOutgoingMessage cellDumpMsg = GameServer.Server.CreateMessage();
                    cellDumpMsg.Write((byte)NetDataFormat.DumpCell);
                    cellDumpMsg.Write(broadcastCellID);
                    GameServer.Server.SendMessage(cellDumpMsg, GameServer.Server.Connections[0],
                        NetDeliveryMethod.Unreliable);
                }

                // EntityComparer sets the order in which the change messages go out.
                netUpdateList.Sort(new EntityComparer());

                foreach (EntityInfo info in netUpdateList)
                {
                    NetOutgoingMessage entityUpdateMsg = GameServer.Server.CreateMessage();

                    // A DESTROY change sends only the ID; a NONE change sends the ID with the new
                    // position. The guest's CollectNetData reads these same layouts.
                    switch (info.EntityExistence)
                    {
                        case EntityExistentialChange.DESTROY:
                            entityUpdateMsg.Write((byte)NetDataFormat.EntityDestroy);
                            entityUpdateMsg.Write(info.UniqueID);
                            break;
                        case EntityExistentialChange.NONE:
                            entityUpdateMsg.Write((byte) NetDataFormat.EntityMove);
                            entityUpdateMsg.Write(info.UniqueID);
                            entityUpdateMsg.Write(info.PositionX);
                            entityUpdateMsg.Write(info.PositionY);
                            break;
                    }

                    GameServer.Server.SendMessage(entityUpdateMsg,
                        GameServer.Server.Connections[0],
                        NetDeliveryMethod.Unreliable);
                }

                // Cleared after sending, so each change goes out once.
                netUpdateList.Clear();
            }
            else
            {
                // The guest sends positions only, and the host uses the player two pair from them.
                NetOutgoingMessage playerControlMsg = GameClient.Client.CreateMessage();
                playerControlMsg.Write((byte)NetDataFormat.PlayerPositionUpdate);
                playerControlMsg.Write(playerOne.Position.X);
                playerControlMsg.Write(playerOne.Position.Y);
                playerControlMsg.Write(playerTwo.Position.X);
                playerControlMsg.Write(playerTwo.Position.Y);
                GameClient.Client.SendMessage(playerControlMsg,
                    NetDeliveryMethod.Unreliable);

            }
        }

        /// <summary>
        /// Runs one frame, and the order matters. Input devices are polled first. In a local game a
        /// missing gamepad, a running tutorial or the pause menu each return before the world
        /// moves. Then network messages are read, the music fades in, cells are triggered, entities
        /// are walked, queued removals and additions are applied, the finish line is checked and
        /// the players are steered. After the finish the players coast while the results wait for
        /// input. The cameras are placed last, so they follow this frame's positions, and a network
        /// game then sends its state.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // A disabled component, for example after a failed network start, does nothing.
            if (Enabled == false)
            {
                return;
            }

            currentTime = gameTime.TotalGameTime;

            playerOneController.Update();
            playerTwoController.Update();
            keyController.Update();
            // Shifted before the new state is read, so oldMouseState holds the previous frame.
            oldMouseState = currentMouseState;
            currentMouseState = Mouse.GetState();

            // Only local games wait for a pad. Player one is checked first, and player two only in
            // multiplayer. While a pad is missing, the whole frame is skipped.
            if (GameSettings.isNetworkGame == false)
            {
                if (!playerOneController.IsConnected && GameSettings.PlayerOneControl == ControlInput.CONTROL_GAMEPAD)
                {
                    controllerDisconnect = true;
                    controllerDisconnectedPlayer = PlayerIdentifier.PLAYER1;

                    // Enter switches that player to keyboard controls. On the next frame the
                    // gamepad check no longer applies, and play resumes.
                    if (keyController.KeyReleased(Keys.Enter))
                    {
                        GameSettings.PlayerOneControl = ControlInput.CONTROL_KEYBOARD;
                    }

                    if (playerOneController.IsConnected)
                    {
                        controllerDisconnect = false;
                    }

                    return;
                }
                else if (!playerTwoController.IsConnected && GameSettings.PlayerTwoControl == ControlInput.CONTROL_GAMEPAD && multiplayer == true)
                {
                    controllerDisconnect = true;
                    controllerDisconnectedPlayer = PlayerIdentifier.PLAYER2;

                    if (keyController.KeyReleased(Keys.Enter))
                    {
                        GameSettings.PlayerTwoControl = ControlInput.CONTROL_KEYBOARD;
                    }

                    if (playerTwoController.IsConnected)
                    {
                        controllerDisconnect = false;
                    }

                    return;
                }
            }
            else
            {
                // A network game never waits; a missing player one pad falls back to the keyboard
                // at once.
                if (!playerOneController.IsConnected && GameSettings.PlayerOneControl == ControlInput.CONTROL_GAMEPAD)
                {
                    GameSettings.PlayerOneControl = ControlInput.CONTROL_KEYBOARD;
                }
            }

            // Reached only when no pad is missing, so the reconnect box goes away.
            controllerDisconnect = false;

            if (tutorialRunning == true)
            {
                // After the two-second delay, a button, key or click dismisses the tutorial. Each
                // way also starts both tracks and resets matchStartedTime, so the TIMED check in
                // the finish code measures from the dismissal.
                if (gameTime.TotalGameTime > tutorialStart + new TimeSpan(0, 0, 2))
                {
                    if (GameSettings.PlayerOneControl == ControlInput.CONTROL_GAMEPAD)
                    {
                        if (playerOneController.AButtonReleased() || playerOneController.BButtonReleased()
                            || playerOneController.YButtonReleased() || playerOneController.XButtonReleased()
                            || playerOneController.StartButtonReleased())
                        {
                            tutorialRunning = false;
                            matchStartedTime = gameTime.TotalGameTime;
                            MediaPlayer.Stop();
                            musicTrackInstance.Play();
                            boostTrackInstance.Play();
                        }
                    }
                    else if (GameSettings.PlayerOneControl == ControlInput.CONTROL_KEYBOARD)
                    {
                        if (keyController.KeyReleased(GameSettings.PlayerOneLeftKey) || keyController.KeyReleased(GameSettings.PlayerOneRightKey)
                            || keyController.KeyReleased(GameSettings.PlayerOneBoostKey))
                        {
                            tutorialRunning = false;
                            matchStartedTime = gameTime.TotalGameTime;
                            MediaPlayer.Stop();
                            musicTrackInstance.Play();
                            boostTrackInstance.Play();
                        }
                    }
                    else if (GameSettings.PlayerOneControl == ControlInput.CONTROL_MOUSE)
                    {
                        // The mouse uses Pressed rather than a release, so a held button dismisses
                        // as soon as the delay ends.
                        if (currentMouseState.LeftButton == ButtonState.Pressed)
                        {
                            tutorialRunning = false;
                            matchStartedTime = gameTime.TotalGameTime;
                            MediaPlayer.Stop();
                            musicTrackInstance.Play();
                            boostTrackInstance.Play();
                        }
                    }
                    // Enter dismisses under every control scheme.
                    if (keyController.KeyReleased(Keys.Enter))
                    {
                        tutorialRunning = false;
                        matchStartedTime = gameTime.TotalGameTime;
                        MediaPlayer.Stop();
                        musicTrackInstance.Play();
                        boostTrackInstance.Play();
                    }

                    
                }
                // Only the background moves during the tutorial; the world and the players stay
                // still.
                playerOneStarfield.Update();
                return;
            }
            // A lost connection ends the frame here; CollectNetData has already called Exit.
            if (GameSettings.isNetworkGame == true)
            {
                if (CollectNetData() == false)
                {
                    finished = true;
                    return;
                }
            }

            if (finished == false)
            {
                if (paused == true)
                {
                    // Local games only: the pausing player drives the menu and the frame ends,
                    // which freezes the world. Player one can use the keyboard as well as a pad,
                    // while player two can use only a pad.
                    if (!GameSettings.isNetworkGame)
                    {
                        if (pausingPlayer == PlayerIdentifier.PLAYER1)
                        {
                            //LEFT STICK
                            if (GameSettings.PlayerOneControl == ControlInput.CONTROL_GAMEPAD)
                            {
                                if (playerOneController.DDownReleased() || playerOneController.LStickDownReleased())
                                {
                                    pauseMenu.SelectNextItem();
                                }

                                if (playerOneController.DUpReleased() || playerOneController.LStickUpReleased())
                                {
                                    pauseMenu.SelectPreviousItem();
                                }

                                if (playerOneController.AButtonReleased())
                                {
                                    pauseMenu.SelectItem();
                                }
                            }

                            //KEYBOARD
                            if (keyController.KeyReleased(Keys.Down))
                            {
                                pauseMenu.SelectNextItem();
                            }

                            if (keyController.KeyReleased(Keys.Up))
                            {
                                pauseMenu.SelectPreviousItem();
                            }

                            if (keyController.KeyReleased(Keys.Enter))
                            {
                                pauseMenu.SelectItem();
                            }
                        }

                        else if (pausingPlayer == PlayerIdentifier.PLAYER2 && GameSettings.PlayerTwoControl == ControlInput.CONTROL_GAMEPAD)
                        {
                            if (playerTwoController.DDownReleased() || playerTwoController.LStickDownReleased())
                            {
                                pauseMenu.SelectNextItem();
                            }

                            if (playerTwoController.DUpReleased() || playerTwoController.LStickUpReleased())
                            {
                                pauseMenu.SelectPreviousItem();
                            }

                            if (playerTwoController.AButtonReleased())
                            {
                                pauseMenu.SelectItem();
                            }
                        }

                        return;
                    }
                    else
                    {
                        // Network games have no pause, so the flag is cleared.
                        paused = false;
                    }
                }
                else
                {
                    if (!GameSettings.isNetworkGame)
                    {
                        // Player one pauses with Start or Escape; player two can pause with Start,
                        // and only in multiplayer.
                        if (playerOneController.StartButtonReleased() || keyController.KeyReleased(Keys.Escape))
                        {
                            paused = true;
                            pausingPlayer = PlayerIdentifier.PLAYER1;

                            if (multiplayer)
                            {
                                // The title only changes in multiplayer, so a single-player game
                                // keeps the title set in the constructor.
                                pauseMenu.ChangeMenuTitle("Pause Menu - Player 1");
                            }

                            // Zero vibration stops any rumble on the pausing player's pad.
                            GamePadState state = GamePad.GetState(PlayerIndex.One);

                            if (state.IsConnected)
                            {
                                GamePad.SetVibration(PlayerIndex.One, 0, 0);
                            }

                            // The tracks are paused rather than stopped, so pauseMenu_MenuSelect
                            // can resume them where they were.
                            musicTrackInstance.Pause();
                            boostTrackInstance.Pause();
                            return;
                        }
                        else if (multiplayer == true && playerTwoController.StartButtonReleased())
                        {
                            paused = true;
                            pausingPlayer = PlayerIdentifier.PLAYER2;
                            pauseMenu.ChangeMenuTitle("Pause Menu - Player 2");
                            GamePadState state = GamePad.GetState(PlayerIndex.Two);

                            if (state.IsConnected)
                            {
                                GamePad.SetVibration(PlayerIndex.Two, 0, 0);
                            }

                            musicTrackInstance.Pause();
                            boostTrackInstance.Pause();
                            return;
                        }
                    }
                    else
                    {
                        paused = false;
                    }
                }
            }

            // Fades the music in after each level start by 0.0125 per frame; with a MusicVolume of
            // 1.0, full volume takes 80 frames. A lowered setting is applied at once by the else
            // branch.
            if (localMusicVolume < GameSettings.MusicVolume)
            {
                localMusicVolume += 0.0125f;
                if (localMusicVolume > GameSettings.MusicVolume)
                {
                    localMusicVolume = GameSettings.MusicVolume;
                }
            }
            else
            {
                localMusicVolume = GameSettings.MusicVolume;
            }

            base.Update(gameTime);

            playerOneStarfield.Update(playerOne);

            // In single play, player two's starfield is not moved; it is drawn only in DEBUG_AI.
            if (multiplayer)
            {
                playerTwoStarfield.Update(playerTwo);
            }

            
            if (GameSettings.isNetworkGame == true)
            {
                // Clears the single cell the host may send this frame.
                if (GameSettings.isHost == true)
                {
                    broadcastCellDump = false;
                    broadcastCellID = -1;
                }
            }
            

            // A cell is dumped into the level the first time either player's hitbox touches its
            // trigger volume, and Active keeps that to once per cell. The three callbacks route
            // destroyed entities, state changes and black hole triggers back into this class.
            for (int cell = 0; cell < levelData.CellList.Count; cell++)
            {
                if (levelData.CellList[cell].Active == false)
                {
                    if (playerOne.HBox.Volume.Intersects(levelData.CellList[cell].
                        TriggerVolume) || playerTwo.HBox.Volume.Intersects(levelData.
                            CellList[cell].TriggerVolume))
                    {
                        levelData.CellList[cell].Active = true;
                        levelData.DumpCellToLevel(cell, 
                            EntityDestroy, 
                            EntityBroadcastChange, 
                            BlackHoleTriggered);
                        
                        //Break out now and wait until the next update to check for
                        //Collisions again- to avoid the concurrent modification of
                        //The enumerator over in the foreach loop.
                        
                        if (GameSettings.isNetworkGame == true)
                        {
                            // Only the host stops after the first dump, since broadcastCellID can
                            // carry one cell per frame; further cells wait for the next frame.
                            // Local games and the guest may dump several cells in one frame.
                            if (GameSettings.isHost == true)
                            {
                                broadcastCellDump = true;
                                broadcastCellID = cell;
                                break;
                            }
                        }
                        
                    }
                }
            }


            // The guest skips this walk; its entities follow the host's messages in
            // ProcessClientEntityUpdates.
            if (GameSettings.isHost == true || GameSettings.isNetworkGame == false)
            {
                // The strip sits at the camera with the smaller Y. The finish test below treats
                // lower Y as closer to the line, so this is the leading camera.
                if (playerOneScreenPosition.Y < playerTwoScreenPosition.Y)
                {
                    onscreenTriggerVolume = new Rectangle(0, (int)playerOneScreenPosition.Y, 800, 8);
                }
                else
                {
                    onscreenTriggerVolume = new Rectangle(0, (int)playerTwoScreenPosition.Y, 800, 8);
                }

                // Walks the live list. EntityDestroy queues its changes in cleanupList and
                // additionList instead of editing the list, so it can run during this walk.
                foreach (Entity entity in levelData.EntityList)
                {
                    entity.Update(gameTime, levelData.EntityList);

                    // Remove is called on entities whose Y is more than 900 greater than both
                    // camera Y values. Example: with cameras at -5000 and -4200, that is any
                    // entity with Y above -3300.
                    if (entity.Position.Y > playerOneScreenPosition.Y + 900f
                        && entity.Position.Y > playerTwoScreenPosition.Y + 900f)
                    {
                        entity.Remove();
                    }

                    if (GameSettings.isHost == true || GameSettings.isNetworkGame == false)
                    {
                        if (entity is Meteor)
                        {
                            if (entity.HBox.Volume.Intersects(onscreenTriggerVolume))
                            {
                                Meteor thisMeteor = (Meteor)entity;
                                Meteor.SetSpeed(ref thisMeteor);
                            }
                        }
                    }
                }
            }

            if (GameSettings.isNetworkGame == true && GameSettings.isHost == false)
            {
                ProcessClientEntityUpdates(gameTime);
            }

            if (!GameSettings.isNetworkGame)
            {
                // The debug HUD cycles NONE, PLAYER, ENTITIES, AI and back to NONE. This works
                // only in a local game outside GAME_MULTI, and only with the debug button
                // unlocked.
                if (playerOneController.BackButtonReleased() && SaveFile.DebugButtonUnlocked == true && GameSettings.Mode != GameMode.GAME_MULTI)
                {
                    switch (debugMode)
                    {
                        case DebugType.DEBUG_NONE:
                            debugMode = DebugType.DEBUG_PLAYER;
                            break;
                        case DebugType.DEBUG_PLAYER:
                            debugMode = DebugType.DEBUG_ENTITIES;
                            break;
                        case DebugType.DEBUG_ENTITIES:
                            debugMode = DebugType.DEBUG_AI;
                            break;
                        case DebugType.DEBUG_AI:
                            debugMode = DebugType.DEBUG_NONE;
                            break;
                    }
                }
            }

            // Applied after this frame's entity walks, so the next frame sees the removals and the
            // new fragments.
            CleanupEntityList();
            
            // Player one is tested first, so if both players cross in the same frame, player one
            // wins. Crossing means Position.Y dropping below the finish line's Y.
            if (finished == false)
            {
                if (playerOne.Position.Y < levelData.FinishLine)
                {
                    finished = true;
                    winningPlayer = PlayerIdentifier.PLAYER1;
                    // Bonuses are fixed at the moment of crossing, from both players' positions at
                    // that time.
                    CalculateBonuses();
                    MediaPlayer.Stop();

                    if (GameSettings.Mode == GameMode.GAME_ARCADE || GameSettings.Mode == GameMode.GAME_HARD || GameSettings.Mode== GameMode.GAME_UNCHAINED)
                    {
                        // The prompts depend on player one's control scheme, and mouse players get
                        // the keyboard keys. Warp levels offer no replay, because ReplayLevel
                        // moves straight on there. Draw matches continueDisplay against exact
                        // strings to place the pad button icons, so the wording here must stay in
                        // step with Draw.
                        switch(GameSettings.PlayerOneControl)
                        {
                            case ControlInput.CONTROL_GAMEPAD:
                                if (GameSettings.IsWarpLevel == false)
                                {
                                    if (replayTokens > 0)
                                    {
                                        tokenDisplay = string.Format("You have {0} replay tokens. Press Y to use one.", replayTokens);
                                        continueDisplay = "Or press A to continue";
                                    }
                                    else
                                    {
                                        tokenDisplay = string.Format("You have {0} replay tokens.", replayTokens);
                                        continueDisplay = "Press A to continue";
                                    }
                                }
                                else
                                {
                                    tokenDisplay = string.Format("You have {0} replay tokens.                    ", replayTokens);
                                    continueDisplay = "Press A to continue";
                                }
                                break;
                            case ControlInput.CONTROL_KEYBOARD:
                                if (GameSettings.IsWarpLevel == false)
                                {
                                    if (replayTokens > 0)
                                    {
                                        tokenDisplay = string.Format("You have {0} replay tokens. Press Space to use one.", replayTokens);
                                        continueDisplay = "Or press Enter to continue";
                                    }
                                    else
                                    {
                                        tokenDisplay = string.Format("You have {0} replay tokens.", replayTokens);
                                        continueDisplay = "Press Enter to continue";
                                    }
                                }
                                else
                                {
                                    tokenDisplay = string.Format("You have {0} replay tokens.                    ", replayTokens);
                                    continueDisplay = "Press Enter to continue";
                                }
                                break;
                            case ControlInput.CONTROL_MOUSE:
                                if (GameSettings.IsWarpLevel == false)
                                {
                                    if (replayTokens > 0)
                                    {
                                        tokenDisplay = string.Format("You have {0} replay tokens. Press Space to use one.", replayTokens);
                                        continueDisplay = "Or press Enter to continue";
                                    }
                                    else
                                    {
                                        tokenDisplay = string.Format("You have {0} replay tokens.", replayTokens);
                                        continueDisplay = "Press Enter to continue";
                                    }
                                }
                                else
                                {
                                    tokenDisplay = string.Format("You have {0} replay tokens.                    ", replayTokens);
                                    continueDisplay = "Press Enter to continue";
                                }
                                break;
                            default:
                                if (GameSettings.IsWarpLevel == false)
                                {
                                    if (replayTokens > 0)
                                    {
                                        tokenDisplay = string.Format("You have {0} replay tokens. Press Y to use one.", replayTokens);
                                        continueDisplay = "Or press A to continue";
                                    }
                                    else
                                    {
                                        tokenDisplay = string.Format("You have {0} replay tokens.", replayTokens);
                                        continueDisplay = "Press A to continue";
                                    }
                                }
                                else
                                {
                                    tokenDisplay = string.Format("You have {0} replay tokens.                    ", replayTokens);
                                    continueDisplay = "Press A to continue";
                                }
                                break;
                        }

                        // CLEAN needs a player-one win in which player one touched no obstacle.
                        if (!playerOne.TouchedObstacle)
                        {
                            SaveFile.SetAchievement((int)Achievements.CLEAN);
                        }

                        // RACER needs a lead of at least 1200 after rounding to hundreds.
                        if (distanceBonus >= 1200)
                        {
                            SaveFile.SetAchievement((int)Achievements.RACER);
                        }
                    }

                    // The results accept input one second after this, and the cameras stop
                    // updating 15 seconds after it.
                    matchFinishedTimer = gameTime.TotalGameTime;
                    matchEndTimer = matchFinishedTimer + new TimeSpan(0, 0, 15);

                    // TIMED is checked in every mode: a player-one win less than 15 seconds after
                    // matchStartedTime.
                    if (matchFinishedTimer < matchStartedTime + new TimeSpan(0, 0, 15))
                    {
                        SaveFile.SetAchievement((int) Achievements.TIMED);
                    }

                    // Ten arcade wins unlock versus mode; sixty grant REVERIE.
                    switch (GameSettings.Mode)
                    {
                        case GameMode.GAME_ARCADE:
                            GameStatistics.ArcadeWins++;
                            if (GameStatistics.ArcadeWins >= 60)
                            {
                                SaveFile.SetAchievement((int)Achievements.REVERIE);
                            }
                            if (GameStatistics.ArcadeWins >= 10)
                            {
                                SaveFile.SetUnlock((int)Unlockable.UNLOCKABLE_VERSUS_MODE);
                            }
                            break;
                        case GameMode.GAME_MULTI:
                            GameStatistics.P1Victories++;
                            GameStatistics.MatchesFinished++;
                            break;
                    }
                }
                else if (playerTwo.Position.Y < levelData.FinishLine)
                {
                    finished = true;
                    winningPlayer = PlayerIdentifier.PLAYER2;
                    CalculateBonuses();

                    if (GameSettings.Mode == GameMode.GAME_ARCADE || GameSettings.Mode == GameMode.GAME_HARD || GameSettings.Mode == GameMode.GAME_UNCHAINED)
                    {
                        // After a loss, Y or Space spends a token to replay, while A or Enter goes
                        // through FinishLevel to the score screen. On warp levels both just
                        // continue to the next level.
                        switch (GameSettings.PlayerOneControl)
                        {
                            case ControlInput.CONTROL_GAMEPAD:
                                if (GameSettings.IsWarpLevel == false)
                                {
                                    if (replayTokens > 0)
                                    {
                                        tokenDisplay = string.Format("You have {0} replay tokens. Press Y to continue", replayTokens);
                                    }
                                    else
                                    {
                                        tokenDisplay = string.Format("You have {0} replay tokens.", replayTokens);
                                    }
                                    continueDisplay = "Press A to quit";
                                }
                                else
                                {
                                    tokenDisplay = string.Format("You have {0} replay tokens.                    ", replayTokens);
                                    continueDisplay = "Press A to continue";
                                }
                                break;
                            case ControlInput.CONTROL_KEYBOARD:
                                if (GameSettings.IsWarpLevel == false)
                                {
                                    if (replayTokens > 0)
                                    {
                                        tokenDisplay = string.Format("You have {0} replay tokens. Press Space to continue", replayTokens);
                                    }
                                    else
                                    {
                                        tokenDisplay = string.Format("You have {0} replay tokens.", replayTokens);
                                    }
                                    continueDisplay = "Press Enter to quit";
                                }
                                else
                                {
                                    tokenDisplay = string.Format("You have {0} replay tokens.                    ", replayTokens);
                                    continueDisplay = "Press Enter to continue";
                                }
                                break;
                            case ControlInput.CONTROL_MOUSE:
                                if (GameSettings.IsWarpLevel == false)
                                {
                                    if (replayTokens > 0)
                                    {
                                        tokenDisplay = string.Format("You have {0} replay tokens. Press Space to continue", replayTokens);
                                    }
                                    else
                                    {
                                        tokenDisplay = string.Format("You have {0} replay tokens.", replayTokens);
                                    }
                                    continueDisplay = "Press Enter to quit";
                                }
                                else
                                {
                                    tokenDisplay = string.Format("You have {0} replay tokens.                    ", replayTokens);
                                    continueDisplay = "Press Enter to continue";
                                }
                                break;
                            default:
                                if (GameSettings.IsWarpLevel == false)
                                {
                                    if (replayTokens > 0)
                                    {
                                        tokenDisplay = string.Format("You have {0} replay tokens. Press Y to continue", replayTokens);
                                    }
                                    else
                                    {
                                        tokenDisplay = string.Format("You have {0} replay tokens.", replayTokens);
                                    }
                                    continueDisplay = "Press A to quit";
                                }
                                else
                                {
                                    tokenDisplay = string.Format("You have {0} replay tokens.                    ", replayTokens);
                                    continueDisplay = "Press A to continue";
                                }
                                break;
                        }

                        // distanceBonus is a multiple of 100 rounded toward zero, so this needs a
                        // value of -1100 or lower, for example -1500.
                        if (distanceBonus < -1000)
                        {
                            SaveFile.SetAchievement((int) Achievements.FOR_SCIENCE);
                        }
                    }

                    MediaPlayer.Stop();
                    matchFinishedTimer = gameTime.TotalGameTime;
                    matchEndTimer = matchFinishedTimer + new TimeSpan(0, 0, 15);
                    switch (GameSettings.Mode)
                    {
                        case GameMode.GAME_ARCADE:
                            GameStatistics.ArcadeLosses++;
                            break;
                        case GameMode.GAME_MULTI:
                            GameStatistics.P2Victories++;
                            GameStatistics.MatchesFinished++;
                            break;
                        default:
                            break;
                    }
                }

                // Distance left is the finish line's magnitude minus the player's. Example: a
                // finish line at -20000 and a player at -5000 give 15000 left. That value, as a
                // percentage of the full magnitude, places the progress icon.
                p1DistToFinish = System.Math.Abs(levelData.FinishLine) - System.Math.Abs((int)playerOne.Position.Y);
                p2DistToFinish = System.Math.Abs(levelData.FinishLine) - System.Math.Abs((int)playerTwo.Position.Y);
                p1Percentage = GameMath.Percentage(p1DistToFinish, System.Math.Abs(levelData.FinishLine));
                p2Percentage = GameMath.Percentage(p2DistToFinish, System.Math.Abs(levelData.FinishLine));

                // Steering comes after the finish check, so a player who just crossed is still
                // steered this frame.
                if (!GameSettings.isNetworkGame)
                {
                    ProcessLocalControls(gameTime);
                }
                else
                {
                    ProcessNetControls(gameTime);
                }

                // Both tracks keep playing and only their volumes swap. In single play player
                // one's boost decides. In multiplayer either player boosting brings in the boost
                // track, and the main track returns only when neither boosts.
                if (playerOne.BoostFlag)
                {
                    musicTrackInstance.Volume = 0;
                    boostTrackInstance.Volume = localMusicVolume;
                }
                else if (!multiplayer)
                {
                    musicTrackInstance.Volume = localMusicVolume;
                    boostTrackInstance.Volume = 0;
                }

                if (multiplayer)
                {
                    if (playerTwo.BoostFlag)
                    {
                        musicTrackInstance.Volume = 0;
                        boostTrackInstance.Volume = localMusicVolume;
                    }

                    if (!playerOne.BoostFlag && !playerTwo.BoostFlag)
                    {
                        musicTrackInstance.Volume = localMusicVolume;
                        boostTrackInstance.Volume = 0;
                    }
                }
            }
            else
            {
                // After the finish, both players keep moving with no input.
                playerOne.Update(gameTime, false, false, false, false, levelData.EntityList);
                playerTwo.Update(gameTime, false, false, false, false, levelData.EntityList);

                // Input is ignored for one second after the finish. Then A, Enter or a mouse click
                // goes on through FinishLevel, and Y or Space tries a replay through ReplayLevel.
                // In multiplayer, player two's A or click also continues.
                if (gameTime.TotalGameTime > matchFinishedTimer + new TimeSpan(0, 0, 1))
                {
                    if (keyController.KeyReleased(Keys.Enter))
                    {
                        FinishLevel(gameTime);
                    }

                    if (playerOneController.AButtonReleased())
                    {
                        FinishLevel(gameTime);

                    }
                    // A click is a release edge: Pressed last frame and Released now.
                    if (GameSettings.PlayerOneControl == ControlInput.CONTROL_MOUSE && currentMouseState.LeftButton == ButtonState.Released && oldMouseState.LeftButton == ButtonState.Pressed)
                    {
                        FinishLevel(gameTime);
                    }

                    if (multiplayer)
                    {
                        if (playerTwoController.AButtonReleased())
                        {
                            FinishLevel(gameTime);
                        }
                        if (GameSettings.PlayerTwoControl == ControlInput.CONTROL_MOUSE && currentMouseState.LeftButton == ButtonState.Released && oldMouseState.LeftButton == ButtonState.Pressed)
                        {
                            FinishLevel(gameTime);
                        }
                    }

                    if (keyController.KeyReleased(Keys.Space))
                    {
                        ReplayLevel(gameTime);
                    }

                    if (playerOneController.YButtonReleased())
                    {
                        ReplayLevel(gameTime);
                    }
                }

                // 15 seconds after the finish the frame ends here, so the cameras stop following
                // and no more network data is sent.
                if (gameTime.TotalGameTime > matchEndTimer)
                {
                    return;
                }
            }

            // Camera Y = Position.Y - 400 - min(Speed.Y × 2.125, 800); only the upper end is
            // capped. Example: Speed.Y 200 gives 425, for an offset of 825. Speed.Y 400 gives 850,
            // capped to 800, for an offset of 1200.
            float localSpeed = playerOne.Speed.Y * 2.125f;

            if (localSpeed > 800)
            {
                localSpeed = 800;
            }

            playerOneScreenPosition = new Vector2(0,
                (playerOne.Position.Y - 400
                - localSpeed));

            playerOneScreenOffset = playerOne.Position.Y - playerOneScreenPosition.Y;

            float localSpeedP2 = playerTwo.Speed.Y * 2.125f;

            if (localSpeedP2 > 800)
            {
                localSpeedP2 = 800;
            }

            playerTwoScreenPosition = new Vector2(0,
                (playerTwo.Position.Y - 400
                - localSpeedP2));

            playerTwoScreenOffset = playerTwo.Position.Y - playerTwoScreenPosition.Y;

            // Sent last, so the message carries the positions after this frame's movement.
            if (GameSettings.isNetworkGame == true)
            {
                SendNetData();
            }
            
        }

        /// <summary>
        /// Applies the host's queued entity changes on the guest, then updates every entity once. A
        /// move sets the position of the entity with the matching ID. A destroy marks that entity
        /// inactive and queues it for CleanupEntityList. IDs not found in the local list are
        /// skipped.
        /// </summary>
        private void ProcessClientEntityUpdates(GameTime gameTime)
        {
            for (int i = 0; i < netUpdateList.Count; i++)
            {
                EntityInfo info = netUpdateList[i];

                switch (info.EntityExistence)
                {
                    case EntityExistentialChange.NONE:
                        {
                            int index = levelData.EntityList.FindIndex(item =>
                            item.UniqueID == netUpdateList[i].UniqueID);
                            // A missing entity is not an error; continue moves on to the next
                            // queued change.
                            if (index == -1) continue;
                            Entity entity = levelData.EntityList[index];
                            entity.Position = new Vector2(netUpdateList[i].PositionX,
                                netUpdateList[i].PositionY);
                            break;
                        }
                    case EntityExistentialChange.DESTROY:
                        {
                            Entity entity = levelData.EntityList.Find(item =>
                                item.UniqueID == netUpdateList[i].UniqueID);
                            if (entity != null)
                            {
                                entity.Active = false;
                                cleanupList.Add(entity);
                            }
                            break;
                        }
                }
            }

            // Cleared so each change is applied once.
            netUpdateList.Clear();

            foreach (Entity entity in levelData.EntityList)
            {
                entity.Update(gameTime, levelData.EntityList);
            }
        }

        /// <summary>
        /// Steers the two players in a network game. Each side drives its own ship from local input
        /// and updates the other ship with the last position received from the other side. The
        /// host's own ship is player one and the guest's is player two; the guest reads player
        /// one's pad and key bindings for it.
        /// </summary>
        private void ProcessNetControls(GameTime gameTime)
        {
            if (GameSettings.isHost == true)
            {
                if (GameSettings.PlayerOneControl == ControlInput.CONTROL_GAMEPAD)
                {
                    playerOne.Update(gameTime, 
                        playerOneController.LStickLeftHeld(), 
                        playerOneController.LStickRightHeld(),
                        playerOneController.AButtonHeld(), 
                        playerOneController.BButtonHeld(), 
                        levelData.EntityList);
                }
                else if (GameSettings.PlayerOneControl == ControlInput.CONTROL_KEYBOARD)
                {
                    playerOne.Update(gameTime, 
                            keyController.KeyHeld(GameSettings.PlayerOneLeftKey), 
                            keyController.KeyHeld(GameSettings.PlayerOneRightKey),
                            keyController.KeyHeld(GameSettings.PlayerOneBoostKey), 
                            keyController.KeyHeld(GameSettings.PlayerOneUseKey), 
                            levelData.EntityList);
                }
                else if (GameSettings.PlayerOneControl == ControlInput.CONTROL_MOUSE)
                {
                    bool playerLeft = false;
                    bool playerRight = false;
                    bool playerBoost = false;
                    bool playerUseSkill = false;

                    // The ship turns toward the cursor only when the cursor is more than 8 pixels
                    // to either side of the ship's X; inside that band neither flag is set. The
                    // left button boosts and the right button uses the skill.
                    float playerMousePosition = playerOne.Position.X;
                    float playerMouseThreshold = 8;

                    if (currentMouseState.X > playerMousePosition + playerMouseThreshold)
                    {
                        playerRight = true;
                    }

                    if (currentMouseState.X < playerMousePosition - playerMouseThreshold)
                    {
                        playerLeft = true;
                    }

                    if (currentMouseState.LeftButton == ButtonState.Pressed)
                    {
                        playerBoost = true;
                    }

                    if (currentMouseState.RightButton == ButtonState.Pressed)
                    {
                        playerUseSkill = true;
                    }

                    // When capture is allowed and the window is active, a cursor past a screen
                    // edge is moved back onto it. This frame still uses the out-of-range position.
                    if (GameSettings.CanCaptureMouse && thisGame.IsActive)
                    {
                        if (currentMouseState.X > RendererSettings.HorizontalResolution)
                        {
                            Mouse.SetPosition(RendererSettings.HorizontalResolution, 
                                currentMouseState.Y);
                        }
                        else if (currentMouseState.X < 0)
                        {
                            Mouse.SetPosition(0, currentMouseState.Y);
                        }

                        if (currentMouseState.Y > RendererSettings.VerticalResolution)
                        {
                            Mouse.SetPosition(currentMouseState.X, 
                                RendererSettings.VerticalResolution);
                        }
                        else if (currentMouseState.Y < 0)
                        {
                            Mouse.SetPosition(currentMouseState.X, 0);
                        }
                    }

                    playerOne.Update(gameTime, 
                        playerLeft, 
                        playerRight, 
                        playerBoost, 
                        playerUseSkill, 
                        levelData.EntityList);
                }

                // Player two is updated with the guest's last reported position.
                playerTwo.Update(gameTime, 
                    new Vector2(lastPlayerData.Player2X, lastPlayerData.Player2Y));
            }
            else
            {
                Vector2 p1netPosition = new Vector2(lastPlayerData.Player1X, lastPlayerData.Player1Y);

                playerOne.Update(gameTime, p1netPosition);

                if (GameSettings.PlayerOneControl == ControlInput.CONTROL_GAMEPAD)
                {
                    // The guest stores its input in netController as well as applying it to player
                    // two.
                    netController = 
                        new NetController(playerOneController.LStickLeftHeld(), 
                        playerOneController.LStickRightHeld(), 
                        playerOneController.AButtonHeld(), 
                        playerOneController.BButtonHeld());

                    playerTwo.Update(gameTime, 
                        playerOneController.LStickLeftHeld(), 
                        playerOneController.LStickRightHeld(),
                        playerOneController.AButtonHeld(), 
                        playerOneController.BButtonHeld(), 
                        levelData.EntityList);
                }
                else if (GameSettings.PlayerOneControl == ControlInput.CONTROL_KEYBOARD)
                {
                    netController = 
                        new NetController(keyController.KeyHeld(GameSettings.PlayerOneLeftKey), 
                        keyController.KeyHeld(GameSettings.PlayerOneRightKey), 
                        keyController.KeyHeld(GameSettings.PlayerOneBoostKey), 
                        keyController.KeyHeld(GameSettings.PlayerOneUseKey));

                    playerTwo.Update(gameTime, 
                        keyController.KeyHeld(GameSettings.PlayerOneLeftKey), 
                        keyController.KeyHeld(GameSettings.PlayerOneRightKey), 
                        keyController.KeyHeld(GameSettings.PlayerOneBoostKey), 
                        keyController.KeyHeld(GameSettings.PlayerOneUseKey), 
                        levelData.EntityList);
                }
                else if (GameSettings.PlayerOneControl == ControlInput.CONTROL_MOUSE)
                {
                    bool playerLeft = false;
                    bool playerRight = false;
                    bool playerBoost = false;
                    bool playerUseSkill = false;

                    float playerMousePosition = playerTwo.Position.X;
                    float playerMouseThreshold = 8;

                    if (currentMouseState.X > playerMousePosition + playerMouseThreshold)
                    {
                        playerRight = true;
                    }

                    if (currentMouseState.X < playerMousePosition - playerMouseThreshold)
                    {
                        playerLeft = true;
                    }

                    if (currentMouseState.LeftButton == ButtonState.Pressed)
                    {
                        playerBoost = true;
                    }

                    if (currentMouseState.RightButton == ButtonState.Pressed)
                    {
                        playerUseSkill = true;
                    }

                    if (GameSettings.CanCaptureMouse && thisGame.IsActive)
                    {
                        if (currentMouseState.X > RendererSettings.HorizontalResolution)
                        {
                            Mouse.SetPosition(RendererSettings.HorizontalResolution, currentMouseState.Y);
                        }
                        else if (currentMouseState.X < 0)
                        {
                            Mouse.SetPosition(0, currentMouseState.Y);
                        }

                        if (currentMouseState.Y > RendererSettings.VerticalResolution)
                        {
                            Mouse.SetPosition(currentMouseState.X, RendererSettings.VerticalResolution);
                        }
                        else if (currentMouseState.Y < 0)
                        {
                            Mouse.SetPosition(currentMouseState.X, 0);
                        }
                    }

                    netController = new NetController(playerLeft, playerRight, playerBoost, playerUseSkill);

                    playerTwo.Update(gameTime, 
                        playerLeft, 
                        playerRight, 
                        playerBoost, 
                        playerUseSkill, 
                        levelData.EntityList);
                }
            }
        }

        /// <summary>
        /// Steers both players in a local game. Each human player follows its own control scheme
        /// and key bindings, and each CPU player follows its AI. An AI receives the opposing player
        /// and its own player's distance to the finish.
        /// </summary>
        private void ProcessLocalControls(GameTime gameTime)
        {
            if (!playerOne.IsCPU)
            {
                if (GameSettings.PlayerOneControl == ControlInput.CONTROL_GAMEPAD)
                {
                    playerOne.Update(gameTime, 
                        playerOneController.LStickLeftHeld(), 
                        playerOneController.LStickRightHeld(), 
                        playerOneController.AButtonHeld(), 
                        playerOneController.BButtonHeld(), 
                        levelData.EntityList);
                }
                else if (GameSettings.PlayerOneControl == ControlInput.CONTROL_KEYBOARD)
                {
                    playerOne.Update(gameTime, 
                        keyController.KeyHeld(GameSettings.PlayerOneLeftKey), 
                        keyController.KeyHeld(GameSettings.PlayerOneRightKey), 
                        keyController.KeyHeld(GameSettings.PlayerOneBoostKey), 
                        keyController.KeyHeld(GameSettings.PlayerOneUseKey), 
                        levelData.EntityList);
                }
                else if (GameSettings.PlayerOneControl == ControlInput.CONTROL_MOUSE)
                {
                    bool playerLeft = false;
                    bool playerRight = false;
                    bool playerBoost = false;
                    bool playerUseSkill = false;

                    float playerMousePosition = playerOne.Position.X;
                    float playerMouseThreshold = 8;

                    // In split screen the scene is drawn at half width, so the ship's X and the
                    // band are halved before the cursor test. Example: a ship at X 600 is compared
                    // with cursor X 300, using a 4-pixel band.
                    if (GameSettings.Mode == GameMode.GAME_MULTI)
                    {
                        playerMousePosition = playerOne.Position.X / 2;
                        playerMouseThreshold = playerMouseThreshold / 2;
                    }

                    if (currentMouseState.X > playerMousePosition + playerMouseThreshold)
                    {
                        playerRight = true;
                    }

                    if (currentMouseState.X < playerMousePosition - playerMouseThreshold)
                    {
                        playerLeft = true;
                    }

                    if (currentMouseState.LeftButton == ButtonState.Pressed)
                    {
                        playerBoost = true;
                    }

                    if (currentMouseState.RightButton == ButtonState.Pressed)
                    {
                        playerUseSkill = true;
                    }

                    if (GameSettings.CanCaptureMouse && thisGame.IsActive)
                    {
                        if (currentMouseState.X > RendererSettings.HorizontalResolution)
                        {
                            Mouse.SetPosition(RendererSettings.HorizontalResolution, currentMouseState.Y);
                        }
                        else if (currentMouseState.X < 0)
                        {
                            Mouse.SetPosition(0, currentMouseState.Y);
                        }

                        if (currentMouseState.Y > RendererSettings.VerticalResolution)
                        {
                            Mouse.SetPosition(currentMouseState.X, RendererSettings.VerticalResolution);
                        }
                        else if (currentMouseState.Y < 0)
                        {
                            Mouse.SetPosition(currentMouseState.X, 0);
                        }
                    }

                    playerOne.Update(gameTime, 
                        playerLeft, 
                        playerRight, 
                        playerBoost, 
                        playerUseSkill, 
                        levelData.EntityList);
                }
            }
            else
            {
                aiModuleP1.Update(gameTime, levelData.EntityList, 
                    playerTwo, p1DistToFinish);
            }

            if (!playerTwo.IsCPU)
            {
                if (GameSettings.PlayerTwoControl == ControlInput.CONTROL_GAMEPAD)
                {
                    playerTwo.Update(gameTime, 
                        playerTwoController.LStickLeftHeld(), 
                        playerTwoController.LStickRightHeld(), 
                        playerTwoController.AButtonHeld(), 
                        playerTwoController.BButtonHeld(), 
                        levelData.EntityList);
                }
                else if (GameSettings.PlayerTwoControl == ControlInput.CONTROL_KEYBOARD)
                {
                    playerTwo.Update(gameTime, 
                        keyController.KeyHeld(GameSettings.PlayerTwoLeftKey), 
                        keyController.KeyHeld(GameSettings.PlayerTwoRightKey), 
                        keyController.KeyHeld(GameSettings.PlayerTwoBoostKey), 
                        keyController.KeyHeld(GameSettings.PlayerTwoUseKey), 
                        levelData.EntityList);
                }
                else if (GameSettings.PlayerTwoControl == ControlInput.CONTROL_MOUSE)
                {
                    bool playerLeft = false;
                    bool playerRight = false;
                    bool playerBoost = false;
                    bool playerUseSkill = false;

                    float playerMousePosition = playerTwo.Position.X;
                    float playerMouseThreshold = 8;

                    if (GameSettings.Mode == GameMode.GAME_MULTI)
                    {
                        // Player two's half starts at the middle of the screen. Example: at 1280
                        // wide, a ship at X 400 maps to 200 + 640 = 840.
                        playerMousePosition = (playerTwo.Position.X / 2) + (RendererSettings.HorizontalResolution / 2);
                        playerMouseThreshold = playerMouseThreshold / 2;
                    }

                    if (currentMouseState.X > playerMousePosition + playerMouseThreshold)
                    {
                        playerRight = true;
                    }

                    if (currentMouseState.X < playerMousePosition - playerMouseThreshold)
                    {
                        playerLeft = true;
                    }

                    if (currentMouseState.LeftButton == ButtonState.Pressed)
                    {
                        playerBoost = true;
                    }

                    if (currentMouseState.RightButton == ButtonState.Pressed)
                    {
                        playerUseSkill = true;
                    }

                    if (GameSettings.CanCaptureMouse && thisGame.IsActive)
                    {
                        if (currentMouseState.X > RendererSettings.HorizontalResolution)
                        {
                            Mouse.SetPosition(RendererSettings.HorizontalResolution, currentMouseState.Y);
                        }
                        else if (currentMouseState.X < 0)
                        {
                            Mouse.SetPosition(0, currentMouseState.Y);
                        }

                        if (currentMouseState.Y > RendererSettings.VerticalResolution)
                        {
                            Mouse.SetPosition(currentMouseState.X, RendererSettings.VerticalResolution);
                        }
                        else if (currentMouseState.Y < 0)
                        {
                            Mouse.SetPosition(currentMouseState.X, 0);
                        }
                    }

                    playerTwo.Update(gameTime, 
                        playerLeft, 
                        playerRight, 
                        playerBoost, 
                        playerUseSkill, 
                        levelData.EntityList);
                }
            }
            else
            {
                aiModule.Update(gameTime, levelData.EntityList, playerOne, p2DistToFinish);
            }
        }

        /// <summary>
        /// Works out the end-of-level bonuses once and builds the result texts. The distance bonus
        /// is player one's lead in |Y| over player two, truncated to hundreds toward zero. The
        /// energy bonus is ten times player one's energy. Example: players at -10050 and -8730 give
        /// 1320, kept as 1300, and a gap of -1250 becomes -1200.
        /// </summary>
        private void CalculateBonuses()
        {
            if (distanceBonus < 0)
            {
                distanceBonus = (int)(Math.Abs(playerOne.Position.Y) - Math.Abs(playerTwo.Position.Y));
                distanceBonus = distanceBonus / 100 * 100;
            }

            if (energyBonus < 0)
            {
                energyBonus = playerOne.EnergyGague * 10;
            }

            scoreDisplay = string.Format("Current Score: {0}", GameSettings.ArcadeScore);
            bonusDisplay = string.Format("Distance Bonus: {0}", distanceBonus);
            energyBonusDisplay = string.Format("Energy Remaining Bonus: {0}", energyBonus);
            // The total is only displayed here; InitGame adds the bonuses to the score when the
            // next level starts.
            totalDisplay = string.Format("New Score: {0}", (int)GameSettings.ArcadeScore + distanceBonus + energyBonus);
        }

        /// <summary>
        /// Public entry for awarding a token. It is capped at nine, and the pickup sound plays only
        /// when a token is actually added.
        /// </summary>
        public void AddReplayToken()
        {
            if (replayTokens < 9)
            {
                replayTokens++;
                replayTokenGetInstance = replayTokenGet.CreateInstance();
                replayTokenGetInstance.IsLooped = false;
                replayTokenGetInstance.Play();
            }
        }

        /// <summary>
        /// Handles a replay request on the results screen. Practice leaves at once. The arcade
        /// family replays only off warp levels and only with a token left; otherwise it moves on
        /// through FinishLevel. Other modes ignore the request.
        /// </summary>
        private void ReplayLevel(GameTime currentTime)
        {
            if (GameSettings.Mode == GameMode.GAME_PRACTICE)
            {
                FinishLevel(currentTime);
            }
            else if (GameSettings.Mode == GameMode.GAME_ARCADE || GameSettings.Mode == GameMode.GAME_HARD || GameSettings.Mode == GameMode.GAME_UNCHAINED)
            {
                if (GameSettings.IsWarpLevel == true)
                {
                    FinishLevel(currentTime);
                }
                else if (replayTokens > 0)
                {
                    replayTokens--;
                    replayCounter++;

                    // The Do Over achievement needs four token replays in a row on the same level.
                    // The count resets when FinishLevel moves on to the next level.
                    if (replayCounter >= 4)
                    {
                        SaveFile.SetAchievement((int)Achievements.DO_OVER);
                    }

                    // replay = true keeps the tutorial off. constructing = false means a positive
                    // bonus from the attempt just ended is still banked.
                    InitGame(false, currentTime, true);
                }
                else
                {
                    FinishLevel(currentTime);
                }
            }
        }

        /// <summary>
        /// Leaves the results screen. In the arcade family, a player-one win, or any result on a
        /// warp level, raises Skill and starts the next level in place. A player-two win on any
        /// other level exits to the score screen. Other modes shut down any network peer and exit
        /// without the score screen.
        /// </summary>
        private void FinishLevel(GameTime currentTime)
        {
            // InitGame creates new track instances without stopping the old ones, so they are
            // stopped here.
            musicTrackInstance.Stop();
            boostTrackInstance.Stop();

            if (GameSettings.Mode == GameMode.GAME_ARCADE || GameSettings.Mode == GameMode.GAME_HARD || GameSettings.Mode == GameMode.GAME_UNCHAINED)
            {
                if (winningPlayer == PlayerIdentifier.PLAYER1)
                {
                    GameSettings.Skill++;
                    replayCounter = 0;
                    InitGame(false, currentTime, false);
                }
                else if (winningPlayer == PlayerIdentifier.PLAYER2)
                {
                    if (GameSettings.IsWarpLevel == true)
                    {
                        GameSettings.Skill++;
                        replayCounter = 0;
                        InitGame(false, currentTime, false);
                    }
                    else
                    {
                        Exit(this, true);
                    }
                }
            }
            else
            {
                if (GameSettings.isNetworkGame == true)
                {
                    if (GameSettings.isHost == true)
                    {
                        // The network peer is shut down before Exit hands control back.
                        GameServer.Server.Shutdown("Game Ended Properly");
                    }
                    else
                    {
                        GameClient.Client.Shutdown("Game Ended Properly");
                    }
                }

                Exit(this, false);
            }
        }

        /// <summary>
        /// Maps a 0 to 100 percentage onto a vertical offset from 65 to 530. For example, 0 gives
        /// 65, 50 gives 297 after truncation and 100 gives 530. Draw adds the screen-height shift
        /// to the result.
        /// </summary>
        private int CalcIconPosition(int playerPercentRemaining)
        {
            float newPosition = playerPercentRemaining;
            newPosition = newPosition / 100;
            newPosition = (newPosition * 465) + 65;
            return (int)newPosition;
        }

        /// <summary>
        /// Draws one player's view in order: background stars, background entities, mid stars, mid
        /// entities, then foreground entities. In the deferred batch, later layers cover earlier
        /// ones. The HUD chosen by debugMode comes last, in the same batch and through the same
        /// view matrix. The caller has already begun the batch and set the viewport.
        /// </summary>
        private void DrawScene(Player player, Starfield starfield, Vector2 screenPosition,
            float screenOffset)
        {
            starfield.Draw(spriteBatch, RenderLayer.LAYER_BG);


            foreach (Entity entity in levelData.EntityList)
            {
                if (entity.Layer == RenderLayer.LAYER_BG)
                {
                    entity.Draw(spriteBatch, screenPosition, viewMatrix);
                }
            }

            starfield.Draw(spriteBatch, RenderLayer.LAYER_MID);

            foreach (Entity entity in levelData.EntityList)
            {
                if (entity.Layer == RenderLayer.LAYER_MID)
                {
                    entity.Draw(spriteBatch, screenPosition, viewMatrix);
                }
            }

            foreach (Entity entity in levelData.EntityList)
            {
                if (entity.Layer == RenderLayer.LAYER_FG)
                {
                    entity.Draw(spriteBatch, screenPosition, viewMatrix);
                }
            }

            switch (debugMode)
            {
                case DebugType.DEBUG_PLAYER:
                    spriteBatch.DrawString(globalFont, string.Format("x:{0:g}, y:{1:g}", 
                        player.Position.X, player.Position.Y), 
                        new Vector2((float)(base.Game.Window.ClientBounds.Width * 0.0125), 
                        (float)(base.Game.Window.ClientBounds.Height * 0.0125)), 
                        Color.White);

                    spriteBatch.DrawString(globalFont, string.Format("Cam: {0:g},{1:g}", 
                        screenPosition.X, screenPosition.Y), 
                        new Vector2((float)(base.Game.Window.ClientBounds.Width * 0.0125), 
                        (float)(base.Game.Window.ClientBounds.Height * 0.0125) + 15), 
                        Color.White);

                    spriteBatch.DrawString(globalFont, string.Format("SO: {0:g}", screenOffset), 
                        new Vector2((float)(base.Game.Window.ClientBounds.Width * 0.0125), 
                        (float)(base.Game.Window.ClientBounds.Height * 0.0125) + 28), 
                        Color.White);
                    break;
                case DebugType.DEBUG_NONE:
                    
                    Texture2D localTexture;
                    // The bar is blue when energy exceeds Player.boostRequirement and red
                    // otherwise.
                    if (player.EnergyGague > Player.boostRequirement)
                    {
                        localTexture = boostBarBlueTex;
                    }
                    else
                    {
                        localTexture = boostBarRedTex;
                    }
                    
                    if (GameSettings.Mode.Equals(GameMode.GAME_ARCADE) || GameSettings.Mode.Equals(GameMode.GAME_HARD)|| GameSettings.Mode.Equals(GameMode.GAME_UNCHAINED))
                    {
                        spriteBatch.DrawString(globalFont, string.Format("Score: {0}", GameSettings.ArcadeScore), 
                            new Vector2((float) (base.Game.Window.ClientBounds.Width*0.0125), 
                            (float)(base.Game.Window.ClientBounds.Height*0.0125)), Color.White);
                    }

                    spriteBatch.DrawString(globalFont, "Energy", 
                        new Vector2((float) (base.Game.Window.ClientBounds.Width*0.0125), 
                        (float)(base.Game.Window.ClientBounds.Height*0.0125)+15), Color.White);

                    // Bar width is 128 × energy / 100 in integer math, so 50 energy draws 64
                    // pixels. The bar starts 4 pixels after the measured width of Energy: with its
                    // colon.
                    spriteBatch.Draw(localTexture, 
                        new Rectangle((int) (base.Game.Window.ClientBounds.Width*0.0125)+ (int)globalFont.MeasureString("Energy:").X + 4, 
                        (int)(base.Game.Window.ClientBounds.Height*0.0125)+9+15, (128*player.EnergyGague)/100, 8), 
                        Color.White);

                    if (!multiplayer)
                    {
                        spriteBatch.DrawString(globalFont, string.Format("Level: {0:g}", GameSettings.Skill),
                            new Vector2((float) (base.Game.Window.ClientBounds.Width*0.0125), 
                            (float) (base.Game.Window.ClientBounds.Height*0.0125) + 28),
                            Color.White);
                    }
                    break;
                case DebugType.DEBUG_ENTITIES:
                    spriteBatch.DrawString(globalFont, "Nothing here", 
                        new Vector2((float) (base.Game.Window.ClientBounds.Width*0.0125), 
                                    (float) (base.Game.Window.ClientBounds.Height*0.0125)), 
                        Color.White);
                    break;
                case DebugType.DEBUG_AI:

                    // Shows player two's AI sensor and waypoint in screen terms by subtracting the
                    // camera position; Draw shows player two's scene in this mode so the overlay
                    // lines up. The waypoint is a 16-pixel box centred on the point.
                    spriteBatch.Draw(debugSensorTex, 
                        new Rectangle((int)(aiModule.VerticalSensor.X - screenPosition.X),
                                      (int)(aiModule.VerticalSensor.Y - screenPosition.Y),
                                           aiModule.VerticalSensor.Width,
                                           aiModule.VerticalSensor.Height), 
                        Color.White);

                    if (aiModule.WayPoint.HasValue)
                    {
                        spriteBatch.Draw(debugRectangleTex, 
                            new Rectangle((int)(aiModule.WayPoint.Value.X - 8 - screenPosition.X), 
                                          (int)(aiModule.WayPoint.Value.Y - 8 - screenPosition.Y),
                                          16, 16), 
                            Color.White);
                    }
                    else
                    {
                        spriteBatch.DrawString(globalFont, "null waypoint",
                                                new Vector2((float)(base.Game.Window.ClientBounds.Width * 0.0125),
                                                            (float)(base.Game.Window.ClientBounds.Height * 0.0125)),
                                                                Color.White);
                    }
                    break;

                default:
                    spriteBatch.DrawString(globalFont, string.Format("Boost: {0:g}", player.EnergyGague),
                                          new Vector2((float)(base.Game.Window.ClientBounds.Width * 0.0125),
                                          (float)(base.Game.Window.ClientBounds.Height * 0.0125)), Color.White);

                    spriteBatch.DrawString(globalFont, string.Format("Level: {0:g}", GameSettings.Skill), 
                        new Vector2((float)(base.Game.Window.ClientBounds.Width * 0.0125), 
                        (float)(base.Game.Window.ClientBounds.Height * 0.0125) + 15), 
                        Color.White);
                    break;
            }
        }

        /// <summary>
        /// Draws the frame in stacked passes, each in its own sprite batch. If the tutorial is up,
        /// only it is drawn. Otherwise the passes are the world scenes, progress icons, mouse
        /// cursor, results, pause menu and reconnect box, each over the last. The viewport is set
        /// before each scene and reset to the whole screen for overlays.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (tutorialRunning == true)
            {
                spriteBatch.Begin();
                spriteBatch.GraphicsDevice.Clear(Color.Black);
                graphicsDevice.Viewport = playerOneViewport;
                playerOneStarfield.Draw(spriteBatch, RenderLayer.LAYER_BG);
                playerOneStarfield.Draw(spriteBatch, RenderLayer.LAYER_MID);

                // The tutorial image is centred on the screen at its own size.
                spriteBatch.Draw(tutorialTex,
                    new Rectangle(RendererSettings.HorizontalResolution / 2 - tutorialTex.Width / 2,
                    RendererSettings.VerticalResolution / 2 - tutorialTex.Height / 2,
                    tutorialTex.Width,
                    tutorialTex.Height),
                    Color.White);

                spriteBatch.End();
                base.Draw(gameTime);
                return;
            }

            if (GameSettings.isNetworkGame == false)
            {
                spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null, viewMatrix);
                spriteBatch.GraphicsDevice.Clear(Color.Black);
                graphicsDevice.Viewport = playerOneViewport;
                // In DEBUG_AI the single view shows player two, so the AI overlay lines up with
                // its camera.
                if (debugMode != DebugType.DEBUG_AI)
                {
                    DrawScene(playerOne, playerOneStarfield, playerOneScreenPosition, playerOneScreenOffset);
                }
                else
                {
                    DrawScene(playerTwo, playerTwoStarfield, playerTwoScreenPosition, playerTwoScreenOffset);
                }
                spriteBatch.End();

                if (multiplayer)
                {
                    spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null, viewMatrix);
                    graphicsDevice.Viewport = playerTwoViewport;
                    DrawScene(playerTwo, playerTwoStarfield, playerTwoScreenPosition, playerTwoScreenOffset);
                    spriteBatch.End();
                    // The progress bar is drawn in a plain batch over the whole screen and
                    // centred, with player one's icon left of the centre line and player two's
                    // right of it. Its top is 32 + VerticalResolution/2 - 300, which is 32 at 600
                    // pixels and 92 at 720.
                    spriteBatch.Begin();

                    graphicsDevice.Viewport = new Viewport(0, 0, RendererSettings.HorizontalResolution,
                        RendererSettings.VerticalResolution);

                    spriteBatch.Draw(progressBarTex, new Rectangle((RendererSettings.HorizontalResolution / 2) -
                        (progressBarTex.Width / 2), 32 + (RendererSettings.VerticalResolution / 2) - 300,
                        progressBarTex.Width, progressBarTex.Height),
                        Color.White);

                    spriteBatch.Draw(playerIconTex, new Rectangle((RendererSettings.HorizontalResolution / 2) - playerIconTex.Width,
                        (CalcIconPosition(p1Percentage)) + (RendererSettings.VerticalResolution / 2) - 300, playerIconTex.Width,
                        playerIconTex.Height),
                        PlayerColors.ColorList[GameSettings.PlayerOneColor]);

                    spriteBatch.Draw(playerIconTex, new Rectangle((RendererSettings.HorizontalResolution / 2),
                        (CalcIconPosition(p2Percentage)) + (RendererSettings.VerticalResolution / 2) - 300, playerIconTex.Width,
                        playerIconTex.Height),
                        PlayerColors.ColorList[GameSettings.PlayerTwoColor]);

                    spriteBatch.End();
                }
                else
                {
                    spriteBatch.Begin();

                    graphicsDevice.Viewport = entireScreen;

                    // The single view puts the bar 108 pixels from the right edge, with player
                    // two's icon 40 pixels right of player one's.
                    int RightSide = RendererSettings.HorizontalResolution - 108;

                    spriteBatch.Draw(playerIconTex, new Rectangle(RightSide,
                        (CalcIconPosition(p1Percentage)) + (RendererSettings.VerticalResolution / 2) - 300,
                        playerIconTex.Width, playerIconTex.Height),
                        PlayerColors.ColorList[GameSettings.PlayerOneColor]);

                    spriteBatch.Draw(playerIconTex, new Rectangle(RightSide + 40,
                        (CalcIconPosition(p2Percentage)) + (RendererSettings.VerticalResolution / 2) - 300,
                        playerIconTex.Width, playerIconTex.Height),
                        PlayerColors.ColorList[GameSettings.PlayerTwoColor]);

                    spriteBatch.Draw(progressBarTex, new Rectangle(RightSide, 32 +
                            (RendererSettings.VerticalResolution / 2) - 300,
                        progressBarTex.Width, progressBarTex.Height),
                        Color.White);
                    spriteBatch.End();
                }

            }
            else
            {
                // Each network side draws its own ship's scene full screen, with the same progress
                // bar as single play.
                if (GameSettings.isHost == true)
                {
                    spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null, viewMatrix);
                    spriteBatch.GraphicsDevice.Clear(Color.Black);
                    graphicsDevice.Viewport = playerOneViewport;
                    DrawScene(playerOne, playerOneStarfield, playerOneScreenPosition, playerOneScreenOffset);
                    spriteBatch.End();
                }
                else
                {
                    spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null, viewMatrix);
                    spriteBatch.GraphicsDevice.Clear(Color.Black);
                    graphicsDevice.Viewport = playerTwoViewport;
                    DrawScene(playerTwo, playerTwoStarfield, playerTwoScreenPosition, playerTwoScreenOffset);
                    spriteBatch.End();
                }
                spriteBatch.Begin();

                graphicsDevice.Viewport = entireScreen;

                int RightSide = RendererSettings.HorizontalResolution - 108;

                spriteBatch.Draw(playerIconTex, new Rectangle(RightSide,
                     (CalcIconPosition(p1Percentage)) + (RendererSettings.VerticalResolution / 2) - 300,
                     playerIconTex.Width, playerIconTex.Height),
                     PlayerColors.ColorList[GameSettings.PlayerOneColor]);

                spriteBatch.Draw(playerIconTex, new Rectangle(RightSide + 40,
                    (CalcIconPosition(p2Percentage)) + (RendererSettings.VerticalResolution / 2) - 300,
                    playerIconTex.Width, playerIconTex.Height),
                    PlayerColors.ColorList[GameSettings.PlayerTwoColor]);

                spriteBatch.Draw(progressBarTex, new Rectangle(RightSide, 32 +
                        (RendererSettings.VerticalResolution / 2) - 300,
                    progressBarTex.Width, progressBarTex.Height),
                    Color.White);
                spriteBatch.End();
            }

            // The cursor is drawn whenever a human player uses the mouse, centred on the mouse
            // position and through the view matrix.
            if (GameSettings.PlayerOneControl == ControlInput.CONTROL_MOUSE || (GameSettings.PlayerTwoControl == ControlInput.CONTROL_MOUSE && multiplayer == true))
            {
                spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null, viewMatrix);
                spriteBatch.Draw(mouseCursor, 
                    new Rectangle(currentMouseState.X - (mouseCursor.Width / 2), 
                                  currentMouseState.Y - (mouseCursor.Height / 2), 
                                  mouseCursor.Width, mouseCursor.Height), 
                    Color.White);
                spriteBatch.End();
            }

            if (finished == true)
            {
                graphicsDevice.Viewport = entireScreen;
                spriteBatch.Begin();

                // Multiplayer shows which player won; other modes show a win or a loss from player
                // one's side.
                if (GameSettings.Mode == GameMode.GAME_MULTI)
                {
                    if (winningPlayer == PlayerIdentifier.PLAYER1)
                    {
                        spriteBatch.Draw(playerOneText, new Rectangle(entireScreen.Width / 2 - playerOneText.Width / 2,
                            133, playerOneText.Width, playerOneText.Height),
                            Color.White);
                    }
                    else
                    {
                        spriteBatch.Draw(playerTwoText, new Rectangle(entireScreen.Width / 2 - playerTwoText.Width / 2,
                        133, playerTwoText.Width, playerTwoText.Height),
                        Color.White);
                    }

                    spriteBatch.Draw(winsText, new Rectangle(entireScreen.Width / 2 - winsText.Width / 2,
                        193, winsText.Width, winsText.Height),
                        Color.White);
                }
                else
                {
                    if (winningPlayer == PlayerIdentifier.PLAYER1)
                    {
                        spriteBatch.Draw(youWinText, new Rectangle(entireScreen.Width / 2 - youWinText.Width / 2,
                        133, youWinText.Width, youWinText.Height),
                        Color.White);
                    }
                    else
                    {
                        spriteBatch.Draw(youLostText, new Rectangle(entireScreen.Width / 2 - youLostText.Width / 2,
                        133, youLostText.Width, youLostText.Height),
                        Color.White);
                    }

                    if (GameSettings.Mode == GameMode.GAME_ARCADE || GameSettings.Mode == GameMode.GAME_HARD || GameSettings.Mode == GameMode.GAME_UNCHAINED)
                    {
                        // movement shifts the results block by half the screen height beyond 600
                        // pixels: 0 at 600 and 60 at 720.
                        int movement = (RendererSettings.VerticalResolution / 2) - 300;

                        // Every results line starts at the left edge that would centre
                        // tokenDisplay, so all lines share one left edge. The padded warp-level
                        // token text therefore moves that edge.
                        spriteBatch.DrawString(globalFont, scoreDisplay,
                            new Vector2(RendererSettings.HorizontalResolution /
                                2 - globalFont.MeasureString(tokenDisplay).X / 2f,
                                220 + movement),
                                Color.White);
                        // A negative distance bonus is drawn in red.
                        if (distanceBonus >= 0)
                        {
                            spriteBatch.DrawString(globalFont, bonusDisplay,
                                new Vector2(RendererSettings.HorizontalResolution /
                                    2 - globalFont.MeasureString(tokenDisplay).X / 2f,
                                    240 + movement),
                                    Color.White);
                        }
                        else
                        {
                            spriteBatch.DrawString(globalFont, bonusDisplay,
                                new Vector2(RendererSettings.HorizontalResolution /
                                    2 - globalFont.MeasureString(tokenDisplay).X / 2f,
                                    240 + movement),
                                    Color.Red);
                        }

                        spriteBatch.DrawString(globalFont, energyBonusDisplay,
                                new Vector2(RendererSettings.HorizontalResolution /
                                2 - globalFont.MeasureString(tokenDisplay).X / 2f,
                                260 + movement),
                                Color.White);

                        spriteBatch.DrawString(globalFont, totalDisplay,
                            new Vector2(RendererSettings.HorizontalResolution /
                                2 - globalFont.MeasureString(tokenDisplay).X / 2f,
                                280 + movement),
                                Color.White);

                        // Pad icons are drawn over the button letters in the prompts, placed by
                        // exact string matches against continueDisplay. The orange icon beside the
                        // token line appears whenever tokens remain.
                        if (GameSettings.PlayerOneControl == ControlInput.CONTROL_GAMEPAD)
                        {
                            if (continueDisplay == "Press A to continue")
                            {
                                spriteBatch.Draw(faceButtonTex,
                                    new Rectangle((int)(RendererSettings.HorizontalResolution /
                                        2 - globalFont.MeasureString(continueDisplay).X / 2f) + 54,
                                        542 + movement, faceButtonTex.Width, faceButtonTex.Height),
                                        Color.Green);
                            }
                            else if (continueDisplay == "Press A to quit")
                            {
                                spriteBatch.Draw(faceButtonTex,
                                    new Rectangle((int)(RendererSettings.HorizontalResolution /
                                        2 - globalFont.MeasureString(continueDisplay).X / 2f + 54),
                                        542 + movement, faceButtonTex.Width, faceButtonTex.Height),
                                        Color.Green);
                            }
                            else if (continueDisplay == "Or press A to continue")
                            {
                                spriteBatch.Draw(faceButtonTex,
                                    new Rectangle((int)(RendererSettings.HorizontalResolution /
                                        2 - globalFont.MeasureString(continueDisplay).X / 2f + 84),
                                        542 + movement, faceButtonTex.Width, faceButtonTex.Height),
                                        Color.Green);
                            }

                            if (replayTokens > 0)
                            {
                                spriteBatch.Draw(faceButtonTex,
                                    new Rectangle((int)(RendererSettings.HorizontalResolution /
                                        2 - globalFont.MeasureString(tokenDisplay).X / 2f + 310),
                                        522 + movement, faceButtonTex.Width, faceButtonTex.Height),
                                        Color.Orange);
                            }
                        }

                        spriteBatch.DrawString(globalFont, tokenDisplay,
                            new Vector2(RendererSettings.HorizontalResolution /
                                2 - globalFont.MeasureString(tokenDisplay).X / 2f,
                                520 + movement),
                                Color.White);

                        spriteBatch.DrawString(globalFont, continueDisplay,
                            new Vector2(RendererSettings.HorizontalResolution /
                                2 - globalFont.MeasureString(continueDisplay).X / 2f,
                                540 + movement),
                                Color.White);
                    }
                }

                spriteBatch.End();
            }

            if (paused == true)
            {
                graphicsDevice.Viewport = entireScreen;
                spriteBatch.Begin();
                pauseMenu.Draw(spriteBatch, globalFont);
                spriteBatch.End();
            }

            // The box is the message width plus 8 wide and 120 high, centred on the screen. The
            // border texture fills it, and the background is drawn 4 pixels smaller and inset 2 on
            // each side, which leaves a 2-pixel border.
            if (controllerDisconnect == true)
            {
                spriteBatch.Begin();

                string localMessage = "Re-connect the controller, or press Enter to switch to Keyboard controls.";
                Rectangle localRect = new Rectangle(0, 0, (int)globalFont.MeasureString(localMessage).X + 8, 120);
                localRect = new Rectangle((RendererSettings.HorizontalResolution / 2) - (localRect.Width / 2),
                    (RendererSettings.VerticalResolution / 2) - (localRect.Height / 2), localRect.Width, localRect.Height);
                int localBorderSize = 4;

                spriteBatch.Draw(disconnectBorderColor, localRect, Color.White);
                spriteBatch.Draw(disconnectBGColor, new Rectangle((RendererSettings.HorizontalResolution / 2) - ((localRect.Width / 2) - localBorderSize / 2),
                        (RendererSettings.VerticalResolution / 2) - ((localRect.Height / 2) - localBorderSize / 2),
                        localRect.Width - localBorderSize, localRect.Height - localBorderSize), Color.White);

                if (controllerDisconnectedPlayer == PlayerIdentifier.PLAYER1)
                {
                    spriteBatch.DrawString(globalFont, "Player One - Controller Disconnected",
                        new Vector2(localRect.X + 12,
                            localRect.Y + 12), Color.White);
                }
                else if (controllerDisconnectedPlayer == PlayerIdentifier.PLAYER2)
                {
                    spriteBatch.DrawString(globalFont, "Player Two - Controller Disconnected",
                        new Vector2(localRect.X + 12,
                            localRect.Y + 12), Color.White);
                }

                // The instruction line is centred horizontally at the box's vertical centre, below
                // the title drawn 12 pixels in from the box's corner.
                spriteBatch.DrawString(globalFont, localMessage,
                    new Vector2(RendererSettings.HorizontalResolution / 2 - (globalFont.MeasureString(localMessage).X / 2),
                    localRect.Center.Y), Color.White);

                spriteBatch.End();
            }

            base.Draw(gameTime);
        }

        /// <summary>
        /// Applies the queued changes once the entity list is no longer being walked: removals
        /// first, then the new fragments, then both queues are emptied.
        /// </summary>
        private void CleanupEntityList()
        {
            foreach (Entity entity in cleanupList)
            {
                levelData.EntityList.Remove(entity);
            }

            foreach (Entity entity in additionList)
            {
                levelData.EntityList.Add(entity);
            }

            cleanupList.Clear();
            additionList.Clear();
        }
        
        /// <summary>
        /// Releases all three content managers, including the common assets kept across levels.
        /// </summary>
        protected override void UnloadContent()
        {
            base.UnloadContent();
            commonContent.Unload();
            levelContent.Unload();
            soundContent.Unload();
        }

        /// <summary>
        /// Level callback for a destroyed entity. It adds any positive points to the score, queues
        /// the entity for removal, counts player-one meteor kills, grants energy in unchained mode
        /// and, in local games, spawns fragments. Because it can run during the entity walk, it
        /// only queues list changes.
        /// </summary>
        private void EntityDestroy(object thisEntity, int pointValue, bool isAttackerP1)
        {
            if (pointValue > 0)
            {
                GameSettings.AddScore((ulong)pointValue, this);
            }

            Entity entity = (Entity)thisEntity;
            cleanupList.Add(entity);

            if (thisEntity is Meteor)
            {
                // Kills by player one count toward the statistics except in GAME_AUTO; the
                // achievement and unlock checks still run in that mode.
                if (isAttackerP1 == true)
                {
                    if (GameSettings.Mode != GameMode.GAME_AUTO)
                    {
                        GameStatistics.MeteorsDestroyed++;
                    }

                    if (GameStatistics.MeteorsDestroyed >= 100)
                    {
                        SaveFile.SetAchievement((int)Achievements.DAMN);
                    }

                    if (GameStatistics.MeteorsDestroyed >= 2500)
                    {
                        SaveFile.SetUnlock((int)Unlockable.UNLOCKABLE_FREEPLAY);
                    }

                    // In unchained mode, whichever player destroyed the meteor gains 10 energy.
                    if (GameSettings.Mode == GameMode.GAME_UNCHAINED)
                    {
                        playerOne.AddBoost(10);
                    }
                }
                else
                {
                    if (GameSettings.Mode == GameMode.GAME_UNCHAINED)
                    {
                        playerTwo.AddBoost(10);
                    }
                }
            }

            // Fragments spawn only in local games: three small ones for a medium meteor and three
            // large ones for a large meteor, all at its position.
            if (!GameSettings.isNetworkGame)
            {
                //This should probably be handled elsewhere.
                if (thisEntity is MediumMeteor)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        MeteorFragment fragment = new MeteorFragment(entity.Position,
                            levelContent, soundContent, currentTime);
                        additionList.Add(fragment);
                    }

                }

                if (thisEntity is LargeMeteor)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        MeteorFragmentLarge fragment = new MeteorFragmentLarge(entity.Position,
                            levelContent, soundContent, currentTime);
                        additionList.Add(fragment);
                    }
                }
            }
        }

        /// <summary>
        /// Host-only callback that records an entity's removal or state change for SendNetData; on
        /// the guest it returns at once. Each record holds the entity's ID and its current
        /// position.
        /// </summary>
        private void EntityBroadcastChange(object thisEntity, EntityBroadcastType entityBroadcastType)
        {
            if (GameSettings.isHost == false)
            {
                return;
            }

            Entity entity = (Entity)thisEntity;

            switch (entityBroadcastType)
            {
                case EntityBroadcastType.Remove:
                    {
                        EntityInfo info = new EntityInfo(entity.UniqueID, entity.Position.X,
                            entity.Position.Y, EntityExistentialChange.DESTROY);

                        netUpdateList.Add(info);
                        break;
                    }
                case EntityBroadcastType.StateChange:
                    {
                        EntityInfo info = new EntityInfo(entity.UniqueID, entity.Position.X,
                            entity.Position.Y, EntityExistentialChange.NONE);

                        netUpdateList.Add(info);
                        break;
                    }
            }
        }

        private void BlackHoleTriggered(object thisEntity, EventArgs e)
        {
            // The equality test grants the achievement once per level, on the sixth trigger.
            blackHoleCounter++;

            if (blackHoleCounter == 6)
            {
                SaveFile.SetAchievement((int)Achievements.BLACK_HOLE);
            }
        }

        #region MenuEvents

        /// <summary>
        /// Index 0 is Resume and 1 is Exit, matching the order of the AddItem calls in the
        /// constructor. Resume unpauses and resumes both tracks where Update paused them. Exit
        /// leaves without the score screen.
        /// </summary>
        private void pauseMenu_MenuSelect(object sender, EventArgs e)
        {
            VerticalCenteredMenu menu = (VerticalCenteredMenu)sender;

            switch (menu.SelectedIndex)
            {
                case 0:
                    paused = false;
                    musicTrackInstance.Resume();
                    boostTrackInstance.Resume();
                    break;
                case 1:
                    Exit(this, false);
                    break;
            }
        }

        #endregion
    }
}
