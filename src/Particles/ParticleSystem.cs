/*
 * Emits, updates and draws particles from one texture at a spawn position. Update spawns new
 * particles at a steady rate while the emission window is open, advances each particle, drops
 * those whose update reports them finished, and can delete the whole system once it is empty. Each
 * property of a new particle is drawn uniformly between its min and max fields. Draw opens its own
 * SpriteBatch with the system's blend state, so it has to be called outside any other Begin/End
 * pair, which is how the Renderer draws particle systems.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Entities;
using Helpers;
using Render;
using Input;


namespace Particles
{
    public class ParticleSystem : DrawableEntity
    {
        public Vector2 position;

        public int numberOfMaxParticles;
        public float numberOfParticlesPerSecond;
        /// <summary>
        /// Length in seconds of the emission window, compared against timeSpawned; with the
        /// constructor's 0 nothing spawns until it is raised.
        /// </summary>
        public float timeToSpawn; //Lifetime of particle system

        public float minVelocity;
        public float maxVelocity;

        public float minAngularVelocity;
        public float maxAngularVelocity;

        public float minTimeToLive;
        public float maxTimeToLive;

        /// <summary>
        /// Given in degrees; generateNewParticle converts them to radians.
        /// </summary>
        public float minDirectionAngle; //Minimum and maximum angle in which each particle will spawn
        public float maxDirectionAngle;

        public bool isPaused; //Sets if paused or not

        public Color color;
        public bool randomColor = false;

        public float maxSize;
        public float minSize;

        public Vector2 pointGravity;
        public float pointGravityStrength;
        public BlendState blendMode = BlendState.NonPremultiplied;
        
        public bool fadeOut = true;
        public bool KillAtEnd = true;

        #region fields
        private float timeSpawned;

        private List<Particle> particles;
        private Texture2D texture;

        private bool hasMotionBlur;
        private Camera2D camera;

        private float accumulatedTime;

        private bool isStaticScreen;
        #endregion

        #region Initialization

        public ParticleSystem(Texture2D texture, Vector2 location, float depth)
        {
            // The camera comes from the registered Renderer, so that service must exist before any
            // system is built.
            camera = GameServices.GetService<Renderer>().Camera;

            this.depth = depth;

            this.texture = texture;
            position = location;

            particles = new List<Particle>();

            numberOfMaxParticles = 0;
            numberOfParticlesPerSecond = 0;

            timeToSpawn = 0;
            timeSpawned = 0;

            minSize = 1;
            maxSize = 1;

            minVelocity = 0;
            maxVelocity = 5;

            color = Color.White;

            minTimeToLive = 1;
            maxTimeToLive = 5;

            minAngularVelocity = 0.01f;
            maxAngularVelocity = 0.01f;

            randomColor = false;

            accumulatedTime = 0;
        }

        /// <summary>
        /// Clears the particle system
        /// </summary>
        public override void Delete()
        {
            if (particles != null)
            {
                particles.Clear();
                particles = null;
            }          

            base.Delete();
        }

        public void ResetTime()
        {
            timeSpawned = 0;
        }
        #endregion

        #region Update
        public override void Update(float time)
        {
            // A zero step returns at once, so neither timer moves and live particles stay frozen.
            if (time == 0)
            {
                return;
            }
            // timeSpawned advances even while paused, so a pause still uses up the emission
            // window.
            timeSpawned += time;
            accumulatedTime += time;

            if (timeToSpawn > timeSpawned && !isPaused)
            {
                // While the cap is reached accumulatedTime keeps growing, so freed slots can be
                // refilled in one burst up to the cap.
                if (particles.Count < numberOfMaxParticles)
                {
                    // Example: 20 per second gives 0.05 s; with 0.12 s accumulated, two particles
                    // spawn and 0.02 s carries over. A rate of 0 gives infinity and nothing
                    // spawns.
                    float timePerParticle = 1 / numberOfParticlesPerSecond;

                    if (accumulatedTime >= timePerParticle)
                    {

                        int numberOfParticlesToSpawn = (int)(accumulatedTime / timePerParticle);

                        for (int i = 0; i < numberOfParticlesToSpawn && particles.Count < numberOfMaxParticles; i++)
                        {
                            generateNewParticle();
                            accumulatedTime -= timePerParticle;
                        }
                    }
                }
            }
            else if (isPaused)
            {
                // Dropping the backlog keeps a resumed system from spawning a burst.
                accumulatedTime = 0;
            }

            for (int i = 0; i < particles.Count; i++)
            {
                // Copied every frame so that moving the gravity point also steers particles
                // already alive.
                particles[i].pointGravity = pointGravity;
                if (particles[i].update(time))
                {
                    particles.RemoveAt(i);
                    // Steps back so the element shifted into slot i is not skipped.
                    i--;
                }
            }

            // Delete sets particles to null, so nothing may call Update with a non-zero step or
            // Draw on this system afterwards.
            if (KillAtEnd && particles.Count == 0 && timeToSpawn < timeSpawned && !isPaused) // Kills the System
            {
                Delete();
            }
        }

        private void generateNewParticle()
        {
            float velocity = (float)RandomGenerator.GetDouble() * (maxVelocity - minVelocity) + minVelocity;
            float angleDegree = (float)RandomGenerator.GetDouble() * (maxDirectionAngle - minDirectionAngle) + minDirectionAngle;
            // Example: angles 0 to 90 give directions between (1, 0) and (0, 1), which are then
            // scaled by the chosen speed.
            float angleRadians = MathHelper.ToRadians(angleDegree);
            Vector2 dir = new Vector2();
            dir.X = (float)Math.Cos(angleRadians);
            dir.Y = (float)Math.Sin(angleRadians);
            dir *= velocity;

            // Each particle starts with rotation 0; only its angular velocity varies.
            float angle = 0;
            float size = (float)RandomGenerator.GetDouble() * (maxSize - minSize) + minSize;
            float timeToLive = (float)RandomGenerator.GetDouble() * (maxTimeToLive - minTimeToLive) + minTimeToLive;
            float angularVelocity = (float)RandomGenerator.GetDouble() * (maxAngularVelocity - minAngularVelocity) + minAngularVelocity;

            Color particleColor = color;

            // randomColor replaces the configured color separately for each particle.
            if (randomColor)
                particleColor = Helper.GetRandomBrightColor();

            particles.Add(new Particle(texture, position, dir, 
                pointGravity, pointGravityStrength,
                angle, 
                angularVelocity, particleColor, 
                size, 
                timeToLive, fadeOut, 
                this));
        }
        #endregion

        #region Draw
        public override void Draw(SpriteBatch spriteBatch)
        {
            // Static-screen systems use only the resolution transform; the others also apply the
            // camera, so they move with the world.
            if (IsStaticScreen)
                spriteBatch.Begin(SpriteSortMode.Deferred, blendMode, null, DepthStencilState.None, null, null, Resolution.getTransformationMatrix());
            else
            spriteBatch.Begin(SpriteSortMode.Deferred, blendMode, null, DepthStencilState.None, null, null, camera.Transform * Resolution.getTransformationMatrix());
            
            for (int i = 0; i < particles.Count; i++)
            {
                particles[i].draw(spriteBatch);
            }

            spriteBatch.End();
        }
        #endregion

        #region Accessors

        public override bool HasMotionBlur
        {
            get { return hasMotionBlur; }
            set { hasMotionBlur = value; }
        }

        public float Depth { set { depth = value; } }
        public override bool IsStaticScreen
        {
            get { return isStaticScreen; }
            set { isStaticScreen = value; }
        }

        #endregion
    }
}
