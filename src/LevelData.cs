/*
 * Builds a level as a vertical stack of Cells, each 600 units tall, placed at Y 0, -600, -1200 and
 * so on. The generator constructor first counts the numbered cell files in each density folder. It
 * then either loads a fixed layout file named after the skill or picks cells at random, and
 * finally records the finish line. A network host also fills CellIDList, so the second constructor
 * can rebuild the same level from that list. Cells keep their entities until DumpCellToLevel moves
 * one cell's entities into the shared EntityList and attaches the caller's event handlers.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System.Xml;
using System.IO;
using Microsoft.Xna.Framework.Content;

namespace MeteorMadness
{
    public class LevelData
    {
        /// <summary>
        /// Built cells in slot order. An empty slot leaves no entry, so a list index can be smaller
        /// than the cell's slot (CellVolume.Y / -600).
        /// </summary>
        List<Cell> cellList;
        /// <summary>
        /// Filled only by DumpCellToLevel; it starts empty.
        /// </summary>
        List<Entity> entityList;
        int finishLine;

        //Sync cell
        List<KeyValuePair<int,CellDensity>> cellIDList = new List<KeyValuePair<int,CellDensity>>();
        /// <summary>
        /// One entry per slot in slot order, with ID -1 for an empty slot; it is only filled for a
        /// network host and otherwise stays empty.
        /// </summary>
        public List<KeyValuePair<int, CellDensity>> CellIDList
        {
            get { return cellIDList; }
        }

        public List<Cell> CellList
        {
            get { return cellList; }
        }

        public List<Entity> EntityList
        {
            get { return entityList; }
            set { entityList = value; }
        }

        /// <summary>
        /// World Y of the finish, one cell beyond the last built cell, or 0 for a level with no
        /// cells.
        /// </summary>
        public int FinishLine
        {
            get { return finishLine;}
            set { finishLine = value; }
        }

        //Level Generator
        public LevelData(ContentManager contentManager, ContentManager soundContentManager)
        {
            // Reset before any cell, and so any entity, is created for this level.
            Entity.HighestUniqueEntityID = 0;

            int maxCellCount = 0;            
            int lightCellCount = 0;
            int mediumCellCount = 0;
            int heavyCellCount = 0;
            int miscCellCount = 0;
            int warpzoneCellCount = 0;
            // Cell count by skill: below 5 gives 20, below 10 gives 24, below 15 gives 32. A warp
            // level raises this to 64, but skill 15 or more is checked last and sets 36 either
            // way, so skill 16 on a warp level gets 36.
            if (GameSettings.Skill < 5)
            {
                maxCellCount = 20; 
            }
            else if (GameSettings.Skill < 10)
            {
                maxCellCount = 24; 
            }
            else if (GameSettings.Skill < 15)
            {
                maxCellCount = 32; 
            }

            if (GameSettings.IsWarpLevel)
            {
                maxCellCount = 64;
            }

            if (GameSettings.Skill >= 15)
            {
                maxCellCount = 36; 
            }

            // Each folder is counted by probing 0.xml, 1.xml and so on until a file is missing, so
            // files must be numbered without gaps; a folder holding 0 to 7 counts 8.
            string cellPath = "Content/Cells/light/";
            
            while (File.Exists(String.Format("{0}{1}.xml", cellPath, lightCellCount)))
            {
                lightCellCount++;
            }
            cellPath = "Content/Cells/medium/";
            while (File.Exists(String.Format("{0}{1}.xml", cellPath, mediumCellCount)))
            {
                mediumCellCount++;
            }
            cellPath = "Content/Cells/heavy/";
            while (File.Exists(String.Format("{0}{1}.xml", cellPath, heavyCellCount)))
            {
                heavyCellCount++;
            }
            cellPath = "Content/Cells/warp/";
            while (File.Exists(String.Format("{0}{1}.xml", cellPath, warpzoneCellCount)))
            {
                warpzoneCellCount++;
            }
            cellPath = "Content/Cells/misc/";
            while (File.Exists(String.Format("{0}{1}.xml", cellPath, miscCellCount)))
            {
                miscCellCount++;
            }

            cellList = new List<Cell>();
            entityList = new List<Entity>();

            cellPath = "Content/layouts/";
            // A layout named after the skill, such as Content/layouts/3.xml at skill 3, replaces
            // random generation, and maxCellCount then goes unused.
            if (File.Exists(String.Format("{0}{1}.xml", cellPath, GameSettings.Skill)))
            {
                LoadLevel(String.Format("{0}{1}.xml", cellPath, GameSettings.Skill), contentManager, soundContentManager, lightCellCount, mediumCellCount, heavyCellCount, warpzoneCellCount);
            }
            else
            {
                GenerateLevel(maxCellCount, contentManager, soundContentManager, lightCellCount, mediumCellCount, heavyCellCount, warpzoneCellCount);
            }

            // Run after the cells are built so the list matches cellList in order. A skipped slot
            // goes out as ID -1, which the guest's loader leaves empty too.
            if (GameSettings.isNetworkGame && GameSettings.isHost)
            {
                foreach (Cell newCell in cellList)
                {
                    // CellVolume.Y / -600 is the slot index: a cell at Y -1800 is slot 3, so if
                    // only two entries exist, one -1 entry is added before it.
                    while (cellIDList.Count < newCell.CellVolume.Y / -600)
                    {
                        cellIDList.Add(new KeyValuePair<int, CellDensity>(-1, CellDensity.DENSITY_LIGHT));
                    }
                    KeyValuePair<int, CellDensity> idPair = new KeyValuePair<int, CellDensity>(newCell.CellID, newCell.Density);
                    cellIDList.Add(idPair);
                }
            }

            // Each cell is 600 units tall and the level runs toward negative Y. The finish line
            // lies one cell above the last cell's top, counting skipped slots. For example, 20
            // cells put it at -12000.
            finishLine = cellList.Count == 0 ? 0 : cellList[cellList.Count - 1].CellVolume.Y - 600;
        }
        /// <summary>
        /// Rebuilds a level from a slot list shaped like CellIDList, so -1 entries leave the same
        /// gaps and every cell gets the same Y as on the side that built the list; nothing is
        /// chosen at random here.
        /// </summary>
        public LevelData(List<KeyValuePair<int,CellDensity>> cellLayout, ContentManager contentManager, ContentManager soundContentManager)
        {
             Entity.HighestUniqueEntityID = 0;
             cellList = new List<Cell>();
             entityList = new List<Entity>();

             LoadLevel(cellLayout, contentManager, soundContentManager);

             finishLine = cellList.Count == 0 ? 0 : cellList[cellList.Count - 1].CellVolume.Y - 600;
        }
         
        /// <summary>
        /// Slot 0 is always light cell 0 and is the only cell marked active. For each later slot a
        /// density and an ID are drawn, and the draw is repeated while both equal the previous
        /// cell's, so no two neighbours load the same file.
        /// </summary>
        private void GenerateLevel(int cellCount, ContentManager contentManager, ContentManager soundContentManager, int lightCellCount, int mediumCellCount, int heavyCellCount, int warpCellCount)
        {
            Random rand = new Random();
            Random cellRand = new Random();

            int previousCellID = -1;

            for (int i = 0; i < cellCount; i++)
            {
                Cell newCell;
                int relativeLocation = i * -600;

                if (i == 0)
                {
                    newCell = new Cell(0, CellDensity.DENSITY_LIGHT, contentManager, soundContentManager, relativeLocation);
                    newCell.Active = true;
                    cellList.Add(newCell);
                    continue;
                }

                

                int chosenDensity;
                int chosenCellID;

                do
                {
                    // Draws 0, 1 or 2, which are cast to CellDensity below; the value 3 is only
                    // reached through the remapping that follows.
                    chosenDensity = rand.Next(0, 3); // We're neglecting MISC cells.

                    // On normal levels only 0 is used below skill 2, a 2 becomes 1 below skill 4,
                    // and above skill 8 a 2 becomes 3 and a 1 becomes 0; at skill 9 a drawn 1 ends
                    // as 0.
                    if (!GameSettings.IsWarpLevel)
                    {
                        if (GameSettings.Skill < 2)
                        {
                            chosenDensity = 0;
                        }

                        if (GameSettings.Skill < 4 && chosenDensity == 2)
                        {
                            chosenDensity = 1;
                        }

                        if (GameSettings.Skill > 8)
                        {
                            if (chosenDensity == 2)
                            {
                                chosenDensity = 3;
                            }
                            else if (chosenDensity == 1)
                            {
                                chosenDensity = 0;
                            }
                        }
                    }
                    else
                    {
                        // Warp levels turn 1 and 2 into 3, so only 0 and 3 occur, and 3 is always
                        // used after a cell whose density is DENSITY_LIGHT.
                        if (chosenDensity == 1 || chosenDensity == 2)
                        {
                            chosenDensity = 3;
                        }

                        if (cellList[i - 1].Density == CellDensity.DENSITY_LIGHT)
                        {
                            chosenDensity = 3;
                        }
                    }

                    switch ((CellDensity)chosenDensity)
                    {
                        case CellDensity.DENSITY_LIGHT:
                            // Light IDs are drawn from 1 upward, so light cell 0 is only used for
                            // the first slot.
                            chosenCellID = cellRand.Next(1, lightCellCount);
                            break;
                        case CellDensity.DENSITY_MEDIUM:
                            chosenCellID = cellRand.Next(0, mediumCellCount);
                            break;
                        case CellDensity.DENSITY_HEAVY:
                            chosenCellID = cellRand.Next(0, heavyCellCount);
                            break;
                        case CellDensity.DENSITY_WARPZONE:
                            chosenCellID = cellRand.Next(0, warpCellCount);
                            break;
                        // Any other density gets ID 0.
                        default:
                            chosenCellID = 0;
                            break;
                    }

                } while (chosenDensity == (int)cellList[i-1].Density && chosenCellID == previousCellID) ;

                newCell = new Cell(chosenCellID, (CellDensity)chosenDensity, contentManager, soundContentManager, relativeLocation);
                cellList.Add(newCell);
                previousCellID = chosenCellID;
            }
        }
        /// <summary>
        /// Reads a fixed layout. Each Cell element takes the next 600-unit slot; other elements are
        /// skipped without using a slot. Density must come before ID among the attributes, because
        /// the ID is checked against the file count for the density read so far; with ID first it
        /// is checked against the light count. A missing ID means 0, and an out-of-range ID leaves
        /// the slot empty but still advances it.
        /// </summary>
        private void LoadLevel(string levelPath, ContentManager contentManager, ContentManager soundContentManager, int lightCellCount, int mediumCellCount, int heavyCellCount, int warpCellCount)
        {
            ///////////////////
            // Load each cell as a master XML file.
            ///////////////////

            StreamReader cellFile = File.OpenText(levelPath);
            XmlDocument cellData = new XmlDocument();
            cellData.XmlResolver = null;
            cellData.Load(cellFile);

            // Iterate through each cell.
            int currentCell = 0;
            foreach (XmlNode cellNode in cellData.DocumentElement.ChildNodes)
            {
                if (cellNode.Name == "Cell")
                {
                    Cell newCell;
                    int relativeLocation = currentCell * -600;
                    int cellID = 0;
                    CellDensity cellDensity = CellDensity.DENSITY_LIGHT;

                    // Check the cell's attributes.
                    foreach (XmlAttribute attribute in cellNode.Attributes)
                    {
                        if (attribute.Name == "Density")
                        {
                            // An unrecognised Density value keeps the density set before it, which
                            // is light by default.
                            switch (attribute.Value)
                            {
                                case "Light":
                                    cellDensity = CellDensity.DENSITY_LIGHT;
                                    break;

                                case "Medium":
                                    cellDensity = CellDensity.DENSITY_MEDIUM;
                                    break;

                                case "Heavy":
                                    cellDensity = CellDensity.DENSITY_HEAVY;
                                    break;

                                case "Warp":
                                    cellDensity = CellDensity.DENSITY_WARPZONE;
                                    break;

                                case "Misc":
                                    cellDensity = CellDensity.DENSITY_MISC;
                                    break;
                            }
                        }

                        if (attribute.Name == "ID")
                        {
                            int checkID = int.Parse(attribute.Value);

                            // Misc has no case here, as its file count is not passed in, so any
                            // ID it gives is ignored and file 0 is used.
                            switch (cellDensity)
                            {
                                case CellDensity.DENSITY_LIGHT:
                                    if (checkID < lightCellCount && checkID >=0)
                                    {
                                        cellID = checkID;
                                    }
                                    else
                                    {
                                        cellID = -1;
                                    }
                                    break;
                                case CellDensity.DENSITY_MEDIUM:
                                    if (checkID < mediumCellCount && checkID >= 0)
                                    {
                                        cellID = checkID;
                                    }
                                    else
                                    {
                                        cellID = -1;
                                    }
                                    break;
                                case CellDensity.DENSITY_HEAVY:
                                    if (checkID < heavyCellCount && checkID >= 0)
                                    {
                                        cellID = checkID;
                                    }
                                    else
                                    {
                                        cellID = -1;
                                    }
                                    break;
                                case CellDensity.DENSITY_WARPZONE:
                                    if (checkID < warpCellCount && checkID >= 0)
                                    {
                                        cellID = checkID;
                                    }
                                    else
                                    {
                                        cellID = -1;
                                    }
                                    break;

                            }
                        }
                    }
                    // Example: light IDs 2, 99 and 4 with only 10 light files build cells at 0 and
                    // -1200 and leave -600 empty.
                    if (cellID >= 0)
                    {
                        newCell = new Cell(cellID, cellDensity, contentManager, soundContentManager, relativeLocation);
                        cellList.Add(newCell);
                    }

                    currentCell++;
                }
            }
            cellFile.Close();
        }
        /// <summary>
        /// Negative keys leave a gap, and currentCell advances for every entry, so each cell's Y
        /// matches its position in the list.
        /// </summary>
        private void LoadLevel(List<KeyValuePair<int,CellDensity>> cellLayout, ContentManager contentManager, ContentManager soundContentManager)
        {
            // Iterate through each cell.
            int currentCell = 0;
            foreach (KeyValuePair<int,CellDensity> cell in cellLayout)
            {
                int relativeLocation = currentCell * -600;

                if (cell.Key >= 0)
                {
                    Cell newCell = new Cell(cell.Key, cell.Value, contentManager, soundContentManager, relativeLocation);
                    cellList.Add(newCell);
                }

                currentCell++;
            }
        }
        /// <summary>
        /// cellID is a position in cellList, not a Cell.CellID, and it differs from the slot when
        /// earlier slots were empty. Each entity gets the destroy and change handlers, black holes
        /// also get the hole-triggered handler, and each is added to EntityList. The cell's own
        /// list is left as it is, so a second call for the same index adds the entities and
        /// handlers again.
        /// </summary>
        public void DumpCellToLevel(int cellID, Entity.DestructionHandler currentEntity_Destroy, Entity.EntityChangeBroadcast currentEntity_ChangeBroadcast, BlackHole.BlackHoleCounterHandler blackHole_Triggered)
        {
            foreach (Entity entity in cellList[cellID].EntityList)
            {
                entity.Destroy += new Entity.DestructionHandler(currentEntity_Destroy);
                entity.ChangeBroadcast += new Entity.EntityChangeBroadcast(currentEntity_ChangeBroadcast);
                entityList.Add(entity);
           
                if (entity is BlackHole)
                {
                    BlackHole theHole = (BlackHole)entity;
                    theHole.HoleTriggered += new BlackHole.BlackHoleCounterHandler(blackHole_Triggered);
                }
            }
        }
    }
}
