/*
 * Title screen that waits for a start input. LoadContent loads the stored settings and applies the
 * resolution, and Update watches all four gamepads and the keyboard. When a start is seen, it
 * plays the menu music and fades out before handing over to the main menu.
 */
#region Using Statements

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
#endregion

namespace AirKnight
{
    class IntroScreen : Screen
    {
        #region Fields

        ContentManager content;

        int count;

        #endregion

        #region Initialization

        public IntroScreen()
        {
        }

        public override void Unload()
        {
            content.Unload();
        }

        public override void LoadContent()
        {
            if (content == null)
                content = new ContentManager(ScreenManager.Game.Services, "Content");

            // Settings are loaded before SetResolution so the resolution applied is the stored
            // one.
            ScreenManager.LoadSettings();
            ScreenManager.SetResolution();

            ScreenManager.Game.ResetElapsedTime();
        }

        #endregion

        #region Update and Draw

        public override void Update(GameTime gameTime)
        {
            count++;

            // Check if any controller is connected
            for (PlayerIndex pI = PlayerIndex.One; pI <= PlayerIndex.Four; pI++)
            {
                GamePadState gamePadState = GamePad.GetState(pI);

                // Detect what controller is connected
                if (gamePadState.Buttons.Start == ButtonState.Pressed || gamePadState.Buttons.A == ButtonState.Pressed)
                {
                    // The pad that pressed is kept as the player's controller; the keyboard path
                    // below leaves playerIndex unchanged.
                    ScreenManager.playerIndex = pI;
                    ScreenManager.SelectCursor();
                    ScreenManager.PlaySong("music0", "menu");

                    ScreenManager.loading = true;
                    screenState = ScreenState.FadeOut;
                }

            }
            // Waiting for ENTER button
            if (ScreenManager.IsEnterMenu())
            {
                ScreenManager.SelectCursor();
                ScreenManager.PlaySong("music0", "menu");
                
                ScreenManager.loading = true;
                screenState = ScreenState.FadeOut;
            }

            // When the fade-out has finished, this screen is removed and the main menu takes its
            // place.
            if (screenState == ScreenState.Hidden)
            {
                ScreenManager.RemoveScreen(this);
                ScreenManager.AddScreen(new MainMenuScreen());
            }
        }

        public override void Draw(GameTime gameTime)
        {
            ScreenManager.GraphicsDevice.Clear(Color.White);

            SpriteBatch sb = ScreenManager.SpriteBatch;
            sb.Begin();

            sb.DrawString(ScreenManager.Font, "--- Air Knight ---", new Vector2(270, 170), Color.Black);
            sb.DrawString(ScreenManager.SmallFont, "alpha version", new Vector2(335, 210), Color.Red);
            sb.DrawString(ScreenManager.SmallFont, "The Alpha version lacks some gameplay features, which are still in development", new Vector2(60, 440), Color.Black);

            sb.DrawString(ScreenManager.SmallFont, "Press Enter to Start", new Vector2(310, 300), Color.Lime);
            sb.DrawString(ScreenManager.SmallFont, "OR", new Vector2(385, 323), Color.Black);
            sb.DrawString(ScreenManager.SmallFont, "Push START button on XBOX controller", new Vector2(240, 340), Color.Blue);

            sb.End();
            // Fade background when post processing is enabled
            if (ScreenManager.postProcess)
                ScreenManager.FadeBackBufferToBlack(0.4f);
            
        }


        #endregion
    }
}
