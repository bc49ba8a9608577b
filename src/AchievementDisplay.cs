/*
 * Shows a temporary "achievement unlocked" banner, centred near the bottom of the screen and sized
 * to fit the longer of its two text lines. The constructor fixes the layout and sets an expiry two
 * seconds after the given start time. Draw paints a border texture, an inset background and both
 * lines each frame. Update raises DistroyDisplay once game time passes the expiry, and the
 * subscriber is left to remove the banner.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace MeteorMadness
{
    public class AchievementDisplay : DrawableGameComponent
    {
        public delegate void DestroyDisplayHandler(object sender, EventArgs e);
        /// <summary>
        /// Update raises this on every frame after expiry for as long as the component is still
        /// updated, so the handler must tolerate repeated calls.
        /// </summary>
        public event DestroyDisplayHandler DistroyDisplay;
        TimeSpan spawnTime;
        TimeSpan destroyTime;
        String displayMessage;
        String displayTitle;
        Texture2D backgroundTex;
        Texture2D borderTex;
        SpriteFont menuFont;
        SpriteBatch spriteBatch;
        Rectangle displayRectangle;
        int longestLength;
        int borderSize = 4;

        public AchievementDisplay(Game game, GameTime startTime,SpriteBatch inputBatch, SpriteFont inputFont, String message, String title, Texture2D inputBGTex, Texture2D inputBorderTex)
            : base(game)
        {
            spawnTime = startTime.TotalGameTime;
            // The lifetime is measured in total game time, so it counts from the frame time passed
            // in, not from when the banner first draws.
            destroyTime = spawnTime.Add(new TimeSpan(0, 0, 2));
            backgroundTex = inputBGTex;
            borderTex = inputBorderTex;
            spriteBatch = inputBatch;
            menuFont = inputFont;
            displayMessage = message;
            displayTitle = "Achievment Unlocked: " + title;
            // The width follows the wider of the two lines so that neither line is clipped.
            if (menuFont.MeasureString(displayMessage).X > menuFont.MeasureString(displayTitle).X)
            {
                longestLength = (int)menuFont.MeasureString(displayMessage).X;
            }
            else
            {
                longestLength = (int)menuFont.MeasureString(displayTitle).X;
            }
            displayRectangle = new Rectangle(0, 0, longestLength + 16, 64);
            // Centres the banner horizontally and places it 40 px above the bottom edge. For
            // example, a 300 px line on a 1280x720 screen gives a width of 316 at position (482,
            // 616).
            displayRectangle = new Rectangle(RendererSettings.HorizontalResolution / 2 - displayRectangle.Width/2, RendererSettings.VerticalResolution - (displayRectangle.Height + 40), longestLength + 16, displayRectangle.Height);
            Enabled = true;
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            spriteBatch.Begin();
            spriteBatch.Draw(borderTex, displayRectangle, Color.White);
            // The background is inset by borderSize/2 and shrunk by borderSize, so 2 px of the
            // border texture stays visible on each side. It lands at displayRectangle.X + 2 and Y
            // + 2.
            spriteBatch.Draw(backgroundTex, new Rectangle(RendererSettings.HorizontalResolution / 2 - (displayRectangle.Width/2 - borderSize/2), RendererSettings.VerticalResolution - (displayRectangle.Height + 40 - borderSize/2), displayRectangle.Width-borderSize, displayRectangle.Height-borderSize), Color.White);
            spriteBatch.DrawString(menuFont, displayTitle, new Vector2(displayRectangle.X + 8, displayRectangle.Y + 8), Color.White);
            spriteBatch.DrawString(menuFont, displayMessage, new Vector2(displayRectangle.X + 8, displayRectangle.Y + 32), Color.White);
            spriteBatch.End();
        }

        public override void Update(GameTime gameTime)
         {
            base.Update(gameTime);
            if (gameTime.TotalGameTime > destroyTime)
                DistroyDisplay(this, null);
            
        }
    }
}
