/*
 * Polls four gamepads, keeping a current and a previous state per pad so button queries can tell
 * held buttons from ones just pressed or released. Until some pad presses A, Update only scans the
 * pads for that press to pick the main controller; after that it shifts and refreshes all states
 * each frame. It also drives the platform on-screen keyboard: RequestKeyboard stores the prompt,
 * Update opens it once the Guide is free, and a later Update hands the typed string to the
 * callback.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using System.Collections.Generic;

namespace Input
{
    public class InputManager
    {
        /// <summary>
        /// Set by RequestKeyboard and cleared only when the keyboard actually opens, so a request
        /// waits while the Guide is showing.
        /// </summary>
        private bool requestKeyboard = false;

        private string titleKeyboard = "";
        private string descriptionKeyboard = "";
        private string defaultValueKeyboard = "";
        private KeyboardInput callback;
        private IAsyncResult keyboardResult;

        private bool hasSetPlayerIndex = false;
        private PlayerIndex mainController;

        private bool stressTest;
        private bool stressReturnValue;

        /// <summary>
        /// Indexed by PlayerIndex value 0-3; the constructor fills all four slots so indexing by a
        /// valid player index never runs past the list.
        /// </summary>
        private List<GamePadState> currentPadState = new List<GamePadState>(4);
        private List<GamePadState> previousPadState = new List<GamePadState>(4);

        public InputManager()
        {
            for (int i = 0; i < 4; ++i)
            {
                currentPadState.Add(GamePad.GetState((PlayerIndex)i));
                previousPadState.Add(GamePad.GetState((PlayerIndex)i));
            }
        }

        public void Update(Single elapsedTime)
        {
            // Opening is deferred while the Guide is visible; the request stays pending and is
            // retried on the next Update.
            if (requestKeyboard && !Guide.IsVisible)
            {
                requestKeyboard = false;
                keyboardResult = Guide.BeginShowKeyboardInput((PlayerIndex)GetMainPlayerIndex(), titleKeyboard, descriptionKeyboard, defaultValueKeyboard, null, null);
            }

            // The result is polled rather than taken from an async callback, so the callback runs
            // inside Update, and both fields are reset so it fires once per request.
            if ((keyboardResult != null) && keyboardResult.IsCompleted)
            {
                callback(Guide.EndShowKeyboardInput(keyboardResult));
                keyboardResult = null;
                callback = null;
            }

            // Pads are checked in order One to Four and the first with A pressed becomes the main
            // controller; Update returns at once, so state shifting starts on the next frame.
            if (!hasSetPlayerIndex)
            {
                currentPadState[0] = GamePad.GetState(PlayerIndex.One);
                if (currentPadState[0].Buttons.A == ButtonState.Pressed)
                {
                    mainController = PlayerIndex.One;
                    hasSetPlayerIndex = true;
                    return;
                }
                // During selection only current slots are written, so previous slots keep their
                // constructor values until selection ends.
                currentPadState[1] = GamePad.GetState(PlayerIndex.Two);
                if (currentPadState[1].Buttons.A == ButtonState.Pressed)
                {
                    mainController = PlayerIndex.Two;
                    hasSetPlayerIndex = true;
                    return;
                }
                currentPadState[2] = GamePad.GetState(PlayerIndex.Three);
                if (currentPadState[2].Buttons.A == ButtonState.Pressed)
                {
                    mainController = PlayerIndex.Three;
                    hasSetPlayerIndex = true;
                    return;
                }
                currentPadState[3] = GamePad.GetState(PlayerIndex.Four);
                if (currentPadState[3].Buttons.A == ButtonState.Pressed)
                {
                    mainController = PlayerIndex.Four;
                    hasSetPlayerIndex = true;
                    return;
                }
            }
            else
            {
                // Read GamePad button states
                for (int i = 0; i < 4; ++i)
                    previousPadState[i] = currentPadState[i];

                // Copying current into previous before refreshing makes previous exactly one frame
                // old, which the Pressed and Released edge checks rely on.
                for (int i = 0; i < 4; ++i)
                    currentPadState[i] = GamePad.GetState((PlayerIndex)i);
            }
        }

        private bool IsGameButtonState(GameButton button, ButtonState buttonState, GamePadState padState)
        {
            // Maps a GameButton to the matching pad button; values with no case here, such as
            // directions, give false.
            switch (button)
            {
                case GameButton.A:
                    return padState.Buttons.A == buttonState;

                case GameButton.B:
                    return padState.Buttons.B == buttonState;

                case GameButton.X:
                    return padState.Buttons.X == buttonState;

                case GameButton.Y:
                    return padState.Buttons.Y == buttonState;

                case GameButton.Back:
                    return padState.Buttons.Back == buttonState;

                case GameButton.Start:
                    return padState.Buttons.Start == buttonState;

                case GameButton.LeftShoulder:
                    return padState.Buttons.LeftShoulder == buttonState;

                case GameButton.RightShoulder:
                    return padState.Buttons.RightShoulder == buttonState;

                case GameButton.LeftStick:
                    return padState.Buttons.LeftStick == buttonState;

                case GameButton.RightStick:
                    return padState.Buttons.RightStick == buttonState;
            }
            return false;
        }

        public void VibrateController(int index, float amount)
        {
            // Only the main controller or GameState.secondPlayerIndex vibrate; other indices are
            // ignored, and the amount goes to both motors.
            if (index == (int)mainController || index == (int)States.Game.GameState.secondPlayerIndex)
                GamePad.SetVibration((PlayerIndex)index, amount, amount);
        }

        public bool IsGamePadButtonDown(GameButton button, int index)
        {
            if (stressTest && (button == GameButton.A))
            {
                stressReturnValue = !stressReturnValue;
                return stressReturnValue;
            }
            // index must be 0-3, since it indexes the four-slot state lists.
            return IsGameButtonState(button, ButtonState.Pressed, currentPadState[index]);
        }

        public bool IsGamePadButtonUp(GameButton button, int index)
        {
            if (stressTest && (button == GameButton.A))
            {
                stressReturnValue = !stressReturnValue;
                return stressReturnValue;
            }
            return IsGameButtonState(button, ButtonState.Released, (currentPadState[index]));
        }

        public bool IsGamePadButtonPressed(GameButton button, int index)
        {
            if (stressTest && (button == GameButton.A))
            {
                stressReturnValue = !stressReturnValue;
                return stressReturnValue;
            }
            // True only on the frame the button goes down, e.g. previous Released and current
            // Pressed.
            return (IsGamePadButtonDown(button, index) && IsGameButtonState(button, ButtonState.Released, previousPadState[index]));
        }

        public bool IsGamePadButtonReleased(GameButton button, int index)
        {
            if (stressTest && (button == GameButton.A))
            {
                stressReturnValue = !stressReturnValue;
                return stressReturnValue;
            }
            // The reverse edge: pressed last frame, released now.
            return (IsGamePadButtonUp(button, index) && IsGameButtonState(button, ButtonState.Pressed, previousPadState[index]));
        }

        public GamePadDPad GetDpadValues(int index)
        {
            return currentPadState[index].DPad;
        }

        public bool IsGamePadConnected(int index)
        {
            return currentPadState[index].IsConnected;
        }

        public Vector2 GetGamePadStick(GameButton stick, int index)
        {
            switch (stick)
            {
                case GameButton.LeftStick:
                    return currentPadState[index].ThumbSticks.Left;

                case GameButton.RightStick:
                    return currentPadState[index].ThumbSticks.Right;
            }
            return Vector2.Zero;
        }

        /// <summary>
        /// LeftStick and RightStick select the left and right trigger; any other value gives 0.
        /// </summary>
        public float GetGamePadTrigger(GameButton trigger, int index)
        {
            switch (trigger)
            {
                case GameButton.LeftStick:
                    return currentPadState[index].Triggers.Left;

                case GameButton.RightStick:
                    return currentPadState[index].Triggers.Right;
            }
            return 0.0f;
        }

        /// <summary>
        /// Only one request is held; a second call before the keyboard opens replaces the prompt
        /// and callback.
        /// </summary>
        public void RequestKeyboard(KeyboardInput callback, string title, string description, string defaultValue)
        {
            defaultValueKeyboard = defaultValue;
            descriptionKeyboard = description;
            titleKeyboard = title;
            this.callback = callback;
            requestKeyboard = true;
        }

        public delegate void KeyboardInput(string result);

        public int GetMainPlayerIndex()
        {
            // Before a controller is picked this returns 0, the default PlayerIndex.One.
            return (int)mainController;
        }

        public bool ControllerPicked()
        {
            return hasSetPlayerIndex;
        }
    }
}
