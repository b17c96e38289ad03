/*
 * A placeable level piece. It builds its own model from a source voxel space, mirrored if asked,
 * and keeps a snapshot taken after placement so that Restore can undo damage. Sphere hits carve
 * the model and pass debris to a free one-voxel emitter placed at the object's corner. Update
 * advances that emitter and draws it with the model, and it also rebuilds the bounding box from
 * the mesh size each frame.
 */
using Microsoft.Xna.Framework;

using VoxyEngine;

namespace AirKnight
{
    public class GameObject
    {
        public enum GameObjectKind
        {
            Bridge,
            Edge1,
            Edge2,
            Land1,
            Hill,
            Cistern,
            Weak,
            Prize            
        }

        public Vector3 position;        
        public VoxelSpace voxelSpace;
        public VoxelSpace originalVoxelSpace;
        private VoxelSpace emmiter;
        public BoundingBox bBox = new BoundingBox(-Vector3.One, Vector3.One);

        public Vector3 mirror;

        public bool looped;
        public bool isHitted;
        public bool isDetonated;
        public bool isWeak;

        public int numberInBaseVS;

        public int tag;

        public GameObjectKind kind;

        public GameObject(Vector3 position, Vector3 mirror, VoxelSpace vs, GameObjectKind kind, int numberInVS)
        {
            this.position = position;
            numberInBaseVS = numberInVS;

            // Land1 is the only kind that is both looped and weak.
            if (kind == GameObjectKind.Edge1 || kind == GameObjectKind.Edge2 || kind == GameObjectKind.Land1)
                looped = true;

            if (kind == GameObjectKind.Land1 || kind == GameObjectKind.Weak)
                isWeak = true;

            this.kind = kind;

            this.mirror = mirror;

            voxelSpace = new VoxelSpace(vs);
            if (mirror != Vector3.Zero)
            {
                voxelSpace.Mirror(mirror);
                // The mesh is rebuilt only when the voxels were mirrored.
                voxelSpace.BuildMesh();
            }
            
            voxelSpace.SetPosition(position);

            // The snapshot is taken after mirroring and positioning, so Restore returns the object
            // to its placed form.
            originalVoxelSpace = new VoxelSpace(voxelSpace);

            emmiter = new VoxelSpace(1, 1, 1);
            emmiter.isFree = true;
        }

        public void Restore()
        {
            // Debris is cleared, and the model is rebuilt from the snapshot rather than pointed at
            // it, so later hits never reach the snapshot. isDetonated is left unchanged.
            emmiter.voxels.Clear();
            voxelSpace = new VoxelSpace(originalVoxelSpace);
            isHitted = false;
        }

        public void SphereHit(Vector3 center, float radius, Vector3 deltaSpeed)
        {
            // Centre minus half the mesh size is the model's minimum corner, which is where debris
            // starts.
            emmiter.SetPosition(position - voxelSpace.meshSize / 2);
            voxelSpace.SphereHit2(center, radius, emmiter, deltaSpeed);
        }

        public void SphereHit(Vector3 center, float radius, Vector3 deltaSpeed, float delta)
        {
            emmiter.SetPosition(position - voxelSpace.meshSize / 2);
            // Same as the other overload, but it routes to SphereHit3 with the extra delta.
            voxelSpace.SphereHit3(center, radius, emmiter, deltaSpeed, delta);
        }

        /// <summary>
        /// Builds from the source's current, possibly damaged, model, not its snapshot. tag and hit
        /// state are not carried over.
        /// </summary>
        public GameObject(Vector3 position, GameObject source)
        {
            this.position = position;
            numberInBaseVS = source.numberInBaseVS;
            mirror = source.mirror;
            looped = source.looped;
            isWeak = source.isWeak;
            kind = source.kind;
            voxelSpace = new VoxelSpace(source.voxelSpace);
            voxelSpace.SetPosition(position);

            // As in the first constructor, Restore returns the copy to the shape it was placed with.
            originalVoxelSpace = new VoxelSpace(voxelSpace);

            emmiter = new VoxelSpace(1, 1, 1);
            emmiter.isFree = true;
        }

        public void Update(GameTime gameTime)
        {
            // The box spans half the mesh each way; for example, a 4×2×4 mesh at (10,0,10) gives
            // Min (8,-1,8) and Max (12,1,12). Until the first Update it is the default ±1 box.
            bBox.Min = position - voxelSpace.meshSize * 0.5f;
            bBox.Max = position + voxelSpace.meshSize * 0.5f;
            voxelSpace.SetPosition(position);            
            emmiter.Update(gameTime);
        }

        public void Draw(VoxelRender vr)
        {
            emmiter.Draw(vr);
            voxelSpace.Draw(vr);
        }

        public void DrawShadow(VoxelRender vr)
        {
            voxelSpace.DrawShadow(vr);
            emmiter.DrawShadow(vr);
        }
    }
}
