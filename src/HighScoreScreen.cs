// SKELETON
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MeteorMadness
{
    class HighScoreScreen : DrawableGameComponent
    {
        public delegate void HighScoreExitEvent(object sender, EventArgs e);
        public event HighScoreExitEvent Exit;
        public HighScoreScreen(Game game, GraphicsDevice graphicsDevice, HighScoreMode mode, SpriteBatch spriteBatch, SpriteFont font) : base(game) { }
    }
}
