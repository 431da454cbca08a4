/*
 * Runs the title menu: lays out four options stacked vertically, moves the selection with the left
 * stick and confirms with A. Each frame, once saved data has loaded, it either pushes the one-time
 * calibration menu on a first run or starts the menu music when none is active. Confirming records
 * the next state for the base menu and then begins the menu's exit.
 */
using System;
using Menu;

namespace States.Menu
{
    class MainMenu : BaseMenu
    {

        public MainMenu() : base()
        {
        }

        /// <summary>
        /// Index into widgets in the order Initialize adds them: 0 new game, 1 highscores, 2
        /// options, 3 exit. The confirm switch depends on this order.
        /// </summary>
        private int currentIndex = 0;
        /// <summary>
        /// Time the stick has rested near center; a move needs more than 0.05 s of rest first, so
        /// holding the stick over doesn't scroll continuously.
        /// </summary>
        private float timeOutTimer = 0.0f;

        public override void Initialize()
        {
            AddWidget("newgame", new Microsoft.Xna.Framework.Vector2(640, 260));
            AddWidget("highscores", new Microsoft.Xna.Framework.Vector2(640, 360));
            AddWidget("options", new Microsoft.Xna.Framework.Vector2(640, 460));
            AddWidget("exit", new Microsoft.Xna.Framework.Vector2(640, 560));
            widgets[currentIndex].Selected = true;
            // Asks the game to prompt for a storage device whenever this menu is entered.
            RocRider.Game1.PromptDeviceSelection = true;
            base.Initialize();
        }

        public override void Uninitialize()
        {
            base.Uninitialize();
        }

        public override void Update(float timeInSeconds)
        {
            if (!gameInput.hasInput(null))
            {
                return;
            }
            // firstStartup is cleared in memory at once so calibration is pushed only once; the
            // change reaches disk with the next Save.
            if (Highscores.ScoreManager.Instance.HasLoaded && Highscores.ScoreManager.Instance.SaveGameData.firstStartup)
            {
                Highscores.ScoreManager.Instance.SaveGameData.firstStartup = false;
                Helpers.GameServices.GetService<StateManager>().pushState("CalibrateMenu");
            }
            else if(Highscores.ScoreManager.Instance.HasLoaded && !Helpers.GameServices.GetService<Audio.AudioManager>().IsSongActive ){
                Helpers.GameServices.GetService<Audio.AudioManager>().PlaySong("menu_music");
            }
            if (!isExit)
            {
                Microsoft.Xna.Framework.Vector2 stick = gameInput.GetGamePadStick(Input.GameButton.LeftStick, gameInput.GetMainControllerIndex());
                // A squared length below 0.01 means the stick is less than 0.1 from center.
                if ( stick.LengthSquared() < 0.01f)
                {
                    timeOutTimer += timeInSeconds;
                }

                // Stick Y is negative when pushed down, so down selects the next widget and wraps
                // from last to first (from 3 back to 0); up does the reverse.
                if (timeOutTimer > 0.05f && stick.Y <= -0.5f)
                {
                    widgets[currentIndex].Selected = false;
                    timeOutTimer = 0.0f;
                    currentIndex++;
                    BackgroundMenu.StartParticles();
                    gameInput.VibrateAmount = vibrateAmount;
                    if (currentIndex >= widgets.Count)
                    {
                        currentIndex = 0;
                    }

                }
                else if (timeOutTimer > 0.05f && stick.Y >= 0.5f)
                {
                    widgets[currentIndex].Selected = false;
                    timeOutTimer = 0.0f;
                    currentIndex--;
                    BackgroundMenu.StartParticles();
                    gameInput.VibrateAmount = vibrateAmount;
                    if (currentIndex < 0)
                    {
                        currentIndex = widgets.Count - 1;
                    }

                }

                widgets[currentIndex].Selected = true;
            }
            if (gameInput.isButtonPressed(Input.GameButton.A, gameInput.GetMainControllerIndex()))
            {
                Audio.AudioManager audio = Helpers.GameServices.GetService<Audio.AudioManager>();
                audio.PlaySound("MenuButtonConfirm", true);
                BackgroundMenu.StartParticles();
                gameInput.VibrateAmount = vibrateAmount;
                switch (currentIndex)
                {
                    case 0:
                        {
                            gotoState = "GameMenu";
                            break;
                        }
                    case 1:
                        {
                            gotoState = "HighscoreMenu";
                            break;
                        }
                    case 2:
                        {
                            gotoState = "OptionsMenu";
                            break;
                        }
                    case 3:
                        {
                            // Exit switches state directly through the state manager instead of
                            // through gotoState, and stops vibration.
                            Helpers.GameServices.GetService<StateManager>().gotoState("Exit");
                            gameInput.VibrateAmount = 0.0f;
                            break;
                        }

                }
                // Runs after every confirmation, the Exit option included.
                Exit();
            }
            base.Update(timeInSeconds);
        }
    }
}
