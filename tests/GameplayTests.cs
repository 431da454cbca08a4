/*
 * Plays whole games through GameHarness: Play and Join take a fresh harness from the main menu
 * into a running GameState, with pad 1 joined as player 2 when asked. The static helpers reach
 * into private fields to shorten waits (timers, stage numbers, invulnerability) and to read HUD
 * text and textures, while Shoot takes bullets straight from the pool and places them at a point
 * so a hit lands on the next frame. ScoreManager.Instance and GameState's static flags are shared
 * state that the harness resets, so the tests read them right after the frames that change them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Entities;
using Helpers;
using Highscores;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using RocRider.Game;
using States.Game;
using Stubs;
using Xunit;

namespace RocRider.Tests
{
    /// <summary>Jobs 4 to 8: join, one- and two-player game, pause, trial limit; and their rules.</summary>
    public class GameplayTests
    {
        /// <summary>Joins from the main menu (pad 2 as player 2 when asked) and waits for the game.</summary>
        static GameHarness Play(bool twoPlayers = false)
        {
            GameHarness h = new GameHarness();
            if (twoPlayers)
            {
                // The two-player path sets the full version and attaches pad 1 before the main
                // menu is reached.
                GameHarness.SetFullVersion(true);
                VirtualController.Attach(1);
            }
            h.ToMainMenu();
            Join(h, twoPlayers);
            return h;
        }

        static void Join(GameHarness h, bool twoPlayers = false)
        {
            h.Press(Buttons.A);
            Assert.True(h.RunUntil(() => h.Has("GameMenu")));
            if (twoPlayers)
            {
                // Pad 1 presses A to join and B to back out, which must leave TwoPlayer false; a
                // second A joins it again and records index 1.
                h.Press(Buttons.A, 1);
                h.Press(Buttons.B, 1);
                Assert.False(GameState.TwoPlayer);
                h.Press(Buttons.A, 1);
                Assert.Equal(1, GameState.secondPlayerIndex);
            }
            // Pad 0's A starts the game; the fade into it takes time, hence the 300-frame limit.
            h.Press(Buttons.A);
            Assert.True(h.RunUntil(() => h.Has("GameState") && !h.Has("GameMenu"), 300));
        }

        /// <summary>
        /// Holds A on a pad, sweeping its stick, until that player kills an enemy; gives what each
        /// player scored in the frame of the kill.
        /// </summary>
        static int[] FireUntilAKill(GameHarness h, int pad)
        {
            ScoreManager scores = ScoreManager.Instance;
            int frame = 0;
            // last holds both scores from the previous frame and gain their difference, so when
            // the loop stops gain is what each player earned in the frame the kill showed up.
            int[] last = { scores.GetPlayer1Score(), scores.GetPlayer2Score() }, gain = new int[2];
            VirtualController.SetButton(pad, Buttons.A, true);
            Assert.True(h.RunUntil(() =>
            {
                // The stick follows sin(frame / 25), a full sweep every 2π × 25 ≈ 157 frames,
                // moving the ship up and down while it fires.
                VirtualController.SetLeftStick(pad, new Vector2(0, (float)Math.Sin(++frame / 25.0)));
                gain = new[] { scores.GetPlayer1Score() - last[0], scores.GetPlayer2Score() - last[1] };
                last = new[] { scores.GetPlayer1Score(), scores.GetPlayer2Score() };
                // A combo above zero for the firing pad's player marks the first kill; pad 1 reads
                // player 2's combo.
                return scores.GetCombo(pad == 1) > 0;
            }, 900));
            // Button and stick are released so they do not carry into later frames.
            VirtualController.SetButton(pad, Buttons.A, false);
            VirtualController.SetLeftStick(pad, Vector2.Zero);
            return gain;
        }

        /// <summary>A motionless shot at a point, as an enemy or a player fires it.</summary>
        static void Shoot(Vector2 at, BulletOwner owner, Player player = null)
        {
            // The bullet comes from the shared pool; the owner decides its texture and which side
            // it can hit.
            Bullet bullet = PooledObject<Bullet>.Acquire();
            bullet.Initialize(owner == BulletOwner.Enemy ? "bullet_enemy" : "bullet", at, owner, player);
            bullet.Direction = new Vector2(1, 0);
        }

        static string Announcement(GameState game)
        {
            // The HUD keeps its stage announcement in a private TextSprite, whose private text
            // field holds the latest message.
            return GameHarness.Field<string>(GameHarness.Field<TextSprite>(game.GetHud(), "stageAnnouncement"), "text");
        }

        static bool Invulnerable(Player player)
        {
            // These tests treat the private temporaryDie flag as the ship's invulnerable state.
            return GameHarness.Field<bool>(player, "temporaryDie");
        }

        static string TextureOf(object owner)
        {
            // Texture2D.Name is the asset path the texture was loaded under, such as
            // "Textures/playercat".
            return GameHarness.Field<Microsoft.Xna.Framework.Graphics.Texture2D>(GameHarness.Field<Sprite>(owner, "sprite"), "texture").Name;
        }

        /// <summary>Moves the ship's invulnerable window on to its end, then shoots it.</summary>
        static void HitAfterTheInvulnerableWindow(GameHarness h, Player player)
        {
            // Setting cannotDieTimer to 2.1 and running one frame ends the invulnerable window, so
            // the enemy shot that follows costs a life.
            GameHarness.SetField(player, "cannotDieTimer", 2.1f);
            h.Frames(1);
            Shoot(player.Position, BulletOwner.Enemy);
            h.Frames(1);
        }

        static void QuitThroughThePauseMenu(GameHarness h)
        {
            // Start opens the pause menu; ten frames let it settle, the stick moves left to the
            // other choice and A confirms it.
            h.Press(Buttons.Start);
            h.Frames(10);
            h.Stick(-1, 0);
            h.Press(Buttons.A);
            Assert.True(h.RunUntil(() => h.Has("MainMenu") && !h.Has("GameState"), 300));
        }

        [Fact]
        public void JoinFadesIntoTheGameAfterTwoSecondsAndBLeavesThenReturnsToTheMainMenu()
        {
            using (GameHarness h = new GameHarness())
            {
                h.ToMainMenu();
                h.Press(Buttons.A);
                Assert.True(h.RunUntil(() => h.Has("GameMenu")));
                Sprite icon = GameHarness.Field<Sprite>(h.State<States.Menu.GameMenu>(), "icon1");

                // A on the game menu shows player 1's icon; B hides it again without leaving the
                // menu.
                h.Press(Buttons.A);
                Assert.True(icon.IsVisible);
                h.Press(Buttons.B);
                Assert.False(icon.IsVisible);
                // After 150 frames (2.5 s) with nobody joined, the game menu is still open.
                h.Frames(150);
                Assert.True(h.Has("GameMenu"));
                // B with nobody joined goes back to the main menu, whose widgets must all finish
                // showing.
                h.Press(Buttons.B);
                Assert.True(h.RunUntil(() => h.Has("MainMenu") && !h.Has("GameMenu") && h.AllWidgetsShown("MainMenu")));

                h.Press(Buttons.A);
                Assert.True(h.RunUntil(() => h.Has("GameMenu")));
                h.Press(Buttons.A);
                // 110 frames is under two seconds, so the game has not started yet; it must appear
                // within the next 120 frames, with the menus gone.
                h.Frames(110);
                Assert.False(h.Has("GameState"));
                Assert.True(h.RunUntil(() => h.Has("GameState") && !h.Has("GameMenu") && !h.Has("BackgroundMenu"), 120));
                // Only pad 0 joined, so there is no second player.
                Assert.Null(h.State<GameState>().GetSecondPlayer());
            }
        }

        [Fact]
        public void OnePlayerGameScoresKillsTakesPowerupsLosesLivesAndEndsOnTheEndScreen()
        {
            using (GameHarness h = Play())
            {
                GameState game = h.State<GameState>();
                ScoreManager scores = ScoreManager.Instance;
                Player player = game.GetPlayer();
                Director director = GameServices.GetService<Director>();

                float y = player.Position.Y;
                // Ten frames of stick up must lift the ship more than 50 units; screen Y grows
                // downwards.
                h.Stick(0, 1, frames: 10);
                Assert.True(player.Position.Y < y - 50);

                // The kill frame must add at least 5 + 100 to player 1's score.
                Assert.True(FireUntilAKill(h, 0)[0] >= 5 + 100);
                // Waits until the ship is vulnerable, enemies are present, the stage has run over
                // 4 s and no announcement shows, so the bomb's own message can be read below.
                Assert.True(h.RunUntil(() => !Invulnerable(player) && director.GetEnemies().Count > 0
                    && GameHarness.Field<float>(game, "backgroundTimer") > 4f
                    && !GameHarness.Field<bool>(game.GetHud(), "announcementActive")));

                // A bomb powerup built 60 units to the right of the ship must be collected within
                // 60 frames, giving player 1 one stored use.
                new Powerup(player.Position + new Vector2(60, 0), PowerupEffect.Bomb);
                Assert.True(h.RunUntil(() => scores.GetNumUps(false) == 1, 60));
                Assert.Equal("Somebody set up us the bomb.", Announcement(game));
                Assert.True(GameHarness.Field<Sprite>(game.GetHud(), "p1Powerup").IsVisible);
                // The enemies present before X fires the bomb; none of them may survive it.
                List<Enemy> targets = director.GetEnemies().ToList();
                h.Press(Buttons.X);
                Assert.Empty(director.GetEnemies().Intersect(targets));

                int lives = scores.GetLives();
                // An enemy shot placed on the ship hits on the next frame and takes one life.
                Shoot(player.Position, BulletOwner.Enemy);
                h.Frames(1);
                Assert.Equal(lives - 1, scores.GetLives());
                TextSprite fall = GameHarness.Field<TextSprite>(game.GetHud(), "textHeartFall");
                // The HUD's falling "-1" must show within five frames.
                Assert.True(h.RunUntil(() => fall.IsVisible, 5));
                Assert.Equal("-1", GameHarness.Field<string>(fall, "text"));
                // Each further hit first waits out the invulnerable window; the loop may not need
                // more hits than the lives that were left.
                for (int hits = 1; !player.Dead; hits++)
                {
                    Assert.True(hits <= lives);
                    HitAfterTheInvulnerableWindow(h, player);
                }
                // Death opens the end screen over the GameState, which stays active and reports
                // itself finished.
                Assert.True(h.RunUntil(() => h.Has("EndGameMenu"), 10));
                Assert.True(h.Has("GameState") && game.IsFinished);
            }
        }

        [Fact]
        public void TwoPlayerGameKeepsSeparateScoresSharesLivesAndRevivesOnThePartnersCombo()
        {
            using (GameHarness h = Play(twoPlayers: true))
            {
                GameState game = h.State<GameState>();
                ScoreManager scores = ScoreManager.Instance;
                Player second = game.GetSecondPlayer();
                Assert.NotNull(second);
                // Player 1 stays in its invulnerable window, so the random waves spend no shared life.
                GameHarness.SetField(game.GetPlayer(), "temporaryDie", true);
                // The window ends once the timer reaches its end (2.1 ends it in
                // HitAfterTheInvulnerableWindow), so -1000 puts that end far beyond this test.
                GameHarness.SetField(game.GetPlayer(), "cannotDieTimer", -1000f);

                int[] gain = FireUntilAKill(h, 1);
                // In the kill frame player 1 gains exactly 5 and player 2 at least 105, so the
                // kill's points go to player 2 alone.
                Assert.Equal(5, gain[0]);
                Assert.True(gain[1] >= 5 + 100);

                // Hits on player 2 spend the shared lives until it dies; the game goes on.
                int lives = scores.GetLives();
                Shoot(second.Position, BulletOwner.Enemy);
                h.Frames(1);
                Assert.Equal(lives - 1, scores.GetLives());
                while (!second.Dead)
                    HitAfterTheInvulnerableWindow(h, second);
                // Player 2's death drains the shared lives to zero, yet ten frames later player 1
                // still plays and the game is not finished.
                Assert.Equal(0, scores.GetLives());
                h.Frames(10);
                Assert.False(game.IsFinished || game.GetPlayer().Dead);

                // Waits until the stage has run over 4 s before the revive.
                Assert.True(h.RunUntil(() => GameHarness.Field<float>(game, "backgroundTimer") > 4f));
                // Brings player 1's combo to the dead ship's deadCombo + 15; for example,
                // deadCombo 3 and combo 2 add 16 to reach 18, and two frames later player 2 is
                // back.
                scores.AddCombo(GameHarness.Field<int>(second, "deadCombo") + 15 - scores.GetCombo(false), false);
                h.Frames(2);
                Assert.False(second.Dead);
                Assert.Equal("Wake up!", Announcement(game));

                // The revived ship goes the way its stick points.
                float y = second.Position.Y;
                h.Stick(0, 1, pad: 1, frames: 90);
                Assert.True(second.Position.Y < y - 50);
            }
        }

        [Fact]
        public void StartPausesEverythingAndContinueBOrMenuLeaveThePause()
        {
            using (GameHarness h = Play())
            {
                Render.Camera2D camera = GameServices.GetService<Render.Renderer>().Camera;
                // One Start press opens the pause menu and sets the static GamePaused flag.
                h.Press(Buttons.Start);
                Assert.True(h.Has("PauseMenu") && GameState.GamePaused);
                float x = camera.Position.X;
                int score = ScoreManager.Instance.GetScore();
                // Sixty paused frames move neither camera nor score.
                h.Frames(60);
                Assert.Equal(x, camera.Position.X);
                Assert.Equal(score, ScoreManager.Instance.GetScore());

                // B leaves the pause; once the menu has closed and five more frames run, camera
                // and score advance again.
                h.Press(Buttons.B);
                Assert.True(h.RunUntil(() => !h.Has("PauseMenu"), 120));
                h.Frames(5);
                Assert.False(GameState.GamePaused);
                Assert.True(camera.Position.X > x && ScoreManager.Instance.GetScore() > score);

                // A on the pause menu's first choice also resumes, leaving GameState in place.
                h.Press(Buttons.Start);
                h.Frames(10);
                h.Press(Buttons.A);
                Assert.True(h.RunUntil(() => !h.Has("PauseMenu"), 120));
                Assert.True(h.Has("GameState"));

                // Quitting lands on the main menu with BackgroundMenu behind it.
                QuitThroughThePauseMenu(h);
                Assert.True(h.Has("BackgroundMenu"));
            }
        }

        [Fact]
        public void FullVersionPauseTogglesNyanAndTakesTheKonamiCode()
        {
            using (GameHarness h = Play())
            {
                // With the full version set during play, A on the pause menu toggles
                // Player.EasterEgg on and then off.
                GameHarness.SetFullVersion(true);
                h.Press(Buttons.Start);
                h.Frames(10);
                h.Press(Buttons.A);
                Assert.True(Player.EasterEgg);
                h.Press(Buttons.A);
                Assert.False(Player.EasterEgg);

                // Up, up, down, down, left, right, left, right on the stick (Y up), then B and A,
                // turn the egg on while the pause menu stays open.
                foreach (Vector2 push in new[] { Vector2.UnitY, Vector2.UnitY, -Vector2.UnitY, -Vector2.UnitY,
                    -Vector2.UnitX, Vector2.UnitX, -Vector2.UnitX, Vector2.UnitX })
                {
                    h.Stick(push.X, push.Y);
                }
                h.Press(Buttons.B);
                h.Frames(3);
                h.Press(Buttons.A);
                h.Frames(2);
                Assert.True(Player.EasterEgg);
                Assert.True(h.Has("PauseMenu"));

                // After resuming, the player's sprite has switched to the cat texture.
                h.Frames(90);
                h.Press(Buttons.B);
                Assert.True(h.RunUntil(() => !h.Has("PauseMenu"), 120));
                h.Frames(2);
                Assert.Equal("Textures/playercat", TextureOf(h.State<GameState>().GetPlayer()));
            }
        }

        [Fact]
        public void TrialShowsThePurchaseScreenThirtySecondsIntoStageThreeThenReturnsToTheMenus()
        {
            using (GameHarness h = Play())
            {
                GameState game = h.State<GameState>();
                // Forces stage three at 29.5 s; the purchase screen must not appear in the first
                // 20 frames (to about 29.83 s) but within the next 20 (by about 30.17 s).
                GameHarness.SetField(game, "fromColor", 2);
                GameHarness.SetField(game, "toColor", 3);
                GameHarness.SetField(game, "currentStage", 3);
                GameHarness.SetField(game, "backgroundTimer", 29.5f);
                h.Frames(20);
                Assert.False(h.Has("BuyMenu"));
                Assert.True(h.RunUntil(() => h.Has("BuyMenu"), 20));
                h.Frames(2);
                // The purchase screen pauses the game and holds a single widget.
                Assert.True(GameState.GamePaused);
                Assert.Single(GameHarness.Field<List<Menu.Widget>>(h.State<States.Menu.BuyMenu>(), "widgets"));

                // A on it ends the game and returns to the main menu with BackgroundMenu.
                h.Press(Buttons.A);
                Assert.True(h.RunUntil(() => h.Has("MainMenu") && h.Has("BackgroundMenu") && !h.Has("GameState") && !h.Has("BuyMenu"), 200));
            }
        }

        [Fact]
        public void LivesCapAtFiveAndEveryGameStartsItsMillionAndScoreMilestonesAfresh()
        {
            using (GameHarness h = Play())
            {
                ScoreManager scores = ScoreManager.Instance;
                // A million points grants a life, lifting the starting three to four.
                scores.AddScore(1000000, false);
                h.Frames(1);
                Assert.Equal(4, scores.GetLives());
                // The first AddLive reaches the cap of five; the next one gives each player 10
                // combo instead of a life.
                scores.AddLive();
                int combo1 = scores.GetCombo(false), combo2 = scores.GetCombo(true);
                scores.AddLive();
                Assert.Equal(5, scores.GetLives());
                Assert.Equal(combo1 + 10, scores.GetCombo(false));
                Assert.Equal(combo2 + 10, scores.GetCombo(true));
                scores.DecreaseLive();
                Assert.Equal(4, scores.GetLives());

                // A new game after quitting starts again at three lives.
                QuitThroughThePauseMenu(h);
                Assert.True(h.RunUntil(() => h.AllWidgetsShown("MainMenu"), 200));
                Join(h);
                GameState game = h.State<GameState>();
                Assert.Equal(3, scores.GetLives());
                Assert.True(h.RunUntil(() => !GameHarness.Field<bool>(game.GetHud(), "announcementActive"), 300));
                // 150000 crosses the 100000 milestone; 900000 more reaches 1050000, past a million
                // in this game, and earns a life again.
                scores.AddScore(150000, false);
                Assert.Equal("Over 100000!", Announcement(game));
                scores.AddScore(900000, false);
                h.Frames(1);
                Assert.Equal(4, scores.GetLives());
            }
        }

        [Fact]
        public void DirectorSendsTheBossAtSixtySecondsThenTheBonusLevelOnlyIfNoEnemyGotAway()
        {
            using (GameHarness h = Play())
            {
                GameState game = h.State<GameState>();
                Director director = GameServices.GetService<Director>();
                Player player = game.GetPlayer();
                // The director's timer sits just under 60 s with no escapes; three frames (0.05 s)
                // carry it to 60.03 s, sending the first boss and its warning while the stage does
                // not progress.
                GameHarness.SetField(director, "globalTimer", 59.98f);
                GameHarness.SetField(director, "enemiesGotAway", 0);
                h.Frames(3);
                Assert.Equal("Textures/boss01", TextureOf(director.GetEnemies().OfType<Boss>().Last()));
                Assert.Equal("GREAT DANGER!", Announcement(game));
                Assert.False(game.ProgressStage);

                // Blowing up the screen clears the boss; with no escapes the bonus level starts
                // with 32 ships.
                director.BlowUpScreen(player, true);
                h.Frames(2);
                Assert.True(director.bonusActive);
                Assert.Equal(32, director.GetEnemies().OfType<Ship>().Count());
                // The stage timer stands still while the bonus runs.
                float stageTime = GameHarness.Field<float>(game, "backgroundTimer");
                h.Frames(30);
                Assert.Equal(stageTime, GameHarness.Field<float>(game, "backgroundTimer"));
                int lives = ScoreManager.Instance.GetLives();
                // Clearing the bonus ends it, lets the stage progress and adds one life.
                director.BlowUpScreen(player, true);
                h.Frames(2);
                Assert.False(director.bonusActive);
                Assert.True(game.ProgressStage);
                Assert.Equal(lives + 1, ScoreManager.Instance.GetLives());

                // The next boss, with an enemy escaped, only holds the stage until the screen is clear.
                GameHarness.SetField(director, "globalTimer", 119.98f);
                // 119.98 s plus three frames passes 120 s for the second boss; with one escape,
                // clearing it starts no bonus and adds no life.
                GameHarness.SetField(director, "enemiesGotAway", 1);
                h.Frames(3);
                Assert.Equal("Textures/boss02", TextureOf(director.GetEnemies().OfType<Boss>().Last()));
                director.BlowUpScreen(player, true);
                h.Frames(2);
                Assert.False(director.bonusActive);
                Assert.True(game.ProgressStage);
                Assert.Equal(lives + 1, ScoreManager.Instance.GetLives());
            }
        }

        [Fact]
        public void ShotsHitOnlyTheOtherSideAndTheLastHitterGetsTheKill()
        {
            using (GameHarness h = Play(twoPlayers: true))
            {
                GameState game = h.State<GameState>();
                ScoreManager scores = ScoreManager.Instance;
                Player first = game.GetPlayer(), second = game.GetSecondPlayer();
                Render.Camera2D camera = GameServices.GetService<Render.Renderer>().Camera;
                // An enemy ship built for player 1, placed at the camera position + (300, -200)
                // with two health.
                Ship ship = new Ship(first);
                ship.Position = camera.Position + new Vector2(300, -200);
                ship.Health = 2;
                // lead is player 1's score minus player 2's, so each shot's credit shows in its
                // change.
                Func<int> lead = () => scores.GetPlayer1Score() - scores.GetPlayer2Score();

                // An enemy bullet leaves an enemy ship untouched.
                Shoot(ship.Position, BulletOwner.Enemy);
                h.Frames(1);
                Assert.Equal(2, ship.Health);

                int before = lead();
                // Player 1's hit costs the ship one health and gives player 1 10 points.
                Shoot(ship.Position, BulletOwner.Player, first);
                h.Frames(1);
                Assert.Equal(1, ship.Health);
                Assert.Equal(before + 10, lead());

                // Player 2's hit kills it: lead drops by 10 + 100 and only player 2's combo rises,
                // to 1.
                Shoot(ship.Position, BulletOwner.Player2, second);
                h.Frames(2);
                Assert.DoesNotContain(ship, GameServices.GetService<Director>().GetEnemies());
                Assert.Equal(before + 10 - 10 - 100, lead());
                Assert.Equal(1, scores.GetCombo(true));
                Assert.Equal(0, scores.GetCombo(false));

                int lives = scores.GetLives();
                // Each player shoots the other; neither loses a life nor becomes invulnerable.
                Shoot(first.Position, BulletOwner.Player2, second);
                Shoot(second.Position, BulletOwner.Player, first);
                h.Frames(1);
                Assert.Equal(lives, scores.GetLives());
                Assert.False(Invulnerable(first) || Invulnerable(second));
            }
        }

        [Fact]
        public void FullVersionFinishingTheLastStageWithDoubleBulletsKeepsTheEndScreen()
        {
            using (GameHarness h = Play())
            {
                GameState game = h.State<GameState>();
                Player player = game.GetPlayer();
                // With double bullets set and the full version on, stage colours 6 to 7 at 54.99 s
                // make two frames pass 55 s, which must turn the director's shitMode on.
                player.SetEffect(PowerupEffect.ExtraBullets);
                GameHarness.SetFullVersion(true);
                GameHarness.SetField(game, "fromColor", 6);
                GameHarness.SetField(game, "toColor", 7);
                GameHarness.SetField(game, "backgroundTimer", 54.99f);
                h.Frames(2);
                Assert.True(GameServices.GetService<Director>().shitMode);
                // An endTimer of 59.9 must bring up the end screen within 20 frames.
                GameHarness.SetField(game, "endTimer", 59.9f);
                Assert.True(h.RunUntil(() => h.Has("EndGameMenu"), 20));

                // effectTimer 9.95 plus ten frames (about 0.17 s) passes 10 s and ends the effect,
                // yet the end screen must remain.
                GameHarness.SetField(player, "effectTimer", 9.95f);
                h.Frames(10);
                Assert.Equal(PowerupEffect.None, GameHarness.Field<PowerupEffect>(player, "currentEffect"));
                Assert.True(h.Has("EndGameMenu"));
            }
        }
    }
}
