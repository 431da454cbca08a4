/*
 * Plays a frame animation from one texture whose frames sit side by side in a single row. Update
 * advances a timer-driven frame index and turns it into a source rectangle, and Draw renders only
 * that rectangle around a centred origin. The StartFrame setter clamps the current frame against
 * the range it already knows, so NumberOfFrames should be set first.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Entities
{
     class AnimatedSprite : Sprite
    {
        protected int frameWidth;
        protected int frameHeight;
        protected int framePerSecond;
        protected int numFrames;
        protected int startFrame;
        protected bool loop;
        protected bool pause;
        protected float timer;
        protected int currentFrame;
        /// <summary>
        /// Set only in Update, so Update must run before Draw for this to describe a frame.
        /// </summary>
        protected Rectangle sourceRect;

        public AnimatedSprite( string texturePath, Vector2 position, float depth)
            : base( texturePath, position, depth)
        {
        }
        public AnimatedSprite(Texture2D texture, Vector2 position, float depth)
            : base(texture, position, depth)
        {
        }
        public override void Delete()
        {
            base.Delete();
        }
        public void Update(float timeInSeconds)
        {
            if (!pause)
            {
                timer += timeInSeconds;

                // With framePerSecond 10 the threshold is 0.1 s; at 0 the division gives infinity
                // and the frame never advances. Resetting timer to 0 drops any surplus time, so at
                // most one frame advances per call.
                if (timer > 1.0f / framePerSecond) //increment frame
                {
                    timer = 0;
                    currentFrame++;

                    if (loop)
                    {
                        /*while(current frame is greater than the number of frames in the animation), subtract
                         * the number of frames until it's not*/
                        while (currentFrame >= startFrame + numFrames)
                        {
                            currentFrame -= numFrames;
                        }
                    }
                    else if (currentFrame >= startFrame + numFrames)
                    {
                        // Without looping the animation holds on its last frame, 5 in the example
                        // above.
                        currentFrame = startFrame + numFrames - 1;
                    }
                }
            }
            // Recomputed even while paused; frame 3 with frameWidth 64 selects x 192, always on
            // row y 0.
            sourceRect = new Rectangle(currentFrame * frameWidth, 0, frameWidth, frameHeight);
        }
        public override void Draw(SpriteBatch spriteBatch)
        {
            if (isVisible)
            {
                spriteBatch.Draw(texture, position, sourceRect, color, rotation, origin, scale, SpriteEffects.None, 0);
            }
        }
        #region Getters/Setters
        public int FrameWidth
        {
            // Integer halving centres the origin: a width of 33 gives origin.X 16.
            set { frameWidth = value; origin.X = frameWidth / 2; }
        }
        public int FrameHeight
        {
            set { frameHeight = value; origin.Y = frameHeight / 2; }
        }
        public int FramesPerSecond
        {
            set { framePerSecond = value; }
        }
        public int NumberOfFrames
        {
            set { numFrames = value; }
        }
        public bool Loop
        {
            set { loop = value; }
        }
        public bool Pause
        {
            set { pause = value; }
        }
        public int StartFrame
        {
            set
            {
                startFrame = value;

                // With numFrames still 0 the second check below always fires and resets the frame
                // to startFrame.
                if (currentFrame < startFrame)//Check if current frame is less than start frame
                {
                    currentFrame = startFrame;
                }
                if (currentFrame >= startFrame + numFrames) //Check if current frame is greater than end frame
                {
                    currentFrame = startFrame;
                }
            }
        }
        #endregion

    }
}
