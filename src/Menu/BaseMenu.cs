/*
 * Base for menus built from animated widgets and run as a state. Initialize sends every widget its
 * enter animation and Exit sends the exit animation. Update switches to gotoState once every
 * widget reports Invisible, by popping this state and pushing the target. Widgets must already be
 * in the list when Initialize runs in order to receive their enter call.
 */
using System.Collections.Generic;
using Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Audio;

namespace Menu
{
    class BaseMenu : States.IState
    {
        protected GameInput gameInput;
        protected bool isExit;
        protected List<Widget> widgets = new List<Widget>();
        protected float currentDepth = 101f;
        protected string gotoState = "";
        protected bool handleExit = true;
        protected float vibrateAmount = 0.15f;

        public BaseMenu()
        {
            gameInput = Helpers.GameServices.GetService<GameInput>();
        }

        #region IState Members

        public virtual void Initialize()
        {
            Enter();
        }

        public virtual void Uninitialize()
        {
            for (int i = widgets.Count - 1; i >= 0; i--)
            {
                widgets[i].Delete();
            }
            widgets.Clear();

            // Reset so the menu can be entered again.
            isExit = false;
        }

        public virtual void Update(float timeInSeconds)
        {
            // An empty widget list counts as all invisible, so with handleExit set, a menu without
            // widgets switches state on its first update.
            if (handleExit)
            {
                // If all widgets are gone then go to play state
                if (AllWidgetsAre(WidgetState.Invisible))
                {
                    Helpers.GameServices.GetService<States.StateManager>().popState();
                    Helpers.GameServices.GetService<States.StateManager>().pushState(gotoState);
                }
            }

            for (int i = 0; i < widgets.Count; i++)
            {
                widgets[i].Update(timeInSeconds);
            }
        }

        protected bool AllWidgetsAre(WidgetState state)
        {
            bool allWidgetsAreWhatWeAsk = true;

            for (int i = 0; i < widgets.Count; i++)
            {
                if (widgets[i].State != state)
                {
                    allWidgetsAreWhatWeAsk = false;
                }
            }

            return allWidgetsAreWhatWeAsk;
        }

        protected void Enter()
        {
            for (int i = 0; i < widgets.Count; i++)
            {
                widgets[i].Enter();
            }
        }
        protected void Exit()
        {
            for (int i = 0; i < widgets.Count; i++)
            {
                widgets[i].Exit();
            }
            isExit = true;
        }

        protected int AddWidget(string texture, Vector2 position)
        {
            // Each widget is drawn one depth step above the previous one, starting at 101. The
            // returned index lets subclasses reach the widget in widgets.
            widgets.Add(new Widget("Textures/Menu/" + texture, position, currentDepth));
            currentDepth += 1;
            return widgets.Count - 1;
        }

        #endregion
    }
}
