/*
 * Frame counts draws and Update gathers game time. Once a second has gathered, the count becomes
 * frameRate and a new count starts.
 */
using Microsoft.Xna.Framework;

namespace AirKnight
{
    /// <summary>
    /// Counts the frames drawn in each second.
    /// </summary>
    static class FPSCounter
    {
        public static int frameRate;
        static int frameCount;
        static double elapsed;

        public static void Update(GameTime gameTime)
        {
            elapsed += gameTime.ElapsedGameTime.TotalSeconds;
            if (elapsed >= 1)
            {
                // Subtracting keeps the overshoot: 1.02 s leaves 0.02 s toward the next second.
                elapsed -= 1;
                frameRate = frameCount;
                frameCount = 0;
            }
        }

        public static void Frame()
        {
            frameCount++;
        }
    }
}
