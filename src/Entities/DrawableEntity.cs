/*
 * Base for entities that draw themselves. The constructor registers the instance with the shared
 * Renderer, and Delete unregisters it before the Entity cleanup, so every subclass stays in the
 * draw list from creation until deletion. Subclasses supply Draw and the motion-blur and
 * static-screen flags, while depth and visibility are stored values that subclasses may override.
 */
using Microsoft.Xna.Framework.Graphics;

namespace Entities
{
    public abstract class DrawableEntity : Entity
    {
        protected bool isVisible;
        protected float depth;

        public DrawableEntity()
        {
            Helpers.GameServices.GetService<Render.Renderer>().AddDrawable(this);
        }

        public override void Delete()
        {
            Helpers.GameServices.GetService<Render.Renderer>().RemoveDrawable(this);
            base.Delete();
        }

        public virtual float Depth
        {
            get 
            { 
                return depth; 
            }
            set 
            { 
                depth = value; 
            }
        }

        public virtual bool IsVisible
        {
            get 
            { 
                return isVisible; 
            }
            set 
            { 
                isVisible = value; 
            }
        }

        public abstract void Draw(SpriteBatch spriteBatch);
        public abstract bool HasMotionBlur { get; set; }
        public abstract bool IsStaticScreen { get; set; }
    }
}
