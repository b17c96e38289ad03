/*
 * Runs one numbered level: it feeds the level keyboard state each frame, draws the HUD over it,
 * and handles pausing, death and clearing the stage. Update shifts the keyboard snapshots and
 * checks for completion, death and the pause key. It then either advances the level or drives the
 * pause menu. Every exit from this screen stores a target in nextScreen and sets FadeOut; once the
 * state reads Hidden, the target is added and this screen removed. The counters count, pauseCount
 * and completeCount drive the fades drawn in Draw.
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
    class GameplayScreen : Screen
    {
        #region Fields

        ContentManager content;
        Menu gameplayMenu;
        Level level;
        int count;
        int levelNum;
        bool isPaused;
        int pauseCount;
        int completeCount;
        Screen nextScreen;

        KeyboardState now, pre;

        #endregion

        #region Initialization


        /// <summary>
        /// num is the level number handed to Level; Update moves on to num + 1 while num is below
        /// 3.
        /// </summary>
        public GameplayScreen(int num)
        {
            levelNum = num;
            screenState = ScreenState.FadeIn;
        }

        public override void Unload()
        {
            content.Unload();
        }

        public override void LoadContent()
        {
            if (content == null)
                content = new ContentManager(ScreenManager.Game.Services, "Content");

            level = new Level(ScreenManager, levelNum);
            // Recording and saving the level number here lets the main menu's Continue reopen this
            // level later.
            ScreenManager.playLevel = levelNum;
            ScreenManager.SaveSettings();
            level.Init();

            gameplayMenu = new Menu(new Vector2(60, 160));
            gameplayMenu.AddItem("Resume Game");
            gameplayMenu.AddItem("Restart Level");
            gameplayMenu.AddItem("Main Menu");

            ScreenManager.PlaySong("music1", "music1");

            // Resetting elapsed time keeps the loading time from counting as one long first frame.
            ScreenManager.Game.ResetElapsedTime();

            // Seeding both snapshots with the same state means the first Update sees no key as
            // newly pressed.
            now = pre = Keyboard.GetState();
        }
        #endregion

        #region Update and Draw

        public override void Update(GameTime gameTime)
        {
            // pre must take the old now before now is refreshed, so the level can compare the two
            // for key edges.
            pre = now;
            now = Keyboard.GetState();

            // Check if Level complete, goto next Level, after Key is press   
            if ((ScreenManager.IsFireButtonPress()) 
                    && (level.isCompleted) && screenState == ScreenState.Active)
            {
                ScreenManager.loading = true;
                screenState = ScreenState.FadeOut;
                // Levels chain upward until 3: clearing level 2 opens GameplayScreen(3), and
                // clearing level 3 returns to the main menu.
                if (levelNum < 3)
                    nextScreen = new GameplayScreen(levelNum + 1);
                else
                    nextScreen = new MainMenuScreen();
            }


            // If player destroyed, load game Menu, disable playing
            if ((level.deadCount == 0) && (!isPaused))
            {
                // Moving deadCount off zero makes this branch fire once, when the count reaches
                // zero, instead of reopening the menu every frame.
                level.deadCount = -100;
                isPaused = true;
                gameplayMenu.Select(1); // Point cursor to Restart Level selection
            }

            // Check if Escape Key pressed to pause the game
            if ((ScreenManager.IsPauseGame()) && !level.isCompleted)
            {
                // The pause key is ignored once the stage is cleared, so the completion display is
                // not covered by the menu.
                isPaused = !isPaused;
                if (isPaused)
                {
                    pauseCount = 0;
                }
                else
                {
                    // Without this reset, the time spent paused could arrive as one large elapsed
                    // step on the next frame.
                    ScreenManager.Game.ResetElapsedTime();
                }
            }

            // Count frames to display "Stage Clear" message
            if (level.isCompleted && completeCount < 10)
                completeCount++;

            // Stop updating while paused
            if (!isPaused)
            {
                // count advances only while playing, so the level-name fade in Draw holds still
                // during a pause.
                count++;
                level.GameplayUpdate(gameTime, pre, now);
            }
            else
            {
                if (pauseCount < 10)
                    pauseCount++;
                gameplayMenu.Update(gameTime, ScreenManager);
                // Selections act only while Active, so a choice already taken is not repeated
                // during the fade-out that follows.
                if (screenState == Screen.ScreenState.Active)
                {
                    switch (gameplayMenu.selectText)
                    {
                        case "":
                            break;
                        case "Restart Level":
                            screenState = ScreenState.FadeOut;
                            nextScreen = new GameplayScreen(levelNum);
                            ScreenManager.loading = true;
                            break;
                        case "Main Menu":
                            ScreenManager.loading = true;
                            screenState = ScreenState.FadeOut;
                            nextScreen = new MainMenuScreen();
                            break;
                        case "Resume Game":
                            // selectText is cleared on resume so the same choice is not read again
                            // the next time the menu is shown.
                            isPaused = false;
                            ScreenManager.Game.ResetElapsedTime();
                            gameplayMenu.selectText = "";
                            break;
                    }
                }
            }
            
            if (screenState == Screen.ScreenState.Hidden)
            {
                ScreenManager.AddScreen(nextScreen);
                ScreenManager.RemoveScreen(this);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            ScreenManager.GraphicsDevice.Clear(Color.Black);

            // Draw playfield
            level.Draw();

            ScreenManager.SpriteBatch.Begin();

            // Print Label
            Vector2 pos = new Vector2(330, 200);

            // The level name fades over 150 played frames: alpha climbs by 0.04 per frame to 0.96
            // at count 24, stays 1 from 25 to 125, then falls as (150 - count) * 0.04, for example
            // 0.8 at count 130, and is not drawn from 150 on.
            if (count < 25)
                ScreenManager.DrawShadowString(pos, level.levelName, Color.White, count * 0.04f);

            if ((count <= 125) && (count >= 25))
                ScreenManager.DrawShadowString(pos, level.levelName, Color.White, 1);

            if ((count > 125) && (count < 150))
                ScreenManager.DrawShadowString(pos, level.levelName, Color.White, (150 - count) * 0.04f);

            // White Energy Box
            ScreenManager.DrawShadowString(new Vector2(15, 445), "E: ", Color.GhostWhite, 1, ScreenManager.SmallFont);
            // The white box is 4 pixels wider and taller than the black one inside it, leaving a 2
            // pixel frame. The red bar's width is the current energy, so with maxEnergy 100 and
            // energy 50 it fills half.
            ScreenManager.SpriteBatch.Draw(ScreenManager.BlankTexture, new Rectangle(38,453, level.chopper.maxEnergy + 4, 14), Color.White);
            // Black box
            ScreenManager.SpriteBatch.Draw(ScreenManager.BlankTexture, new Rectangle(40, 455, level.chopper.maxEnergy, 10), Color.Black);
            // Red bar
            ScreenManager.SpriteBatch.Draw(ScreenManager.BlankTexture, new Rectangle(40, 455, level.chopper.energy, 10), Color.Red);

            // Print messages 
            foreach (Message message in ScreenManager.messages)
                message.Draw(gameTime, ScreenManager);

            // If paused draw Menu
            if (isPaused)
            {
                // pauseCount stops at 10, so the black overlay reaches 0.3 alpha and the title
                // reaches full opacity after ten paused frames.
                ScreenManager.SpriteBatch.Draw(ScreenManager.BlankTexture, new Rectangle(0, 0, 800, 480), Color.Black * (pauseCount * 0.03f));
                if (!level.chopper.isDead)
                    ScreenManager.DrawShadowString(new Vector2(20, 60), "Game Paused", Color.Yellow, pauseCount * 0.1f);
                else
                    ScreenManager.DrawShadowString(new Vector2(20, 60), "You Died", Color.Yellow, pauseCount * 0.1f);
                gameplayMenu.Draw(gameTime, ScreenManager);
            }

            if (level.isCompleted)
            {
                // completeCount stops at 10, where the red band is 220 pixels wide at 0.4 alpha
                // and both texts are fully opaque.
                ScreenManager.SpriteBatch.Draw(ScreenManager.BlankTexture, new Rectangle(40, 0, 22 * completeCount, 480), Color.Red * 0.4f * (completeCount * 0.1f));
                ScreenManager.DrawShadowString(new Vector2(280, 160), "Stage Clear", Color.Yellow, completeCount * 0.1f);
                ScreenManager.DrawShadowString(new Vector2(280, 320), "Hit FIRE To Continue", Color.White, completeCount * 0.1f);
            }

            // Draw FPS
            ScreenManager.DrawShadowString(new Vector2(700, 5), "FPS: " + ScreenManager.frameRate.ToString(), Color.GhostWhite, 1, ScreenManager.SmallFont);
       
            ScreenManager.SpriteBatch.End();
        }

        #endregion
    }
}
