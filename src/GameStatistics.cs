/*
 * Keeps game-wide counters and a high-score table in static fields, and reads and writes them from
 * two binary files beside the executable. LoadStats and SaveStats handle the counters in one fixed
 * field order. LoadLeaderBoard and SaveLeaderBoard handle the table, storing each score scaled by
 * its row position. When a file is missing, the load method writes the current in-memory values
 * and keeps them. SortScores puts the table in descending score order, and that order gives the
 * row indices the save encoding uses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace MeteorMadness
{
    public static class GameStatistics
    {
        private static int powerCount = 0;

        public static int PowerCount
        {
            get { return powerCount; }
            set { powerCount = value; }
        }
        /// <summary>
        /// Only the whole hours and the minutes component of this span come back after a save and
        /// load.
        /// </summary>
        private static TimeSpan powerTime = new TimeSpan();

        public static TimeSpan PowerTime
        {
            get { return powerTime; }
            set { powerTime = value; }
        }
        private static int practiceMatches = 0;

        public static int PracticeMatches
        {
            get { return practiceMatches; }
            set { practiceMatches = value; }
        }
        private static int arcadeWins = 0;

        public static int ArcadeWins
        {
            get { return arcadeWins; }
            set { arcadeWins = value; }
        }
        private static int arcadeLosses = 0;

        public static int ArcadeLosses
        {
            get { return arcadeLosses; }
            set { arcadeLosses = value; }
        }

        private static int matchesStarted = 0;

        public static int MatchesStarted
        {
            get { return matchesStarted; }
            set { matchesStarted = value; }
        }
        private static int matchesFinished = 0;

        public static int MatchesFinished
        {
            get { return matchesFinished; }
            set { matchesFinished = value; }
        }
        private static int p1Victories = 0;

        public static int P1Victories
        {
            get { return p1Victories; }
            set { p1Victories = value; }
        }
        private static int p2Victories = 0;

        public static int P2Victories
        {
            get { return p2Victories; }
            set { p2Victories = value; }
        }
        private static int meteorsDestroyed = 0;

        public static int MeteorsDestroyed
        {
            get { return meteorsDestroyed; }
            set { meteorsDestroyed = value; }
        }
        private static int energyOrbsCollected = 0;

        public static int EnergyOrbsCollected
        {
            get { return energyOrbsCollected; }
            set { energyOrbsCollected = value; }
        }

        /// <summary>
        /// Starts null, and none of the load or save methods here read or write it.
        /// </summary>
        private static BitArray achievmentStates = null;
        public static BitArray AchievmentStates
        {
            get { return achievmentStates; }
            set { achievmentStates = value; }
        }

        #region "Leaderboard"
        /// <summary>
        /// Eight characters, the fixed name width that SaveLeaderBoard writes. All the seed entries
        /// below share this one array, so changing a character in one default name changes every
        /// one of them.
        /// </summary>
        private static char[] defaultName = { 'J', 'C', 'V', ' ', ' ', ' ', ' ', ' ' };
        /// <summary>
        /// Twenty seed rows, already in descending order from 2000 down to 100 in steps of 100,
        /// each with its level set to score divided by 100. LoadLeaderBoard replaces them when the
        /// file exists.
        /// </summary>
        private static List<LeaderboardEntry> leaderBoardEntries = new List<LeaderboardEntry>()
         {
            new LeaderboardEntry(2000, defaultName, 20),new LeaderboardEntry(1900, defaultName, 19),new LeaderboardEntry(1800, defaultName, 18),
            new LeaderboardEntry(1700, defaultName, 17),new LeaderboardEntry(1600, defaultName, 16),new LeaderboardEntry(1500, defaultName, 15),
            new LeaderboardEntry(1400, defaultName, 14),new LeaderboardEntry(1300, defaultName, 13),new LeaderboardEntry(1200, defaultName, 12),
            new LeaderboardEntry(1100, defaultName, 11),new LeaderboardEntry(1000, defaultName, 10),new LeaderboardEntry(900, defaultName, 9),
            new LeaderboardEntry(800, defaultName, 8),new LeaderboardEntry(700, defaultName, 7),new LeaderboardEntry(600, defaultName, 6),
            new LeaderboardEntry(500, defaultName, 5),new LeaderboardEntry(400, defaultName, 4),new LeaderboardEntry(300, defaultName, 3),
            new LeaderboardEntry(200, defaultName, 2),new LeaderboardEntry(100, defaultName, 1),
         };

        public static List<LeaderboardEntry> LeaderBoardEntries
        {
            get { return leaderBoardEntries; }
            set { leaderBoardEntries = value; }
        }
        #endregion

        public static void LoadStats()
        {
            // SaveStats builds the same path, so the two must change together.
            String filePath = AppContext.BaseDirectory + "/data.dat";
            if (!File.Exists(filePath))
            {
                // With no file yet, the current values are written out and kept. On a first run
                // these are the field defaults, and the next load finds a file.
                SaveStats();
                return;
            }

            FileStream fileStream = File.Open(filePath, FileMode.Open);
            BinaryReader reader = new BinaryReader(fileStream);
            powerCount = reader.ReadInt32();
            // Field order and widths must match SaveStats exactly: int, minutes then whole hours
            // as UInt16, then eight ints.
            int minutes = reader.ReadUInt16();
            int hours = reader.ReadUInt16();
            // Days are kept as hours, so 1 day 2 hours reloads as 26 hours; the seconds of the
            // saved span are dropped.
            powerTime = new TimeSpan(hours, minutes, 0);
            practiceMatches = reader.ReadInt32();
            arcadeWins = reader.ReadInt32();
            arcadeLosses = reader.ReadInt32();
            matchesStarted = reader.ReadInt32();
            matchesFinished = reader.ReadInt32();
            p1Victories = reader.ReadInt32();
            p2Victories = reader.ReadInt32();
            meteorsDestroyed = reader.ReadInt32();

            fileStream.Close();
        }

        public static void SaveStats()
        {
            String filePath = AppContext.BaseDirectory + "/data.dat";
            // File.Create truncates any existing file, so every save rewrites the whole record.
            FileStream fileStream = File.Create(filePath);
            BinaryWriter writer = new BinaryWriter(fileStream);
            writer.Write(powerCount);
            // Minutes is the 0–59 component, while the cast of TotalHours truncates and folds days
            // into hours. For 1 day 2 h 30 m 45 s, TotalHours is 26.51…, so 30 and 26 are written,
            // and the span reloads as 26:30:00.
            writer.Write((UInt16)powerTime.Minutes);
            writer.Write((UInt16)powerTime.TotalHours);
            writer.Write(practiceMatches);
            writer.Write(arcadeWins);
            writer.Write(arcadeLosses);
            writer.Write(matchesStarted);
            writer.Write(matchesFinished);
            writer.Write(p1Victories);
            writer.Write(p2Victories);
            writer.Write(meteorsDestroyed);
            // Pushes any buffered bytes into the stream before it is closed.
            writer.Flush();

            fileStream.Close();
        }

        public static void LoadLeaderBoard()
        {
            String filePath = AppContext.BaseDirectory + "/high.bin";
            if (!File.Exists(filePath))
            {
                SaveLeaderBoard();
                return;
            }
            // Clearing first drops the seed rows, so afterwards the list holds only what the file
            // contains.
            leaderBoardEntries.Clear();
            FileStream fileStream = File.Open(filePath, FileMode.Open);
            BinaryReader reader = new BinaryReader(fileStream);
            
            //Read all values.
            int count = reader.ReadInt32();
            // The header holds the full list count from save time, which can be larger than the
            // number of rows written. The break below keeps the reads in step with the writer.
            for (int i = 0; i < count; ++i)
            {
                UInt64 score = reader.ReadUInt64();
                // Both reader and writer use the default UTF-8 encoding, so the eight single-char
                // writes in SaveLeaderBoard pair with this eight-char read.
                char[] name = reader.ReadChars(8);
                UInt32 level = reader.ReadUInt32();
                
                // Undoes the save encoding: the file holds score * 1237 * (row index + 1), so
                // 4948 at row 1 gives 4948 / 2 / 1237 = 2.
                score /= (UInt64)(i + 1);
                score /= 1237;
                
                leaderBoardEntries.Add(new LeaderboardEntry(score, name, level));
                // Stops after index 20, so at most 21 rows load, the same cap SaveLeaderBoard
                // applies.
                if (i == 20)
                    break;
            }

            fileStream.Close();
        }

        public static void SaveLeaderBoard()
        {
            String filePath = AppContext.BaseDirectory + "/high.bin";
            FileStream fileStream = File.Create(filePath);
            BinaryWriter writer = new BinaryWriter(fileStream);
            // Writes the whole list count even though the loop below stops after 21 rows.
            writer.Write(leaderBoardEntries.Count);
            for (int i = 0; i < leaderBoardEntries.Count; ++i)
            {
                // Stores score * 1237 * (row index + 1), so 100 at row 0 becomes 123700. The index
                // is the current list position, so sorting before a save changes the stored
                // numbers but not the scores that load back.
                writer.Write(leaderBoardEntries[i].ScoreValue * 1237 * ((UInt64)i + 1));
                // Exactly eight characters are written per name, so PlayerName must hold at least
                // eight or the indexing throws.
                for (int c = 0; c < 8; ++c)
                    writer.Write(leaderBoardEntries[i].PlayerName[c]);
                writer.Write(leaderBoardEntries[i].MaxLevel);
                if (i == 20)
                    break;
            }
            writer.Flush();
            fileStream.Close();
        }

        public static void SortScores()
        {
            LeaderComp comp = new LeaderComp();
            // Sorts by descending score. List.Sort is not stable, so entries with equal scores can
            // change places.
            leaderBoardEntries.Sort(comp);
        }
    }
}
