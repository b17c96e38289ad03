using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

using VoxyEngine;

namespace AirKnight
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class AirKnight : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;

        /// <param name="editLevel">A stage number opens the level editor for it in place of the intro.</param>
        public AirKnight(int editLevel = 0)
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";

            // Resolution.Init receives the manager by ref, so it has to run after the manager is
            // created. Everything after it is laid out in an 800x480 virtual space.
            Resolution.Init(ref graphics);
            Resolution.SetVirtualResolution(800, 480);

            // The screen manager is a game component, so base.Update and base.Draw drive it. The
            // intro screen is pushed here, before Initialize runs.
            ScreenManager sm = new ScreenManager(this);
            Components.Add(sm);
            sm.AddScreen(editLevel > 0 ? (Screen)new LevelEditorScreen(editLevel) : new IntroScreen());
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            FPSCounter.Update(gameTime);

            base.Update(gameTime);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            // Clearing before base.Draw lets the screen manager draw on top. The blue shows only
            // where no screen covers it.
            GraphicsDevice.Clear(Color.CornflowerBlue);
            FPSCounter.Frame();

            base.Draw(gameTime);
        }
    }
}
