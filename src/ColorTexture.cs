/*
 * Builds solid-colour textures by filling every pixel of a new Texture2D with one colour. The two
 * shorter overloads make a 1×1 texture.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MeteorMadness
{
    public class ColorTexture
    {
        public static Texture2D Create(GraphicsDevice graphicsDevice)
        {
            // default(Color) is all zeros, so after the alpha reset below this yields one opaque
            // black pixel.
            return Create(graphicsDevice, 1, 1, default(Color));
        }
        public static Texture2D Create(GraphicsDevice graphicsDevice, Color color)
        {
            return Create(graphicsDevice, 1, 1, color);
        }
        public static Texture2D Create(GraphicsDevice graphicsDevice, int width, int height, Color color)
        {
            var texture = new Texture2D(graphicsDevice, width, height);
            var count = width * height;
            var colors = new Color[count];
            // ToVector3 keeps only RGB and the Vector3 constructor sets full alpha, so every pixel
            // is opaque whatever alpha was passed.
            for (int i = 0; i < count; i++) { colors[i] = new Color(color.ToVector3()); }
            texture.SetData(colors);
            return texture;
        }
    }
}
