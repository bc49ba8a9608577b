// SKELETON
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace MeteorMadness
{
    public class VerticalCenteredMenu
    {
        public event EventHandler MenuSelect;
        public int SelectedIndex { get { return 0; } }
        public VerticalCenteredMenu(GraphicsDevice graphicsDevice, string title, int width, int height, Color background, Color border) { }
        public void AddItem(string name, ContentManager content, string asset) { }
        public void SetSelectSound(SoundEffect sound) { }
        public void SelectNextItem() { }
        public void SelectPreviousItem() { }
        public void SelectItem() { MenuSelect(this, EventArgs.Empty); }
        public void ChangeMenuTitle(string title) { }
        public void Draw(SpriteBatch spriteBatch, SpriteFont font) { }
    }
}
