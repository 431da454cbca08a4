/*
 * Anything that exposes a 2D position, with no other members required.
 */
using Microsoft.Xna.Framework;

namespace Render
{
    interface ITargetable
    {
        Vector2 Position { get; }
    }
}
