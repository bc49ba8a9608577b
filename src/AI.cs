// SKELETON
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace MeteorMadness
{
    public class AI
    {
        public Rectangle VerticalSensor;
        public Vector2? WayPoint;
        public AI(Player player, int skill) { }
        public void Update(GameTime gameTime, List<Entity> entityList, Player opponent, int distanceToFinish) { }
    }
}
