/*
 * Runs one enemy as a voxel body, an optional second voxel space called vint that rides above it,
 * and a 1x1x1 emmiter handed to the body's SphereHit2. While energy is above zero, Update steers
 * the enemy along a numbered trajectory, clamps and damps its velocity, and moves both voxel
 * spaces. Once Hit or Kill has zeroed energy, Kill calls SimpleBum on the voxel spaces and Update
 * only advances them. Hit tints the model red and sets hitCount, which Update counts down so it
 * can restore the colours a few frames later.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using VoxyEngine;

namespace AirKnight
{
   public class Enemy
    {
       public Vector3 position;
       public Vector3 velocity;
       public Vector3 maxVelocity;
       /// <summary>
       /// vint may stay null; every use below checks for that, and when present it is kept at
       /// offset (0.25, 2.5, 0.5) from position.
       /// </summary>
       public VoxelSpace body, vint;
       public VoxelSpace emmiter;
       public EnemyKind kind;
       public int trajectory;
       /// <summary>
       /// Set to 8 by a colour-flashing hit and lowered by one on every Update, so it also goes
       /// negative between hits.
       /// </summary>
       int hitCount;
       /// <summary>
       /// Frames since creation; it drives the bobbing, vint rotation and boss oscillations.
       /// </summary>
       public int count;
       public bool preDead;
       public bool isDead;
       /// <summary>
       /// Both constructors overwrite this default.
       /// </summary>
       public int energy=50;
       public int numberInBaseEnemys;
       
     

       public enum EnemyKind
       {
           Chopper,
           BossTank,
           BossPart
       }

     
      

       /// <summary>
       /// Stores the given voxel spaces themselves, not copies, and places them at position. A null
       /// vint leaves the field null.
       /// </summary>
       public Enemy(Vector3 position, Vector3 maxVelocity, VoxelSpace body, VoxelSpace vint, EnemyKind kind, int trajectory,int energy,int numberInBaseEnemys)
       {
           this.numberInBaseEnemys = numberInBaseEnemys;
           this.energy = energy;
           this.body = body;
           if (vint != null) this.vint = vint;
           this.kind = kind;
           this.trajectory = trajectory;
           this.position = position;
           this.maxVelocity = maxVelocity;
           velocity = Vector3.Zero;
           body.SetPosition(position);
           if (vint != null) vint.SetPosition(position + new Vector3(0.25f, 2.5f, 0.5f));
           emmiter = new VoxelSpace(1, 1, 1);
           emmiter.isFree = true;
       }
       /// <summary>
       /// Builds new VoxelSpace instances from the source's body and vint, so a copy moves and
       /// breaks apart separately from its template. Velocity, counters and flags start fresh
       /// rather than being copied.
       /// </summary>
       public Enemy(Vector3 position, Enemy source)
       {
           this.position = position;
           this.numberInBaseEnemys = source.numberInBaseEnemys;
           energy = source.energy;
           // Assigned first only so the null check below can test it. When it is non-null it is
           // replaced by a new copy.
           vint = source.vint;
           kind = source.kind;
           trajectory = source.trajectory;
           maxVelocity = source.maxVelocity;
           velocity = Vector3.Zero;
           body = new VoxelSpace(source.body);
           body.SetPosition(position);
           if (vint != null)
           {
               vint = new VoxelSpace(source.vint);
               vint.SetPosition(position + new Vector3(0.25f, 2.5f, 0.5f));
           }
           emmiter = new VoxelSpace(1, 1, 1);
           emmiter.isFree = true;


       }
       public void SphereHit(Vector3 center, float radius,Vector3 deltaSpeed)
       {
           // The emmiter is moved to the body's minimum corner before the hit, so anything
           // SphereHit2 does with it happens at the enemy's current place.
           emmiter.SetPosition(position - body.meshSize/ 2);           
           body.SphereHit2(center, radius, emmiter,deltaSpeed);
       }
       /// <summary>
       /// Dead enemies ignore hits. Example: energy 50 and a hit of 20 leave 30 and start a flash
       /// if none is running; a second hit of 30 reaches 0 and calls Kill.
       /// </summary>
       public void Hit(int hit, Random rnd)
       {
           if (!isDead)
           {
               energy -= hit;
               if (energy <= 0)
               {                   
                   Kill();
                   return;
               }
               if (energy > 0)
               {
                   // A hit that lands while hitCount is still above zero takes energy but does not
                   // restart the flash.
                   if (hitCount <= 0)
                   {
                       hitCount = 8;
                       HitColor();
                   }
               }
           }
       }
       /// <summary>
       /// The body is fully tinted to (255, 50, 50), while vint only gets its red channel raised.
       /// BuildMesh must run afterwards for the colour change to show.
       /// </summary>
       void HitColor()
       {
           foreach(Voxel v in body.voxels)
           {
               v.color.R = 255;
               v.color.G = 50;
               v.color.B = 50;
           }
           body.BuildMesh();
           if (vint != null)
           {
               foreach (Voxel v in vint.voxels)
               {
                   v.color.R = 255;
               }
               vint.BuildMesh();
           }
       }
       void RestoreColor()
       {
           foreach (Voxel v in body.voxels)
           {
               v.color = v.originalColor;
               
           }
           body.BuildMesh();
           if (vint != null)
           {
               foreach (Voxel v in vint.voxels)
               {
                   v.color = v.originalColor;
               }
               vint.BuildMesh();
           }
       }
       /// <summary>
       /// Restores colours first so the pieces keep their original colours rather than the red
       /// flash. Zero energy also sends Update into its dead branch. The pieces get 20% of the
       /// current velocity.
       /// </summary>
       public void Kill()
       {
           RestoreColor();
           energy = 0;
           body.SimpleBum(velocity * 0.2f);
           if (vint != null) vint.SimpleBum(velocity * 0.2f);                     
           isDead = true;
       }
       /// <summary>
       /// Moves only the voxel spaces; the position field is left unchanged, so callers set it
       /// themselves when it must match.
       /// </summary>
       public void SetPosition(Vector3 position)       
       {
           body.SetPosition(position);
           if (vint != null) vint.SetPosition(position + new Vector3(0.25f, 2.5f, 0.5f));
       }

      

       /// <summary>
       /// Counts frames lived with energy above zero; trajectories 5, 6 and 7 key their phases on
       /// it.
       /// </summary>
       public int attackTime;
       public float cannonAngle = 180;
       public bool speedUp;
       public void Update(GameTime gameTime,Vector3 heroPosition)
       {
           count++;
           // Flash trace: Hit sets 8, and the sixth Update after it brings the count to 2 and
           // restores colours. No new flash can start until the count reaches 0, eight Updates
           // after the hit.
           hitCount--;
           
           // The emmiter is updated whether the enemy is alive or dead.
           emmiter.Update(gameTime);
            if (energy>0)
            {
                if (this.hitCount == 2)
                {
                    RestoreColor();
                }
               attackTime++;
               switch (this.trajectory)
               {                   
                   // Nudges Z toward the hero's Z by 0.01 per frame while drifting toward negative
                   // X.
                   case 1:
                       velocity.X -= 0.05f;
                       if (this.position.Z > heroPosition.Z)
                       {
                           velocity.Z -= 0.01f;
                       }
                       if (this.position.Z < heroPosition.Z)
                       {
                           velocity.Z += 0.01f;
                       }
                       break;              
                   // The same pattern, but homing on the fixed line Z = 64.
                   case 2:
                       velocity.X -= 0.05f;
                       if (this.position.Z > 64)
                       {
                           velocity.Z -= 0.015f;
                       }
                       if (this.position.Z < 64)
                       {
                           velocity.Z += 0.015f;
                       }
                       break;
                   case 3:
                       velocity.X -= 0.05f;
                       // Cosine weave with a period of about 2π/0.035 ≈ 180 frames; case 4 uses
                       // the opposite sign, so the pair mirror each other.
                       velocity.Z += 0.03f*(float)Math.Cos(attackTime*0.035f);
                       break;
                   case 4:
                       velocity.X -= 0.05f;
                       velocity.Z -= 0.03f * (float)Math.Cos(attackTime * 0.035f);
                       break;
                    case 5:
                       // On the first living frame the enemy jumps 200 units back along X, then
                       // accelerates toward positive X.
                       if (attackTime ==1) position.X -= 200;
                       velocity.X += 0.5f;
                       velocity.Z -= 0.03f * (float)Math.Cos(attackTime * 0.035f);
                       break;
                   case 6:                       
                       // Rises to Y ≈ 7.9 over the first 149 frames with no horizontal push, then
                       // holds.
                       if (attackTime < 150)                       
                           this.position.Y = attackTime * 0.053f;
                   break;
                    case 7:
                       // A dash toward negative X for 19 frames, a pause while damping slows it,
                       // and then steady travel from frame 121 on.
                       if (attackTime < 20) velocity.X -= 0.9f;
                       if (attackTime > 120) velocity.X -= 0.5f;

                       break;
                   default:
                       velocity.X -= 0.05f;
                       break;

               }
               // Only X and Z are clamped; no case changes velocity.Y.
               velocity.X = MathHelper.Clamp(velocity.X, -maxVelocity.X, maxVelocity.X);
               velocity.Z = MathHelper.Clamp(velocity.Z, -maxVelocity.Z, maxVelocity.Z);
               
               this.position += velocity;
               // The clamp comes before the move and the damping after it. With a steady push a,
               // the stored speed settles at 19a and each frame moves 20a. For the default push of
               // -0.05, that is -1.0 per frame, unless maxVelocity.X is smaller.
               velocity *= 0.95f;
               
               if (vint != null)
               {
                   // Bobbing with an amplitude of 0.05 per frame and a period of about 63 frames,
                   // applied only to non-tank enemies that have a vint.
                   if(this.kind!=EnemyKind.BossTank) this.position.Y += 0.05f * (float)Math.Cos(count * 0.1f);
               }
               SetPosition(position);
               // The angle grows with count, so vint keeps turning.
               if (vint != null) vint.VirtualRotate(-count * 0.2f, 0, 0);

               if (this.kind == EnemyKind.BossTank)
               {
                   // Swings cannonAngle between 150 and 210, in step with a ±0.5 rock of the body.
                   cannonAngle = 180 + 30 * (float)Math.Cos(count * 0.05f);
                   body.VirtualRotate(0.5f  * (float)Math.Cos(count * 0.05f), 0, 0);
               }
               
           }
           else
           {
               
               // Dead branch: only the voxel spaces advance, so whatever SimpleBum started keeps
               // playing out.
               body.Update(gameTime);
               if(vint !=null)
               {
                   vint.Update(gameTime);
               }

              
           }
           

       }
       public void Draw( VoxelRender vr)
       {
           if(vint !=null) vint.Draw(vr);
           body.Draw(vr);        
           emmiter.Draw(vr);
       }
       public void DrawShadow(VoxelRender vr)
       {
           if(vint!=null)vint.DrawShadow(vr);
           body.DrawShadow(vr);
           emmiter.DrawShadow(vr);
       }
    }
}
