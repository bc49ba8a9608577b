/*
 * Runs a simple particle effect. The emitter spawns a batch of particles at its position on every
 * Update, advances each one by its velocity and spin, and drops those whose life has run out. Each
 * particle carries its own texture, colour, scale and remaining life. Draw renders the live set
 * offset by a screen position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MeteorMadness
{
    public class Particle
    {
        private Texture2D particleTexture;
        public Texture2D ParticleTexture
        {
            get { return particleTexture; }
        }
        private Vector2 position;
        public Vector2 Position
        {
            get { return position; }
        }

        private Vector2 velocity;
        public Vector2 Velocity
        {
            get { return velocity; }
        }

        private float angle;
        public float Angle
        {
            get { return angle; }
        }

        private float angularVelocity;
        public float AngularVelocity
        {
            get { return angularVelocity; }
        }

        private Color particleColor;
        public Color ParticleColor
        {
            get { return particleColor; }
        }

        private float size;
        public float Size
        {
            get { return size; }
        }

        /// <summary>
        /// Counts remaining Update calls, not time.
        /// </summary>
        private int lifeTime;
        public int LifeTime
        {
            get { return lifeTime; }
        }

        public Particle(Texture2D inputTexture, Vector2 inputPosition, Vector2 inputVelocity, float inputAngle, float inputAnglularVelocity, Color inputColor, float inputSize, int inputLifeTime)
        {
            particleTexture = inputTexture;
            position = inputPosition;
            velocity = inputVelocity;
            angle = inputAngle;
            angularVelocity = inputAnglularVelocity;
            particleColor = inputColor;
            size = inputSize;
            lifeTime = inputLifeTime;
        }

        public void Update()
        {
            // Life and motion both advance per update call, independent of elapsed game time.
            lifeTime--;

            position += velocity;
            angle += angularVelocity;
        }

        public void Draw(SpriteBatch spriteBatch, Vector2 screenPosition)
        {
            Rectangle sourceRect = new Rectangle(0, 0, particleTexture.Width, particleTexture.Height);
            // With the origin at the texture centre, rotation and the size scale act about the
            // particle's position.
            Vector2 origin = new Vector2(particleTexture.Width / 2, particleTexture.Height / 2);
            spriteBatch.Draw(particleTexture, position - screenPosition, sourceRect, particleColor, angle, origin, size, SpriteEffects.None, 0.0f);
        }
    }

    public class ParticleEmitter
    {
        public Vector2 Position
        {
            get { return position; }
            set { position = value; }
        }

        /// <summary>
        /// Number of particles spawned per Update call, not a cap on how many exist.
        /// </summary>
        public int total = 10;
        public int Total
        {
            get { return total; }
            set { total = value; }
        }

        Random randomGenerator;
        Vector2 position;

        List<Particle> particleList;
        List<Texture2D> textureList;

        Color primaryColor;

        public ParticleEmitter(List<Texture2D> textures, Vector2 location, Color inputColor)
        {
            position = location;
            textureList = textures;
            particleList = new List<Particle>();
            randomGenerator = new Random();
            primaryColor = inputColor;
        }

        private Particle GenerateNewParticle()
        {
            // Picks one texture uniformly from the list; an empty list throws when indexed.
            Texture2D texture = textureList[randomGenerator.Next(textureList.Count)];
            Vector2 pos = new Vector2(position.X, position.Y);

            //random direction
            Vector2 vel = new Vector2(1.0f * (float)(randomGenerator.NextDouble() * 2 - 1), 1.0f * (float)(randomGenerator.NextDouble() * 2 - 1));

            float ang = 0;
            // Each velocity component is uniform in [−1,1), and spin is in [−0.1,0.1) radians per
            // update; every particle starts unrotated.
            float angularVel = 0.1f * (float)(randomGenerator.NextDouble() * 2 - 1);

            Color col = primaryColor;

            // Scale factor in [0,1), so a particle is drawn at most at texture size and can be
            // nearly invisible.
            float siz = (float)randomGenerator.NextDouble();

            // Next(40) gives 0–39, so lifetime is 20–59 updates.
            int ttl = 20 + randomGenerator.Next(40);

            return new Particle(texture, pos, vel, ang, angularVel, col, siz, ttl);
        }

        public void Update()
        {
            // A particle is first updated in the call that creates it, so one with lifetime 20 is
            // drawn after 19 updates. At the default of 10 per call, about 385 particles are alive
            // at once.
            for (int i = 0; i < total; i++)
            {
                particleList.Add(GenerateNewParticle());
            }

            for (int i = 0; i < particleList.Count(); i++)
            {
                particleList[i].Update();
                if (particleList[i].LifeTime <= 0)
                {
                    // After RemoveAt the next particle slides into index i, so i steps back to
                    // update it too.
                    particleList.RemoveAt(i);
                    i--;
                }
            }
        }

        public void Draw(SpriteBatch spriteBatch, Vector2 screenPosition)
        {
            // Draws in list order, so newer particles are drawn after older ones.
            foreach (Particle p in particleList)
            {
                p.Draw(spriteBatch, screenPosition);
            }
        }
    }
}
