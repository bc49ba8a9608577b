using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MeteorMadness;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MeteorMadness.Tests
{
    /// <summary>
    /// Starts the game the way Program does and runs it frame by frame. Keys are fed through
    /// MonoGame's own keyboard list, which SDL fills from real key events.
    /// </summary>
    public sealed class GameHarness : IDisposable
    {
        private List<Keys> keys;

        public Main Game { get; private set; }

        public GameHarness()
        {
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            Game = new Main();
            // The SDL platform hands its key list to Keyboard when the game is created.
            keys = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Game.IsFixedTimeStep = false;
            Frames(2);
        }

        public void Frames(int count)
        {
            for (int i = 0; i < count; i++)
                Game.RunOneFrame();
        }

        /// <summary>
        /// Runs frames until the condition holds; fails after the given count. Drawing is
        /// skipped in these runs, which are long races, to keep them quick under software GL.
        /// </summary>
        public void RunUntil(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames && !condition(); i++)
            {
                Game.SuppressDraw();
                Game.RunOneFrame();
            }
            Assert.True(condition(), "condition not reached in " + maxFrames + " frames");
        }

        /// <summary>
        /// Runs frames until the given game time has passed, so the game's own timers expire.
        /// </summary>
        public void Wait(TimeSpan time)
        {
            RunUntil(() => false, time, false);
        }

        /// <summary>
        /// Runs frames until the condition holds or the given game time has passed.
        /// </summary>
        public void RunUntil(Func<bool> condition, TimeSpan limit, bool mustHold = true)
        {
            TimeSpan end = Field<GameTime>(Game, "gameTime").TotalGameTime + limit;
            while (!condition() && Field<GameTime>(Game, "gameTime").TotalGameTime < end)
            {
                Game.SuppressDraw();
                Game.RunOneFrame();
            }
            if (mustHold)
                Assert.True(condition(), "condition not reached in " + limit);
        }

        /// <summary>
        /// Holds the keys down for two frames (menus move on a key held across frames), then
        /// releases them for one (most screens act on the release).
        /// </summary>
        public void Press(params Keys[] pressed)
        {
            keys.AddRange(pressed);
            Frames(2);
            foreach (Keys key in pressed)
                keys.Remove(key);
            Frames(1);
        }

        public void Hold(Keys key, bool down)
        {
            if (down) keys.Add(key); else keys.Remove(key);
        }

        /// <summary>
        /// Walks the main menu as a player would: for each name, Down until it is selected, then
        /// Enter.
        /// </summary>
        public void Choose(params string[] names)
        {
            foreach (string name in names)
            {
                for (int i = 0; i < 8 && MenuSelection() != name; i++)
                    Press(Keys.Down);
                Assert.Equal(name, MenuSelection());
                Press(Keys.Enter);
            }
        }

        public string MenuSelection()
        {
            MainMenu menu = Screen<MainMenu>();
            List<MenuItem> items = Field<List<MenuItem>>(menu, "menuItems");
            int selected = Field<int>(menu, "selectedItem");
            return selected >= 0 ? items[selected].Name : null;
        }

        public T Screen<T>() where T : class
        {
            return Game.Components.OfType<T>().FirstOrDefault();
        }

        /// <summary>Clears every achievement, unlock and queued message, and saves that.</summary>
        public static void ResetSave()
        {
            foreach (GameAchievement achievement in SaveFile.AchievementList)
                achievement.Acquired = false;
            foreach (string unlock in new[] { "autoModeUnlocked", "debugButtonUnlocked", "unchainedModeUnlocked", "hardModeUnlocked", "cometSkinUnlocked" })
                typeof(SaveFile).GetField(unlock, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            Messages.MessageIndeces.Clear();
            SaveFile.SaveData();
        }

        public static T Field<T>(object target, string name)
        {
            Type type = target as Type ?? target.GetType();
            FieldInfo field = null;
            for (; field == null && type != null; type = type.BaseType)
                field = type.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
            return (T)field.GetValue(target is Type ? null : target);
        }

        /// <summary>What Game.Run does after its loop ends: raises Exiting, which saves.</summary>
        public void Exiting()
        {
            typeof(Microsoft.Xna.Framework.Game).GetMethod("DoExiting", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Game, null);
        }

        public void Dispose()
        {
            keys.Clear();
            Game.Dispose();
        }
    }
}
