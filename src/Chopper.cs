/*
 * An enemy helicopter made of two voxel models: a body, and a rotor kept at a fixed offset above
 * it. A hit drains energy and tints both models red for a few frames. While energy lasts, Update
 * moves the craft by a clamped, decaying velocity plus a slow vertical bob and spins the rotor.
 * Kill hands both models to SimpleBum with a fifth of the current velocity, and from then on
 * Update only advances those two models.
 */
using System;

using Microsoft.Xna.Framework;

using VoxyEngine;

namespace AirKnight
{
    public class Chopper
    {
        public Vector3 position;
        public int energy = 150;
        public int maxEnergy = 150;

        public VoxelSpace body, vint;

        private int count;
        private int hitCount;

        public Vector3 velocity;
        public bool isDead;

        public Chopper(VoxelSpace body, VoxelSpace vint, Vector3 position)
        {
            this.position = position;
            this.body = body;
            this.vint = vint;
            body.SetPosition(position);
            vint.SetPosition(position + new Vector3(0.25f, 2.5f, 0.5f));
        }

        public void Hit(int hit)
        {
            energy -= hit;
            // Energy always drops, but the red flash restarts only when none is running, and a
            // killing hit leaves the colours alone.
            if (energy > 0 && hitCount <= 0)
            {
                // Update lowers this by one per frame and restores the colours when it reaches 2,
                // so the tint lasts six updates.
                hitCount = 8;
                HitColor();
            }
        }

        private void HitColor()
        {
            foreach (Voxel voxel in body.voxels)
            {
                voxel.color.R = 255;
                voxel.color.G = 50;
                voxel.color.B = 50;
            }
            body.BuildMesh();

            // The rotor only has its red channel raised, not the full tint given to the body.
            foreach (Voxel voxel in vint.voxels)
            {
                voxel.color.R = 255;
            }
            vint.BuildMesh();

        }

        private void RestoreColor()
        {
            foreach (Voxel voxel in body.voxels)
                voxel.color = voxel.originalColor;

            body.BuildMesh();

            foreach (Voxel voxel in vint.voxels)
                voxel.color = voxel.originalColor;

            vint.BuildMesh();

        }

        public void Kill()
        {
            // Colours are restored first so a kill during a flash does not leave red pieces.
            RestoreColor();
            energy = 0;
            body.SimpleBum(velocity * 0.2f);
            vint.SimpleBum(velocity * 0.2f);
            isDead = true;
        }

        private void SetPosition(Vector3 position)
        {
            body.SetPosition(position);
            vint.SetPosition(position + new Vector3(0.25f, 2.5f, 0.5f));
        }

        public void Update(GameTime gameTime)
        {
            count++;
            hitCount--;
            if (energy > 0)
            {
                if (hitCount == 2)
                    RestoreColor();

                // Clamping happens before the move, so one step never exceeds 1 unit in X or 0.8
                // in Z; the 0.95 decay then slows drift between pushes.
                velocity.X = MathHelper.Clamp(velocity.X, -1.0f, 1.0f);
                velocity.Z = MathHelper.Clamp(velocity.Z, -0.8f, 0.8f);

                position += velocity;
                velocity *= 0.95f;

                // count grows by 1 per update, so the bob repeats about every 63 updates (2π /
                // 0.1) and moves at most 0.05 units per step.
                position.Y += 0.05f * (float)Math.Cos(count * 0.1f);
                SetPosition(position);

                //rotor
                vint.VirtualRotate(count * 0.2f, 0, 0);
            }
            else
            {

                body.Update(gameTime);
                vint.Update(gameTime);
            }
            
        }

        public void Draw(VoxelRender vr)
        {
            vint.Draw(vr);
            body.Draw(vr);

        }

        public void DrawShadow(VoxelRender vr)
        {
            vint.DrawShadow(vr);
            body.DrawShadow(vr);

        }
    }
}
