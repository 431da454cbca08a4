/*
 * Runs the join screen before a match. The main controller joins or backs out with A and B, and
 * outside trial mode any other of the four controller slots can join or leave as the second
 * player. Joining shows that player's icon and hides their prompt; the main player's join also
 * starts fading the music and a timer. Two seconds later all four sprites fade by the frame time,
 * and once the first icon's alpha reads 0 the state manager switches to the game. The second
 * player is kept in GameState's static fields, which Initialize resets.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Entities;
using Microsoft.Xna.Framework.GamerServices;

using Helpers;
using Menu;
using States.Game;

namespace States.Menu
{
    class GameMenu : BaseMenu
    {
        private TextSprite textJoin1;
        private TextSprite textJoin2;
        private Sprite icon1;
        private Sprite icon2;
        private int numPlayers;
        private float timer;

        public GameMenu() { }

        /// <summary>
        /// Sets everything up adn initializes it
        /// </summary>
        public override void Initialize()
        {
            // Prompts at x 300 and 980 mark the two player slots; the icons at the same x replace
            // them when a player joins.
            textJoin1 = new TextSprite("Fonts/font",
                new Vector2 (300, 600),
                50f,
                "Press A to join.");

            textJoin1.IsStaticScreen = true;
            textJoin1.Scale = 1.2f;

            textJoin2 = new TextSprite("Fonts/font",
                new Vector2(980, 600),
                50f,
                "Press A to join.");

            textJoin2.IsStaticScreen = true;
            textJoin2.Scale = 1.2f;

            icon1 = new Sprite("Textures/Menu/mainicon",
                new Vector2(300, 350), 
                50f);
            icon1.IsStaticScreen = true;
            icon1.IsVisible = false;

            icon2 = new Sprite("Textures/Menu/mainicon_2",
                new Vector2(980, 350),
                50f);
            icon2.IsStaticScreen = true;
            icon2.IsVisible = false;

            numPlayers = 0;
            timer = 0;

            // Clears any second player from an earlier visit, so the game starts single-player
            // unless someone joins again.
            GameState.TwoPlayer = false;
            GameState.secondPlayerIndex = -1;

            base.Initialize();
        }

        /// <summary>
        /// Deletes everything then uninitializes
        /// </summary>
        public override void Uninitialize()
        {
            textJoin1.Delete();
            textJoin2.Delete();
            icon1.Delete();
            icon2.Delete();

            numPlayers = 0;
            timer = 0;

            base.Uninitialize();
        }

        /// <summary>
        /// Handles joining and leaving for both players
        /// </summary>
        /// <param name="timeInSeconds">Timer</param>
        public override void Update(float timeInSeconds)
        {
            /*Time spent in join mode before the screen fades to the game */
            const float singlePlayerJoinTime = 2f; 

            // This block runs on every A press, whether or not the main player has already joined.
            if (gameInput.isButtonPressed(Input.GameButton.A, gameInput.GetMainControllerIndex())) //Pressed A
            {
                // The music fade below starts only when none is running, so repeated presses do
                // not restart it.
                GameServices.GetService<Audio.AudioManager>().PlaySound("MenuButtonConfirm", true);
                icon1.IsVisible = true;
                textJoin1.IsVisible = false;

                //Changes music
                if (!GameServices.GetService<Audio.AudioManager>().IsFading)
                    GameServices.GetService<Audio.AudioManager>().FadeSong(0.0f, 4.5f);            

                numPlayers++;

                BackgroundMenu.StartParticles();
                gameInput.VibrateAmount = vibrateAmount;
            }
            if (gameInput.isButtonPressed(Input.GameButton.B, gameInput.GetMainControllerIndex())) //Pressed B
            {
                GameServices.GetService<Audio.AudioManager>().PlaySound("MenuButtonCancel", true);
                BackgroundMenu.StartParticles();
                gameInput.VibrateAmount = vibrateAmount;

                // A hidden first prompt means the main player has joined, so B cancels the join;
                // otherwise B leaves this screen.
                if (textJoin1.IsVisible == false)
                {
                    //Disables join mode, restores the state it used to be in
                    icon1.IsVisible = false;
                    textJoin1.IsVisible = true;
                    // Alphas are restored because the fade-out may already have begun; resetting
                    // timer restarts the two-second wait on the next join.
                    textJoin1.Alpha = 1;
                    textJoin2.Alpha = 1;
                    icon1.Alpha = 1;
                    icon2.Alpha = 1;

                    // Brings the music back to full volume over 0.1 s, undoing the fade started by
                    // joining.
                    GameServices.GetService<Audio.AudioManager>().FadeSong(1, 0.1f);

                    numPlayers--;
                    timer = 0;
                }
                else //User wants to return to the main menu
                {
                    // Popping this state and pushing MainMenu returns to the main menu.
                    GameServices.GetService<StateManager>().popState();
                    GameServices.GetService<StateManager>().pushState("MainMenu");
                }
            }
            
            //Second-player can join/cancel

            if (!Guide.IsTrialMode) //Check whether the game is in trial more or not
            {
                // Checks controller slots 0 to 3, skipping the main one; the latest slot to press
                // A becomes the second player.
                for (int x = 0; x < 4; x++)
                {
                    if (gameInput.GetMainControllerIndex() != x) //Look for second player
                    {
                        if (gameInput.isButtonPressed(Input.GameButton.A, x)) //Press down A
                        {
                            GameServices.GetService<Audio.AudioManager>().PlaySound("MenuButtonConfirm", true);
                            GameState.TwoPlayer = true;
                            GameState.secondPlayerIndex = x;
                            icon2.IsVisible = true;
                            textJoin2.IsVisible = false;
                            BackgroundMenu.StartParticles();
                            gameInput.VibrateAmount = vibrateAmount;
                        }
                        else if (GameState.secondPlayerIndex != -1 && gameInput.isButtonPressed(Input.GameButton.B, GameState.secondPlayerIndex)) //Press down B
                        {
                            // Only the registered second controller can cancel, and with
                            // secondPlayerIndex -1 there is none to check.
                            GameServices.GetService<Audio.AudioManager>().PlaySound("MenuButtonCancel", true);
                            GameState.TwoPlayer = false;
                            GameState.secondPlayerIndex = -1;
                            icon2.IsVisible = false;
                            textJoin2.IsVisible = true;
                            BackgroundMenu.StartParticles();
                            gameInput.VibrateAmount = vibrateAmount;
                        }
                    }
                }
            }
            //Check if the game needs to automatically fade to the next stage
            if (!textJoin1.IsVisible)
            {
                // Only the main player's join starts the timer; a second player joining alone does
                // not.
                timer += timeInSeconds;

                if (timer > singlePlayerJoinTime)
                {
                    // Alpha drops by the frame time, so from 1 the fade takes about one second
                    // after the two-second wait.
                    textJoin1.Alpha -= timeInSeconds;
                    textJoin2.Alpha -= timeInSeconds;
                    icon1.Alpha -= timeInSeconds;
                    icon2.Alpha -= timeInSeconds;
                }

                // The switch needs icon1.Alpha to read exactly 0; GC.Collect runs a full
                // collection before the game state is entered.
                if (icon1.Alpha == 0)
                {
                    GC.Collect();
                    GameServices.GetService<StateManager>().gotoState("GameState");
                }
            }
        }
    }
}
