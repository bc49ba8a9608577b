/*
 * Starts the game with its four data files deleted, checks that starting creates every one of
 * them, then quits through the main menu and reads the statistics back from the saved file. The
 * test asserts that the stored launch count and a play time over one day both survive the save and
 * reload.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace MeteorMadness.Tests
{
    public class StartTests
    {
        /// <summary>
        /// The data files, all kept in the application's base directory.
        /// </summary>
        private static readonly string[] files = { "settings.xml", "data.dat", "high.bin", "save.sav" };

        [Fact]
        public void StartsOnTheMainMenuAndQuitSavesTheFiles()
        {
            foreach (string file in files)
                File.Delete(Path.Combine(AppContext.BaseDirectory, file));

            using (GameHarness harness = new GameHarness())
            {
                Assert.NotNull(harness.Screen<MainMenu>());
                foreach (string file in files)
                    Assert.True(File.Exists(Path.Combine(AppContext.BaseDirectory, file)), file);
                // The launch count after this start, which the reload must return unchanged.
                int launches = GameStatistics.PowerCount;
                // More than a day of play: the days are kept as hours.
                GameStatistics.PowerTime = new TimeSpan(1, 2, 3, 0);

                // Quit is the last entry of the main menu.
                for (int i = 0; i < 6; i++)
                    harness.Press(Keys.Down);
                harness.Press(Keys.Enter);
                harness.Frames(2);
                Assert.Null(harness.Screen<MainMenu>());
                // Runs the game's exit, which writes the statistics.
                harness.Exiting();

                // Zeroing the count first means the asserted value can only come from the file.
                GameStatistics.PowerCount = 0;
                GameStatistics.LoadStats();
                Assert.Equal(launches, GameStatistics.PowerCount);
                // One day, 2 hours and 3 minutes is 26 hours and 3 minutes, so the reloaded time
                // equals the one set.
                Assert.Equal(new TimeSpan(26, 3, 0), GameStatistics.PowerTime);
            }
        }
    }
}
