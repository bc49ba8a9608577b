using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace MeteorMadness
{
    /// <summary>
    /// Drives a CPU ship. Each update it looks up the course through a sensor box ahead of the
    /// ship, picks a waypoint (a free lane beside the nearest obstacle, or an energy orb) and
    /// presses left, right, boost and shield for the ship, as a player's controls would.
    /// </summary>
    public class AI
    {
        private Player player;
        private int skill;

        private Rectangle verticalSensor;
        private Vector2? wayPoint;

        /// <summary>
        /// Extra width on each side of the sensor and of a checked lane, so a lane is only free
        /// when the ship passes with room to spare.
        /// </summary>
        private const int sensorMargin = 4;
        /// <summary>
        /// Gap between an obstacle's edge and the side of the ship in the chosen lane; larger than
        /// the dead zone plus sensorMargin, so a ship that stops in the dead zone no longer sees
        /// the obstacle it passes.
        /// </summary>
        private const int laneMargin = 16;
        /// <summary>
        /// The same 8-unit dead zone as mouse steering, so the ship does not twitch on its mark.
        /// </summary>
        private const float deadZone = 8.0f;
        /// <summary>
        /// Sideways speed limit of a ship (Player's horizSpeedCap) and the span its centre may
        /// use.
        /// </summary>
        private const float sideSpeed = 3.25f;
        private const float fieldLeft = 13.0f;
        private const float fieldRight = 792.0f;
        /// <summary>
        /// A black hole pulls a ship whose centre is within 150 units, so its danger box reaches
        /// that far less half a ship and the lane margin.
        /// </summary>
        private const int blackHoleReach = 150 - 16 - 32 - laneMargin;
        /// <summary>
        /// Within four cells of the finish the AI spends its energy more freely.
        /// </summary>
        private const int finishNear = 4 * 600;

        /// <summary>
        /// The box ahead of the ship, in world coordinates, in which obstacles are seen.
        /// </summary>
        public Rectangle VerticalSensor { get { return verticalSensor; } }
        /// <summary>
        /// The world point the ship steers towards, or null when it keeps its line.
        /// </summary>
        public Vector2? WayPoint { get { return wayPoint; } }

        public AI(Player player, int skill)
        {
            this.player = player;
            this.skill = skill;

            PlaceSensor();
        }

        /// <summary>
        /// The sensor is a little wider than the ship and reaches further with skill and speed:
        /// at skill 1 and speed 3 it is 176 units long, about a second of travel.
        /// </summary>
        private void PlaceSensor()
        {
            Rectangle ship = player.HBox.Volume;
            int length = 100 + 10 * skill + (int)(Math.Max(player.Speed.Y, 0.0f) * (20 + 2 * skill));

            verticalSensor = new Rectangle(ship.X - sensorMargin, ship.Y - length, ship.Width + 2 * sensorMargin, length);
        }

        /// <summary>
        /// Gives the box a ship must keep out of for this entity. Meteors and a triggered comet
        /// slow or throw the ship back; a black hole pulls it in. Anything else, including spike
        /// balls and untriggered comets, does the ship no harm.
        /// </summary>
        private static bool Danger(Entity entity, out Rectangle area)
        {
            area = entity.HBox.Volume;

            if (!entity.Active)
            {
                return false;
            }

            if (entity is BlackHole)
            {
                area.Inflate(blackHoleReach, blackHoleReach);
                return true;
            }

            return entity is SmallMeteor || entity is MediumMeteor || entity is LargeMeteor ||
                   (entity is Comet && ((Comet)entity).HasTriggered);
        }

        /// <summary>
        /// True when no danger other than the one ignored lies in the given box.
        /// </summary>
        private static bool PathFree(Rectangle path, Entity ignore, List<Entity> entityList)
        {
            Rectangle area;

            foreach (Entity entity in entityList)
            {
                if (entity != ignore && Danger(entity, out area) && area.Intersects(path))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// A lane is free when it lies in the field and no other danger is in the ship-wide strip
        /// from the sensor's top down to the ship.
        /// </summary>
        private bool LaneFree(float lane, Entity threat, List<Entity> entityList)
        {
            Rectangle ship = player.HBox.Volume;

            return lane >= fieldLeft && lane <= fieldRight &&
                   PathFree(new Rectangle((int)lane - ship.Width / 2 - sensorMargin, verticalSensor.Y,
                                          ship.Width + 2 * sensorMargin, ship.Bottom - verticalSensor.Y),
                            threat, entityList);
        }

        public void Update(GameTime gameTime, List<Entity> entityList, Player opponent, int distanceToFinish)
        {
            PlaceSensor();
            wayPoint = null;

            Rectangle ship = player.HBox.Volume;
            Rectangle area;
            Rectangle threatArea = Rectangle.Empty;
            Entity threat = null;

            // The nearest danger in the sensor is the one whose bottom edge is lowest.
            foreach (Entity entity in entityList)
            {
                if (Danger(entity, out area) && area.Intersects(verticalSensor) && (threat == null || area.Bottom > threatArea.Bottom))
                {
                    threat = entity;
                    threatArea = area;
                }
            }

            bool unavoidable = false;

            if (threat != null)
            {
                // Lanes on either side of the danger; a free one wins, otherwise the nearer one.
                float leftLane = threatArea.Left - ship.Width / 2 - laneMargin;
                float rightLane = threatArea.Right + ship.Width / 2 + laneMargin;
                bool leftFree = LaneFree(leftLane, threat, entityList);
                bool rightFree = LaneFree(rightLane, threat, entityList);
                bool goLeft = leftFree;

                if (leftFree == rightFree)
                {
                    goLeft = (player.Position.X - leftLane) < (rightLane - player.Position.X);
                }

                float lane = MathHelper.Clamp(goLeft ? leftLane : rightLane, fieldLeft, fieldRight);
                wayPoint = new Vector2(lane, threat.Position.Y);

                // Both move along Y: the ship forward by Speed.Y, the entity by -Speed.Y.
                float framesToImpact = (ship.Top - threatArea.Bottom) / Math.Max(player.Speed.Y - threat.Speed.Y, 1.0f);
                float framesToDodge = Math.Abs(lane - player.Position.X) / sideSpeed;

                unavoidable = (!leftFree && !rightFree) || framesToDodge > framesToImpact;
            }
            else if (player.EnergyGague < player.MaxEnergy)
            {
                // The nearest orb ahead that the ship can still reach sideways before it gets
                // there with no danger in the box between them, looking as far as the sensor plus
                // a ship length and, at low skill, only a little to either side of its line.
                foreach (Entity entity in entityList)
                {
                    if (entity.Active && (entity is BoostItemSmall || entity is BoostItemFill))
                    {
                        float ahead = player.Position.Y - entity.Position.Y;
                        float reach = Math.Min(ahead / Math.Max(player.Speed.Y, 1.0f) * sideSpeed, 20 * skill) + ship.Width / 2;

                        int pathLeft = Math.Min(ship.Left, (int)entity.Position.X - ship.Width / 2);
                        int pathRight = Math.Max(ship.Right, (int)entity.Position.X + ship.Width / 2);

                        if (ahead > 0 && ahead <= verticalSensor.Height + ship.Height &&
                            Math.Abs(entity.Position.X - player.Position.X) <= reach &&
                            (!wayPoint.HasValue || entity.Position.Y > wayPoint.Value.Y) &&
                            PathFree(new Rectangle(pathLeft, (int)entity.Position.Y, pathRight - pathLeft, ship.Bottom - (int)entity.Position.Y), null, entityList))
                        {
                            wayPoint = entity.Position;
                        }
                    }
                }
            }

            bool left = wayPoint.HasValue && wayPoint.Value.X < player.Position.X - deadZone;
            bool right = wayPoint.HasValue && wayPoint.Value.X > player.Position.X + deadZone;

            // The AI keeps a reserve of energy that shrinks as skill rises, and further when the
            // opponent leads or the finish is near. A boost starts only on a clear path with more
            // than the reserve plus boostRequirement, and runs down to the reserve.
            float eagerness = skill / 10.0f;

            if (opponent.Position.Y < player.Position.Y)
            {
                eagerness += 0.25f;
            }

            if (distanceToFinish < finishNear)
            {
                eagerness += 0.25f;
            }

            float reserve = (player.MaxEnergy - Player.boostRequirement) * (1.0f - MathHelper.Clamp(eagerness, 0.0f, 1.0f));
            bool boost;

            if (player.BoostFlag)
            {
                boost = player.EnergyGague > reserve;
            }
            else
            {
                boost = threat == null && player.EnergyGague > Player.boostRequirement + reserve;
            }

            // The shield only helps against a hit; it is never used in Unchained, and in Hard it
            // would switch off the boost, which a warp level keeps on.
            bool shield = unavoidable && !(threat is BlackHole) &&
                          GameSettings.Mode != GameMode.GAME_UNCHAINED &&
                          !(GameSettings.Mode == GameMode.GAME_HARD && (boost || GameSettings.IsWarpLevel));

            player.Update(gameTime, left, right, boost, shield, entityList);
        }
    }
}
