/*
 * Shows a static calibration image and lets the main controller's shoulder buttons change the
 * shared display scale while it is open. Initialize creates the image and routes input to this
 * screen; Update adjusts the scale and closes the screen; Uninitialize stores the scale in the
 * saved game data, saves it, and releases the image and input routing.
 */
using Menu;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Entities;
using Highscores;
using Helpers;

namespace States.Menu
{
    class CalibrateMenu : BaseMenu
    {
        Sprite calibration;

        public CalibrateMenu()
            : base()
        {

        }

        public override void Initialize()
        {
            calibration = new Sprite("Textures/Menu/calibrate_screen",new Vector2(640, 360), 3000);
            calibration.IsStaticScreen = true;
            gameInput.setInputObject(this);

            base.Initialize();
        }

        public override void Uninitialize()
        {
            // The scale is read as the shoulder buttons left it, and nothing here restores an
            // earlier value, so whichever button closed the screen does not change what is saved.
            ScoreManager.Instance.SaveGameData.screenScale = Resolution.GetScale();
            ScoreManager.Instance.Save();
            calibration.Delete();
            calibration = null;
            gameInput.setInputObject(null);
            base.Uninitialize();
        }

        public override void Update(float timeInSeconds)
        {
            // The scale changes on every update while a shoulder is held, so 60 updates change it
            // by 0.12. If both are held, the right shoulder wins.
            if (gameInput.isButtonDown(Input.GameButton.RightShoulder, gameInput.GetMainControllerIndex()))
            {
                Resolution.SetScale(Resolution.GetScale() + 0.002f);
            }
            else if (gameInput.isButtonDown(Input.GameButton.LeftShoulder, gameInput.GetMainControllerIndex()))
            {
                Resolution.SetScale(Resolution.GetScale() - 0.002f);
            }

            // A is checked first, so if A and B register in the same update, only the confirm
            // sound plays and the state is popped once.
            if(gameInput.isButtonPressed(Input.GameButton.A, gameInput.GetMainControllerIndex()))
            {
                Helpers.GameServices.GetService<Audio.AudioManager>().PlaySound("MenuButtonConfirm", true);
                Helpers.GameServices.GetService<StateManager>().popState();
            }
            else if (gameInput.isButtonPressed(Input.GameButton.B, gameInput.GetMainControllerIndex()))
            {
                Helpers.GameServices.GetService<Audio.AudioManager>().PlaySound("MenuButtonCancel", true);
                Helpers.GameServices.GetService<StateManager>().popState();
            }
        }
    }
}
