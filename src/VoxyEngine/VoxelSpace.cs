using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace VoxyEngine
{
    /// <summary>
    /// A grid of voxels, one world unit each, whose centre stands at its position. A free space holds
    /// debris: its voxels fly, fall and come to rest on the ground (Y = 0).
    /// </summary>
    public class VoxelSpace
    {
        public List<Voxel> voxels = new List<Voxel>();
        public Vector3 meshSize;
        public bool isFree;
        public Random rnd = new Random();

        Vector3 position;
        Matrix rotation = Matrix.Identity;
        VertexPositionColor[] mesh = new VertexPositionColor[0];
        bool resting;

        const float Gravity = 0.03f;

        // The six faces of a cube: outward normal, the two half edges across the face, and the shade
        // that tells the faces apart without lighting.
        static readonly Vector3[] normals = { Vector3.Up, Vector3.Down, Vector3.Left, Vector3.Right, Vector3.Forward, Vector3.Backward };
        static readonly float[] shades = { 1f, 0.5f, 0.7f, 0.7f, 0.85f, 0.85f };

        public VoxelSpace(string file)
        {
            // .vxm layout, little-endian: three int32, the grid's size in X, Y (height) and Z; an int32
            // voxel count; then per voxel six bytes: its cell X, Y, Z and its colour R, G, B.
            using (BinaryReader br = new BinaryReader(TitleContainer.OpenStream("Content/" + file)))
            {
                meshSize = new Vector3(br.ReadInt32(), br.ReadInt32(), br.ReadInt32());
                int count = br.ReadInt32();
                for (int c = 0; c < count; c++)
                {
                    byte[] b = br.ReadBytes(6);
                    voxels.Add(new Voxel(new Vector3(b[0], b[1], b[2]), new Color(b[3], b[4], b[5])));
                }
            }
            BuildMesh();
        }

        public VoxelSpace(int x, int y, int z)
        {
            meshSize = new Vector3(x, y, z);
        }

        /// <summary>
        /// A deep copy: damage, mirroring and colour changes on the copy stay off the source.
        /// </summary>
        public VoxelSpace(VoxelSpace source)
        {
            meshSize = source.meshSize;
            isFree = source.isFree;
            position = source.position;
            rotation = source.rotation;
            // A built mesh is never changed in place, so the copy can share it until it builds its own.
            mesh = source.mesh;
            resting = source.resting;
            foreach (Voxel v in source.voxels)
                voxels.Add(new Voxel(v));
        }

        public void SetPosition(Vector3 position)
        {
            this.position = position;
        }

        public void Fill(Color color)
        {
            voxels.Clear();
            for (int x = 0; x < meshSize.X; x++)
                for (int y = 0; y < meshSize.Y; y++)
                    for (int z = 0; z < meshSize.Z; z++)
                        voxels.Add(new Voxel(new Vector3(x, y, z), color));
            BuildMesh();
        }

        /// <summary>
        /// Flips the voxels along each axis whose component is not zero. The caller rebuilds the mesh.
        /// </summary>
        public void Mirror(Vector3 axes)
        {
            foreach (Voxel v in voxels)
            {
                if (axes.X != 0) v.position.X = meshSize.X - 1 - v.position.X;
                if (axes.Y != 0) v.position.Y = meshSize.Y - 1 - v.position.Y;
                if (axes.Z != 0) v.position.Z = meshSize.Z - 1 - v.position.Z;
            }
        }

        /// <summary>
        /// Turns the drawn space about its centre; the voxels stay as they are.
        /// </summary>
        public void VirtualRotate(float yaw, float pitch, float roll)
        {
            rotation = Matrix.CreateFromYawPitchRoll(yaw, pitch, roll);
        }

        /// <summary>
        /// Rebuilds the mesh from the voxels' cells and colours, around the space's centre. In a fixed
        /// space, faces between two voxels are left out. Transparent voxels are not drawn.
        /// </summary>
        public void BuildMesh()
        {
            HashSet<Vector3> cells = new HashSet<Vector3>();
            if (!isFree)
                foreach (Voxel v in voxels)
                    cells.Add(v.position);

            List<VertexPositionColor> vertices = new List<VertexPositionColor>();
            foreach (Voxel v in voxels)
            {
                if (v.color.A == 0)
                    continue;
                Vector3 centre = v.position + new Vector3(0.5f) - meshSize / 2;
                for (int f = 0; f < 6; f++)
                    if (!cells.Contains(v.position + normals[f]))
                        AddFace(vertices, centre + normals[f] * 0.5f, normals[f], 0.5f, 0.5f, v.color * shades[f]);
            }
            mesh = vertices.ToArray();
        }

        /// <summary>
        /// Adds one face as two triangles, wound clockwise as seen from the side its normal points to.
        /// </summary>
        internal static void AddFace(List<VertexPositionColor> vertices, Vector3 centre, Vector3 normal, float halfU, float halfW, Color color)
        {
            Vector3 u = new Vector3(normal.Y, normal.Z, normal.X);
            u = new Vector3(Math.Abs(u.X), Math.Abs(u.Y), Math.Abs(u.Z)) * halfU;
            Vector3 w = Vector3.Normalize(Vector3.Cross(normal, u)) * halfW;
            color.A = 255;
            Vector3[] corners = { centre - u - w, centre + u + w, centre + u - w, centre - u - w, centre - u + w, centre + u + w };
            foreach (Vector3 corner in corners)
                vertices.Add(new VertexPositionColor(corner, color));
        }

        /// <summary>
        /// Hands every voxel whose world centre lies within radius of center to emitter as debris, at
        /// the same world place, moving at deltaSpeed plus a small random push. The mesh of this space
        /// is left to the caller.
        /// </summary>
        public void SphereHit2(Vector3 center, float radius, VoxelSpace emitter, Vector3 deltaSpeed)
        {
            Hit(center, radius, emitter, deltaSpeed, 0);
        }

        /// <summary>
        /// As SphereHit2, with the push directed outward from center and scaled by delta.
        /// </summary>
        public void SphereHit3(Vector3 center, float radius, VoxelSpace emitter, Vector3 deltaSpeed, float delta)
        {
            Hit(center, radius, emitter, deltaSpeed, delta);
        }

        void Hit(Vector3 center, float radius, VoxelSpace emitter, Vector3 deltaSpeed, float delta)
        {
            Vector3 origin = position - meshSize / 2;
            Vector3 emitterOrigin = emitter.position - emitter.meshSize / 2;
            voxels.RemoveAll(v =>
            {
                Vector3 world = origin + v.position + new Vector3(0.5f);
                if (Vector3.Distance(world, center) > radius)
                    return false;
                v.position = world - new Vector3(0.5f) - emitterOrigin;
                v.velocity = deltaSpeed + (delta > 0 ? (world - center) * delta : Push());
                emitter.voxels.Add(v);
                emitter.resting = false;
                return true;
            });
        }

        Vector3 Push()
        {
            return new Vector3((float)rnd.NextDouble() - 0.5f, (float)rnd.NextDouble(), (float)rnd.NextDouble() - 0.5f) * 0.3f;
        }

        /// <summary>
        /// Bursts the whole space: every voxel becomes debris, and the space becomes free.
        /// </summary>
        public void SimpleBum(Vector3 velocity)
        {
            foreach (Voxel v in voxels)
                v.velocity = velocity + Push();
            isFree = true;
            resting = false;
        }

        /// <summary>
        /// In a free space each voxel moves by its velocity, falls, and stops on the ground.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            if (!isFree || resting)
                return;
            float ground = meshSize.Y / 2 - position.Y;
            resting = true;
            foreach (Voxel v in voxels)
            {
                v.velocity.Y -= Gravity;
                v.position += v.velocity;
                if (v.position.Y <= ground)
                {
                    v.position.Y = ground;
                    v.velocity = Vector3.Zero;
                }
                else
                    resting = false;
            }
            BuildMesh();
        }

        Matrix World
        {
            get { return rotation * Matrix.CreateTranslation(position); }
        }

        public void Draw(VoxelRender vr)
        {
            vr.DrawMesh(mesh, World, false);
        }

        public void DrawShadow(VoxelRender vr)
        {
            vr.DrawMesh(mesh, World, true);
        }
    }
}
