/*
 * Draws a fixed virtual resolution on whatever back buffer the window has: BeginDraw sets a
 * viewport of the virtual aspect ratio, centred with black bars, and getTransformationMatrix maps
 * virtual coordinates onto it. The calibration scale shrinks or grows the picture about the screen
 * centre so that it fits a television's visible area; 1 leaves it unchanged.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Helpers
{
    static class Resolution
    {
        private static GraphicsDeviceManager device;
        private static int virtualWidth = 1280;
        private static int virtualHeight = 720;
        private static float scale = 1f;

        public static void Init(ref GraphicsDeviceManager graphics)
        {
            device = graphics;
        }

        public static void SetVirtualResolution(int width, int height)
        {
            virtualWidth = width;
            virtualHeight = height;
        }

        public static void SetResolution(int width, int height, bool fullScreen)
        {
            device.PreferredBackBufferWidth = width;
            device.PreferredBackBufferHeight = height;
            device.IsFullScreen = fullScreen;
            device.ApplyChanges();
        }

        public static void BeginDraw()
        {
            PresentationParameters pp = device.GraphicsDevice.PresentationParameters;
            float aspect = (float)virtualWidth / virtualHeight;
            int width = pp.BackBufferWidth;
            int height = (int)(width / aspect + 0.5f);
            if (height > pp.BackBufferHeight)
            {
                height = pp.BackBufferHeight;
                width = (int)(height * aspect + 0.5f);
            }
            device.GraphicsDevice.Viewport = new Viewport((pp.BackBufferWidth - width) / 2, (pp.BackBufferHeight - height) / 2, width, height);
        }

        public static Matrix getTransformationMatrix()
        {
            Viewport viewport = device.GraphicsDevice.Viewport;
            Vector3 centre = new Vector3(virtualWidth / 2f, virtualHeight / 2f, 0);
            return Matrix.CreateTranslation(-centre) * Matrix.CreateScale(scale, scale, 1) * Matrix.CreateTranslation(centre) *
                Matrix.CreateScale((float)viewport.Width / virtualWidth, (float)viewport.Height / virtualHeight, 1);
        }

        public static void SetScale(float value)
        {
            scale = value;
        }

        public static float GetScale()
        {
            return scale;
        }
    }
}
