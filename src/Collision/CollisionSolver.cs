/*
 * Tests two collidables for overlap by comparing squared center distance with squared summed
 * radii; an object never collides with itself or with null.
 */
using Microsoft.Xna.Framework;
using Entities;

namespace Collision
{
    class CollisionSolver
    {
        public static bool Collides(ICollidable a, ICollidable b)
        {
            if (ReferenceEquals(a, b))
            {
                return false;
            }
            if (a == null || b == null)
            {
                return false;
            }


            float dX = a.Position.X - b.Position.X;
            float dY = a.Position.Y - b.Position.Y;

            float combinedRadius = a.CollisionRadius + b.CollisionRadius;

            // Strict less-than, so circles that only touch don't collide: radii 3 and 4 at
            // distance 7 give 49 < 49, which is false.
            if (dX * dX + dY * dY < combinedRadius * combinedRadius)
            {
                return true;
            }
            return false;
        }
    }
}
