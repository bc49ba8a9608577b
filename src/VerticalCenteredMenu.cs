using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace MeteorMadness
{
    /// <summary>
    /// A box centred on the screen with a title and a column of item textures, used as the pause
    /// menu. The owner feeds it input and handles MenuSelect by reading SelectedIndex.
    /// </summary>
    public class VerticalCenteredMenu
    {
        public delegate void MenuSelectEvent(object sender, EventArgs e);
        public event MenuSelectEvent MenuSelect;

        private string title;
        private Rectangle box;
        private int borderSize = 4;
        private Texture2D backgroundTex;
        private Texture2D borderTex;
        private SoundEffect selectSound;
        private List<MenuItem> menuItems = new List<MenuItem>();

        private int selectedIndex = 0;
        public int SelectedIndex
        {
            get { return selectedIndex; }
        }

        public VerticalCenteredMenu(GraphicsDevice graphicsDevice, string title, int width, int height, Color backgroundColor, Color borderColor)
        {
            this.title = title;
            box = new Rectangle(RendererSettings.HorizontalResolution / 2 - width / 2,
                RendererSettings.VerticalResolution / 2 - height / 2, width, height);
            backgroundTex = ColorTexture.Create(graphicsDevice, backgroundColor);
            borderTex = ColorTexture.Create(graphicsDevice, borderColor);
        }

        /// <summary>
        /// Items are indexed in the order they are added.
        /// </summary>
        public void AddItem(string name, ContentManager content, string asset)
        {
            menuItems.Add(new MenuItem(name, content.Load<Texture2D>(asset)));
        }

        public void SetSelectSound(SoundEffect sound)
        {
            selectSound = sound;
        }

        public void ChangeMenuTitle(string title)
        {
            this.title = title;
        }

        /// <summary>
        /// Moves down by one, wrapping from the last item to the first.
        /// </summary>
        public void SelectNextItem()
        {
            selectedIndex = (selectedIndex + 1) % menuItems.Count;
            PlaySelectSound();
        }

        /// <summary>
        /// Moves up by one, wrapping from the first item to the last.
        /// </summary>
        public void SelectPreviousItem()
        {
            selectedIndex = (selectedIndex + menuItems.Count - 1) % menuItems.Count;
            PlaySelectSound();
        }

        public void SelectItem()
        {
            MenuSelect(this, EventArgs.Empty);
        }

        private void PlaySelectSound()
        {
            if (selectSound != null)
            {
                selectSound.Play();
            }
        }

        /// <summary>
        /// Draws inside the caller's Begin and End: the bordered box, the title at its top, then
        /// the items stacked and centred, the selected one white and the others dark grey.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, SpriteFont font)
        {
            spriteBatch.Draw(borderTex, box, Color.White);
            spriteBatch.Draw(backgroundTex, new Rectangle(box.X + borderSize, box.Y + borderSize,
                box.Width - borderSize * 2, box.Height - borderSize * 2), Color.White);

            Vector2 titleSize = font.MeasureString(title);
            spriteBatch.DrawString(font, title, new Vector2(box.Center.X - titleSize.X / 2, box.Y + 16), Color.White);

            int itemsHeight = 0;
            foreach (MenuItem item in menuItems)
                itemsHeight += item.Texture.Height + 8;

            int y = box.Y + 16 + (int)titleSize.Y + (box.Height - 16 - (int)titleSize.Y - itemsHeight) / 2;
            for (int i = 0; i < menuItems.Count; i++)
            {
                Texture2D texture = menuItems[i].Texture;
                spriteBatch.Draw(texture, new Vector2(box.Center.X - texture.Width / 2, y),
                    i == selectedIndex ? Color.White : Color.DarkGray);
                y += texture.Height + 8;
            }
        }
    }
}
