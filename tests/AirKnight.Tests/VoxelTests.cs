/*
 * Checks voxel spaces directly: loading a model, mirroring, sphere hits that move voxels into an
 * emitter, bursts that fall and settle, and an enemy's hit flash. The menu test reads the drawn
 * render target by pixel colour. Most tests build their spaces without the game, while the render
 * and enemy tests use the fixture's manager.
 */
using System.Collections.Generic;
using System.Linq;
using AirKnight;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using VoxyEngine;
using Xunit;

namespace AirKnight.Tests
{
    [Collection("Game")]
    public class VoxelTests
    {
        readonly GameFixture f;
        public VoxelTests(GameFixture fixture) { f = fixture; }

        /// <summary>
        /// A solid cube of size cubed red voxels, raised by half its height so that it rests on y
        /// 0.
        /// </summary>
        static VoxelSpace Cube(int size)
        {
            VoxelSpace space = new VoxelSpace(size, size, size);
            space.Fill(Color.Red);
            space.SetPosition(new Vector3(0, size / 2f, 0));
            return space;
        }

        /// <summary>
        /// A voxel's lowest Y, taken as its position minus half the mesh height.
        /// </summary>
        static float Bottom(VoxelSpace space, Voxel v) { return v.position.Y - space.meshSize.Y / 2; }

        [Fact]
        public void AModelLoadsItsSizeVoxelsAndColours()
        {
            VoxelSpace chopper = new VoxelSpace("chopper.vxm");
            // A mesh of 8 by 3 by 4 holds 96 cells, so every cell of the model is filled.
            Assert.Equal(new Vector3(8, 3, 4), chopper.meshSize);
            Assert.Equal(96, chopper.voxels.Count);
            Assert.All(chopper.voxels, v => Assert.Equal(new Color(40, 160, 60), v.originalColor));
            // The last voxel is at the far corner, 7, 2, 3.
            Assert.Equal(new Vector3(7, 2, 3), chopper.voxels.Last().position);
        }

        [Fact]
        public void MirrorFlipsOnlyTheNamedAxesAndCopiesStayApart()
        {
            VoxelSpace space = new VoxelSpace(3, 2, 4);
            space.voxels.Add(new Voxel(new Vector3(0, 0, 1), Color.Red));
            VoxelSpace copy = new VoxelSpace(space);
            copy.Mirror(new Vector3(1, 0, 1));
            // Mirroring X and Z maps a coordinate c to size minus 1 minus c: X 0 becomes 2, Z 1
            // becomes 2, and Y stays at 0.
            Assert.Equal(new Vector3(2, 0, 2), copy.voxels[0].position);
            Assert.Equal(new Vector3(0, 0, 1), space.voxels[0].position);
        }

        [Fact]
        public void ASphereHitMovesExactlyTheVoxelsWithinItsRadiusIntoTheEmitterInPlace()
        {
            VoxelSpace space = Cube(5);
            VoxelSpace emitter = new VoxelSpace(1, 1, 1) { isFree = true };
            // Placed as GameObject places it, at the hit space's corner: a cell's world centre is then
            // the emitter's position plus the cell.
            Vector3 corner = new Vector3(-2.5f, 0, -2.5f);
            emitter.SetPosition(corner);
            Vector3 center = new Vector3(-2, 0.5f, -2);
            space.SphereHit2(center, 1.1f, emitter, Vector3.UnitX);
            // The corner cell's centre is at the centre of the hit; its three neighbours lie 1 away.
            Assert.Equal(121, space.voxels.Count);
            Assert.Equal(4, emitter.voxels.Count);
            Assert.Contains(emitter.voxels, v => corner + v.position == center);
            // Each moved voxel moves at about the given direction, give or take 0.15 in X.
            Assert.All(emitter.voxels, v => Assert.InRange(v.velocity.X, 0.85f, 1.15f));

            space.SphereHit3(center, 1.8f, emitter, Vector3.Zero, 0.5f);
            Voxel diagonal = emitter.voxels.Single(v => corner + v.position == center + new Vector3(1, 0, 1));
            // A radius of 1.8 also reaches the diagonal cell at about 1.41; its velocity is its
            // offset of 1, 0, 1 times 0.5.
            Assert.Equal(new Vector3(0.5f, 0, 0.5f), diagonal.velocity);
        }

        [Fact]
        public void ABurstFreesTheSpaceAndItsDebrisComesToRestOnTheGround()
        {
            VoxelSpace space = Cube(3);
            space.SetPosition(new Vector3(0, 8, 0));
            space.Update(new GameTime());
            // After an update, voxel positions are local to the space, with the first at the
            // origin.
            Assert.Equal(Vector3.Zero, space.voxels[0].position);
            space.SimpleBum(new Vector3(1, 0, 0));
            Assert.True(space.isFree);
            // A burst frees the space and sends every voxel off at about the given direction.
            Assert.All(space.voxels, v => Assert.InRange(v.velocity.X, 0.85f, 1.15f));
            for (int c = 0; c < 200; c++) space.Update(new GameTime());
            Assert.All(space.voxels, v => Assert.Equal(Vector3.Zero, v.velocity));
            // After 200 updates every voxel has stopped with its bottom at world ground, 8 below
            // the space's position, and has drifted more than 5 along X.
            Assert.All(space.voxels, v => Assert.Equal(0f, 8 + Bottom(space, v)));
            Assert.All(space.voxels, v => Assert.True(v.position.X > 5));
        }

        [Fact]
        public void TheMenuDemoShowsTheFloorTheStripAndTheirShadows()
        {
            f.Show(new MainMenuScreen());
            f.Frames(3);
            Color[] pixels = new Color[800 * 480];
            // The render target is 800 by 480, and every pixel is collected into a set of colours.
            f.Manager.gameRtg.GetData(pixels);
            HashSet<Color> colours = new HashSet<Color>(pixels);
            // Under the menu's 0.3 black layer: the floor, the floor in shadow, and the land's top.
            Assert.Contains(new Color(104, 59, 0), colours);
            // The shadowed floor is exactly half of the lit floor, 104, 59, 0.
            Assert.Contains(new Color(52, 29, 0), colours);
            Assert.Contains(new Color(70, 119, 42), colours);
        }

        [Fact]
        public void AnEnemyFlashesRedWhenHitAndBurstsWhenKilled()
        {
            // Stage 9 is loaded without a screen to get its enemy templates.
            Level level = new Level(f.Manager, 9);
            Enemy enemy = new Enemy(new Vector3(100, 8, 64), level.baseEnemys[0]);
            enemy.Hit(10, null);
            Assert.All(enemy.body.voxels, v => Assert.Equal(new Color(255, 50, 50), v.color));
            // Six updates are enough for every voxel to return to its own colour.
            for (int c = 0; c < 6; c++) enemy.Update(new GameTime(), Vector3.Zero);
            Assert.All(enemy.body.voxels, v => Assert.Equal(v.originalColor, v.color));
            // Together the two hits total 40, the template's energy, and the enemy dies.
            enemy.Hit(30, null);
            Assert.True(enemy.isDead);
            // Both the body and the part named vint are freed to burst.
            Assert.True(enemy.body.isFree && enemy.vint.isFree);
            Assert.Equal(40, level.baseEnemys[0].energy);
        }
    }
}
