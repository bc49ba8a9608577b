/*
 * Animates the title-screen backdrop: falling meteors built on the animated entity, a comet that
 * falls and then waits a random few seconds above the screen, and the player's drill with a
 * particle trail. The meteors and the comet use the Random generators the caller passes in.
 * TitleScreenPlayer.Draw needs the sprite batch already begun, and it leaves the batch begun again
 * with default blending and the renderer's view matrix.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace MeteorMadness
{
    public class TitleScreenMeteor : AnimatedEntity
    {
        private Random speedGen;
        private Random positionGen;

        public TitleScreenMeteor(Vector2 inputLocation, ContentManager contentManager, Random speedGenerator, Random locationGenerator) : base(inputLocation, new Vector2(32, 32))
        {
            MainTex = contentManager.Load<Texture2D>("gfx/obstacles/meteorfrag");
            // Entity.Update subtracts Speed.Y from Y, so a value in (-1, 0] moves the meteor down
            // by less than one pixel per update.
            Speed = new Vector2(0, -(float)speedGenerator.NextDouble());

            speedGen = speedGenerator;
            positionGen = locationGenerator;

            GetFrameCount();
        }

        public override void Update(GameTime gameTime, List<Entity> entityList)
        {
            base.Update(gameTime, entityList);
            // Past Y 600, the meteor goes back to X 417 to 747 and Y 0 to 209, and a new speed is
            // drawn. An X from 566 to 628 is rolled once more, and the new roll may land in that
            // band again.
            if (Position.Y > 600)
            {
                Position = new Vector2(positionGen.Next(417, 748), positionGen.Next(0, 210));

                if (Position.X > 565 && Position.X < 629)
                {
                    Position = new Vector2(positionGen.Next(417, 748), Position.Y);
                }

                Speed = new Vector2(0, -(float)speedGen.NextDouble());
            }
        }

    }

    public class TitleScreenComet
    {
        private Texture2D mainTex;
        private Texture2D tailTex;
        private Vector2 position;
        private Vector2 speed;

        private Random speedGen;
        private Random positionGen;
        private Random waitTimerGen;

        private bool waiting;
        private TimeSpan reEnableTime;

        public TitleScreenComet(Vector2 inputPosition, ContentManager contentManager, Random speedGenerator, Random locationGenerator)
        {
            speedGen = speedGenerator;
            positionGen = locationGenerator;
            waitTimerGen = new Random();

            position = inputPosition;
            mainTex = contentManager.Load<Texture2D>("gfx/obstacles/comethead");
            tailTex = contentManager.Load<Texture2D>("gfx/obstacles/comettail");
            
            speed = new Vector2(0, -7f);
        }

        private void Respawn(GameTime gameTime)
        {
            position = new Vector2(positionGen.Next(417, 748), positionGen.Next(-800, 0));

            if (position.X > 550 && position.X < 634)
            {
                position = new Vector2(positionGen.Next(417, 748), position.Y);
            }

            speed = new Vector2(0, -7f);
            // Next(2, 9) returns 2 to 8, so the comet waits 4 to 10 seconds.
            reEnableTime = gameTime.TotalGameTime.Add(new TimeSpan(0, 0, 2 + waitTimerGen.Next(2, 9)));
            waiting = true;
        }

        public void Update(GameTime gameTime)
        {
            // Respawn runs before movement, so a comet that crossed Y 600 is moved above the
            // screen and held until reEnableTime passes. A new comet moves at once because waiting
            // starts false.
            if (position.Y > 600) { Respawn(gameTime); }

            if (!waiting)
            {
                position.X += speed.X;
                position.Y -= speed.Y;
            }
            else
            {
                if (gameTime.TotalGameTime > reEnableTime)
                {
                    waiting = false;
                }
            }
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            // The tail's bottom edge sits at the head's centre, so the tail trails above the
            // falling head. The head is drawn second so it lies on top.
            spriteBatch.Draw(tailTex, new Rectangle((int)(position.X - tailTex.Width / 2), (int)(position.Y - tailTex.Height), tailTex.Width, tailTex.Height), Color.White);
            spriteBatch.Draw(mainTex, new Rectangle((int)(position.X - mainTex.Width / 2), (int)(position.Y - mainTex.Height / 2), mainTex.Width, mainTex.Height), Color.White);
        }
    }

    public class TitleScreenPlayer
    {
        private Texture2D mainTex;
        private Vector2 position;
        private ParticleEmitter playerTrail;
        private Color playerColor;

        private int currentFrame;
        private int frameDelay = 33;
        private int totalFrames;
        private TimeSpan lastChange = new TimeSpan();

        public TitleScreenPlayer(Vector2 inputPosition, ContentManager contentManager)
        {
            position = inputPosition;
            mainTex = contentManager.Load<Texture2D>("gfx/player/drill");
            // Frames are 64-pixel cells in one row, so a 256-wide sheet gives 4 frames.
            totalFrames =  (mainTex.Width / 64);

            List<Texture2D> trailSet = new List<Texture2D>();
            trailSet.Add(contentManager.Load<Texture2D>("gfx/player/trail1"));
            trailSet.Add(contentManager.Load<Texture2D>("gfx/player/trail2"));
            trailSet.Add(contentManager.Load<Texture2D>("gfx/player/trail3"));

            // The colour is read once here, so a later change to PlayerOneColor affects only new
            // instances.
            playerColor = PlayerColors.ColorList[GameSettings.PlayerOneColor];
            playerTrail = new ParticleEmitter(trailSet, position, playerColor);
        }

        private void ProcessAnim(GameTime gameTime)
        {
            if (gameTime.TotalGameTime > lastChange.Add(new TimeSpan(0, 0, 0, 0, frameDelay)))
            {
                if (currentFrame == totalFrames - 1) { currentFrame = 0; }
                else { currentFrame += 1; }
                lastChange = gameTime.TotalGameTime;
            }
        }

        public void Update(GameTime gameTime)
        {
            ProcessAnim(gameTime);
            playerTrail.Position = new Vector2(position.X, position.Y + 16);
            playerTrail.Update();
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            // The open batch is ended so that the trail and the drill draw with additive blending.
            // The caller's own Begin settings are not restored: the batch is reopened with
            // Deferred sorting, default blending and the view matrix.
            spriteBatch.End();
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive, null, null, null, null, RendererSettings.ViewMatrix);

            // The trail sits in screen coordinates like the player, so no offset is taken off.
            playerTrail.Draw(spriteBatch, Vector2.Zero);

            if (mainTex != null)
            {
                // A white 32x32 copy centred on the same point is added first, under the 64x64
                // copy tinted with the player colour.
                spriteBatch.Draw
                    (
                        mainTex,
                        new Rectangle((int)(position.X - 32) + 16, (int)(position.Y - 32) + 16, 32, 32),
                        new Rectangle((currentFrame * 64), 0, 64, 64),
                        Color.White
                    );

                    spriteBatch.Draw
                    (
                        mainTex,
                        new Rectangle((int)(position.X - 32), (int)(position.Y - 32), 64, 64),
                        new Rectangle((currentFrame * 64), 0, 64, 64),
                        playerColor
                    );
            }
            
            spriteBatch.End();
            spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null, RendererSettings.ViewMatrix);
        }
    }
}
