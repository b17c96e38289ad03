/*
 * Checks the screen flow and the ScreenManager services through the shared fixture: intro to menu,
 * menu navigation, options and the settings file, exit, messages, music and fade timing. Key
 * presses go through Press, so each is seen as a fresh press on one update and as released on the
 * next. Tests that write the settings file or change resolution, sound or playLevel restore them
 * at the end, because the next test reads the same manager.
 */
using System.IO;
using AirKnight;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace AirKnight.Tests
{
    [Collection("Game")]
    public class ScreenTests
    {
        readonly GameFixture f;
        public ScreenTests(GameFixture fixture) { f = fixture; }

        /// <summary>
        /// Reads a named private Menu from the screen on top by reflection.
        /// </summary>
        Menu Menu(string name) { return GameFixture.Field<Menu>(f.Current, name); }

        [Fact]
        public void TheGameStartsOnTheIntroAndEnterFadesIntoTheMainMenuShowingLoading()
        {
            f.Show(new IntroScreen());
            f.Frames(2);
            f.Press(Keys.Enter);
            // Enter only starts the move: loading is raised while the intro is still the current
            // screen, during its fade.
            Assert.True(f.Manager.loading);
            Assert.IsType<IntroScreen>(f.Current);
            // Thirty updates are one full fade-out, after which the main menu has replaced the
            // intro and loading is cleared.
            f.Updates(30);
            Assert.IsType<MainMenuScreen>(f.Current);
            Assert.False(f.Manager.loading);
        }

        [Fact]
        public void MenuCursorWrapsAtBothEnds()
        {
            Menu menu = new Menu(Vector2.Zero);
            menu.AddItem("A"); menu.AddItem("B"); menu.AddItem("C");
            // An empty previous state makes Up count as a new press rather than a held key.
            f.Manager.lastKeyboardState = new KeyboardState();
            f.Manager.keyboardState = new KeyboardState(Keys.Up);
            menu.Update(new GameTime(), f.Manager);
            // From index 0, Up wraps to the last of the three items, index 2.
            Assert.Equal(2, menu.selected);
            f.Manager.keyboardState = new KeyboardState(Keys.Down);
            menu.Update(new GameTime(), f.Manager);
            // From index 2, Down wraps back to index 0.
            Assert.Equal(0, menu.selected);
        }

        [Fact]
        public void CreditsOpenAndBackClosesThem()
        {
            f.Show(new MainMenuScreen());
            // The fourth main-menu item opens the credits, and the main menu is disabled while
            // they are shown.
            f.Press(Keys.Down, Keys.Down, Keys.Down, Keys.Enter);
            Assert.True(Menu("creditsMenu").enabled);
            Assert.False(Menu("mainMenu").enabled);
            f.Press(Keys.Escape);
            Assert.False(Menu("creditsMenu").enabled);
            Assert.True(Menu("mainMenu").enabled);
        }

        [Fact]
        public void OptionsChangeTheirValuesAndBackSavesThemForTheNextStart()
        {
            f.Show(new MainMenuScreen());
            // The third item opens the options; Right on the first row changes the resolution text
            // to 1024x614.
            f.Press(Keys.Down, Keys.Down, Keys.Enter, Keys.Right);
            Menu options = Menu("optionsMenu");
            Assert.Equal("1024x614", options.subItems[0]);
            f.Press(Keys.Down, Keys.Down, Keys.Left, Keys.Down, Keys.Right, Keys.Down, Keys.Right);
            // Left and Right change the value of the row under the cursor; the test expects the
            // first five values to read 1024x614, False, Off, Off and True.
            Assert.Equal(new[] { "1024x614", "False", "Off", "Off", "True" }, options.subItems.GetRange(0, 5).ToArray());
            // Escape closes the options and saves them to the settings file.
            f.Press(Keys.Escape);
            Assert.False(options.enabled);

            // The in-memory values are put back to other values, so the asserts after this line
            // can only pass if they come from the saved file.
            f.Manager.resolution = 0; f.Manager.sound = 1; f.Manager.music = 1; f.Manager.postProcess = false;
            f.Show(new IntroScreen());
            // The intro applies the saved resolution to the back buffer.
            Assert.Equal(1024, f.Game.GraphicsDevice.PresentationParameters.BackBufferWidth);
            f.Show(new MainMenuScreen());
            Assert.Equal("Off", Menu("optionsMenu").subItems[2]);
            Assert.Equal("True", Menu("optionsMenu").subItems[4]);

            File.Delete(f.Manager.settingsFile);
            // UnMute and SetResolution apply the restored defaults to the audio and the window as
            // well as to the fields.
            f.Manager.resolution = 0; f.Manager.sound = 1; f.Manager.UnMute(); f.Manager.postProcess = false;
            f.Manager.SetResolution();
        }

        [Fact]
        public void SettingsRoundTripAndAMissingFileKeepsTheValues()
        {
            ScreenManager sm = f.Manager;
            File.Delete(sm.settingsFile);
            sm.playLevel = 3; sm.sound = 0; sm.fullScreen = true; sm.resolution = 2;
            // With no settings file, loading leaves every value as it was.
            sm.LoadSettings();
            Assert.Equal(3, sm.playLevel);
            sm.SaveSettings();
            sm.playLevel = 1; sm.sound = 1; sm.fullScreen = false; sm.resolution = 0;
            sm.LoadSettings();
            // After a save and a load, all four values come back; resolution 2 reads as 1280x768.
            Assert.Equal((3, 0, true, "1280x768"), (sm.playLevel, sm.sound, sm.fullScreen, sm.GetCurrentResText()));
            File.Delete(sm.settingsFile);
            sm.playLevel = 1; sm.sound = 1; sm.fullScreen = false; sm.resolution = 0;
        }

        [Fact]
        public void ExitOnTheMainMenuFadesOutAndEndsTheProgram()
        {
            f.Show(new MainMenuScreen());
            f.Press(Keys.Escape);
            // The exit flag is not raised until the main menu's fade-out has finished.
            Assert.False(f.TakeExit());
            f.Updates(30);
            Assert.Empty(f.Manager.screens);
            // TakeExit also clears the flag, so the next RunOneFrame in a later test is not cut
            // short.
            Assert.True(f.TakeExit());
            // Exiting writes the settings file, which is deleted so that it does not change later
            // tests.
            Assert.True(File.Exists(f.Manager.settingsFile));
            File.Delete(f.Manager.settingsFile);
        }

        [Fact]
        public void NewGameAndContinueShowLoadingAndOpenAStage()
        {
            // The cursor starts on "New Game" at stage 1 and on "Continue" past it.
            foreach (int stage in new[] { 1, 2 })
            {
                // At 1, Enter picks New Game; at 2 the cursor is on Continue, and either choice
                // opens stage playLevel.
                f.Manager.playLevel = stage;
                f.Show(new MainMenuScreen());
                f.Press(Keys.Enter);
                Assert.True(f.Manager.loading);
                f.Updates(30);
                Assert.Equal(stage, GameFixture.Field<int>(f.Current, "levelNum"));
                Assert.False(f.Manager.loading);
            }
            File.Delete(f.Manager.settingsFile);
            f.Manager.playLevel = 1;
        }

        [Fact]
        public void MessagesRiseFadeAndGoWhileTheFpsFigureCounts()
        {
            f.Show(new GameplayScreen(1));
            f.Manager.AddMessage("Energy +25");
            Message message = f.Manager.messages[0];
            float y = GameFixture.Field<Vector2>(message, "position").Y;
            f.Frames(40);
            Assert.True(GameFixture.Field<Vector2>(message, "position").Y < y);
            // The test expects lifeTime to still read 60 after 40 frames, while the message has
            // moved upward and frameRate is above zero.
            Assert.Equal(60, message.lifeTime);
            Assert.True(f.Manager.frameRate > 0);
            // Sixty manager updates remove the message.
            f.Updates(60);
            Assert.Empty(f.Manager.messages);
        }

        [Fact]
        public void PlaySongKeepsTheSameSongAndSwitchesToAnother()
        {
            f.Manager.PlaySong("music0", "menu");
            SongLoader first = GameFixture.Field<SongLoader>(f.Manager, "songLoader");
            // Asking for the song already playing keeps the same loader.
            f.Manager.PlaySong("music0", "menu");
            Assert.Same(first, GameFixture.Field<SongLoader>(f.Manager, "songLoader"));
            f.Manager.Mute();
            f.Manager.PlaySong("music1", "music1");
            SongLoader second = GameFixture.Field<SongLoader>(f.Manager, "songLoader");
            Assert.Equal("music1", second.currentSong);
            // A song started while muted starts at volume 0, and UnMute brings it to full volume.
            Assert.Equal(0, second.gameMusicInstance.Volume);
            f.Manager.UnMute();
            Assert.Equal(1, second.gameMusicInstance.Volume);
        }

        [Fact]
        public void AFadeOutEndsHiddenUnderFullBlackAndAFadeInEndsActive()
        {
            Screen screen = new BaseScreen();
            // A new screen fades in over 30 steps and ends Active with alpha 0, which is why Show
            // waits 31 updates.
            for (int c = 0; c < 30; c++) screen.UpdateFades(new GameTime());
            Assert.Equal((Screen.ScreenState.Active, 0f), (screen.screenState, screen.alpha));
            screen.screenState = Screen.ScreenState.FadeOut;
            // A fade-out takes 30 steps as well; after 29 the screen is still fading.
            for (int c = 0; c < 29; c++) screen.UpdateFades(new GameTime());
            Assert.Equal(Screen.ScreenState.FadeOut, screen.screenState);
            screen.UpdateFades(new GameTime());
            // On the 30th step the screen is Hidden, with alpha 1, fully black.
            Assert.Equal((Screen.ScreenState.Hidden, 1f), (screen.screenState, screen.alpha));
        }
    }
}
