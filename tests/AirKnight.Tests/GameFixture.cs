using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using AirKnight;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AirKnight.Tests
{
    /// <summary>
    /// One game for all tests (OpenAL works only for the first game in a process). Keys are pressed
    /// through MonoGame's own keyboard list, so the screen manager reads them as it reads real keys.
    /// </summary>
    public class GameFixture : IDisposable
    {
        public global::AirKnight.AirKnight Game;
        public ScreenManager Manager;
        static readonly List<Keys> keys = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        public GameFixture()
        {
            Game = new global::AirKnight.AirKnight();
            Game.IsFixedTimeStep = false;
            Manager = Game.Components.OfType<ScreenManager>().Single();
            Manager.settingsFile = Path.Combine(Path.GetTempPath(), "airknight-tests-settings.txt");
            File.Delete(Manager.settingsFile);
            Game.RunOneFrame();
        }

        public void Dispose()
        {
            Game.Dispose();
        }

        /// <summary>Frames updated and drawn, as the game runs them.</summary>
        public void Frames(int count)
        {
            for (int c = 0; c < count; c++)
                Game.RunOneFrame();
        }

        /// <summary>Updates of the screen manager alone, for long waits.</summary>
        public void Updates(int count)
        {
            for (int c = 0; c < count; c++)
                Manager.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1 / 60.0)));
        }

        public void Hold(Keys key) { keys.Add(key); }
        public void Release() { keys.Clear(); }

        public void Press(params Keys[] sequence)
        {
            foreach (Keys key in sequence)
            {
                Hold(key);
                Updates(1);
                Release();
                Updates(1);
            }
        }

        /// <summary>Makes screen the only one, as if the game had just opened it, and lets it fade in.</summary>
        public T Show<T>(T screen) where T : Screen
        {
            Release();
            foreach (Screen s in Manager.screens.ToArray())
                Manager.RemoveScreen(s);
            Manager.messages.Clear();
            Manager.AddScreen(screen);
            Updates(31);
            return screen;
        }

        public Screen Current { get { return Manager.screens.Single(); } }

        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).GetValue(owner);
        }

        /// <summary>Game.Exit only raises the game's flag under RunOneFrame; this reads and clears it.</summary>
        public bool TakeExit()
        {
            FieldInfo flag = typeof(Game).GetField("_shouldExit", BindingFlags.NonPublic | BindingFlags.Instance);
            bool exiting = (bool)flag.GetValue(Game);
            flag.SetValue(Game, false);
            typeof(Game).GetField("_suppressDraw", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Game, false);
            return exiting;
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}
