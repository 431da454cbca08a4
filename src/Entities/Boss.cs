/*
 * An enemy that drifts left at shipSpeed pixels per second and fires single bullets along its
 * facing, alternating between two muzzle points 34 units above and below its centre. Its fire
 * clock starts at a random offset, so bosses spawned together do not fire in step.
 */
using Microsoft.Xna.Framework;
using Helpers;
using Microsoft.Xna.Framework.Graphics;

namespace Entities
{
    class Boss : Enemy
    {
        private float rateOfFire = 0.33f;
        private float fireTimer = 0.0f;
        bool switchBullets = false;
        float bulletSpeed = -1.0f; // relative to player root speed
        float shipSpeed = 150f;

        public Boss(Player player) : base(EnemyType.Boss, Vector2.Zero, player)
        {
            collisionRadius = 60f;
            sprite.Rotation = MathHelper.ToRadians(270);
            sprite.Depth = RandomGenerator.GetInt(0, 10000);
            // Random start between 0 and about 0.8 s of the fire interval.
            fireTimer = RandomGenerator.GetInt(0, 100)/100.0f*(0.8f);
            score = 500;
        }

        public override void Update(float timeInSeconds)
        {
            sprite.X -= shipSpeed * timeInSeconds;

            fireTimer += timeInSeconds;
            // With the default rate of 0.33, shots come about every 3.03 s.
            if (fireTimer > 1f / rateOfFire)
            {
                switchBullets = !switchBullets;
                fireTimer = 0f;
                if (switchBullets)
                {
                    Bullet bullet = PooledObject<Bullet>.Acquire();
                    Vector2 spawnPos = sprite.CentrePosition + new Vector2(-20f, -34);
                    Helper.RotateVector2(spawnPos, sprite.Rotation, sprite.CentrePosition);
                    bullet.Initialize("bullet_enemy", spawnPos, BulletOwner.Enemy, null);
                    // Speed is relative to the player's move speed, so the default -1 makes the
                    // bullet one unit slower than the player.
                    bullet.BulletSpeed = Player.MoveSpeed + bulletSpeed;
                    bullet.Direction = Helper.AngleToVector(sprite.Rotation);
                }
                else
                {
                    Bullet bullet = PooledObject<Bullet>.Acquire();
                    Vector2 spawnPos = sprite.CentrePosition + new Vector2(-20f, +34);
                    Helper.RotateVector2(spawnPos, sprite.Rotation, sprite.CentrePosition);
                    bullet.Initialize("bullet_enemy", spawnPos, BulletOwner.Enemy, null);
                    bullet.BulletSpeed = Player.MoveSpeed + bulletSpeed;
                    bullet.Direction = Helper.AngleToVector(sprite.Rotation);
                }
            }

            // The base update runs after this frame's movement and firing.
            base.Update(timeInSeconds);
        }
        public float RateOfFire
        {
            get { return rateOfFire; }
            // The clamp caps the rate at 4.5 shots per second, which gives a shortest interval of
            // about 0.22 s.
            set { rateOfFire = value; if (rateOfFire > 4.5f) rateOfFire = 4.5f; }
        }
        public float Speed
        {
            set { shipSpeed = value; }
        }
        public float BulletSpeed
        {
            get { return bulletSpeed; }
            set { bulletSpeed = value; }
        }
    }
}
