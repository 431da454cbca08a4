/*
 * A pickup entity that shows a texture chosen by its effect and drifts right at a fixed speed. It
 * registers itself with the BulletManager service when built and unregisters in Delete, so it
 * takes part in collision checks only while alive. Collisions use a fixed radius of 24 around the
 * sprite's centre.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Entities
{
    class Powerup : Entity, Collision.ICollidable
    {
        Sprite sprite;
        PowerupEffect powerEffect;
        float scaleTimer = 0;
    
        public Powerup(Vector2 position, PowerupEffect effect) : base()
        {
            powerEffect = effect;
            // Each effect picks its own texture and a slightly different draw depth; None still
            // builds a sprite but hides it, so Delete, Update and Position have a sprite to work
            // with.
            switch (effect)
            {
                case PowerupEffect.None:
                    sprite = new Sprite("Textures/PUnone", position, 0.99f);
                    sprite.IsVisible = false;
                    break;
                case PowerupEffect.Bomb:
                    sprite = new Sprite("Textures/PUbomb", position, 0.98f);
                    break;
                case PowerupEffect.ExtraBullets:
                    sprite = new Sprite("Textures/PUextra", position, 0.988f);
                    break;
                case PowerupEffect.FasterBullets:
                    sprite = new Sprite("Textures/PUfaster", position, 0.9888f);
                    break;
            }

            
            // Registration happens in the constructor, so a Powerup stays in the BulletManager
            // until Delete removes it.
            Helpers.GameServices.GetService<Highscores.Bullets.BulletManager>().AddPowerup(this);
        }

        public override void Delete()
        {
            Helpers.GameServices.GetService<Highscores.Bullets.BulletManager>().RemovePowerup(this);
            sprite.Delete();
            sprite = null;

 	        base.Delete();
        }

        public override void Update(float timeInSeconds)
        {
            // Moves right 180 units per second, e.g. 3 units in a 1/60 s frame.
            sprite.X += 180 * timeInSeconds;
        }

        public PowerupEffect Effect { get { return powerEffect; } }
        #region ICollidable Members

        public float CollisionRadius
        {
            get { return 24; }
        }

        public Vector2 Position
        {
            get { return sprite.CentrePosition; }
        }

        #endregion
    }
}
