/*
 * A projectile shown as one voxel of a single colour. It moves by a fixed step each update, and a
 * bounding sphere follows it for collision checks. isDead and enemyShot are left for callers to
 * set and read.
 */
using Microsoft.Xna.Framework;

using VoxyEngine;

namespace AirKnight
{
    public class Shot
    {
        public Vector3 position;
        public Vector3 speed;

        VoxelSpace vs;
        public bool isDead;
        public BoundingSphere bSphere;

        public bool enemyShot;
        public int power = 5;

        public Shot(Vector3 position, Vector3 speed, Color color, int power, bool enemyShot = false)
        {
            this.speed = speed;
            this.power = power;
            this.position = position;
            // The default collision radius is 5; the other constructor takes the radius
            // explicitly.
            bSphere = new BoundingSphere(position, 5);
            vs = new VoxelSpace(1, 1, 1);
            this.enemyShot = enemyShot;
            vs.Fill(color);
        }

        public Shot(Vector3 position, Vector3 speed, Color color, float radius , int power, bool enemyShot = false)
        {
            this.speed = speed;
            this.power = power;
            this.position = position;
            bSphere = new BoundingSphere(position, radius);
            vs = new VoxelSpace(1, 1, 1);
            this.enemyShot = enemyShot;
            vs.Fill(color);
        }

        public void Update(GameTime gameTime)
        {            
            // Speed is added once per update without using gameTime, so it is in units per frame.
            position += speed;
            bSphere.Center = position;
            vs.SetPosition(position);
        }

        public void Draw(VoxelRender vr)
        {
            vs.Draw(vr);
        }

        public void DrawShadow(VoxelRender vr)
        {
            vs.DrawShadow(vr);
        }
    }
}
