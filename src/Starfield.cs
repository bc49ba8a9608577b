using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MeteorMadness
{
    /// <summary>
    /// Two star layers, 10 grey background stars and 20 white midground stars, that fall downward
    /// and wrap back to a random spot above the screen.
    /// </summary>
    public class Starfield
    {
        // Background star sprite.
        private Texture2D starTex;

        // Starfield support instances.
        private Random starsGenerator = new Random();
        private Vector2[] starsBG = new Vector2[10];
        private Vector2[] starsMid = new Vector2[20];
        /// <summary>
        /// Scale is the drawn height of each star in pixels; stretching it makes stars look like
        /// streaks while boosting.
        /// </summary>
        private float starBGScale = 1.0f;
        private float starMidScale = 1.0f;
        private float starBGSpeed = 1.0f;
        private float starMidSpeed = 1.0f;

        public Starfield(Microsoft.Xna.Framework.Content.ContentManager inputContent)
        {
            // Load sprite.
            starTex = inputContent.Load<Texture2D>("gfx/env/stardust");

            // Set initial position of all background stars.
            for (int i = 0; i < starsBG.Length; i++)
            {
                starsBG[i].X = starsGenerator.Next(0, RendererSettings.HorizontalResolution);
                starsBG[i].Y = starsGenerator.Next(0, RendererSettings.VerticalResolution);
            }
            // Set default position of all midground stars.
            for (int i = 0; i < starsMid.Length; i++)
            {
                starsMid[i].X = starsGenerator.Next(0, RendererSettings.HorizontalResolution);
                starsMid[i].Y = starsGenerator.Next(0, RendererSettings.VerticalResolution);
            }
        }

        public void Update(Player inputPlayer)
        {
            // Check to see if the start should scale outwards based on
            // input speed. This indicates whether or not the target
            // is currently boosting.
            if (inputPlayer.BoostFlag)
            {
                // Growth stops once the cap is passed, so the last multiply can overshoot; at 1.1x
                // per update, going from 4 to above 32 takes about 22 updates.
                if (starBGScale < 32)
                    starBGScale = starBGScale * 1.1f;
                if (starMidScale < 64)
                    starMidScale = starMidScale * 1.125f;

                // Set star speed to that of the player's.
                starBGSpeed = inputPlayer.Speed.Y / 3;
                starMidSpeed = inputPlayer.Speed.Y / 2;
            }
            // If not, slowly contract them to default scales.
            else
            {
                // Shrinks by 10% per update and is then clamped, so both scales settle at exactly
                // 4 and never go lower.
                if (starBGScale > 4)
                    starBGScale = starBGScale * 0.9f;
                if (starMidScale > 4)
                    starMidScale = starMidScale * 0.9f;
                if (starBGScale < 4)
                    starBGScale = 4;
                if (starMidScale < 4)
                    starMidScale = 4;

                // Set star speed to medium.
                starBGSpeed = 0.75f;
                starMidSpeed = 0.95f;
            }

            // Move the star downwards every update, based on the speed j
            for (int i = 0; i < starsBG.Length; i++)
            {
                starsBG[i].Y += starBGSpeed;
                if (starsBG[i].Y > RendererSettings.VerticalResolution)
                {
                    // A respawned star reappears between 600 pixels above the screen and its top
                    // edge, staggering re-entry, anywhere across the screen's width.
                    starsBG[i].Y = starsGenerator.Next(-600, 0);
                    starsBG[i].X = starsGenerator.Next(0, RendererSettings.HorizontalResolution);
                }
            }
            for (int i = 0; i < starsMid.Length; i++)
            {
                starsMid[i].Y += starMidSpeed;
                if (starsMid[i].Y > RendererSettings.VerticalResolution)
                {
                    starsMid[i].Y = starsGenerator.Next(-600, 0);
                    starsMid[i].X = starsGenerator.Next(0, RendererSettings.HorizontalResolution);
                }
            }
        }

        /// <summary>
        /// Used when there is no player: always decays toward the resting scale and moves at the
        /// resting speed, matching the non-boost branch above.
        /// </summary>
        public void Update()
        {
            // Slowly contract the stars to default scales.
            if (starBGScale > 4)
                starBGScale = starBGScale * 0.9f;
            if (starMidScale > 4)
                starMidScale = starMidScale * 0.9f;
            if (starBGScale < 4)
                starBGScale = 4;
            if (starMidScale < 4)
                starMidScale = 4;

            // Set star speed to medium.
            starBGSpeed = 0.75f;
            starMidSpeed = 0.95f;

            // Move the star downwards every update, based on the speed j
            for (int i = 0; i < starsBG.Length; i++)
            {
                starsBG[i].Y += starBGSpeed;
                if (starsBG[i].Y > RendererSettings.VerticalResolution)
                {
                    starsBG[i].Y = starsGenerator.Next(-600, 0);
                    starsBG[i].X = starsGenerator.Next(0, RendererSettings.HorizontalResolution);
                }
            }
            for (int i = 0; i < starsMid.Length; i++)
            {
                starsMid[i].Y += starMidSpeed;
                if (starsMid[i].Y > RendererSettings.VerticalResolution)
                {
                    starsMid[i].Y = starsGenerator.Next(-600, 0);
                    starsMid[i].X = starsGenerator.Next(0, RendererSettings.HorizontalResolution);
                }
            }
        }

        /// <summary>
        /// Any layer other than background or midground draws nothing; callers draw the background
        /// first so midground stars appear on top.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, RenderLayer inputLayer)
        {
            if (inputLayer == RenderLayer.LAYER_BG)
            {
                foreach (Vector2 pos in starsBG)
                    spriteBatch.Draw(starTex, new Rectangle((int)pos.X, (int)pos.Y, starTex.Width, (int)starBGScale), Color.Gray);
            }
            else if (inputLayer == RenderLayer.LAYER_MID)
            {
                foreach (Vector2 pos in starsMid)
                    spriteBatch.Draw(starTex, new Rectangle((int)pos.X, (int)pos.Y, starTex.Width, (int)starMidScale), Color.White);
            }
        }
    }
}
