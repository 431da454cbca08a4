/*
 * Adds a SpriteBatch call that draws an integer as its ToString text in the given font, position
 * and colour.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Helpers
{
    static class SpriteBatchExtensions
    {
        public static void DrawInt32(this SpriteBatch spriteBatch, SpriteFont font, int value, Vector2 position, Color color)
        {
            spriteBatch.DrawString(font, value.ToString(), position, color);
        }
    }
}
