/*
 * Tests achievements and unlocks, which live in the static SaveFile and Messages state and so
 * carry over from one GameHarness to the next. Each test first clears that state with ResetSave
 * inside a harness. It then sets achievements or unlocks and checks the popups, the queued message
 * indices and the menus a fresh harness shows.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace MeteorMadness.Tests
{
    public class AchievementTests
    {
        [Fact]
        public void AnAchievementPopsUpOnceAndIsListedAfterARestart()
        {
            GameSettings.Mode = GameMode.GAME_ARCADE;
            using (GameHarness harness = new GameHarness())
            {
                GameHarness.ResetSave();
                SaveFile.SetAchievement((int)Achievements.CLEAN);
                Assert.NotNull(harness.Screen<AchievementDisplay>());
                // Three seconds of game time let the popup's own timer expire and remove it.
                harness.Wait(TimeSpan.FromSeconds(3));
                Assert.Null(harness.Screen<AchievementDisplay>());
                // Setting an achievement that is already held shows no second popup.
                SaveFile.SetAchievement((int)Achievements.CLEAN);
                Assert.Null(harness.Screen<AchievementDisplay>());
            }

            // The flag is cleared in memory before the new harness starts, so the check below
            // depends on what the new game reads back from the save.
            SaveFile.AchievementList[10].Acquired = false;
            using (GameHarness harness = new GameHarness())
            {
                Assert.Equal(new[] { "Agile!" }, SaveFile.AchievementList.Where(a => a.Acquired).Select(a => a.Title));
                harness.Choose("Achievements");
                AchievementScreen screen = harness.Screen<AchievementScreen>();
                harness.Press(Keys.Right);
                Assert.Equal(1, GameHarness.Field<int>(screen, "displayPageIndex"));
                harness.Press(Keys.Left);
                harness.Press(Keys.Left);
                // Left twice from page 1 goes to 0 and then wraps to 2, the last page.
                Assert.Equal(2, GameHarness.Field<int>(screen, "displayPageIndex"));
            }
        }

        [Fact]
        public void TheLastAchievementCanBeSetAndTwelveUnlockTheDebugButton()
        {
            GameSettings.Mode = GameMode.GAME_MULTI;
            using (GameHarness harness = new GameHarness())
            {
                GameHarness.ResetSave();
                // With indices 0 to 10 set and MULTIPLAYER setting index 12, twelve achievements
                // are held.
                for (int i = 0; i < 11; i++)
                    SaveFile.AchievementList[i].Acquired = true;

                SaveFile.SetAchievement((int)Achievements.MULTIPLAYER);
                Assert.True(SaveFile.AchievementList[12].Acquired);
                Assert.True(SaveFile.DebugButtonUnlocked);
                // ResetSave emptied the list, so index 4 is the only message queued here.
                Assert.Equal(new[] { 4 }, Messages.MessageIndeces);
            }
        }

        [Fact]
        public void UnlocksAddTheirMenuEntriesAndMessages()
        {
            using (GameHarness harness = new GameHarness())
            {
                GameHarness.ResetSave();
                SaveFile.SetUnlock((int)Unlockable.UNLOCKABLE_VERSUS_MODE);
                SaveFile.SetUnlock((int)Unlockable.UNLOCKABLE_GAME_CREDITS);
                SaveFile.SetUnlock((int)Unlockable.UNLOCKABLE_GAMEMODE_UNCHAINED);
                SaveFile.SetUnlock((int)Unlockable.UNLOCKABLE_FREEPLAY);
                // A repeated unlock adds no message: five calls leave four indices.
                SaveFile.SetUnlock((int)Unlockable.UNLOCKABLE_VERSUS_MODE);
                Assert.Equal(new[] { 0, 1, 2, 3 }, Messages.MessageIndeces);
                Assert.True(SaveFile.CometSkinUnlocked);
            }

            using (GameHarness harness = new GameHarness())
            {
                harness.Choose("Single");
                // Two Downs skip the first two entries of the Single menu; the next three are read
                // in order.
                for (int i = 0; i < 2; i++)
                    harness.Press(Keys.Down);
                string[] entries = new string[3];
                for (int i = 0; i < 3; i++)
                {
                    entries[i] = harness.MenuSelection();
                    harness.Press(Keys.Down);
                }
                Assert.Equal(new[] { "Autoplay", "Hard", "Unchained" }, entries);
            }
        }
    }
}
