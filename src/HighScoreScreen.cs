using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace MeteorMadness
{
    /// <summary>
    /// Shows the top-score table, or first lets the player type a name for the score of the arcade
    /// run that just ended and then shows the table with it. Raises Exit when the player leaves.
    /// </summary>
    class HighScoreScreen : DrawableGameComponent
    {
        public delegate void HighScoreExitEvent(object sender, EventArgs e);
        public event HighScoreExitEvent Exit;

        /// <summary>
        /// The characters the gamepad's Up and Down step through, starting from the blank.
        /// </summary>
        private const string nameCharacters = " ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";

        /// <summary>
        /// The table keeps this many rows; Main's qualifying check uses the same count.
        /// </summary>
        internal const int tableRows = 20;

        private SpriteBatch spriteBatch;
        private SpriteFont menuFont;

        private KeyWrapper keyController = new KeyWrapper();
        private Controller playerOneController = new Controller(1);

        private HighScoreMode mode;

        /// <summary>
        /// The name being typed, padded with spaces. A new array for each screen, so the entry
        /// added on confirming shares it with no other row.
        /// </summary>
        private char[] playerName = new char[8];
        private int cursorIndex;

        /// <summary>
        /// A white pixel, tinted when drawn, for the window and the lines.
        /// </summary>
        private Texture2D boxTex;

        int horizontalOffset;
        int verticalOffset;

        public HighScoreScreen(Game game, GraphicsDevice graphicsDevice, HighScoreMode mode, SpriteBatch spriteBatch, SpriteFont font)
            : base(game)
        {
            this.mode = mode;
            this.spriteBatch = spriteBatch;
            menuFont = font;

            for (int i = 0; i < playerName.Length; i++)
                playerName[i] = ' ';

            boxTex = ColorTexture.Create(graphicsDevice, Color.White);

            // These offsets centre an 800x600 window on the screen.
            horizontalOffset = RendererSettings.HorizontalResolution / 2 - 400;
            verticalOffset = RendererSettings.VerticalResolution / 2 - 300;

            GameStatistics.SortScores();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            keyController.Update();
            playerOneController.Update();

            if (mode == HighScoreMode.MODE_SHOW)
            {
                if (keyController.KeyReleased(Keys.Enter) || playerOneController.AButtonReleased() ||
                    keyController.KeyReleased(Keys.Escape) || playerOneController.BButtonReleased())
                {
                    Exit(this, null);
                }
                return;
            }

            if (keyController.KeyReleased(Keys.Enter) || playerOneController.AButtonReleased())
            {
                AddEntry();
                return;
            }
            // Backing out of name entry leaves without recording the score.
            if (keyController.KeyReleased(Keys.Escape) || playerOneController.BButtonReleased())
            {
                Exit(this, null);
                return;
            }

            // A typed letter or digit fills the current place and moves on to the next.
            for (Keys key = Keys.A; key <= Keys.Z; key++)
            {
                if (keyController.KeyReleased(key))
                    TypeCharacter((char)('A' + (key - Keys.A)));
            }
            for (Keys key = Keys.D0; key <= Keys.D9; key++)
            {
                if (keyController.KeyReleased(key))
                    TypeCharacter((char)('0' + (key - Keys.D0)));
            }
            for (Keys key = Keys.NumPad0; key <= Keys.NumPad9; key++)
            {
                if (keyController.KeyReleased(key))
                    TypeCharacter((char)('0' + (key - Keys.NumPad0)));
            }
            if (keyController.KeyReleased(Keys.Back) && cursorIndex > 0)
            {
                cursorIndex--;
                playerName[cursorIndex] = ' ';
            }

            if (keyController.KeyReleased(Keys.Up) || playerOneController.DUpReleased() || playerOneController.LStickUpReleased())
            {
                StepCharacter(1);
            }
            if (keyController.KeyReleased(Keys.Down) || playerOneController.DDownReleased() || playerOneController.LStickDownReleased())
            {
                StepCharacter(-1);
            }
            if ((keyController.KeyReleased(Keys.Left) || playerOneController.DLeftReleased() || playerOneController.LStickLeftReleased()) && cursorIndex > 0)
            {
                cursorIndex--;
            }
            if ((keyController.KeyReleased(Keys.Right) || playerOneController.DRightReleased() || playerOneController.LStickRightReleased()) && cursorIndex < playerName.Length - 1)
            {
                cursorIndex++;
            }
        }

        /// <summary>
        /// Puts a character at the cursor and moves the cursor on; at the last place it stays put.
        /// </summary>
        private void TypeCharacter(char character)
        {
            playerName[cursorIndex] = character;
            if (cursorIndex < playerName.Length - 1)
                cursorIndex++;
        }

        /// <summary>
        /// Moves the character at the cursor one step through nameCharacters, wrapping at both ends.
        /// </summary>
        private void StepCharacter(int step)
        {
            int index = nameCharacters.IndexOf(playerName[cursorIndex]);
            index = (index + step + nameCharacters.Length) % nameCharacters.Length;
            playerName[cursorIndex] = nameCharacters[index];
        }

        /// <summary>
        /// Adds the run's score under the typed name, keeps the best twenty rows, saves high.bin and
        /// switches to showing the table.
        /// </summary>
        private void AddEntry()
        {
            GameStatistics.LeaderBoardEntries.Add(new LeaderboardEntry(GameSettings.ArcadeScore, playerName, GameSettings.Skill));
            GameStatistics.SortScores();
            if (GameStatistics.LeaderBoardEntries.Count > tableRows)
                GameStatistics.LeaderBoardEntries.RemoveRange(tableRows, GameStatistics.LeaderBoardEntries.Count - tableRows);
            GameStatistics.SaveLeaderBoard();
            mode = HighScoreMode.MODE_SHOW;
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            spriteBatch.Begin();
            // Sprites are queued until End, so this clear still lands beneath the window.
            spriteBatch.GraphicsDevice.Clear(Color.Black);

            spriteBatch.Draw(boxTex, new Rectangle(98 + horizontalOffset, 18 + verticalOffset, 604, 564), new Color(141, 5, 5));
            spriteBatch.Draw(boxTex, new Rectangle(100 + horizontalOffset, 20 + verticalOffset, 600, 560), new Color(20, 20, 40));

            if (mode == HighScoreMode.MODE_ENTER)
                DrawNameEntry();
            else
                DrawTable();

            spriteBatch.End();
        }

        private void DrawCentred(string text, int y, Color color)
        {
            spriteBatch.DrawString(menuFont, text, new Vector2(400 + horizontalOffset - (int)(menuFont.MeasureString(text).X / 2), y + verticalOffset), color);
        }

        private void DrawNameEntry()
        {
            DrawCentred("New High Score!", 120, Color.White);
            DrawCentred("Score: " + GameSettings.ArcadeScore + "   Level: " + GameSettings.Skill, 170, Color.White);

            // Eight places 40 pixels apart, the current one underlined.
            for (int i = 0; i < playerName.Length; i++)
            {
                int x = 400 - 160 + i * 40 + horizontalOffset;
                string character = playerName[i].ToString();
                spriteBatch.DrawString(menuFont, character, new Vector2(x + 20 - (int)(menuFont.MeasureString(character).X / 2), 260 + verticalOffset), Color.White);
                spriteBatch.Draw(boxTex, new Rectangle(x + 6, 290 + verticalOffset, 28, 3), i == cursorIndex ? Color.Red : Color.Gray);
            }

            DrawCentred("Type your name, Enter to confirm", 360, Color.LightGray);
            DrawCentred("Pad: Up/Down letter, Left/Right move, A confirm", 390, Color.LightGray);
        }

        private void DrawTable()
        {
            DrawCentred("High Scores", 35, Color.White);

            spriteBatch.DrawString(menuFont, "Rank", new Vector2(150 + horizontalOffset, 75 + verticalOffset), Color.LightGray);
            spriteBatch.DrawString(menuFont, "Name", new Vector2(240 + horizontalOffset, 75 + verticalOffset), Color.LightGray);
            spriteBatch.DrawString(menuFont, "Score", new Vector2(520 + horizontalOffset - menuFont.MeasureString("Score").X, 75 + verticalOffset), Color.LightGray);
            spriteBatch.DrawString(menuFont, "Level", new Vector2(570 + horizontalOffset, 75 + verticalOffset), Color.LightGray);
            spriteBatch.Draw(boxTex, new Rectangle(140 + horizontalOffset, 97 + verticalOffset, 520, 2), new Color(141, 5, 5));

            // One row every 22 pixels below the header line.
            for (int i = 0; i < GameStatistics.LeaderBoardEntries.Count && i < tableRows; i++)
            {
                LeaderboardEntry entry = GameStatistics.LeaderBoardEntries[i];
                int y = 105 + i * 22 + verticalOffset;
                string score = entry.ScoreValue.ToString();
                spriteBatch.DrawString(menuFont, (i + 1).ToString() + ".", new Vector2(150 + horizontalOffset, y), Color.White);
                spriteBatch.DrawString(menuFont, new string(entry.PlayerName, 0, 8), new Vector2(240 + horizontalOffset, y), Color.White);
                spriteBatch.DrawString(menuFont, score, new Vector2(520 + horizontalOffset - menuFont.MeasureString(score).X, y), Color.White);
                spriteBatch.DrawString(menuFont, entry.MaxLevel.ToString(), new Vector2(570 + horizontalOffset, y), Color.White);
            }
        }
    }
}
