using System;
using Microsoft.Xna.Framework;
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
            GameHarness harness = new GameHarness();
            GameSettings.ShowTutorials = false;
            GameSettings.PlayerOneControl = ControlInput.CONTROL_KEYBOARD;
            GameSettings.PlayerTwoControl = ControlInput.CONTROL_KEYBOARD;
            GameSettings.Skill = skill;
            harness.Choose(mode, entry);
            if (harness.Screen<SkillScreen>() != null)
                harness.Press(Keys.Enter);
            Assert.NotNull(harness.Screen<GameMain>());
            return harness;
        }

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
                harness.Frames(5);
                harness.Press(Keys.Escape);
                Assert.True(GameHarness.Field<bool>(game, "paused"));
                float y = Ship(harness, "playerTwo").Position.Y;
                harness.Press(Keys.Down);
                Assert.Equal(1, pauseMenu.SelectedIndex);
                harness.Press(Keys.Down);
                Assert.Equal(0, pauseMenu.SelectedIndex);
                Assert.Equal(y, Ship(harness, "playerTwo").Position.Y);

                harness.Press(Keys.Enter);
                Assert.False(GameHarness.Field<bool>(game, "paused"));
                harness.Press(Keys.Escape);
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
                int matches = GameStatistics.MatchesFinished;
                GameMain game = harness.Screen<GameMain>();
                harness.Hold(Keys.Up, true);
                harness.Hold(Keys.W, true);
                harness.RunUntil(() => GameHarness.Field<bool>(game, "finished"), 20000);
                harness.Hold(Keys.Up, false);
                harness.Hold(Keys.W, false);
                Assert.Equal(matches + 1, GameStatistics.MatchesFinished);

                // The result screen takes input after a second; Enter returns to the menu.
                harness.Wait(TimeSpan.FromSeconds(1.1));
                harness.Press(Keys.Enter);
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
                float x = ship.Position.X;
                harness.Hold(Keys.Right, true);
                harness.Frames(20);
                harness.Hold(Keys.Right, false);
                Assert.True(ship.Position.X > x);

                int energy = ship.EnergyGague;
                harness.Hold(Keys.Up, true);
                harness.Frames(20);
                Assert.True(ship.BoostFlag);
                Assert.True(ship.EnergyGague < energy);
                harness.Hold(Keys.Up, false);
                harness.Hold(Keys.Down, true);
                harness.Frames(2);
                Assert.True(GameHarness.Field<bool>(ship, "shieldActiveFlag"));
                harness.Hold(Keys.Down, false);

                // The icons start near 100 (the bottom of the bar) and fall as the ships climb.
                harness.RunUntil(() => ship.Position.Y < -600, 5000);
                int p1 = GameHarness.Field<int>(game, "p1Percentage");
                Assert.InRange(p1, 1, 99);
                harness.RunUntil(() => ship.Position.Y < -1800, 5000);
                Assert.True(GameHarness.Field<int>(game, "p1Percentage") < p1);
            }
        }

        [Fact]
        public void ArcadeShowsTheTutorialMovesOnAfterAWinAndEndsTheRunAfterALoss()
        {
            using (GameHarness harness = new GameHarness())
            {
                GameSettings.ShowTutorials = true;
                GameSettings.PlayerOneControl = ControlInput.CONTROL_KEYBOARD;
                harness.Choose("Single", "Arcade");
                GameMain game = harness.Screen<GameMain>();
                Assert.Equal(1U, GameSettings.Skill);
                Assert.True(GameHarness.Field<bool>(game, "tutorialRunning"));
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
                Assert.Equal(2, GameHarness.Field<int>(game, "replayTokens"));
                Assert.Equal(2U, GameSettings.Skill);
                harness.RunUntil(() => GameHarness.Field<bool>(game, "finished"), 20000);
                harness.Wait(TimeSpan.FromSeconds(1.1));
                harness.Press(Keys.Enter);
                Assert.Null(harness.Screen<GameMain>());
                Assert.True(harness.Screen<HighScoreScreen>() != null || harness.Screen<MainMenu>() != null);
            }
        }
    }
}
