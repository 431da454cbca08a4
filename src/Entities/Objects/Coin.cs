/*
 * Declares a pooled, collidable object whose position and collision radius can be set only from
 * inside the class.
 */
using Microsoft.Xna.Framework;
using Helpers;
using Entities;
using Collision;

namespace Entities.Objects
{
    class Coin : PooledObject<Coin>, ICollidable
    {
        #region Properties
        public float CollisionRadius { get; private set; }

        public Vector2 Position { get; private set; }
        #endregion
    }
}
