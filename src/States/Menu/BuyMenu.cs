/*
 * Shows a purchase prompt over a paused game. The prompt has an exit button, plus a buy button
 * when the signed-in player may buy content. Initialize pauses play, builds the background sprite
 * and adds the buttons; Uninitialize reverses each step. Update moves the highlight sideways and
 * handles A and B. Once exit starts it fades the background and pops this state when every widget
 * is invisible. Buy opens the Marketplace guide for the main controller and then exits.
 */
using System;

#region Using Statements
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Audio;
using Entities;
using Highscores;
using Helpers;
using Menu;
using Input;
using Microsoft.Xna.Framework.GamerServices;
using States.Game;

#endregion
namespace States.Menu
{
    /// <summary>
    /// Tells about the buy screen for xbox live
    /// </summary>
    class BuyMenu : BaseMenu
    {
        #region Fields

        /// <summary>
        /// Background sprite, created in Initialize and deleted and cleared in Uninitialize.
        /// </summary>
        Entities.Sprite bg;
        float timeOutTimer = 0.0f;
        int currentIndex = 0;

        #endregion

        #region Initialization

        public BuyMenu() : base()
        {
        }

        /// <summary>
        /// Initializes the menu.
        /// </summary>
        public override void Initialize()
        {
            //Pauses The Game
            GameState.GamePaused = true;

            //Creates the buy screen background
            bg = new Entities.Sprite("Textures/buyscreen", new Vector2(640, 360), 1000.2f);
            bg.IsStaticScreen = true;
            // currentDepth is raised to 1001 before any widget is added, above the background's
            // depth of 1000.2.
            this.currentDepth = 1001.0f;

            //Adds The Buttons
            AddWidget("exit_small", new Vector2(840, 586));
            // Index 0 is always exit. Index 1, buy, exists only for a signed-in player with the
            // purchase privilege, and it starts highlighted; otherwise the menu holds exit alone.
            SignedInGamer Player = ScoreManager.Instance.game1.XboxPlayer;
            if (Player != null)
            {
                if (Player.Privileges.AllowPurchaseContent)
                {
                    AddWidget("buy", new Vector2(440, 586));
                    widgets[0].Selected = false;
                    widgets[1].Selected = true;
                }
            }

            handleExit = false;
            gameInput.setInputObject(this);

            //Initializes The Base
            base.Initialize();
        }

        /// <summary>
        /// Undoes the effects of Initialize.
        /// </summary>
        public override void Uninitialize()
        {
            //UnPauses The Game
            GameState.GamePaused = false;

            //Deletes The Background
            bg.Delete();
            bg = null;

            //Sets Input Object
            gameInput.setInputObject(null);

            //UnInitializes The Base
            base.Uninitialize();
        }
        #endregion
        #region Update
        /// <summary>
        /// Updates the states
        /// </summary>
        public override void Update(float timeInSeconds)
        {
            if (!isExit)
            {
              Vector2 mInput = gameInput.GetGamePadStick(GameButton.LeftStick, (int)gameInput.GetMainControllerIndex());
                // Stick moves wait until the stick has rested near centre for more than 0.05 s, as
                // in the options menu.
                if (mInput.LengthSquared() < 0.01f)
                    timeOutTimer += timeInSeconds;
                // Left adds one and right subtracts one, and both wrap over widgets.Count. With
                // two widgets either push toggles between 0 and 1. With exit alone, 0 + 1 = 1
                // wraps back to 0.
                if (timeOutTimer > 0.05f && mInput.X <= -0.5f)
                {

                    widgets[currentIndex].Selected = false;
                    timeOutTimer = 0.0f;

                    currentIndex = currentIndex + 1;
                    gameInput.VibrateAmount = vibrateAmount;
                    if (currentIndex >= widgets.Count)
                        currentIndex = 0;
                }
                else if (timeOutTimer > 0.05f && mInput.X >= 0.5f)
                {
                     widgets[currentIndex].Selected = false;
                    timeOutTimer = 0.0f;

                    currentIndex = currentIndex - 1;
                    gameInput.VibrateAmount = vibrateAmount;

                    if (currentIndex < 0)
                        currentIndex = widgets.Count - 1;

                }

                //Selects Current Index
                widgets[currentIndex].Selected = true;

            }
            if (isExit)
            {
                // The background loses one unit of alpha per second of exit time.
                bg.Alpha -= timeInSeconds;
            }

            // The state pops itself once the base has faded every widget to invisible.
            if (AllWidgetsAre(WidgetState.Invisible))
                (GameServices.GetService<StateManager>() as StateManager).popState();

            if (!isExit)
            {
                if (gameInput.isButtonPressed(GameButton.A, (int)gameInput.GetMainControllerIndex()))
                {
                    GameServices.GetService<AudioManager>().PlaySound("MenuButtonConfirm", true);
                    gameInput.VibrateAmount = vibrateAmount;

                    switch (currentIndex)
                    {
                        case 0:
                            Exit();
                            break;
                        case 1:
                            // The privilege is checked again before the guide opens, so a press on
                            // index 1 does nothing unless the player may still buy.
                            SignedInGamer Player = ScoreManager.Instance.game1.XboxPlayer;
                            if (Player != null)
                            {
                                if (Player.Privileges.AllowPurchaseContent)
                                {
                                    Guide.ShowMarketplace((PlayerIndex)gameInput.GetMainControllerIndex());
             
                                    Exit();
                                }
                            }
                            break;
                    }
                }
                if (gameInput.isButtonPressed(GameButton.B, (int)gameInput.GetMainControllerIndex()))
                {
                    GameServices.GetService<AudioManager>().PlaySound("MenuButtonCancel", true);
                    gameInput.VibrateAmount = vibrateAmount;
                    Exit();
                }
            }

            base.Update(timeInSeconds);
        }
        #endregion
    }
}
