/*
 * LoadContent makes the shared batch, fonts, sounds and the 800x480 target, then loads every
 * screen added before it. Screens added later load as AddScreen adds them. Each Update first moves
 * the current keyboard and pad states into the last-state fields and reads new ones, so the menu
 * and fire queries answer for that frame; it then updates each screen and the messages. Draw
 * renders the screens in list order into gameRtg, darkening the fading ones, and stretches the
 * result into the window at Resolution.ScreenRectangle. The settings fields feed SaveSettings,
 * LoadSettings and the resolution list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace AirKnight
{
    /// <summary>
    /// Runs the screens: loads and unloads them, reads the input once a frame, draws them into the
    /// 800x480 gameRtg and scales that into the window. It also keeps the messages, the music, the
    /// menu sounds and the saved settings.
    /// </summary>
    public class ScreenManager : DrawableGameComponent
    {
        /// <summary>
        /// List order is draw order: later screens are drawn over earlier ones, and they are
        /// updated after them.
        /// </summary>
        internal List<Screen> screens = new List<Screen>();
        /// <summary>
        /// Update drops a message once its lifeTime equals 0.
        /// </summary>
        public List<Message> messages = new List<Message>();
        /// <summary>
        /// This stays false until LoadContent runs, and it decides whether AddScreen loads a screen
        /// at once.
        /// </summary>
        bool isLoaded;

        ContentManager content;
        public SpriteBatch SpriteBatch;
        public SpriteFont Font;
        public SpriteFont SmallFont;
        public Texture2D BlankTexture;
        /// <summary>
        /// PreserveContents keeps what is drawn here when another target is set in the middle of a
        /// frame, as VoxelRender.BeginShadows does.
        /// </summary>
        public RenderTarget2D gameRtg;

        SoundEffect selectSound;
        SoundEffect moveSound;
        SongLoader songLoader;

        /// <summary>
        /// While this is true, Draw puts a Loading... label over the picture; each finished screen
        /// load clears it.
        /// </summary>
        public bool loading;
        public PlayerIndex playerIndex = PlayerIndex.One;
        /// <summary>
        /// The previous frame's states let IsNewKey and IsNewButton see a press only on the frame
        /// it starts.
        /// </summary>
        public KeyboardState keyboardState, lastKeyboardState;
        public GamePadState gamePadState, lastGamePadState;

        // Settings. sound and music are 1 for on and 0 for off, and serve as volumes.
        public int playLevel = 1;
        public int sound = 1;
        public int music = 1;
        public bool fullScreen;
        public bool postProcess;
        /// <summary>
        /// This is an index into resolutions. GetCurrentResText and SetResolution need it in 0 to
        /// 2, and NextResolution and PreviousResolution keep it there by wrapping.
        /// </summary>
        public int resolution;
        public string settingsFile = Path.Combine(AppContext.BaseDirectory, "settings.txt");
        /// <summary>
        /// Each size is close to the 5:3 shape of gameRtg, so ScreenRectangle leaves little or no
        /// border at any of them.
        /// </summary>
        static readonly Point[] resolutions = { new Point(800, 480), new Point(1024, 614), new Point(1280, 768) };

        public ScreenManager(Game game)
            : base(game)
        {
        }

        public int frameRate
        {
            get { return FPSCounter.frameRate; }
        }

        protected override void LoadContent()
        {
            content = new ContentManager(Game.Services, "Content");
            SpriteBatch = new SpriteBatch(GraphicsDevice);
            Font = content.Load<SpriteFont>("Font");
            SmallFont = content.Load<SpriteFont>("SmallFont");
            selectSound = content.Load<SoundEffect>("menuSelect");
            moveSound = content.Load<SoundEffect>("menuMove");
            // A 1x1 white pixel: tinted by the draw colour and stretched, it fills rectangles in
            // any colour.
            BlankTexture = new Texture2D(GraphicsDevice, 1, 1);
            BlankTexture.SetData(new[] { Color.White });
            // The 24-bit depth buffer serves the voxel meshes, which VoxelRender draws with depth
            // testing.
            gameRtg = new RenderTarget2D(GraphicsDevice, 800, 480, false, SurfaceFormat.Color, DepthFormat.Depth24, 0, RenderTargetUsage.PreserveContents);

            // This is set before the loop, so a screen that adds another from its LoadContent gets
            // it loaded by AddScreen. The loop walks a copy, so that new screen is not loaded
            // twice.
            isLoaded = true;
            foreach (Screen screen in screens.ToArray())
                LoadScreen(screen);
        }

        #region Screens
        public void AddScreen(Screen screen)
        {
            // This is set before loading, so the screen can reach the manager from its
            // LoadContent.
            screen.ScreenManager = this;
            screens.Add(screen);
            // A screen added before the manager has its own content is loaded in LoadContent.
            if (isLoaded)
                LoadScreen(screen);
        }

        void LoadScreen(Screen screen)
        {
            screen.LoadContent();
            loading = false;
        }

        public void RemoveScreen(Screen screen)
        {
            screen.Unload();
            screens.Remove(screen);
        }

        public void AddMessage(string text)
        {
            messages.Add(new Message(text));
        }

        public override void Update(GameTime gameTime)
        {
            // The states shift before the new read, once a frame. A second call in one frame would
            // make last equal current and hide every new press.
            lastKeyboardState = keyboardState;
            keyboardState = Keyboard.GetState();
            lastGamePadState = gamePadState;
            gamePadState = GamePad.GetState(playerIndex);

            // Screens add and remove screens from their own Update, so a copy is walked.
            foreach (Screen screen in screens.ToArray())
            {
                screen.UpdateFades(gameTime);
                screen.Update(gameTime);
            }

            foreach (Message message in messages)
                message.Update(gameTime);
            messages.RemoveAll(m => m.lifeTime == 0);
        }

        public override void Draw(GameTime gameTime)
        {
            GraphicsDevice.SetRenderTarget(gameRtg);
            GraphicsDevice.Clear(Color.Black);
            foreach (Screen screen in screens)
            {
                screen.Draw(gameTime);
                // alpha is the strength of the black layer over a fading screen.
                if (screen.screenState == Screen.ScreenState.FadeIn || screen.screenState == Screen.ScreenState.FadeOut)
                    FadeBackBufferToBlack(screen.alpha);
            }
            // (640, 440) is near the lower right of the 800x480 picture.
            if (loading)
            {
                SpriteBatch.Begin();
                DrawShadowString(new Vector2(640, 440), "Loading...", Color.White, 1, SmallFont);
                SpriteBatch.End();
            }

            GraphicsDevice.SetRenderTarget(null);
            // This clear leaves black bars wherever the fitted picture does not reach the window.
            GraphicsDevice.Clear(Color.Black);
            SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque);
            // For a 1920x1080 window the scale is min(2.4, 2.25) = 2.25, giving 1800x1080 at X 60.
            SpriteBatch.Draw(gameRtg, Resolution.ScreenRectangle(), Color.White);
            SpriteBatch.End();
        }
        #endregion

        #region Drawing helpers
        /// <summary>
        /// Covers the whole 800x480 picture with black at alpha, with its own Begin and End.
        /// </summary>
        public void FadeBackBufferToBlack(float alpha)
        {
            SpriteBatch.Begin();
            // alpha 0 leaves the picture unchanged; 1 covers it fully in black.
            SpriteBatch.Draw(BlankTexture, new Rectangle(0, 0, 800, 480), Color.Black * alpha);
            SpriteBatch.End();
        }

        /// <summary>
        /// Draws text over a dark shadow, both scaled by alpha, inside the caller's Begin and End.
        /// </summary>
        public void DrawShadowString(Vector2 position, string text, Color color, float alpha)
        {
            DrawShadowString(position, text, color, alpha, Font);
        }

        public void DrawShadowString(Vector2 position, string text, Color color, float alpha, SpriteFont font)
        {
            // The shadow sits 2 pixels down and right, at 60 percent black times alpha.
            SpriteBatch.DrawString(font, text, position + new Vector2(2, 2), Color.Black * 0.6f * alpha);
            SpriteBatch.DrawString(font, text, position, color * alpha);
        }
        #endregion

        #region Input
        bool IsNewKey(Keys key)
        {
            return keyboardState.IsKeyDown(key) && lastKeyboardState.IsKeyUp(key);
        }

        bool IsNewButton(Buttons button)
        {
            return gamePadState.IsButtonDown(button) && lastGamePadState.IsButtonUp(button);
        }

        public bool IsEnterMenu()
        {
            return IsNewKey(Keys.Enter) || IsNewButton(Buttons.A) || IsNewButton(Buttons.Start);
        }

        public bool IsBackMenu()
        {
            // Escape also satisfies IsPauseGame, so one press answers both.
            return IsNewKey(Keys.Escape) || IsNewButton(Buttons.B);
        }

        public bool IsUpMenu()
        {
            return IsNewKey(Keys.Up) || IsNewButton(Buttons.DPadUp) || IsNewButton(Buttons.LeftThumbstickUp);
        }

        public bool IsDownMenu()
        {
            return IsNewKey(Keys.Down) || IsNewButton(Buttons.DPadDown) || IsNewButton(Buttons.LeftThumbstickDown);
        }

        public bool IsLeftMenu()
        {
            return IsNewKey(Keys.Left) || IsNewButton(Buttons.DPadLeft) || IsNewButton(Buttons.LeftThumbstickLeft);
        }

        public bool IsRightMenu()
        {
            return IsNewKey(Keys.Right) || IsNewButton(Buttons.DPadRight) || IsNewButton(Buttons.LeftThumbstickRight);
        }

        public bool IsPauseGame()
        {
            return IsNewKey(Keys.Escape) || IsNewButton(Buttons.Start);
        }

        public bool IsFireButton()
        {
            // This reads held state, not a press edge: it is true on every frame the key or button
            // stays down.
            return keyboardState.IsKeyDown(Keys.Space) || gamePadState.IsButtonDown(Buttons.A) || gamePadState.IsButtonDown(Buttons.RightTrigger);
        }

        public bool IsFireButtonPress()
        {
            return IsNewKey(Keys.Space) || IsNewButton(Buttons.A) || IsNewButton(Buttons.RightTrigger);
        }

        /// <summary>
        /// The arrow keys, or else the pad's left stick: X right positive, Y up positive.
        /// </summary>
        public Vector2 GetInput()
        {
            // Keys override the stick per axis. With Left and Right both held, Right wins, and
            // Down beats Up, because they are checked last.
            Vector2 input = gamePadState.ThumbSticks.Left;
            if (keyboardState.IsKeyDown(Keys.Left)) input.X = -1;
            if (keyboardState.IsKeyDown(Keys.Right)) input.X = 1;
            if (keyboardState.IsKeyDown(Keys.Up)) input.Y = 1;
            if (keyboardState.IsKeyDown(Keys.Down)) input.Y = -1;
            return input;
        }
        #endregion

        #region Sound and music
        public void SelectCursor()
        {
            // sound serves as the volume, so 0 plays silently.
            selectSound.Play(sound, 0, 0);
        }

        public void MoveCursor()
        {
            moveSound.Play(sound, 0, 0);
        }

        public void PlaySong(string songFile, string songName)
        {
            // Asking for the song already playing keeps it going without a restart.
            if (songLoader != null && songLoader.currentSong == songName)
                return;
            if (songLoader != null)
                songLoader.Dispose();
            songLoader = new SongLoader(Game.Services, songFile, songName);
            // A song started while muted plays at volume 0.
            songLoader.gameMusicInstance.Volume = music;
            songLoader.gameMusicInstance.Play();
        }

        public void Mute()
        {
            music = 0;
            if (songLoader != null)
                songLoader.gameMusicInstance.Volume = 0;
        }

        public void UnMute()
        {
            music = 1;
            if (songLoader != null)
                songLoader.gameMusicInstance.Volume = 1;
        }
        #endregion

        #region Settings
        /// <summary>
        /// The settings file holds one value a line: playLevel, sound, music, fullScreen, postProcess
        /// and the resolution's index.
        /// </summary>
        public void SaveSettings()
        {
            // bool.ToString writes True or False, which bool.Parse reads back.
            File.WriteAllLines(settingsFile, new[] { playLevel.ToString(), sound.ToString(), music.ToString(),
                fullScreen.ToString(), postProcess.ToString(), resolution.ToString() });
        }

        public void LoadSettings()
        {
            // Without a file, the field defaults stay.
            if (!File.Exists(settingsFile))
                return;
            string[] lines = File.ReadAllLines(settingsFile);
            // Lines are read in the order SaveSettings writes them.
            playLevel = int.Parse(lines[0]);
            sound = int.Parse(lines[1]);
            music = int.Parse(lines[2]);
            fullScreen = bool.Parse(lines[3]);
            postProcess = bool.Parse(lines[4]);
            resolution = int.Parse(lines[5]);
        }

        public string GetCurrentResText()
        {
            return resolutions[resolution].X + "x" + resolutions[resolution].Y;
        }

        public void NextResolution()
        {
            resolution = (resolution + 1) % resolutions.Length;
        }

        public void PreviousResolution()
        {
            // Length is added before subtracting because C# % keeps a negative sign: from 0 this
            // gives (0 + 3 - 1) % 3 = 2, not -1.
            resolution = (resolution + resolutions.Length - 1) % resolutions.Length;
        }

        public void SetResolution()
        {
            // This applies the chosen size and full screen; Draw then fits gameRtg into the new
            // window.
            Resolution.SetResolution(resolutions[resolution].X, resolutions[resolution].Y, fullScreen);
        }
        #endregion
    }
}
