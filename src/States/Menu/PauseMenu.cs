/*
 * A pause overlay with a background, an optional nyancat sprite and two or three widgets, picked
 * with the stick's left and right and confirmed with A or cancelled with B. Outside trial mode it
 * also records a ten-input stick-and-button sequence: while konamiTimeOut is running, inputs go
 * into a queue instead of moving the selection or confirming. Once every widget is invisible after
 * Exit, the game is unpaused and either this state is popped to resume or the stack is rebuilt to
 * the main menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Helpers;
using Entities;

namespace States.Menu
{
    class PauseMenu : global::Menu.BaseMenu
    {
        /// <summary>
        /// Holds sequence inputs in order; compared only when it has exactly ten entries.
        /// </summary>
        Queue<Input.GameButton> konamiQueue = new Queue<Input.GameButton>(10);
        Sprite nyancat;
        Sprite bg;
        /// <summary>
        /// Grows only while the stick rests near centre and is reset on each accepted input, so the
        /// stick must rest for over 0.05 s between moves.
        /// </summary>
        float timeOutTimer = 0;

        /// <summary>
        /// Index into widgets; its meaning depends on trial mode, since the nyan widget is added
        /// first only in full mode.
        /// </summary>
        int currentIndex = 0;

        /// <summary>
        /// Positive while a sequence is being entered; each queued input sets it to 1.5 s and it
        /// runs down by frame time.
        /// </summary>
        float konamiTimeOut = 0.0f;

        public PauseMenu()
            : base()
        {
        }

        public override void Initialize()
        {
            currentDepth = 1001.0f;

            gameInput.setInputObject(this);

            bg = new Sprite("Textures/Menu/pausescreen", new Vector2(640, 360), 1000.2f);
            bg.IsStaticScreen = true;

            nyancat = new Sprite("Textures/Menu/nyancat", new Vector2(640, 336), 1000.3f);
            nyancat.IsStaticScreen = true;
            // Starts visible if Player.EasterEgg is already set.
            nyancat.IsVisible = Player.EasterEgg;

            // Widget order sets what currentIndex means: full mode has nyan 0, continue 1, menu 2;
            // trial mode has continue 0, menu 1.
            if (!Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode)
                AddWidget("nyan", new Vector2(640, 444));

            AddWidget("continue", new Vector2(440, 528));
            AddWidget("menu", new Vector2(840, 528));

            handleExit = false;

            base.Initialize();
        }

        public override void Uninitialize()
        {
            // Clears the input object set in Initialize.
            gameInput.setInputObject(null);

            bg.Delete();
            bg = null;

            nyancat.Delete();
            nyancat = null;

            konamiQueue.Clear();
            konamiTimeOut = 0;

            base.Uninitialize();
        }

        public override void Update(float timeInSeconds)
        {
            if (!isExit)
            {
                konamiTimeOut -= timeInSeconds;

                Vector2 stickInput = gameInput.GetGamePadStick(Input.GameButton.LeftStick, gameInput.GetMainControllerIndex());

                // A squared length under 0.01 means a stick length under 0.1.
                if (stickInput.LengthSquared() < 0.01f)
                    timeOutTimer += timeInSeconds;

                // No sequence in progress: first check any finished sequence, then handle menu
                // navigation.
                if (konamiTimeOut <= 0.0f)
                {
                    // A full queue is compared with Up Up Down Down Left Right Left Right B A, and
                    // a match shows the sprite and sets Player.EasterEgg; a queue of 1-9 entries
                    // left when the timeout runs out is thrown away.
                    if (konamiQueue.Count == 10)
                    {
                        if ((konamiQueue.ElementAt(0) == Input.GameButton.Up) &&
                            (konamiQueue.ElementAt(1) == Input.GameButton.Up) &&
                            (konamiQueue.ElementAt(2) == Input.GameButton.Down) &&
                            (konamiQueue.ElementAt(3) == Input.GameButton.Down) &&
                            (konamiQueue.ElementAt(4) == Input.GameButton.Left) &&
                            (konamiQueue.ElementAt(5) == Input.GameButton.Right) &&
                            (konamiQueue.ElementAt(6) == Input.GameButton.Left) &&
                            (konamiQueue.ElementAt(7) == Input.GameButton.Right) &&
                            (konamiQueue.ElementAt(8) == Input.GameButton.B) &&
                            (konamiQueue.ElementAt(9) == Input.GameButton.A))
                        {
                            nyancat.IsVisible = true;
                            Player.EasterEgg = true;
                            konamiQueue.Clear();
                        }
                    }
                    else if (konamiQueue.Count >= 1)
                    {
                        konamiQueue.Clear();
                    }

                    if (!Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode)
                    {
                        // Only a full upward push starts a sequence, and only outside trial mode;
                        // resetting the rest timer keeps the same push from being read again.
                        if (stickInput.Y >= 1.0f)
                        {
                            konamiTimeOut = 1.5f;
                            konamiQueue.Enqueue(Input.GameButton.Up);
                            timeOutTimer = 0.0f;
                        }
                    }

                    // Stick left moves the index forward and right moves it back, both wrapping,
                    // e.g. with three widgets index 2 plus one becomes 0.
                    if (timeOutTimer > 0.05f && stickInput.X <= -0.5f)
                    {
                        widgets[currentIndex].Selected = false;
                        timeOutTimer = 0.0f;

                        currentIndex += 1;

                        gameInput.VibrateAmount = vibrateAmount;

                        if (currentIndex >= widgets.Count)
                            currentIndex = 0;
                    }
                    else if (timeOutTimer > 0.05f && stickInput.X >= 0.5f)
                    {
                        widgets[currentIndex].Selected = false;
                        timeOutTimer = 0.0f;

                        currentIndex -= 1;

                        gameInput.VibrateAmount = vibrateAmount;

                        if (currentIndex < 0)
                            currentIndex = widgets.Count - 1;
                    }
                    // Reselected every frame so the highlighted widget always matches
                    // currentIndex.
                    widgets[currentIndex].Selected = true;
                }
                else
                {
                    // Sequence entry: each direction needs a full stick push, and the stick must
                    // rest near centre for over 0.05 s between entries.
                    if (timeOutTimer >= 0.05f)
                    {
                        if (stickInput.Y >= 1.0f)
                        {
                            konamiTimeOut = 1.5f;
                            konamiQueue.Enqueue(Input.GameButton.Up);
                            timeOutTimer = 0.0f;
                        }
                        if (stickInput.Y <= -1.0f)
                        {
                            konamiTimeOut = 1.5f;
                            konamiQueue.Enqueue(Input.GameButton.Down);
                            timeOutTimer = 0.0f;
                        }
                        if (stickInput.X >= 1.0f)
                        {
                            konamiTimeOut = 1.5f;
                            konamiQueue.Enqueue(Input.GameButton.Right);
                            timeOutTimer = 0.0f;
                        }
                        if (stickInput.X <= -1.0f)
                        {
                            konamiTimeOut = 1.5f;
                            konamiQueue.Enqueue(Input.GameButton.Left);
                            timeOutTimer = 0.0f;
                        }

                        if (gameInput.isButtonPressed(Input.GameButton.A, gameInput.GetMainControllerIndex()))
                        {
                            konamiTimeOut = 1.5f;
                            konamiQueue.Enqueue(Input.GameButton.A);
                            timeOutTimer = 0.0f;
                        }
                        if (gameInput.isButtonPressed(Input.GameButton.B, gameInput.GetMainControllerIndex()))
                        {
                            konamiTimeOut = 1.5f;
                            konamiQueue.Enqueue(Input.GameButton.B);
                            timeOutTimer = 0.0f;
                        }
                        // With ten inputs queued the timeout drops to 0.01 s, so the comparison
                        // runs almost at once.
                        if (konamiQueue.Count == 10)
                            konamiTimeOut = 0.01f;
                    }
                }
            }

            if (isExit)
            {
                // While exiting, both sprites lose one alpha unit per second, e.g. from 1 to 0 in
                // one second.
                bg.Alpha -= timeInSeconds;
                nyancat.Alpha -= timeInSeconds;
            }

            // The exit is complete once every widget reports Invisible; only then is the game
            // unpaused.
            if (AllWidgetsAre(global::Menu.WidgetState.Invisible))
            {
                States.Game.GameState.GamePaused = false;
                // A non-empty gotoState means quitting: the stack is rebuilt as BackgroundMenu
                // then MainMenu and menu_music is played and faded; an empty one resumes play by
                // popping only this state.
                if (gotoState.Length > 0)
                {
                    GameServices.GetService<StateManager>().popAllStates();
                    GameServices.GetService<StateManager>().pushState("BackgroundMenu");
                    GameServices.GetService<StateManager>().pushState("MainMenu");
                    GameServices.GetService<Audio.AudioManager>().PlaySong("menu_music");
                    GameServices.GetService<Audio.AudioManager>().FadeSong(1.0f, 0.5f);
                }
                else
                {
                    GameServices.GetService<StateManager>().popState();
                }
            }

            // Confirm and cancel are ignored while a sequence is being entered, so A and B go into
            // the queue instead.
            if ((konamiTimeOut <= 0.0f) && !isExit)
            {
                if (gameInput.isButtonPressed(Input.GameButton.A, gameInput.GetMainControllerIndex()))
                {
                    GameServices.GetService<Audio.AudioManager>().PlaySound("MenuButtonConfirm", true);

                    gameInput.VibrateAmount = vibrateAmount;
                    // Trial mode has no nyan widget, so each index is one lower than in full mode.
                    if (Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode)
                    {
                        switch (currentIndex)
                        {
                            case 0:
                                gotoState = "";
                                GameServices.GetService<Audio.AudioManager>().FadeSong(1.0f, 1.2f);
                                break;
                            case 1:
                                gotoState = "MainMenu";
                                break;
                        }
                        Exit();
                    }
                    else
                    {
                        switch (currentIndex)
                        {
                            case 0:
                                // The nyan widget toggles the sprite and flag and returns before
                                // Exit and base.Update, so the menu stays open.
                                nyancat.IsVisible = !nyancat.IsVisible;
                                Player.EasterEgg = !Player.EasterEgg;
                                return;
                            case 1:
                                gotoState = "";
                                GameServices.GetService<Audio.AudioManager>().FadeSong(1.0f, 1.2f);
                                break;
                            case 2:
                                gotoState = "MainMenu";
                                break;
                        }
                        Exit();
                    }
                }
                if (gameInput.isButtonPressed(Input.GameButton.B, gameInput.GetMainControllerIndex()))
                {
                    GameServices.GetService<Audio.AudioManager>().PlaySound("MenuButtonCancel", true);
                    gameInput.VibrateAmount = vibrateAmount;
                    // B always resumes the game, whatever is selected.
                    gotoState = "";
                    Exit();
                }
            }

            base.Update(timeInSeconds);
        }
    }
}
