/*
 * Exposes a circle, a center position and a radius, that CollisionSolver tests for overlap.
 */
using Microsoft.Xna.Framework;

namespace Collision
{
    interface ICollidable
    {
        float CollisionRadius
        {
            get;
        }
        Vector2 Position
        {
            get;
        }
    }
}
