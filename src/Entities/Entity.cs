/*
 * Defines the game's objects and its enemies. Every Entity adds itself to the EntityManager
 * service when created and removes itself in Delete. Enemy also registers with the Director, takes
 * damage through GotHit, flashes while hit and, once health drops to zero, spawns a particle
 * burst, deletes itself and credits score times combo to the player who hit it last. Ship and
 * Turret each move, then fire pooled bullets on a timer, and call the Enemy update last so the
 * flash and death checks see the frame's state.
 */
using System;
using System.Linq;
using RocRider.Game;

namespace Entities
{
    /// <summary>
    /// Abstract class that represents an object.
    /// </summary>
    public abstract class Entity
    {
        /// <summary>
        /// Creates an Entity.
        /// </summary>
        public Entity()
        {
            // Registration happens in the constructor, so the EntityManager service must exist
            // before any entity is created.
            Helpers.GameServices.GetService<EntityManager>().AddEntity(this);
        }

        public virtual void Delete()
        {
            Helpers.GameServices.GetService<EntityManager>().RemoveEntity(this);
        }

        /// <summary>
        /// Updates the Entity.
        /// </summary>
        /// <param name="timeInSeconds">The time elapsed since last update.</param>
        public abstract void Update(float timeInSeconds);
    }

    /// <summary>
    /// General class used for Enemies.
    /// </summary>
    class Enemy : Entity, Collision.ICollidable
    {
        /// <summary>
        /// Set by each subclass through the base constructor, and read only through the Type
        /// property.
        /// </summary>
        protected EnemyType type;
        protected Sprite sprite;

        protected int health;
        protected int maxHealth;
        protected int score;

        /// <summary>
        /// Seconds of flashing left; GotHit sets it to 0.25. flashSwitch accumulates time toward
        /// the next alpha toggle.
        /// </summary>
        protected float flashTimer;
        protected float flashSwitch;
        protected bool flash;

        Sprite debug;

        /// <summary>
        /// 68 by default. Ship lowers it to 26 and Turret to 30.
        /// </summary>
        protected float collisionRadius = 68;
        
        protected Player player;
        /// <summary>
        /// Enemies always report the Enemy owner to collision code, whichever player they were last
        /// hit by.
        /// </summary>
        private BulletOwner owner = BulletOwner.Enemy;

        /// <summary>
        /// Set only when Health is assigned exactly 0, and it stops the death vibration.
        /// </summary>
        protected bool GotBlownUp;

        protected Audio.AudioManager audioManager;
        /// <summary>
        /// Becomes true on the first hit, so an enemy deleted without ever being hit dies silently.
        /// </summary>
        protected bool playDeadSound;
        protected Microsoft.Xna.Framework.Graphics.Texture2D particleTexture;
        public static int BulletHitSound = 0;

        /// <summary>
        /// Health starts at 10 and score at 100. maxHealth stays 0 until the Health setter raises
        /// it.
        /// </summary>
        public Enemy(EnemyType enemyType, 
            Microsoft.Xna.Framework.Vector2 position, Player player)
        {
            this.player = player;
            this.type = enemyType;
            audioManager = Helpers.GameServices.GetService<Audio.AudioManager>();

            sprite = new Sprite("Textures/enemy", position, 3);

            health = 10;
            score = 100;
            // Added to the Director here and removed again in Delete.
            Helpers.GameServices.GetService<Director>().AddEnemy(this);

            // ContentManager caches loaded assets, so every enemy gets the same particle texture
            // instance.
            particleTexture = Helpers.GameServices.GetService<Microsoft.Xna.Framework.Content.ContentManager>().Load<Microsoft.Xna.Framework.Graphics.Texture2D>("Textures/Particles/pixel");
        }

        /// <summary>
        /// Unregisters from the Director before the entity service. The sprite is then null, so
        /// Position and Texture cannot be used after this.
        /// </summary>
        public override void Delete()
        {
            Helpers.GameServices.GetService<Director>().RemoveEnemy(this);
            if (playDeadSound)
            {
                Helpers.GameServices.GetService<Audio.AudioManager>().
                    PlaySound("dood", true);
            }
            

            if (sprite != null)
            {
                sprite.Delete();
            }
            sprite = null;
            // GotBlownUp is cleared so it does not carry over past this enemy's deletion.
            GotBlownUp = false;
            base.Delete();
        }

        /// <summary>
        /// Subclasses call this after their own movement and firing each frame.
        /// </summary>
        public override void Update(float timeInSeconds)
        {
            // Color switching.
            flashTimer -= timeInSeconds;
            // When the flash time runs out, full opacity is restored.
            if (flashTimer < 0)
            {
                flashTimer = 0;
                sprite.Alpha = 1;
            }
            if (flashTimer > 0)
            {
                flashSwitch += timeInSeconds;
                // Alpha toggles between 0.6 and 1 every 0.08 seconds, so a 0.25-second flash gives
                // about three toggles.
                if (flashSwitch > 0.08f)
                {
                    flashSwitch = 0;
                    flash = !flash;
                }

                if (flash)
                {
                    sprite.Alpha = 0.6f;
                }
                else
                {
                    sprite.Alpha = 1;
                }
            }

            if (health <= 0)
            {
                if (!GotBlownUp)
                {
                    // The inner Max gives at least 0.1 and the outer Min caps it at 0.1, so any
                    // maxHealth adds 0.1. For example, 40/80 = 0.5 becomes 0.1.
                    Helpers.GameServices.GetService<Input.GameInput>().VibrateAmount +=
                        Math.Min(0.1f, Math.Max(0.1f, (float)maxHealth /80));
                }


                // Built before Delete because Position reads the sprite, which Delete clears.
                Particles.ParticleSystem explosion =
                    new Particles.ParticleSystem(particleTexture, 
                        Position, 55);

                explosion.numberOfMaxParticles = 20;
                explosion.numberOfParticlesPerSecond = 1002;
                explosion.timeToSpawn = 0.1f;

                explosion.minTimeToLive = 0.6f;
                explosion.maxTimeToLive = 2.1f;
                explosion.minVelocity = 200.0f;
                explosion.maxVelocity = 1200.0f;
                explosion.minSize = 0.5f;
                explosion.maxSize = 5.0f;
                explosion.pointGravity = Position;
                explosion.pointGravityStrength = 0.007f;
                explosion.minDirectionAngle = 0;
                explosion.maxDirectionAngle = 360;
                explosion.minAngularVelocity = 0.00f;
                explosion.maxAngularVelocity = 0f;
                explosion.Depth = 33;
                explosion.fadeOut = true;

                // Delete runs before KilledEnemy and the score award, which use only the player
                // field, not the sprite.
                Delete();
                player.KilledEnemy(this);

                bool player2 = false;
                if (player.Owner == BulletOwner.Player2)
                {
                    player2 = true;
                }

                // The award goes to the player who landed the last hit, as score times that
                // player's combo. For example, 200 × combo 4 gives 800.
                Highscores.ScoreManager.Instance.AddScore(score * Highscores.ScoreManager.Instance.GetCombo(player2), player2);
            }
        }

        /// <summary>
        /// What should happen when hit by a bullet.
        /// </summary>
        /// <param name="bullet">The bullet that hit this Enemy.</param>
        public void GotHit(Bullet bullet)
        {
            // The hitter feels a 0.3 vibration and becomes the player credited with the kill. The
            // flash lasts 0.25 seconds.
            health -= bullet.Damage;
            bullet.Player.AddVibration(0.3f);
            player = bullet.Player;
            flashTimer = 0.25f;

            playDeadSound = true;
        }

        public BulletOwner Owner
        {
            get
            {
                return owner;
            }
        }

        public float CollisionRadius
        {
            get
            {
                return collisionRadius;
            }
        }

        public Microsoft.Xna.Framework.Vector2 Position
        {
            get
            {
                // Returns the sprite's centre, which is the point used for collision and for the
                // death burst.
                return sprite.CentrePosition;
            }
            set
            {
                sprite.Position = value;
            }
        }

        public int Health
        {
            get
            {
                return health;
            }
            // maxHealth only ever rises, so it records the highest health ever assigned.
            set
            {
                health = value;
                if (health > maxHealth)
                {
                    maxHealth = health;
                }

                if (health == 0)
                {
                    GotBlownUp = true;
                }
            }
        }

        public EnemyType Type
        {
            get
            {
                return type;
            }
        }

        public Player Player
        {
            set
            {
                player = value;
            }
        }

        public string Texture
        {
            set
            {
                sprite.Texture = value;
            }
        }
    }

    /// <summary>
    /// General class used for Ships.
    /// </summary>
    class Ship : Enemy
    {
        /// <summary>
        /// rateOfFire is shots per second. The gap between shots is 1 / rateOfFire, about 3.03
        /// seconds at 0.33.
        /// </summary>
        private float rateOfFire = 0.33f;
        private float fireTimer;

        private float bulletSpeed = 30;
        private float rotationSpeed = 0.1f;
        private float shipSpeed = 100;

        private bool sideWayBullets;
        private bool crossBullets;
        private bool switchBullets;

        private float sinTimer;
        private float snakeAngle;

        /// <summary>
        /// Creates a ship.
        /// </summary>
        /// <param name="player">The player.</param>
        public Ship(Player player)
            : base(EnemyType.Ship, Microsoft.Xna.Framework.Vector2.Zero, player)
        {
            // The constructor places the ship at the origin, so the caller is expected to set its
            // Position.
            collisionRadius = 26;

            sprite.Rotation = Microsoft.Xna.Framework.MathHelper.ToRadians(270);
            // A random offset of under 0.5 added to Y stops ships in the same row from tying in
            // draw depth.
            sprite.Depth = sprite.Y + (float)Helpers.RandomGenerator.GetDouble()/2;
            // A random start of up to 1.5 seconds before zero staggers the first shots of ships
            // spawned together.
            fireTimer = -(float)Helpers.RandomGenerator.GetDouble() * 1.5f;

            // Sets which side a cross-firing ship's alternating shots begin on.
            if (Helpers.RandomGenerator.GetInt(0, 100) > 50)
            {
                switchBullets = false;
            }
            else
            {
                switchBullets = true;
            }

            snakeAngle = (float)Helpers.RandomGenerator.GetDouble() * 3;
        }

        /// <summary>
        /// To what side bullets should be fired.
        /// </summary>
        public bool SidewayBullets
        {
            set
            {
                sideWayBullets = value;
            }
        }

        /// <summary>
        /// Shoot bullets from both sides.
        /// </summary>
        public bool CrossBullets
        {
            set
            {
                crossBullets = value;
            }
        }

        /// <summary>
        /// Moves the ship, fires if its timer is due, then runs the Enemy flash and death checks.
        /// </summary>
        public override void Update(float timeInSeconds)
        {
            sinTimer += timeInSeconds * 1;
            snakeAngle = 16 * (float)Math.Sin(sinTimer);
            Microsoft.Xna.Framework.Vector2 dir = Helpers.Helper.AngleToVector(Microsoft.Xna.Framework.MathHelper.ToRadians(270));
            dir.Normalize();
            sprite.Rotation = Microsoft.Xna.Framework.MathHelper.ToRadians(270);
            // Ships move left at shipSpeed pixels per second, 100 by default.
            sprite.X -= shipSpeed * timeInSeconds;

            fireTimer += timeInSeconds;
            // With the default rate, fireTimer must pass 1 / 0.33 ≈ 3.03 seconds before a shot.
            if (fireTimer > 1 / rateOfFire)
            {
                fireTimer = 0;
                if (sideWayBullets)
                {
                    // A side-way volley also sets the timer below zero. At 0.33 it drops to −0.99,
                    // so the next volley comes about 4.02 seconds later.
                    fireTimer -= rateOfFire * 3;

                    Bullet bullet01 = Helpers.PooledObject<Bullet>.Acquire();
                    Microsoft.Xna.Framework.Vector2 pos = sprite.CentrePosition +
                        new Microsoft.Xna.Framework.Vector2(4, 0);
                    pos = Helpers.Helper.RotateVector2(pos, sprite.Rotation, sprite.CentrePosition);
                    bullet01.Initialize("bullet_enemy", pos,
                        BulletOwner.Enemy, null);
                    // Bullet speed is Player.MoveSpeed plus the ship's own bulletSpeed.
                    bullet01.BulletSpeed = Player.MoveSpeed + bulletSpeed;
                    bullet01.Direction = Helpers.Helper.AngleToVector(sprite.Rotation + Microsoft.Xna.Framework.MathHelper.ToRadians(-20));

                    Bullet bullet = Helpers.PooledObject<Bullet>.Acquire();
                    bullet.Initialize("bullet_enemy", pos,
                        BulletOwner.Enemy, null);
                    bullet.BulletSpeed = Player.MoveSpeed + bulletSpeed;
                    bullet.Direction = Helpers.Helper.AngleToVector(sprite.Rotation + Microsoft.Xna.Framework.MathHelper.ToRadians(20));
                }
                else if (crossBullets)
                {
                    Bullet bullet = Helpers.PooledObject<Bullet>.Acquire();
                    Microsoft.Xna.Framework.Vector2 pos = sprite.CentrePosition +
                        new Microsoft.Xna.Framework.Vector2(4, 0);
                    pos = Helpers.Helper.RotateVector2(pos, sprite.Rotation, sprite.CentrePosition);
                    bullet.Initialize("bullet_enemy", pos,
                        BulletOwner.Enemy, null);
                    bullet.BulletSpeed = Player.MoveSpeed + bulletSpeed;

                    // Cross mode fires one bullet per shot, alternating 10 degrees either side of
                    // the heading.
                    if (switchBullets)
                    {
                        bullet.Direction = Helpers.Helper.AngleToVector(sprite.Rotation + Microsoft.Xna.Framework.MathHelper.ToRadians(10));
                    }
                    else
                    {
                        bullet.Direction = Helpers.Helper.AngleToVector(sprite.Rotation + Microsoft.Xna.Framework.MathHelper.ToRadians(-10));
                    }

                    switchBullets = !switchBullets;
                }
                else
                {
                    Bullet bullet = Helpers.PooledObject<Bullet>.Acquire();
                    Microsoft.Xna.Framework.Vector2 pos = sprite.CentrePosition +
                        new Microsoft.Xna.Framework.Vector2(4, 0);
                    pos = Helpers.Helper.RotateVector2(pos, sprite.Rotation, sprite.CentrePosition);
                    bullet.Initialize("bullet_enemy", pos,
                        BulletOwner.Enemy, null);
                    bullet.BulletSpeed = Player.MoveSpeed + bulletSpeed;
                    bullet.Direction = Helpers.Helper.AngleToVector(sprite.Rotation);
                }
            }

            base.Update(timeInSeconds);
        }

        public float RateOfFire
        {
            get
            {
                return rateOfFire;
            }
            // Capped at 2.5 shots per second, which is at least 0.4 seconds between shots.
            set
            {
                rateOfFire = value;
                if (rateOfFire > 2.5f)
                {
                    rateOfFire = 2.5f;
                }
            }
        }

        public float Speed
        {
            set
            {
                shipSpeed = value;
            }
        }

        public float BulletSpeed
        {
            get
            {
                return bulletSpeed;
            }
            // Values above 10 are clamped to 10. The initial field value of 30 holds until this
            // setter is first used.
            set
            {
                bulletSpeed = value;
                if (bulletSpeed > 10f)
                {
                    bulletSpeed = 10;
                }
            }
        }
    }

    /// <summary>
    /// General class for Turrets.
    /// </summary>
    class Turret : Enemy
    {
        /// <summary>
        /// Static, so one value applies to every turret.
        /// </summary>
        public static float BulletSpeed = 1;
        private float rateOfFire = 0.33f;
        private float fireTimer;
        private float rotationSpeed = 0.1f;

        /// <summary>
        /// Creates a Turret.
        /// </summary>
        /// <param name="player">The player.</param>
        public Turret(Player player)
            : base(EnemyType.Turret, Microsoft.Xna.Framework.Vector2.Zero, player)
        {
            collisionRadius = 30;
            sprite.Texture = "turret01";
            // A random starting angle means turrets spawned together fire in different directions.
            sprite.Rotation = Microsoft.Xna.Framework.MathHelper.ToRadians(Helpers.RandomGenerator.GetInt(0, 360));

            // A turret is worth 200 base points against the Enemy default of 100.
            score = 200;
        }

        public override void Update(float timeInSeconds)
        {
            fireTimer += timeInSeconds;
            // The gap is 1 / rateOfFire, about 3.03 seconds at the default rate.
            if (fireTimer > 1 / rateOfFire)
            {
                fireTimer = 0;
                Bullet bullet = Helpers.PooledObject<Bullet>.Acquire();
                Microsoft.Xna.Framework.Vector2 pos = sprite.CentrePosition +
                    new Microsoft.Xna.Framework.Vector2(4, 0);
                pos = Helpers.Helper.RotateVector2(pos, sprite.Rotation, sprite.CentrePosition);
                bullet.Initialize("bullet_enemy", pos, 
                    BulletOwner.Enemy, null);
                // The turn speed adds to bullet speed: the default 0.1 adds 10.
                bullet.BulletSpeed = Player.MoveSpeed + BulletSpeed + (rotationSpeed * 100);
                bullet.Direction = Helpers.Helper.AngleToVector(sprite.Rotation);
            }

            // Turrets drift right at 270 pixels per second and spin at rotationSpeed radians per
            // second. Because each bullet leaves along the current rotation, the shots sweep round
            // as the turret turns.
            sprite.X += 270 * timeInSeconds;
            sprite.Rotation += rotationSpeed * timeInSeconds;

            base.Update(timeInSeconds);
        }

        public float RateOfFire
        {
            get
            {
                return rateOfFire;
            }
            // Capped at 7.5 shots per second, which is at least about 0.133 seconds between shots.
            set
            {
                rateOfFire = value;
                if (rateOfFire > 7.5f)
                {
                    rateOfFire = 7.5f;
                }
            }
        }

        public float RotationSpeed
        {
            get
            {
                return rotationSpeed;
            }
            // Capped at 2.5 radians per second, which also caps the bullet speed bonus at 250.
            set
            {
                rotationSpeed = value;
                if (rotationSpeed > 2.5f)
                {
                    rotationSpeed = 2.5f;
                }
            }
        }
    }
}
