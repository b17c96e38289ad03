/*
 * Main menu shown over a muted demo run of level 1. Three menus share the screen, the main list,
 * options and credits, and a menu's selection is acted on only while that menu is enabled.
 * Switching between them flips enabled and alpha, so the main list stays dimmed behind an open
 * submenu. Options write straight into the values held by ScreenManager and save them on Back.
 * Leaving sets nextScreen and FadeOut, and the switch happens once the state reads Hidden, where a
 * null nextScreen means quit.
 */
#region Using Statements
using System.Linq;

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
    class MainMenuScreen : Screen
    {
        #region Fields

        ContentManager content;
        Level level;

        KeyboardState now, pre;

        Menu mainMenu, optionsMenu, creditsMenu;

        /// <summary>
        /// Target of the fade-out; null stands for leaving the game.
        /// </summary>
        Screen nextScreen;

        #endregion

        #region Initialization

        public MainMenuScreen()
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

            mainMenu = new Menu(new Vector2(60, 160));
            mainMenu.AddItem("New Game");
            mainMenu.AddItem("Continue");
            mainMenu.AddItem("Options");
            mainMenu.AddItem("Credits");
            mainMenu.AddItem("Exit");

            // After progress past level 1, the cursor starts on Continue, at index 1, instead of
            // New Game.
            if (ScreenManager.playLevel > 1)
                mainMenu.selected = 1;

            creditsMenu = new Menu(new Vector2(100, 320));
            creditsMenu.AddItem("Back");
            // Submenus start disabled and fully transparent, so only the main list shows at first.
            creditsMenu.enabled = false;
            creditsMenu.alpha = 0;

            optionsMenu = new Menu(new Vector2(100, 180));
            // subItems follows the order of these AddItem calls: 0 resolution, 1 full screen, 2
            // sound, 3 music, 4 post processing, 5 Back. Update writes to these indices by number,
            // so adding or moving an item shifts them.
            optionsMenu.AddItem("Resolution", ScreenManager.GetCurrentResText());
            optionsMenu.AddItem("Full Screen", ScreenManager.fullScreen.ToString());
            // Any sound value other than 0 is labelled On.
            string sound = "On";
            if (ScreenManager.sound == 0)
                sound = "Off";
            string music = "On";
            if (ScreenManager.music == 0)
                music = "Off";
            optionsMenu.AddItem("Sound", sound);
            optionsMenu.AddItem("Music", music);
            optionsMenu.AddItem("Post Processing", ScreenManager.postProcess.ToString());
            optionsMenu.AddItem("Back");
            optionsMenu.enabled = false;
            optionsMenu.alpha = 0;

            // Level 1 runs in demo mode with sound volume 0 as the menu backdrop, and both are set
            // before Init.
            level = new Level(ScreenManager, 1);
            level.soundVolume = 0;
            level.demoMode = true;
            level.Init();

            ScreenManager.PlaySong("music0", "menu");

            ScreenManager.Game.ResetElapsedTime();

            now = pre = Keyboard.GetState();
        }

        #endregion

        #region Update and Draw

        public override void Update(GameTime gameTime)
        {
            pre = now;
            now = Keyboard.GetState();


            // The backdrop level keeps playing every frame, including while a submenu is open.
            level.GameplayUpdate(gameTime, now, pre);
            mainMenu.Update(gameTime, ScreenManager);
            optionsMenu.Update(gameTime, ScreenManager);
            creditsMenu.Update(gameTime, ScreenManager);

            // Check if Item Select command or not and where we need to go
       
            string selectText = "";

            // Deal with mainMenu
            if (screenState == Screen.ScreenState.Active && mainMenu.enabled)
            {
                selectText = mainMenu.selectText;
                switch (selectText)
                {
                    // New Game always starts at level 1; Continue below uses playLevel, which
                    // GameplayScreen stores and saves when a level loads.
                    case "New Game":
                        screenState = ScreenState.FadeOut;
                        ScreenManager.loading = true;
                        nextScreen = new GameplayScreen(1);
                        break;
                    case "Continue":
                        screenState = Screen.ScreenState.FadeOut;
                        ScreenManager.loading = true;
                        nextScreen = new GameplayScreen(ScreenManager.playLevel);
                        break;
                    // Exit saves the settings and leaves nextScreen null, which the Hidden branch
                    // turns into Game.Exit.
                    case "Exit":
                        screenState = Screen.ScreenState.FadeOut;
                        nextScreen = null;
                        ScreenManager.SaveSettings();
                        break;
                    case "Options":
                        // The main list is disabled and dimmed to 0.2 while the options show.
                        // Clearing its selectText keeps Options from being handled again once the
                        // list is re-enabled.
                        mainMenu.enabled = false;
                        mainMenu.alpha = 0.2f;
                        
                        optionsMenu.enabled = true;
                        optionsMenu.alpha = 1;
                        mainMenu.selectText = "";

                        // The stored settings are reloaded as the options open.
                        ScreenManager.LoadSettings();
                       
                        break;
                    case "Credits":

                        // Same hand-over as Options, but to the single-item credits menu.
                        mainMenu.enabled = false;
                        mainMenu.alpha = 0.2f;

                        creditsMenu.enabled = true;
                        creditsMenu.alpha = 1;
                        mainMenu.selectText = "";
                        break;
                }
            }

            // Deal with Credits Menu
            if (screenState == Screen.ScreenState.Active && creditsMenu.enabled)
            {
                selectText = creditsMenu.selectText;
                switch (selectText)
                {
                    case "":
                        break;
                    case "Back":
                        mainMenu.enabled = true;
                        mainMenu.alpha = 1;
                        creditsMenu.enabled = false;
                        creditsMenu.alpha = 0;
                        // Select(0) resets the cursor so the credits menu reopens on its first
                        // item.
                        creditsMenu.Select(0);
                        // Go back to main menu
                        break;

                }
                
            }

            // Deal with Options Menu
            if (screenState == Screen.ScreenState.Active && optionsMenu.enabled)
            {
             
                // Right and left differ only on row 0, where resolution steps forward or back. The
                // other rows are two-state values that flip either way.
                if (ScreenManager.IsRightMenu())
                {
                    if (optionsMenu.selected == 0)
                    {
                        ScreenManager.NextResolution();
                        // The label is refreshed from ScreenManager right after the change, so it
                        // shows the value now held there.
                        optionsMenu.subItems[0] = ScreenManager.GetCurrentResText();
                        ScreenManager.MoveCursor();
                    }
                    if (optionsMenu.selected == 1)
                    {
                        ScreenManager.fullScreen = !ScreenManager.fullScreen;
                        optionsMenu.subItems[1] = ScreenManager.fullScreen.ToString();
                        ScreenManager.MoveCursor();
                    }
                    if (optionsMenu.selected == 2)
                    {
                        if (ScreenManager.sound == 1)
                            ScreenManager.sound = 0;
                        else
                            ScreenManager.sound = 1;
                        // Sound and music clear the pending selection instead of calling
                        // MoveCursor; their labels are rebuilt below.
                        optionsMenu.selectText = "";
                    }
                    if (optionsMenu.selected == 3)
                    {
                        // Music is switched through Mute and UnMute rather than by writing the
                        // value; the label below reads ScreenManager.music afterwards.
                        if (ScreenManager.music == 1)
                            ScreenManager.Mute();
                        else
                            ScreenManager.UnMute();
                        optionsMenu.selectText = "";
                    }
                    if (optionsMenu.selected == 4)
                    {
                        ScreenManager.postProcess = !ScreenManager.postProcess;
                        optionsMenu.subItems[4] = ScreenManager.postProcess.ToString();
                        ScreenManager.MoveCursor();
                    }
                }
                if (ScreenManager.IsLeftMenu())
                {
                    if (optionsMenu.selected == 0)
                    {
                        ScreenManager.PreviousResolution();
                        optionsMenu.subItems[0] = ScreenManager.GetCurrentResText();
                        ScreenManager.MoveCursor();
                    }
                    if (optionsMenu.selected == 1)
                    {
                        ScreenManager.fullScreen = !ScreenManager.fullScreen;
                        optionsMenu.subItems[1] = ScreenManager.fullScreen.ToString();
                        ScreenManager.MoveCursor();
                    }
                    if (optionsMenu.selected == 2)
                    {
                        if (ScreenManager.sound == 1)
                            ScreenManager.sound = 0;
                        else
                            ScreenManager.sound = 1;
                        optionsMenu.selectText = "";
                    }
                    if (optionsMenu.selected == 3)
                    {
                        if (ScreenManager.music == 1)
                            ScreenManager.Mute();
                        else
                            ScreenManager.UnMute();
                        optionsMenu.selectText = "";
                    }
                    if (optionsMenu.selected == 4)
                    {
                        ScreenManager.postProcess = !ScreenManager.postProcess;
                        optionsMenu.subItems[4] = ScreenManager.postProcess.ToString();
                        ScreenManager.MoveCursor();
                    }
                }
                // Update sub menu
                // Update Sound/Music Menu
                string sound = "On";
                // Sound and music labels are rebuilt every frame from the current values, however
                // those values were changed.
                if (ScreenManager.sound == 0)
                    sound = "Off";
                optionsMenu.subItems[2] = sound;
                string music = "On";
                if (ScreenManager.music == 0)
                    music = "Off";
                optionsMenu.subItems[3] = music;


                selectText = optionsMenu.selectText;


                switch (selectText)
                {
                    case "":
                        break;
                    case "Back":
                        mainMenu.enabled = true;
                        mainMenu.alpha = 1;
                        optionsMenu.enabled = false;
                        optionsMenu.alpha = 0;
                        // The options cursor returns to the top for next time, and SaveSettings
                        // writes out everything changed while the menu was open.
                        optionsMenu.Select(0);
                        ScreenManager.SaveSettings();

                        // Go back to main menu
                        break;
                }
                
            }

            // Go from mainmenu to game play screen
            if (screenState == ScreenState.Hidden)
            {
                // This screen is removed before the next one is added; with no next screen, the
                // game exits.
                ScreenManager.RemoveScreen(this);
                if (nextScreen == null)
                    ScreenManager.Game.Exit();
                else
                    ScreenManager.AddScreen(nextScreen);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            ScreenManager.GraphicsDevice.Clear(Color.Black);
            // The demo level is drawn first and then faded toward black by 0.3, which dims the
            // moving backdrop under the menu.
            level.Draw();

            // Fade background a little
            ScreenManager.FadeBackBufferToBlack(0.3f);
            
            SpriteBatch sb = ScreenManager.SpriteBatch;

            sb.Begin();

            // Three 20 pixel stripes sit side by side from x 700 to 760, each at 0.4 alpha.
            ScreenManager.SpriteBatch.Draw(ScreenManager.BlankTexture, new Rectangle(700, 0, 20, 480), Color.White * 0.4f);
            ScreenManager.SpriteBatch.Draw(ScreenManager.BlankTexture, new Rectangle(720, 0, 20, 480), Color.Blue * 0.4f);
            ScreenManager.SpriteBatch.Draw(ScreenManager.BlankTexture, new Rectangle(740, 0, 20, 480), Color.Red * 0.4f);

            ScreenManager.DrawShadowString(new Vector2(20, 20), "Air Knight", Color.Yellow, 1f);

            ScreenManager.SpriteBatch.Draw( ScreenManager.BlankTexture,
                        new Rectangle(20, 70, 220, 2), Color.White);
            ScreenManager.SpriteBatch.Draw( ScreenManager.BlankTexture,
                        new Rectangle(20, 420, 220, 2), Color.White);


            ScreenManager.DrawShadowString(new Vector2(20, 440),"www.gamestudio.example", Color.LightBlue, 1, ScreenManager.SmallFont);
               

            // All three menus are drawn every frame; how visible each one is follows from the
            // alpha set when switching, 0 for a closed submenu and 0.2 for the dimmed main list.
            mainMenu.Draw(gameTime, ScreenManager);
            optionsMenu.Draw(gameTime, ScreenManager);
            creditsMenu.Draw(gameTime, ScreenManager);

            // This hint appears only while the options are open.
            if (optionsMenu.enabled)
                ScreenManager.DrawShadowString(new Vector2(100, 390), "Restart a game to apply gfx changes", Color.Yellow, 1, ScreenManager.SmallFont);
            // Print credits
            if (creditsMenu.enabled)
            {
                // The credit lines are drawn only while the credits menu is enabled.
                ScreenManager.DrawShadowString(new Vector2(300, 80), "Credits", Color.LightGreen, 1, ScreenManager.Font);

                ScreenManager.DrawShadowString(new Vector2(300, 180), "Game by Alex Morrow", Color.YellowGreen, 1, ScreenManager.Font);
                ScreenManager.DrawShadowString(new Vector2(300, 220), "Music by Sam Holloway", Color.YellowGreen, 1, ScreenManager.Font);
            }
            sb.End();
        }
        #endregion
    }
}
