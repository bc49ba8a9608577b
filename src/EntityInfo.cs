/*
 * Holds one entity's ID, position and existence change as a value type. EntityComparer sorts these
 * records by existence change in descending order by negating the result of CompareTo.
 */
using System;
using System.Collections.Generic;

namespace MeteorMadness
{
    public struct EntityInfo
    {
        private int uniqueID;
        private float positionX;
        private float positionY;
        private EntityExistentialChange entityExistence;

        public int UniqueID { get { return uniqueID; } set { uniqueID = value; } }
        public float PositionX { get { return positionX; } set { positionX = value; } }
        public float PositionY { get { return positionY; } set { positionY = value; } }
        public EntityExistentialChange EntityExistence { get { return entityExistence; } set { entityExistence = value; } }

        public EntityInfo(int uniqueID, float positionX, float positionY, EntityExistentialChange entityExistence)
        {
            this.uniqueID = uniqueID;
            this.positionX = positionX;
            this.positionY = positionY;
            this.entityExistence = entityExistence;
        }

    }

    public class EntityComparer : IComparer<EntityInfo>
    {
        public int Compare(EntityInfo entityA, EntityInfo entityB)
        {
            // Multiplying by -1 flips the order. If A's EntityExistence compares greater than B's,
            // CompareTo returns a positive value and this returns a negative one, so List.Sort
            // places A before B.
            return entityA.EntityExistence.CompareTo(entityB.EntityExistence) * -1;
        }
    }
}
