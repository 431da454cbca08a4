using Entities;
using Microsoft.Xna.Framework.Input;
using Stubs;
using Xunit;

namespace RocRider.Tests
{
    /// <summary>Jobs 1, 2 and 16: start, splash to main menu, controller lost.</summary>
    public class ControllerTests
    {
        [Fact]
        public void StartPicksTheFirstPadToPressAAndLoadsTheSave()
        {
            using (GameHarness h = new GameHarness())
            {
                // The harness constructor has already attached pad 0, so attaching pad 1 gives two
                // pads that could be picked.
                VirtualController.Attach(1);
                h.Frames(3);
                Assert.True(h.Has("SplashMenu"));

                // Pad 1 presses first and becomes the main controller, but this first press alone
                // leaves the splash menu open.
                h.Press(Buttons.A, 1);
                Input.GameInput input = Helpers.GameServices.GetService<Input.GameInput>();
                Assert.True(input.ControllerPicked());
                Assert.Equal(1, input.GetMainControllerIndex());
                Assert.True(h.Has("SplashMenu"));

                // A press from pad 0, which was not picked, followed by 90 frames (1.5 s of game
                // time) must leave the splash menu in place.
                h.Press(Buttons.A, 0);
                h.Frames(90);
                Assert.True(h.Has("SplashMenu"));

                // The picked pad's second A leaves the splash screen; the menus and the high-score
                // load take several frames, so RunUntil waits up to its default 600.
                h.Press(Buttons.A, 1);
                Assert.True(h.RunUntil(() => h.Has("MainMenu") && h.Has("BackgroundMenu")));
                Assert.True(h.RunUntil(() => Highscores.ScoreManager.Instance.HasLoaded));
            }
        }

        [Fact]
        public void MainMenuHighlightMovesAndWraps()
        {
            using (GameHarness h = new GameHarness())
            {
                h.ToMainMenu();
                object menu = h.States.Find(s => s.GetType().Name == "MainMenu");

                // Stick Y points up, so -1 moves the highlight down from index 0 to 1; Stick
                // releases and waits five frames after each push.
                h.Stick(0, -1);
                Assert.Equal(1, GameHarness.Field<int>(menu, "currentIndex"));
                // Two upward pushes go 1 → 0 → 3, so moving up past the top wraps to the last of
                // the four widgets.
                h.Stick(0, 1);
                h.Stick(0, 1);
                Assert.Equal(3, GameHarness.Field<int>(menu, "currentIndex"));
                Assert.True(GameHarness.Field<System.Collections.Generic.List<Menu.Widget>>(menu, "widgets")[3].Selected);
                // Moving down from the last index, 3, wraps back to 0.
                h.Stick(0, -1);
                Assert.Equal(0, GameHarness.Field<int>(menu, "currentIndex"));
            }
        }

        [Fact]
        public void LosingTheMainPadFreezesTheGameBehindTheReconnectPicture()
        {
            using (GameHarness h = new GameHarness())
            {
                h.ToMainMenu();
                h.Press(Buttons.A);
                Assert.True(h.RunUntil(() => h.Has("GameMenu")));
                h.Press(Buttons.A);
                Assert.True(h.RunUntil(() => h.Has("GameState")));
                Render.Camera2D camera = Helpers.GameServices.GetService<Render.Renderer>().Camera;
                Sprite reconnect = GameHarness.Field<Sprite>(h.Game, "reconnectController");

                // Pad 0 is the main pad here; two frames let the loss take effect before the
                // camera position is sampled.
                VirtualController.Detach(0);
                h.Frames(2);
                float frozenAt = camera.Position.X;
                h.Frames(30);
                Assert.Equal(frozenAt, camera.Position.X);
                Assert.True(reconnect.IsVisible);

                VirtualController.Attach(0);
                h.Frames(30);
                Assert.False(reconnect.IsVisible);
                // Once the pad is back, the game runs again and the camera moves past where it
                // froze.
                Assert.True(camera.Position.X > frozenAt);
            }
        }
    }
}
