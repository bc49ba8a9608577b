using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace MeteorMadness
{
    /// <summary>
    /// This class holds information regarding the state of the game save, as well as
    /// load functionality.  Manipulate boolean-types in here to alter the player's
    /// save state.
    /// </summary>
    public static class SaveFile
    {
        /// <summary>
        /// Fills the padding ints; their values are never read back, so any random source works.
        /// </summary>
        private static Random junkGenerator = new Random();
        /// <summary>
        /// Must be assigned before SetAchievement is called, because acquiring an achievement
        /// spawns its display through this reference.
        /// </summary>
        public static Main gameReference;

        /// <summary>
        /// Gets a list of Achievements for use in the game.
        /// </summary>
        public static List<GameAchievement> AchievementList
        {
            get { return achievementList; }
            set { achievementList = value; }
        }

        /// <summary>
        /// Holds the list of achievements achieved by the user.
        /// </summary>
        private static List<GameAchievement> achievementList = new List<GameAchievement>
        {
            new GameAchievement(false, "Meteor Masher!", "Destroy 100 Meteors"),
            new GameAchievement(false, "Progress!", "Get to level 15 in Arcade Mode"),
            new GameAchievement(false, "More Progress!", "Get to level 30 in Arcade Mode"),
            new GameAchievement(false, "Rage Quit!", "Run into 3 comets in quick succession"),
            new GameAchievement(false, "The lights are on...", "Do poorly in Arcade mode"),
            new GameAchievement(false, "Crusher!", "Crush your opponent in Arcade mode"),
            new GameAchievement(false, "Speed Star!", "Complete a level in under 15 seconds... that was fast!"),
            new GameAchievement(false, "Tenacious!", "Used 4 replay tokens in a row"),
            new GameAchievement(false, "Attractive Personality!", "Fall under the influence of 6 Black Holes in one race"),
            new GameAchievement(false, "Addict!", "Collect 1000 energy orbs"),
            new GameAchievement(false, "Agile!", "Win a race without hitting any obstacles"),
            new GameAchievement(false, "Racer!", "Win 60 Arcade races"),
            new GameAchievement(false, "Competitive!", "Win 60 Versus races"),
        };
        
        /// <summary>
        /// Check SaveFile.AutoModeUnlocked to see if Auto mode may be used.
        /// </summary>
        public static bool AutoModeUnlocked
        {
            get { return autoModeUnlocked; }
        }

        /// <summary>
        /// Check SaveFile.DebugButtonUnlocked to see if the Debug button may be used in Practice mode.
        /// </summary>
        public static bool DebugButtonUnlocked
        {
            get { return debugButtonUnlocked; }
        }

        /// <summary>
        /// Holds a value that represents the unlocked status of auto mode.  You may still enable auto mode manually
        /// with modding, but it will never go away once turned on.
        /// </summary>
        private static bool autoModeUnlocked = false;

        /// <summary>
        /// Holds a value that represents the unlocked status of the Debug button in Practice mode.  You may still
        /// access debug menu with modding, but it won't come and go.
        /// </summary>
        private static bool debugButtonUnlocked = false;
        private static bool unchainedModeUnlocked = false;
        public static bool UnchainedModeUnlocked
        {
            get { return unchainedModeUnlocked; }
        }

        /// <summary>
        /// Unclocking this flag will give the player control over the charge station costs.
        /// Modding this value beforehand will allow you to use the station beforehand.
        /// </summary>
        private static bool manualRechargeUnlocked = false;
        public static bool ManualRechargeUnclocked
        {
            // Always returns false whatever manualRechargeUnlocked holds, although that field is
            // still loaded and saved.
            get { return false; }
        }

        /// <summary>
        /// Unclocking this flag will allow the player to play in the Hard Difficulty mode.
        /// Modding this value beforehand will force otherwise unlock the mode.
        /// </summary> 
        private static bool hardModeUnlocked = false;
        public static bool HardModeUnlocked
        {
            get { return hardModeUnlocked; }
        }

        /// <summary>
        /// Unclocking this flag will allow the player to select the comet skin option in Options > Sprites.
        /// Modding this value beforehand will give you the skin from the start.
        /// </summary>
        private static bool cometSkinUnlocked = false;
        public static bool CometSkinUnlocked
        {
            get { return cometSkinUnlocked; }
        }

        /// <summary>
        /// Loads game data from the save file.  If the file does not exist or is not read correctly, then a new file will be generated with all elements
        /// defaulted to false.
        /// </summary>
        public static void LoadData()
        {
            // The save lives next to the executable, so it is shared by every user of that
            // install.
            string loadPath = AppContext.BaseDirectory + "/save.sav";

            // A missing file is replaced at once by a save of the current, default-false state.
            if (!File.Exists(loadPath))
            {
                SaveData();
                return;
            }

            FileStream targetFile = File.Open(loadPath, FileMode.Open);
            BinaryReader targetReader = new BinaryReader(targetFile);

            // A file that ends anywhere before the trailing padding is closed and read no further;
            // what was read stays.
            try
            {
                // These skip the 13 leading padding ints written by SaveData; the counts in both
                // methods must match exactly.
                for (int i = 0; i < 13; i++)  //Add some initial junk data
                {
                    targetReader.ReadInt32();
                }

                // Each achievement is one bool byte followed by one padding int, one pair for each
                // entry of achievementList, as SaveData writes them.
                for (int i = 0; i < achievementList.Count; i++)    //Adds complex achievement data (for those using a hex editor, good luck), and junk data
                {
                    achievementList[i].Acquired = targetReader.ReadBoolean();
                    targetReader.ReadInt32();
                }

                // Padding between achievements and unlocks; SaveData writes the same 3 ints.
                for (int i = 0; i < 3; i++)     //Add some junk through here
                {
                    targetReader.ReadInt32();
                }

                // The unlocks are read in the same order SaveData writes them.
                autoModeUnlocked = targetReader.ReadBoolean();
                debugButtonUnlocked = targetReader.ReadBoolean();
                unchainedModeUnlocked = targetReader.ReadBoolean();
                manualRechargeUnlocked = targetReader.ReadBoolean();
                hardModeUnlocked = targetReader.ReadBoolean();
                cometSkinUnlocked = targetReader.ReadBoolean();
            }
            catch (EndOfStreamException)
            {
                targetFile.Close();
                return;
            }

            // The 14 trailing padding ints written by SaveData are never read.
            targetFile.Close();
        }

        /// <summary>
        /// Writes game data to the save file.  This function will embed junk data at significant junctions in an attempt
        /// to make modifying this file more difficult for players unfamilar with the save scheme.
        /// </summary>
        public static void SaveData()
        {
            // File.Create truncates any existing save, so a failure partway through leaves a
            // partial file.
            FileStream targetFile = File.Create(AppContext.BaseDirectory + "/save.sav");
            BinaryWriter targetWriter = new BinaryWriter(targetFile);

            // With 13 achievements the layout is 52 padding bytes, then 13 × 5 bytes of
            // achievements, then 12 padding bytes, 6 unlock bytes and 56 trailing bytes, 191 bytes
            // in all.
            for (int i = 0; i < 13; i++)  //Add some initial junk data
            {
                targetWriter.Write(junkGenerator.Next());
            }

            for (int i = 0; i < achievementList.Count; i++)    //Achievements and junk  data
            {
                targetWriter.Write(achievementList[i].Acquired);
                targetWriter.Write(junkGenerator.Next());
            }
            
            for (int i = 0; i < 3; i++)     //Add some junk through here
            {
                targetWriter.Write(junkGenerator.Next());
            }
            

            targetWriter.Write(autoModeUnlocked);
            targetWriter.Write(debugButtonUnlocked);
            targetWriter.Write(unchainedModeUnlocked);
            targetWriter.Write(manualRechargeUnlocked);
            targetWriter.Write(hardModeUnlocked);
            targetWriter.Write(cometSkinUnlocked);

            for (int i = 0; i < 14; i++)    //Write some more junk at the end of the file
            {
                targetWriter.Write(junkGenerator.Next());
            }

            targetWriter.Flush();
            targetFile.Close();
        }

        /// <summary>
        /// Returns the number of achievements complete in the game.  Useful for unlocking situations that only require a certain
        /// number of achievements to get.
        /// </summary>
        /// <returns></returns>
        public static int AchievementCount()
        {
            int totalAchievements = 0;
            foreach (GameAchievement a in achievementList)
            {
                if (a.Acquired) { totalAchievements++; }
            }

            return totalAchievements;
        }

        /// <summary>
        /// Sets participating achievements and unlocks as completed in both the game's runtime environment and the saved data.
        /// IDs for achievements start numerically at 0, and IDs for unlocks start at 0.
        /// </summary>
        /// <param name="achievementID">ID of the achievement completed</param>
        public static void SetAchievement(int achievementID)
        {
            //No saving in a network game, and no achievements in auto mode
            if (GameSettings.isNetworkGame) { return; }
            // These returns come before SaveData, so neither network games nor auto mode touch the
            // file.
            if (GameSettings.Mode == GameMode.GAME_AUTO) { return; }

            // Every index of the list passes, the last one included. Negative IDs pass the test
            // and throw on the list access.
            if (achievementID < achievementList.Count)
            {
                achievementList[achievementID].SetAchievement(gameReference);
                // The debug button unlocks once the acquired count reaches Count - 1, which is 12
                // of 13.
                if (AchievementCount() == achievementList.Count - 1) { SetUnlock(4); }
            }
            else if (achievementID == 100)
            {
                // ID 100 only shows a test popup; it marks nothing acquired but still saves.
                gameReference.SpawnAchievmentDisplay("This is a test Achievement!", "Testing, 1...2...3");
            }

            // Every call rewrites the whole file, including calls for IDs that changed nothing.
            SaveData();
        }
        
        /// <summary>
        /// Sets game features as unlocked in both the game's runtime environment and the saved data.
        /// IDs for unlocks start at 0, and have no relation to achievement IDs.
        /// </summary>
        /// <param name="unlockID">ID of the achievement completed</param>
        public static void SetUnlock(int unlockID)
        {
            // Network games neither unlock features nor save.
            if (GameSettings.isNetworkGame) { return; }

            // IDs outside 0 to 4 change nothing but still rewrite the save.
            switch (unlockID)
            {
                // Each case queues its message only on the first unlock, so repeated calls show
                // nothing new.
                case 0:     //Auto Mode
                    if (!autoModeUnlocked)
                    {
                        autoModeUnlocked = true;
                        Messages.MessageIndeces.Add(0);
                    }
                    break;

                case 1:     //Hard Difficulty
                    if (!hardModeUnlocked)
                    {
                        hardModeUnlocked = true;
                        Messages.MessageIndeces.Add(1);
                    }
                    break;

                case 2:     //Unchained Mode
                    if (!unchainedModeUnlocked)
                    {
                        unchainedModeUnlocked = true;
                        Messages.MessageIndeces.Add(2);
                    }
                    break;
                case 3:     //Comet Sprites
                    if (!cometSkinUnlocked)
                    {
                        cometSkinUnlocked = true;
                        Messages.MessageIndeces.Add(3);
                    }
                    break;
                case 4:     //Debug Button
                    if(!debugButtonUnlocked)
                    {
                        debugButtonUnlocked = true;
                        Messages.MessageIndeces.Add(4);
                    }
                    break;
            }

            SaveData();
        }
    }
}
