/*
 * A player ship that rides along with the scrolling world, reads one gamepad, fires pooled bullets
 * and holds one timed or single-use power-up at a time. Update drives everything each frame: dead
 * state and revival, power-up expiry, the invulnerability flash after a hit, input through
 * HandleInput, clamping to the view, and a pooled trail that gains one segment per frame. GotHit,
 * KilledEnemy and SetEffect are called from outside and report to the shared ScoreManager, the Hud
 * and the Director. Lives are one shared count, so both players draw from the three set by the
 * first player's constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Input;
using Helpers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Audio;
using Collision;
using Highscores;
using Highscores.Hud;
using Particles;


namespace Entities
{
    class Player : Entity, ICollidable
    {
        /// <summary>
        /// Shared by every player. Bullets travel at MoveSpeed + BulletSpeed, 975 units per second,
        /// so they always outrun the ship.
        /// </summary>
        public static float BulletSpeed = 550f;
        public static float MoveSpeed = 425f;
        public static float RateOfFire = 10f;
        /// <summary>
        /// Static, so one flag switches the alternative look for both ships; each constructor
        /// resets it to false.
        /// </summary>
        public static bool EasterEgg = false;

        /// <summary>
        /// Only the second player assigns this, so the first keeps the enum's default value. It is
        /// passed to every bullet this ship fires.
        /// </summary>
        private BulletOwner owner;
        /// <summary>
        /// Records which look is currently applied, so Update swaps the texture only once each time
        /// EasterEgg changes.
        /// </summary>
        private bool setEasterEgg;

        private Hud hud;

        private AnimatedSprite sprite;
        private GameInput gameInput;
        private Render.Camera2D camera;
        private PowerupEffect currentEffect;
        /// <summary>
        /// Shots per second while fire is held; 10 means one volley every 0.1 seconds.
        /// </summary>
        private float currentRateOfFire = 10f;
        private float effectTimer;
        private float fireTimer;
        /// <summary>
        /// Kept in step with ScoreManager through the Combo property, which passes on only the
        /// change.
        /// </summary>
        private int combo = 1;
        /// <summary>
        /// The ship is pushed forward at this rate on every update, so with the stick centred it
        /// keeps moving with the scrolling world.
        /// </summary>
        private float worldSpeed = 300f;
        /// <summary>
        /// True during the invulnerable window after a hit or a revival; GotHit ignores hits while
        /// it is set.
        /// </summary>
        private bool temporaryDie;
        /// <summary>
        /// Counts up during invulnerability, which ends once the timer passes 2 seconds. It also
        /// scales the input time passed to HandleInput.
        /// </summary>
        private float cannotDieTimer;
        private float cannotDieFlashTimer;
        private float collisionRadius = 12f;
        private bool dead;
        /// <summary>
        /// The partner's combo at the moment this player ran out of lives. The partner reaching
        /// this value plus 15 revives the ship.
        /// </summary>
        private int deadCombo;
        private bool secondPlayer;
        private int controllerIndex;
        private float sfxTime;
        private AudioManager audioManager;
        /// <summary>
        /// Toggled to give the trail a 3-unit zigzag while the ship is invulnerable or shows the
        /// alternative look.
        /// </summary>
        private bool upsetTrail;
        
        private ParticleSystem thrust;
        private Sprite bombButton;

        public bool GameFinished;

        private float upsetTimer;

        /// <summary>
        /// While a bomb is held, the bomb prompt is drawn at this offset from the ship.
        /// </summary>
        private Vector2 bombOffset = new Vector2(16, -64);

        /// <summary>
        /// This sets only the list's capacity; the segments themselves come from the shared
        /// PlayerTrail pool.
        /// </summary>
        private List<PlayerTrail> trail = new List<PlayerTrail>(500);

        public Player(int controllerIndex, bool secondPlayer, Hud hud)
        {
            audioManager = Helpers.GameServices.GetService<AudioManager>();
            this.hud = hud;
            this.secondPlayer = secondPlayer;
            this.controllerIndex = controllerIndex;
            // Both ships start at x = -640; the second one is then moved 36 units lower.
            sprite = new AnimatedSprite("Textures/player", new Vector2(-640f, 0f), 1000f + (float)RandomGenerator.GetDouble());
            sprite.FrameWidth = 42;
            sprite.FrameHeight = 42;

            bombButton = new Sprite("Textures/bomb_button", sprite.Position + bombOffset, 0.9123f);
            bombButton.Alpha = 0f;

            // Only the first player sets the shared lives, so the count is set once per game even
            // with two players.
            if (!secondPlayer)
            {
                Highscores.ScoreManager.Instance.SetLives(3);
            }
            else
            {
                owner = BulletOwner.Player2;
                sprite.Position = new Vector2(-640, 36);
            }

            gameInput = Helpers.GameServices.GetService<GameInput>();
            camera = Helpers.GameServices.GetService<Render.Renderer>().Camera;

            // The trail pool is shared, so it is filled only once, by the first player, and a
            // second player draws segments from the same 1000.
            if (!secondPlayer)
                PooledObject<PlayerTrail>.Pool.InitPool(1000);
            // The thruster is a slow stream of small particles pulled back toward the ship.
            // HandleInput moves its position and direction every frame.
            thrust = new ParticleSystem(Helpers.GameServices.GetService<Microsoft.Xna.Framework.Content.ContentManager>().Load<Texture2D>("Textures/Particles/plus"), sprite.Position, -10);
            thrust.numberOfMaxParticles = 400;
            thrust.numberOfParticlesPerSecond = 8;
            thrust.timeToSpawn = 0.1f;
            thrust.minTimeToLive = 0.8f;
            thrust.maxTimeToLive = 1.0f;
            thrust.minVelocity = -20f;
            thrust.maxVelocity = -15f;
            thrust.minSize = 1.2f;
            thrust.maxSize = 1.7f;
            thrust.pointGravity = sprite.Position;
            thrust.pointGravityStrength = 5f;
            thrust.minDirectionAngle = 0;
            thrust.maxDirectionAngle = 360;
            thrust.minAngularVelocity = -3;
            thrust.maxAngularVelocity = 3;
            thrust.fadeOut = true;
            thrust.randomColor = false;

            EasterEgg = false;
        }

        public override void Delete()
        {
            hud = null;
            sprite.Delete();
            sprite = null;

            // Clean up the trails
            for (int i = trail.Count - 1; i >= 0; i--)
            {
                // Each segment goes back to the pool before the list drops it. Walking backwards
                // means a removal never shifts entries that have not yet been visited.
                trail[i].Release();
                trail.Remove(trail[i]);
            }
            thrust.Delete();
            thrust = null;
            bombButton.Delete();
            bombButton = null;

            collisionRadius = 0;

            base.Delete();
        }

        public override void Update(float timeInSeconds)
        {
            // Decrease SFX time for making the SFX come in sync
            sfxTime -= (timeInSeconds / 5);

            // Don't decrease below 0
            if (sfxTime < 0)
                sfxTime = 0;

            // Check if I'm dead
            if (dead)
            {
                // Check the remaining combo
                if (ScoreManager.Instance.GetCombo(!secondPlayer) >= deadCombo + 15)
                {
                    // Revival happens when the partner's combo reaches deadCombo + 15; a partner
                    // combo of 4 at the time of death means revival at 19. Starting the timer at
                    // -1 instead of 0 stretches the invulnerable window to three seconds, because
                    // it ends only once the timer passes 2.
                    cannotDieTimer = -1;

                    // Wake up and give some room to breath
                    temporaryDie = true;
                    dead = false;
                    // The ship reappears at the camera position, so it comes back wherever the
                    // view is now.
                    sprite.Position = camera.Position;
                    GameServices.GetService<Hud>().Announce("Wake up!", -1f, true);
                }

                // Reset dead combo when out side scope
                if (ScoreManager.Instance.GetCombo(!secondPlayer) <= 1)
                {
                    // If the partner loses their combo, the revival bar drops to 1 + 15 = 16.
                    deadCombo = 1;
                }
                // While dead, nothing else runs: no score, input, movement or new trail segments.
                return;
            }

            sprite.Update(timeInSeconds);

            if (!GameFinished)
            {
                // Adds five points per update call, not per second, for as long as the game runs.
                ScoreManager.Instance.AddScore(5, secondPlayer);
            }

            // Each look uses its own texture, frame size and frame count. The setEasterEgg test
            // makes each swap happen once per change of the flag.
            if (EasterEgg && !setEasterEgg)
            {
                sprite.Texture = "playercat";
                sprite.FrameWidth = 78;
                sprite.FrameHeight = 48;
                sprite.NumberOfFrames = 2;
                sprite.FramesPerSecond = 6;
                sprite.Loop = true;

                setEasterEgg = true;
            }
            else if (!EasterEgg && setEasterEgg)
            {
                sprite.Texture = "player";
                sprite.FrameWidth = 42;
                sprite.FrameHeight = 42;
                sprite.NumberOfFrames = 1;
                sprite.FramesPerSecond = 6;

                setEasterEgg = false;

                // Leaves the trail straight once the alternative look is switched off.
                upsetTrail = false;
            }

            // The prompt follows the ship only while it is shown.
            if (bombButton.Alpha > 0f)
                bombButton.Position = sprite.Position + bombOffset;

            upsetTimer += timeInSeconds;

            // Extra and faster bullets expire after 10 seconds. A bomb has no time limit and stays
            // until it is used or lost to a hit.
            if (currentEffect != PowerupEffect.None)
            {
                effectTimer += timeInSeconds;
                if (currentEffect == PowerupEffect.ExtraBullets && effectTimer > 10f)
                {
                    currentEffect = PowerupEffect.None;
                    effectTimer = 0f;
                    if (secondPlayer)
                        GameServices.GetService<Hud>()?.SetPlayer2Powerup(currentEffect);
                    else
                        GameServices.GetService<Hud>()?.SetPlayer1Powerup(currentEffect);
                }
                else if (currentEffect == PowerupEffect.FasterBullets && effectTimer > 10f)
                {
                    currentEffect = PowerupEffect.None;
                    effectTimer = 0f;
                    if(GameServices.GetService<Hud>() != null)
                    {
                        if (secondPlayer)
                            GameServices.GetService<Hud>().SetPlayer2Powerup(currentEffect);
                        else
                            GameServices.GetService<Hud>().SetPlayer1Powerup(currentEffect);
                    }
                }
            }

            //Get input
            if (!GameFinished)
            {
                // After a normal hit the timer starts at 0, so input time is scaled from 0 up to
                // full speed over the first half second; at 0.25 seconds the ship moves at half
                // speed. After a revival the timer starts at -1, so input is held still until it
                // reaches 0.
                if (temporaryDie)
                    HandleInput(timeInSeconds * Math.Max(Math.Min(cannotDieTimer * 2f, 1f), 0f));
                else
                    HandleInput(timeInSeconds);
            }

            //Temporary die timer
            if (temporaryDie)
            {
                cannotDieTimer += timeInSeconds;

                cannotDieFlashTimer += timeInSeconds;
                // Flashes the ship by switching its alpha between 0.3 and 1 every 0.1 seconds.
                if (cannotDieFlashTimer >= 0.1f)
                {
                    cannotDieFlashTimer = 0f;
                    if (sprite.Alpha > 0.5)
                        sprite.Alpha = 0.3f;
                    else if (sprite.Alpha < 0.5)
                        sprite.Alpha = 1f;
                }

                // Ends invulnerability, straightens the trail and restores full opacity.
                if (cannotDieTimer > 2f)
                {
                    temporaryDie = false;
                    upsetTrail = false;
                    sprite.Alpha = 1f;
                }
            }

            // This drift is applied after input, so the stick adds to or subtracts from the
            // forward movement.
            sprite.X += worldSpeed * timeInSeconds;

            //Clamping to world
            if (!GameFinished)
            {
                // Keeps the ship 64 units inside the horizontal view edges. The clamp is skipped
                // once the game is finished, so the ship can then drift out of view.
                if (sprite.X < camera.ViewLeft + 64)
                    sprite.X = camera.ViewLeft + 64;
                if (sprite.X > camera.ViewRight - 64)
                    sprite.X = camera.ViewRight - 64;

            }
            // The vertical limits are fixed world values and always apply.
            if (sprite.Y < -260)
                sprite.Y = -260;
            if (sprite.Y > 300)
                sprite.Y = 300;

            // Lay down our trail
            if (EasterEgg || temporaryDie)
            {
                // Every 0.12 seconds the trail switches between its two heights.
                if(upsetTimer > 0.12f)
                {
                    upsetTimer = 0f;
                    upsetTrail = !upsetTrail;
                }
            }

            // Adds one segment per update, placed behind the ship. The alternative sprite is
            // wider, hence the larger offset of 26.
            PlayerTrail playerTrail = PooledObject<PlayerTrail>.Acquire();
            float offset = 6f;
            if (EasterEgg)
                offset = 26f;
            if (upsetTrail)
            {
                playerTrail.Initialize(sprite.Position - new Vector2(offset, 3), secondPlayer);

            }
            else
            {
                playerTrail.Initialize(sprite.Position - new Vector2(offset, 0), secondPlayer);

            }
            trail.Add(playerTrail);

            // Update the trails
            for (int i = trail.Count - 1; i >= 0; i--)
            {
                // A segment is released to the pool as soon as its position leaves the view. The
                // backward loop keeps removals from skipping entries.
                trail[i].Update(timeInSeconds);

                if (!camera.PointInView(trail[i].Position, 0))
                {
                    trail[i].Release();
                    trail.Remove(trail[i]);
                }
            }
        }

        private void HandleInput(float timeInSeconds)
        {
            //Input.
            Vector2 thrustOffset = new Vector2(-16, 0);
            // HandleInput is called from Update only while the game runs, possibly with time
            // scaled down during invulnerability. It aims the thruster, moves the ship, fires and
            // detonates bombs.
            Vector2 playerDirection = gameInput.GetGamePadStick(GameButton.LeftStick, controllerIndex);
            playerDirection.Y *= -1.0f; // Invert Y axis, pull = -1.
            // Vertical movement is 20% faster than horizontal.
            playerDirection.Y *= 1.2f;

            thrust.ResetTime();
            // The thruster sits 16 units behind the ship and is pulled toward the ship's current
            // position.
            thrust.position = sprite.Position + thrustOffset;
            thrust.pointGravity = sprite.Position;

            float stickAngle = MathHelper.ToDegrees((float)Helper.VectorToAngle(playerDirection));
            // A centred stick gives a zero vector, which VectorToAngle turns into NaN, so a fixed
            // fallback direction is used instead.
            if (float.IsNaN(stickAngle))
            {
                thrust.maxDirectionAngle = -70f;
                thrust.minDirectionAngle = -110f;
            }
            else
            {
                // Spreads the particles over 40 degrees around the stick direction, shifted by 90
                // degrees.
                thrust.maxDirectionAngle = stickAngle - 20 + 90;
                thrust.minDirectionAngle = stickAngle + 20 + 90;
            }

            if (gameInput.hasInput(null))
            {
                //Moving
                sprite.Position += playerDirection * MoveSpeed * timeInSeconds;

                //Shooting
                if (gameInput.isButtonDown(GameButton.A, controllerIndex))
                {
                    // fireTimer grows only while A is held. Each shot subtracts one interval, so
                    // any remainder carries over to the next volley, and releasing A keeps the
                    // leftover time.
                    fireTimer += timeInSeconds;
                    if (fireTimer > 1f / currentRateOfFire)
                    {
                        GameServices.GetService<AudioManager>().PlaySound("shoot", true);
                        string bulletTexture = "bullet";
                        if (secondPlayer)
                        {
                            bulletTexture = "bullet_2";
                        }
                        // At the default 10 shots per second, the interval is 0.1 seconds.
                        fireTimer -= 1f / currentRateOfFire;

                        // Both modes fire the same two forward bullets, 22 units above and below
                        // the ship. In two-player mode an extra half interval is taken, so volleys
                        // come every 0.15 seconds instead of 0.1.
                        if(!States.Game.GameState.TwoPlayer)
                        {
                            Bullet bullet = PooledObject<Bullet>.Acquire();
                            bullet.Initialize(bulletTexture, sprite.Position + new Vector2(32, 22), owner, this);
                            bullet.BulletSpeed = (MoveSpeed + BulletSpeed);
                            bullet.Direction = new Vector2(1, 0);

                            bullet = PooledObject<Bullet>.Acquire();
                            bullet.Initialize(bulletTexture, sprite.Position + new Vector2(32, -22), owner, this);
                            bullet.BulletSpeed = (MoveSpeed + BulletSpeed);
                            bullet.Direction = new Vector2(1, 0);
                        }
                        else
                        {
                            Bullet bullet = PooledObject<Bullet>.Acquire();
                            bullet.Initialize(bulletTexture, sprite.Position + new Vector2(32, -22), owner, this);
                            bullet.BulletSpeed = (MoveSpeed + BulletSpeed);
                            bullet.Direction = new Vector2(1, 0);

                            bullet = PooledObject<Bullet>.Acquire();
                            bullet.Initialize(bulletTexture, sprite.Position + new Vector2(32, 22), owner, this);
                            bullet.BulletSpeed = (MoveSpeed + BulletSpeed);
                            bullet.Direction = new Vector2(1, 0);

                            fireTimer -= (0.5f / currentRateOfFire);
                        }

                        //Powerups
                        if (currentEffect == PowerupEffect.ExtraBullets)
                        {
                            // Adds two extra bullets angled 5 degrees outward. With zero pointing
                            // up, 95 degrees leans down for the lower gun and 85 degrees leans up
                            // for the upper one.
                            Bullet bullet = PooledObject<Bullet>.Acquire();
                            bullet.Initialize(bulletTexture, sprite.Position + new Vector2(32, 22), owner, this);
                            bullet.BulletSpeed = (MoveSpeed + BulletSpeed);
                            bullet.Direction = Helper.AngleToVector(MathHelper.ToRadians(95));

                            bullet = PooledObject<Bullet>.Acquire();
                            bullet.Initialize(bulletTexture, sprite.Position + new Vector2(32, -22), owner, this);
                            bullet.BulletSpeed = (MoveSpeed + BulletSpeed);
                            bullet.Direction = Helper.AngleToVector(MathHelper.ToRadians(85));
                        }
                        else if (currentEffect == PowerupEffect.FasterBullets)
                        {
                            // Gives back 0.02 seconds per volley, shortening the single-player
                            // interval from 0.1 to 0.08 seconds, or 12.5 volleys per second.
                            fireTimer += 0.02f;
                        }
                    }
                }

                //Exploda bomb
                if (gameInput.isButtonPressed(GameButton.X, controllerIndex))
                {
                    // X has an effect only while a bomb is held. Using it clears the power-up and
                    // hands the screen blast to the Director with true, whereas a hit passes
                    // false.
                    if (currentEffect == PowerupEffect.Bomb)
                    {
                        //Effect
                        currentEffect = PowerupEffect.None;
                        effectTimer = 0f;
                        if (secondPlayer)
                            GameServices.GetService<Hud>().SetPlayer2Powerup(currentEffect);
                        else
                            GameServices.GetService<Hud>().SetPlayer1Powerup(currentEffect);

                        bombButton.Alpha = 0f;

                        GameServices.GetService<RocRider.Game.Director>().BlowUpScreen(this, true);
                    }
                }
            }

        }

        #region Public methods

        public void KilledEnemy(Enemy enemy)
        {
            // Goes through the Combo property, so the increment also reaches ScoreManager.
            Combo++;
        }

        /// <summary>
        /// Returns the Owner for this player.
        /// </summary>
        public BulletOwner Owner
        {
            get { return owner; }
        }

        public Vector2 Position
        {
            get 
            { 
                return sprite.Position; 
            }
        }

        public void AddVibration(float amount)
        {
            // Adds to the single VibrateAmount on the shared GameInput rather than using this
            // player's controller index.
            GameServices.GetService<GameInput>().VibrateAmount += amount;
        }

        public void GotHit(int damage)
        {
            // Hits are ignored while the ship is invulnerable, after the game ends, or while it is
            // dead. Any other hit costs the held power-up.
            if (temporaryDie || GameFinished || dead) 
                return;

            // Remove the current powerup
            currentEffect = PowerupEffect.None;
            bombButton.Alpha = 0f;
            if (secondPlayer)
                GameServices.GetService<Hud>().SetPlayer2Powerup(currentEffect);
            else
                GameServices.GetService<Hud>().SetPlayer1Powerup(currentEffect);

            // Create a particle effect where we died
            Texture2D pixelTexture = GameServices.GetService<Microsoft.Xna.Framework.Content.ContentManager>().Load<Texture2D>("Textures/Particles/pixel");
            // Creates a one-off burst of randomly coloured pixels at the ship's centre.
            ParticleSystem pixelSystem = new ParticleSystem(pixelTexture, sprite.CentrePosition, 55);
            pixelSystem.numberOfMaxParticles = 60;
            pixelSystem.numberOfParticlesPerSecond = 800;
            pixelSystem.timeToSpawn = 0.1f;
            pixelSystem.minTimeToLive = 0.6f;
            pixelSystem.maxTimeToLive = 1.4f;
            pixelSystem.minVelocity = 200f;
            pixelSystem.maxVelocity = 400f;
            pixelSystem.minSize = 1.5f;
            pixelSystem.maxSize = 3f;
            pixelSystem.pointGravity = sprite.CentrePosition;
            pixelSystem.pointGravityStrength = 0.007f;
            pixelSystem.minDirectionAngle = 0;
            pixelSystem.maxDirectionAngle = 360;
            pixelSystem.minAngularVelocity = 0;
            pixelSystem.maxAngularVelocity = 0;
            pixelSystem.Depth = 33f;
            pixelSystem.fadeOut = true;
            pixelSystem.randomColor = true;

            // Tell the controller to vibrate a little
            gameInput.Vibrate(0.6f, controllerIndex);

            // GetLives takes no player argument, so either player's hit spends the shared lives.
            // With a life left, the ship becomes invulnerable. Without one, it is marked dead and
            // the partner's current combo is recorded as the base for revival.
            if (ScoreManager.Instance.GetLives() > 0)
            {
                cannotDieTimer = 0;
                temporaryDie = true;
                ScoreManager.Instance.DecreaseLive();
                Combo = 1;
                ScoreManager.Instance.SetCombo(1, secondPlayer);
            }
            else
            {
                dead = true;
                combo = 1;
                ScoreManager.Instance.SetCombo(1, secondPlayer);
                deadCombo = ScoreManager.Instance.GetCombo(!secondPlayer);
            }

            // Called on every counted hit, whether or not a life was left.
            GameServices.GetService<RocRider.Game.Director>().BlowUpScreen(this, false);

            combo = 1;
        }

        public bool Dead
        {
            get { return dead; }
        }
        #endregion

        #region Public fields and properties

        public int Combo
        {
            get { return combo; }
            set 
            { 
                // Only the difference is sent to ScoreManager, so setting 1 when the combo is 5
                // adds -4.
                ScoreManager.Instance.AddCombo(value - combo, secondPlayer);
                combo = value; 
            }
        }

        public float CollisionRadius
        {
            get
            {
                return collisionRadius;
            }
        }
        #endregion

        public void SetEffect(PowerupEffect powerupEffect)
        {
            // Replaces any held effect and restarts its timer, so collecting a timed power-up
            // again gives a fresh 10 seconds. Collecting also scores 500 times this player's
            // combo, for example 2000 at combo 4.
            currentEffect = powerupEffect;
            effectTimer = 0f;
            if (secondPlayer)
                GameServices.GetService<Hud>().SetPlayer2Powerup(currentEffect);
            else
                GameServices.GetService<Hud>().SetPlayer1Powerup(currentEffect);

            GameServices.GetService<AudioManager>().PlaySound("Powerup", true);
            switch (powerupEffect)
            {
                case PowerupEffect.Bomb:
                    hud.Announce("Somebody set up us the bomb.", -1.5f, false);
                    bombButton.Alpha = 1f;
                    bombButton.Scale = 0.8f;
                    break;
                case PowerupEffect.ExtraBullets:
                    hud.Announce("Double Bullets? Double Fun!", -1.5f, false);
                    break;
                case PowerupEffect.FasterBullets:
                    hud.Announce("Bullet overdrive!", -1.5f, false);
                    break;
            }

            // Top Score
            ScoreManager.Instance.AddScore(500 * ScoreManager.Instance.GetCombo(secondPlayer), secondPlayer);
            ScoreManager.Instance.AddPowerup(secondPlayer);
        }
    }
}
