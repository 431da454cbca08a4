using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Stubs;
using States;

namespace RocRider.Tests
{
    /// <summary>
    /// Runs the program's Game1 as Program.Main joins it, one frame at a time of 1/60 s game time,
    /// pumping SDL's events as MonoGame's run loop does, and drives it with the stand-in controller.
    /// Each harness has its own save folder unless it is handed one.
    /// </summary>
    sealed class GameHarness : IDisposable
    {
        public const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        static readonly TimeSpan Step = TimeSpan.FromSeconds(1.0 / 60.0);
        static readonly MethodInfo doUpdate = typeof(Microsoft.Xna.Framework.Game).GetMethod("DoUpdate", Any);
        static readonly MethodInfo doDraw = typeof(Microsoft.Xna.Framework.Game).GetMethod("DoDraw", Any);

        readonly object platform;
        readonly MethodInfo pumpEvents;
        GameTime time = new GameTime();
        int frame;

        public readonly Game1 Game;
        public readonly string SaveDir;

        public GameHarness(string saveDir = null)
        {
            SaveDir = saveDir ?? Directory.CreateTempSubdirectory("rocrider-save").FullName;
            Environment.SetEnvironmentVariable("ROCRIDER_SAVE_DIR", SaveDir);
            ResetStatics();
            // xunit may run a test class on another thread than the first; MonoGame checks its UI thread
            typeof(Microsoft.Xna.Framework.Game).Assembly.GetType("Microsoft.Xna.Framework.Threading")
                .GetField("_mainThreadId", Any).SetValue(null, Environment.CurrentManagedThreadId);

            Game = new Game1();
            Game.RunOneFrame();
            platform = typeof(Microsoft.Xna.Framework.Game).GetField("Platform", Any).GetValue(Game);
            pumpEvents = platform.GetType().GetMethod("SdlRunLoop", Any);
            VirtualController.Attach(0);
            Frames(2);
        }

        /// <summary>Switches the stand-in guide between the trial and the full version.</summary>
        public static void SetFullVersion(bool full)
        {
            typeof(Guide).GetField("isTrialMode", Any).SetValue(null, !full);
        }

        static void ResetStatics()
        {
            typeof(Highscores.ScoreManager).GetField("instance", Any).SetValue(null, null);
            typeof(Guide).GetField("isVisible", Any).SetValue(null, false);
            Game1.SaveHighScores = false;
            Game1.PromptDeviceSelection = false;
            Game1.PromptPlayerSignIn = false;
            Game1.ExitGame = false;
            global::States.Game.GameState.TwoPlayer = false;
            global::States.Game.GameState.secondPlayerIndex = -1;
            global::States.Game.GameState.GamePaused = false;
            Entities.Player.EasterEgg = false;
            global::States.Menu.BackgroundMenu.ShowShips = true;
            global::States.Menu.BackgroundMenu.ShowTitle = true;
            Helpers.Resolution.SetScale(1f);
        }

        public void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                pumpEvents.Invoke(platform, null);
                time = new GameTime(time.TotalGameTime + Step, Step);
                doUpdate.Invoke(Game, new object[] { time });
                if (++frame % 4 == 0)
                    doDraw.Invoke(Game, new object[] { time });
            }
        }

        /// <summary>Runs frames until the condition holds; false if it did not within the limit.</summary>
        public bool RunUntil(Func<bool> condition, int maxFrames = 600)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition())
                    return true;
                Frames(1);
            }
            return condition();
        }

        public void Press(Buttons button, int pad = 0)
        {
            VirtualController.SetButton(pad, button, true);
            Frames(1);
            VirtualController.SetButton(pad, button, false);
            Frames(1);
        }

        /// <summary>Pushes the left stick (Y up) for a few frames, then lets it go.</summary>
        public void Stick(float x, float y, int pad = 0, int frames = 2)
        {
            VirtualController.SetLeftStick(pad, new Vector2(x, y));
            Frames(frames);
            VirtualController.SetLeftStick(pad, Vector2.Zero);
            Frames(5);
        }

        public List<IState> States
        {
            get { return (List<IState>)typeof(Game1).GetField("activeStates", Any).GetValue(Game); }
        }

        public bool Has(string stateName)
        {
            return States.Any(s => s.GetType().Name == stateName);
        }

        public T State<T>() where T : class, IState
        {
            return States.OfType<T>().FirstOrDefault();
        }

        /// <summary>Reads a private field of the program's objects.</summary>
        public static T Field<T>(object target, string name)
        {
            Type type = target as Type ?? target.GetType();
            FieldInfo field = null;
            for (; field == null && type != null; type = type.BaseType)
                field = type.GetField(name, Any);
            return (T)field.GetValue(target is Type ? null : target);
        }

        public static void SetField(object target, string name, object value)
        {
            Type type = target.GetType();
            FieldInfo field = null;
            for (; field == null && type != null; type = type.BaseType)
                field = type.GetField(name, Any);
            field.SetValue(target, value);
        }

        /// <summary>
        /// Picks pad 1 as the main controller, leaves the splash screen and closes the calibration
        /// screen of a first start, so that the main menu has the input.
        /// </summary>
        public void ToMainMenu()
        {
            Press(Buttons.A);
            Frames(40);
            Press(Buttons.A);
            if (!RunUntil(() => Has("MainMenu") && Highscores.ScoreManager.Instance.HasLoaded, 300))
                throw new InvalidOperationException("The main menu did not open.");
            Frames(2);
            if (Has("CalibrateMenu") || RunUntil(() => Has("CalibrateMenu"), 5))
            {
                Press(Buttons.B);
                RunUntil(() => !Has("CalibrateMenu"), 10);
            }
            RunUntil(() => Field<bool>(States.OfType<global::Menu.BaseMenu>().First(s => s.GetType().Name == "MainMenu"), "isExit") == false
                && AllWidgetsShown("MainMenu"), 120);
        }

        public bool AllWidgetsShown(string stateName)
        {
            IState state = States.FirstOrDefault(s => s.GetType().Name == stateName);
            if (state == null)
                return false;
            List<global::Menu.Widget> widgets = Field<List<global::Menu.Widget>>(state, "widgets");
            return widgets.All(w => w.State == global::Menu.WidgetState.Default);
        }

        public void Dispose()
        {
            for (int pad = 0; pad < 4; pad++)
            {
                if (VirtualController.IsAttached(pad))
                    VirtualController.Detach(pad);
            }
            Game.Dispose();
            SetFullVersion(false);
        }
    }
}
