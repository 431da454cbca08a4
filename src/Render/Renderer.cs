/*
 * Owns the camera and draws every registered entity each frame in fixed layers: world particle
 * systems of negative depth, world drawables, remaining world particle systems, screen drawables
 * up to depth 100, screen particle systems, then screen drawables above 100. Ordinary drawables
 * share one SpriteBatch per layer and are sorted by depth each frame; particle systems live in
 * their own list, sorted only when added, and each opens its own batch. Screenshot sets a flag
 * that makes the next Draw render off-screen and save a PNG.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Helpers;
using Particles;
using Entities;
using System.IO;

namespace Render
{

    class Renderer
    {
        private List<DrawableEntity> drawables = new List<DrawableEntity>();
        private List<DrawableEntity> particles = new List<DrawableEntity>();

        private Camera2D camera;
        private GraphicsDevice graphicsDevice;

        private Color clearColor;

        private RenderTarget2D renderTarget;

        private Texture2D blackTexture;

        private DepthStencilState depthStencilState = DepthStencilState.None;

        private Matrix phoneScale = Matrix.Identity;

        private SamplerState samplerState;

        private bool screenshot;
        private int currentScreenshot;

        public Renderer(GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;

            clearColor = Color.Black;

            samplerState = new SamplerState();
            // Point sampling with wrap addressing is used by every batch this renderer opens.
            samplerState = SamplerState.PointWrap;

            

            camera = new Camera2D();

            PresentationParameters pp = graphicsDevice.PresentationParameters;
            // Matches the back buffer's size and format, so a screenshot has the screen's
            // resolution.
            renderTarget = new RenderTarget2D(graphicsDevice, pp.BackBufferWidth, pp.BackBufferHeight, false, pp.BackBufferFormat, DepthFormat.None);

            blackTexture = new Texture2D(graphicsDevice, 1, 1);
            blackTexture.SetData<Color>(new Color[] { Color.Black });
        }

        public void Screenshot()
        {
            screenshot = true;
        }


        public int NumberOfParticleSystems()
        {
            return particles.Count;
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            // Ascending depth; with Immediate sort mode sprites draw in call order, so larger
            // depths land on top.
            drawables.Sort(delegate(DrawableEntity r1, DrawableEntity r2) { return r1.Depth.CompareTo(r2.Depth); });

            Resolution.BeginDraw();
            graphicsDevice.Clear(clearColor);

            if (screenshot)
            {
                // On a screenshot frame all drawing goes into renderTarget instead of the back
                // buffer.
                graphicsDevice.SetRenderTarget(renderTarget);
                graphicsDevice.Clear(clearColor);
            }


            for (int i = 0; i < particles.Count; i++)
            {
                if (particles[i].IsStaticScreen == false)
                {
                    // Particle systems with negative depth are drawn first, beneath every world
                    // drawable.
                    if (particles[i].Depth < 0)
                        particles[i].Draw(spriteBatch);
                }
            }

            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, samplerState, depthStencilState, null, null, camera.Transform * Resolution.getTransformationMatrix());
            for (int i = 0; i < drawables.Count; i++)
            {
                if (drawables[i].IsStaticScreen == false)
                {
                    drawables[i].Draw(spriteBatch);
                }
            }
            spriteBatch.End();

            for (int i = 0; i < particles.Count; i++)
            {
                if (particles[i].IsStaticScreen == false && particles[i].Depth >= 0)
                {
                    particles[i].Draw(spriteBatch);
                }
            }

            // Screen-space layers drop the camera transform so they stay fixed on screen.
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, samplerState, depthStencilState, null, null, Resolution.getTransformationMatrix());

            for (int i = 0; i < drawables.Count; i++)
            {
                if (drawables[i].IsStaticScreen == true && drawables[i].Depth <= 100)
                {
                    drawables[i].Draw(spriteBatch);
                }
            }

            spriteBatch.End();

            for (int i = 0; i < particles.Count; i++)
            {
                if (particles[i].IsStaticScreen == true)
                {
                    particles[i].Draw(spriteBatch);
                }
            }

            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, samplerState, depthStencilState, null, null, Resolution.getTransformationMatrix());
            for (int i = 0; i < drawables.Count; i++)
            {
                // Depth above 100 puts a static drawable over the static particle systems.
                if (drawables[i].IsStaticScreen && drawables[i].Depth > 100)
                {
                    drawables[i].Draw(spriteBatch);
                }
            }
            spriteBatch.End();

            if (screenshot)
            {
                screenshot = false;
                // The target is unbound before it is read back into the file.
                graphicsDevice.SetRenderTarget(null);
                
                // D03 pads the counter to three digits, so 7 gives Screenshot007.png. The file is
                // written to the working directory, File.Create overwrites any file of that name,
                // and the counter starts at 0 for each Renderer.
                using(Stream stream = File.Create("Screenshot" + currentScreenshot.ToString("D03") + ".png"))
                {
                    renderTarget.SaveAsPng(stream, renderTarget.Width, renderTarget.Height);
                }

                currentScreenshot++;
            }
        }

        public void AddDrawable(DrawableEntity entity)
        {
            if (entity is ParticleSystem)
            {
                particles.Add(entity);
                // Particle systems are sorted only here, so a later depth change does not reorder
                // them.
                particles.Sort(delegate(DrawableEntity r1, DrawableEntity r2) { return r1.Depth.CompareTo(r2.Depth); });
            }
            else
                drawables.Add(entity);
        }
        public void RemoveDrawable(DrawableEntity entity)
        {
            // Routing by type mirrors AddDrawable; removing an entity not in the list does
            // nothing.
            if (entity is ParticleSystem)
                particles.Remove(entity);
            else
                drawables.Remove(entity);
        }

        public Color ClearColor
        {
            set { clearColor = value; }
        }

        public Camera2D Camera
        {
            get { return camera; }
        }

        public GraphicsDevice GraphicsDevice
        {
            get { return graphicsDevice; }
        }

    }
}
