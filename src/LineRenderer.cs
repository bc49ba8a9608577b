/*
 * Adds a SpriteBatch extension that draws a line by rotating and stretching a texture between two
 * points.
 */
using System;


namespace MeteorMadness
{
    public static class LineRenderer
    {
        public static void DrawLine(this Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch, Microsoft.Xna.Framework.Graphics.Texture2D texture, Microsoft.Xna.Framework.Vector2 start, Microsoft.Xna.Framework.Vector2 end)
        {
            // With the origin at the left-middle, the texture starts at start. Example: a 10-wide
            // texture spanning 100 units gets x-scale 10; its height sets the thickness.
            spriteBatch.Draw(texture, start, null, Microsoft.Xna.Framework.Color.White, (float)Math.Atan2(end.Y - start.Y, end.X - start.X), new Microsoft.Xna.Framework.Vector2(0, texture.Height / 2f), new Microsoft.Xna.Framework.Vector2(Microsoft.Xna.Framework.Vector2.Distance(start, end) / texture.Width, 1), Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0);
        }
    }
}
