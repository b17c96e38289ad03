/*
 * A placeholder screen that creates its own content manager when first loaded and, each frame,
 * clears to black and draws a red caption over a thin yellow bar.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

using VoxyEngine;

namespace AirKnight
{
    class BaseScreen: Screen
    {
        ContentManager content;

        public BaseScreen()
        {

        }

        public override void Unload()
        {
            content.Unload();
        }

        public override void LoadContent()
        {
            // The manager is created only once, so later LoadContent calls reuse it.
            if (content == null)
                content = new ContentManager(ScreenManager.Game.Services, "Content");

            // Resetting elapsed time keeps the time spent loading from counting as one long frame.
            ScreenManager.Game.ResetElapsedTime();
        }

        public override void Draw(GameTime gameTime)
        {
            ScreenManager.GraphicsDevice.Clear(Color.Black);

            var sb = ScreenManager.SpriteBatch;
            sb.Begin();
            sb.DrawString(ScreenManager.Font, "This is a Base Screen", Vector2.Zero, Color.Red);
            sb.Draw(ScreenManager.BlankTexture, new Rectangle(50, 40, 200, 2), Color.Yellow);
            sb.End();
        }
    }
}
