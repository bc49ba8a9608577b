/*
 * Defines the meteor family of animated entities: three meteor sizes and two short-lived
 * fragments. The abstract base sets the shared layer, damage collision type and break sound. It
 * holds one static Random used for speeds, starting frames and fragment lifetimes. Each subclass
 * fixes its size, mass and score, then picks a random animation frame after calling GetFrameCount.
 * SetSpeed gives a meteor with zero X speed a random Y speed whose range depends on mass.
 */
using System;
using System.Collections.Generic;


namespace MeteorMadness
{
    public abstract class Meteor : AnimatedEntity
    {
        public static Microsoft.Xna.Framework.Audio.SoundEffect BreakSound;
        /// <summary>
        /// Static, so all meteors share one generator; instances reach it through SpeedGenerator.
        /// </summary>
        private static Random speedGenerator = new Random();


        public Meteor(Microsoft.Xna.Framework.Vector2 inputPosition, Microsoft.Xna.Framework.Vector2 inputSize)
            : base(inputPosition, inputSize)
        {
            this.Layer = RenderLayer.LAYER_MID;
            this.HBox.ChangeType(CollisionType.COL_TAKEDMG);
            DestructionSound = BreakSound;
        }
        public Random SpeedGenerator { get { return speedGenerator; } }
        /// <summary>
        /// Does nothing in network games. Mass 25 scales the random speed by 0.875, mass 50 by
        /// 0.543, and any other mass by 1.
        /// </summary>
        public static void SetSpeed(ref Meteor operandMeteor)
        {

            if(GameSettings.isNetworkGame)
                return;
            float modifier = 1.0f;
            if(operandMeteor.Mass == 25)
                modifier = 0.875f;
            if (operandMeteor.Mass == 50)
                modifier = 0.543f;
            if (operandMeteor.Speed.X == 0.0f)
            {
                // Y becomes minus a [0,1) value times the modifier, while X is kept. Example: mass
                // 50 with NextDouble 0.5 gives Y = −0.2715.
                operandMeteor.Speed = new Microsoft.Xna.Framework.Vector2(operandMeteor.Speed.X, -(float)speedGenerator.NextDouble()*modifier);
            }
        }
    }
    public class SmallMeteor : Meteor
    {
        public static Microsoft.Xna.Framework.Graphics.Texture2D MainTexture;
        
        public SmallMeteor(Microsoft.Xna.Framework.Vector2 inputPosition)
            : base(inputPosition, new Microsoft.Xna.Framework.Vector2(32.0f,32.0f))
        {
            // Size, mass and points scale together: small is 32×32, 5, 100; medium is 64×64, 25,
            // 200; large is 128×128, 50, 400.
            this.Type = EntityType.SmallMeteor;
            this.Mass = 5;
            this.PointValue = 100;
            MainTex = MainTexture;
            DestructionSound = BreakSound;
            GenerateNewID();
            this.GetFrameCount();
            // Random.Next excludes its upper bound, so the starting frame comes from 0 to
            // TotalFrames − 2.
            this.CurrentFrame = this.SpeedGenerator.Next(0, this.TotalFrames-1);
        }
    }
    public class MediumMeteor : Meteor
    {
        public static Microsoft.Xna.Framework.Graphics.Texture2D MainTexture;
        public MediumMeteor(Microsoft.Xna.Framework.Vector2 inputPosition)
            : base(inputPosition, new Microsoft.Xna.Framework.Vector2(64.0f,64.0f))
        {
            this.Type = EntityType.MediumMeteor;
            this.Mass = 25;
            this.PointValue = 200;
            MainTex = MainTexture;
            DestructionSound = BreakSound;
            GenerateNewID();
            this.GetFrameCount();
            this.CurrentFrame = this.SpeedGenerator.Next(0, this.TotalFrames-1);
        }
    }
    public class LargeMeteor : Meteor
    {
        public static Microsoft.Xna.Framework.Graphics.Texture2D MainTexture;
        
        public LargeMeteor(Microsoft.Xna.Framework.Vector2 inputPosition)
            : base(inputPosition, new Microsoft.Xna.Framework.Vector2(128.0f,128.0f))
        {
            this.Type = EntityType.LargeMeteor;
            this.Mass = 50;
            this.PointValue = 400;
            MainTex = MainTexture;
            DestructionSound = BreakSound;
            GenerateNewID();
            this.GetFrameCount();
            this.CurrentFrame = this.SpeedGenerator.Next(0, this.TotalFrames-1);
        }

        
    }

    /// <summary>
    /// Light-grey debris with collision type COL_OTHER in place of the base's COL_TAKEDMG. It
    /// drifts in a random direction and removes itself after one or two seconds.
    /// </summary>
    public class MeteorFragment : Meteor
    {
        TimeSpan spawnTime;
        TimeSpan destroyTime;

        public MeteorFragment(Microsoft.Xna.Framework.Vector2 inputPosition, Microsoft.Xna.Framework.Content.ContentManager contentManager, Microsoft.Xna.Framework.Content.ContentManager soundContentManager, TimeSpan spawnTime)
            : base(inputPosition,new Microsoft.Xna.Framework.Vector2(32.0f, 32.0f))
        {
            this.Mass = 50;
            this.PointValue = 400;
            // Loads its texture through the given content manager for each instance instead of
            // using a static texture.
            this.MainTex = contentManager.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("gfx/obstacles/meteorfrag");
            this.HBox.ChangeType(CollisionType.COL_OTHER);
            this.UniqueID = -1;
            this.GetFrameCount();
            this.CurrentFrame = this.SpeedGenerator.Next(0, this.TotalFrames-1);
            this.OverlayColor = Microsoft.Xna.Framework.Color.LightGray;
            this.spawnTime = spawnTime;
            // Next(1, 3) returns 1 or 2, so the fragment lives one or two whole seconds after
            // spawnTime.
            destroyTime = spawnTime.Add(new TimeSpan(0, 0, this.SpeedGenerator.Next(1, 3)));

            float speedMod = 1.0f;
            if (this.SpeedGenerator.Next(0, 100) >= 50)
                speedMod = -1.0f;
            // X speed has magnitude below 1, with a sign set by the 50/50 roll; Y speed is in
            // [0,1) and never negative.
            this.Speed = new Microsoft.Xna.Framework.Vector2((float)SpeedGenerator.NextDouble() * speedMod, (float)SpeedGenerator.NextDouble());
        }
        

        public override void Update(Microsoft.Xna.Framework.GameTime gameTime, List<Entity> entityList)
        {
            base.Update(gameTime, entityList);
            // Compared against total game time, so spawnTime must come from the same clock; the
            // spin below still runs in the call that removes it.
            if (gameTime.TotalGameTime > destroyTime)
                this.Remove();
            if (this.Angle >= 360.0f)
            {
                Angle = 0.0f;
            }
            else
            {
                this.Angle += 1.0f;
            }
        }
    }

    /// <summary>
    /// Same as MeteorFragment but 64×64, using the full meteor texture, with X speed magnitude up
    /// to 2.
    /// </summary>
    public class MeteorFragmentLarge : Meteor
    {
        TimeSpan spawnTime;
        TimeSpan destroyTime;

        public MeteorFragmentLarge(Microsoft.Xna.Framework.Vector2 inputPosition, Microsoft.Xna.Framework.Content.ContentManager contentManager, Microsoft.Xna.Framework.Content.ContentManager soundContentManager, TimeSpan spawnTime)
            : base(inputPosition, new Microsoft.Xna.Framework.Vector2(64.0f, 64.0f))
        {
            this.Mass = 50;
            this.PointValue = 400;
            this.MainTex = contentManager.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("gfx/obstacles/meteor");
            this.HBox.ChangeType(CollisionType.COL_OTHER);
            this.UniqueID = -1;
            this.GetFrameCount();
            this.CurrentFrame = this.SpeedGenerator.Next(0, this.TotalFrames - 1);
            this.OverlayColor = Microsoft.Xna.Framework.Color.LightGray;
            this.spawnTime = spawnTime;
            destroyTime = spawnTime.Add(new TimeSpan(0, 0, this.SpeedGenerator.Next(1, 3)));

            float speedMod = 2.0f;
            if (this.SpeedGenerator.Next(0, 100) >= 50)
                speedMod = -2.0f;
            this.Speed = new Microsoft.Xna.Framework.Vector2((float)SpeedGenerator.NextDouble() * speedMod, (float)SpeedGenerator.NextDouble());
        }


        public override void Update(Microsoft.Xna.Framework.GameTime gameTime, List<Entity> entityList)
        {
            base.Update(gameTime, entityList);
            if (gameTime.TotalGameTime > destroyTime)
                this.Remove();
            if (this.Angle >= 360.0f)
            {
                Angle = 0.0f;
            }
            else
            {
                this.Angle += 1.0f;
            }
        }
    }
}
