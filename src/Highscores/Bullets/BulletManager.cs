/*
 * Updates every live bullet and power-up once per frame. Anything that leaves the camera view is
 * dropped. Enemy bullets are applied to whichever player they hit, and player bullets to the first
 * enemy they hit, giving 10 points to the shooter. A power-up with an effect goes to the first
 * player who touches it. The manager registers itself as a service when built and unregisters in
 * Delete, and it needs the Renderer service to exist first for its camera.
 */
using System.Collections.Generic;
using Helpers;
using Microsoft.Xna.Framework;
using RocRider.Game;
using States.Game;
using Entities;
using Render;
using Collision;

namespace Highscores.Bullets
{
    class BulletManager
    {
        List<Entities.Bullet> bullets = new List<Entities.Bullet>();
        List<Entities.Powerup> powerups = new List<Powerup>();

        GameState gameState;
        Camera2D camera;

        float sfxTimer;
        int bulletSound = 1;

        /// <summary>
        /// The camera is fetched once here, so the Renderer service must already exist, and the
        /// bullet pool is set up for 200 bullets before any bullet is made.
        /// </summary>
        public BulletManager(GameState gameState)
        {
            GameServices.AddService(this);
            camera = GameServices.GetService<Renderer>().Camera;

            this.gameState = gameState;

            PooledObject<Entities.Bullet>.Pool.InitPool(200);
        }

        /// <summary>
        /// Bullets go back to their pool, while power-ups are deleted, then both lists are cleared
        /// and the service entry is removed.
        /// </summary>
        public void Delete()
        {
            for (int i = bullets.Count - 1; i >= 0; i--)
            {
                bullets[i].Release();
            }
            bullets.Clear();

            for (int i = powerups.Count - 1; i >= 0; i--)
            {
                powerups[i].Delete();
            }
            powerups.Clear();

            GameServices.RemoveService<BulletManager>();
        }

        public void Update(float timeInSeconds)
        {
            List<Entities.Enemy> enemies = GameServices.GetService<Director>().GetEnemies();

            sfxTimer -= timeInSeconds;
            sfxTimer = 1;
            if (sfxTimer < -0.5f)
            {
                sfxTimer = 0;
                bulletSound = 1;
            }

            // Walks from the end, so if the current entry leaves the list while it is handled, the
            // lower indices still to be visited stay valid.
            for (int i = bullets.Count - 1; i >= 0; i--)
            {
                bullets[i].Update(timeInSeconds);

                // A leeway of 50 keeps bullets alive a little past the screen edge, so ones
                // spawned just off-screen are not dropped at once.
                if (!camera.PointInView(bullets[i].Position, 50))
                {
                    bullets[i].Release();
                }
                else
                {
                    // Enemy bullets test player one first, so a bullet touching both players hurts
                    // only player one.
                    if (bullets[i].Owner == BulletOwner.Enemy && 
                        CollisionSolver.Collides(bullets[i], gameState.GetPlayer()) )
                    {
                        gameState.GetPlayer().GotHit(bullets[i].Damage);
                        bullets[i].Release();
                    }
                    else if (bullets[i].Owner == BulletOwner.Enemy &&
                        CollisionSolver.Collides(bullets[i], gameState.GetSecondPlayer()))
                    {
                        gameState.GetSecondPlayer().GotHit(bullets[i].Damage);
                        bullets[i].Release();
                    }
                    else
                    {
                        // Only non-enemy bullets score, and the first colliding enemy in list
                        // order takes the hit; break stops a released bullet from being tested
                        // again.
                        for (int e = 0; e < enemies.Count; e++)
                        {
                            if (CollisionSolver.Collides(bullets[i], enemies[e]) 
                                && bullets[i].Owner != BulletOwner.Enemy)
                            {
                                // Any non-enemy owner other than Player2 scores for player one.
                                bool playerTwo = false;
                                if (bullets[i].Owner == BulletOwner.Player2)
                                    playerTwo = true;

                                ScoreManager.Instance.AddScore(10, playerTwo);
                                enemies[e].GotHit(bullets[i]);
                                bullets[i].Release();
                                break;
                            } 
                        }
                    }
                }
            }

            // Power-ups use a tighter 20-pixel leeway than bullets.
            for (int i = powerups.Count - 1; i >= 0; i--)
            {
                if (!camera.PointInView(powerups[i].Position, 20))
                {
                    powerups[i].Delete();
                }
                else // point in view
                {
                    // Power-ups with no effect are never picked up and stay until they leave the
                    // view.
                    if (powerups[i].Effect != PowerupEffect.None &&
                        CollisionSolver.Collides(powerups[i], gameState.GetPlayer()))
                    {
                        gameState.GetPlayer().SetEffect(powerups[i].Effect);
                        powerups[i].Delete();
                    }
                    else if (powerups[i].Effect != PowerupEffect.None &&
                        CollisionSolver.Collides(powerups[i], gameState.GetSecondPlayer()))
                    {
                        gameState.GetSecondPlayer().SetEffect(powerups[i].Effect);
                        powerups[i].Delete();
                    }
                }
            }
        }

        public void DeletePowerups()
        {
            for (int i = powerups.Count - 1; i >= 0; i--)
            {
                powerups[i].Delete();
            }
        }

        public void AddPowerup(Powerup p)
        {
            powerups.Add(p);
        }

        public void RemovePowerup(Powerup p)
        {
            powerups.Remove(p);
        }

        public void AddBullet(Entities.Bullet b)
        {
            bullets.Add(b);
        }

        public void RemoveBullet(Entities.Bullet b)
        {
            bullets.Remove(b);
        }
    }
}
