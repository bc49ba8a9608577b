using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace MeteorMadness.Tests
{
    public class HighScoreTests
    {
        [Fact]
        public void ANameTypedAfterAQualifyingArcadeRunIsSavedInScoreOrder()
        {
            using (GameHarness harness = new GameHarness())
            {
                // A full table of twenty rows, 2000 down to 100, all sharing one name array as the
                // default table does.
                char[] sharedName = "JCV     ".ToCharArray();
                GameStatistics.LeaderBoardEntries = new List<LeaderboardEntry>();
                for (uint level = 20; level >= 1; level--)
                    GameStatistics.LeaderBoardEntries.Add(new LeaderboardEntry(level * 100, sharedName, level));
                // high.bin starts with this table too, so only the screen's own save can add the row.
                GameStatistics.SaveLeaderBoard();

                // Single, then Arcade; the run then ends on level 7 with 1050 points, which beats
                // the lowest row.
                harness.Choose("Single", "Arcade");
                GameMain gameMain = harness.Screen<GameMain>();
                Assert.NotNull(gameMain);
                GameSettings.ArcadeScore = 1050;
                GameSettings.Skill = 7;
                typeof(Main).GetMethod("gameMain_Exit", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(harness.Game, new object[] { gameMain, true });
                harness.Frames(1);
                Assert.NotNull(harness.Screen<HighScoreScreen>());

                harness.Press(Keys.A);
                harness.Press(Keys.C);
                harness.Press(Keys.E);
                harness.Press(Keys.D7);
                harness.Press(Keys.Enter);
                // The table is shown now; Enter leaves it for the menu.
                Assert.NotNull(harness.Screen<HighScoreScreen>());
                harness.Press(Keys.Enter);
                Assert.Null(harness.Screen<HighScoreScreen>());
                Assert.Equal("High Scores", harness.MenuSelection());

                GameStatistics.LeaderBoardEntries.Clear();
                GameStatistics.LoadLeaderBoard();
                List<LeaderboardEntry> entries = GameStatistics.LeaderBoardEntries;

                Assert.Equal(20, entries.Count);
                Assert.Equal(new ulong[] { 2000, 1900, 1800, 1700, 1600, 1500, 1400, 1300, 1200, 1100, 1050,
                    1000, 900, 800, 700, 600, 500, 400, 300, 200 }, entries.Select(e => e.ScoreValue));
                Assert.Equal("ACE7    ", new string(entries[10].PlayerName));
                Assert.Equal(7u, entries[10].MaxLevel);
                // The other rows keep their name: the typed one went into an array of its own.
                Assert.All(entries.Where(e => e != entries[10]), e => Assert.Equal("JCV     ", new string(e.PlayerName)));
            }
        }
    }
}
