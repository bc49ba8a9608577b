/*
 * Plays a sprite-sheet animation for an entity. GetFrameCount splits MainTex into a grid of
 * hitbox-sized cells. Update runs the base entity logic and then ProcessAnim, which steps the
 * frame on a timer and works out the cell's corner. Draw cuts that cell out and draws it.
 * GetFrameCount must run after MainTex is set and before the first Update, because ProcessAnim
 * reads columns.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MeteorMadness
{
    public abstract class AnimatedEntity : Entity
    {
        private int currentFrame;
        /// <summary>
        /// Minimum gap between frame steps, in milliseconds. A step happens only once total game
        /// time passes the last step by more than this, so each Update advances at most one frame.
        /// </summary>
        private int frameDelay = 33;
        private int columns;
        private int rows;
        private int totalFrames;
        private TimeSpan lastChange = new TimeSpan();
        private Vector2 frameRectLocation = new Vector2();

        public int CurrentFrame
        {
            get { return currentFrame; }
            set { currentFrame = value; }
        }

        public int TotalFrames
        {
            get { return totalFrames; }
        }

        public AnimatedEntity(Vector2 inputPosition, Vector2 inputSize) : base(inputPosition, inputSize)
        {

        }

        public void GetFrameCount()
        {
            if (MainTex == null) 
            { 
                totalFrames = 0;
                return;
            }

            // Integer division drops partial cells: a 128x64 sheet with a 32x32 hitbox gives 4
            // columns, 2 rows and 8 frames.
            columns = MainTex.Width / HBox.Volume.Width;
            rows = MainTex.Height / HBox.Volume.Height;

            totalFrames = columns * rows;
        }

        private void ProcessAnim(GameTime gameTime)
        {
            if (gameTime.TotalGameTime > lastChange.Add(new TimeSpan(0, 0, 0, 0, frameDelay)))
            {
                if (currentFrame == totalFrames - 1)
                {
                    currentFrame = 0;
                }
                else
                {
                    currentFrame++;
                }

                lastChange = gameTime.TotalGameTime;

                // Frames run row by row: with 4 columns, frame 5 is column 1, row 1, so the source
                // corner is (32, 32).
                int frameNumX = currentFrame % columns;
                int frameNumY = currentFrame / columns;

                frameRectLocation = new Vector2(frameNumX * this.HBox.Volume.Width, frameNumY * this.HBox.Volume.Height);
            }
        }

        public override void Draw(SpriteBatch spriteBatch, Vector2 screenPosition, Matrix viewMatrix)
        {
            if (!Active) { return; }

            // The destination corner is the hitbox centre, and the centred origin pins the frame
            // there, so Angle rotates it about that centre. Until the first step, the top-left
            // cell is drawn.
            spriteBatch.Draw
            (
                 this.MainTex,

                 new Rectangle
                 (
                     (int)(HBox.Volume.X + HBox.Volume.Width / 2 - screenPosition.X),
                     (int)(HBox.Volume.Y + HBox.Volume.Height / 2 - screenPosition.Y),
                     HBox.Volume.Width,
                     HBox.Volume.Height
                 ),

                 new Rectangle((int)frameRectLocation.X, (int)frameRectLocation.Y, HBox.Volume.Width, HBox.Volume.Height),
                 OverlayColor,
                 MathHelper.ToRadians(Angle),
                 new Vector2(HBox.Volume.Width / 2, HBox.Volume.Height / 2),
                 SpriteEffects.None,
                 0.0f
             );
        }

        public override void Update(GameTime gameTime, List<Entity> entityList)
        {
            base.Update(gameTime, entityList);
            ProcessAnim(gameTime);
        }

        
    }
}
