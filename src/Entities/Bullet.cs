/*
 * A pooled shot. Initialize shows it and registers it with the BulletManager, which moves it each
 * frame along Direction at BulletSpeed and tests it for hits; Release takes it off the screen and
 * out of the manager again. Player is the ship that fired it, or null for an enemy shot.
 */
using Microsoft.Xna.Framework;
using Helpers;
using Highscores.Bullets;

namespace Entities
{
    class Bullet : PooledObject<Bullet>, Collision.ICollidable
    {
        private Sprite sprite;
        private Vector2 direction;

        public void Initialize(string texture, Vector2 position, BulletOwner owner, Player player)
        {
            sprite = new Sprite("Textures/" + texture, position, 5f);
            Owner = owner;
            Player = player;
            Damage = 1;
            GameServices.GetService<BulletManager>().AddBullet(this);
        }

        protected override void ReleaseInternal()
        {
            GameServices.GetService<BulletManager>().RemoveBullet(this);
            sprite.Delete();
            sprite = null;

            base.ReleaseInternal();
        }

        public void Update(float timeInSeconds)
        {
            sprite.Position += direction * BulletSpeed * timeInSeconds;
        }

        public float BulletSpeed { get; set; }

        /// <summary>
        /// The sprite turns with the flight direction; a direction of (1, 0), straight ahead, draws
        /// the texture unrotated.
        /// </summary>
        public Vector2 Direction
        {
            get { return direction; }
            set
            {
                direction = value;
                sprite.Rotation = (float)Helper.VectorToAngle(value) - MathHelper.PiOver2;
            }
        }

        public int Damage { get; private set; }
        public Player Player { get; private set; }
        public BulletOwner Owner { get; private set; }

        public Vector2 Position
        {
            get { return sprite.CentrePosition; }
        }

        public float CollisionRadius
        {
            get { return 4f; }
        }
    }
}
