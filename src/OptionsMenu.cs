/*
 * Runs the options screen as a drawable game component. The constructor loads every texture and
 * the cursor sound, centres the layout on the background image, and turns the current statistics
 * into text lines once. Each frame, Update reads the keyboard and the player-one controller. In
 * the main list it moves a wrapping nine-row cursor with auto-repeat, steps the selected setting
 * with left and right, and opens a stats panel or a controls diagram on confirm. Changes are
 * written straight into GameSettings, with volumes applied at once, and leaving the list saves
 * settings and raises Exit. Draw renders the list from menuSelection and GameSettings, then
 * whichever overlay is open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace MeteorMadness
{
    /// <summary>
    /// The screen has three modes held in two flags: the list (both false), the stats panel, and
    /// the controls diagram. At most one flag is ever true, because each is set only while both are
    /// false and one confirm selects a single row.
    /// </summary>
    internal class OptionsMenu : DrawableGameComponent
    {
        /// <summary>
        /// These values are not used.
        /// </summary>
        private enum ControlDisplay : int
        {
            DISP_P1 = 0,
            DISP_P2 = 1,
            DISP_NONE = 2
        }

        /// <summary>
        /// Handlers get this menu as sender and null as the EventArgs, and are called only after
        /// GameSettings.SaveSettings has run.
        /// </summary>
        public delegate void OptionsExitEvent(object sender, EventArgs e);
        public event OptionsExitEvent Exit;

        /// <summary>
        /// Rooted at the options UI folder so every asset below loads by a bare name; soundManager
        /// is rooted at Content so the cursor sound loads by its "snd/cursor" path.
        /// </summary>
        private ContentManager contentManager;
        private ContentManager soundManager;
        private SpriteBatch spriteBatch;
        private SpriteFont menuFont;

        private bool showingStats;
        private bool showingControls;
        /// <summary>
        /// Filled once in the constructor, so the panel shows the statistics as they were when this
        /// instance was created, however often it is reopened.
        /// </summary>
        private List<string> statDisplayStrings = new List<string>();
        private TimeSpan currentTimeSpan;

        private Texture2D backgroundTex;
        private Texture2D colorBoxTex;

        private Texture2D gamepadText;
        private Texture2D mouseText;
        private Texture2D keyboardText;

        private Texture2D yesText;
        private Texture2D noText;

        private Texture2D menuBarTex;
        private Texture2D menuBarSelectTex;

        private Texture2D keyboardControlsTex;
        private Texture2D gamepadControlsTex;
        private Texture2D mouseControlsTex;

        private Texture2D statsBGColor;
        private Texture2D statsBorderColor;

        /// <summary>
        /// Top-left corner of the background once it is centred on screen; every hard-coded x and y
        /// in Draw is added to these two. For example, a 1280-pixel-wide screen and an
        /// 800-pixel-wide background give 1280/2 - 800/2 = 240.
        /// </summary>
        private int horizontalOffset;
        private int verticalOffset;
        
        private SoundEffect cursorSound;

        /// <summary>
        /// Player one's controller is the only pad read here, so only it can drive this menu; the
        /// keyboard works alongside it through keyController.
        /// </summary>
        private Controller playerOneController;
        private KeyWrapper keyController;

        /// <summary>
        /// The two location lists below are parallel to this one and indexed by the same row
        /// number, so adding, removing or reordering an item means changing all three; Draw reads
        /// them with the loop index over menuItems.
        /// </summary>
        private List<MenuItem> menuItems;
        private List<int> menuTextVerticalLocations;
        private List<int> menuBarVerticalLocations;

        /// <summary>
        /// Row index from 0 to 8; the switch cases in SelectNextValue, SelectPreviousValue, Update
        /// and Draw use these numbers directly, so they follow the order of menuItems.
        /// </summary>
        private int menuSelection;
        /// <summary>
        /// Countdown until the next automatic cursor step while down is held; zero means the next
        /// held frame steps at once.
        /// </summary>
        private TimeSpan selectNextTimer = new TimeSpan();
        private TimeSpan selectPreviousTimer = new TimeSpan();

        public OptionsMenu(Game game, SpriteBatch inputBatch, GameTime gameTime) : base(game)
        {
            spriteBatch = inputBatch;

            // Assets loaded through these managers stay with this menu's managers rather than the
            // game's shared one.
            contentManager = new ContentManager(Game.Services, "Content/gfx/ui/options");
            soundManager = new ContentManager(Game.Services, "Content");

            backgroundTex = contentManager.Load<Texture2D>("optionsmenu");
            colorBoxTex = contentManager.Load<Texture2D>("colorbar");

            gamepadText = contentManager.Load<Texture2D>("gamepad");
            mouseText = contentManager.Load<Texture2D>("mouse");
            keyboardText = contentManager.Load<Texture2D>("keyboard");

            yesText = contentManager.Load<Texture2D>("yes");
            noText = contentManager.Load<Texture2D>("no");

            menuBarTex = contentManager.Load<Texture2D>("barnormal");
            menuBarSelectTex = contentManager.Load<Texture2D>("barselected");

            keyboardControlsTex = contentManager.Load<Texture2D>("keyboardControls");
            gamepadControlsTex = contentManager.Load<Texture2D>("gamepadControls");
            mouseControlsTex = contentManager.Load<Texture2D>("mouseControls");

            // Solid-colour textures for the stats panel; Draw stretches them over a rectangle, so
            // their size does not matter.
            statsBGColor = ColorTexture.Create(game.GraphicsDevice, new Color(88, 88, 97));
            statsBorderColor = ColorTexture.Create(game.GraphicsDevice, new Color(141, 5, 5));

            menuFont = contentManager.Load<SpriteFont>("OptionsFont");

            playerOneController = new Controller(1);
            keyController = new KeyWrapper();

            // The order here fixes each row's index: 0 and 1 are the input devices, 2 and 3 the
            // colours, 4 mouse lock, 5 and 6 the volumes, 7 tutorials and 8 stats.
            menuItems = new List<MenuItem>()
            {
                new MenuItem("p1input", contentManager.Load<Texture2D>("p1input")),
                new MenuItem("p2input", contentManager.Load<Texture2D>("p2input")),
                new MenuItem("p1color", contentManager.Load<Texture2D>("p1color")),
                new MenuItem("p2color", contentManager.Load<Texture2D>("p2color")),
                new MenuItem("mouselock", contentManager.Load<Texture2D>("mouselock")),
                new MenuItem("musicvolume", contentManager.Load<Texture2D>("musicvolume")),
                new MenuItem("sndvolume", contentManager.Load<Texture2D>("sndvolume")),
                new MenuItem("showtutorials", contentManager.Load<Texture2D>("showtutorials")),
                new MenuItem("showstats", contentManager.Load<Texture2D>("showstats"))
            };

            // Uses the configured resolution rather than the viewport, so the layout is correct
            // only while RendererSettings matches the back buffer.
            horizontalOffset = RendererSettings.HorizontalResolution / 2 - (backgroundTex.Width / 2);
            verticalOffset = RendererSettings.VerticalResolution / 2 - (backgroundTex.Height / 2);

            cursorSound = soundManager.Load<SoundEffect>("snd/cursor");

            // Y position of each row's label, in background-image pixels; nine entries, one per
            // menu item.
            menuTextVerticalLocations = new List<int>()
            {
                117, 160, 204, 247, 290, 333, 376, 419, 463
            };

            // Y position of each row's bar, a few pixels above its label so the label sits inside
            // the bar.
            menuBarVerticalLocations = new List<int>()
            {
                113, 156, 199, 243, 285, 328, 372, 414, 458
            };

            // Adds the running time of this session to the stored total, so Power Time counts the
            // current play up to this moment.
            currentTimeSpan = GameStatistics.PowerTime + gameTime.TotalGameTime;

            statDisplayStrings.Add(string.Format("Power Count: {0}", GameStatistics.PowerCount));
            // Whole hours, then the minutes part, which is not zero-padded: a span of 1 hour 5
            // minutes gives "1:5".
            statDisplayStrings.Add(string.Format("Power Time: {0}:{1}", (int)currentTimeSpan.TotalHours, currentTimeSpan.Minutes));
            statDisplayStrings.Add(string.Format("Practice Matches: {0}", GameStatistics.PracticeMatches));
            statDisplayStrings.Add(string.Format("Arcade Wins: {0}", GameStatistics.ArcadeWins));
            statDisplayStrings.Add(string.Format("Arcade Losses: {0}", GameStatistics.ArcadeLosses));
            statDisplayStrings.Add(string.Format("Vs. Matches: {0}", GameStatistics.MatchesStarted));
            statDisplayStrings.Add(string.Format("Completed Vs. Matches: {0}", GameStatistics.MatchesFinished));
            statDisplayStrings.Add(string.Format("Player 1 Victories: {0}", GameStatistics.P1Victories));
            statDisplayStrings.Add(string.Format("Player 2 Victories: {0}", GameStatistics.P2Victories));
            statDisplayStrings.Add(string.Format("Meteors Destroyed: {0}", GameStatistics.MeteorsDestroyed));
        }

        /// <summary>
        /// Moves the cursor up one row; from row 0 it wraps to the last row, 8 with nine items.
        /// </summary>
        private void SelectPreviousItem()
        {
            if (menuSelection <= 0)
            {
                menuSelection = menuItems.Count - 1; //-1 to account for array access starting at 0
            }
            else
            {
                menuSelection--;
            }

            // Played fire-and-forget, so quick repeats can overlap instead of restarting one
            // shared sound, and the framework reuses its instances.
            cursorSound.Play();
        }

        /// <summary>
        /// Moves the cursor down one row; from the last row it wraps to 0.
        /// </summary>
        private void SelectNextItem()
        {
            if (menuSelection >= (menuItems.Count - 1))
            {
                menuSelection = 0;
            }
            else
            {
                menuSelection++;
            }

            cursorSound.Play();
        }
        
        /// <summary>
        /// Gives orange for the selected row and white for every other.
        /// </summary>
        Color ReturnSelectColor(int i)
        {
            if (i == menuSelection)
                return Color.Orange;

            return Color.White;
        }

        /// <summary>
        /// Steps the setting on the selected row forward, clamping or wrapping as each setting
        /// needs. It plays the cursor sound even on rows with no value, such as stats.
        /// </summary>
        public void SelectNextValue()
        {
            switch(menuSelection)
            {
                // Stepping forward runs GAMEPAD, then KEYBOARD, then MOUSE, then back to GAMEPAD.
                // As when stepping backward, the mouse is skipped while the other player holds
                // it.
                case 0:
                    if (GameSettings.PlayerOneControl == ControlInput.CONTROL_GAMEPAD)
                    {
                        GameSettings.PlayerOneControl = ControlInput.CONTROL_KEYBOARD;
                    }
                    else if (GameSettings.PlayerOneControl == ControlInput.CONTROL_KEYBOARD)
                    {
                        if (GameSettings.PlayerTwoControl != ControlInput.CONTROL_MOUSE)
                        {
                            GameSettings.PlayerOneControl = ControlInput.CONTROL_MOUSE;
                        }
                        else
                        {
                            GameSettings.PlayerOneControl = ControlInput.CONTROL_GAMEPAD;
                        }
                    }
                    else if (GameSettings.PlayerOneControl == ControlInput.CONTROL_MOUSE)
                    {
                        GameSettings.PlayerOneControl = ControlInput.CONTROL_GAMEPAD;
                    }
                    break;
                case 1:
                    if (GameSettings.PlayerTwoControl == ControlInput.CONTROL_GAMEPAD)
                    {
                        GameSettings.PlayerTwoControl = ControlInput.CONTROL_KEYBOARD;
                    }
                    else if (GameSettings.PlayerTwoControl == ControlInput.CONTROL_KEYBOARD)
                    {
                        if (GameSettings.PlayerOneControl != ControlInput.CONTROL_MOUSE)
                        {
                            GameSettings.PlayerTwoControl = ControlInput.CONTROL_MOUSE;
                        }
                        else
                        {
                            GameSettings.PlayerTwoControl = ControlInput.CONTROL_GAMEPAD;
                        }
                    }
                    else if (GameSettings.PlayerTwoControl == ControlInput.CONTROL_MOUSE)
                    {
                        GameSettings.PlayerTwoControl = ControlInput.CONTROL_GAMEPAD;
                    }
                    break;
                case 2:
                    // Colours wrap, so the index always stays within 0 to ColorList.Count - 1,
                    // which Draw relies on when indexing ColorList.
                    if (GameSettings.PlayerOneColor == PlayerColors.ColorList.Count - 1)
                    {
                        GameSettings.PlayerOneColor = 0;
                    }
                    else
                    {
                        GameSettings.PlayerOneColor++;
                    }

                    break;
                case 3:
                    if (GameSettings.PlayerTwoColor == PlayerColors.ColorList.Count - 1)
                    {
                        GameSettings.PlayerTwoColor = 0;
                    }
                    else
                    {
                        GameSettings.PlayerTwoColor++;
                    }
                    break;
                case 4:
                    // Yes and no have no order, so stepping either way just flips the value.
                    GameSettings.CanCaptureMouse = !GameSettings.CanCaptureMouse;
                    break;
                case 5:
                    // The step is 0.1. A value under 1.0 is raised, and if the sum passes 1.0 it
                    // is set to 0.99: 0.95 becomes 1.05 and then 0.99. At 0.99, the next press
                    // gives 1.09 and falls back to 0.99.
                    if (GameSettings.MusicVolume < 1.0f)
                    {
                        GameSettings.MusicVolume += 0.1f;
                    }
                    if (GameSettings.MusicVolume > 1.0f)
                    {
                        GameSettings.MusicVolume = 0.99f;
                    }
                    // Applied straight away, so the change is heard while the menu is open rather
                    // than only after saving.
                    MediaPlayer.Volume = GameSettings.MusicVolume;
                    break;
                case 6:
                    if (GameSettings.SoundVolume < 1.0f)
                    {
                        GameSettings.SoundVolume += 0.1f;
                    }
                    if (GameSettings.SoundVolume > 1.0f)
                    {
                        GameSettings.SoundVolume = 0.99f;
                    }
                    // Set before the cursor sound at the end of this method plays, so that click
                    // is heard at the new level.
                    SoundEffect.MasterVolume = GameSettings.SoundVolume;
                    break;
                case 7:
                    GameSettings.ShowTutorials = !GameSettings.ShowTutorials;
                    break;
                // Row 8 (stats) lands here, since it is opened with confirm and has no value to
                // step.
                default:
                    break;
            }

            cursorSound.Play();
        }

        /// <summary>
        /// Steps the setting on the selected row backward; the opposite of SelectNextValue for
        /// every row, with the cursor sound played afterwards here too.
        /// </summary>
        public void SelectPreviousValue()
        {
            switch (menuSelection)
            { 
                case 0:
                    // Stepping backward runs MOUSE, then KEYBOARD, then GAMEPAD. From GAMEPAD it
                    // goes to MOUSE unless player two already has the mouse, in which case it
                    // falls to KEYBOARD.
                    if (GameSettings.PlayerOneControl == ControlInput.CONTROL_MOUSE)
                    {
                        GameSettings.PlayerOneControl = ControlInput.CONTROL_KEYBOARD;
                    }
                    else if (GameSettings.PlayerOneControl == ControlInput.CONTROL_KEYBOARD)
                    {
                        GameSettings.PlayerOneControl = ControlInput.CONTROL_GAMEPAD;
                    }
                    else if (GameSettings.PlayerOneControl == ControlInput.CONTROL_GAMEPAD)
                    {
                        if (GameSettings.PlayerTwoControl != ControlInput.CONTROL_MOUSE)
                        {
                            GameSettings.PlayerOneControl = ControlInput.CONTROL_MOUSE;
                        }
                        else
                        {
                            GameSettings.PlayerOneControl = ControlInput.CONTROL_KEYBOARD;
                        }
                    }
                    break;
                case 1:
                    // Mirror of the player one case: from GAMEPAD the mouse is taken only when
                    // player one is not using it.
                    if (GameSettings.PlayerTwoControl == ControlInput.CONTROL_MOUSE)
                    {
                        GameSettings.PlayerTwoControl = ControlInput.CONTROL_KEYBOARD;
                    }
                    else if (GameSettings.PlayerTwoControl == ControlInput.CONTROL_KEYBOARD)
                    {
                        GameSettings.PlayerTwoControl = ControlInput.CONTROL_GAMEPAD;
                    }
                    else if (GameSettings.PlayerTwoControl == ControlInput.CONTROL_GAMEPAD)
                    {
                        if (GameSettings.PlayerOneControl != ControlInput.CONTROL_MOUSE)
                        {
                            GameSettings.PlayerTwoControl = ControlInput.CONTROL_MOUSE;
                        }
                        else
                        {
                            GameSettings.PlayerTwoControl = ControlInput.CONTROL_KEYBOARD;
                        }
                    }
                    break;
                case 2:
                    // From the first colour this wraps to the last, keeping the index in range for
                    // ColorList.
                    if (GameSettings.PlayerOneColor == 0)
                    {
                        GameSettings.PlayerOneColor = PlayerColors.ColorList.Count - 1;
                    }
                    else
                    {
                        GameSettings.PlayerOneColor--;
                    }
                    break;
                case 3:
                    if(GameSettings.PlayerTwoColor == 0)
                    {
                        GameSettings.PlayerTwoColor = PlayerColors.ColorList.Count - 1;
                    }
                    else
                    {
                        GameSettings.PlayerTwoColor--;
                    }
                    break;
                case 4:
                    GameSettings.CanCaptureMouse = !GameSettings.CanCaptureMouse;
                    break;
                case 5:
                    // Anything above 0.1 drops by 0.1, and anything at or below it goes to exactly
                    // 0: 0.15 becomes about 0.05, and the next press makes it 0.
                    if(GameSettings.MusicVolume > 0.1f)
                    {
                        GameSettings.MusicVolume -= 0.1f;
                    }
                    else
                    {
                        GameSettings.MusicVolume = 0.0f;
                    }
                    MediaPlayer.Volume = GameSettings.MusicVolume;
                    break;
                case 6:
                    if (GameSettings.SoundVolume > 0.1f)
                    {
                        GameSettings.SoundVolume -= 0.1f;
                    }
                    else
                    {
                        GameSettings.SoundVolume = 0.0f;
                    }
                    SoundEffect.MasterVolume = GameSettings.SoundVolume;
                    break;
                case 7:
                    GameSettings.ShowTutorials = !GameSettings.ShowTutorials;
                    break;
                default:
                    break;
            }

            cursorSound.Play();
        }

        /// <summary>
        /// Runs one frame of input. While an overlay is open, only Escape or B is read, so the
        /// cursor and every setting stay fixed until it closes.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Both input wrappers are updated before any query, so the held and released checks
            // below compare this frame's state with the last one.
            keyController.Update();
            playerOneController.Update();

            if (!showingStats && !showingControls)
            {
                // Escape or B from the main list saves first and then notifies the owner.
                if (keyController.KeyReleased(Keys.Escape) || playerOneController.BButtonReleased())
                {
                    GameSettings.SaveSettings();
                    Exit(this, null);
                }
            
                // Confirm and navigation share an if/else, so in a frame where Enter or A is
                // released, up, down, left and right are not read.
                if (keyController.KeyReleased(Keys.Enter) || playerOneController.AButtonReleased())
                {
                    // Only these rows react to confirm: 8 opens the stats panel, 0 and 1 open the
                    // controls diagram, and 2 and 3 toggle the comet flag; the other rows ignore
                    // it.
                    if (menuSelection == 8)
                    {
                        showingStats = true;
                    }
                    if(menuSelection == 0)
                    {
                        showingControls = true;
                    }
                    if(menuSelection == 1)
                    {
                        showingControls = true;
                    }
                    if(menuSelection == 2)
                    {
                        // Toggled here whatever the unlock state; Draw shows the prompt for it
                        // only when SaveFile.CometSkinUnlocked is set.
                        GameSettings.PlayerOneComet = !GameSettings.PlayerOneComet;
                    }
                    if(menuSelection == 3)
                    {
                        GameSettings.PlayerTwoComet = !GameSettings.PlayerTwoComet;
                    }
                }
                else
                {
                    // Auto-repeat for up. The first held frame steps at once and arms a 120 ms
                    // countdown, and each later held frame subtracts the elapsed time. At 60
                    // frames per second (about 16.7 ms each), eight subtractions take 120 ms below
                    // zero, so the cursor steps on frames 1, 10, 19, and so on.
                    if (keyController.KeyHeld(Keys.Up) || playerOneController.LStickUpHeld() || playerOneController.DUpHeld())
                    {
                        //selectPreviousTimer.Subtract(decreases it by period from original value)
                        if (selectPreviousTimer > new TimeSpan(0, 0, 0, 0, 0)) //if SelectPrevTimer > zero time
                        {
                            selectPreviousTimer = selectPreviousTimer.Subtract(gameTime.ElapsedGameTime);
                        }
                        else //else if SelectPrevTimer <= something close to zero time
                        {
                            SelectPreviousItem();
                            selectPreviousTimer = new TimeSpan(0, 0, 0, 0, 120);
                        }
                    }
                    else
                    {
                        // Letting go clears the countdown, so a fresh press moves at once instead
                        // of waiting out the rest of the delay.
                        selectPreviousTimer = new TimeSpan();
                    }

                    // Same repeat scheme as for up, with its own timer, so holding up and down
                    // together runs both.
                    if (keyController.KeyHeld(Keys.Down) || playerOneController.LStickDownHeld() || playerOneController.DDownHeld())
                    {

                        if (selectNextTimer > new TimeSpan(0, 0, 0, 0, 0))
                        {
                            selectNextTimer = selectNextTimer.Subtract(gameTime.ElapsedGameTime);
                        }
                        else
                        {
                            SelectNextItem();
                            selectNextTimer = new TimeSpan(0, 0, 0, 0, 120);
                        }
                    }
                    else
                    {
                        selectNextTimer = new TimeSpan();
                    }

                    // Left and right act on release, not hold, so each press steps once with no
                    // repeat. Each of the three sources is checked on its own, so two released in
                    // the same frame step twice.
                    if (keyController.KeyReleased(Keys.Left))
                    {
                        SelectPreviousValue();
                    }
                    if (playerOneController.LStickLeftReleased())
                    {
                        SelectPreviousValue();
                    }
                    if (playerOneController.DLeftReleased())
                    {
                        SelectPreviousValue();
                    }

                    if (keyController.KeyReleased(Keys.Right))
                    {
                        SelectNextValue();
                    }
                    if(playerOneController.LStickRightReleased())
                    {
                        SelectNextValue();
                    }
                    if(playerOneController.DRightReleased())
                    {
                        SelectNextValue();
                    }
                }
            }
            else if (showingStats)
            {
                // Closes the stats panel; the list becomes active again from the next frame.
                if (keyController.KeyReleased(Microsoft.Xna.Framework.Input.Keys.Escape) || playerOneController.BButtonReleased())
                {
                    showingStats = false;
                }
            }
            else if (showingControls)
            {
                // Closes the controls diagram and returns to the list with the same row still
                // selected.
                if (keyController.KeyReleased(Keys.Escape) || playerOneController.BButtonReleased())
                {
                    showingControls = false;
                }
            }
        }

        /// <summary>
        /// Draws the whole screen in one sprite batch, in back-to-front order: background, rows,
        /// current values, then any overlay on top.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            // Clears the full screen to black, so anything outside the centred background is
            // black.
            spriteBatch.GraphicsDevice.Clear(Color.Black);
            spriteBatch.Begin();

            // Same rectangle that horizontalOffset and verticalOffset describe, recomputed here
            // from the resolution and the texture size.
            spriteBatch.Draw(backgroundTex,
                new Rectangle((RendererSettings.HorizontalResolution / 2) - (backgroundTex.Width / 2), (RendererSettings.VerticalResolution / 2) - (backgroundTex.Height / 2), backgroundTex.Width, backgroundTex.Height),
                Color.White);

            // Each row draws a bar and a label. The selected row gets the highlighted bar, its
            // label at full brightness and any hint text, while other rows get the plain bar and a
            // gray label.
            for (int i = 0; i < menuItems.Count(); i++)
            {
                Color barColor;
                if (menuSelection == i)
                {
                    barColor = Color.White;
                    spriteBatch.Draw(menuBarSelectTex,
                        new Rectangle(78 + horizontalOffset, menuBarVerticalLocations[i] + verticalOffset, menuBarSelectTex.Width, menuBarSelectTex.Height),
                        Color.White);

                    if (i == 0)
                    {
                        // Hints for rows 0 and 1 go to the right of the device picture, telling
                        // the player that confirm opens the controls diagram.
                        spriteBatch.DrawString(menuFont, "Press A/Enter for more info", new Vector2(509 + horizontalOffset, 111 + verticalOffset), Color.White);
                    }
                    else if (i == 1)
                    {
                        spriteBatch.DrawString(menuFont, "Press A/Enter for more info", new Vector2(509 + horizontalOffset, 155 + verticalOffset), Color.White);
                    }

                    // The skin hint for the colour rows appears only once the comet skin is
                    // unlocked; its wording follows the row's current comet flag.
                    if (SaveFile.CometSkinUnlocked)
                    {
                        if(i == 2)
                        {
                            if(!GameSettings.PlayerOneComet)
                            { 
                                // Placed 12 pixels right of the colour box, which starts at x 396,
                                // so it moves with the box's width.
                                spriteBatch.DrawString(menuFont, "Press A/Enter to switch to Skin", new Vector2(396 + colorBoxTex.Width + 12 + horizontalOffset, 204 + verticalOffset), Color.White);
                            }
                            else
                            {
                                spriteBatch.DrawString(menuFont, "Press A/Enter to switch back", new Vector2(396 + colorBoxTex.Width + 12 + horizontalOffset, 204 + verticalOffset), Color.White);
                            }
                        }
                        else if(i == 3)
                        {
                            if(!GameSettings.PlayerTwoComet)
                            {
                                spriteBatch.DrawString(menuFont, "Press A/Enter to switch to Skin", new Vector2(396 + colorBoxTex.Width + 12 + horizontalOffset, 246 + verticalOffset), Color.White);
                            }
                            else
                            {
                                spriteBatch.DrawString(menuFont, "Press A/Enter to switch back", new Vector2(396 + colorBoxTex.Width + 12 + horizontalOffset, 246 + verticalOffset), Color.White);
                            }
                        }
                    }
                }
                else
                {
                    barColor = Color.DarkGray;

                    spriteBatch.Draw(menuBarTex,
                        new Rectangle(78 + horizontalOffset, menuBarVerticalLocations[i] + verticalOffset, menuBarTex.Width, menuBarTex.Height),
                        Color.White);
                }

                // Labels are right-aligned to x 374 by subtracting each texture's width, so labels
                // of any length end at the same edge.
                spriteBatch.Draw(menuItems[i].Texture,
                    new Rectangle(374 + horizontalOffset - menuItems[i].Texture.Width, menuTextVerticalLocations[i] + verticalOffset, menuItems[i].Texture.Width, menuItems[i].Texture.Height),
                    barColor);
            }

            // Player one's device picture is vertically centred on y 123 by subtracting half its
            // height; player two's below uses y 168.
            switch(GameSettings.PlayerOneControl)
            {
                case ControlInput.CONTROL_GAMEPAD:
                    spriteBatch.Draw(gamepadText,
                        new Rectangle(396 + horizontalOffset, 123 + verticalOffset - (gamepadText.Height / 2), gamepadText.Width, gamepadText.Height),
                        Color.White);
                    break;
                case ControlInput.CONTROL_KEYBOARD:
                    spriteBatch.Draw(keyboardText,
                        new Rectangle(396 + horizontalOffset, 123 + verticalOffset - (keyboardText.Height / 2), keyboardText.Width, keyboardText.Height),
                        Color.White);
                    break;
                case ControlInput.CONTROL_MOUSE:
                    spriteBatch.Draw(mouseText,
                        new Rectangle(396 + horizontalOffset, 123 + verticalOffset - (mouseText.Height / 2), mouseText.Width, mouseText.Height),
                        Color.White);
                    break;
            }

            switch (GameSettings.PlayerTwoControl)
            {
                case ControlInput.CONTROL_GAMEPAD:
                    spriteBatch.Draw(gamepadText,
                        new Rectangle(396 + horizontalOffset, 168 + verticalOffset - (gamepadText.Height / 2), gamepadText.Width, gamepadText.Height),
                        Color.White);
                    break;
                case ControlInput.CONTROL_KEYBOARD:
                    spriteBatch.Draw(keyboardText,
                        new Rectangle(396 + horizontalOffset, 168 + verticalOffset - (keyboardText.Height / 2), keyboardText.Width, keyboardText.Height),
                        Color.White);
                    break;
                case ControlInput.CONTROL_MOUSE:
                    spriteBatch.Draw(mouseText,
                        new Rectangle(396 + horizontalOffset, 168 + verticalOffset - (mouseText.Height / 2), mouseText.Width, mouseText.Height),
                        Color.White);
                    break;
            }

            // One shared white box is tinted with each player's chosen colour; the index is valid
            // because the stepping code wraps it within ColorList.
            spriteBatch.Draw(colorBoxTex,
                    new Rectangle(396 + horizontalOffset, 206 + verticalOffset, colorBoxTex.Width, colorBoxTex.Height),
                    PlayerColors.ColorList[GameSettings.PlayerOneColor]);

            spriteBatch.Draw(colorBoxTex,
                new Rectangle(396 + horizontalOffset, 247 + verticalOffset, colorBoxTex.Width, colorBoxTex.Height),
                PlayerColors.ColorList[GameSettings.PlayerTwoColor]);

            // Mouse lock's yes/no sits at x 390, while the tutorial one below uses 396.
            if(GameSettings.CanCaptureMouse)
            {
                spriteBatch.Draw(yesText,
                    new Rectangle(390 + horizontalOffset, 293 + verticalOffset, yesText.Width, yesText.Height),
                    Color.White);
            }
            else
            {
                spriteBatch.Draw(noText,
                    new Rectangle(390 + horizontalOffset, 293 + verticalOffset, noText.Width, noText.Height),
                    Color.White);
            }

            if(GameSettings.ShowTutorials)
            {
                spriteBatch.Draw(yesText,
                    new Rectangle(396 + horizontalOffset, 423 + verticalOffset, yesText.Width, yesText.Height),
                    Color.White);
            }
            else
            {
                spriteBatch.Draw(noText,
                    new Rectangle(396 + horizontalOffset, 423 + verticalOffset, noText.Width, noText.Height),
                    Color.White);
            }

            // Volumes show as whole percentages, truncated: 0.99 shows "99%", and a value a hair
            // under 0.3 shows "29%".
            spriteBatch.DrawString(menuFont, string.Format("{0}%", (int)(GameSettings.MusicVolume * 100)), new Vector2(396 + horizontalOffset, 332 + verticalOffset), Color.White);
            spriteBatch.DrawString(menuFont, string.Format("{0}%", (int)(GameSettings.SoundVolume * 100)), new Vector2(396 + horizontalOffset, 375 + verticalOffset), Color.White);

            // The stats panel is a 250 by 200 box centred on the screen, not on the background,
            // drawn over the list.
            if (showingStats)
            {
                Rectangle promptSrcRect = new Rectangle();
                promptSrcRect.Width = 250;
                promptSrcRect.Height = 200;
                // The first three lines only carry the size; this one centres it, for example x =
                // 1280/2 - 250/2 = 515 on a 1280-wide screen.
                promptSrcRect = new Rectangle((RendererSettings.HorizontalResolution / 2) - (promptSrcRect.Width / 2), (RendererSettings.VerticalResolution / 2) - (promptSrcRect.Height / 2), promptSrcRect.Width, promptSrcRect.Height);
                
                int offset = 4;

                spriteBatch.Draw(statsBorderColor, promptSrcRect, Color.White);
                // The fill is inset by half of offset on each side: with offset 4 it starts 2
                // pixels in and is 4 pixels smaller, leaving a 2-pixel red border. At 1280 wide,
                // the outer box spans 515 to 765 and the fill spans 517 to 763.
                spriteBatch.Draw(statsBGColor, new Rectangle((RendererSettings.HorizontalResolution / 2) - ((promptSrcRect.Width / 2) - (offset / 2)), (RendererSettings.VerticalResolution / 2) - ((promptSrcRect.Height / 2) - (offset / 2)), promptSrcRect.Width - offset, promptSrcRect.Height - offset), Color.White);
                
                for (int i = 0; i < statDisplayStrings.Count; i++)
                {
                    // Lines are 18 pixels apart, starting 4 pixels below the top edge and 8 pixels
                    // in from the left.
                    spriteBatch.DrawString(menuFont, statDisplayStrings[i], new Vector2(promptSrcRect.X + 8, promptSrcRect.Y + ((i * 18) + 4)), Color.White);
                }
            }

            if (showingControls)
            {
                // The diagram follows menuSelection, which cannot change while the overlay is
                // open, so it shows the device of the player whose row opened it. Escape or B
                // closes the overlay.
                switch (menuSelection)
                {
                    case 0:
                        switch (GameSettings.PlayerOneControl)
                        {
                            case ControlInput.CONTROL_GAMEPAD:
                                // Each diagram is centred on the screen at its own size, over
                                // everything drawn before it.
                                spriteBatch.Draw(gamepadControlsTex,
                                    new Rectangle((RendererSettings.HorizontalResolution / 2) - (gamepadControlsTex.Width / 2), (RendererSettings.VerticalResolution / 2) - (gamepadControlsTex.Height / 2), gamepadControlsTex.Width, gamepadControlsTex.Height),
                                    Color.White);
                                break;
                            case ControlInput.CONTROL_KEYBOARD:
                                spriteBatch.Draw(keyboardControlsTex,
                                    new Rectangle((RendererSettings.HorizontalResolution / 2) - (keyboardControlsTex.Width / 2), (RendererSettings.VerticalResolution / 2) - (keyboardControlsTex.Height / 2), keyboardControlsTex.Width, keyboardControlsTex.Height),
                                    Color.White);
                                break;
                            case ControlInput.CONTROL_MOUSE:
                                spriteBatch.Draw(mouseControlsTex,
                                    new Rectangle((RendererSettings.HorizontalResolution / 2) - (mouseControlsTex.Width / 2), (RendererSettings.VerticalResolution / 2) - (mouseControlsTex.Height / 2), mouseControlsTex.Width, mouseControlsTex.Height),
                                    Color.White);
                                break;
                        }
                        break;
                    case 1:
                        switch (GameSettings.PlayerTwoControl)
                        {
                            case ControlInput.CONTROL_GAMEPAD:
                                spriteBatch.Draw(gamepadControlsTex,
                                    new Rectangle((RendererSettings.HorizontalResolution / 2) - (gamepadControlsTex.Width / 2), (RendererSettings.VerticalResolution / 2) - (gamepadControlsTex.Height / 2), gamepadControlsTex.Width, gamepadControlsTex.Height),
                                    Color.White);
                                break;
                            case ControlInput.CONTROL_KEYBOARD:
                                spriteBatch.Draw(keyboardControlsTex,
                                    new Rectangle((RendererSettings.HorizontalResolution / 2) - (keyboardControlsTex.Width / 2), (RendererSettings.VerticalResolution / 2) - (keyboardControlsTex.Height / 2), keyboardControlsTex.Width, keyboardControlsTex.Height),
                                    Color.White);
                                break;
                            case ControlInput.CONTROL_MOUSE:
                                spriteBatch.Draw(mouseControlsTex,
                                    new Rectangle((RendererSettings.HorizontalResolution / 2) - (mouseControlsTex.Width / 2), (RendererSettings.VerticalResolution / 2) - (mouseControlsTex.Height / 2), mouseControlsTex.Width, mouseControlsTex.Height),
                                    Color.White);
                                break;
                        }
                        break;
                    default:
                        break;
                }
            }

            // Ends the batch begun at the top of Draw; every draw call in this method must fall
            // between Begin and End.
            spriteBatch.End();
        }
    }
}
