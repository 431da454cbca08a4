/*
 * Checks the drawing pieces on their own: the Renderer's pass over its drawable and particle
 * lists, text and animated sprite state, and the colour and random-number helpers. Two counting
 * subclasses replace Draw with a counter, so the test can see how often the renderer calls each
 * one without any pixels being drawn. Pixel checks draw into a render target and read it back with
 * GetData.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Entities;
using Helpers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Particles;
using Render;
using Xunit;

namespace RocRider.Tests
{
    /// <summary>The renderer, sprites and helpers that every screen draws with.</summary>
    public class DrawingTests
    {
        /// <summary>
        /// Counts Draw calls instead of drawing; the test never adds it to a list itself, so it
        /// expects construction to put it in the renderer's particle list.
        /// </summary>
        class CountedParticles : ParticleSystem
        {
            public int Draws;
            public CountedParticles(Texture2D texture) : base(texture, Vector2.Zero, -10) { }
            public override void Draw(SpriteBatch spriteBatch) { Draws++; }
        }

        /// <summary>
        /// Same counting idea for a plain sprite, built on the heart texture.
        /// </summary>
        class CountedSprite : Sprite
        {
            public int Draws;
            public CountedSprite() : base("Textures/heart", Vector2.Zero, 150) { IsStaticScreen = true; }
            public override void Draw(SpriteBatch spriteBatch) { Draws++; }
        }

        [Fact]
        public void RendererDrawsEachThingOnceAndTheScreenshotOnTheClearColour()
        {
            using (GameHarness h = new GameHarness())
            {
                Renderer renderer = GameServices.GetService<Renderer>();
                // Empty lists are swapped in before the two counters are built, so they are the
                // only things the renderer holds and each count must be exactly one.
                GameHarness.SetField(renderer, "drawables", new List<DrawableEntity>());
                GameHarness.SetField(renderer, "particles", new List<DrawableEntity>());
                CountedParticles thruster = new CountedParticles(h.Game.Content.Load<Texture2D>("Textures/Particles/plus"));
                CountedSprite label = new CountedSprite();

                renderer.ClearColor = Color.Red;
                // The screenshot is requested before Draw; the Screenshot000.png it leaves in the
                // working folder is deleted after the draw.
                renderer.Screenshot();
                renderer.Draw(new SpriteBatch(h.Game.GraphicsDevice));
                File.Delete("Screenshot000.png");

                Assert.Equal(1, thruster.Draws);
                Assert.Equal(1, label.Draws);
                Color[] pixel = new Color[1];
                // Reads the single pixel at (640, 360) from the renderer's private target; neither
                // counter draws anything, so it must hold the clear colour.
                GameHarness.Field<RenderTarget2D>(renderer, "renderTarget").GetData(0, new Rectangle(640, 360, 1, 1), pixel, 0, 1);
                Assert.Equal(Color.Red, pixel[0]);
            }
        }

        [Fact]
        public void TextShowsOneCharacterAndStaysLeftAlignedAndAnAnimationStopsAtItsLastFrame()
        {
            using (GameHarness h = new GameHarness())
            {
                GraphicsDevice device = h.Game.GraphicsDevice;
                // A 64×64 target cleared to black: any non-black pixel after drawing shows the
                // glyph "7" was drawn.
                RenderTarget2D target = new RenderTarget2D(device, 64, 64);
                SpriteBatch batch = new SpriteBatch(device);
                TextSprite digit = new TextSprite("Fonts/font", new Vector2(32, 32), 1, "7");
                device.SetRenderTarget(target);
                device.Clear(Color.Black);
                batch.Begin();
                digit.Draw(batch);
                batch.End();
                device.SetRenderTarget(null);
                Color[] pixels = new Color[64 * 64];
                target.GetData(pixels);
                Assert.Contains(pixels, p => p != Color.Black);

                // With AlignLeft set and the text changed to two characters, the private origin
                // must have X = 0.
                digit.AlignLeft = true;
                digit.Text = "12";
                Assert.Equal(0f, GameHarness.Field<Vector2>(digit, "origin").X);

                // Two frames of 78×48 at 6 frames per second; 60 updates of 1/60 s make one
                // second, six frame steps, yet the source rectangle must rest at X = 78, the
                // second frame, so it stops at its last frame instead of looping.
                AnimatedSprite cat = new AnimatedSprite("Textures/playercat", Vector2.Zero, 1)
                    { FrameWidth = 78, FrameHeight = 48, NumberOfFrames = 2, FramesPerSecond = 6 };
                for (int i = 0; i < 60; i++)
                    cat.Update(1 / 60f);
                Assert.Equal(78, GameHarness.Field<Rectangle>(cat, "sourceRect").X);
            }
        }

        [Fact]
        public async Task HelperKeepsGreysWrapsTheHueAndGivesOnlyTheNumbersTheRangeHolds()
        {
            // Zero saturation gives a grey whatever the hue: value 0.5 becomes 127 in each channel
            // and hue 0.3 plays no part.
            Assert.Equal(new Color(127, 127, 127), Helper.HSVtoColor(0.3f, 0f, 0.5f));
            // White has no hue, so shifting it changes nothing.
            Assert.Equal(Color.White, Helper.ChangeHueOfColor(Color.White, 0.2f));
            // Cyan sits at hue 0.5; adding 0.75 gives 1.25, which wraps to 0.25, the colour (127,
            // 255, 0).
            Assert.Equal(new Color(127, 255, 0), Helper.ChangeHueOfColor(Color.Cyan, 0.75f));

            // Asking for zero numbers gives an empty list.
            Assert.Empty(Helper.RandomNumbers(1, 3, 0));
            // Five numbers are asked of a range holding only 1 to 3; running the call on a task
            // raced against a 2 s delay makes a call that never returns fail the test instead of
            // hanging it, and the result must be exactly 1, 2 and 3.
            Task<List<int>> all = Task.Run(() => Helper.RandomNumbers(1, 3, 5));
            Assert.Same(all, await Task.WhenAny(all, Task.Delay(2000)));
            Assert.Equal(new[] { 1, 2, 3 }, (await all).OrderBy(n => n));
        }
    }
}
