/*
 * Holds game-wide settings and run state as static members, read directly by level and cell
 * building (mode, skill, warp flag, network flags) and by other code through the properties.
 * LoadSettings and SaveSettings persist part of this state to settings.xml in the application's
 * base directory: control input types, player colors, volumes, and the tutorial and mouse-capture
 * flags. Key bindings, mode, skill, score and the comet flags are not written. When the file is
 * missing, LoadSettings first writes it from the current values, and after parsing it applies the
 * loaded volumes to the audio system. AddScore keeps the arcade score and awards replay tokens at
 * fixed point steps.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System.Xml;
using System.IO;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;

namespace MeteorMadness
{
    public static class GameSettings
    {
        /// <summary>
        /// An index into PlayerColors.ColorList; the defaults 0 and 1 give the two players
        /// different colors from the start.
        /// </summary>
        static int playerOneColor = 0;

        public static int PlayerOneColor
        {
            get { return GameSettings.playerOneColor; }
            set { GameSettings.playerOneColor = value; }
        }

        static int playerTwoColor = 1;

        public static int PlayerTwoColor
        {
            get { return GameSettings.playerTwoColor; }
            set { GameSettings.playerTwoColor = value; }
        }

        /// <summary>
        /// Saved to the settings file as the enum's integer value.
        /// </summary>
        static ControlInput playerOneControl = ControlInput.CONTROL_GAMEPAD;

        public static ControlInput PlayerOneControl
        {
            get { return playerOneControl; }
            set { playerOneControl = value; }
        }

        static ControlInput playerTwoControl = ControlInput.CONTROL_GAMEPAD;

        /// <summary>
        /// Public fields rather than properties; Cell and LevelData read them while building a
        /// level, and isHost is only checked together with isNetworkGame.
        /// </summary>
        public static bool isNetworkGame = false;
        public static bool isHost = false;
        public static ControlInput PlayerTwoControl
        {
            get { return playerTwoControl; }
            set { playerTwoControl = value; }
        }

        static bool canCaptureMouse = false;

        public static bool CanCaptureMouse
        {
            get { return canCaptureMouse; }
            set { canCaptureMouse = value; }
        }

        /// <summary>
        /// Player one defaults to the arrow keys and player two to A, D, W and S; none of the key
        /// bindings are saved to the settings file.
        /// </summary>
        static Keys playerOneLeftKey = Keys.Left;

        public static Keys PlayerOneLeftKey
        {
            get { return playerOneLeftKey; }
            set { playerOneLeftKey = value; }
        }
        static Keys playerOneRightKey = Keys.Right;

        public static Keys PlayerOneRightKey
        {
            get { return playerOneRightKey; }
            set { playerOneRightKey = value; }
        }
        static Keys playerOneBoostKey = Keys.Up;

        public static Keys PlayerOneBoostKey
        {
            get { return playerOneBoostKey; }
            set { playerOneBoostKey = value; }
        }
        static Keys playerOneUseKey = Keys.Down;

        public static Keys PlayerOneUseKey
        {
            get { return playerOneUseKey; }
            set { playerOneUseKey = value; }
        }
        static Keys playerTwoLeftKey = Keys.A;

        public static Keys PlayerTwoLeftKey
        {
            get { return playerTwoLeftKey; }
            set { playerTwoLeftKey = value; }
        }
        static Keys playerTwoRightKey = Keys.D;

        public static Keys PlayerTwoRightKey
        {
            get { return playerTwoRightKey; }
            set { playerTwoRightKey = value; }
        }
        static Keys playerTwoBoostKey = Keys.W;

        public static Keys PlayerTwoBoostKey
        {
            get { return playerTwoBoostKey; }
            set { playerTwoBoostKey = value; }
        }
        static Keys playerTwoUseKey = Keys.S;

        public static Keys PlayerTwoUseKey
        {
            get { return playerTwoUseKey; }
            set { playerTwoUseKey = value; }
        }

        /// <summary>
        /// Not saved; Cell leaves out boost items when this is GAME_HARD.
        /// </summary>
        static GameMode mode = GameMode.GAME_ARCADE;
        
        public static GameMode Mode
        {
            get { return mode; }
            set { mode = value; }
        }

        /// <summary>
        /// Number of points between replay-token awards.
        /// </summary>
        private const ulong pointIncrement = 30000;

        static ulong arcadeScore = 0; 
        /// <summary>
        /// The score that must be exceeded for the next award; it rises by pointIncrement with each
        /// award, and the ArcadeScore setter does not change it.
        /// </summary>
        static ulong nextAward = pointIncrement; 

        public static ulong ArcadeScore
        {
            get { return arcadeScore; }
            set { arcadeScore = value; }
        }
        
        /// <summary>
        /// Level difficulty, starting at 1. LevelData uses it to pick the cell count and densities
        /// and to look for a fixed layout file named after it, and Cell uses it to decide which
        /// hazards to create.
        /// </summary>
        static uint skill = 1;

        public static uint Skill
        {
            get { return skill; }
            set { skill = value; }
        }
        /// <summary>
        /// Switches LevelData's generator to its warp rules for density and cell count.
        /// </summary>
        static bool isWarpLevel = false;

        static bool showTutorials = true;

        public static bool ShowTutorials
        {
            get { return showTutorials; }
            set { showTutorials = value; }
        }

        /// <summary>
        /// The setter only stores the value; volumes reach the audio system at the end of
        /// LoadSettings.
        /// </summary>
        static float musicVolume = 1f;

        public static float MusicVolume
        {
            get { return musicVolume; }
            set { musicVolume = value; }
        }

        static float soundVolume = 1f;

        public static float SoundVolume
        {
            get { return soundVolume; }
            set { soundVolume = value; }
        }

        public static bool IsWarpLevel
        {
            get { return isWarpLevel; }
            set { isWarpLevel = value; }
        }

        /// <summary>
        /// Per-player flags that the settings file neither writes nor reads.
        /// </summary>
        static bool playerOneComet = false;
        static bool playerTwoComet = false;
        public static bool PlayerOneComet
        {
            get { return GameSettings.playerOneComet; }
            set { GameSettings.playerOneComet = value; }
        }

        public static bool PlayerTwoComet
        {
            get { return GameSettings.playerTwoComet; }
            set { GameSettings.playerTwoComet = value; }
        }

        /// <summary>
        /// Each top-level element is matched by name and used only when its first child is the
        /// expected element; unknown elements are skipped. int.Parse, float.Parse and bool.Parse
        /// throw on bad text, so loading stops partway through, and the volumes are then not
        /// applied.
        /// </summary>
        public static void LoadSettings()
        {
            string settingsPath = AppContext.BaseDirectory + "/settings.xml";

            if (!File.Exists(settingsPath))
            {
                // A missing file is first created from the current values, so the read below
                // always has a file to open.
                SaveSettings();
            }
            StreamReader settingsFile = File.OpenText(settingsPath);
            XmlDocument settingsData = new XmlDocument();
            settingsData.XmlResolver = null;

            settingsData.Load(settingsFile);
            // The document is in memory now, so the file is closed before any value is parsed.
            settingsFile.Close();
            foreach (XmlNode settingNode in settingsData.DocumentElement.ChildNodes)
            {
                if (settingNode.Name == "ControlInput1")
                {
                    if (settingNode.FirstChild.Name == "Input")
                    {
                        playerOneControl = (ControlInput)int.Parse(settingNode.FirstChild.InnerText);
                    }
                }

                else if (settingNode.Name == "ControlInput2")
                {
                    if (settingNode.FirstChild.Name == "Input")
                    {
                        playerTwoControl = (ControlInput)int.Parse(settingNode.FirstChild.InnerText);
                    }
                }
                else
                {
                    if (settingNode.Name == "PlayerOneColor")
                    {
                        if (settingNode.FirstChild.Name == "Color")
                        {
                            int playerOneColorX = int.Parse(settingNode.FirstChild.InnerText);
                            // Indexes past the end are pulled down to the last color; with five
                            // colors a stored 7 becomes 4.
                            if (playerOneColorX >= PlayerColors.ColorList.Count)
                            {
                                playerOneColorX = PlayerColors.ColorList.Count - 1;
                            }
                            playerOneColor = playerOneColorX;
                        }
                    }
                    if (settingNode.Name == "PlayerTwoColor")
                    {
                        if (settingNode.FirstChild.Name == "Color")
                        {
                            int playerTwoColorX = int.Parse(settingNode.FirstChild.InnerText);
                            if (playerTwoColorX >= PlayerColors.ColorList.Count)
                            {
                                playerTwoColorX = PlayerColors.ColorList.Count - 1;
                            }
                            playerTwoColor = playerTwoColorX;
                        }
                    }

                    if (settingNode.Name == "MusicVolume")
                    {
                        if (settingNode.FirstChild.Name == "Value")
                        {
                            musicVolume = float.Parse(settingNode.FirstChild.InnerText);
                        }
                    }
                    if (settingNode.Name == "SoundFXVolume")
                    {
                        if (settingNode.FirstChild.Name == "Value")
                        {
                            soundVolume = float.Parse(settingNode.FirstChild.InnerText);
                        }
                    }
                    if (settingNode.Name == "ShowTutorials")
                    {
                        if (settingNode.FirstChild.Name == "Value")
                        {
                            showTutorials = bool.Parse(settingNode.FirstChild.InnerText);
                        }
                    }
                    if (settingNode.Name == "CanCaptureMouse")
                    {
                        if (settingNode.FirstChild.Name == "Value")
                        {
                            canCaptureMouse = bool.Parse(settingNode.FirstChild.InnerText);
                        }
                    }
                }
            }

            // The loaded volumes are pushed to the global sound-effect and music volumes here.
            SoundEffect.MasterVolume = GameSettings.soundVolume;
            MediaPlayer.Volume = GameSettings.musicVolume;
        }

        /// <summary>
        /// Writes every persisted value and overwrites the file. The element and child names
        /// written here must match the ones LoadSettings looks for.
        /// </summary>
        public static void SaveSettings()
        {
            string settingsPath = AppContext.BaseDirectory + "/settings.xml";
            XmlWriterSettings xmlSettings = new XmlWriterSettings();
            xmlSettings.Indent = true;
            xmlSettings.IndentChars = "\t";

            using (XmlWriter xmlOut = XmlWriter.Create(settingsPath, xmlSettings))
            {
                // Passing true writes standalone="yes" in the XML declaration.
                xmlOut.WriteStartDocument(true);
                xmlOut.WriteStartElement("GameSettings");
                xmlOut.WriteStartElement("ControlInput1");
                {
                    // Enums are written as integers because LoadSettings casts the parsed integer
                    // back to the enum.
                    xmlOut.WriteElementString("Input", String.Format("{0}", (int)playerOneControl));
                }
                xmlOut.WriteEndElement();
                xmlOut.WriteStartElement("ControlInput2");
                {
                    xmlOut.WriteElementString("Input", String.Format("{0}", (int)playerTwoControl));
                }
                xmlOut.WriteEndElement();
                xmlOut.WriteStartElement("PlayerOneColor");
                {
                    xmlOut.WriteElementString("Color", playerOneColor.ToString());
                }
                xmlOut.WriteEndElement();
                xmlOut.WriteStartElement("PlayerTwoColor");
                {
                    xmlOut.WriteElementString("Color", playerTwoColor.ToString());
                }
                xmlOut.WriteEndElement();

                xmlOut.WriteStartElement("MusicVolume");
                {
                    xmlOut.WriteElementString("Value", musicVolume.ToString());
                }
                xmlOut.WriteEndElement();
                xmlOut.WriteStartElement("SoundFXVolume");
                {
                    xmlOut.WriteElementString("Value", soundVolume.ToString());
                }
                xmlOut.WriteEndElement();
                xmlOut.WriteStartElement("ShowTutorials");
                {
                    // Booleans format as True or False, which bool.Parse reads back.
                    xmlOut.WriteElementString("Value", String.Format("{0}", showTutorials));
                }
                xmlOut.WriteEndElement();
                xmlOut.WriteStartElement("CanCaptureMouse");
                {
                    xmlOut.WriteElementString("Value", String.Format("{0}", canCaptureMouse));
                }
                xmlOut.WriteEndElement();

                xmlOut.WriteEndElement();
                xmlOut.WriteEndDocument();
                xmlOut.Flush();
                xmlOut.Close();
            }
        }

        /// <summary>
        /// Gives a replay token when the score passes nextAward (strictly greater), at most one per
        /// call. From 29000, adding 2000 gives 31000 &gt; 30000, so a token is given and nextAward
        /// becomes 60000. Reaching exactly 30000 gives nothing yet. A single gain that passes two
        /// steps still gives one token and raises nextAward by one step only.
        /// </summary>
        public static void AddScore(ulong value, GameMain sendingGameLoop)
        {
            arcadeScore += value;
            if (arcadeScore > nextAward)
            {
                nextAward += pointIncrement;
                sendingGameLoop.AddReplayToken();
            }
        }
    }
}
