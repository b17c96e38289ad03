/*
 * The constructor builds a scratch folder tree and sets the working directory for Level.Save.
 * Dispose restores the directory and deletes the tree and any stage copied into the shipped
 * Content folder. The tests cover saving from the editor and reloading, the removal and scrolling
 * rules along with the save file's first values, and restoring a damaged weak copy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AirKnight;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace AirKnight.Tests
{
    /// <summary>
    /// Tests in one xUnit collection run one at a time, which matters because they change the
    /// process-wide current directory.
    /// </summary>
    [Collection("Game")]
    public class EditorTests : IDisposable
    {
        readonly GameFixture f;
        readonly string root = Path.Combine(Path.GetTempPath(), "airknight-editor");
        readonly string cwd = Environment.CurrentDirectory;
        /// <summary>
        /// The saved stage is copied here so that new Level(..., 9) reads it.
        /// </summary>
        readonly string shipped = Path.Combine(AppContext.BaseDirectory, "Content", "stage9.stg");

        // Level.Save writes ../../../../../AirKnight/AirKnightContent, so the editor runs five
        // folders below a scratch root.
        public EditorTests(GameFixture fixture)
        {
            f = fixture;
            Directory.CreateDirectory(Path.Combine(root, "AirKnight", "AirKnightContent"));
            Directory.CreateDirectory(Path.Combine(root, "a", "b", "c", "d", "e"));
            Environment.CurrentDirectory = Path.Combine(root, "a", "b", "c", "d", "e");
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = cwd;
            // File.Delete does nothing when the file is missing, so tests that copy nothing still
            // dispose without error.
            File.Delete(shipped);
            Directory.Delete(root, true);
        }

        string Saved { get { return Path.Combine(root, "AirKnight", "AirKnightContent", "stage9.stg"); } }

        static List<T> Live<T>(Level level, string list) { return GameFixture.Field<List<T>>(level, list); }

        [Fact]
        public void EscapeSavesWhatWasPlacedAndTheStageLoadsItBack()
        {
            LevelEditorScreen editor = f.Show(new LevelEditorScreen(9));
            // Two updates with Right held scroll the editor by 8, so the placements at X 192 are
            // saved as 200.
            f.Hold(Keys.Right);
            f.Updates(2);
            f.Release();
            Level level = GameFixture.Field<Level>(editor, "level");
            // What a left click adds in each mode, with the cursor at X 192, Z 60.
            level.AddObject(new GameObject(new Vector3(192, 1, 60), GameFixture.Field<GameObject>(editor, "currentObject")));
            level.AddEnemy(new Enemy(new Vector3(192, 1, 70), GameFixture.Field<Enemy>(editor, "currentEnemy")));
            f.Press(Keys.Escape);
            Assert.True(f.TakeExit());

            File.Copy(Saved, shipped, true);
            Level loaded = new Level(f.Manager, 9);
            // The level's looped strip loads too, so the placed piece is found as the one that is
            // not looped.
            GameObject placed = Live<GameObject>(loaded, "gameObjects").Find(g => !g.looped);
            // 2 and Bridge come from the editor's starting object template.
            Assert.Equal((new Vector3(200, 1, 60), 2, GameObject.GameObjectKind.Bridge), (placed.position, placed.numberInBaseVS, placed.kind));
            Enemy enemy = Live<Enemy>(loaded, "enemysList")[0];
            Assert.Equal((new Vector3(200, 1, 70), 0), (enemy.position, enemy.numberInBaseEnemys));
        }

        [Fact]
        public void LoopedPiecesAreNeverRemovedNorSavedAndPositionsAreStoredPlusTheScroll()
        {
            Level level = new Level(f.Manager, 9);
            int strip = Live<GameObject>(level, "gameObjects").Count;
            level.RemoveObject(new Vector3(0, 1, 32));
            // Neither a point on the strip nor a box around all of it removes a looped piece.
            level.RemoveObject(new BoundingBox(new Vector3(-200), new Vector3(200)));
            Assert.Equal(strip, Live<GameObject>(level, "gameObjects").Count);

            GameObject hill = new GameObject(new Vector3(50, 3, 60), Vector3.Zero, level.baseVoxelSpaces[5], GameObject.GameObjectKind.Hill, 5);
            level.AddObject(hill);
            level.EditorUpdate(new GameTime(), new KeyboardState(), new KeyboardState(Keys.Right));
            level.EditorUpdate(new GameTime(), new KeyboardState(), new KeyboardState(Keys.Right));
            // Each update with Right held scrolls by 4 and moves placed objects back by 4: 50 - 8
            // = 42.
            Assert.Equal((8f, 42f), (level.levelPosition, hill.position.X));
            level.Save();

            using (BinaryReader br = new BinaryReader(File.OpenRead(Saved)))
            {
                // The file starts with the saved object count, 1 for the hill alone, then its X
                // stored plus the scroll: 42 + 8 = 50.
                Assert.Equal(1, br.ReadInt32());
                Assert.Equal(50f, br.ReadSingle());
            }
            // Removing at the hill's present place takes it out, leaving the strip's count.
            level.RemoveObject(new Vector3(42, 3, 60));
            Assert.Equal(strip, Live<GameObject>(level, "gameObjects").Count);
        }

        [Fact]
        public void APlacedCopyOfAWeakTemplateStaysWeakAndRestoresToThePlacedShape()
        {
            LevelEditorScreen editor = f.Show(new LevelEditorScreen(9));
            GameObject template = GameFixture.Field<List<GameObject>>(editor, "baseObjects").Find(g => g.kind == GameObject.GameObjectKind.Weak);
            GameObject placed = new GameObject(new Vector3(100, 2, 60), template);
            int whole = placed.voxelSpace.voxels.Count;
            // A hit of radius 2 at the piece's position takes voxels out.
            placed.SphereHit(placed.position, 2, Vector3.Zero);
            Assert.True(placed.voxelSpace.voxels.Count < whole);
            placed.Restore();
            // Restore brings back the count as placed, and the copy keeps isWeak.
            Assert.Equal((true, whole), (placed.isWeak, placed.voxelSpace.voxels.Count));
        }
    }
}
