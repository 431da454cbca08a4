using Microsoft.Xna.Framework;
using RocRider.Helpers;
using RocRider.Entities;
using RocRider.Collision;

namespace Highscores.Entities.Objects
{
    class Coin : PooledObject<Coin>, ICollidable
    {
        #region Properties
        public float CollisionRadius { get; private set; }

        public Vector2 Position { get; private set; }
        #endregion
    }
}
