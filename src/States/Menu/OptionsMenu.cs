/*
 * Presents the options screen: six widgets for sound, music, vibration, calibration, back and
 * credits, with the three toggles read from the saved settings. Each frame Update moves the
 * highlight with the left stick and acts on A or B for the main controller. A toggles the setting
 * under the highlight and swaps its texture, pushes the calibration state, or saves and exits to
 * the main menu or credits. B exits to the main menu. Settings are read and written through the
 * shared ScoreManager instance, and audio, state changes and particles go through GameServices and
 * BackgroundMenu.
 */
#region Using Statements
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Helpers;
using Audio;
using Entities;
using Menu;
using Highscores;
using Input;

#endregion

namespace States.Menu
{
    /// <summary>
    /// Lets the player toggle sound, music and vibration, calibrate the
    /// controls, view the credits or go back to the main menu.
    /// </summary>
    class OptionsMenu : BaseMenu
    {
        #region Fields

        /// <summary>
        /// Index into widgets in the order Initialize adds them: 0 sound, 1 music, 2 vibrate, 3
        /// calibrate, 4 back, 5 credits.
        /// </summary>
        int currentIndex;
        /// <summary>
        /// Seconds the left stick has rested near centre since the last move; a move needs more
        /// than 0.05.
        /// </summary>
        float timeOutTimer;

        #endregion

        #region Initialization

        /// <summary>
        /// Constructs the options menu.
        /// </summary>
        public OptionsMenu()
            : base()
        {

        }

        /// <summary>
        /// Initializes the menu.
        /// </summary>
        public override void Initialize()
        {
            #region Fairly organized (but hands where you would not expect them)
            // Each toggle shows the action a press will take, not the current state: with sound on
            // the widget is "soundoff", and with it off the widget is "soundon".
            string soundTexture = "soundoff";
            if (!ScoreManager.Instance.SaveGameData.soundOn)
                soundTexture = "soundon";

            string musicTexture = "musicoff";
            if (!ScoreManager.Instance.SaveGameData.musicOn)
                musicTexture = "musicon";

            string vibrateTexture = "vibrateoff";
            if (!ScoreManager.Instance.SaveGameData.vibrateOn)
                vibrateTexture = "vibrateon";

            // The toggles form a column at x 640. Calibrate, back and credits share the bottom row
            // at y 560, so index 4 sits left of calibrate and index 5 sits right of it.
            AddWidget(soundTexture, new Vector2(640.0f, 260.0f));
            AddWidget(musicTexture, new Vector2(640.0f, 360.0f));
            AddWidget(vibrateTexture, new Vector2(640.0f, 460.0f));
            AddWidget("calibrate", new Vector2(640.0f, 560.0f));
            AddWidget("back_small", new Vector2(240.0f, 560.0f));
            AddWidget("credits", new Vector2(1040.0f, 560.0f));

            #endregion

            // currentIndex is never reset in this class, so the first Initialize highlights index
            // 0 (sound).
            widgets[currentIndex].Selected = true;

            base.Initialize();
        }

        /// <summary>
        /// Undoes the effects of Initialize.
        /// </summary>
        public override void Uninitialize()
        {
            base.Uninitialize();
        }

        #endregion

        #region Update and Draw

        /// <summary>
        /// Responds to user input, changing the selected entry and accepting
        /// or cancelling the menu.
        /// </summary>
        public override void Update(float timeInSeconds)
        {
            //Checks if there's inputs
            if (!gameInput.hasInput(null))
                return;

            //**********GamePad Movement************
            if (!isExit)
            {
                //**********GamePad Stick Movement************
                //MovementInput vector
                Vector2 mInput = gameInput.GetGamePadStick(GameButton.LeftStick, gameInput.GetMainControllerIndex());
                // A squared length under 0.01 means the stick is under 0.1 from centre. Because
                // the timer only grows while the stick is released, holding it over makes one move
                // and no repeat.
                if (mInput.LengthSquared() < 0.01f)
                    timeOutTimer += timeInSeconds;
                // A downward push steps from 0 through 3 only; from 3, 4 or 5 the index does not
                // change. For example, from 2 (vibrate) it goes to 3 (calibrate).
                if (timeOutTimer > 0.05f && mInput.Y <= -0.5f)
                {
                    if (currentIndex < 3)
                    {
                        widgets[currentIndex].Selected = false;
                        timeOutTimer = 0.0f;
                        currentIndex = currentIndex + 1;
                        Menu.BackgroundMenu.StartParticles();
                        gameInput.VibrateAmount = vibrateAmount;
                        if (currentIndex >= widgets.Count)
                            currentIndex = 0;
                    }

                }
                else if (timeOutTimer > 0.05f && mInput.Y >= 0.5f)
                {
                    // Upward pushes work from 0 to 3, and the index is clamped at 0. So back and
                    // credits never move up, and only calibrate leads back to vibrate.
                    if (currentIndex <= 3)
                    {
                        widgets[currentIndex].Selected = false;
                        timeOutTimer = 0.0f;
                        currentIndex = currentIndex - 1;
                        Menu.BackgroundMenu.StartParticles();
                        gameInput.VibrateAmount = vibrateAmount;
                        if (currentIndex < 0)
                            currentIndex = 0;
                    }
                }

                // On the bottom row a left push cycles 3 to 4 to 5 to 3: from calibrate to back on
                // its left, and from back it wraps round to credits.
                if (timeOutTimer > 0.05f && mInput.X <= -0.5f)
                {
                    if (currentIndex >= 3)
                    {
                        widgets[currentIndex].Selected = false;
                        timeOutTimer = 0.0f;

                        Menu.BackgroundMenu.StartParticles();
                        gameInput.VibrateAmount = vibrateAmount;
                    }
                    if (currentIndex == 3)
                        currentIndex = 4;
                    else if (currentIndex == 4)
                        currentIndex = 5;
                    else if (currentIndex == 5)
                        currentIndex = 3;
                }
                else if (timeOutTimer > 0.05f && mInput.X >= 0.5f)
                {
                    // A right push cycles the other way, 3 to 5 to 4 to 3, so it undoes one left
                    // push.
                    if (currentIndex >= 3)
                    {
                        widgets[currentIndex].Selected = false;
                        timeOutTimer = 0.0f;

                        Menu.BackgroundMenu.StartParticles();
                        gameInput.VibrateAmount = vibrateAmount;
                    }
                    if (currentIndex == 3)
                        currentIndex = 5;
                    else if (currentIndex == 4)
                        currentIndex = 3;
                    else if (currentIndex == 5)
                        currentIndex = 4;
                }

                // The old widget was deselected before the index changed, so this moves the
                // highlight. If nothing moved, it only marks the same widget again.
                widgets[currentIndex].Selected = true;
            }
            

            //e.g. When A is pressed
            if (gameInput.isButtonPressed(GameButton.A, gameInput.GetMainControllerIndex()))
            {
                GameServices.GetService<AudioManager>().PlaySound("MenuButtonConfirm", true);
                Menu.BackgroundMenu.StartParticles();
                gameInput.VibrateAmount = vibrateAmount;
                gameInput.Vibrate(0.2f, gameInput.GetMainControllerIndex());
                // The confirm sound, particles and vibration above play for every entry, before
                // the case runs.
                switch (currentIndex)
                {
                    case 0:
                        // The texture is set to the opposite action first, then the setting is
                        // flipped. For example, with sound on the widget becomes "Menu/soundon"
                        // and SetSound(false) runs.
                        if (ScoreManager.Instance.SaveGameData.soundOn)
                        {
                            widgets[0].Sprite.Texture = "Menu/soundon";
                            ScoreManager.Instance.SetSound(false);
                        }
                        else
                        {
                            widgets[0].Sprite.Texture = "Menu/soundoff";
                            ScoreManager.Instance.SetSound(true);
                        }

                        break;
                    case 1:
                        if (ScoreManager.Instance.SaveGameData.musicOn)
                        {
                            widgets[1].Sprite.Texture = "Menu/musicon";
                            ScoreManager.Instance.SetMusic(false);
                            
                        }
                        else
                        {
                            widgets[1].Sprite.Texture = "Menu/musicoff";
                            ScoreManager.Instance.SetMusic(true);
                            // Turning music back on starts "menu_music" only when the AudioManager
                            // has no current cue. This keeps a song that is still playing from
                            // being restarted.
                            if(GameServices.GetService<AudioManager>().CurrentCue == null)
                                GameServices.GetService<AudioManager>().PlaySong("menu_music");
                        }
                            

                        break;
                    case 2:
                        if (ScoreManager.Instance.SaveGameData.vibrateOn)
                        {
                            widgets[2].Sprite.Texture = "Menu/vibrateon";
                            ScoreManager.Instance.SetVibration(false);
                        }
                        else
                        {
                            widgets[2].Sprite.Texture = "Menu/vibrateoff";
                            ScoreManager.Instance.SetVibration(true);
                        }

                        break;
                    case 3:
                        // The calibration state is pushed without calling Exit, so this menu stays
                        // on the state stack beneath it.
                        GameServices.GetService<StateManager>().pushState("CalibrateMenu");

                        break;
                    case 4:
                        gotoState = "MainMenu";
                        // The settings are saved before Exit for both the back and the credits
                        // entries, and by the B branch below.
                        ScoreManager.Instance.Save();
                        Exit();
                        break;
                    case 5:
                        gotoState = "CreditsMenu";
                        ScoreManager.Instance.Save();
                        Exit();
                        break;
                }
            }
            else if (gameInput.isButtonPressed(GameButton.B, gameInput.GetMainControllerIndex()))
            {
                GameServices.GetService<AudioManager>().PlaySound("MenuButtonCancel", true);
                Menu.BackgroundMenu.StartParticles();
                gameInput.VibrateAmount = vibrateAmount;
                // Cancelling returns to the main menu from any highlighted entry. Unlike the stick
                // movement, this runs even while isExit is already set.
                gotoState = "MainMenu";
                ScoreManager.Instance.Save();
                Exit();
            }
            

            // The early return on no input means base.Update is skipped on frames without input.
            base.Update(timeInSeconds);
        }
        #endregion
    }
}
