/*
 * Builds one screen-sized slice of a level from an XML file chosen by density folder and ID,
 * turning each child element into an entity placed at the cell's vertical offset. The constructor
 * reads the whole file in one pass. A Location child gives each entity's coordinates, the element
 * name picks the entity type, and GameSettings (mode, skill, network flag) decides whether the
 * entity is created or skipped. Class-wide textures and the break sound are set on each entity
 * class just before an instance is made. The filled EntityList stays with the cell until the level
 * copies it out.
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
    public class Cell
    {
        /// <summary>
        /// The number in the cell's file name, not its position in the level; LevelData records it
        /// together with Density in CellIDList so the same file can be loaded elsewhere.
        /// </summary>
        int cellID;
        List<Entity> entityList;
        /// <summary>
        /// An 800 by 600 rectangle whose top is the yLocation given to the constructor, so the cell
        /// covers yLocation to yLocation + 600.
        /// </summary>
        Rectangle cellVolume;
        /// <summary>
        /// Same size as cellVolume but 600 further down in Y, which is the stretch just before the
        /// cell along a level that runs toward negative Y.
        /// </summary>
        Rectangle triggerVolume;
        CellDensity cellDensity;

        /// <summary>
        /// Only set from outside; the level generator marks its first cell active as soon as it is
        /// created.
        /// </summary>
        bool active;

        public int CellID
        {
            get { return cellID; }
        }

        public List<Entity> EntityList
        {
            get { return entityList; }
        }

        public Rectangle CellVolume
        {
            get { return cellVolume; }
        }

        public Rectangle TriggerVolume
        {
            get { return triggerVolume; }
        }
        
        public CellDensity Density
        {
            get { return cellDensity; }
        }

        public bool Active
        {
            get { return active; }
            set { active = value; }
        }

        /// <summary>
        /// yLocation is the cell's top in world coordinates, a multiple of -600 when LevelData
        /// builds the cell. The file is opened and parsed here, so a missing or malformed cell file
        /// throws out of the constructor.
        /// </summary>
        public Cell(int cellID, CellDensity density, ContentManager contentManager, ContentManager soundContentManager, int yLocation)
        {
            this.cellID = cellID;
            entityList = new List<Entity>();

            string cellPath;
            // Used only to shift BoostItemFill positions further down.
            Random rand = new Random();

            // Any density without a case here falls back to the light folder.
            switch (density)
            {
                case CellDensity.DENSITY_LIGHT:
                    cellPath = "Content/Cells/light/";
                    break;
                case CellDensity.DENSITY_MEDIUM:
                    cellPath = "Content/Cells/medium/";
                    break;
                case CellDensity.DENSITY_HEAVY:
                    cellPath = "Content/Cells/heavy/";
                    break;
                case CellDensity.DENSITY_WARPZONE:
                    cellPath = "Content/Cells/warp/";
                    break;
                case CellDensity.DENSITY_MISC:
                    cellPath = "Content/Cells/misc/";
                    break;
                default:
                    cellPath = "Content/Cells/light/";
                    break;
            }

            // The path is the folder plus the ID; for example, ID 3 of medium density reads
            // Content/Cells/medium/3.xml.
            StreamReader cellFile = File.OpenText(String.Format("{0}{1}.xml", cellPath, cellID));
            XmlDocument cellData = new XmlDocument();
            cellData.XmlResolver = null;

            cellData.Load(cellFile);
            // Each direct child of the root element describes one entity, and its element name
            // selects the type.
            foreach (XmlNode entityNode in cellData.DocumentElement.ChildNodes)
            {
                
                string entityName = entityNode.Name;

                //Set initial value to (0,0), then force it's randomness if it is needed.
                Vector2 entityLocation = new Vector2(0, 0);
                String[] innerText = { "", "" };

                // Loop through all the XML nodes under the parent
                foreach (XmlNode childNode in entityNode.ChildNodes)
                {
                    switch (childNode.Name)
                    {
                        // Location text is "x,y", and only y is shifted by the cell's offset:
                        // "120,-300" in a cell at yLocation -1200 lands at (120, -1500). An entity
                        // with no Location stays at (0,0) without the offset.
                        case "Location":
                            innerText = childNode.InnerText.Split(',');
                            entityLocation = new Vector2(int.Parse(innerText[0]), int.Parse(innerText[1]) + yLocation);
                            break;
                    }
                }

                switch (entityName)
                {
                    // Each branch sets the class-wide assets first and only then constructs the
                    // instance.
                    case "SmallMeteor":
                        Meteor.BreakSound = soundContentManager.Load<SoundEffect>("snd/break");
                        SmallMeteor.MainTexture = contentManager.Load<Texture2D>("gfx/obstacles/meteorfrag");
                        SmallMeteor currentMeteor = new SmallMeteor(entityLocation);
                        entityList.Add(currentMeteor);
                        break;
                    case "MediumMeteor":
                        Meteor.BreakSound = soundContentManager.Load<SoundEffect>("snd/break");
                        MediumMeteor.MainTexture = contentManager.Load<Texture2D>("gfx/obstacles/meteor");
                        MediumMeteor currentMediumMeteor = new MediumMeteor(entityLocation);
                        entityList.Add(currentMediumMeteor);
                        break;
                    case "LargeMeteor":
                        Meteor.BreakSound = soundContentManager.Load<SoundEffect>("snd/break");
                        LargeMeteor.MainTexture = contentManager.Load<Texture2D>("gfx/obstacles/medmeteor");
                        LargeMeteor currentLargeMeteor = new LargeMeteor(entityLocation);
                        entityList.Add(currentLargeMeteor);
                        break;
                    case "BoostItemSmall":
                        // In hard mode boost items are dropped; this break leaves the switch, so
                        // nothing is added.
                        if (GameSettings.Mode == GameMode.GAME_HARD) //hard mode, no items.
                        {
                            break;
                        }
                        BoostItemSmall.MainTexture = contentManager.Load<Texture2D>("gfx/itm/boost");
                        BoostItemSmall itemToInsert = new BoostItemSmall(entityLocation);
                        entityList.Add(itemToInsert);
                        break;
                    case "BoostItemFill":
                        if (GameSettings.Mode == GameMode.GAME_HARD)
                        {
                            break;
                        }
                        // Above skill 2 the fill item is pushed sideways by 7 to 19 units, left or
                        // right with even odds; offset 12 with direction -1 moves X from 400 to
                        // 388. Network games skip this, so the position does not depend on each
                        // machine's own random numbers.
                        if (GameSettings.Skill > 2 && !GameSettings.isNetworkGame)
                        {
                            int direction = 1;
                            if (rand.Next(0, 100) >= 50)
                            {
                                direction = -1;
                            }
                            int offSet = rand.Next(7, 20) * direction;
                            entityLocation = new Vector2(entityLocation.X + offSet, entityLocation.Y);
                        }
                        BoostItemFill.MainTexture = contentManager.Load<Texture2D>("gfx/itm/boost");
                        BoostItemFill fillItemToInsert = new BoostItemFill(entityLocation);
                        entityList.Add(fillItemToInsert);
                        break;
                    // Black holes appear from skill 5, comets from skill 7 and spike balls from
                    // skill 10; at lower skill the element is skipped.
                    case "BlackHole":
                        if (GameSettings.Skill < 5)
                        {
                            break;
                        }
                        BlackHole.MainTexture = contentManager.Load<Texture2D>("gfx/obstacles/blackhole");
                        BlackHole.ParticleTexture = contentManager.Load<Texture2D>("gfx/obstacles/blackholeparticle");
                        BlackHole blackHoleToInsert = new BlackHole(entityLocation);
                        entityList.Add(blackHoleToInsert);
                        break;
                    case "Comet":
                        if (GameSettings.Skill < 7)
                        {
                            break;

                        }
                        Comet.MainTexture = contentManager.Load<Texture2D>("gfx/obstacles/comethead");
                        Comet.TailTexture = contentManager.Load<Texture2D>("gfx/obstacles/comettail");
                        Comet cometToInsert = new Comet(entityLocation);
                        entityList.Add(cometToInsert);
                        break;
                    case "SpikeBall":
                        if (GameSettings.Skill < 10)
                        {
                            break;
                        }
                        SpikeBall.MainTexture = contentManager.Load<Texture2D>("gfx/obstacles/spikeball");
                        // SpikeBall is the only entity here that also receives the content
                        // manager.
                        SpikeBall spikeBallToInsert = new SpikeBall(entityLocation, contentManager);
                        entityList.Add(spikeBallToInsert);
                        break;
                    // ShieldItem elements, like any element name not listed, produce no entity.
                    case "ShieldItem":
                        break;

                }
            }
            cellFile.Close();

            // Example: yLocation -1200 gives cellVolume from Y -1200 to -600 and triggerVolume
            // from -600 to 0.
            cellVolume = new Rectangle(0, yLocation, 800, 600);
            cellDensity = density;
            triggerVolume = new Rectangle(cellVolume.X, cellVolume.Y + 600, 800, 600);
        }

       
    }
}
