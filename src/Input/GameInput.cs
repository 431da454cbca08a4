/*
 * Wraps an InputManager and puts game-level rules on top of it. Input ownership lets other code
 * claim input through setInputObject, and hasInput reports whether a caller may act. Rumble
 * strength is capped by the VibrateAmount setter and applied by Vibrate, which always sends to
 * controllers 0 to 3 when rumble is off. Button and stick queries report nothing for a
 * disconnected pad, and the stick query falls back to the d-pad when the stick is at rest. A table
 * maps pad buttons to keyboard keys.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;

namespace Input
{
    public class GameInput
    {
        private InputManager inputManager;
        /// <summary>
        /// The object that currently owns input, or null when input is free.
        /// </summary>
        private object inputObject;
        /// <summary>
        /// Last strength sent through Vibrate while rumble was allowed. The setter's cap decisions
        /// read this value.
        /// </summary>
        float vibrateAmount = 0f;
        public bool vibrateAllowed = false;

        public GameInput()
        {
            inputManager = new InputManager();
        }

        public void Update(float timeElapsed)
        {
            inputManager.Update(timeElapsed);
        }

        #region Inputs
        public void setInputObject(object obj)
        {
            inputObject = obj;
        }

        public bool hasInput(object obj)
        {
            // A null owner means input is free, so every caller gets true. Passing null therefore
            // asks whether nobody has claimed input.
            return (inputObject == obj || inputObject == null);
        }
        #endregion

        #region Vibrate
        public float VibrateAmount
        {
            set
            {
                // Negative values are ignored. If the current rumble is below 0.22, the new
                // strength is capped at 0.19: setting 0.5 from rest rumbles at 0.19. At 0.22 or
                // above, only a weaker value is applied, so 0.1 lowers a 0.3 rumble and 0.5 leaves
                // it unchanged.
                if (value >= 0f)
                {
                    if (vibrateAmount < 0.22f)
                    {
                        value = Math.Min(0.19f, value);
                        Vibrate(value, -1);
                    }
                    else if (value < vibrateAmount)
                    {
                        Vibrate(value, -1);
                    }
                }
            }
            get
            {
                return vibrateAmount;
            }
        }

        public void Vibrate(float amount, int controller)
        {
            // When rumble is not allowed, all four pads are stopped and vibrateAmount keeps its
            // old value.
            if (vibrateAllowed)
            {
                vibrateAmount = amount;
                // A controller of -1 means all four pads.
                if (controller == -1)
                {
                    inputManager.VibrateController(0, amount);
                    inputManager.VibrateController(1, amount);
                    inputManager.VibrateController(2, amount);
                    inputManager.VibrateController(3, amount);
                }
                else
                {
                    inputManager.VibrateController(controller, amount);
                }
            }
            else
            {
                inputManager.VibrateController(0, 0);
                inputManager.VibrateController(1, 0);
                inputManager.VibrateController(2, 0);
                inputManager.VibrateController(3, 0);
            }
        }
        #endregion

        #region Button Press and Release
        public bool isButtonPressed(GameButton button, int controller)
        {
            // A disconnected pad reports false for every button query.
            if (inputManager.IsGamePadConnected(controller))
            {
                return inputManager.IsGamePadButtonPressed(button, controller);
            }
            else if (controller == 0)
            {
                transformButton(button);
                return false;
            }
            return false;
        }

        public bool isButtonReleased(GameButton button, int controller)
        {
            if (inputManager.IsGamePadConnected(controller))
            {
                return inputManager.IsGamePadButtonReleased(button, controller);
            }
            else
            {
                transformButton(button);
                return false;
            }
        }

        public bool isButtonDown(GameButton button, int controller)
        {
            if (inputManager.IsGamePadConnected(controller))
            {
                return inputManager.IsGamePadButtonDown(button, controller);
            }
            else
            {
                transformButton(button);
                return false;
            }
        }

        public bool isButtonUp(GameButton button, int controller)
        {
            if (inputManager.IsGamePadConnected(controller))
            {
                return inputManager.IsGamePadButtonUp(button, controller);
            }
            else
            {
                transformButton(button);
                return false;
            }
        }
        #endregion

        #region GamePad sticks
        public Vector2 GetGamePadStick(GameButton stick, int controller)
        {
            Vector2 returnValue = Vector2.Zero;
            if (inputManager.IsGamePadConnected(controller))
            {
                returnValue = inputManager.GetGamePadStick(stick, controller);
                // if there is no input from the stick being asked, and the input matches the dpad (Xbox controls), then test 
                // the dpad form the same controller. Same with the triggers.
                if (returnValue.LengthSquared() < 0.01f)
                {
                    // x Axis
                    if (inputManager.GetDpadValues(controller).Left == ButtonState.Pressed)
                    {
                        returnValue.X += -1;
                        returnValue.Y += 0;
                    }
                    if (inputManager.GetDpadValues(controller).Right == ButtonState.Pressed)
                    {
                        returnValue.X += 1;
                        returnValue.Y += 0;
                    }
                    // y Axis
                    if (inputManager.GetDpadValues(controller).Up == ButtonState.Pressed)
                    {
                        returnValue.X += 0;
                        returnValue.Y += 1;
                    }
                    if (inputManager.GetDpadValues(controller).Down == ButtonState.Pressed)
                    {
                        returnValue.X += 0;
                        returnValue.Y += -1;
                    }
                }
            }
            return returnValue;
        }
        #endregion

        #region GamePad Triggers
        public float GetGamePadTrigger(GameButton trigger, int controller)
        {
            if (inputManager.IsGamePadConnected(controller))
            {
                return inputManager.GetGamePadTrigger(trigger, controller);
            }
            return 0;
        }
        #endregion

        #region Keyboard Handling

        /// <summary>
        /// Unlisted buttons map to Keys.None.
        /// </summary>
        private Keys transformButton(GameButton button)
        {
            switch (button)
            {
                case GameButton.A:
                    return Keys.Space;
                case GameButton.B:
                    return Keys.Escape;
                case GameButton.X:
                    return Keys.X;
                case GameButton.Y:
                    return Keys.Y;
                case GameButton.Back:
                    return Keys.Back;
                case GameButton.Start:
                    return Keys.Enter;
                case GameButton.LeftShoulder:
                    return Keys.Q;
                case GameButton.RightShoulder:
                    return Keys.W;
                case GameButton.LeftStick:
                    return Keys.E;
                case GameButton.RightStick:
                    return Keys.R;
            }
            return Keys.None;
        }

        #endregion

        #region Various

        public bool IsGamePadConnected()
        {
            // Asks about the main player's pad, as chosen by the InputManager.
            return inputManager.IsGamePadConnected(inputManager.GetMainPlayerIndex());
        }

        public bool IsGamePadConnected(int index)
        {
            return inputManager.IsGamePadConnected(index);
        }

        public int GetMainControllerIndex()
        {
            return inputManager.GetMainPlayerIndex();
        }

        public void RequestKeyboard(InputManager.KeyboardInput keyboardInput, string title, string description, string defaultValue)
        {
            inputManager.RequestKeyboard(keyboardInput, title, description, defaultValue);
        }

        public bool ControllerPicked()
        {
            return inputManager.ControllerPicked();
        }
        #endregion
    }
}
