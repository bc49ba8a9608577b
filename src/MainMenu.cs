/*
 * Runs the title screen as a drawable game component: it loads its own content, animates a
 * background scene, scrolls queued announcements along the bottom, and lets one keyboard or the
 * first controller move through a main menu and two submenus. The constructor builds everything,
 * including the three item lists and the fixed row positions, and takes the first announcement
 * from the shared queue. Initialize starts the music and shows the main list. Update moves the
 * scene, scrolls the message and reads input; choosing an item either swaps the active list or
 * sets GameSettings and raises one of the public events. Draw paints the scene first and the menu
 * frame and rows over it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace MeteorMadness
{
    /// <summary>
    /// Only one list of items is active at a time: menuItems points at the main, single-player or
    /// multiplayer list, and mode records which one so Escape or B knows where to return.
    /// </summary>
    public class MainMenu : DrawableGameComponent
    {
        /// <summary>
        /// TITLE is the enum's default and the starting mode; Escape or B does nothing in it.
        /// </summary>
        private enum MenuMode
        {
            TITLE,
            SINGLE,
            MULTI
        }

        #region Event Handlers

        /// <summary>
        /// Each event below stores its handlers in a private delegate field through explicit add
        /// and remove accessors. SelectItem invokes that field directly, so the field is null until
        /// someone subscribes.
        /// </summary>
        public delegate void MainMenuAracdeEvent(object sender, EventArgs e);
        private MainMenuAracdeEvent m_AracdeEvent;
        /// <summary>
        /// Raised by the Arcade, Hard and Unchained items; each sets a different GameSettings.Mode
        /// first, and Skill to 1, 4 or 1.
        /// </summary>
        public event MainMenuAracdeEvent SelectArcade
        {
            add { m_AracdeEvent += value; }
            remove { m_AracdeEvent -= value; }
        }

        public delegate void MainMenuPracticeEvent(object sender, EventArgs e);
        private MainMenuPracticeEvent m_PracticeEvent;
        /// <summary>
        /// Raised by both Practice and Autoplay; only GameSettings.Mode tells the handler which of
        /// the two was chosen.
        /// </summary>
        public event MainMenuPracticeEvent SelectPractice
        {
            add { m_PracticeEvent += value; }
            remove { m_PracticeEvent -= value; }
        }

        public delegate void MainMenuLocalMultiPlayerEvent(object sender, EventArgs e);
        private MainMenuLocalMultiPlayerEvent m_LocalMultiPlayerEvent;
        /// <summary>
        /// Raised by Split Screen after GameSettings.Mode is set to GAME_MULTI.
        /// </summary>
        public event MainMenuLocalMultiPlayerEvent SelectLocalMultiPlayer
        {
            add { m_LocalMultiPlayerEvent += value; }
            remove { m_LocalMultiPlayerEvent -= value; }
        }

        public delegate void MainMenuLobbyEvent(object sender, EventArgs e);
        private MainMenuLobbyEvent m_LobbyEvent;
        /// <summary>
        /// Raised by Netplay, which leaves GameSettings untouched.
        /// </summary>
        public event MainMenuLobbyEvent SelectNetplayLobby
        {
            add { m_LobbyEvent += value; }
            remove { m_LobbyEvent -= value; }
        }

        public delegate void MainMenuAchievementsEvent(object sender, EventArgs e);
        private MainMenuAchievementsEvent m_AchievementsEvent;
        public event MainMenuAchievementsEvent SelectAchievements
        {
            add { m_AchievementsEvent += value; }
            remove { m_AchievementsEvent -= value; }
        }

        public delegate void MainMenuOptionsEvent(object sender, EventArgs e);
        private MainMenuOptionsEvent m_OptionsEvent;
        public event MainMenuOptionsEvent SelectOptions
        {
            add { m_OptionsEvent += value; }
            remove { m_OptionsEvent -= value; }
        }

        public delegate void MainMenuHighScoreEvent(object sender, EventArgs e);
        private MainMenuHighScoreEvent m_HighScoreEvent;
        public event MainMenuHighScoreEvent SelectHighScore
        {
            add { m_HighScoreEvent += value; }
            remove { m_HighScoreEvent -= value; }
        }

        public delegate void MainMenuCreditsEvent(object sender, EventArgs e);
        private MainMenuCreditsEvent m_CreditsEvent;
        public event MainMenuCreditsEvent SelectCredits
        {
            add { m_CreditsEvent += value; }
            remove { m_CreditsEvent -= value; }
        }

        public delegate void MainMenuExitEvent(object sender, EventArgs e);
        private MainMenuExitEvent m_ExitEvent;
        /// <summary>
        /// Raised by Quit, after MediaPlayer.Stop has already been called.
        /// </summary>
        public event MainMenuExitEvent SelectExit
        {
            add { m_ExitEvent += value; }
            remove { m_ExitEvent -= value; }
        }

        #endregion
        /// <summary>
        /// Both generators are handed to the comet and to every meteor, so all of them draw from
        /// the same two sequences.
        /// </summary>
        private System.Random speedGenerator = new System.Random();
        private System.Random locationPicker = new System.Random();

        /// <summary>
        /// Y position of the scrolling announcement text; its grey bar is drawn from 3 pixels above
        /// it (561) and is 26 pixels tall.
        /// </summary>
        private const float messageHeight = 564.0f;

        /// <summary>
        /// Passed to every meteor on each update; nothing in this class adds to it.
        /// </summary>
        List<Entity> entityList = new List<Entity>();
        List<TitleScreenMeteor> titleScreenMeteors = new List<TitleScreenMeteor>();

        /// <summary>
        /// Starts at X 800 for each new message and is moved left in Update.
        /// </summary>
        private Vector2 messageLocation = new Vector2();

        GraphicsDevice graphics;
        SpriteBatch spriteBatch;
        ContentManager contentManager;

        Controller player1Controller = new Controller(1);
        KeyWrapper keyController = new KeyWrapper();

        Starfield starfield;
        TitleScreenPlayer titlePlayer;
        TitleScreenComet titleComet;

        bool processMessages = false;
        string currentMessage;
        /// <summary>
        /// Measured once per message, so Update can tell when the text's right edge has left the
        /// screen.
        /// </summary>
        float messageWidth;
        Texture2D messageBarColor;

        Texture2D logoTex;
        Rectangle logoClip;

        SpriteFont menuFont;
        Texture2D menuBox0Tex;
        Texture2D menuBox1Tex;

        Texture2D menuBarColorTex;
        Texture2D menuBar0TipTex;
        Texture2D menuBar0TipSelectedTex;
        Texture2D menuBar1TipTex;
        Texture2D menuBar1TipSelectedTex;
        Texture2D menuBar2TipTex;
        Texture2D menuBar2TipSelectedTex;
        Texture2D menuBarNormalTipTex;
        Texture2D menuBarNormalTipSelectedTex;

        Texture2D fuzzBorderTex;
        Texture2D fuzzBorderVerticalTex;

        Song menuSong;

        SoundEffect cursorSound;

        /// <summary>
        /// Active list; null until Initialize runs, and Update and Draw index it without checks.
        /// </summary>
        List<MenuItem> menuItems;
        List<MenuItem> mainMenuItems;
        List<MenuItem> singlePlayerItems;
        List<MenuItem> multiPlayerItems;

        /// <summary>
        /// Seven fixed Y positions, one per row index. Draw indexes these by row, so a list with
        /// more than seven items would run past them.
        /// </summary>
        List<int> menuTextVerticalLocations;
        List<int> menuBarVerticalLocations;
        /// <summary>
        /// Index into the active list, not into a particular list, so it can carry over when
        /// menuItems is swapped.
        /// </summary>
        int selectedItem;

        /// <summary>
        /// Countdowns for held-direction auto-repeat. Zero means the next held frame moves at once.
        /// </summary>
        TimeSpan selectNextTimer = new TimeSpan();
        TimeSpan selectPreviousTimer = new TimeSpan();

        MenuMode mode;

        string copyrightString = "Copyright 2013 © Zensabex Renrozo Software";

        /// <summary>
        /// Load order matters here: menuFont must be loaded before the PumpMessageQueue call at the
        /// end, because it measures the message text.
        /// </summary>
        public MainMenu(Game parentGame, ContentManager parentContentManager) : base(parentGame)
        {
            //load up title screen soundtrack
            menuSong = parentContentManager.Load<Song>("snd/bgm/title");

            // The menu's own content manager, released in Dispose. The song above comes from the
            // parent's manager instead, so it outlives this menu.
            contentManager = new ContentManager(parentGame.Services, "Content");

            //load up textures
            logoTex = contentManager.Load<Texture2D>("gfx/logo");
            menuFont = contentManager.Load<SpriteFont>("GeneralFont");

            graphics = Game.GraphicsDevice;
            spriteBatch = new SpriteBatch(graphics);

            // Centres the logo on an 800-pixel width; for example, a 600-pixel-wide logo gets X =
            // 400 - 300 = 100.
            logoClip = new Rectangle(0, 0, logoTex.Width, logoTex.Height);
            logoClip.X = (800 / 2) - (logoClip.Width / 2);
            logoClip.Y = 0;

            cursorSound = contentManager.Load<SoundEffect>("snd/cursor");

            #region Set up Menu Textures

            // The strings given here are the keys SelectItem switches on, so renaming one means
            // changing its case label too.
            mainMenuItems = new List<MenuItem>
            {
                new MenuItem("Single",      contentManager.Load<Texture2D>("gfx/ui/title/singleText")),
                new MenuItem("2 Player Vs.",contentManager.Load<Texture2D>("gfx/ui/title/versusText")),
                new MenuItem("Achievements",contentManager.Load<Texture2D>("gfx/ui/title/achievementsText")),
                new MenuItem("Options",     contentManager.Load<Texture2D>("gfx/ui/title/optionsText")),
                new MenuItem("High Scores", contentManager.Load<Texture2D>("gfx/ui/title/highScoreText")),
                new MenuItem("Credits",     contentManager.Load<Texture2D>("gfx/ui/title/creditsText")),
                new MenuItem("Quit",        contentManager.Load<Texture2D>("gfx/ui/title/quitText"))
            };

            // Unlock flags are read only here, so anything unlocked after this menu is built shows
            // up only in a newly constructed MainMenu. With all three unlocked the list holds five
            // items.
            singlePlayerItems = new List<MenuItem>
            {
                new MenuItem("Arcade",    contentManager.Load<Texture2D>("gfx/ui/title/arcadeText")),
                new MenuItem("Practice",  contentManager.Load<Texture2D>("gfx/ui/title/practiceText"))
            };

            if (SaveFile.AutoModeUnlocked)
            {
                singlePlayerItems.Add(new MenuItem("Autoplay", contentManager.Load<Texture2D>("gfx/ui/title/autoplayText")));
            }
            if(SaveFile.HardModeUnlocked)
            {
                singlePlayerItems.Add(new MenuItem("Hard", contentManager.Load<Texture2D>("gfx/ui/title/hardmodeText")));
            }
            if (SaveFile.UnchainedModeUnlocked)
            {
                singlePlayerItems.Add(new MenuItem("Unchained", contentManager.Load<Texture2D>("gfx/ui/title/unchainedText")));
            }

            multiPlayerItems = new List<MenuItem>
            {
                new MenuItem("Split Screen",  contentManager.Load<Texture2D>("gfx/ui/title/splitscreenText")),
                new MenuItem("Netplay",       contentManager.Load<Texture2D>("gfx/ui/title/netplayText"))
            };

            // Text rows sit a few pixels below their bars; for row 0 the text is at 262 - 17 = 245
            // and the bar at 262 - 20 = 242.
            menuTextVerticalLocations = new List<int>
            {
                (131 * 2) - 17,
                (144 * 2) + 1,
                (166 * 2) + 3,
                (189 * 2) + 1,
                (211 * 2) + 1,
                (233 * 2) - 1,
                (255 * 2) - 1
            };

            menuBarVerticalLocations = new List<int>
            {
                (131 * 2) - 20,
                (143 * 2) - 1,
                (165 * 2),
                (188 * 2) - 1,
                (210 * 2) - 2,
                (232 * 2) - 3,
                (254 * 2) - 4
            };

            menuBox0Tex = contentManager.Load<Texture2D>("gfx/ui/title/menubox0");
            menuBox1Tex = contentManager.Load<Texture2D>("gfx/ui/title/menubox1");


            // A flat black texture, stretched in Draw for the frame and the row bars; it is
            // created here rather than loaded, so Dispose releases it explicitly.
            menuBarColorTex = ColorTexture.Create(graphics, new Color(0, 0, 0));
            menuBar0TipTex = contentManager.Load<Texture2D>("gfx/ui/title/bar0Normal");
            menuBar0TipSelectedTex = contentManager.Load<Texture2D>("gfx/ui/title/bar0Selected");

            menuBar1TipTex = contentManager.Load<Texture2D>("gfx/ui/title/bar1Normal");
            menuBar1TipSelectedTex = contentManager.Load<Texture2D>("gfx/ui/title/bar1Selected");

            menuBar2TipTex = contentManager.Load<Texture2D>("gfx/ui/title/bar2Normal");
            menuBar2TipSelectedTex = contentManager.Load<Texture2D>("gfx/ui/title/bar2Selected");

            menuBarNormalTipTex = contentManager.Load<Texture2D>("gfx/ui/title/barTipNormal");
            menuBarNormalTipSelectedTex = contentManager.Load<Texture2D>("gfx/ui/title/barTipSelected");

            fuzzBorderTex = contentManager.Load<Texture2D>("gfx/ui/title/fuzzborder");
            fuzzBorderVerticalTex = contentManager.Load<Texture2D>("gfx/ui/title/fuzzborderVertical");

            #endregion

            // The scene objects share this content manager, so disposing it unloads their content
            // as well.
            starfield = new Starfield(contentManager);
            titlePlayer = new TitleScreenPlayer(new Vector2(597, 502), contentManager);
            titleComet = new TitleScreenComet(new Vector2(700, -800), contentManager, speedGenerator, locationPicker);

            titleScreenMeteors = new List<TitleScreenMeteor>
            {
                new TitleScreenMeteor(new Vector2(508, 538), contentManager, speedGenerator, locationPicker),
                new TitleScreenMeteor(new Vector2(443, 437), contentManager, speedGenerator, locationPicker),
                new TitleScreenMeteor(new Vector2(647, 185), contentManager, speedGenerator, locationPicker),
                new TitleScreenMeteor(new Vector2(717, 291), contentManager, speedGenerator, locationPicker),
                new TitleScreenMeteor(new Vector2(533, 67),  contentManager, speedGenerator, locationPicker)
            };
            
            // Takes the first queued announcement, if any, so it is already scrolling on the first
            // frame.
            PumpMessageQueue();
        }

        /// <summary>
        /// Runs after construction and before the first Update or Draw, which both depend on
        /// menuItems being set here.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            
            //load up menu music
            if (MediaPlayer.State != MediaState.Playing)
            {
                MediaPlayer.Play(menuSong);
                MediaPlayer.IsRepeating = true;
            }

            // Only the list is reset here; selectedItem and mode keep their current values.
            menuItems = mainMenuItems;

            // Uses GraphicsDevice, so this has to come after base.Initialize; it is disposed
            // together with the other generated texture.
            messageBarColor = ColorTexture.Create(GraphicsDevice, Color.SlateGray);
        }

        protected override void Dispose(bool disposing)
        {
            // The menu's own sprite batch, generated textures and content manager are released on
            // every Dispose call, whatever the value of disposing; disposing the content manager
            // unloads it too.
            base.Dispose(disposing);
            spriteBatch.Dispose();
            menuBarColorTex.Dispose();
            messageBarColor.Dispose();
            // menuSong was loaded through the parent's content manager, so disposing this one does
            // not unload it.
            contentManager.Dispose();
        }

        /// <summary>
        /// Pump MOTD queue so that announcements march across the bottom of the screen
        /// </summary>
        private void PumpMessageQueue()
        {
            // MessageIndeces is shared, static state: each index is removed once it is shown, so
            // every queued message appears once across all MainMenu instances.
            if (Messages.MessageIndeces.Count > 0)
            {
                //load next message
                processMessages = true;
                // The queue holds positions in Messages.MessageList, not the text itself.
                currentMessage = Messages.MessageList[Messages.MessageIndeces[0]];
                // Starts just past the right edge of the 800-pixel layout.
                messageLocation = new Vector2(800, messageHeight);
                messageWidth = menuFont.MeasureString(currentMessage).X;

                Messages.MessageIndeces.RemoveAt(0);
            }
            else
            {
                processMessages = false;
            }
        }

        /// <summary>
        /// Navigate the menu up by one position, including wrapping around to the bottom
        /// </summary>
        private void SelectPreviousItem()
        {
            // With seven items, moving up from 0 lands on 6.
            if (selectedItem == 0)
            {
                selectedItem = (menuItems.Count - 1);
            }
            else
            {
                selectedItem--;
            }

            // Played fire-and-forget, so quick repeated moves overlap instead of cutting each
            // other off, and the framework reuses its instances.
            cursorSound.Play();
        }

        /// <summary>
        /// Navigate the menu down by one position, including wrapping around to the top
        /// </summary>
        private void SelectNextItem()
        {
            // Compared against the active list's count, so wrapping follows whichever list is
            // shown.
            if (selectedItem == (menuItems.Count - 1))
            {
                selectedItem = 0;
            }
            else
            {
                selectedItem++;
            }

            cursorSound.Play();
        }

        /// <summary>
        /// Select whichever menu item matches the name that was passed in 
        /// </summary>
        /// <param name="itemName">menu item to set the focus to</param>
        public void SetSelection(string itemName)
        {
            // The name must exactly match a MenuItem.Name in the active list (ordinal,
            // case-sensitive); with no match FindIndex returns -1.
            selectedItem = menuItems.FindIndex(item => item.Name == itemName);
        }

        /// <summary>
        /// Execute whatever function the selected menu item has bound to it
        /// </summary>
        private void SelectItem()
        {
            // Each delegate is invoked without a null check, so every event a reachable item
            // raises must have a subscriber before that item is chosen.
            switch (menuItems[selectedItem].Name)
            {
                case "Arcade":
                    GameSettings.Mode = GameMode.GAME_ARCADE;
                    GameSettings.Skill = 1;
                    m_AracdeEvent(this, null);
                    break;
                case "Practice":
                    GameSettings.Mode = GameMode.GAME_PRACTICE;
                    m_PracticeEvent(this, null);
                    break;
                case "Autoplay":
                    GameSettings.Mode = GameMode.GAME_AUTO;
                    m_PracticeEvent(this, null);
                    break;
                case "Hard":
                    GameSettings.Mode = GameMode.GAME_HARD;
                    GameSettings.Skill = 4;
                    m_AracdeEvent(this, null);
                    break;
                case "Unchained":
                    GameSettings.Mode = GameMode.GAME_UNCHAINED;
                    GameSettings.Skill = 1;
                    m_AracdeEvent(this, null);
                    break;
                case "Split Screen":
                    GameSettings.Mode = GameMode.GAME_MULTI;
                    m_LocalMultiPlayerEvent(this, null);
                    break;
                case "Netplay":
                    m_LobbyEvent(this, null);
                    break;
                // Single is index 0 of the main list, so selectedItem is already 0 and the cursor
                // lands on Arcade without a reset.
                case "Single":
                    mode = MenuMode.SINGLE;
                    menuItems = singlePlayerItems;
                    break;
                // 2 Player Vs. is index 1, which would point at Netplay in the new list, so the
                // cursor is moved back to 0 explicitly.
                case "2 Player Vs.":
                    mode = MenuMode.MULTI;
                    menuItems = multiPlayerItems;

                    selectedItem = 0;
                    break;
                case "Achievements":
                    m_AchievementsEvent(this, null);
                    break;
                case "Options":
                    m_OptionsEvent(this, null);
                    break;
                case "High Scores":
                    m_HighScoreEvent(this, null);
                    break;
                case "Credits":
                    m_CreditsEvent(this, null);
                    break;
                case "Quit":
                    MediaPlayer.Stop();
                    m_ExitEvent(this, null);
                    break;
            }
        }

        /// <summary>
        /// Allow the title screen moving entities to update, the quit flag to be read, and the menu to be navigated
        /// </summary>
        /// <param name="gameTime">Standard XNA gametime</param>
        public override void Update(GameTime gameTime)
        {
            // Input wrappers are polled before they are read below, so held and released states
            // compare this frame with the last.
            base.Update(gameTime);

            keyController.Update();
            player1Controller.Update();

            starfield.Update();
            titlePlayer.Update(gameTime);
            titleComet.Update(gameTime);

            // Scene objects move once per Update call regardless of the menu state.
            foreach(TitleScreenMeteor meteor in titleScreenMeteors)
            {
                meteor.Update(gameTime, entityList);
            }

            //move "message of the day" across the bottom of teh screen
            if (processMessages)
            {
                // Moves a fixed 1.5 pixels per update, not scaled by elapsed time. A 300-pixel
                // message needs about (800 + 300) / 1.5 ≈ 734 updates to clear the screen before
                // the next is taken.
                if (messageLocation.X + messageWidth > 0)
                {
                    messageLocation = new Vector2(messageLocation.X - 1.5f, messageLocation.Y);
                }
                else
                {
                    PumpMessageQueue();
                }
            }

            //navigate menu items
            if (keyController.KeyHeld(Microsoft.Xna.Framework.Input.Keys.Up) || player1Controller.DUpHeld() || player1Controller.LStickUpHeld())
            {
                // Auto-repeat: the first held frame moves at once and loads 120 ms, later frames
                // count it down, and it moves again once the timer is no longer positive. At 16.67
                // ms per frame the timer falls 120, 103.3, … 3.3, then -13.3, so a held key moves
                // every 9 frames, about 150 ms.
                if (selectPreviousTimer > new TimeSpan(0, 0, 0, 0, 0))
                {
                    selectPreviousTimer = selectPreviousTimer.Subtract(gameTime.ElapsedGameTime);
                }
                else
                {
                    selectPreviousTimer = new TimeSpan(0, 0, 0, 0, 120);
                    SelectPreviousItem();
                }
            }
            else
            {
                // Letting go zeroes the timer, so the next press moves immediately. Up and Down
                // keep separate timers, so holding both moves both ways.
                selectPreviousTimer = new TimeSpan();
            }

            if (keyController.KeyHeld(Microsoft.Xna.Framework.Input.Keys.Down) || player1Controller.DDownHeld() || player1Controller.LStickDownHeld())
            {
                if (selectNextTimer > new TimeSpan(0, 0, 0, 0, 0))
                {
                    selectNextTimer = selectNextTimer.Subtract(gameTime.ElapsedGameTime);
                }
                else
                {
                    selectNextTimer = new TimeSpan(0, 0, 0, 0, 120);
                    SelectNextItem();
                }
            }
            else
            {
                selectNextTimer = new TimeSpan();
            }

            // Acts on release rather than on press, so holding Enter or A does not fire repeatedly
            // and a press that opens a submenu is not repeated in it.
            if (keyController.KeyReleased(Microsoft.Xna.Framework.Input.Keys.Enter) || player1Controller.AButtonReleased())
            {
                SelectItem();
            }

            // Also acts on release. Leaving the single-player list keeps selectedItem as it was,
            // so the cursor lands on the main item at the same index.
            if (keyController.KeyReleased(Microsoft.Xna.Framework.Input.Keys.Escape) || player1Controller.BButtonReleased())
            {
                if (mode == MenuMode.SINGLE)
                {
                    mode = MenuMode.TITLE;
                    menuItems = mainMenuItems;
                }
                else if(mode == MenuMode.MULTI)
                {
                    mode = MenuMode.TITLE;
                    menuItems = mainMenuItems;

                    // Puts the cursor back on the item that opened the multiplayer list, which is
                    // index 1.
                    SetSelection("2 Player Vs.");
                }
            }
        }

        /// <summary>
        /// Draws the menu and a selection of UI elements in the background that are supposed to contain the logo of a game c.e. 2012
        /// </summary>
        /// <param name="gameTime">standard XNA gametime</param>
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            // Deferred sorting draws in call order, so each later Draw in this method paints over
            // the earlier ones.
            spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null, RendererSettings.ViewMatrix);
            spriteBatch.GraphicsDevice.Clear(new Color(25, 25, 25));

            // The animated scene goes down first; the black rectangles after it cover everything
            // except a window from x 71 to 759 and y 221 to 548.
            starfield.Draw(spriteBatch, RenderLayer.LAYER_BG);
            starfield.Draw(spriteBatch, RenderLayer.LAYER_MID);
            titleComet.Draw(spriteBatch);
            foreach (TitleScreenMeteor meteor in titleScreenMeteors)
            {
                meteor.Draw(spriteBatch, new Vector2(0, 0), RendererSettings.ViewMatrix);
            }
            titlePlayer.Draw(spriteBatch);

            //draw backing
            spriteBatch.Draw(menuBarColorTex, new Rectangle(0, 0, 800, 221), Color.White);
            spriteBatch.Draw(menuBarColorTex, new Rectangle(0, 221, 71, 328), Color.White);
            spriteBatch.Draw(menuBarColorTex, new Rectangle(759, 221, 90, 328), Color.White);
            spriteBatch.Draw(menuBarColorTex, new Rectangle(0, 548, 800, 90), Color.White);

            //draw logo
            spriteBatch.Draw(logoTex, logoClip, Color.White);

            //draw fuzzy borders
            spriteBatch.Draw(fuzzBorderTex, new Rectangle(507, 221, 253, 25), Color.White);
            // The same border texture, flipped, forms the soft lower edge that ends at y 548.
            spriteBatch.Draw(fuzzBorderTex, new Rectangle(418, 523, 342, 25), null, Color.White, 0.0f, new Vector2(0, 0), SpriteEffects.FlipVertically, 0.0f);
            spriteBatch.Draw(fuzzBorderVerticalTex, new Rectangle(734, 221, 25, 328), Color.White);

            //draw boxes behind menu
            spriteBatch.Draw(menuBox0Tex, new Rectangle(71, 221, menuBox0Tex.Width, menuBox0Tex.Height), Color.White);
            // The two boxes start at the window's top-left corner and at x 421.
            spriteBatch.Draw(menuBox1Tex, new Rectangle(421, 221, menuBox1Tex.Width, menuBox1Tex.Height), Color.White);

            // White for the selected row and dark grey for the others; it tints only the item's
            // text texture.
            Color menuColor;

            //draw bars for menu items
            for (int i = 0; i < menuItems.Count(); i++)
            {
                // Black bar 218 by 23 pixels starting at x 98, at the row's bar Y.
                spriteBatch.Draw(menuBarColorTex, new Rectangle((49 * 2), menuBarVerticalLocations[i], (109 * 2), (11 * 2) + 1), Color.White);
                // Rows 0 to 2 have their own tip textures at x 316; any later row uses the shared
                // tip at x 270, stretched to the row-1 tip's width and the row-0 tip's height.
                if (selectedItem == i)
                {
                    menuColor = Color.White;
                    switch (i)
                    {
                        case 0:
                            spriteBatch.Draw(menuBar0TipSelectedTex, new Rectangle((158 * 2), menuBarVerticalLocations[i], menuBar0TipSelectedTex.Width, menuBar0TipSelectedTex.Height), Color.White);
                            break;
                        case 1:
                            spriteBatch.Draw(menuBar1TipSelectedTex, new Rectangle((158 * 2), menuBarVerticalLocations[i], menuBar1TipSelectedTex.Width, menuBar1TipSelectedTex.Height), Color.White);
                            break;
                        case 2:
                            spriteBatch.Draw(menuBar2TipSelectedTex, new Rectangle((158 * 2), menuBarVerticalLocations[i], menuBar2TipSelectedTex.Width, menuBar2TipSelectedTex.Height), Color.White);
                            break;
                        default:
                            spriteBatch.Draw(menuBarNormalTipSelectedTex, new Rectangle((180 * 2) - 90, menuBarVerticalLocations[i], menuBar1TipSelectedTex.Width, menuBar0TipSelectedTex.Height), Color.White);
                            break;
                    }
                }
                else
                {
                    // Unselected rows use the normal tip textures with the same placement rules as
                    // above.
                    menuColor = Color.DarkGray;
                    switch (i)
                    {
                        case 0:
                            spriteBatch.Draw(menuBar0TipTex, new Rectangle((158 * 2), menuBarVerticalLocations[i], menuBar0TipTex.Width, menuBar0TipTex.Height), Color.White);
                            break;
                        case 1:
                            spriteBatch.Draw(menuBar1TipTex, new Rectangle((158 * 2), menuBarVerticalLocations[i], menuBar1TipTex.Width, menuBar1TipTex.Height), Color.White);
                            break;
                        case 2:
                            spriteBatch.Draw(menuBar2TipTex, new Rectangle((158 * 2), menuBarVerticalLocations[i], menuBar2TipTex.Width, menuBar2TipTex.Height), Color.White);
                            break;
                        default:
                            spriteBatch.Draw(menuBarNormalTipTex, new Rectangle((180 * 2) - 90, menuBarVerticalLocations[i], menuBar1TipTex.Width, menuBar0TipTex.Height), Color.White);
                            break;
                    }
                }

                //menu key sprites
                spriteBatch.Draw(menuItems[i].Texture, new Rectangle((49 * 2) + 8, menuTextVerticalLocations[i], menuItems[i].Texture.Width, menuItems[i].Texture.Height), menuColor);
            }

            if (!processMessages)
            {
                // Right-aligned with a 16-pixel margin: X = 800 - width - 16, at Y 570.
                spriteBatch.DrawString(menuFont, copyrightString, new Vector2(800.0f - menuFont.MeasureString(copyrightString).X - (8 * 2), 285.0f * 2), Color.White);
            }

            if (processMessages)
            {
                //Draw MOTD text
                spriteBatch.Draw(messageBarColor, new Rectangle(0, (int)messageHeight - 3, 800, 13 * 2), Color.White);
                // Drawn after the grey bar so the text sits on top of it.
                spriteBatch.DrawString(menuFont, currentMessage, messageLocation, Color.White);
            }

            // Ends the batch begun above; every draw in this method happens between these two
            // calls.
            spriteBatch.End();
        }
    }
}
