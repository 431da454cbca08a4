/*
 * Identifiers for mouse buttons and for gamepad buttons, sticks and directions; GameButton values
 * are passed to input queries such as isButtonPressed and GetGamePadStick.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

namespace Input
{
    public enum MouseButtons
    {
        LeftButton,
        MiddleButton,
        RightButton,
        XButton1,
        XButton2
    }

    public enum GameButton
    {
        A,
        B,
        X,
        Y,
        Up,
        Down,
        Left,
        Right,
        LeftShoulder,
        RightShoulder,
        Back,
        Start,
        LeftStick,
        RightStick
    }
}
