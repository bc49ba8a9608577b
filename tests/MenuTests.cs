/*
 * Drives the main menu through a GameHarness with simulated key presses, checking which screen or
 * sub-list each entry opens and reading private fields by name through GameHarness.Field.
 * GameSettings and Messages are static and shared by every test, so each test sets the values it
 * depends on before it acts. The options test runs two harnesses in turn: the settings changed
 * inside the first must be written out when the options screen is left and read back when the
 * second one starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace MeteorMadness.Tests
{
    public class MenuTests
    {
        [Fact]
        public void MainMenuOpensSubListsAndScreensAndScrollsMessages()
        {
            // The message queue holds only index 5, so the menu's first message is known, and the
            // later empty check shows that the menu took it off the queue.
            Messages.MessageIndeces.Clear();
            Messages.MessageIndeces.Add(5);
            using (GameHarness harness = new GameHarness())
            {
                MainMenu menu = harness.Screen<MainMenu>();
                Assert.Equal(Messages.MessageList[5], GameHarness.Field<string>(menu, "currentMessage"));
                Assert.Empty(Messages.MessageIndeces);

                harness.Choose("Single");
                // Choosing "Single" swaps the menu's item list for the sub-list, whose first two
                // entries are the single-player modes.
                Assert.Equal(new[] { "Arcade", "Practice" },
                    GameHarness.Field<List<MenuItem>>(menu, "menuItems").Take(2).Select(item => item.Name));
                // Escape brings back the top-level list, which holds "Achievements".
                harness.Press(Keys.Escape);
                harness.Choose("Achievements");
                Assert.NotNull(harness.Screen<AchievementScreen>());
                harness.Press(Keys.Escape);
                // Leaving a screen returns to the menu with the entry that opened it still
                // selected.
                Assert.Equal("Achievements", harness.MenuSelection());
            }
        }

        [Fact]
        public void CreditsRollReturnsToTheMenuOnEscape()
        {
            using (GameHarness harness = new GameHarness())
            {
                harness.Choose("Credits");
                Assert.NotNull(harness.Screen<CreditsRoll>());
                // Lets the roll run for some frames, so Escape is taken while it is scrolling and
                // not on its first frame.
                harness.Frames(10);
                harness.Press(Keys.Escape);
                Assert.Null(harness.Screen<CreditsRoll>());
                Assert.Equal("Credits", harness.MenuSelection());
            }
        }

        [Fact]
        public void OptionsAreSavedOnLeavingAndReadOnTheNextStart()
        {
            using (GameHarness harness = new GameHarness())
            {
                // The devices and colour are set before Options opens, so every press below starts
                // from a known value.
                GameSettings.PlayerOneControl = ControlInput.CONTROL_GAMEPAD;
                GameSettings.PlayerTwoControl = ControlInput.CONTROL_KEYBOARD;
                GameSettings.PlayerOneColor = 0;
                harness.Choose("Options");
                OptionsMenu options = harness.Screen<OptionsMenu>();

                // Row 0: player one's device, from the gamepad to the keyboard.
                harness.Press(Keys.Right);
                // Enter on a device row opens the controls view rather than changing the device.
                harness.Press(Keys.Enter);
                Assert.True(GameHarness.Field<bool>(options, "showingControls"));
                harness.Press(Keys.Escape);
                // Row 2: player one's colour.
                harness.Press(Keys.Down);
                harness.Press(Keys.Down);
                harness.Press(Keys.Right);
                // Row 8: the statistics, showing the play time counted so far.
                for (int i = 0; i < 6; i++)
                    harness.Press(Keys.Down);
                harness.Press(Keys.Enter);
                Assert.True(GameHarness.Field<bool>(options, "showingStats"));
                harness.Press(Keys.Escape);
                // The second Escape leaves Options, and the saving happens here.
                harness.Press(Keys.Escape);
                Assert.Equal("Options", harness.MenuSelection());
            }

            // After the first harness is gone the in-memory values are overwritten, so the asserts
            // below can only pass if the second start reads the saved file: the keyboard chosen on
            // row 0, and colour 1 from one Right press on colour 0.
            GameSettings.PlayerOneControl = ControlInput.CONTROL_MOUSE;
            GameSettings.PlayerOneColor = 0;
            using (GameHarness harness = new GameHarness())
            {
                Assert.Equal(ControlInput.CONTROL_KEYBOARD, GameSettings.PlayerOneControl);
                Assert.Equal(1, GameSettings.PlayerOneColor);
            }
        }

        [Fact]
        public void InputDeviceRowsCycleThroughAllThreeDevices()
        {
            using (GameHarness harness = new GameHarness())
            {
                // Player one is on the keyboard, not the mouse, so player two's row is free to
                // visit all three devices.
                GameSettings.PlayerOneControl = ControlInput.CONTROL_KEYBOARD;
                GameSettings.PlayerTwoControl = ControlInput.CONTROL_GAMEPAD;
                harness.Choose("Options");

                // Row 1 is player two's device: forward runs gamepad, keyboard, mouse, gamepad.
                harness.Press(Keys.Down);
                ControlInput[] forward = new ControlInput[3];
                for (int i = 0; i < 3; i++)
                {
                    harness.Press(Keys.Right);
                    forward[i] = GameSettings.PlayerTwoControl;
                }
                // One Right from the gamepad reaches the keyboard, then the mouse, and a third
                // press wraps back to the gamepad.
                Assert.Equal(new[] { ControlInput.CONTROL_KEYBOARD, ControlInput.CONTROL_MOUSE, ControlInput.CONTROL_GAMEPAD }, forward);

                // Backward from the gamepad takes the mouse unless player one holds it.
                harness.Press(Keys.Left);
                Assert.Equal(ControlInput.CONTROL_MOUSE, GameSettings.PlayerTwoControl);
                // With player one holding the mouse, the same Left press from the gamepad must
                // pass over the mouse to the keyboard.
                GameSettings.PlayerOneControl = ControlInput.CONTROL_MOUSE;
                GameSettings.PlayerTwoControl = ControlInput.CONTROL_GAMEPAD;
                harness.Press(Keys.Left);
                Assert.Equal(ControlInput.CONTROL_KEYBOARD, GameSettings.PlayerTwoControl);
                // Forward from the keyboard skips the mouse as well while player one holds it.
                harness.Press(Keys.Right);
                Assert.Equal(ControlInput.CONTROL_GAMEPAD, GameSettings.PlayerTwoControl);
                // Escape closes Options so the harness is disposed from the menu.
                harness.Press(Keys.Escape);
            }
        }

        [Fact]
        public void SkillScreenChangesTheLevelAndStartsPractice()
        {
            using (GameHarness harness = new GameHarness())
            {
                // Tutorials off and a keyboard player keep the race start independent of the saved
                // settings.
                GameSettings.ShowTutorials = false;
                GameSettings.PlayerOneControl = ControlInput.CONTROL_KEYBOARD;
                GameSettings.Skill = 1;
                harness.Choose("Single", "Practice");
                SkillScreen skillScreen = harness.Screen<SkillScreen>();
                // Reached from Practice, the skill screen loads the practice artwork, which the
                // texture's asset name shows.
                Assert.Contains("practicescreen", GameHarness.Field<Texture2D>(skillScreen, "screenTex").Name);

                // Right raises the skill from 1 to 2 and Enter confirms it, starting GameMain in
                // practice mode.
                harness.Press(Keys.Right);
                harness.Press(Keys.Enter);
                Assert.Equal(2U, GameSettings.Skill);
                Assert.Equal(GameMode.GAME_PRACTICE, GameSettings.Mode);
                Assert.NotNull(harness.Screen<GameMain>());
            }
        }
    }
}
