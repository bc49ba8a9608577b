/*
 * Plays a Practice race with player one on a virtual gamepad and checks GameMain's debug view:
 * Back leaves it at DEBUG_NONE while locked, and after SaveFile.SetUnlock(4) each press steps it
 * through three views and then back to none.
 */
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace MeteorMadness.Tests
{
    public class DebugButtonTests
    {
        [Fact]
        public void BackOnThePadCyclesTheDebugViewsInPracticeOnceUnlocked()
        {
            using (GameHarness harness = new GameHarness())
            using (VirtualPad pad = new VirtualPad(harness))
            {
                // Clears every unlock first, so Back starts locked whatever an earlier test saved.
                GameHarness.ResetSave();
                // Player one plays on the pad; a missing pad would freeze the race.
                GameSettings.PlayerOneControl = ControlInput.CONTROL_GAMEPAD;
                harness.Choose("Single", "Practice");
                harness.Press(Keys.Enter);
                GameMain race = harness.Screen<GameMain>();
                Assert.NotNull(race);

                // Locked, Back does nothing.
                pad.Press(Buttons.Back);
                Assert.Equal("DEBUG_NONE", DebugMode(race));

                SaveFile.SetUnlock(4);
                // Four presses make a full cycle, so the last one must wrap around to DEBUG_NONE.
                foreach (string expected in new[] { "DEBUG_PLAYER", "DEBUG_ENTITIES", "DEBUG_AI", "DEBUG_NONE" })
                {
                    pad.Press(Buttons.Back);
                    Assert.Equal(expected, DebugMode(race));
                }
            }
        }

        /// <summary>GameMain's debugMode; its enum is private, so by name.</summary>
        private static string DebugMode(GameMain race)
        {
            // ToString on the boxed enum gives the member's name, which can be compared without
            // the private type.
            return GameHarness.Field<object>(race, "debugMode").ToString();
        }
    }
}
