using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Helpers;

namespace Entities
{
    /*
     * Class representing the player's state. This is used so that the trail follows the
     * player's oldpath
     */
    class PlayerTrail : PooledObject<PlayerTrail>
    {
        private Sprite sprite;
        private float timer;

        /// <summary>
        /// PlayerTrail's default constructor
        /// </summary>
        public PlayerTrail() { }

        
        /// <summary>
        /// Creates the trail sprite at the given position
        /// </summary>
        /// <param name="position">Position</param>
        /// <param name="secondPlayer">Determines if second player</param>
        public void Initialize(Vector2 position, bool secondPlayer)
        {
            if (secondPlayer)
                sprite = new Sprite("Textures/playertrail_2", position, 
                    (position.Y + 360f) / 1000);
            else
                sprite = new Sprite("Textures/playertrail",
                    position, (position.Y + 360f) / 1000);

            timer = 0;
        }

        /// <summary>
        /// Removes this player's trail object
        /// </summary>
        protected override void ReleaseInternal()
        {
            sprite.Delete();
            sprite = null;

            base.ReleaseInternal();
        }

        /// <summary>
        /// Updates the timer and the alpha of the sprite
        /// </summary>
        /// <param name="timeInSeconds">Timer</param>
        public void Update(float timeInSeconds)
        {
            if (sprite == null)
                return;

            timer += timeInSeconds;

            /*
             * Used to determine how long the trail should say on screen
             */
            const float TRAILSPANTIME = 0.2f;
            const float TRAILFADERATE = 0.1f;

            if (timer > TRAILSPANTIME)
                sprite.Alpha -= TRAILFADERATE;
        }

        public Vector2 Position { get { return sprite.Position; } }
    }
}
