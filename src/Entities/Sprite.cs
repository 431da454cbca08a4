/*
 * Holds a texture with position, scale, rotation, tint and alpha, and draws it centred on its
 * position through a SpriteBatch. Either constructor measures the texture to set a centre origin
 * and a size rectangle. In tile mode Draw uses that rectangle as the source region and shifts the
 * origin by half its offset. Tint and alpha share one Color, but their setters change RGB and A
 * separately, so a fade and a tint don't overwrite each other.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Helpers;

namespace Entities
{
    class Sprite : DrawableEntity
    {
        protected bool isStaticScreen = false;
        
        protected Texture2D texture;
        protected Vector2 position, originalPosition;
        protected float rotation;
        protected Vector2 origin;
        protected float scale;
        protected Color color;
        protected bool hasMotionBlur;
        /// <summary>
        /// Holds the texture size at the sprite's position, and in tile mode the source region
        /// passed to Draw.
        /// </summary>
        protected Rectangle area;
        protected bool tileSprite;

        //constructor
        public Sprite(string texturePath, Vector2 position, float depth)
        {
            this.depth = depth;

            texture = GameServices.GetService<ContentManager>().Load<Texture2D>(texturePath);

            this.position = position;
            originalPosition = position;
            this.origin = new Vector2(texture.Width / 2, texture.Height / 2);

            scale = 1;
            rotation = 0.0f;
            color = Color.White;
            hasMotionBlur = false;
            isVisible = true;
            tileSprite = false;

            area = new Rectangle((int)position.X, (int)position.Y, texture.Width, texture.Height);
        }
        public Sprite(Texture2D texture, Vector2 position, float depth)
        {
            this.depth = depth;

            this.texture = texture;

            this.position = position;
            originalPosition = position;
            // Unlike the path constructor, this keeps half pixels, so a 33-pixel-wide texture gets
            // an origin X of 16.5 rather than 16.
            origin = new Vector2(texture.Width / 2f, texture.Height / 2f);

            scale = 1;
            rotation = 0.0f;
            color = Color.White;
            hasMotionBlur = false;
            isVisible = true;
            tileSprite = false;

            area = new Rectangle((int)position.X, (int)position.Y, texture.Width, texture.Height);
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (isVisible)
            {
                if (!tileSprite)
                    spriteBatch.Draw(texture, position, null, color, rotation, origin,
                        scale, SpriteEffects.None, 0);
                else //tile sprite
                {    
                    // Subtracts half of the area offset from the origin; a width of 200 set
                    // through SpriteWidth makes area.X -100, which moves the origin 50 pixels
                    // right.
                    Vector2 newOrigin = origin;
                    newOrigin.X -= area.X / 2;
                    newOrigin.Y -= area.Y / 2;
                
                    spriteBatch.Draw(texture, position, area, color, rotation, newOrigin,
                    scale, SpriteEffects.None, 0);
                }
            }
        }

        public override void Update(float timeInSeconds)
        {
            
        }

        public bool Tile { get { return tileSprite; } set { tileSprite = value; } }
        /// <summary>
        /// Setting 200 stores an X offset of -100 and a Width of 100, so the getter then returns
        /// half the value that was set.
        /// </summary>
        public int SpriteWidth { get { return area.Width; } set { area.X = -(value / 2); area.Width = value / 2; } }
        public int SpriteHeight { get { return area.Height; } set { area.Y = -(value / 2); area.Height = value / 2; } }
        public override bool HasMotionBlur { get { return hasMotionBlur; } set { hasMotionBlur = value; } }
        public override bool IsStaticScreen { get { return isStaticScreen; } set { isStaticScreen = value; }} 
        public float Y { get { return position.Y; } set { position.Y = value; } }
        public float X { get { return position.X; } set { position.X = value; } }
        public Vector2 Position { get { return position; } set { position = value; } }
        /// <summary>
        /// Because the origin is the texture centre, position is already where the centre of an
        /// untiled sprite is drawn.
        /// </summary>
        public Vector2 CentrePosition { get { return position; } }
        public Vector2 OriginalPosition { set { originalPosition = value; position = originalPosition; } }
        /// <summary>
        /// Offsets from the stored original position rather than from the current one, so repeated
        /// calls don't add up.
        /// </summary>
        public Vector2 RelativePosition { set { position = originalPosition + value; } }
        /// <summary>
        /// The alpha byte is left as it is, so a new tint does not undo a fade.
        /// </summary>
        public Color Color { get { return color; } set { color.R = value.R; color.G = value.G; color.B = value.B; } }
        /// <summary>
        /// Input is clamped to 0..1 before it becomes a byte, so 1.3 stores 255 and -0.2 stores 0.
        /// </summary>
        public float Alpha 
        { 
            get { return color.A / 255.0f; } 
            set 
            {
                float clamped = Math.Max(Math.Min(value, 1f), 0f);
                color.A = (byte)((clamped * 255));
            } 
        }
        public float Scale { get { return scale; } set { scale = value; } }
        public float Rotation { get { return rotation; } set { rotation = value; } }
        public override bool IsVisible { set { isVisible = value; } }
        /// <summary>
        /// Moves the rectangle to the current position before returning it, replacing any offset
        /// stored in X and Y.
        /// </summary>
        public Rectangle Area { get { area.X = (int)position.X; area.Y = (int)position.Y; return area; } }

        public string Texture
        {
            set
            {
                // Prepends "Textures/", while the path constructor uses its path as given; origin
                // and area are rebuilt for the new size.
                texture = GameServices.GetService<ContentManager>().Load<Texture2D>("Textures/" + value);
                origin = new Vector2(texture.Width / 2, texture.Height / 2);
                area = new Rectangle((int)position.X, (int)position.Y, texture.Width, texture.Height);
            }
        }
    }
}
