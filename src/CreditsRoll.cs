using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace MeteorMadness
{
    // Small class used to hold the title information for a block of
    //  ending credits. Used in the CreditsRoll class.
    class CreditsBlock
    {
        // The title of this block of ending credits.
        private string heading;

        // The lines comprising this block of ending credits.
        private List<string> lines;

        // The amount (in pixels) to space lines away by vertically.
        private int lineSpacing;

        // How much space (in pixels) the block needs to display,
        // measured from its title down to its lowest element, as well as
        // how wide the block measures.
        private Vector2 size;

        // The block's title.
        public string Heading
        {
            get { return heading; }
        }

        // The text lines held by this block.
        public List<string> Lines
        {
            get { return lines; }
        }

        // The spacing between lines (in pixels).
        public int LineSpacing
        {
            get { return lineSpacing; }
        }

        // The height of this block, a derivation from the
        // vertical component of this block's size member.
        public int BlockHeight
        {
            // Height built in the constructor as (16 + heading height) plus (16 + line height) for
            // every line, so a block with no lines still has the heading's height.
            get { return (int)size.Y; }
        }

        // The class constructor. Requires an input list of credits lines
        // for the block, a title for the block, and a SpriteFont in which the
        // credits should be displayed. The font is used to measure the verticle
        // and horizontal size of the block.
        public CreditsBlock(List<string> inputLines, string headingName, SpriteFont creditsFont)
        {
            // Set heading
            heading = headingName;

            // Set lines
            lines = inputLines;

            // Set line spacing
            lineSpacing = 16;

            // Calculate how tall this block is
            size.Y = size.Y + lineSpacing + creditsFont.MeasureString(heading).Y;

            // Plus the height of each line
            foreach (string line in lines)
            {
                // Add line measurement to height
                size.Y = size.Y + lineSpacing + creditsFont.MeasureString(line).Y;

                // And get how wide the block is
                if (creditsFont.MeasureString(line).X > size.X)
                    size.X = creditsFont.MeasureString(line).X;
            }
        }

        // The method to draw this credits block.
        public void Draw(SpriteBatch spritebatch, int yBase, SpriteFont spriteFont)
        {
            // Each text sits lineSpacing below the one before it and takes its measured height,
            // centred on x = 400, the same steps that make up the block's height.
            float y = yBase + lineSpacing;
            spritebatch.DrawString(spriteFont, heading, new Vector2(400-spriteFont.MeasureString(heading).X/2, y), Color.White);
            y += spriteFont.MeasureString(heading).Y;
            for (int i = 0; i < lines.Count; i++)
            {
                y += lineSpacing;
                spritebatch.DrawString(spriteFont, lines[i], new Vector2(400-spriteFont.MeasureString(lines[i]).X/2, y), Color.White);
                y += spriteFont.MeasureString(lines[i]).Y;
            }
        }
    }

    /// <summary>
    /// Scrolls the credit blocks upward one pixel per Update over the starfield, and raises Exit
    /// when the roll has passed or the player backs out.
    /// </summary>
    class CreditsRoll : DrawableGameComponent
    {
        // An event to use for signaling that the credit roll has
        // finished and that the program should return to the main menu.
        public delegate void CreditsExitEvent(object sender, EventArgs e);

        // An instance of the above game exit handling method.
        public event CreditsExitEvent Exit;

        // A list of objects holding credits information for blocks
        // of ending credits.
        private List<CreditsBlock> creditsBlockData;

        // GameTimes to record the initial and current game time.
        private GameTime initialTime;
        private GameTime currentTime;

        // The total vertical length of the credit roll.
        private int totalScrollLength;

        /// <summary>
        /// Pixels scrolled so far; grows by one each Update, so scroll speed is tied to the update
        /// rate rather than elapsed time.
        /// </summary>
        private int verticalDrawOffset;

        // The font used in the credits roll to display text.
        private SpriteFont creditsFont;

        // The SpriteBatch inherited from the Game class
        private SpriteBatch spriteBatch;

        // The credits track.
        private Song creditsTrack;

        // A Controller class instance to chart button presses.
        private Controller playerOneController;

        // The common KeyWrapper class instance, used to track button presses.
        private KeyWrapper keyController = new KeyWrapper();

        // The Starfield instance, used here for the background starfield.
        private Starfield starField;

        // The CreditsRoll class constructor.
        public CreditsRoll(Game game, GameTime gameTime, ContentManager contentManager, SpriteFont generalFont, SpriteBatch inputSpriteBatch)
            : base(game)
        {
            // A separate GameTime is built from the caller's values so later changes to the
            // caller's object do not alter this start time.
            initialTime = new GameTime(gameTime.TotalGameTime, gameTime.ElapsedGameTime);
            creditsFont = generalFont;
            spriteBatch = inputSpriteBatch;
            playerOneController = new Controller(1);

            // Set up all six credits roll blocks
            CreditsBlock titleBlock = new CreditsBlock(new List<string>() { "-Credits-" }, "Thanks for playing Meteor Madness!", generalFont);
            CreditsBlock devsBlock = new CreditsBlock(new List<string>() { "Alex Marlow", "Robin Tate" }, "-Project Management & Design-", generalFont);
            CreditsBlock programBlock = new CreditsBlock(new List<string>() { "Alex Marlow" }, "-Programming & Artwork-", generalFont);
            CreditsBlock soundBlock = new CreditsBlock(new List<string>() { "Chris Lane", "Jordan Price" }, "-Sound and Music-", generalFont);
            CreditsBlock middlewareBlock = new CreditsBlock(new List<string>() { "Lidgren" }, "Netcode library used:", generalFont);
            CreditsBlock copyrightBlock = new CreditsBlock(new List<string>() { "© 2013" }, "A Starlight Games production", generalFont);

            // List order is display order: each block is drawn directly below the previous one's
            // BlockHeight.
            creditsBlockData = new List<CreditsBlock>();
            creditsBlockData.Add(titleBlock);
            creditsBlockData.Add(devsBlock);
            creditsBlockData.Add(programBlock);
            creditsBlockData.Add(soundBlock);
            creditsBlockData.Add(middlewareBlock);
            creditsBlockData.Add(copyrightBlock);

            // Sum of block heights; Update compares the scroll offset against this plus 600 to
            // decide when the roll has fully left the screen.
            foreach (CreditsBlock block in creditsBlockData)
                totalScrollLength = totalScrollLength + block.BlockHeight;

            starField = new Starfield(contentManager);
        }

        // Gives the class the opportunity to initialise anything,
        // and run content independent code.
        public override void Initialize()
        {
            base.Initialize();
        }

        // Main game logic. Handles scrolling, animations, and input handling.
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Record current GameTime
            currentTime = gameTime;

            // Scroll down the credits.
            verticalDrawOffset++;

            starField.Update();

            // Update input handling.
            playerOneController.Update();
            keyController.Update();

            // Exit is raised with no null check, so a handler must be attached before the first
            // Update; it can also be raised on every later Update until this component is removed.
            if (verticalDrawOffset > totalScrollLength+600 || keyController.KeyReleased(Keys.Escape) || playerOneController.BButtonReleased())
                Exit(this, null);
        }

        // The main rendering method. Displays the starfield and the scrolling credits text.
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            // Tell the SpriteBatch to begin.
            spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null, RendererSettings.ViewMatrix);
            // Clearing inside Begin is allowed because Deferred mode queues sprites until End, so
            // the clear still happens before any sprite reaches the screen.
            spriteBatch.GraphicsDevice.Clear(Color.Black);

            // Draw the starfield.
            starField.Draw(spriteBatch, RenderLayer.LAYER_BG);
            starField.Draw(spriteBatch, RenderLayer.LAYER_MID);


            // Display the credits roll text.
            int totalVerticalOffset = 400;
            // Blocks start 400 pixels down and move up by verticalDrawOffset, so on the first
            // frame the roll begins partway down the screen.
            for (int i = 0; i < creditsBlockData.Count; i++)
            {
                // Draw the current block. Block's vertical offset is moved up to the previous block's end.
                creditsBlockData[i].Draw(spriteBatch, totalVerticalOffset-verticalDrawOffset, creditsFont);
                totalVerticalOffset = totalVerticalOffset + creditsBlockData[i].BlockHeight;
            }

            // Flush the contents of the SpriteBatch to the screen.
            spriteBatch.End();
        }
    }
}
