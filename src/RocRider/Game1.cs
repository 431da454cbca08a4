/*
 * Hosts the game loop and acts as the StateManager for named screens. Initialize sets a 1280x720
 * resolution, registers the shared services and every state, and queues the splash screen. Each
 * Update clamps the frame time, pauses when the window is inactive or a needed gamepad is missing,
 * services storage, sign-in and online score sync, then applies queued state changes before
 * updating entities and the active states. pushState, popState, gotoState and removeState only
 * fill the pushed and popped queues, so their effects appear on the next Update, pops before
 * pushes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EasyStorage;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Collision;
using Entities;
using Helpers;
using States;

namespace RocRider
{
    public class Game1 : Microsoft.Xna.Framework.Game, StateManager
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;

        EntityManager entityManager;
        Render.Renderer renderer;
        Input.GameInput gameInput;

        Sprite reconnectController;

        /// <summary>
        /// Created in LoadContent and shared with the score manager, which uses it for loading and
        /// saving.
        /// </summary>
        public static SharedSaveDevice sharedSaveDevice;

        public static Highscores.OnlineDataSyncManager SyncManager;

        /// <summary>
        /// These static flags let other code request work that Update carries out on a later frame;
        /// each is cleared only once its action has been started.
        /// </summary>
        public static bool SaveHighScores = false;

        public static bool PromptDeviceSelection = false;

        public static bool PromptPlayerSignIn = false;

        public static bool ExitGame = false;

        public SignedInGamer xboxPlayer;

        /// <summary>
        /// allStates holds one instance per name for the whole run, so entering a state again
        /// reuses the same object after re-running Initialize.
        /// </summary>
        private Dictionary<string, IState> allStates = new Dictionary<string, IState>();
        private List<IState> activeStates = new List<IState>(1);
        /// <summary>
        /// Changes queued here are applied at the start of the next Update: popped states are
        /// uninitialized and removed first, then pushed states are initialized and added.
        /// </summary>
        private List<IState> pushedStates = new List<IState>(1);
        private List<IState> poppedStates = new List<IState>(1);

        Helpers.FPSCounter.FpsCounterComponent fpsCounterComponent;
        SpriteFont font;

        public SignedInGamer XboxPlayer
        {
            get { return xboxPlayer; }
        }

        public Game1()
        {
            // A fixed time step with vertical sync off ties update frequency to the game clock
            // rather than the display's refresh.
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            IsFixedTimeStep = true;

            graphics.SynchronizeWithVerticalRetrace = false;

            fpsCounterComponent = new Helpers.FPSCounter.FpsCounterComponent(this);
            Components.Add(fpsCounterComponent);

            graphics.GraphicsProfile = GraphicsProfile.HiDef;
        }

        public void SignedIn(Object sender, SignedInEventArgs args)
        {
            xboxPlayer = args.Gamer;
        }
        public void SignedOut(Object sender, SignedOutEventArgs args)
        {
            // Only a sign-out of the tracked gamer clears it and stops the online sync; other
            // gamers signing out are ignored.
            if(xboxPlayer == args.Gamer)
            {
                xboxPlayer = null;
                SyncManager.stop(null, false);
            }
        }

        protected override void Initialize()
        {
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            this.graphics.ApplyChanges();

            // The virtual and real resolutions are both 1280x720, so drawing coordinates map
            // one-to-one onto the back buffer.
            Helpers.Resolution.Init(ref graphics);
            Helpers.Resolution.SetVirtualResolution(1280, 720);
            Helpers.Resolution.SetResolution(1280, 720, false);

            GamerServicesComponent gamerServicesComponent = new GamerServicesComponent(this);
            Components.Add(gamerServicesComponent);
            SignedInGamer.SignedIn += SignedIn;
            SignedInGamer.SignedOut += SignedOut;

            SyncManager = new Highscores.OnlineDataSyncManager(0, this);
            Components.Add(SyncManager);

            Audio.AudioManager am = new Audio.AudioManager(this, "Content/Sounds/");
            am.SoundVolume = 0.4f;
            am.MusicVolume = 1.0f;
            Components.Add(am);
            GameServices.AddService<Audio.AudioManager>(am);

            gameInput = new Input.GameInput();

            //Add services to our service host
            GameServices.AddService<States.StateManager>(this);
            GameServices.AddService<Input.GameInput>(gameInput);
            GameServices.AddService<ContentManager>(Content);

            entityManager = new EntityManager();
            // The Renderer must be registered before any state runs, since the Director
            // constructor reads its camera from the service.
            renderer = new Render.Renderer(graphics.GraphicsDevice);

            GameServices.AddService<EntityManager>(entityManager);
            GameServices.AddService<Render.Renderer>(renderer);
            GameServices.AddService<GraphicsDevice>(graphics.GraphicsDevice);

            Highscores.ScoreManager.Instance.game1 = this;

            // Add all of our states
            allStates.Add("GameState", new States.Game.GameState());
            allStates.Add("SplashMenu", new States.Menu.SplashMenu());
            allStates.Add("MainMenu", new States.Menu.MainMenu());
            allStates.Add("BackgroundMenu", new States.Menu.BackgroundMenu());
            allStates.Add("OptionsMenu", new States.Menu.OptionsMenu());
            allStates.Add("HighscoreMenu", new States.Menu.HighscoreMenu());
            allStates.Add("GameMenu", new States.Menu.GameMenu());
            allStates.Add("EndGameMenu", new States.Menu.EndGameMenu());
            allStates.Add("CalibrateMenu", new States.Menu.CalibrateMenu());
            allStates.Add("PauseMenu", new States.Menu.PauseMenu());
            allStates.Add("BuyMenu", new States.Menu.BuyMenu());
            allStates.Add("CreditsMenu", new States.Menu.CreditsMenu());

            // Only queues the splash screen; with no active states nothing is popped, and it is
            // initialized on the first Update.
            gotoState("SplashMenu");
            
            base.Initialize();
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            font = Content.Load<SpriteFont>("Fonts/font");
            EasyStorageSettings.SetSupportedLanguages(EasyStorage.Language.German);

           sharedSaveDevice = new SharedSaveDevice();
            Components.Add(sharedSaveDevice);

            // Scores are loaded each time a save device is selected.
            sharedSaveDevice.DeviceSelected += (s, e) =>
            {
                Highscores.ScoreManager.Instance.Load();
            };

            // Both a cancelled selection and a disconnected device answer with Force, which has
            // EasyStorage make the player choose a device again.
            sharedSaveDevice.DeviceSelectorCanceled += (s, e) =>
            {
                e.Response = SaveDeviceEventResponse.Force;
            };

            sharedSaveDevice.DeviceDisconnected += (s, e) =>
            {
                e.Response = SaveDeviceEventResponse.Force;
            };

            //Make the score manager query for the save device
            Highscores.ScoreManager.saveDevice = sharedSaveDevice;

            // Delete is called right after creation, yet the sprite stays in this field and is
            // drawn directly in Draw, with its visibility switched by Update.
            reconnectController = new Sprite("Textures/reconnectController", new Vector2(640.0f, 360.0f), 1.0f);
            reconnectController.Delete();
        }

        protected override void UnloadContent()
        {
        }

        protected override void Update(GameTime gameTime)
        {
            float timeInSeconds = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Caps logic time at 17 ms per frame, so a 50 ms stall advances the game only 17 ms.
            if (timeInSeconds > 0.017f) timeInSeconds = 0.017f;

            // Vibration decays by half a unit per second of logic time before input is read.
            gameInput.VibrateAmount -= timeInSeconds * 0.5f;
            gameInput.Update(timeInSeconds);

            //Dirty fix to stop changes in system time from causing a massive upadate
            //That causes some issues.
            if (timeInSeconds == 0.0f || !IsActive)
            {
                GameServices.GetService<Audio.AudioManager>().PauseSong();
                base.Update(gameTime);
                return;
            }
            else GameServices.GetService<Audio.AudioManager>().ResumeSong();

            // A picked controller that is disconnected, or a missing second pad in two-player
            // mode, freezes game logic and shows the reconnect prompt until the pad returns.
            if (gameInput.ControllerPicked() && !gameInput.IsGamePadConnected())
            {
                GameServices.GetService<Audio.AudioManager>().PauseSong();
                reconnectController.IsVisible = true;
                base.Update(gameTime);
                return;
            }

            if (States.Game.GameState.TwoPlayer && !gameInput.IsGamePadConnected(States.Game.GameState.secondPlayerIndex))
            {
                GameServices.GetService<Audio.AudioManager>().PauseSong();
                reconnectController.IsVisible = true;
                base.Update(gameTime);
                return;
            }

            // Reached only after both controller checks pass, so the prompt hides as soon as every
            // needed pad is connected.
            reconnectController.IsVisible = false;

            //Promt to connect storage device
            if (PromptDeviceSelection && !Guide.IsVisible)
            {
                sharedSaveDevice.PromptForDevice();
                PromptDeviceSelection = false;
            }

            // A save request waits, with the flag still set, until at least two states are active.
            if (SaveHighScores && activeStates.Count >= 2)
            {
                Highscores.ScoreManager.Instance.Save();
                SaveHighScores = false;
            }
            //We need to prompt player to log in if appropriate
            if (xboxPlayer != null && (int)xboxPlayer.PlayerIndex != gameInput.GetMainControllerIndex() && gameInput.ControllerPicked())
            {
                xboxPlayer = null;
                PromptPlayerSignIn = true;
            }
            if (PromptPlayerSignIn)
            {
                try
                {
                    if (xboxPlayer == null && !Guide.IsVisible)
                    {
                        // Opens the sign-in guide with one pane and online profiles only; the flag
                        // is cleared only after this call, so if it throws the prompt is retried
                        // on the next frame.
                        Guide.ShowSignIn(1, true);
                        PromptPlayerSignIn =false;
                    }
                }
                catch(Exception e)
                {
                    Console.WriteLine("Could not show guide: " + e.Message);
                }
            }
            if (!ExitGame && !Guide.IsTrialMode && xboxPlayer != null && xboxPlayer.IsSignedInToLive && xboxPlayer.Privileges.AllowOnlineSessions) 
            {
                // A running sync aimed at a different container than the score manager's current
                // one is stopped before start is called again.
                if (SyncManager.CurrentAction == Highscores.OnlineDataSyncManager.Action.PROCESS && SyncManager.SyncTarget != null && SyncManager.SyncTarget != Highscores.ScoreManager.Instance.Container)
                {
                    SyncManager.stop(null, false);
                }
                    //Update the currently active sync manager object
                    //This will contain data and progress information we need to display
                    SyncManager.start(xboxPlayer, Highscores.ScoreManager.Instance.Container);
            }

            renderer.Camera.Update(timeInSeconds);

            // Get rid of any states we don't need anymore
            foreach (IState state in poppedStates)
            {
                state.Uninitialize();
                activeStates.Remove(state);
            }

            poppedStates.Clear();

            // Add any new states
            foreach (IState state in pushedStates)
            {
                state.Initialize();
                activeStates.Add(state);
            }

            pushedStates.Clear();

            // Entities update before the states, so states see this frame's entity results.
            entityManager.Update(timeInSeconds);

            foreach (IState state in activeStates)
                state.Update(timeInSeconds);

            if (ExitGame)
            {
                this.Exit();
            }          

            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            // Send data to the renderer
            renderer.Draw(spriteBatch);

            // The reconnect prompt is drawn in its own batch after the renderer, so it appears
            // over the game.
            spriteBatch.Begin();
            reconnectController.Draw(spriteBatch);
            spriteBatch.End();
            base.Draw(gameTime);
        }

        public void pushState(string name)
        {
            // Null, empty or unknown names are ignored, as is a state already queued for pushing
            // this frame.
            if(string.IsNullOrEmpty(name))
                return;

            IState state;
            if (allStates.TryGetValue(name, out state))
            {
                if (!pushedStates.Contains(state))
                {
                    pushedStates.Add(state);
                }
            }
        }

        public void popState()
        {
            // get the currently active state (could be the last element of this list)
            int index = activeStates.Count - 1;
            if (index >= 0)
                poppedStates.Add(activeStates[index]);
        }

        public void popAllStates()
        {
            for (int i = 0; i < activeStates.Count; ++i)
                poppedStates.Add(activeStates[i]);
        }

        public void gotoState(string name)
        {
            // Exit pops every state, turns off music and sound, and leaves the actual exit to the
            // sync manager's stop callback, which sets ExitGame for Update to act on.
            if (name == "Exit")
            {
                for (int i = 0; i < activeStates.Count; ++i)
                    poppedStates.Add(activeStates[i]);

                if (SyncManager != null)
                {
                    SyncManager.stop(() => {
                        ExitGame = true;
                    },true);
                }

                GameServices.GetService<Audio.AudioManager>().MusicEnabled = false;
                GameServices.GetService<Audio.AudioManager>().SoundEnabled = false;

                return;
            }

            // The target is pushed and every current state is popped, so after the next Update it
            // is the only active state.
            pushState(name);

            for (int i = 0; i < activeStates.Count; ++i)
                poppedStates.Add(activeStates[i]);
        }

        /// <summary>
        /// The named state is queued for popping whether or not it is active; Uninitialize still
        /// runs on it next Update, while removing it from the active list then has no effect.
        /// </summary>
        public void removeState(string name)
        {
            IState state;
            if (this.allStates.TryGetValue(name, out state))
            {
                if (!poppedStates.Contains(state))
                {
                    poppedStates.Add(state);
                }
            }
        }

        private static int mult = 3;
    }
}
