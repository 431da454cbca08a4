/*
 * Runs one play session: Initialize builds the players, director, bullet manager, HUD and a tiled
 * background, Update advances them each frame, and Uninitialize tears them down and resets every
 * per-session field so the same instance can be initialized again. Stage progress is driven by
 * backgroundTimer, which blends the background between neighbouring entries of colours over 55
 * seconds per stage, with a 7-second hold after each change. When the colour list runs out or
 * every player is dead, endTimer counts up to 60 and the session ends by pushing the end-game
 * menu. Pause, purchase and end screens are pushed onto the state manager as separate states.
 */
using System;
using Input;
using RocRider.Game;
using Helpers;
using Render;
using Entities;
using Microsoft.Xna.Framework;
using Highscores.Bullets;
using System.Collections.Generic;
using Highscores;
using Highscores.Hud;
using Microsoft.Xna.Framework.GamerServices;
using Audio;

namespace States.Game
{
    class GameState : IState
    {
        /// <summary>
        /// Static so a menu can set them before Initialize reads them; secondPlayerIndex is used as
        /// player2's controller index only when TwoPlayer is true.
        /// </summary>
        public static bool TwoPlayer = false;
        public static int secondPlayerIndex = -1;

        private GameInput gameInput;
        private Director director;
        private BulletManager bulletManager;
        private Player player;
        private Player player2;
        private Sprite background;

        /// <summary>
        /// Seconds into the current stage; while negative, the background colour is held as a
        /// lead-in. Initialize sets it to 0, so the first stage starts without that hold.
        /// </summary>
        float backgroundTimer = -7f;
        /// <summary>
        /// Counts up once finalColorReached is set, and the session finishes when it reaches 60.
        /// </summary>
        float endTimer = 0f;

        List<Microsoft.Xna.Framework.Color> colours = new List<Microsoft.Xna.Framework.Color>();
        /// <summary>
        /// Indices into colours for the current blend; toColor always stays one ahead of fromColor.
        /// </summary>
        int fromColor = 0;
        int toColor = 1;
        bool finalColorReached = false;
        bool finishedGame = false;
        float screenshotTimer = 0;
        public static bool GamePaused = false;
        /// <summary>
        /// Next score threshold that awards an extra life, raised by one million each time it is
        /// crossed.
        /// </summary>
        int millions = 1000000;
        Hud hud;
        bool previousPauseState;

        int currentStage = 1;
        /// <summary>
        /// While false, the stage timer is held just past 55 s instead of starting a new stage. It
        /// is public, and in this class only Initialize sets it back to true.
        /// </summary>
        public bool ProgressStage = true;
        /// <summary>
        /// Set once the purchase prompt has been pushed, so the next trial check sends the player
        /// back to the menus instead of prompting again.
        /// </summary>
        bool buyScreenActivated;

        
        public GameState()
        {
            // Registering in the constructor lets the director, bullet manager and HUD code reach
            // this session through GameServices.
            GameServices.AddService<GameState>(this);
        }

        public bool IsFinished
        {
            get { return finishedGame; }
        }

        public void Initialize()
        {
            buyScreenActivated = false;
            hud = new Hud();
            ScoreManager.Instance.NewGame();
            gameInput = GameServices.GetService<GameInput>();

            // Eight colours give seven 55-second stages (blends 0→1 through 6→7). Uninitialize
            // clears the list so that a second Initialize does not append a second copy and push
            // the last stage further out.
            colours.Add(new Microsoft.Xna.Framework.Color(101, 9, 18));
            colours.Add(new Microsoft.Xna.Framework.Color(247, 148, 28));
            colours.Add(new Microsoft.Xna.Framework.Color(234, 222, 10));
            colours.Add(new Microsoft.Xna.Framework.Color(140, 198, 60));
            colours.Add(new Microsoft.Xna.Framework.Color(50, 196, 153));
            colours.Add(new Microsoft.Xna.Framework.Color(0, 173, 239));
            colours.Add(new Microsoft.Xna.Framework.Color(118, 88, 159));
            colours.Add(new Microsoft.Xna.Framework.Color(0, 0, 0));

            backgroundTimer = 0;
            Player.EasterEgg = false;
            player = new Player(gameInput.GetMainControllerIndex(), false, hud);
            if (TwoPlayer)
                player2 = new Player(GameState.secondPlayerIndex, true, hud);
            director = new Director(this);
            bulletManager = new BulletManager(this);
            background = new Sprite("Textures/bgtest", Vector2.Zero, 0.001f);
            background.Color = colours[fromColor];
            background.Tile = true;
            // Tiled across a huge width so the scrolling camera never runs past the background's
            // edge.
            background.SpriteWidth = 100000000;
            ProgressStage = true;
            GameServices.GetService<Render.Renderer>().Camera.SetWorldSpeed(300.0f);

            GameServices.GetService<AudioManager>().PlaySong("chip1c", true);
            GameServices.GetService<AudioManager>().FadeSong(1.0f, 2.0f);
        }

        public void Uninitialize()
        {
            // Called both before and after teardown, so the two reports bracket the deletes and
            // the forced collection below.
            GameServices.GetService<Entities.EntityManager>().WriteNumberOfEntities();

            if (hud != null)
                hud.Delete();
            hud = null;
            GamePaused = false;
            bulletManager.Delete();
            bulletManager = null;
            director.Delete();
            director = null;
            player.Delete();
            player = null;

            if (player2 != null)
                player2.Delete();
            player2 = null;

            gameInput = null;
            background.Delete();
            background = null;
            // Restores the same starting values as the field initializers so a later Initialize
            // behaves like the first one.
            backgroundTimer = -7f;
            endTimer = 0f;
            colours.Clear();
            fromColor = 0;
            toColor = 1;
            finalColorReached = false;
            finishedGame = false;
            millions = 1000000;

            currentStage = 1;
            
            System.GC.Collect();
            GameServices.GetService<Entities.EntityManager>().WriteNumberOfEntities();
        }

        public void KeyboardResult(string result)
        {
        }

        public void Update(float timeInSeconds)
        {
            // Only the main controller's Start pauses the game. GamePaused is static, and in this
            // class only Uninitialize clears it.
            if (!GamePaused && gameInput.isButtonPressed(GameButton.Start, gameInput.GetMainControllerIndex()))
            {
                GamePaused = true;
                GameServices.GetService<AudioManager>().PlaySound("PauseGame", true);
                GameServices.GetService<StateManager>().pushState("PauseMenu");
                GameServices.GetService<AudioManager>().FadeSong(0.4f, 1f);
            }

            previousPauseState = GamePaused;

            // hasInput(null) is true only while no input object is claimed, so all gameplay below
            // freezes while another state holds input.
            if (!GamePaused && gameInput.hasInput(null))
            {
                // Bullets are updated before the finishedGame check, so they keep moving after the
                // end sequence has started.
                bulletManager.Update(timeInSeconds);
                
                if (finishedGame) return;

                // toColor reaches 3 at the start of the third stage, so a trial session is
                // interrupted 30 seconds into stage 3.
                if (Guide.IsTrialMode && toColor >= 3 && backgroundTimer>=30)
                {
                    // The first pass pushes the purchase menu. If the check is met again because
                    // the game is still in trial mode, the session is removed and the background
                    // and main menus are pushed instead.
                    if (!buyScreenActivated)
                        GameServices.GetService<StateManager>().pushState("BuyMenu");
                    else
                    {
                        GameServices.GetService<StateManager>().removeState("GameState");
                        GameServices.GetService<StateManager>().pushState("BackgroundMenu");
                        GameServices.GetService<StateManager>().pushState("MainMenu");  
                    }
                    buyScreenActivated = true;
                    return;
                }


                if(hud != null)
                    hud.Update(timeInSeconds);
                director.Update(timeInSeconds);

                // The stage clock stops while the director's bonus is active, which lengthens that
                // stage by the bonus time.
                if(!director.bonusActive)
                    backgroundTimer += timeInSeconds;

                // True only when every player present is dead: both in two-player mode, or player
                // alone otherwise.
                if(player2 != null && player2.Dead == true && player.Dead == true ||
                    player2 == null && player.Dead == true)
                {
                    if (finalColorReached == false)
                    {
                        finalColorReached = true;
                        // On the first frame with every player dead, endTimer starts at 59.5. On
                        // the following frames it is forced to 60.1. With 1/60 s frames, 59.5 +
                        // 0.017 stays below 60, and the next frame's 60.1 + 0.017 ends the
                        // session, so the end comes about two frames after the last death.
                        endTimer = 59.5f;

                    }
                    else
                    {
                        endTimer = 60.1f;
                    }
                }

                // Only one life is awarded per frame. A score that jumps past two thresholds at
                // once gets its second life on the next frame.
                if (ScoreManager.Instance.totalScore >= millions)
                {
                    ScoreManager.Instance.AddLive();
                    millions += 1000000;
                }

                if (finalColorReached == false && backgroundTimer>0)
                {
                    // The fraction runs from 0 to 1 over 55 s. At 27.5 s the background is halfway
                    // between the two colours.
                    background.Color = Helper.Lerp(colours[fromColor], colours[toColor], backgroundTimer / 55f);

                    //nakon 55 sek se stage povećava za 1

                    if ((int)backgroundTimer / 55f == 1f && ProgressStage )
                    {
                        ProgressStage = false;
                        currentStage++;
                        fromColor++;
                        toColor++;
                        if (toColor >= colours.Count)
                        {
                            finalColorReached = true;
                            director.shitMode = true;
                        }
                        // Restarts the clock at -7, so the new stage's colour blend starts after a
                        // 7-second hold.
                        backgroundTimer = -7f;
                    }
                    else if ((int)backgroundTimer / 55f == 1f && ProgressStage == false)
                    {
                        // Takes back this frame's time so the timer stays inside the [55, 56)
                        // window until ProgressStage is set again.
                        backgroundTimer -= timeInSeconds;  
                    }

                    // The window is 0.1 s wide, so DeclareStage runs on every frame whose timer
                    // lands inside it: once or twice at 60 fps, and possibly never if a frame step
                    // exceeds 0.1 s.
                    if ((backgroundTimer > 3.8) && 
                        (backgroundTimer < 3.9 ))
                    {
                        hud.DeclareStage(currentStage, true);
                    }
                }
                else if (finalColorReached == true)
                {
                    endTimer += timeInSeconds;

                    if (endTimer >= 60f)
                    {
                        // The end sequence runs once, because finishedGame makes every later
                        // Update return right after the bullet update.
                        finishedGame = true;
                        director.BlowUpScreen(player, true);
                        bulletManager.DeletePowerups();
                        hud.Delete();
                        hud = null;
                        // Slows the world scroll for the end-game screen that is pushed just
                        // below.
                        GameServices.GetService<Renderer>().Camera.SetWorldSpeed(100.0f);
                        player.GameFinished = true;
                        if (player2 != null) player2.GameFinished = true;
                        GameServices.GetService<StateManager>().pushState("EndGameMenu");

                        GameServices.GetService<AudioManager>().FadeSong(0.5f, 1f);
                    }

                }


            }
        }
        public Hud GetHud()
        {
            return hud;
        }

        public Player GetPlayer()
        {
            return player;
        }

        public Player GetSecondPlayer()
        {
            return player2;
        }
    }
}
