/*
 * Makes a screen-fixed sprite act as a menu button that fades in on Enter and out on Exit. Each
 * Update turns the current state into sprite visibility, steps the fade by the elapsed seconds,
 * and sets the scale from Selected.
 */
using Microsoft.Xna.Framework;
using Helpers;
using Audio;

namespace Menu
{
    class Widget
    {
        private Entities.Sprite button;
        private WidgetState state;
        private bool selected;

        /// <summary>
        /// Starts fully transparent in the Invisible state, so the sprite stays hidden until Enter
        /// is called and Update runs.
        /// </summary>
        public Widget(string texture, Vector2 position, float depth)
        {
            button = new Entities.Sprite(texture, position, depth);
            button.IsStaticScreen = true;
            button.IsVisible = true;
            button.Alpha = 0;

            state = WidgetState.Invisible;

            selected = false;
        }
        public void Delete()
        {
            button.Delete();
            button = null;
        }

        public void Update(float timeInSeconds)
        {
            switch(state)
            {
                case WidgetState.Default:
                    button.IsVisible = true;
                    break;
                case WidgetState.Enter:
                case WidgetState.Exit:
                    button.IsVisible = true;
                    DoAnimation(timeInSeconds);
                    break;
                case WidgetState.Invisible:
                    button.IsVisible = false;
                    break;
            };

            if (selected)
                button.Scale = 1.2f;
            else
                button.Scale = 1.0f;
        }

        /// <summary>
        /// Alpha changes by one unit per second of game time. The exact comparisons work because
        /// the sprite clamps Alpha to 0..1 and stores it as a byte: 0.98 plus 0.05 clamps to 1, is
        /// stored as 255 and reads back as exactly 1, so Enter ends in Default, and Exit ends in
        /// Invisible at 0.
        /// </summary>
        private void DoAnimation(float timeInSeconds)
        {
            // doing the actual animation

            if (state == WidgetState.Enter)
                button.Alpha += timeInSeconds;
            else
                button.Alpha -= timeInSeconds;

            // finishing it
            if (button.Alpha == 1)
                state = WidgetState.Default;
            else if (button.Alpha == 0)
                state = WidgetState.Invisible;
        }

        /// <summary>
        /// Only switches the state, so the fade continues from the current alpha; calling it during
        /// an Exit reverses the fade without a jump.
        /// </summary>
        public void Enter()
        {
            state = WidgetState.Enter;
        }

        public void Exit()
        {
            state = WidgetState.Exit;
        }

        public WidgetState State { get { return state; } set { state = value; } }
        public Entities.Sprite Sprite { get { return button; } set { button = value; } }
        /// <summary>
        /// The sound plays only when the value changes to true; setting the same value again, or
        /// deselecting, is silent.
        /// </summary>
        public bool Selected 
        { 
            get { return selected; }
            set
            {
                if (selected == value)
                {
                    return;
                }
                
                selected = value;

                if (selected)
                {
                    GameServices.GetService<AudioManager>().PlaySound("MenuButtonSwitch", 0.6f, true);
                }    
            } 
        }
    }
}
