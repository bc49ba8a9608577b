/*
 * Tests the CPU driver in two ways: through whole races started by RaceTests.StartRace and run
 * frame by frame, reading GameMain's private fields by reflection, and by calling AI.Update
 * directly on hand-built ships with made-up GameTime values. Race sets the static GameSettings
 * (Practice, skill 5, no warp) before it builds the ships, and the direct tests then read
 * GameSettings.Skill for the AI, so Race must run first.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace MeteorMadness.Tests
{
    public class AITests
    {
        [Fact]
        public void CpuShipFinishesAPracticeRaceAtSkillOne()
        {
            // Player one is left idle.
            using (GameHarness harness = RaceTests.StartRace("Single", "Practice", 1))
            {
                GameMain game = harness.Screen<GameMain>();
                Assert.Equal(GameMode.GAME_PRACTICE, GameSettings.Mode);
                Player cpu = GameHarness.Field<Player>(game, "playerTwo");
                LevelData level = GameHarness.Field<LevelData>(game, "levelData");

                // The race runs toward smaller Y, so the CPU has crossed when its Y falls below
                // FinishLine. The finished flag also ends the loop, so the assertion below tells a
                // stalled CPU from a race that ended.
                harness.RunUntil(() => cpu.Position.Y < level.FinishLine || GameHarness.Field<bool>(game, "finished"), 6000);

                Assert.True(cpu.IsCPU);
                Assert.True(cpu.Position.Y < level.FinishLine, "the CPU ship stopped at " + cpu.Position.Y);
            }
        }

        [Fact]
        public void AutoplayDrivesBothShipsWithoutInput()
        {
            // Mode starts as arcade, so the GAME_AUTO check below shows that choosing Autoplay
            // changed it.
            GameSettings.Mode = GameMode.GAME_ARCADE;
            SaveFile.SetUnlock(0);
            using (GameHarness harness = RaceTests.StartRace("Single", "Autoplay", 1))
            {
                GameMain game = harness.Screen<GameMain>();
                Assert.Equal(GameMode.GAME_AUTO, GameSettings.Mode);
                LevelData level = GameHarness.Field<LevelData>(game, "levelData");

                harness.RunUntil(() => GameHarness.Field<bool>(game, "finished"), 6000);
                // Neither ship gets input, so both must have gone at least halfway in Y on their
                // own.
                Assert.True(GameHarness.Field<Player>(game, "playerOne").Position.Y < level.FinishLine / 2);
                Assert.True(GameHarness.Field<Player>(game, "playerTwo").Position.Y < level.FinishLine / 2);
            }
        }

        [Fact]
        public void CpuWithEnergyBoostsOnAClearPath()
        {
            using (GameHarness harness = new GameHarness())
            {
                List<Entity> entities = Race(harness, out Player cpu, out Player opponent);
                AI ai = new AI(cpu, (int)GameSettings.Skill);

                // Twenty frames at 1/60 s each give the AI time to decide to boost.
                for (int frame = 0; frame < 20; frame++)
                    ai.Update(Time(frame), entities, opponent, 10000);

                Assert.True(cpu.BoostFlag);
                Assert.True(cpu.Speed.Y > 3.0f, "speed " + cpu.Speed.Y);
                // Energy below the maximum shows the boost really spent energy rather than only
                // setting the flag.
                Assert.True(cpu.EnergyGague < cpu.MaxEnergy);
            }
        }

        [Fact]
        public void CpuSteersAroundAMeteorInItsLane()
        {
            using (GameHarness harness = new GameHarness())
            {
                List<Entity> entities = Race(harness, out Player cpu, out Player opponent);
                MediumMeteor.MainTexture = harness.Game.Content.Load<Texture2D>("gfx/obstacles/meteor");
                // Straight ahead of the CPU, 106 units above its nose.
                MediumMeteor meteor = new MediumMeteor(new Vector2(cpu.Position.X, 330));
                entities.Add(meteor);
                AI ai = new AI(cpu, (int)GameSettings.Skill);

                // The loop ends once the ship's bottom edge is above the meteor's top edge, or
                // after 300 frames, which is five seconds of game time with Time's step.
                for (int frame = 0; frame < 300 && cpu.HBox.Volume.Bottom > meteor.HBox.Volume.Top; frame++)
                    ai.Update(Time(frame), entities, opponent, 10000);

                Assert.True(cpu.HBox.Volume.Bottom < meteor.HBox.Volume.Top, "the CPU ship did not get past");
                Assert.False(cpu.TouchedObstacle);
                // The meteor is still active, so the CPU got past it without destroying it.
                Assert.True(meteor.Active);
            }
        }

        /// <summary>
        /// A Practice race's two ships at their start positions, built by the game's own classes.
        /// </summary>
        private static List<Entity> Race(GameHarness harness, out Player cpu, out Player opponent)
        {
            GameSettings.Mode = GameMode.GAME_PRACTICE;
            GameSettings.Skill = 5;
            GameSettings.IsWarpLevel = false;
            opponent = new Player(new Vector2(300, 500), harness.Game.Content, harness.Game.Content, PlayerIndex.One, Color.White);
            cpu = new Player(new Vector2(600, 500), harness.Game.Content, harness.Game.Content, PlayerIndex.Two, Color.Red);
            cpu.IsCPU = true;
            return new List<Entity> { opponent, cpu };
        }

        private static GameTime Time(int frame)
        {
            // Integer division gives 10,000,000 / 60 = 166,666 ticks per frame, so frame 60
            // reports 9,999,960 ticks, just under one second.
            TimeSpan step = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60);
            return new GameTime(TimeSpan.FromTicks(step.Ticks * frame), step);
        }
    }
}
