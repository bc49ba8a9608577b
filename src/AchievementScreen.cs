/*
 * Shows the player's achievements on three pages of five rows over a centred background, and
 * raises Exit when the player backs out. Update reads the keyboard and the first gamepad each
 * frame and moves displayPageIndex with wrap-around. Draw then uses that index to pick which
 * entries of SaveFile.AchievementList to render. Locked entries get a placeholder title, but their
 * caption is still shown.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace MeteorMadness
{
    class AchievementScreen : DrawableGameComponent
    {
        public delegate void AchievementsExitEvent(object sender, EventArgs e);
        /// <summary>
        /// Raised with null EventArgs when Escape or the B button is released. Update invokes it
        /// without checking for handlers, so one must be attached before the screen updates.
        /// </summary>
        public event AchievementsExitEvent Exit;

        private ContentManager contentManager;

        private SpriteBatch spriteBatch;
        private SpriteFont menuFont;

        private KeyWrapper keyController = new KeyWrapper();
        private Controller playerOneController = new Controller(1);

        /// <summary>
        /// Draw shows entries displayPageIndex*5 through displayPageIndex*5+4, so page index 1
        /// covers achievements 5 to 9.
        /// </summary>
        private int displayPageIndex; //0, 1, or 2 for each page

        private Texture2D backgroundTex;
        private Texture2D achievementSplitterTex;

        /// <summary>
        /// Top-left corner of an 800 by 600 area centred on the screen, used as the origin for
        /// every row and for the page counter. At 1280 by 720 this gives 240 and 60.
        /// </summary>
        int horizontalOffset;
        int verticalOffset;

        public AchievementScreen(Game game, SpriteBatch inputBatch, SpriteFont generalFont)
            : base(game)
        {
            spriteBatch = inputBatch;
            menuFont = generalFont;

            // A content manager of its own, rooted at the achievement UI folder, so "background"
            // resolves inside that folder.
            contentManager = new ContentManager(Game.Services, "Content/gfx/ui/achievement");

            backgroundTex = contentManager.Load<Texture2D>("background");
            // A solid dark red texture, stretched in Draw into the 500 by 2 divider above each
            // row.
            achievementSplitterTex = ColorTexture.Create(game.GraphicsDevice, new Color(141, 5, 5));

            horizontalOffset = RendererSettings.HorizontalResolution / 2 - (400 /*size of window image*/ );
            verticalOffset = RendererSettings.VerticalResolution / 2 - (300 /*size of window image*/ );
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// Advances one page, wrapping from the last page (2) back to 0.
        /// </summary>
        private void NextPage()
        {
            if (displayPageIndex < 2)
                displayPageIndex += 1;
            else
                displayPageIndex = 0;
        }

        /// <summary>
        /// Steps back one page, wrapping from 0 to the last page (2).
        /// </summary>
        private void PreviousPage()
        {
            if (displayPageIndex > 0)
                displayPageIndex -= 1;
            else
                displayPageIndex = 2;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Both input sources are refreshed once per frame, before any of the release checks
            // below read them.
            keyController.Update();
            playerOneController.Update();

            if (keyController.KeyReleased(Keys.Escape) || playerOneController.BButtonReleased())
            {
                Exit(this, null);
            }

            // Each source is tested on its own, so releasing Left on the keyboard and on the D-pad
            // in the same frame moves back two pages.
            if (keyController.KeyReleased(Keys.Left))
            {
                PreviousPage();
            }
            if (playerOneController.LStickLeftReleased())
            {
                PreviousPage();
            }
            if (playerOneController.DLeftReleased())
            {
                PreviousPage();
            }

            if (keyController.KeyReleased(Keys.Right))
            {
                NextPage();
            }
            if (playerOneController.LStickRightReleased())
            {
                NextPage();
            }
            if (playerOneController.DRightReleased())
            {
                NextPage();
            }
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            spriteBatch.Begin();
            spriteBatch.GraphicsDevice.Clear(Color.Black);

            spriteBatch.Draw(backgroundTex, new Rectangle(RendererSettings.HorizontalResolution / 2 - backgroundTex.Width / 2,
                RendererSettings.VerticalResolution / 2 - backgroundTex.Height / 2,
                backgroundTex.Width, backgroundTex.Height), Color.White);

            // Five rows per page. On page index 2, i runs from 10 to 14. Indices at or past the
            // list's count are skipped, leaving those rows blank.
            for (int i = displayPageIndex * 5; i < displayPageIndex * 5 + 5; i++)
            {
                if (i < SaveFile.AchievementList.Count())
                {
                    // Row y is 134 + row*60 + verticalOffset, so with verticalOffset 0 the third
                    // row (row 2) starts at 254. The title sits 8 pixels and the caption 26 pixels
                    // below the divider.
                    spriteBatch.Draw(achievementSplitterTex,
                                        new Rectangle(85 + horizontalOffset, 67 * 2 + (i - (displayPageIndex * 5)) * 60 + verticalOffset, 500, 2), Color.White);

                    if (SaveFile.AchievementList[i].Acquired)
                    {
                        spriteBatch.DrawString(menuFont, SaveFile.AchievementList[i].Title, new Vector2((90 + horizontalOffset), 67 * 2 + (i - (displayPageIndex * 5)) * 60 + 8 + verticalOffset), Color.White);
                    }
                    else
                    {
                        // Locked achievements hide their title behind a light gray placeholder,
                        // but the caption below is still drawn.
                        spriteBatch.DrawString(menuFont, "???????", new Vector2((90 + horizontalOffset), 67 * 2 + (i - (displayPageIndex * 5)) * 60 + 8 + verticalOffset), Color.LightGray);
                    }
                    spriteBatch.DrawString(menuFont, SaveFile.AchievementList[i].Caption, new Vector2((90 + horizontalOffset), 67 * 2 + (i - (displayPageIndex * 5)) * 60 + 26 + verticalOffset), Color.White);
                }
            }
            // The total is fixed at 3 to match the wrap in NextPage and PreviousPage.
            spriteBatch.DrawString(menuFont, String.Format("Page: {0}/3", displayPageIndex+1), new Vector2((591 + horizontalOffset), 445 + verticalOffset), Color.White);

            spriteBatch.End();
        }
    }
}
