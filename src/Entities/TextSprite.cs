/*
 * A drawable text label that keeps its font, position, tint, scale and rotation and draws its
 * string around an origin set to half the measured text size. By default the position is therefore
 * the text's centre, unless left alignment zeroes the horizontal origin. Once TextNumber is
 * assigned, an integer is also drawn through a SpriteBatch extension.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Entities
{
    class TextSprite : DrawableEntity
    {
        protected string text;
        protected int textNumber;

        protected bool isStaticScreen = false;
        protected SpriteFont font;
        protected Vector2 position;
        protected Single rotation;
        protected Single scale;
        protected Color color;
        protected Vector2 origin;
        protected Boolean alignLeft;

        protected Boolean tileSprite;
        protected Boolean drawNumber = false;
 
        public TextSprite(string fontPath, Vector2 position, float depth, string text)
        {
            this.depth = depth;
            font = Helpers.GameServices.GetService<ContentManager>().Load<SpriteFont>(fontPath);

            this.position = position;
            scale = 1.0f;
            rotation = 0;
            color = Color.White;
            isVisible = true;
            tileSprite = false;

            this.text = text;
            alignLeft = false;
            // Origin is half the measured size, e.g. text measuring 200x30 gets origin (100,15)
            // and is centred on position.
            origin = font.MeasureString(text) / 2;
        }

        public TextSprite(SpriteFont font, Vector2 position, float depth, string text)
        {
            this.depth = depth;
            this.font = font;

            this.position = position;
            scale = 1.0f;
            rotation = 0;
            color = Color.White;
            isVisible = true;
            tileSprite = false;

            this.text = text;
            alignLeft = false;
            origin = font.MeasureString(text) / 2;
        }

        public override void  Draw(SpriteBatch spriteBatch)
        {
 	        // Empty text is skipped, but the number can still draw below.
 	        if (isVisible && text.Length > 0)
            {
                spriteBatch.DrawString(font, text, position, color, rotation, origin, scale, SpriteEffects.None, 0);
            }
            if (isVisible && drawNumber)
            {
                // Only font, number, position and colour are passed here, so rotation, scale and
                // origin are not given to the number.
                Helpers.SpriteBatchExtensions.DrawInt32(spriteBatch, font, textNumber, position, color);
            }
        }

        public override void Update(float timeInSeconds)
        {
        }

        public Boolean Tile { get { return tileSprite; } set { tileSprite = value; } }

        public override Boolean HasMotionBlur { get { return false; } set { } }
        public override Boolean IsStaticScreen { get { return isStaticScreen; } set { isStaticScreen = value; } }
        public float Y { get { return position.Y; } set { position.Y = value; } }
        public float X { get { return position.X; } set { position.X = value; } }
        public Vector2 Position { get { return position; } set { position = value; } }

        public Color Color { get { return color; } set { color = value; } }

        public float Alpha { get { return color.A / 255.0f; }
            set {
                // Alpha is clamped to 0..1 and stored as a byte, e.g. 0.5 becomes 127 (127.5
                // truncated) and -2 becomes 0.
                float alpha = Math.Max( Math.Min( value, 1), 0);
                color.A = (byte)(alpha * 255.0f);
            }
        }
        public float Scale { get { return scale; } set { scale = value; } }

        /// <summary>
        /// Zeroes only the horizontal origin, so the text stays vertically centred; the Text setter
        /// re-applies this, so later text changes stay left-aligned.
        /// </summary>
        public Boolean AlignLeft { set { alignLeft = value; origin.X = 0.0f; } }

        public float Rotation { get { return rotation; } set { rotation = value; } }
        public override Boolean IsVisible { set { isVisible = value; } }
        /// <summary>
        /// Re-measures so the origin follows the new string's size.
        /// </summary>
        public string Text { set { text = value; origin = font.MeasureString(text) / 2; if (alignLeft) origin.X = 0.0f; } }
        /// <summary>
        /// Any assignment turns number drawing on, and nothing in this class turns it off.
        /// </summary>
        public int TextNumber { set { textNumber = value; drawNumber = true; } }
    }
}
