using System;
using Microsoft.Xna.Framework;

namespace AirKnight
{
    /// <summary>
    /// The game draws in a fixed virtual space; this keeps the graphics manager, applies a window size
    /// and full screen, and fits the virtual picture into the window.
    /// </summary>
    static class Resolution
    {
        static GraphicsDeviceManager device;
        static int virtualWidth = 800;
        static int virtualHeight = 480;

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

        /// <summary>
        /// The largest rectangle of the virtual space's shape that fits the back buffer, centred.
        /// </summary>
        public static Rectangle ScreenRectangle()
        {
            int width = device.GraphicsDevice.PresentationParameters.BackBufferWidth;
            int height = device.GraphicsDevice.PresentationParameters.BackBufferHeight;
            float scale = Math.Min(width / (float)virtualWidth, height / (float)virtualHeight);
            int w = (int)(virtualWidth * scale);
            int h = (int)(virtualHeight * scale);
            return new Rectangle((width - w) / 2, (height - h) / 2, w, h);
        }
    }
}
