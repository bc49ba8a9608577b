using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

namespace MeteorMadness
{
    /// <summary>
    /// This is the generic Entity class.  Entities exist within a map and interact with eachother (and
    /// the player) in various ways.  This class provides universal functionality for the game's entity
    /// system - object to object collision management, and uniform rendering across the board.  Entity-
    /// Specific code is kept in subclasses.
    /// </summary>
    public class Entity
    {

        //Public
        public delegate void EntityTouchHandler(object thisEntity, object otherEntity, GameTime gameTime);
        /// <summary>
        /// Each constructor subscribes Entity_EntityTouch, so this event is never null and Update
        /// can raise it without a check.
        /// </summary>
        public event EntityTouchHandler EntityTouch;

        public delegate void DestructionHandler(object thisEntity, int value, bool isAttackerP1);
        /// <summary>
        /// Destroy may have no subscribers; TakeDamage checks for null before raising it.
        /// </summary>
        public event DestructionHandler Destroy;

        public delegate void EntityChangeBroadcast(Entity thisEntity, EntityBroadcastType broadcastType);
        /// <summary>
        /// This event is raised with no null check. On a network host at least one handler must be
        /// attached before Update, Remove or TakeDamage runs, or a NullReferenceException follows.
        /// </summary>
        public event EntityChangeBroadcast ChangeBroadcast;

        /// <summary>
        /// This is a shared counter that GenerateNewID advances on the host; it is never reset
        /// here.
        /// </summary>
        public static int HighestUniqueEntityID = 0;

        /// <summary>
        /// Used to get or set the entity's current activity status - whether it should move/draw or not.
        /// </summary>
        public bool Active
        {
            get { return active; }
            set { active = value; }
        }
        
        /// <summary>
        /// Get or set the entity's speed relative to its angle
        /// </summary>
        public Vector2 Speed
        {
            get { return speed; }
            set { speed = value; }
        }

        /// <summary>
        /// Get or set the entity's HitBox for collision operations
        /// </summary>
        public HitBox HBox
        {
            get { return hbox; }
            set { hbox = value; }
        }

        /// <summary>
        /// Get or set the entity's on-screen position
        /// </summary>
        public Vector2 Position
        {
            get { return position; }
            set { position = value; }
        }

        /// <summary>
        /// Get or set the current entity's point value.
        /// </summary>
        public int PointValue
        {
            get { return pointValue; }
            set { pointValue = value; }
        }

        /// <summary>
        /// Get or set the current entity's angle (in degrees) to the world.
        /// </summary>
        public float Angle
        {
            get { return angle; }
            set { angle = value; }
        }

        /// <summary>
        /// Get or set the entity's mass.  Mass refers to the number of collisions that can be taken before the entity does something (usually
        /// has an amount of points, but not always).
        /// </summary>
        public byte Mass
        {
            get { return mass; }
            set { mass = value; }
        }

        /// <summary>
        /// Get or set the entity's unique ID on the server/client.  Has meaning in network games only.
        /// </summary>
        public int UniqueID
        {
            get { return uniqueID; }
            set { uniqueID = value; }
        }

        /// <summary>
        /// Get or set the entity's current Type value.
        /// </summary>
        public EntityType Type
        {
            get { return type; }
            set { type = value; }
        }

        /// <summary>
        /// Get or set the entity's RenderLayer value.  Use only valid predefined values - FAR, MID, or NEAR.
        /// </summary>
        public RenderLayer Layer
        {
            get { return layer; }
            set { layer = value; }
        }

        /// <summary>
        /// Get or set the entity's main rendering texture.
        /// </summary>
        public Texture2D MainTex
        {
            get { return mainTex; }
            set { mainTex = value; } 
        }

        public Color OverlayColor
        {
            get { return overlayColor; }
            set { overlayColor = value; }
        }

        /// <summary>
        /// Gets the draw size of the entity.  Brief note, this differentiates between the drawing size and hitbox size.  To alter them,
        /// look to alter values in the hboxSize tuple.
        /// </summary>
        public Vector2 RenderSize
        {
            get { return renderSize; }
        }

        /// <summary>
        /// Gets or sets the destruction sound of the entity.  This sound gets played whenever the Destroy()
        /// call was triggered (e.g., the object's mass points reached 0 or the object has been otherwise
        /// destroyed).
        /// </summary>
        public SoundEffect DestructionSound
        {
            get { return destructionSound; }
            set { destructionSound = value; }
        }

        //Private
        private bool active = true;
        private Vector2 speed;
        private Color overlayColor = Color.White;

        private HitBox hbox;
        private Vector2 renderSize;
        private Vector2 position;

        private int pointValue;
        private float angle;
        private byte mass;
        private int uniqueID;

        private EntityType type;
        private SoundEffect destructionSound;

        private RenderLayer layer;
        private Texture2D mainTex;

        /// <summary>
        /// The default constructor for the generic entity.
        /// </summary>
        /// <param name="inputPosition">Unscaled screen position of the entity.</param>
        /// <param name="inputSize">Size of the entity; generally this is the drawing size.</param>
        public Entity(Vector2 inputPosition, Vector2 inputSize)
        {
            position = inputPosition;
            hbox = new HitBox(inputPosition, inputSize, CollisionType.COL_SOLID);
            renderSize = inputSize;
            // Position is already passed to the HitBox constructor; the extra Move keeps the box
            // placed the same way Update places it.
            hbox.Move(position);
            layer = RenderLayer.LAYER_MID;
            angle = 0f;
            mass = 0;
            speed = new Vector2(0f, 0f);
            active = true;

            EntityTouch += new EntityTouchHandler(Entity_EntityTouch);
        }

        /// <summary>
        /// Another constructor for when the hitbox and render sizes differ.
        /// </summary>
        /// <param name="inputPosition"></param>
        /// <param name="hitBoxSize"></param>
        /// <param name="drawSize"></param>
        public Entity(Vector2 inputPosition, Vector2 hitBoxSize, Vector2 drawSize)
        {
            position = inputPosition;
            hbox = new HitBox(inputPosition, hitBoxSize, CollisionType.COL_SOLID);
            renderSize = drawSize;
            hbox.Move(position);
            layer = RenderLayer.LAYER_MID;
            angle = 0f;
            mass = 0;
            speed = new Vector2(0f, 0f);
            active = true;

            EntityTouch += new EntityTouchHandler(Entity_EntityTouch);
        }


        /// <summary>
        /// The Draw() method of this object.  Can be overrided in subclasses.
        /// </summary>
        /// <param name="spriteBatch">Object to draw the main texture to (should always be GLOBAL spriteBatch)</param>
        /// <param name="screenPosition">Object to provide an absolute screen position.</param>
        /// <param name="viewMatrix"> </param>
        public virtual void Draw(SpriteBatch spriteBatch, Vector2 screenPosition, Matrix viewMatrix)
        {
            if (!active) { return; }

            Vector2 drawPos = new Vector2(Position.X - screenPosition.X, Position.Y - screenPosition.Y); 
            
            if (mainTex != null) 
            { 
                spriteBatch.Draw
                (
                    mainTex,
                    new Rectangle((int)(drawPos.X - renderSize.X / 2), (int)(drawPos.Y - renderSize.Y / 2), (int)renderSize.X, (int)renderSize.Y),
                    overlayColor
                );
            }
        }

        /// <summary>
        /// The Update() method of this object.  Can be overrided in subclasses.
        /// </summary>
        public virtual void Update(GameTime gameTime, List<Entity> entityList)
        {
            // Inactive entities neither test collisions nor move, but stay in the list.
            if (!active) { return; }

            // Collisions are tested against the whole list, inactive entities included, and before
            // this entity moves, so they use last frame's positions.
            foreach (Entity other in entityList)
            {
                //Makes sure entity doesn't test itself for collisions
                if (this == other) { continue; }
                if (this.HBox.Volume.Intersects(other.HBox.Volume))
                {
                    EntityTouch(this, other, gameTime);
                }
            }

            //Do not execute this if the current entity is the player
            if (this is Player) { return; }

            //Applies speed to entity position
            position.X += speed.X;
            // Positive Y speed moves the entity up the screen, because screen Y grows downward.
            position.Y -= speed.Y;

            if (GameSettings.isNetworkGame)
            {
                // A broadcast is sent whenever either axis is non-zero, so movement along a single
                // axis is sent too.
                if (GameSettings.isHost && (speed.X != 0 || speed.Y != 0))
                {
                    ChangeBroadcast(this, EntityBroadcastType.StateChange);
                }
            }

            // The hitbox follows only after the move, so it lags collision tests by one frame.
            hbox.Move(position);
        }

        /// <summary>
        /// Registers the entity as having been removed from the map.
        /// </summary>
        public void Remove()
        {
            // Removal only deactivates the entity; it stays in whatever list holds it.
            active = false;

            if (GameSettings.isNetworkGame)
            {
                if (GameSettings.isHost)
                {
                    // An ID of -1 marks an entity that is not networked, and it is not broadcast.
                    if (UniqueID != -1)
                    {
                        ChangeBroadcast(this, EntityBroadcastType.StateChange);
                    }
                }
            }
        }

        /// <summary>
        /// The default handling code for an EntityTouch event.
        /// </summary>
        public virtual void Entity_EntityTouch(object thisEntity, object otherEntity, GameTime gameTime)
        {
            return; 
        }

        /// <summary>
        /// Inflicts "damage" on an entity; causing its mass component to decrement.  If the entity has no mass points left after this call, then it will
        /// also trigger the entityDestroy event, causing the desired symbolic effect.
        /// </summary>
        public void TakeDamage(bool singleHit, bool playSound, bool isAttackerP1)
        {
            // A single hit skips mass entirely and destroys at once.
            if (!singleHit)
            {
                // Mass is a byte, so it is only decremented above 0; an entity with no mass left is
                // destroyed.
                if (Mass > 0) { Mass--; }
                if (Mass > 0) 
                {
                    if (GameSettings.isNetworkGame)
                    {
                        if (GameSettings.isHost && UniqueID != -1)
                        {
                            ChangeBroadcast(this, EntityBroadcastType.StateChange);
                        }
                    }
                    return; 
                }
            }

            if (destructionSound != null)
            {
                // Played fire-and-forget, so the framework reuses its instances.
                if (playSound)
                {
                    destructionSound.Play();
                }
            }

            int points = 0;
            // Points are only given in the three scored modes and only to player one. Otherwise
            // the value is 0, but Destroy is still raised.
            if (GameSettings.Mode == GameMode.GAME_ARCADE || GameSettings.Mode == GameMode.GAME_HARD || GameSettings.Mode == GameMode.GAME_UNCHAINED)
            {
                if (isAttackerP1)
                {
                    points = this.pointValue;
                }
            }

            // The entity is deactivated before the Destroy handlers run, so they see it as
            // inactive.
            Active = false;

            // With no Destroy handler, the remove broadcast is skipped as well.
            if (Destroy != null) 
            {
                if (GameSettings.isNetworkGame)
                {
                    if (GameSettings.isHost && UniqueID != -1)
                    {
                        ChangeBroadcast(this, EntityBroadcastType.Remove);
                    }
                }

                Destroy(this, points, isAttackerP1);
            }
        }

        /// <summary>
        /// Generates a new unique ID for the entity based on the stored static variable within entity.
        /// Use only with network games on the host side only!!
        /// </summary>
        public void GenerateNewID()
        {
            // IDs start at 0 and are handed out in order; only the host should call this so IDs
            // stay in step with clients.
            uniqueID = HighestUniqueEntityID;
            HighestUniqueEntityID += 1;
        }
    }
}
