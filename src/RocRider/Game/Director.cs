/*
 * Spawns and tracks enemies for a running game, driven by elapsed time. Update first removes
 * enemies that fell far behind the camera. It then runs a small phase machine over the bonus and
 * boss flags, which either holds stage progression or runs timed spawning of turrets, lines,
 * walls, random groups and bosses scaled by globalTimer. The enemies list changes only through
 * AddEnemy and RemoveEnemy, and RemoveEnemy also rolls powerup drops. The constructor needs the
 * Renderer service to exist, and Delete unregisters the Director after deleting every tracked
 * enemy without drops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Helpers;
using Entities;
using Collision;

namespace RocRider.Game
{
    class Director
    {
        private const float realMaxEnemy = 5.0f;

        Render.Camera2D camera;
        List<Enemy> enemies;

        public int maxTurrets = 10;

        float maxTurretTimer = 10.0f;
        float maxEnemyTimer = 5.0f;

        /// <summary>
        /// Both accumulate elapsed time in Update and are reset to zero (or below, to delay)
        /// whenever their kind of spawn fires.
        /// </summary>
        float turretTimer;
        float enemyTimer;

        /// <summary>
        /// Drives every difficulty formula below; Update adds elapsed time and each boss trigger
        /// adds another 1.01, so it runs slightly ahead of real play time.
        /// </summary>
        float globalTimer = 1.01f;

        States.Game.GameState gameState;

        public bool shitMode;
        /// <summary>
        /// Counts enemies culled behind the camera; zero at a boss trigger earns a bonus level, and
        /// zero at the end of a bonus level earns an extra life.
        /// </summary>
        int enemiesGotAway;

        /// <summary>
        /// enableBonus marks a bonus level waiting for the screen to clear, bonusActive marks a
        /// bonus level in progress, and bossActive marks a boss wave with no bonus to follow.
        /// </summary>
        bool enableBonus;
        public bool bonusActive;
        bool bossActive;

        /// <summary>
        /// Set by Delete so RemoveEnemy skips powerup drops while the list is torn down.
        /// </summary>
        bool deleting = false;

        bool once = false;

        /// <summary>
        /// Registers itself as the Director service and takes the camera from the Renderer service,
        /// so the Renderer must already be registered.
        /// </summary>
        public Director(States.Game.GameState gameState)
        {
            this.gameState = gameState;
            GameServices.AddService<Director>(this);

            camera = GameServices.GetService<Render.Renderer>().Camera;
            enemies = new List<Enemy>();
        }

        /// <summary>
        /// Walks backwards so that entries removed from enemies during each Delete do not shift the
        /// indices still to be visited.
        /// </summary>
        public void Delete()
        {
            deleting = true;
            for (int i = enemies.Count - 1; i >= 0; --i)
            {
                enemies[i].Delete();
            }
            GameServices.RemoveService<Director>();
        }

        public void Update(float timeInSeconds)
        {
            int i;

            // Anything more than 1280 units left of the camera counts as escaped; for example,
            // with the camera at X 5000, an enemy at X 3700 is deleted and counted.
            for (i = enemies.Count - 1; i >= 0; --i)
            {
                if (enemies[i].Position.X < camera.Position.X - 1280.0f)
                {
                    enemies[i].Delete();
                    ++enemiesGotAway;
                }
            }
            globalTimer += timeInSeconds;

            // Phases are checked in order: start a pending bonus once the screen is clear, hold
            // progression during a bonus, end a cleared bonus, hold while a bonus is pending, end
            // a cleared boss wave, hold during a boss wave; only when no phase applies does normal
            // spawning run.
            if (enableBonus && enemies.Count <= 0)
            {
                gameState.ProgressStage = false;
                gameState.GetHud().Announce("Bonus Level!", -2.0f, false);
                GenerateBonusLevel();
                enableBonus = false;
                bonusActive = true;
                enemiesGotAway = 0;
            }
            else if (bonusActive && enemies.Count > 0)
            {
                gameState.ProgressStage = false;
            }
            else if (bonusActive && enemies.Count <= 0)
            {
                // An extra life is granted only if no enemy escaped during the bonus level and the
                // game has not finished.
                if (enemiesGotAway == 0 && !gameState.IsFinished)
                {
                    Highscores.ScoreManager.Instance.AddLive();
                }
                bonusActive = false;
                enemiesGotAway = 0;
                gameState.ProgressStage = true;
            }
            else if (enableBonus)
            {
                gameState.ProgressStage = false;
            }
            else if (bossActive && enemies.Count <= 0)
            {
                gameState.ProgressStage = true;
                bossActive = false;
                enemiesGotAway = 0;
            }
            else if (bossActive && enemies.Count > 0)
            {
                gameState.ProgressStage = false;
            }
            else 
            {

                turretTimer += timeInSeconds;

                // Outside shitMode the enemy timer runs 1.5 times faster than real time.
                if (!shitMode)
                    enemyTimer += timeInSeconds * 1.5f;
                else
                    enemyTimer += timeInSeconds;

                float multi = 0.0f;

                // In shitMode a spawn fires every 3 timer seconds, choosing a random group for
                // rolls of 50 or less and a boss otherwise.
                if (shitMode)
                {
                    maxEnemyTimer = 3.0f;
                    if (enemyTimer > maxEnemyTimer)
                    {
                        enemyTimer = 0.0f;
                        int roll = RandomGenerator.GetInt(0, 100);
                        if (roll <= 50)
                            GenerateRandom();
                        else
                            GenerateBoss();
                    }
                }
                else
                {
                    // True only while globalTimer is in the first second of a 60-second window
                    // past the first; at 60.3 it fires, and the 1.01 added below moves it to
                    // 61.31, where Math.Floor(61.31 % 60) is 1, so the same window cannot fire
                    // again.
                    if (Math.Floor(globalTimer % 60) == 0 && (int)globalTimer != 0)
                    {
                        GenerateBoss();
                        // No escapes since the last reset means the boss is followed by a bonus
                        // level; otherwise the boss wave alone must be cleared before the stage
                        // progresses.
                        if (enemiesGotAway == 0)
                            enableBonus= true;
                        else
                            bossActive = true;

                        gameState.GetHud().Announce("GREAT DANGER!", -2.0f ,true);

                        gameState.ProgressStage = false;


                        globalTimer += 1.01f;

                        enemiesGotAway = 0;
                        turretTimer = 0.0f;
                        enemyTimer = 0.0f;
                    }

                    // With two or fewer enemies left, setting the timer to 6 exceeds every value
                    // maxEnemyTimer can take (at most 5), so the next check below spawns at once.
                    if (globalTimer > 3.0f && enemies.Count <= 2)
                    {
                        enemyTimer = 6.0f;
                    }
                    // Turrets appear only in the first 240 seconds, and each one lengthens the gap
                    // before the next by 0.2 seconds.
                    if (turretTimer > maxTurretTimer && globalTimer < 240.0f)
                    {
                        maxTurretTimer += 0.2f;
                        turretTimer = 0.0f;
                        Turret turret = new Turret(gameState.GetPlayer());
                        turret.Position = camera.Position + new Vector2(720.0f, RandomGenerator.GetInt(-250, 250));

                        bool placed = false;
                        // Re-rolls the turret's vertical position until a full pass over the
                        // tracked enemies finds no overlap.
                        while (!placed)
                        {

                            for (int j = 0; j < enemies.Count; j++)
                            {
                                if (CollisionSolver.Collides(enemies[j], turret))
                                {

                                    turret.Position = camera.Position + new Vector2(720.0f, RandomGenerator.GetInt(-250, 250));
                                    placed = false;
                                    break;
                                }
                                else
                                    placed = true;
                            }
                        }

                        // Stats grow with play time; at globalTimer 120 the turret gets 14 health,
                        // a rate of fire of 2.33 and a rotation speed of about 1.43.
                        turret.Health = (int)(10.0f + globalTimer / 30.0f);
                        turret.RateOfFire = 0.33f + globalTimer / 60.0f;
                        turret.RotationSpeed = 0.1f + globalTimer / 90.0f;
                    }

                  
                    if (enemyTimer > maxEnemyTimer)
                    {
                        // The spawn interval shrinks by half a second per minute and is clamped at
                        // 3.5; at globalTimer 90 it becomes 4.25, and from 180 onward it stays at
                        // 3.5.
                        maxEnemyTimer = 5.0f - (globalTimer / 60.0f) / 2.0f;
                        if (maxEnemyTimer < 3.5f)
                            maxEnemyTimer = 3.5f;

                        enemyTimer = 0.0f;
                        // Rolls of 20 or less give a wall, except exactly 5, which gives a random
                        // group; rolls above 96 minus globalTimer/40 give a boss, so at
                        // globalTimer 120 the boss threshold is 93; everything else gives a line.
                        int roll = RandomGenerator.GetInt(0, 100);
                        if (roll <= 20)
                        {
                            if (roll == 5)
                            {
                                GenerateRandom();
                            }
                            else
                            {
                                GenerateWall();
                            }
                            // Subtracting time from a fresh timer lengthens the wait before the
                            // next spawn; a boss adds a full extra second.
                            enemyTimer -= 0.5f;
                        }
                        else if (roll > 96 - (int)(globalTimer / (40.0f - multi)))
                        {
                            // GenerateBoss spawns nothing before 60 seconds, so an early boss roll
                            // only delays the next spawn.
                            GenerateBoss();
                            enemyTimer -= 1.0f;
                        }
                        else
                        {
                            GenerateLine();
                            // Before 120 seconds a line is followed by a shorter wait, since the
                            // timer starts 0.8 ahead.
                            if (globalTimer < 120.0f)
                                enemyTimer += 0.8f;

                        }
                    }
                }

            }
           
        }

        /// <summary>
        /// Spawns a group of ships at one random point ahead of the camera and relies on the
        /// placement loop to move overlapping ships elsewhere.
        /// </summary>
        private void GenerateRandom()
        {
            Vector2 pos = camera.Position + new Vector2(RandomGenerator.GetInt(720, 1000), RandomGenerator.GetInt(-250, 250));
            // The random bonus range moves up with time; at globalTimer 100 it is bounded by 10
            // and 60, so the base speed lands around 120 to 170.
            float speed = 110.0f + RandomGenerator.GetInt((int)globalTimer / 10, 50 + (int)globalTimer / 10);

            // Three ships, plus one per minute, capped at five; at globalTimer 130 that is 3 + 2 =
            // 5.
            int amount = 3 + (int)(globalTimer / 60.0f) ;
            amount = Math.Min(5, amount);

            for (int i = 0; i < amount; i++)
            {
                Ship ship = new Ship(gameState.GetPlayer());
                ship.Position = pos;
                ship.Speed = -speed;
                ship.Health = 9;
                // This second assignment is the speed the ship keeps: the negated base speed minus
                // 40.
                ship.Speed = -speed - 40.0f;
                ship.BulletSpeed = -350.0f;
                ship.RateOfFire = 0.37f;
                int variant = RandomGenerator.GetInt(1, 5);
                if (variant == 2)
                    ship.SidewayBullets = true;
                if (variant == 3)
                    ship.CrossBullets = true;

                // The variant number is zero-padded to two digits, so variant 3 selects the
                // texture "enemy03".
                ship.Texture = "enemy" + variant.ToString("D2");

                bool placed = false;
                while (!placed)
                {

                    for (int j = 0; j < enemies.Count; j++)
                    {
                        if (CollisionSolver.Collides(enemies[j], ship))
                        {

                            ship.Position = camera.Position + new Vector2(RandomGenerator.GetInt(720, 1000), RandomGenerator.GetInt(-250, 250));
                            placed = false;
                            break;
                        }
                        else
                            placed = true;
                    }
                }
            }
        }

        /// <summary>
        /// Builds four rows of eight one-health, slow ships; each row starts at a random point and
        /// each ship sits 100 units to the right of the one before it.
        /// </summary>
        private void GenerateBonusLevel()
        {
            for (int j = 0; j < 4; j++)
            {
                Vector2 pos = camera.Position + new Vector2(RandomGenerator.GetInt(920, 1280), RandomGenerator.GetInt(-250, 270));
                
                for (int i = 0, max = 8; i < max; i++)
                {
                    Ship ship = new Ship(gameState.GetPlayer());
                    ship.Position = pos;
                    ship.Health = 1;
                    ship.Speed = 10;
                    ship.RateOfFire = 0.01f;
                    
 
                    bool placed = false;
                    while (!placed)
                    {

                        for (int k = 0; k < enemies.Count; k++)
                        {
                            if (CollisionSolver.Collides(enemies[k], ship))
                            {

                                ship.Position = camera.Position + new Vector2(RandomGenerator.GetInt(920, 1280), RandomGenerator.GetInt(-250, 270));
                                placed = false;
                                break;
                            }
                            else
                            {
                                // After a passing check, pos follows wherever the ship ended up,
                                // so the next ship is spaced from the ship's final position rather
                                // than from the original roll.
                                pos = ship.Position;
                                placed = true;
                            }
                        }
                    }

                    pos.X = pos.X + 100;
                    ship.Texture = "enemy";
                }
            }
        }

        /// <summary>
        /// Spawns nothing before 60 seconds; after that it spawns one boss, and from 240 seconds a
        /// second one.
        /// </summary>
        private void GenerateBoss()
        {
            if(globalTimer < 60.0f)
                return;

            Vector2 pos = camera.Position + new Vector2(900, RandomGenerator.GetInt(-250, 270));
            float speed = 200.0f;

            Boss boss = new Boss(gameState.GetPlayer());
            boss.Position = pos;
            // Health is 35 plus one per ten seconds, capped at 55; at globalTimer 120 that is 47,
            // and from 200 onward it is 55.
            boss.Health = 35 + (int)(globalTimer / 10.0f);
            boss.Health = Math.Min(55, boss.Health);

            if (shitMode)
            {
                boss.BulletSpeed = -350.0f;
                boss.Speed = -speed;
                // Rate of fire grows by 1/720 per second of play; shitMode lowers the base to 0.4
                // but fixes a fast bullet speed.
                boss.RateOfFire = 0.4f + globalTimer / 90.0f / 8.0f;
            }
            else
            {
                boss.Speed = -speed;

                boss.RateOfFire = 0.9f + globalTimer / 90.0f / 8.0f;
            }

            // The boss texture advances every 60 seconds between 60 and 240; after that it is
            // picked at random.
            if (globalTimer < 120.0f)
                boss.Texture = "boss01";
            else if (globalTimer < 180.0f)
                boss.Texture = "boss02";
            else if (globalTimer < 240.0f)
                boss.Texture = "boss03";
            else
            {
                boss.Texture = "boss" + RandomGenerator.GetInt(1, 4).ToString("D2");
                Boss boss2 = new Boss(gameState.GetPlayer());
                boss2.Position = camera.Position + new Vector2(950, RandomGenerator.GetInt(-250, 270));
                // The second boss scales slower, at one health per minute capped at 50, but its
                // rate of fire grows twice as fast as the first boss's.
                boss2.Health = 35 + (int)(globalTimer / 60.0f);
                boss2.Health = Math.Min(50, boss2.Health);
                boss2.Speed = -speed;
                boss2.RateOfFire = 0.8f + globalTimer / 45.0f / 8.0f;
                boss2.Texture = "boss" + RandomGenerator.GetInt(1, 4).ToString("D2");
            }
        }

        /// <summary>
        /// Spawns a horizontal row of ships 100 units apart at a random point ahead of the camera,
        /// without an overlap check.
        /// </summary>
        private void GenerateLine()
        {
            Vector2 pos = camera.Position + new Vector2(RandomGenerator.GetInt(720, 1280), RandomGenerator.GetInt(-250, 270));
            // Both random bounds rise with time; at globalTimer 150 they are 5 and 130, giving a
            // speed of roughly -15 to 110, and the 150 cap below limits later rolls.
            float speed = -20.0f + RandomGenerator.GetInt((int)globalTimer / 30, 100 + (int)globalTimer / 5);
            if (speed > 150.0f)
                speed = 150.0f;

            // Three ships, plus one per 45 seconds, capped at five.
            int amount = 3 + (int)(globalTimer / 45.0f);
            amount = Math.Min(5, amount);

            for (int i = 0; i < amount; i++)
            {
                Ship ship = new Ship(gameState.GetPlayer());
                ship.Position = pos;
                // Health is 2 plus one per minute, capped at 4 from 120 seconds onward.
                ship.Health = 2 + (int)(globalTimer / 60.0f);
                ship.Health = Math.Min(4, ship.Health);
                ship.Speed = speed;
                // With growth of 1/720 per second, the 2.8 cap is reached only after about 1778
                // seconds.
                ship.RateOfFire = 0.33f + globalTimer / 90.0f / 8.0f;

                if (ship.RateOfFire > 2.8f)
                    ship.RateOfFire = 2.8f;

                pos.X = pos.X + 100;

                // Appearance and bullet pattern step up with play time: sideways bullets from 120
                // to 150 seconds, cross bullets from 150 to 210, and random variants from 270.
                if (globalTimer < 60.0f)
                    ship.Texture = "enemy";
                else if (globalTimer < 120.0f)
                    ship.Texture = "enemy01";
                else if (globalTimer < 150.0f)
                {
                    ship.Texture = "enemy02";
                    ship.SidewayBullets = true;
                }
                else if (globalTimer < 210.0f)
                {
                    ship.CrossBullets = true;
                    ship.Texture = "enemy03";
                }
                else if (globalTimer < 270.0f)
                    ship.Texture = "enemy04";
                else
                {
                    int variant = RandomGenerator.GetInt(1, 5);
                    if (variant == 2)
                        ship.SidewayBullets = true;
                    if (variant == 3)
                        ship.CrossBullets = true;

                    ship.Texture = "enemy" + variant.ToString("D2");
                }
            }
        }

        /// <summary>
        /// Spawns a vertical column of ships starting on a row that is a multiple of 250, stacking
        /// each next ship 64 units toward zero Y.
        /// </summary>
        private void GenerateWall()
        {
            Vector2 pos = camera.Position + new Vector2(RandomGenerator.GetInt(720, 1000), RandomGenerator.GetInt(-1, 2) * 250);
            float speed = 110.0f + RandomGenerator.GetInt((int)globalTimer / 10, 50 + (int)globalTimer / 10);

            // A start at or below zero steps upward in value (+64) and a positive start steps down
            // (-64); for example, a start at -250 puts ships at -250, -186, -122 and so on.
            bool up = true;
            if (pos.Y > 0)
                up = false;

            int amount = 3 + (int)(globalTimer / 60.0f);
            amount = Math.Min(5, amount);

            for (int i = 0; i < amount; i++)
            {
                Ship ship = new Ship(gameState.GetPlayer());
                ship.Position = pos;
                // Health is 5 plus one per 30 seconds, capped at 10 from 150 seconds onward.
                ship.Health = 5 + (int)(globalTimer / 30.0f);
                ship.Health = Math.Min(10, ship.Health);
                ship.Speed = -speed;

                if (shitMode)
                {
                    ship.Speed = -speed - 40.0f;
                    ship.BulletSpeed = -350.0f;
                    ship.RateOfFire = 0.47f;
                }
                else
                {
                    // Bullet speed starts negative and rises by 0.1 per second, so at globalTimer
                    // 60 it is 1.0; the texture stages below can override it.
                    ship.BulletSpeed = -5.0f + globalTimer / 10.0f;

                    ship.RateOfFire = 0.5f + globalTimer / 200.0f;
                }

                // Between 150 and 270 seconds the texture stage also replaces the bullet speed and
                // rate of fire set above, including the shitMode values.
                if (globalTimer < 90.0f)
                    ship.Texture = "enemy";
                else if (globalTimer < 150.0f)
                    ship.Texture = "enemy01";
                else if (globalTimer < 210.0f)
                {
                    ship.Texture = "enemy02";
                    ship.SidewayBullets = true;
                    ship.BulletSpeed = -100.0f;
                    ship.RateOfFire = 0.55f;
                }
                else if (globalTimer < 270.0f)
                {
                    ship.CrossBullets = true;
                    ship.Texture = "enemy03";
                    ship.BulletSpeed = -200.0f;
                    ship.RateOfFire = 0.65f;
                }
                else
                {
                    int variant = RandomGenerator.GetInt(1, 5);
                    if (variant == 2)
                        ship.SidewayBullets = true;
                    if (variant == 3)
                        ship.CrossBullets = true;

                    ship.Texture = "enemy" + variant.ToString("D2");
                }

                // pos is advanced after it has been copied into this ship, so the step applies to
                // the next ship in the column.
                if (up)
                    pos.Y = pos.Y + 64;
                else
                    pos.Y = pos.Y - 64;

                // Only this ship is moved on overlap, to a fresh random row, so a moved ship
                // leaves the column while the rest keep their spacing.
                bool placed = false;
                while (!placed)
                {

                    for (int j = 0; j < enemies.Count; j++)
                    {
                        if (CollisionSolver.Collides(enemies[j], ship))
                        {

                            ship.Position = camera.Position + new Vector2(RandomGenerator.GetInt(720, 1000), RandomGenerator.GetInt(-1, 2) * 250);
                            placed = false;
                            break;
                        }
                        else
                            placed = true;
                    }
                }
            }
        }

        public void AddEnemy(Enemy enemy)
        {
            enemies.Add(enemy);
        }

        /// <summary>
        /// Removal always happens; drops are skipped only during Delete.
        /// </summary>
        public void RemoveEnemy(Enemy enemy)
        {
            enemies.Remove(enemy);

            if (deleting)
                return;

            PowerupEffect effect = PowerupEffect.None;

            // The number of drop attempts depends on the enemy type: 200 for a boss, 5 for a ship
            // and 1 for anything else.
            int amount = 1;
            if(enemy.Type == EnemyType.Boss)
                amount = 200;
            else if (enemy.Type == EnemyType.Ship)
                amount = 5;

            for (int i = 0; i < amount; i++)
            {
                // Each attempt rolls from 0 to 1000, and each of the three nine-value windows
                // gives a different powerup; the first hit drops one and stops, so a removal
                // yields at most one powerup.
                int rand = RandomGenerator.GetInt(0, 1000);
                if (rand > 105 && rand < 115)
                {
                    // After 300 seconds a bomb hit drops nothing and instead adds five more
                    // attempts, because the loop bound is re-read each pass.
                    if (globalTimer > 300.0f)
                        amount += 5;
                    else
                    {
                        effect = PowerupEffect.Bomb;
                        new Powerup(enemy.Position, effect);
                        break;
                    }
                }
                else if (rand > 455 && rand < 465)
                {
                    effect = PowerupEffect.ExtraBullets;
                    new Powerup(enemy.Position, effect);
                    break;
                }
                else if (rand > 735 && rand < 745)
                {
                    effect = PowerupEffect.FasterBullets;
                    new Powerup(enemy.Position, effect);
                    break;
                }
            }
        }

        /// <summary>
        /// Returns the live list itself, so callers see and can change the Director's own tracking.
        /// </summary>
        public List<Enemy> GetEnemies()
        {
            return enemies;
        }

        /// <summary>
        /// Outside shitMode any call clears the screen; in shitMode only a bomb does. Both timers
        /// are reset, with the enemy timer set to -1 to add a second's delay.
        /// </summary>
        public void BlowUpScreen(Player player, bool bomb)
        {
            if (shitMode && !bomb)
                return;

            turretTimer = 0.0f;
            enemyTimer = -1.0f;

            for (int i = 0; i < enemies.Count; i++)
            {
                // Assigning the player before the forced update lets each kill be attributed to
                // whoever triggered the blast.
                enemies[i].Health = 0;
                enemies[i].Player = player;
            }

            // A backward walk with one nominal frame of time, so that if an update takes its enemy
            // out of the list, the indices still to be visited stay valid.
            for (int i = enemies.Count - 1; i >= 0; --i)
            {
                enemies[i].Update(0.016f);
            }
        }
    }
}
