/*
 * Keeps an integer rectangle centred on an entity's position, plus a collision category; Move
 * recentres it without resizing.
 */
using System;


namespace MeteorMadness
{
    public class HitBox
    {
        private Microsoft.Xna.Framework.Rectangle volume;
        private CollisionType type;

        public Microsoft.Xna.Framework.Rectangle Volume
        {
            get { return volume; }
            set { volume = value; }
        }
        public CollisionType Type
        {
            get { return type; }
            set { type = value; }
        }

        public HitBox(Microsoft.Xna.Framework.Vector2 position, Microsoft.Xna.Framework.Vector2 size, CollisionType inputType)
        {
            // Position is the centre, so the corner sits half the size up and left, truncated to
            // int. Example: position (100,50) and size (32,16) give X=84, Y=42, 32×16.
            volume = new Microsoft.Xna.Framework.Rectangle((int)(position.X - size.X / 2.0f), (int)(position.Y - size.Y / 2.0f), (int)size.X, (int)size.Y);
            type = inputType;
        }

        public void Move(Microsoft.Xna.Framework.Vector2 position)
        {
            // Half-width uses integer division, so a width of 33 puts the left edge 16 units left
            // of centre.
            volume = new Microsoft.Xna.Framework.Rectangle((int)(position.X - volume.Width/2), (int)(position.Y - volume.Height/2), volume.Width, volume.Height);
        }

        public void ChangeType(CollisionType inputType)
        {
            type = inputType;
        }
    }
}
