/*
 * Defines level objects built on Entity: two collectible boost items, a rotating black hole that
 * draws in nearby players, a comet that waits for a player before moving, and a spike ball
 * swinging side to side. Each constructor copies its type's static texture into MainTex, so an
 * instance created before that static is set keeps a null texture. The black hole and comet scan
 * the entity list passed to Update for Player instances, and react only to those.
 */
using System;
using System.Collections.Generic;


namespace MeteorMadness
{
    public class BoostItemSmall : Entity
    {
        /// <summary>
        /// Shared by every instance but read only in the constructor, so reassigning it later
        /// doesn't change existing items.
        /// </summary>
        public static Microsoft.Xna.Framework.Graphics.Texture2D MainTexture;

        public BoostItemSmall(Microsoft.Xna.Framework.Vector2 inputPosition)
            : base(inputPosition, new Microsoft.Xna.Framework.Vector2(16.0f, 16.0f))
        {
            this.Type = EntityType.BoostItemSmall;
            this.Layer = RenderLayer.LAYER_FG;
            this.HBox.Type = CollisionType.COL_ITEM;
            this.Mass = 0;
            MainTex = MainTexture;
            GenerateNewID();
        }
    }

    public class BoostItemFill : Entity
    {
        public static Microsoft.Xna.Framework.Graphics.Texture2D MainTexture;

        /// <summary>
        /// Same setup as BoostItemSmall except for a 32×32 size and its own entity type and
        /// texture.
        /// </summary>
        public BoostItemFill(Microsoft.Xna.Framework.Vector2 inputPosition)
            : base(inputPosition, new Microsoft.Xna.Framework.Vector2(32.0f, 32.0f))
        {
            this.Type = EntityType.BoostItemFill;
            this.Layer = RenderLayer.LAYER_FG;
            this.HBox.Type = CollisionType.COL_ITEM;
            this.Mass = 0;
            MainTex = MainTexture;
            GenerateNewID();
        }
    }
    /// <summary>
    /// Pulls any Player within pullDistance toward its centre each update while five particles
    /// drift inward. It raises HoleTriggered the first time a player comes in range while the
    /// black-hole achievement is still unacquired.
    /// </summary>
    public class BlackHole : Entity
    {
        public static Microsoft.Xna.Framework.Graphics.Texture2D MainTexture;
        public static Microsoft.Xna.Framework.Graphics.Texture2D ParticleTexture;

        public delegate void BlackHoleCounterHandler(object sender, EventArgs e);
        public event BlackHoleCounterHandler HoleTriggered;

        /// <summary>
        /// Range in world units, compared against centre-to-centre distance rather than against any
        /// hitbox.
        /// </summary>
        int pullDistance = 150;
        Microsoft.Xna.Framework.Graphics.Texture2D particleTex;

        List<Microsoft.Xna.Framework.Vector2> particleLocations = new List<Microsoft.Xna.Framework.Vector2>();
        /// <summary>
        /// Makes HoleTriggered fire at most once per black hole, even while the player stays in
        /// range.
        /// </summary>
        bool hasTriggered = false;

        Random locationPicker = new Random();

        public BlackHole(Microsoft.Xna.Framework.Vector2 inputPosition)
            : base(inputPosition, new Microsoft.Xna.Framework.Vector2(32.0f,32.0f), new Microsoft.Xna.Framework.Vector2(200.0f, 200.0f))
        {
            this.Type = EntityType.BlackHole;
            this.Layer = RenderLayer.LAYER_BG;
            this.HBox.Type = CollisionType.COL_OTHER;
            this.Mass = 255;
            MainTex = MainTexture;
            particleTex = ParticleTexture;
            GenerateNewID();


            // Seeds five particles at random points in a square around the centre; Random.Next
            // excludes its upper bound, so offsets run from −150 to +149.
            for (int i = 0; i < 5; i++)
            {
                particleLocations.Add(new Microsoft.Xna.Framework.Vector2(locationPicker.Next((int)Position.X - 150, (int)Position.X + 150), locationPicker.Next((int)Position.Y - 150, (int)Position.Y + 150)));
            }
        }


        
        public override void Update(Microsoft.Xna.Framework.GameTime gameTime, List<Entity> entityList)
        {

            base.Update(gameTime, entityList);
            // Spins one degree per update. At 359 it steps to 360, then resets to 0 on the next
            // call, so the angle stays within 0–360.
            if (this.Angle >= 360.0f)
            {
                Angle = 0.0f;
            }
            else
            {
                this.Angle += 1.0f;
            }

            for (int particleIndex = 0; particleIndex < particleLocations.Count; particleIndex++)
            {
                // Direction from centre to particle; subtracting 1.9 times its unit vector moves
                // the particle 1.9 units closer each update.
                Microsoft.Xna.Framework.Vector2 particDir = Microsoft.Xna.Framework.Vector2.Subtract(particleLocations[particleIndex], Position);

                particDir.Normalize();
                particDir = particDir * 1.9f;

                particleLocations[particleIndex] = Microsoft.Xna.Framework.Vector2.Subtract(particleLocations[particleIndex], particDir);

                float distToCenter = Microsoft.Xna.Framework.Vector2.Distance(particleLocations[particleIndex], Position);

                // Once within 1 unit of the centre the particle respawns at a fresh random point
                // in the same square, keeping five in motion.
                if (distToCenter < 1.0f)
                {
                    particleLocations[particleIndex] = new Microsoft.Xna.Framework.Vector2(locationPicker.Next((int)Position.X - 150, (int)Position.X + 150), locationPicker.Next((int)Position.Y - 150, (int)Position.Y + 150));
                }
            }

            foreach (Entity entity in entityList)
            {
                // Only Player entities whose centre is within 150 units are affected; every other
                // entity in the list is ignored.
                if (entity != this && Microsoft.Xna.Framework.Vector2.Distance(Position, entity.Position) <= pullDistance && entity is Player)
                {
                    // The event fires only while the achievement is unacquired and this hole
                    // hasn't fired yet; the pull below applies on every update regardless.
                    if (SaveFile.AchievementList[(int)Achievements.BLACK_HOLE].Acquired == false && hasTriggered == false)
                    {
                        hasTriggered = true;
                        HoleTriggered(this, null);
                    }
                    Player player = (Player)entity;
                    // Same step as the particles: the player moves 1.9 units toward the centre per
                    // update. Example: a player 100 units to the right ends up 98.1 units away.
                    Microsoft.Xna.Framework.Vector2 direction = Microsoft.Xna.Framework.Vector2.Subtract(player.Position, Position);

                    direction.Normalize();
 
                    direction = direction * 1.9f;

                    player.Position = Microsoft.Xna.Framework.Vector2.Subtract(player.Position, direction);
                }
            }
        }

        public override void Draw(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch, Microsoft.Xna.Framework.Vector2 screenPosition, Microsoft.Xna.Framework.Matrix viewMatrix)
        {
            if (!Active)
                return;
            // World to screen by subtracting the camera's world position; viewMatrix is not used
            // here.
            Microsoft.Xna.Framework.Vector2 screenPos = new Microsoft.Xna.Framework.Vector2(this.Position.X - screenPosition.X, this.Position.Y - screenPosition.Y);
            // With the origin at the texture centre, the sprite is centred on Position and rotated
            // by Angle converted from degrees to radians.
            if (MainTex != null)
                spriteBatch.Draw(MainTex, new Microsoft.Xna.Framework.Rectangle((int)screenPos.X, (int)screenPos.Y,
                    (int)RenderSize.X, (int)RenderSize.Y), null, Microsoft.Xna.Framework.Color.White, Microsoft.Xna.Framework.MathHelper.ToRadians(this.Angle),
                    new Microsoft.Xna.Framework.Vector2(MainTex.Width / 2, MainTex.Height / 2), Microsoft.Xna.Framework.Graphics.SpriteEffects.None,
                    0.0f);

            if (particleTex != null)
            {
                foreach (Microsoft.Xna.Framework.Vector2 locs in particleLocations)
                {
                    // Each particle is drawn at its texture's native size, centred on its
                    // location, without rotation.
                    spriteBatch.Draw(particleTex, new Microsoft.Xna.Framework.Rectangle((int)(locs.X - particleTex.Width / 2 - screenPosition.X), (int)(locs.Y - particleTex.Height / 2 - screenPosition.Y), particleTex.Width, particleTex.Height), Microsoft.Xna.Framework.Color.White);
                }
            }
        }
    }
    /// <summary>
    /// Waits 750 units toward smaller Y from its spawn point until a player's hitbox touches the
    /// spawn area. It then takes a speed of (0,−3), starts running base Update and is drawn with a
    /// tail.
    /// </summary>
    public class Comet : Entity
    {
        public static Microsoft.Xna.Framework.Graphics.Texture2D MainTexture;
        public static Microsoft.Xna.Framework.Graphics.Texture2D TailTexture;
        Microsoft.Xna.Framework.Graphics.Texture2D tailTex;
        bool hasTriggered = false;
        public bool HasTriggered
        {
            get { return hasTriggered; }
        }
        /// <summary>
        /// Hitbox rectangle at the spawn position, captured before the shift below; it is never
        /// moved, so the trigger stays where the comet was placed.
        /// </summary>
        Microsoft.Xna.Framework.Rectangle triggerVolume;
        public Comet(Microsoft.Xna.Framework.Vector2 inputPosition)
            : base(inputPosition, new Microsoft.Xna.Framework.Vector2(64.0f,64.0f))
        {
            this.Type = EntityType.Comet;
            this.Layer = RenderLayer.LAYER_MID;
            this.HBox.Type = CollisionType.COL_TAKEDMG;
            this.Mass = 1;
            this.PointValue = 800;
            MainTex = MainTexture;
            tailTex = TailTexture;
            GenerateNewID();
            triggerVolume = this.HBox.Volume;

            // Shifts the comet and its hitbox 750 units toward smaller Y, well clear of the
            // 64-unit trigger area.
            this.Position = new Microsoft.Xna.Framework.Vector2(this.Position.X, this.Position.Y - 750);
            this.HBox.Move(this.Position);
            this.Active = true;

            
        }

        public override void Draw(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch, Microsoft.Xna.Framework.Vector2 screenPosition, Microsoft.Xna.Framework.Matrix viewMatrix)
        {
            // Nothing is drawn before triggering. The tail is horizontally centred on Position
            // with its bottom edge at Position.Y.
            if (hasTriggered && Active)
            {
                spriteBatch.Draw(tailTex, new Microsoft.Xna.Framework.Rectangle((int)(Position.X - tailTex.Width / 2 - screenPosition.X), (int)(Position.Y - tailTex.Height - screenPosition.Y), tailTex.Width, tailTex.Height), Microsoft.Xna.Framework.Color.White);
                base.Draw(spriteBatch, screenPosition, viewMatrix);
            }
        }

        public override void Update(Microsoft.Xna.Framework.GameTime gameTime, List<Entity> entityList)
        {
            // Until a player arrives, base Update is skipped entirely. After the first hit the
            // scan stops and base Update runs on every call.
            if (!hasTriggered)
            {
                foreach (Entity entity in entityList)
                {
                    if (entity != this && entity is Player && triggerVolume.Intersects(entity.HBox.Volume))
                    {
                        hasTriggered = true;
                        this.Speed = new Microsoft.Xna.Framework.Vector2(0.0f, -3.0f);
                        break;
                    }
                }
            }
            if (hasTriggered)
                base.Update(gameTime, entityList);
        }

    }

    /// <summary>
    /// Swings horizontally about its spawn X by one unit per update while spinning one degree per
    /// update.
    /// </summary>
    public class SpikeBall : Entity
    {
        public static Microsoft.Xna.Framework.Graphics.Texture2D MainTexture;
        float centerPoint;
        float horizDistance = 40.0f;
        bool phase;

        public SpikeBall(Microsoft.Xna.Framework.Vector2 inputPosition, Microsoft.Xna.Framework.Content.ContentManager contentManager)
            : base(inputPosition, new Microsoft.Xna.Framework.Vector2(32.0f, 32.0f), new Microsoft.Xna.Framework.Vector2(32.0f, 32.0f))
        {
            this.Type = EntityType.Comet;
            this.Layer = RenderLayer.LAYER_BG;
            this.HBox.Type = CollisionType.COL_BOUNCE;
            this.Mass = 1;
            MainTex = MainTexture;
            UniqueID = HighestUniqueEntityID++;
            Entity.HighestUniqueEntityID++;
            // Centre of the swing, fixed at the spawn X.
            centerPoint = this.Position.X;
            

        }

        public override void Update(Microsoft.Xna.Framework.GameTime gameTime, List<Entity> entityList)
        {
            if (this.Angle >= 360.0f)
            {
                Angle = 0.0f;
            }
            else
            {
                Angle += 1.0f;
            }
            // phase starts false, so it moves left first. Bounds are checked before moving and the
            // turning update doesn't move, so a ball spawned at X=100 goes down to 59, turns,
            // climbs to 141, turns and repeats.
            if (phase)
            {
                if (Position.X > centerPoint + horizDistance)
                    phase = false;
                else
                {
                    Position = new Microsoft.Xna.Framework.Vector2(Position.X + 1.0f, Position.Y);
                    HBox.Move(Position);
                }
            }
            else
            {
                if (Position.X < centerPoint - horizDistance)
                    phase = true;
                else
                {
                    Position = new Microsoft.Xna.Framework.Vector2(Position.X - 1.0f, Position.Y);
                    HBox.Move(Position);
                }
            }
            // Base Update runs after the swing step, with Position and hitbox already set for this
            // frame.
            base.Update(gameTime, entityList);
        }

        public override void Draw(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch, Microsoft.Xna.Framework.Vector2 screenPosition, Microsoft.Xna.Framework.Matrix viewMatrix)
        {
            if (!Active)
                return;
            // Drawn centred on Position and rotated, the same way as the black hole's sprite.
            Microsoft.Xna.Framework.Vector2 screenPos = new Microsoft.Xna.Framework.Vector2(this.Position.X - screenPosition.X, this.Position.Y - screenPosition.Y);
            if (MainTex != null)
                spriteBatch.Draw(MainTex, new Microsoft.Xna.Framework.Rectangle((int)screenPos.X, (int)screenPos.Y,
                    (int)RenderSize.X, (int)RenderSize.Y), null, Microsoft.Xna.Framework.Color.White, Microsoft.Xna.Framework.MathHelper.ToRadians(this.Angle),
                    new Microsoft.Xna.Framework.Vector2(MainTex.Width / 2, MainTex.Height / 2), Microsoft.Xna.Framework.Graphics.SpriteEffects.None,
                    0.0f);
        }
    }
}
