/*
 * Draws the heads-up display and animates it each frame from the numbers ScoreManager reports. The
 * constructor builds every sprite at fixed spots on a 1280×720 screen and registers the object as
 * a game service. Delete removes both, so the two calls must be paired. Update drives the powerup
 * icons, the announcement fade, the milestone "fall" copies of score and combo, the heart pulse
 * when lives change, and the score and combo text. SetPlayer1Powerup, SetPlayer2Powerup,
 * DeclareStage and Announce only set state that Update then animates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using States.Menu;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Highscores.Hud
{
    class Hud
    {
        // Default Settings.
        private int scoreValue1 = 10000;
        /// <summary>
        /// scoreValue1 and scoreValue2 hold each player's next score milestone. ScoreUpdate raises
        /// a milestone by 10000 each time it is reached: 10000, then 20000, and so on.
        /// </summary>
        private int scoreValue2 = 10000;
        /// <summary>
        /// Next combo milestone per player, raised by 5 each time it is reached: 5, then 10, then
        /// 15.
        /// </summary>
        private int comboValue1 = 5;
        private int comboValue2 = 5;
        /// <summary>
        /// The icon animation in PowerUpUpdate runs only while this is 10 or less. The Set…Powerup
        /// methods restart it at 0, or park it at 11 for a bomb.
        /// </summary>
        private float p1PowerupTimer = 10;
        private float p2PowerupTimer = 10;

        // Hud States
        private Entities.Sprite
            spriteHeart, spriteHeartScale, overlay,
            p1Powerup, p2Powerup;
        /// <summary>
        /// Lives count the heart display last settled on. Any difference from ScoreManager starts
        /// the heart pulse, which runs until this is updated.
        /// </summary>
        private int previousLives;
        private Entities.TextSprite
            textHeart, textHeartFall, stageAnnouncement,
            player1Score, player1ScoreFall, player2Score, player2ScoreFall,
            player1Combo, player1ComboFall, player2Combo, player2ComboFall;
        /// <summary>
        /// Seconds since each milestone copy was launched; the fall animation runs while the value
        /// is 1 or less. Because these start at 0, the first second animates copies whose text is
        /// still empty.
        /// </summary>
        private float player1FallTimer;
        private float player2FallTimer;
        private float player1ComboFallTimer;
        private float player2ComboFallTimer;
        /// <summary>
        /// Set in the frame the heart pulse finishes, so the sound and lives text are refreshed
        /// once; cleared again at the end of the same block.
        /// </summary>
        private bool livesChanged;
        private Entities.PowerupEffect p1Effect, p2Effect;

        // Performance Optimizations
        private StringBuilder builder = new StringBuilder(128, 128);
        private string builderString;

        /// <summary>
        /// Counts up each update. While negative the announcement is held at full alpha. From 0 to
        /// 0.8 it grows and fades, and past 0.8 it is hidden.
        /// </summary>
        private float announcementTimer;
        /// <summary>
        /// While true, an Announce call without priority is dropped.
        /// </summary>
        private bool announcementActive;

        public Hud()
        {
            builderString =
                (string)
                builder.GetType().GetField("m_StringValue", 
                System.Reflection.BindingFlags.NonPublic | 
                System.Reflection.BindingFlags.Instance)?.GetValue(builder);

            // Register service.
            Helpers.GameServices.AddService(this);

            // Initialize textures.
            overlay = new Entities.Sprite(
                "Textures/overlay",
                new Vector2(1280 / 2, 720 / 2), 0);
            // The heart sits at x = 640 + 75 = 715. spriteHeartScale is a second heart at the same
            // spot that pulses outward when lives change.
            spriteHeart = new Entities.Sprite(
                "Textures/heart", new Vector2(1280 / 2 + 75, 67), 1);
            spriteHeartScale = new Entities.Sprite(
                "Textures/heart", new Vector2(1280 / 2 + 75, 67), 1.1f);

            // Initialize Half textures.
            textHeart = new Entities.TextSprite(
                "Fonts/font",
                new Vector2(1280/2 + 3, 70), 1, "3x");
            // The lives text starts as "3x" whatever ScoreManager reports; it is rewritten only
            // after the first change in lives.
            textHeart.Scale = 2;

            textHeartFall = new Entities.TextSprite(
                "Fonts/font",
                new Vector2(1280 / 2 + 3, 70), 1, "3x");
            textHeartFall.Scale = 2;

            // Scores
            float fontScale = 1.2f;
            // Each score and combo label has a "Fall" twin at the same spot. The twin holds a
            // milestone value and is moved, faded and grown by ScoreUpdate and ComboUpdate.
            player1Score = new Entities.TextSprite(
                "Fonts/font",
                new Vector2(180, 60), 1, "");
            player1Score.Scale = fontScale;
            player1ScoreFall = new Entities.TextSprite(
                "Fonts/font",
                new Vector2(180, 60), 101, "");
            player1ScoreFall.Scale = fontScale;

            player2Score = new Entities.TextSprite(
                "Fonts/font",
                new Vector2(980, 60), 1, "");
            player2Score.Scale = fontScale;
            player2ScoreFall = new Entities.TextSprite(
                "Fonts/font",
                new Vector2(980, 60), 101, "");
            player2ScoreFall.Scale = fontScale;

            // Combos
            player1Combo = new Entities.TextSprite(
                "Fonts/font",
                new Vector2(420, 60), 1, "");
            player1Combo.Scale = fontScale;
            player1ComboFall = new Entities.TextSprite(
                "Fonts/font",
                new Vector2(420, 60), 101, "");
            player1ComboFall.Scale = fontScale;

            player2Combo = new Entities.TextSprite(
                "Fonts/font",
                new Vector2(1160, 60), 1, "");
            player2Combo.Scale = fontScale;
            player2ComboFall = new Entities.TextSprite(
                "Fonts/font",
                new Vector2(1160, 60), 101, "");
            player2ComboFall.Scale = fontScale;

            // Stage Introduction
            stageAnnouncement = new Entities.TextSprite(
                "Fonts/bigFont",
                new Vector2(1280 / 2, 720 / 2),
                2, "Good luck!");
            // With the timer at -2, the "Good luck!" text is held for 2 seconds and then fades
            // over 0.8 seconds.
            announcementTimer = -2f;

            spriteHeart.IsStaticScreen = true;
            spriteHeartScale.IsStaticScreen = true;

            textHeart.IsStaticScreen = true;
            textHeartFall.IsStaticScreen = true;
            overlay.IsStaticScreen = true;
            stageAnnouncement.IsStaticScreen = true;

            player1Score.IsStaticScreen = true;
            player2Score.IsStaticScreen = true;

            player1Combo.IsStaticScreen = true;
            player2Combo.IsStaticScreen = true;

            player1ScoreFall.IsStaticScreen = true;
            player2ScoreFall.IsStaticScreen = true;

            player1ComboFall.IsStaticScreen = true;
            player2ComboFall.IsStaticScreen = true;

            // ScoreManager.Instance must exist before the Hud is built. Starting from the current
            // lives means no pulse plays on the first update.
            previousLives = ScoreManager.Instance.GetLives();
        }

        /// <summary>
        /// Set a powerup to the left icon thing.
        /// </summary>
        /// <param name="effect">What powerup to set.</param>
        public void SetPlayer1Powerup(Entities.PowerupEffect effect)
        {
            // Each call swaps in a fresh icon sprite, so the old one is deleted first.
            if(p1Powerup != null)
            {
                p1Powerup.Delete();
            }

            // x = 640 − 39 − 50 − 2 = 549, just left of the heart. The player 2 icon mirrors this
            // at 731.
            p1Powerup = new Entities.Sprite(
                    "Textures/PUbomb", new Vector2(1280 / 2 - 78 / 2 - 50 - 2, 63),
                    1);

            // Passing None keeps the previous effect, which PowerUpUpdate still reads.
            if (effect != Entities.PowerupEffect.None)
            {
                p1Effect = effect;
            }

            // 11 is past the animation limit of 10. A bomb, which has no case below, keeps the
            // PUbomb texture and stays at full size without animating. The other cases restart the
            // fade at 0.
            p1PowerupTimer = 11;

            switch(effect)
            {
                case Entities.PowerupEffect.ExtraBullets:
                    p1Powerup.Texture = "PUextra";
                    p1PowerupTimer = 0;
                    break;
                case Entities.PowerupEffect.FasterBullets:
                    p1Powerup.Texture = "PUfaster";
                    p1PowerupTimer = 0;
                    break;
                // After a bomb, passing None hides the icon and restarts the timer, but p1Effect
                // is still Bomb. PowerUpUpdate then shows the bomb again and plays its fast
                // grow-and-fade.
                case Entities.PowerupEffect.None:
                    p1Powerup.IsVisible = false;
                    p1PowerupTimer = 0;
                    break;
            }

            p1Powerup.Scale = 0.85f;
            p1Powerup.IsStaticScreen = true;
        }

        public void SetPlayer2Powerup(Entities.PowerupEffect effect)
        {
            if (p2Powerup != null)
            {
                p2Powerup.Delete();
            }

            p2Powerup = new Entities.Sprite(
                    "Textures/PUbomb", new Vector2(1280 / 2 + 78 / 2 + 50 + 2, 63),
                    1);

            p2PowerupTimer = 11;

            if (effect != Entities.PowerupEffect.None)
            {
                p2Effect = effect;
            }

            switch (effect)
            {
                case Entities.PowerupEffect.ExtraBullets:
                    p2Powerup.Texture = "PUextra";
                    p2PowerupTimer = 0;
                    break;
                case Entities.PowerupEffect.FasterBullets:
                    p2Powerup.Texture = "PUfaster";
                    p2PowerupTimer = 0;
                    break;
                case Entities.PowerupEffect.None:
                    p2Powerup.IsVisible = false;
                    p2PowerupTimer = 0;
                    break;
            }

            p2Powerup.Scale = 0.85f;
            p2Powerup.IsStaticScreen = true;
        }

        /// <summary>
        /// Every sprite is deleted and its field cleared, so Update must not be called after this.
        /// The powerup icons exist only once a Set…Powerup call has run, hence the null checks.
        /// </summary>
        public void Delete()
        {
            // Remove textures.
            spriteHeart.Delete();
            spriteHeart = null;
            overlay.Delete();
            overlay = null;

            textHeartFall.Delete();
            textHeartFall = null;

            player1Score.Delete();
            player1Score = null;
            player2Score.Delete();
            player2Score = null;

            // Remove half textures.
            spriteHeartScale.Delete();
            spriteHeartScale = null;

            player1Combo.Delete();
            player1Combo = null;
            player2Combo.Delete();
            player2Combo = null;

            player1ScoreFall.Delete();
            player1ScoreFall = null;
            player2ScoreFall.Delete();
            player2ScoreFall = null;

            player1ComboFall.Delete();
            player1ComboFall = null;
            player2ComboFall.Delete();
            player2ComboFall = null;
            textHeart.Delete();
            textHeart = null;

            if (p1Powerup != null)
            {
                p1Powerup.Delete();
            }
            p1Powerup = null;

            if (p2Powerup != null)
            {
                p2Powerup.Delete();
            }
            p2Powerup = null;

            stageAnnouncement.Delete();
            stageAnnouncement = null;

            // Remove service.
            Helpers.GameServices.RemoveService<Hud>();
        }

        /// <summary>
        /// Declares a specific stage.
        /// </summary>
        /// <param name="stage">The stage.</param>
        /// <param name="priority">Whether this call should interrupt or not.</param>
        public void DeclareStage(int stage, bool priority)
        {
            // priority is not read, so a stage declaration always replaces the current
            // announcement. The timer at -2 holds it for 2 seconds before the 0.8-second fade.
            announcementTimer = -2;
            stageAnnouncement.IsVisible = true;
            stageAnnouncement.Scale = 1.8f;
            stageAnnouncement.Alpha = 1;

            // Declare Stage.
            if (builder.Length > 0)
            {
                // The shared builder is emptied before reuse. It was created with a maximum
                // capacity of 128, so any text built in it must stay within 128 characters.
                builder.Remove(0, builder.Length);
            }
            builder.Append("Stage ");
            // "D2" pads to two digits: stage 3 gives "Stage 03!", stage 12 gives "Stage 12!".
            builder.Append(stage.ToString("D2"));
            builder.Append("!");

            stageAnnouncement.Text = builder.ToString();
            announcementActive = true;
        }

        /// <summary>
        /// Displays a specific announcement.
        /// </summary>
        /// <param name="announcement">The announcement.</param>
        /// <param name="delay">The time to show this announcement.</param>
        /// <param name="priority">Whether this call should interrupt or not.</param>
        public void Announce(string announcement, float delay, bool priority)
        {
            // Without priority, a request made while an announcement is showing is discarded, not
            // queued.
            if (!announcementActive || priority)
            {
                // The hold comes from counting up to zero. A delay of -1.5 holds the text 1.5
                // seconds before the 0.8-second fade, and a delay of 0 or more starts the fade on
                // the next update.
                announcementTimer = delay;
                stageAnnouncement.IsVisible = true;
                stageAnnouncement.Scale = 1;
                stageAnnouncement.Alpha = 1;

                stageAnnouncement.Text = announcement;
                announcementActive = true;
            }
        }

        /// <summary>
        /// Worked example for an ExtraBullets icon: the timer starts at 0 and alpha = (10 − t) / 9.
        /// That gives about 1.11 at t = 0, 1 at t = 1, 0.5 at t = 5.5 and 0 at t = 10, after which
        /// the icon is hidden.
        /// </summary>
        private void PowerUpUpdate(float timeInSeconds)
        {
            // Powerup updates
            if (p1PowerupTimer <= 10 && p1Powerup != null)
            {
                p1PowerupTimer += timeInSeconds;

                if (p1Effect == Entities.PowerupEffect.Bomb)
                {
                    // For a bomb the timer advances ten times as fast, so the burst lasts about
                    // one second. Over that second the scale grows from 1 to 1 + 10/5 = 3.
                    p1PowerupTimer += (timeInSeconds * 9);
                    p1Powerup.Scale = 1 + (p1PowerupTimer / 5);
                    p1Powerup.IsVisible = true;
                }

                p1Powerup.Alpha = (10f - p1PowerupTimer) / 9f;
            }
            else if (p1PowerupTimer > 10 && p1Powerup != null && 
                p1Effect != Entities.PowerupEffect.Bomb)
            {
                p1Powerup.IsVisible = false;
            }

            // Powerup updates
            if (p2PowerupTimer <= 10 && p2Powerup != null)
            {
                p2PowerupTimer += timeInSeconds;

                if (p2Effect == Entities.PowerupEffect.Bomb)
                {
                    p2PowerupTimer += (timeInSeconds * 9);
                    // Player 2's bomb grows as 1 + t/10, so it reaches 2 rather than 3.
                    p2Powerup.Scale = 1 + (p2PowerupTimer / 10);
                    p2Powerup.IsVisible = true;
                }
                p2Powerup.Alpha = (10f - p2PowerupTimer) / 9f;
            }
            else if (p2PowerupTimer > 10 && p2Powerup != null && 
                p2Effect != Entities.PowerupEffect.Bomb)
            {
                p2Powerup.IsVisible = false;
            }
        }

        /// <summary>
        /// Milestone copies move 150 pixels a second downward, lose 1 alpha per second and gain 1
        /// scale per second, for one second.
        /// </summary>
        private void ScoreUpdate(float timeInSeconds)
        {
            if (player1FallTimer <= 1)
            {
                player1ScoreFall.Y = player1ScoreFall.Y + (150 * timeInSeconds);
                player1ScoreFall.Alpha = player1ScoreFall.Alpha - timeInSeconds;
                player1ScoreFall.Scale = player1ScoreFall.Scale + timeInSeconds;
                player1FallTimer = player1FallTimer + timeInSeconds;
            }

            if (player2FallTimer <= 1)
            {
                player2ScoreFall.Y = player2ScoreFall.Y + (150 * timeInSeconds);
                player2ScoreFall.Alpha = player2ScoreFall.Alpha - timeInSeconds;
                player2ScoreFall.Scale = player2ScoreFall.Scale + timeInSeconds;
                player2FallTimer = player2FallTimer + timeInSeconds;
            }

            // Crossing a milestone snaps the copy back onto the live score and restarts it. If the
            // score jumps past several milestones at once, one is handled per frame.
            if (ScoreManager.Instance.GetPlayer1Score() >= scoreValue1)
            {
                player1FallTimer = 0;

                player1ScoreFall.Y = player1Score.Y;
                player1ScoreFall.Alpha = 1;
                // "D08" pads to eight digits, so milestone 10000 shows as "00010000".
                player1ScoreFall.Text = scoreValue1.ToString("D08");
                player1ScoreFall.Scale = 1;

                scoreValue1 += 10000;

                Helpers.GameServices.GetService<Audio.AudioManager>().PlaySound("1", 0.3f, false);
            }

            if (ScoreManager.Instance.GetPlayer2Score() >= scoreValue2)
            {
                player2FallTimer = 0;

                player2ScoreFall.Y = player2Score.Y;
                player2ScoreFall.Alpha = 1;
                player2ScoreFall.Text = scoreValue2.ToString("D08");
                player2ScoreFall.Scale = 1;

                scoreValue2 += 10000;

                Helpers.GameServices.GetService<Audio.AudioManager>().PlaySound("1", 0.3f, false);
            }
        }

        /// <summary>
        /// Same pattern as ScoreUpdate, with combo milestones every 5 shown as three digits
        /// ("005"). GetCombo(false) is player 1 and GetCombo(true) is player 2.
        /// </summary>
        private void ComboUpdate(float timeInSeconds)
        {
            if (player1ComboFallTimer <= 1)
            {
                player1ComboFall.Y = player1ComboFall.Y + (150 * timeInSeconds);
                player1ComboFall.Alpha = player1ComboFall.Alpha - timeInSeconds;
                player1ComboFall.Scale = player1ComboFall.Scale + timeInSeconds;
                player1ComboFallTimer = player1ComboFallTimer + timeInSeconds;
            }

            if (player2ComboFallTimer <= 1)
            {
                player2ComboFall.Y = player2ComboFall.Y + (150 * timeInSeconds);
                player2ComboFall.Alpha = player2ComboFall.Alpha - timeInSeconds;
                player2ComboFall.Scale = player2ComboFall.Scale + timeInSeconds;
                player2ComboFallTimer = player2ComboFallTimer + timeInSeconds;
            }

            if (ScoreManager.Instance.GetCombo(false) >= comboValue1)
            {
                player1ComboFallTimer = 0;

                player1ComboFall.Y = player1Combo.Y;
                player1ComboFall.Alpha = 1;
                player1ComboFall.Text = comboValue1.ToString("D03");
                player1ComboFall.Scale = 1;

                comboValue1 += 5;

                Helpers.GameServices.GetService<Audio.AudioManager>().PlaySound("2", 0.3f, false);
            }

            if (ScoreManager.Instance.GetCombo(true) >= comboValue2)
            {
                player2ComboFallTimer = 0;

                player2ComboFall.Y = player2Combo.Y;
                player2ComboFall.Alpha = 1;
                player2ComboFall.Text = comboValue2.ToString("D03");
                player2ComboFall.Scale = 1;

                comboValue2 += 5;
                Helpers.GameServices.GetService<Audio.AudioManager>().PlaySound("2", 0.3f, false);
            }
        }

        /// <summary>
        /// Powerups animate first, then the announcement, then the milestone copies and heart, and
        /// finally the score and combo text is rewritten from ScoreManager.
        /// </summary>
        public void Update(float timeInSeconds)
        {
            PowerUpUpdate(timeInSeconds);

            // Stage Introduction.
            announcementTimer += timeInSeconds;
            // The scale gain is added every frame and grows with the timer, so the text swells
            // faster as it fades. Alpha = 1 − t / 0.8, which is 0.5 at t = 0.4.
            if (announcementTimer > 0)
            {
                stageAnnouncement.Scale = stageAnnouncement.Scale + announcementTimer * 0.5f;
                stageAnnouncement.Alpha = 1 - announcementTimer / 0.8f;

                // Past 0.8 seconds the announcement is hidden and Announce accepts new text
                // without priority again.
                if (announcementTimer > 0.8f)
                {
                    announcementActive = false;
                    announcementTimer = 0;
                    stageAnnouncement.IsVisible = false;
                }
            }

            ScoreUpdate(timeInSeconds);
            ComboUpdate(timeInSeconds);


            #region Lives

            // While lives differ from the recorded count, the pulse heart gains 2 scale and loses
            // 1 alpha per second, so going from 1 to past 3 takes about one second.
            if (ScoreManager.Instance.GetLives() != previousLives)
            {
                spriteHeartScale.Scale =
                    spriteHeartScale.Scale + timeInSeconds * 2;
                spriteHeartScale.Alpha =
                    spriteHeartScale.Alpha - timeInSeconds;

                textHeartFall.IsVisible = true;
                // The sign is decided while the two counts still differ.
                if (ScoreManager.Instance.GetLives() - previousLives < 0)
                {
                    textHeartFall.Text = "-1";
                }
                else
                {
                    textHeartFall.Text = "+1";
                }
                textHeartFall.Y += 150 * timeInSeconds;

                // When the pulse ends, every piece of the animation is reset and the new lives
                // count is recorded, which stops the pulse on the next frame.
                if (spriteHeartScale.Scale > 3)
                {
                    textHeartFall.Y = textHeart.Y;
                    textHeartFall.Alpha = 1;
                    textHeartFall.IsVisible = false;

                    spriteHeartScale.Scale = 1;
                    spriteHeartScale.Alpha = 1;
                    previousLives = ScoreManager.Instance.GetLives();

                    livesChanged = true;
                }

                if (livesChanged)
                {
                    Helpers.GameServices.GetService<Audio.AudioManager>().PlaySound("3", false);

                    // The lives label is written as the count followed by "x", for example "2x".
                    textHeart.Text = ScoreManager.Instance.GetLives().ToString() + "x";
                }

                livesChanged = false;
            }
            else
            {
                // With no change pending, the "+1"/"-1" text stays hidden.
                textHeartFall.IsVisible = false;
            }

            #endregion

            #region Scores

            // A label is rewritten only once that player's score is nonzero, so it stays empty
            // until the first points are scored. The one builder is reused for all four strings in
            // turn.
            if (ScoreManager.Instance.GetPlayer2Score() != 0)
            {
                if (builder.Length > 0)
                {
                    builder.Remove(0, builder.Length);
                }

                builder.Append("P2:");
                // 1500 points give "P2:00001500", and a combo of 7 gives "C:007".
                builder.Append(ScoreManager.Instance.GetPlayer2Score().ToString("D08"));

                player2Score.Text = builder.ToString();

                if (builder.Length > 0)
                {
                    builder.Remove(0, builder.Length);
                }

                builder.Append("C:");
                builder.Append(ScoreManager.Instance.GetCombo(true).ToString("D03"));

                player2Combo.Text = builder.ToString();
            }

            if (ScoreManager.Instance.GetPlayer1Score() != 0)
            {
                if (builder.Length > 0)
                {
                    builder.Remove(0, builder.Length);
                }

                builder.Append("P1:");
                builder.Append(ScoreManager.Instance.GetPlayer1Score().ToString("D08"));

                player1Score.Text = builder.ToString();

                if (builder.Length > 0)
                {
                    builder.Remove(0, builder.Length);
                }

                builder.Append("C:");
                builder.Append(ScoreManager.Instance.GetCombo(false).ToString("D03"));

                player1Combo.Text = builder.ToString();
            }

            #endregion
        }
    }
}
