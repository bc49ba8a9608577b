using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Input;

namespace MeteorMadness
{
    /// <summary>
    /// One skill picker used for both practice and two-player games; the mode only changes the
    /// backdrop and is passed back through Select.
    /// </summary>
    class SkillScreen : DrawableGameComponent
    {
        // An event to use for signaling that a skill level has been
        // selected, passing along whether the screen is in practice mode.
        public delegate void ScreenFinishedHandler(object sender, bool practiceFlag);

        // An instance of the above game exit handling method.
        public event ScreenFinishedHandler Select;

        // An event to use for signaling that game should expect
        // a return back to the Two Player LAN menu.
        public delegate void ScreenExitHandler(object sender);

        // An instance of the above game exit handling method.
        public event ScreenExitHandler Exit;

        /// <summary>
        /// Chooses the backdrop texture and is reported to Select handlers so they know which flow
        /// to continue.
        /// </summary>
        private bool practiceMode;

        private KeyWrapper keyController;
        private Controller playerOneController;

        // Timing windows to control how quickly the skill level updates.
        private TimeSpan selectNextTimer = new TimeSpan();
        private TimeSpan selectPreviousTimer = new TimeSpan();

        // Drawing related members.
        private SpriteBatch spriteBatch;
        private GraphicsDevice graphicsDevice;
        private SpriteFont menuFont;
        private Texture2D screenTex;
        private int horizontalOffset;
        private int verticalOffset;

        // String to display skill level in the menu.
        private string skillString = string.Format("Skill: {0}", GameSettings.Skill);

        public SkillScreen(Game game, ContentManager contentManager, SpriteBatch inputBatch, SpriteFont inputFont, bool practice)
            : base(game)
        {
            keyController = new KeyWrapper();
            playerOneController = new Controller(1);

            // Carry over references.
            practiceMode = practice;
            spriteBatch = inputBatch;
            graphicsDevice = game.GraphicsDevice;
            menuFont = inputFont;

            // Set graphic as needed based on input; helps avoid creating multiple classes which have basically
            // the exact same functionality.
            if (practiceMode)
                screenTex = contentManager.Load<Texture2D>("gfx/ui/skillselect/practicescreen");
            else
                screenTex = contentManager.Load<Texture2D>("gfx/ui/skillselect/2pskill");

            // Offsets centre an 800x600 layout on the current resolution; a resolution of 800x600
            // gives 0 and 0.
            horizontalOffset = (RendererSettings.HorizontalResolution) / 2 - (800 / 2);
            verticalOffset = (RendererSettings.VerticalResolution) / 2 - (600 / 2);
        }

        private void IncrementSkill()
        {
            // No upper bound is applied here; only decrement is limited, keeping the skill at 1 or
            // above.
            GameSettings.Skill++;
            skillString = string.Format("Skill: {0}", GameSettings.Skill);
        }

        private void DecrementSkill()
        {
            if(GameSettings.Skill > 1)
                GameSettings.Skill--;
            // The display string is rebuilt after every change so Draw never shows a stale value.
            skillString = string.Format("Skill: {0}", GameSettings.Skill);
        }

        // The primary logic function. Direction to function calls and state
        // transition determinations occur via user input handling here.
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            playerOneController.Update();
            keyController.Update();

            // Timers only count down while positive and may go slightly negative; the checks below
            // use <= zero, so that still allows the next step.
            if (selectPreviousTimer > new TimeSpan())
                selectPreviousTimer = selectPreviousTimer.Subtract(gameTime.ElapsedGameTime);
            if (selectNextTimer > new TimeSpan())
                selectNextTimer = selectNextTimer.Subtract(gameTime.ElapsedGameTime);

            if (GameSettings.PlayerOneControl == ControlInput.CONTROL_GAMEPAD)
            {
                if (playerOneController.LStickLeftHeld() || playerOneController.DLeftHeld())
                {
                    if (selectPreviousTimer <= new TimeSpan())
                    {
                        DecrementSkill();
                        // 200 ms repeat delay: holding a direction changes the skill about five
                        // times a second.
                        selectPreviousTimer = new TimeSpan(0, 0, 0, 0, 200);
                    }
                }
                if (playerOneController.LStickRightHeld() || playerOneController.DRightHeld())
                {
                    if (selectNextTimer <= new TimeSpan())
                    {
                        IncrementSkill();
                        selectNextTimer = new TimeSpan(0, 0, 0, 0, 200);
                    }
                }
                if (playerOneController.AButtonReleased() || playerOneController.StartButtonReleased() || playerOneController.XButtonReleased() || playerOneController.YButtonReleased())
                {
                    // Select and Exit are raised without null checks, so both need handlers before
                    // Update runs.
                    Select(this, practiceMode);
                }
                if (playerOneController.BButtonReleased())
                    Exit(this);
            }
            // Keyboard input is read whatever control scheme is set, so keys work even in
            // controller mode; both inputs share the same timers, so using them together does not
            // double the repeat rate.
            if (keyController.KeyHeld(GameSettings.PlayerOneLeftKey))
            {
                if (selectPreviousTimer <= new TimeSpan())
                {
                    DecrementSkill();
                    selectPreviousTimer = new TimeSpan(0, 0, 0, 0, 200);
                }
            }
            if (keyController.KeyHeld(GameSettings.PlayerOneRightKey))
            {
                if (selectNextTimer <= new TimeSpan())
                {
                    IncrementSkill();
                    selectNextTimer = new TimeSpan(0, 0, 0, 0, 200);
                }
            }
            if (keyController.KeyReleased(Keys.Enter))
            {
                Select(this, practiceMode);
            }
            if (keyController.KeyReleased(Keys.Escape))
                Exit(this);
        }

        /// <summary>
        /// Overridable method that is expected to handle all rendering outside of the core
        /// game engine, like menu backgrounds, graphic design, etc.
        /// </summary>
        /// <param name="gameTime">The current time span object referencing the game's total time played.</param>
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            // Begin the SpriteBatch, but no special alpha blending.
            spriteBatch.Begin();
            // Clear the screen.
            graphicsDevice.Clear(Color.Black);

            // Draw the header image.
            spriteBatch.Draw(screenTex, new Rectangle((RendererSettings.HorizontalResolution / 2) - (screenTex.Width / 2), (RendererSettings.VerticalResolution / 2) - (screenTex.Height / 2), screenTex.Width, screenTex.Height), Color.White);
            // Draw the text for the current skill level.
            spriteBatch.DrawString(menuFont, skillString, new Vector2((RendererSettings.HorizontalResolution / 2) - menuFont.MeasureString(skillString).X / 2, 320 + verticalOffset), Color.White);

            spriteBatch.End();
        }
    }
}
