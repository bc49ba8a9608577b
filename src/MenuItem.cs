using Microsoft.Xna.Framework.Graphics;

namespace MeteorMadness
{
    /// <summary>
    /// One entry of a menu: the name its handlers compare against and the texture drawn for it.
    /// </summary>
    public class MenuItem
    {
        private string name;
        public string Name
        {
            get { return name; }
        }

        private Texture2D texture;
        public Texture2D Texture
        {
            get { return texture; }
        }

        public MenuItem(string name, Texture2D texture)
        {
            this.name = name;
            this.texture = texture;
        }
    }
}
