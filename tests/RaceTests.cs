/*
 * Plays races through the harness: the pause menu, a split-screen finish, steering, boost and
 * shield, level building and the arcade run, together with direct checks of entity damage, line
 * drawing and controller state. Races are started by StartRace, and tests that wait for a finish
 * hold the forward keys and run until GameMain's private flag is set, with a limit so a race that
 * never ends fails instead of hanging. Statics in GameSettings carry over between tests, so each
 * test sets the flags it relies on.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace MeteorMadness.Tests
{
    public class RaceTests
    {
        /// <summary>
        /// Starts a race from the main menu with tutorials off and both players on the keyboard.
        /// </summary>
        internal static GameHarness StartRace(string mode, string entry, uint skill)
        {
            // The caller owns the returned harness and disposes of it with using.
            GameHarness harness = new GameHarness();
            GameSettings.ShowTutorials = false;
            GameSettings.PlayerOneControl = ControlInput.CONTROL_KEYBOARD;
            GameSettings.PlayerTwoControl = ControlInput.CONTROL_KEYBOARD;
            // Skill is set before choosing, because the skill screen and the race both start from
            // this value.
            GameSettings.Skill = skill;
            harness.Choose(mode, entry);
            // Entries that show the skill screen first, such as Practice, are confirmed with Enter
            // at the skill already set; others go straight to the race.
            if (harness.Screen<SkillScreen>() != null)
                harness.Press(Keys.Enter);
            Assert.NotNull(harness.Screen<GameMain>());
            return harness;
        }

        /// <summary>
        /// Reads one of GameMain's private Player fields, such as "playerOne" or "playerTwo", from
        /// the screen running now.
        /// </summary>
        private static Player Ship(GameHarness harness, string name)
        {
            return GameHarness.Field<Player>(harness.Screen<GameMain>(), name);
        }

        [Fact]
        public void PauseMenuResumesAndExitsToTheMenu()
        {
            using (GameHarness harness = StartRace("Single", "Practice", 1))
            {
                GameMain game = harness.Screen<GameMain>();
                VerticalCenteredMenu pauseMenu = GameHarness.Field<VerticalCenteredMenu>(game, "pauseMenu");
                // A few frames pass first so the race is running when Escape pauses it.
                harness.Frames(5);
                harness.Press(Keys.Escape);
                Assert.True(GameHarness.Field<bool>(game, "paused"));
                // Player two's height is noted before Down is pressed twice, so the later equality
                // shows that while paused neither the race nor the Down key moves the ship.
                float y = Ship(harness, "playerTwo").Position.Y;
                harness.Press(Keys.Down);
                Assert.Equal(1, pauseMenu.SelectedIndex);
                harness.Press(Keys.Down);
                // Two Down presses from entry 0 wrap back to 0, so the pause menu has two entries.
                Assert.Equal(0, pauseMenu.SelectedIndex);
                Assert.Equal(y, Ship(harness, "playerTwo").Position.Y);

                // Entry 0 resumes the race.
                harness.Press(Keys.Enter);
                Assert.False(GameHarness.Field<bool>(game, "paused"));
                harness.Press(Keys.Escape);
                // Up from entry 0 wraps to entry 1, which exits to the main menu.
                harness.Press(Keys.Up);
                harness.Press(Keys.Enter);
                Assert.Null(harness.Screen<GameMain>());
                Assert.NotNull(harness.Screen<MainMenu>());
            }
        }

        [Fact]
        public void SplitScreenRaceCountsTheMatch()
        {
            using (GameHarness harness = StartRace("2 Player Vs.", "Split Screen", 1))
            {
                // The counter is read first so the check below is relative to whatever earlier
                // tests left.
                int matches = GameStatistics.MatchesFinished;
                GameMain game = harness.Screen<GameMain>();
                // Both players are on the keyboard, so Up and W are held together to drive each
                // ship forward until the race finishes.
                harness.Hold(Keys.Up, true);
                harness.Hold(Keys.W, true);
                harness.RunUntil(() => GameHarness.Field<bool>(game, "finished"), 20000);
                harness.Hold(Keys.Up, false);
                harness.Hold(Keys.W, false);
                Assert.Equal(matches + 1, GameStatistics.MatchesFinished);

                // The result screen takes input after a second; Enter returns to the menu.
                harness.Wait(TimeSpan.FromSeconds(1.1));
                harness.Press(Keys.Enter);
                // The menu comes back with the mode that started the race still selected.
                Assert.Equal("2 Player Vs.", harness.MenuSelection());
            }
        }
    
        [Fact]
        public void ShipSteersBoostsAndShieldsAndTheProgressBarFollows()
        {
            using (GameHarness harness = StartRace("Single", "Practice", 1))
            {
                GameMain game = harness.Screen<GameMain>();
                Player ship = Ship(harness, "playerOne");
                // Twenty frames of Right must leave the ship further right than it began.
                float x = ship.Position.X;
                harness.Hold(Keys.Right, true);
                harness.Frames(20);
                harness.Hold(Keys.Right, false);
                Assert.True(ship.Position.X > x);

                // Boosting must drain the energy gauge within twenty frames of holding Up.
                int energy = ship.EnergyGague;
                harness.Hold(Keys.Up, true);
                harness.Frames(20);
                Assert.True(ship.BoostFlag);
                Assert.True(ship.EnergyGague < energy);
                harness.Hold(Keys.Up, false);
                harness.Hold(Keys.Down, true);
                // Two frames of Down are enough to raise the shield.
                harness.Frames(2);
                Assert.True(GameHarness.Field<bool>(ship, "shieldActiveFlag"));
                harness.Hold(Keys.Down, false);

                // The icons start near 100 (the bottom of the bar) and fall as the ships climb.
                harness.RunUntil(() => ship.Position.Y < -600, 5000);
                // Between the start and the finish the percentage lies strictly inside 1 to 99.
                int p1 = GameHarness.Field<int>(game, "p1Percentage");
                Assert.InRange(p1, 1, 99);
                harness.RunUntil(() => ship.Position.Y < -1800, 5000);
                Assert.True(GameHarness.Field<int>(game, "p1Percentage") < p1);
            }
        }

        [Fact]
        public void LevelsMixInHeavyCellsAndASkillPastTheNumberedTracksWrapsAround()
        {
            // Five tracks numbered from zero, level0 to level4, made from the shipped level1.
            string tracks = Path.Combine(AppContext.BaseDirectory, "Content/snd/bgm/Level");
            // Four copies plus the shipped level1 give five numbered tracks, so skill 5 is one
            // past the last number.
            string[] copies = { "level0", "level2", "level3", "level4" };
            foreach (string copy in copies)
            {
                // Copies overwrite, so files left by an earlier run do not stop this one.
                File.Copy(Path.Combine(tracks, "level1.xnb"), Path.Combine(tracks, copy + ".xnb"), true);
                File.Copy(Path.Combine(tracks, "level1_b.xnb"), Path.Combine(tracks, copy + "_b.xnb"), true);
            }
            try
            {
                // Skill 5 starts a practice race beyond the numbered tracks.
                using (GameHarness harness = StartRace("Single", "Practice", 5))
                {
                    LevelData level = GameHarness.Field<LevelData>(harness.Screen<GameMain>(), "levelData");
                    // The generated level holds at least one heavy cell.
                    Assert.Contains(level.CellList, cell => cell.Density == CellDensity.DENSITY_HEAVY);
                }
            }
            finally
            {
                // The copies are deleted even when the test fails, so later tests see only the
                // shipped tracks.
                foreach (string copy in copies)
                {
                    File.Delete(Path.Combine(tracks, copy + ".xnb"));
                    File.Delete(Path.Combine(tracks, copy + "_b.xnb"));
                }
            }
        }

        [Fact]
        public void AHitCountsMassDownAndAnEntityWithNoMassLeftIsDestroyed()
        {
            // A static flag that races may leave set; it is cleared so the entity is damaged as in
            // a local game.
            GameSettings.isNetworkGame = false;
            Entity entity = new Entity(Vector2.Zero, new Vector2(16, 16));
            // A hit lowers the mass by one, from 2 to 1, and the entity stays active.
            entity.Mass = 2;
            entity.TakeDamage(false, false, true);
            Assert.True(entity.Active);
            Assert.Equal(1, entity.Mass);

            // With no mass left the same hit deactivates the entity.
            entity.Mass = 0;
            entity.TakeDamage(false, false, true);
            Assert.False(entity.Active);
        }

        [Fact]
        public void ALineFromAWideTextureEndsAtItsEndPoint()
        {
            using (GameHarness harness = new GameHarness())
            {
                GraphicsDevice device = harness.Game.GraphicsDevice;
                // A 64 by 8 target and a 4 by 2 white texture, so the drawn line comes from a
                // texture wider than one pixel.
                using (RenderTarget2D target = new RenderTarget2D(device, 64, 8))
                using (Texture2D texture = ColorTexture.Create(device, 4, 2, Color.White))
                using (SpriteBatch spriteBatch = new SpriteBatch(device))
                {
                    device.SetRenderTarget(target);
                    device.Clear(Color.Black);
                    spriteBatch.Begin();
                    spriteBatch.DrawLine(texture, new Vector2(8, 4), new Vector2(24, 4));
                    spriteBatch.End();
                    device.SetRenderTarget(null);

                    Color[] pixels = new Color[64 * 8];
                    // Pixel index is row * 64 + column: 4 * 64 + 20 is (20, 4), inside the line
                    // from x 8 to 24, and 4 * 64 + 40 is (40, 4), beyond its end and still black.
                    target.GetData(pixels);
                    Assert.Equal(Color.White, pixels[4 * 64 + 20]);
                    Assert.Equal(Color.Black, pixels[4 * 64 + 40]);
                }
            }
        }

        [Fact]
        public void ThePadsOldThumbsticksAreThePreviousUpdatesReading()
        {
            using (GameHarness harness = new GameHarness())
            using (VirtualPad pad = new VirtualPad(harness))
            {
                // The virtual pad is made after the harness has started the game and is disposed
                // before it, so the Controller reads it as a plugged-in pad.
                Controller controller = new Controller(1);
                // Axis 0 is the left stick's X; at its maximum the first Update reads the stick
                // pushed right.
                pad.Axis(0, short.MaxValue);
                controller.Update();
                pad.Axis(0, 0);
                controller.Update();
                // After centring the stick and a second Update, the current reading is zero while
                // the old one keeps the first, still well above zero.
                Assert.Equal(0, controller.ThumbSticksState.Left.X);
                Assert.True(controller.ThumbSticksOld.Left.X > 0.5f);
            }
        }

        [Fact]
        public void ArcadeShowsTheTutorialMovesOnAfterAWinAndEndsTheRunAfterALoss()
        {
            using (GameHarness harness = new GameHarness())
            {
                // Tutorials on, so the arcade run opens with the tutorial running.
                GameSettings.ShowTutorials = true;
                GameSettings.PlayerOneControl = ControlInput.CONTROL_KEYBOARD;
                harness.Choose("Single", "Arcade");
                GameMain game = harness.Screen<GameMain>();
                Assert.Equal(1U, GameSettings.Skill);
                Assert.True(GameHarness.Field<bool>(game, "tutorialRunning"));
                // Waits 2.1 seconds before Enter closes the tutorial.
                harness.Wait(TimeSpan.FromSeconds(2.1));
                harness.Press(Keys.Enter);
                Assert.False(GameHarness.Field<bool>(game, "tutorialRunning"));

                harness.Hold(Keys.Up, true);
                harness.RunUntil(() => GameHarness.Field<bool>(game, "finished"), 20000);
                harness.Hold(Keys.Up, false);
                Assert.Equal("PLAYER1", GameHarness.Field<object>(game, "winningPlayer").ToString());
                // The meteors drilled on the way scored; the bonuses come with the next level.
                ulong score = GameSettings.ArcadeScore;
                Assert.True(score > 0);
                // Past the result screen's one-second delay, Enter goes on to level 2 and adds the
                // bonuses to the score.
                harness.Wait(TimeSpan.FromSeconds(1.1));
                harness.Press(Keys.Enter);
                Assert.Equal(2U, GameSettings.Skill);
                Assert.True(GameSettings.ArcadeScore > score);

                // Idle, the CPU wins: Space spends a replay token on the same level, then Enter
                // after the next loss ends the run.
                harness.RunUntil(() => GameHarness.Field<bool>(game, "finished"), 20000);
                Assert.Equal("PLAYER2", GameHarness.Field<object>(game, "winningPlayer").ToString());
                harness.Wait(TimeSpan.FromSeconds(1.1));
                harness.Press(Keys.Space);
                // Space leaves two replay tokens and keeps skill 2, so the same level is raced
                // again.
                Assert.Equal(2, GameHarness.Field<int>(game, "replayTokens"));
                Assert.Equal(2U, GameSettings.Skill);
                harness.RunUntil(() => GameHarness.Field<bool>(game, "finished"), 20000);
                harness.Wait(TimeSpan.FromSeconds(1.1));
                harness.Press(Keys.Enter);
                Assert.Null(harness.Screen<GameMain>());
                // The run ends on the high-score screen when the score makes the table and on the
                // main menu when it does not.
                Assert.True(harness.Screen<HighScoreScreen>() != null || harness.Screen<MainMenu>() != null);
            }
        }
    }
}
