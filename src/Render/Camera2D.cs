/*
 * Keeps a world position at the centre of a fixed 1280x720 view and scrolls it sideways by the
 * world speed on each unpaused update. Update rebuilds the scale-and-translate matrix that maps
 * world to screen. PointInView and the view edge properties test against the same centred
 * rectangle.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Math = System.Math;
using Input;
using States.Game;

namespace Render
{
    //<summary> 2D camera for the game. Scrolls the world at the world speed </summary> 
    class Camera2D
    {
        // Constants
        private const int viewportWidth = 1280;
        private const int viewportHeight = 720;

        // Members
        private Matrix transform = Matrix.Identity; // the transformation matrix for the camera.
        private Vector2 moveRest = Vector2.Zero;
        private float newScale = 1f;
        private float currentScale = 1f;
        public float zoomTimer = 0f;
        private GameInput gameInput;

        // Properties        
        public Vector2 Position = Vector2.Zero;
        /// <summary>
        /// Nothing in this class reads the target.
        /// </summary>
        public ITargetable target;
        public Matrix Transform { get { return transform; } }
        private float worldSpeed;

        /// <summary>
        /// Constructor.
        /// </summary>
        public Camera2D()
        {
            gameInput = Helpers.GameServices.GetService<GameInput>();
        }

        public void Update(float timeInSeconds)
        {
            // if the game is paused dont update the camera's position
        	if(GameState.GamePaused)
                return;

            // Movement is speed times elapsed seconds, and worldSpeed is 0 until SetWorldSpeed is
            // called. The matrix built next puts Position at the screen centre: with Position.X
            // 640 and Scale 1 the X translation is -640 + 640 = 0.
            Position.X += worldSpeed * timeInSeconds;

            // Update the camera transform based off the new values.
            transform = Matrix.CreateScale(new Vector3(Scale, Scale, 0)) *                                   
            Matrix.CreateTranslation(new Vector3(-Position.X * Scale + viewportWidth / 2.0f,
                                                 -Position.Y * Scale + viewportHeight / 2.0f, 
                                                 0));
        }

        /// <summary>
        /// Gives the offset from the camera centre divided by Scale, not a top-left screen
        /// coordinate.
        /// </summary>
        public Vector2 translatePosition(Vector2 pos)
        {
            return new Vector2((pos.X - Position.X) / Scale, (pos.Y - Position.Y) / Scale);
        }

        public void SetWorldSpeed(float speed)
        {
            worldSpeed = speed;
        }

        /// <summary>
        /// Uses the unscaled half view plus leeway with strict bounds: at Position (1000, 0) and
        /// leeway 50, X must lie between 310 and 1690 and Y between -410 and 410.
        /// </summary>
        public bool PointInView(Vector2 point, int leeway)
        {
            float left = Position.X - (viewportWidth/2 + leeway);
            float right = Position.X + (viewportWidth/2 + leeway);
            float top = Position.Y - (viewportHeight/2 + leeway);
            float bottom = Position.Y + (viewportHeight/2 + leeway);

            return (point.X > left && point.X < right && point.Y > top && point.Y < bottom);
        }

        /// <summary>
        /// The setter stores newScale and applies it at once as currentScale, which the getter
        /// and the next Update use.
        /// </summary>
        public float Scale 
        { 
            get { return currentScale; } 
            set { newScale = value; currentScale = value; } 
        }
        public float ViewLeft { get { return Position.X - viewportWidth / 2; } }
        public float ViewRight { get { return Position.X + viewportWidth / 2; } }
        /// <summary>
        /// Width and height divide by the scale, while ViewLeft and ViewRight use the unscaled half
        /// width.
        /// </summary>
        public float ViewHeight { get { return viewportHeight / currentScale; } }
        public float ViewWidth { get { return viewportWidth / currentScale; } }
    }
}
