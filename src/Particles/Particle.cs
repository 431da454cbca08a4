/*
 * Moves, spins and optionally fades one textured particle over a fixed lifetime. Each update adds
 * the elapsed time and applies velocity, spin and fade. When the pull strength is above zero,
 * velocity is also nudged towards the creator's pointGravity. update returns true once the
 * lifetime has passed, telling the caller to drop the particle.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Particles
{
    public class Particle
    {
        private Vector2 position;
        private Vector2 velocity;
        private Texture2D texture;

        private float angle;
        private float angularVelocity;
        private Color color;

        private float size;
        private float timeToLive;
        private float timeLived;

        public Vector2 pointGravity;
        private float pointGravityStrength;

        private Rectangle sourceRectangle;
        private Vector2 origin;

        private bool fadeOut;

        private ParticleSystem creator;

        public Particle(Texture2D texture_, Vector2 position_, Vector2 velocity_, 
                        Vector2 pointGravity_, float pointGravityStrength_,
                        float angle_, float angularVelocity_, Color color_, 
                        float size_, float timeToLive_, bool fadeOut_, ParticleSystem creator_)
        {
            fadeOut = fadeOut_;

        	texture = texture_;
            position = position_;
            velocity = velocity_;
            angle = angle_;
            angularVelocity = angularVelocity_;
            color = color_;
            size = size_;
            timeToLive = timeToLive_;
            timeLived = 0;
            // Stores the gravity point as an offset from the starting position.
            pointGravity = position + pointGravity_;
            pointGravityStrength = pointGravityStrength_;

            creator = creator_;

            // The whole texture is drawn, rotated and scaled about its centre; the size value acts
            // as a uniform scale.
            sourceRectangle = new Rectangle(0, 0, texture.Width, texture.Height);
            origin = new Vector2(texture.Width / 2, texture.Height / 2);
        }

        /// <summary>
        /// Returns true only once timeLived is strictly greater than timeToLive, so a particle is
        /// still kept on the frame it reaches its lifetime exactly.
        /// </summary>
        public bool update(float time)
        {
            timeLived += time;

            if (pointGravityStrength > 0)
            {
                // need a gravity towards pointGravity
                // use vector apply

                Vector2 dif = creator.pointGravity - position;
                // Normalizing a zero vector gives NaN, which happens when the particle sits
                // exactly on the point; the check below skips the pull then.
                dif.Normalize();
               
                // Each call adds a fixed step of pointGravityStrength along the unit direction,
                // however far away the point is.
                if (!float.IsNaN(dif.X) && !float.IsNaN(dif.Y))
                    velocity += dif * pointGravityStrength;
            }

            position += velocity * time;
            angle += angularVelocity * time;

            // Alpha falls linearly with age: with a 2-second life, 0.5 seconds in gives 1 - 0.25 =
            // 0.75, stored as 191.
            if (fadeOut)
            {
                float opacity = 1f - (timeLived / timeToLive);
                color.A = (byte)(opacity * 255);
            }

            //remove after timeToLive
            if (timeToLive < timeLived)
                return true; // remove me
            else
                return false; //keep me
        }

        public void draw(SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(texture, position, sourceRectangle, color,
                             angle, origin, size, SpriteEffects.None, 0.0f);
        }
    }
}
