/*
 * Runs one stage at a time through the shared fixture. Stage shows a GameplayScreen, reads its
 * private level by reflection and lets it run. Each test then places pieces or enemies into that
 * live level, holds keys and counts updates before it checks energies, shots, camera scroll,
 * messages and menus. Camera, Shots and Paused read whatever screen and level were set last. Tests
 * that change playLevel or write the settings file delete the file and reset playLevel at the end,
 * because every later test shares the same manager.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AirKnight;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using VoxyEngine;
using Xunit;

namespace AirKnight.Tests
{
    /// <summary>
    /// All three test classes join the "Game" collection, so they share the one fixture game and
    /// run one after another.
    /// </summary>
    [Collection("Game")]
    public class GameplayTests
    {
        /// <summary>
        /// Shared fixture: screens, keys and settings left by one test are what the next test
        /// finds, unless Show or a cleanup step resets them.
        /// </summary>
        readonly GameFixture f;
        /// <summary>
        /// Set by Stage, and reset by hand after a pause-menu restart swaps in a new screen.
        /// </summary>
        GameplayScreen screen;
        Level level;

        public GameplayTests(GameFixture fixture) { f = fixture; }

        /// <summary>Opens a stage and waits until the chopper has flown in. Stage 9 has no stage file.</summary>
        Chopper Stage(int number, int frames = 20)
        {
            // Show clears every other screen and waits 31 updates, which covers the 30-step
            // fade-in that ScreenTests measures.
            screen = f.Show(new GameplayScreen(number));
            // Level is private to the screen, so it is read by reflection; renaming the field
            // breaks every gameplay test.
            level = GameFixture.Field<Level>(screen, "level");
            // With frames 0 the caller sees the stage from its first update, as the scrolling and
            // cleared-stage tests need.
            f.Updates(frames);
            return level.chopper;
        }

        /// <summary>
        /// Scroll position is taken from the level's private VoxelRender camera, and only the X
        /// coordinate is used.
        /// </summary>
        float Camera { get { return GameFixture.Field<VoxelRender>(level, "vr").cameraPosition.X; } }
        List<Shot> Shots { get { return GameFixture.Field<List<Shot>>(level, "shots"); } }
        bool Paused { get { return GameFixture.Field<bool>(screen, "isPaused"); } }

        /// <summary>
        /// Builds a piece from the level's base voxel space at that index, so the model number and
        /// kind must be valid for the loaded stage.
        /// </summary>
        GameObject Place(int model, GameObject.GameObjectKind kind, Vector3 position)
        {
            // Rotation is zero, and model is passed again as the piece's own index.
            GameObject piece = new GameObject(position, Vector3.Zero, level.baseVoxelSpaces[model], kind, model);
            level.AddObject(piece);
            return piece;
        }

        Enemy Enemy(int template, Vector3 position)
        {
            Enemy enemy = new Enemy(position, level.baseEnemys[template]);
            level.AddEnemy(enemy);
            return enemy;
        }

        [Fact]
        public void NewGameFliesTheChopperInAndTheArrowsSteerItWithinItsBoundsAsTheCameraScrolls()
        {
            // Opened with no wait so the fly-in itself can be measured.
            Chopper chopper = Stage(1, 0);
            Assert.Equal("STAGE 1-1", level.levelName);
            float start = Camera;
            f.Updates(20);
            Assert.InRange(chopper.position.X - Camera, -48.5f, -47);
            // Twenty updates move the camera by 10, so the scroll runs at 0.5 per update; the test
            // compares to three decimals.
            Assert.Equal(start + 10, Camera, 3);
            f.Hold(Keys.Right); f.Hold(Keys.Up);
            f.Updates(150);
            f.Release();
            // After 150 updates of Right and Up, the chopper sits about 22 to 25.5 ahead of the
            // camera and at a depth of 43.5 to 45, bounds it holds even while the keys stay held.
            Assert.InRange(chopper.position.X - Camera, 22, 25.5f);
            Assert.InRange(chopper.position.Z, 43.5f, 45);
        }

        [Fact]
        public void SpaceFiresTwoShotsEveryEighthFrameThatHitEnemiesAndCarveScenery()
        {
            // Stage 9 loads no stage file, so the only things in the level are what the test
            // places.
            Chopper chopper = Stage(9);
            f.Hold(Keys.Space);
            f.Updates(16);
            // Holding fire for 16 updates gives 4 shots, two each time the 8-update cycle comes
            // round.
            Assert.Equal(4, Shots.Count);
            f.Release();
            // After 45 idle updates every shot has expired or left, so the list is empty.
            f.Updates(45);
            Assert.Empty(Shots);

            f.Hold(Keys.Space);
            Enemy enemy = Enemy(8, new Vector3(chopper.position.X + 20, 6, chopper.position.Z));
            enemy.energy = 30;
            f.Updates(8);
            // One 8-update volley takes energy from 30 to 10, and the body turns the hit colour.
            Assert.Equal(10, enemy.energy);
            Assert.Equal(new Color(255, 50, 50), enemy.body.voxels[0].color);
            f.Updates(8);
            Assert.True(enemy.isDead && enemy.body.isFree);

            GameObject hill = Place(5, GameObject.GameObjectKind.Hill, new Vector3(chopper.position.X + 40, 3, chopper.position.Z));
            f.Updates(16);
            f.Release();
            // The hill must lose some voxels to the shots but keep at least one, and it must be
            // marked as hit.
            Assert.InRange(hill.voxelSpace.voxels.Count, 1, 863);
            Assert.True(hill.isHitted);
        }

        [Fact]
        public void ACisternBlowsUpOnceAndItsBlastDamagesWhatIsNear()
        {
            Chopper chopper = Stage(9);
            Vector3 ahead = new Vector3(chopper.position.X + 30, 3, chopper.position.Z);
            // A cistern placed 30 ahead, with a hill 12 deeper in Z, so that only the blast and no
            // direct fire can reach the hill.
            GameObject cistern = Place(7, GameObject.GameObjectKind.Cistern, ahead);
            GameObject home = Place(12, GameObject.GameObjectKind.Hill, ahead + new Vector3(0, 1, 12));
            int blasts = 0;
            f.Hold(Keys.Space);
            for (int c = 0; c < 30; c++)
            {
                f.Updates(1);
                // A blast is told apart from gun shots by its bounding-sphere radius of 18; the
                // highest count seen in any single update is kept.
                blasts = System.Math.Max(blasts, Shots.Count(s => s.bSphere.Radius == 18));
            }
            f.Release();
            Assert.True(cistern.isDetonated);
            // At most one blast is alive in any update across the 30 updates, even though fire
            // keeps hitting the cistern.
            Assert.Equal(1, blasts);
            Assert.True(home.voxelSpace.voxels.Count < 800);
        }

        [Fact]
        public void CrashingIntoSceneryOrRammingAnEnemyCostsEnergyAndTheBarShowsIt()
        {
            Chopper chopper = Stage(9);
            // The enemy starts 4 units ahead, close enough to collide within one update.
            Enemy enemy = Enemy(8, chopper.position + new Vector3(4, 0, 0));
            f.Updates(1);
            // A single contact leaves the chopper at 135 and the enemy at 175.
            Assert.Equal((135, 175), (chopper.energy, enemy.energy));
            // The enemy is removed so that the following hill crash is the only thing that can
            // cost the chopper energy.
            level.RemoveEnemy(enemy.position);

            Place(5, GameObject.GameObjectKind.Hill, new Vector3(chopper.position.X + 12, 3, chopper.position.Z));
            f.Updates(12);
            Assert.True(chopper.energy < 135);
            // One full frame is drawn so that the energy bar reaches the render target before it
            // is read.
            f.Frames(1);
            Color[] bar = new Color[200];
            f.Manager.gameRtg.GetData(0, new Rectangle(0, 460, 200, 1), bar, 0, 200);
            // The bar row at y 460 holds one red pixel for each point of energy, so with 150 the
            // whole 200-pixel sample would hold 150 red pixels.
            Assert.Equal(chopper.energy, bar.Count(c => c == Color.Red));
        }

        [Fact]
        public void PrizesGiveEnergySpeedFireAndTripleGunAndTheMarkersChangeTheScroll()
        {
            Chopper chopper = Stage(9);
            // A far-off enemy keeps the enemy list non-empty; the cleared-stage test shows that an
            // empty list completes the stage.
            Enemy(8, new Vector3(10000, 6, 64));
            chopper.energy = 140;
            Place(14, GameObject.GameObjectKind.Prize, chopper.position + new Vector3(3, -4, 0));
            Place(15, GameObject.GameObjectKind.Prize, chopper.position + new Vector3(6, -4, 0));
            Place(16, GameObject.GameObjectKind.Prize, chopper.position + new Vector3(9, -4, 0));
            f.Updates(12);
            // From 140, the +25 prize stops at 150, the same figure that Hit(150) uses to drain a
            // full chopper in the burst test.
            Assert.Equal(150, chopper.energy);
            // Messages are checked in the order the three prizes are touched, which is their order
            // along X.
            Assert.Equal(new[] { "Energy +25", "SpeedFire Enabled", "TripleGun Enabled" }, f.Manager.messages.Select(m => GameFixture.Field<string>(m, "text")));
            f.Hold(Keys.Space);
            f.Updates(6);
            f.Release();
            // With both power-ups, 6 updates of fire give 6 shots, against 4 in 16 updates without
            // them.
            Assert.Equal(6, Shots.Count);
            // After 500 updates both power-ups have worn off, and each adds its own message.
            f.Updates(500);
            Assert.Equal(new[] { "SpeedFire Disabled", "TripleGun Disabled" }, f.Manager.messages.Select(m => GameFixture.Field<string>(m, "text")));

            float x = Camera;
            // Markers are placed at depth 1000, away from the chopper's path, so only the camera
            // reaching them can matter.
            Place(17, GameObject.GameObjectKind.Prize, new Vector3(x + 40, 1.5f, 1000));
            f.Updates(100);
            float fast = Camera;
            f.Updates(1);
            // Once the first marker is passed, the camera moves 2.5 per update instead of 0.5.
            Assert.Equal(2.5f, Camera - fast, 3);
            Place(18, GameObject.GameObjectKind.Prize, new Vector3(Camera + 19, 1.5f, 1000));
            f.Updates(300);
            fast = Camera;
            f.Updates(1);
            // After the second marker the camera no longer moves at all.
            Assert.Equal(fast, Camera);
        }

        [Fact]
        public void EnemiesFlyTheirPatternAndTheirShotsCostTheChopperEnergy()
        {
            Chopper chopper = Stage(9);
            Enemy enemy = Enemy(1, chopper.position + new Vector3(30, 0, 0));
            f.Updates(20);
            // Within 20 updates the enemy has moved more than 10 units toward the chopper in X.
            Assert.True(enemy.position.X < chopper.position.X + 30 - 10);
            // Its shots cost 5 of the chopper's 150 energy.
            Assert.Equal(145, chopper.energy);
        }

        [Fact]
        public void EscapePausesAndEachPauseMenuItemDoesWhatItSays()
        {
            Chopper chopper = Stage(1);
            f.Press(Keys.Escape);
            Assert.True(Paused);
            float x = chopper.position.X;
            // While paused, whole frames leave the chopper exactly where it was.
            f.Frames(3);
            Assert.Equal(x, chopper.position.X);
            f.Press(Keys.Escape);
            Assert.False(Paused);

            // Enter on the first pause item resumes play.
            f.Press(Keys.Escape, Keys.Enter);
            Assert.False(Paused);
            GameplayScreen first = screen;
            // The second item restarts the stage: a new GameplayScreen at the same stage number
            // replaces the old one after its fade.
            f.Press(Keys.Escape, Keys.Down, Keys.Enter);
            f.Updates(30);
            Assert.NotSame(first, f.Current);
            Assert.Equal(1, GameFixture.Field<int>(f.Current, "levelNum"));

            screen = (GameplayScreen)f.Current;
            f.Updates(30);
            // Up from the first item wraps to the last one, which leads back to the main menu.
            f.Press(Keys.Escape, Keys.Up, Keys.Enter);
            f.Updates(30);
            Assert.IsType<MainMenuScreen>(f.Current);
        }

        [Fact]
        public void WhenTheEnergyRunsOutTheChopperBurstsAndTheMenuOffersRestart()
        {
            Chopper chopper = Stage(9);
            // A hit of 150 drains the full chopper, so it dies and its body bursts on the next
            // update.
            chopper.Hit(150);
            f.Updates(1);
            Assert.True(chopper.isDead && chopper.body.isFree);
            // The pause menu opens on the 120th update after death, not before.
            f.Updates(119);
            Assert.False(Paused);
            f.Updates(1);
            Assert.True(Paused);
            // The cursor starts on index 1, the restart item that Down reached in the pause test.
            Assert.Equal(1, GameFixture.Field<Menu>(screen, "gameplayMenu").selected);
            f.Frames(1);
        }

        [Fact]
        public void AClearedStageGoesOnToTheNextOnFireAndTheLastToTheMainMenu()
        {
            // Stage 3 is the last stage, so fire there ends on the main menu.
            foreach (int stage in new[] { 1, 3 })
            {
                Stage(stage, 0);
                GameFixture.Field<List<Enemy>>(level, "enemysList").Clear();
                // With the enemy list empty, the stage is completed within 151 updates.
                f.Updates(151);
                Assert.True(level.isCompleted);
                f.Frames(1);
                f.Press(Keys.Space);
                f.Updates(30);
            }
            Assert.IsType<MainMenuScreen>(f.Current);
        }

        [Fact]
        public void StartingAStageMakesItTheOneContinueResumesAfterARestart()
        {
            // Opening a stage stores its number, so reloading the settings overrides the 1 set
            // just before.
            Stage(2, 0);
            f.Manager.playLevel = 1;
            f.Manager.LoadSettings();
            Assert.Equal(2, f.Manager.playLevel);
            f.Show(new MainMenuScreen());
            // With playLevel past 1, the main menu cursor starts on index 1, Continue.
            Assert.Equal(1, GameFixture.Field<Menu>(f.Current, "mainMenu").selected);
            File.Delete(f.Manager.settingsFile);
            f.Manager.playLevel = 1;
        }
    }
}
