/*
 * Runs one scrolling stage of a voxel helicopter shooter: the constructor loads sounds, a numbered
 * catalogue of voxel models and enemy templates, lays a strip of land and edge pieces, then reads
 * the stage file, after which Init prepares enemies and prizes. GameplayUpdate is called once per
 * frame and moves the player, shots, enemies and scenery, resolves every collision, plays sounds
 * and scrolls the camera, while Draw renders a shadow pass and then the scene. EditorUpdate and
 * DrawEditor scroll the objects instead of the camera, and Save writes the same binary layout that
 * Load reads. The object, enemy and shot lists and the camera X from the renderer are shared by
 * all these methods and decide culling, removal and wrapping.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using VoxyEngine;
using System.IO;


#endregion

namespace AirKnight
{

    public class Level : IDisposable
    {
        #region Fields
        // Media components
        private ContentManager content;
        /// <summary>
        /// Supplies the graphics device, input, the global sound factor, on-screen messages, the
        /// sprite batch and the shadow render target.
        /// </summary>
        private ScreenManager screenManager;
        /// <summary>
        /// Owns the camera; its cameraPosition.X is the reference point for every visibility
        /// window, removal distance and wrap in this class.
        /// </summary>
        private VoxelRender vr;

        /// <summary>
        /// Frame counter advanced by each EditorUpdate call.
        /// </summary>
        int count = 0;

        /// <summary>
        /// Picks the stage file read by Load and written by Save, and the label built in the
        /// constructor.
        /// </summary>
        int levelNum = 0;

        /// <summary>
        /// Set by the constructor to "STAGE a-b", where a and b come from levelNum.
        /// </summary>
        public string levelName = "";

        //Game states
        public bool isCompleted;

        // Weapon
        int doubleShootCount = 0;
        /// <summary>
        /// Frames that must pass between player volleys: 7 normally and 4 while the speed-fire
        /// prize is active.
        /// </summary>
        int shootDelay = 7;

        /// <summary>
        /// Frames of triple fire remaining; each prize adds 500 and each play frame after the
        /// fly-in takes one away.
        /// </summary>
        int tripleShootCount = 0;

        /// <summary>
        /// Grows toward 100 after death or completion and scales the camera scroll down to a stop.
        /// </summary>
        int slowCount = 1;

        //Voxel interpretation
        VoxelSpace bodyVS;
        /// <summary>
        /// Passed to the Chopper together with bodyVS when the player is created.
        /// </summary>
        VoxelSpace vintVS;

        /// <summary>
        /// Catalogue indexed by position; GameObject.numberInBaseVS and the stage files store these
        /// indices, so entries must keep their order and new ones go at the end.
        /// </summary>
        public List<VoxelSpace> baseVoxelSpaces = new List<VoxelSpace>();
        /// <summary>
        /// Enemy templates indexed by position; stage files store the index and Load clones the
        /// template for each placed enemy.
        /// </summary>
        public List<Enemy> baseEnemys = new List<Enemy>();

        // Sound
        private SoundEffect chopperSound;
        private SoundEffect shotSound;
        private SoundEffect bumSound;
        private SoundEffect chopperCrashSound;
        private SoundEffect superBumSound;
        private SoundEffect prizeSound;
        /// <summary>
        /// A single reusable instance, stopped and restarted on each impact so impact sounds
        /// replace one another instead of piling up.
        /// </summary>
        private SoundEffectInstance bumInstance;
        /// <summary>
        /// Played only while stopped, so overlapping cistern explosions do not restart the sound.
        /// </summary>
        private SoundEffectInstance superBumSoundInstance;

        /// <summary>
        /// Base volume for every effect; Init multiplies it by the screen manager's sound factor.
        /// </summary>
        public float soundVolume = 0.8f;

        /// <summary>
        /// When true, player input and the fly-in are skipped, enemies are moved out of the lane in
        /// Init and the scroll speed is fixed.
        /// </summary>
        public bool demoMode = false;

        // Other variables
        private Random rnd = new Random();

        //Objects
        public Chopper chopper;

        List<GameObject> edges = new List<GameObject>();
        /// <summary>
        /// Scenery and prizes; the constructor strip and the stage file both add to this list.
        /// </summary>
        List<GameObject> gameObjects = new List<GameObject>();
        /// <summary>
        /// Live enemies cloned from baseEnemys by Load.
        /// </summary>
        List<Enemy> enemysList = new List<Enemy>();
        /// <summary>
        /// Player and enemy shots share this list; the enemyShot flag decides which side each one
        /// can hit.
        /// </summary>
        List<Shot> shots = new List<Shot>();

        /// <summary>
        /// Total editor scroll; Save adds it to each X so saved positions do not depend on where
        /// the editor is scrolled.
        /// </summary>
        public float levelPosition = 0.0f;
        /// <summary>
        /// Units per frame that the camera and the player advance; speed markers keep it between
        /// 0.5 and 2.5, and the stop marker can bring it to 0.
        /// </summary>
        float levelSpeed = 0.5f;

        #endregion

      
        /// <summary>
        /// Order matters: sounds, renderer, player and both catalogues must exist before Load,
        /// because Load indexes baseVoxelSpaces and baseEnemys.
        /// </summary>
        public Level(ScreenManager screenManager, int num)
        {
            levelNum = num;
            // A content manager of its own lets Dispose unload this level's sounds without
            // touching the game's shared content.
            content = new ContentManager(screenManager.Game.Services, "Content");
            this.screenManager = screenManager;
            #region Sound

            chopperSound = content.Load<SoundEffect>("chopper");
            shotSound = content.Load<SoundEffect>("shot");
            chopperCrashSound = content.Load<SoundEffect>("chopperCrash");
            bumSound = content.Load<SoundEffect>("bum");
            prizeSound = content.Load<SoundEffect>("prizeSound");


            // Bum sound
            bumInstance = bumSound.CreateInstance();

            // Super Bum sound
            superBumSound = content.Load<SoundEffect>("superBum");
            superBumSoundInstance = superBumSound.CreateInstance();

            #endregion

            //Voxel initialize
            vr = new VoxelRender(screenManager.GraphicsDevice);

            // The camera starts at X 64; the player's horizontal limits in GameplayUpdate are
            // measured from this X as it scrolls.
            vr.SetCameraPosition(new Vector3(64f, 94f, 95f), new Vector3(64f, 0f, 68f));

            bodyVS = new VoxelSpace("chopper.vxm");
            vintVS = new VoxelSpace("vint.vxm");

            // The player starts at X -29, behind the camera, and the 48-frame fly-in in
            // GameplayUpdate brings it forward.
            chopper = new Chopper(bodyVS, vintVS, new Vector3(-29f, 8f, 64f));


            #region Level Items
            baseVoxelSpaces.Add(new VoxelSpace("edge1.vxm")); // 0
            baseVoxelSpaces.Add(new VoxelSpace("edge2.vxm")); // 1
            baseVoxelSpaces.Add(new VoxelSpace("bridge.vxm")); // 2
            baseVoxelSpaces.Add(new VoxelSpace("brokenbridge.vxm")); // 3
            baseVoxelSpaces.Add(new VoxelSpace("land1.vxm")); // 4
            baseVoxelSpaces.Add(new VoxelSpace("hill1.vxm")); // 5
            baseVoxelSpaces.Add(new VoxelSpace("hill1round.vxm")); // 6
            baseVoxelSpaces.Add(new VoxelSpace("cistern.vxm")); // 7
            baseVoxelSpaces.Add(new VoxelSpace("zaborh.vxm")); // 8
            baseVoxelSpaces.Add(new VoxelSpace("zaborv.vxm")); // 9

            baseVoxelSpaces.Add(new VoxelSpace("roadh.vxm")); // 10
            baseVoxelSpaces.Add(new VoxelSpace("roadv.vxm")); // 11
            baseVoxelSpaces.Add(new VoxelSpace("home.vxm")); // 12
            baseVoxelSpaces.Add(new VoxelSpace("palms.vxm")); // 13
            // Entries 14–16 are the energy, speed-fire and triple-gun prizes, and 17–18 are the
            // speed-change and stop markers that Init and GameplayUpdate test by index.
            baseVoxelSpaces.Add(new VoxelSpace("prizeEnergy.vxm")); // 14
            baseVoxelSpaces.Add(new VoxelSpace("prizeDoubleSpeed.vxm")); // 15
            baseVoxelSpaces.Add(new VoxelSpace("prizeTriple.vxm")); // 16

            baseVoxelSpaces.Add(new VoxelSpace("speedChange.vxm")); // 17
            baseVoxelSpaces.Add(new VoxelSpace("speedStop.vxm")); // 18
            baseVoxelSpaces.Add(new VoxelSpace("eCannon.vxm")); // 19
            #endregion

            #region Enemys
            // Chopper
            baseEnemys.Add(new Enemy(Vector3.Zero, new Vector3(0.2f, 0f, 0.05f), new VoxelSpace("echopper.vxm"), new VoxelSpace("evint.vxm"), Enemy.EnemyKind.Chopper, 0, 40, baseEnemys.Count));
            // Passing baseEnemys.Count before each Add gives every template its own list index, so
            // this one is 1. The sixth arguments here (0–7, 999, 900, 998) match the case labels
            // in GameplayUpdate's attack switch.
            baseEnemys.Add(new Enemy(Vector3.Zero, new Vector3(0.2f, 0f, 0.05f), new VoxelSpace("echopper2.vxm"), new VoxelSpace("evint.vxm"), Enemy.EnemyKind.Chopper, 1, 50, baseEnemys.Count));
            baseEnemys.Add(new Enemy(Vector3.Zero, new Vector3(0.1f, 0f, 0.05f), new VoxelSpace("echopper3.vxm"), new VoxelSpace("evint.vxm"), Enemy.EnemyKind.Chopper, 2, 50, baseEnemys.Count));
            baseEnemys.Add(new Enemy(Vector3.Zero, new Vector3(0.2f, 0f, 0.3f), new VoxelSpace("echopper.vxm"), new VoxelSpace("evint.vxm"), Enemy.EnemyKind.Chopper, 3, 50, baseEnemys.Count));
            baseEnemys.Add(new Enemy(Vector3.Zero, new Vector3(0.2f, 0f, 0.3f), new VoxelSpace("echopper2.vxm"), new VoxelSpace("evint.vxm"), Enemy.EnemyKind.Chopper, 4, 50, baseEnemys.Count));
            baseEnemys.Add(new Enemy(Vector3.Zero, new Vector3(0.8f, 0f, 0.05f), new VoxelSpace("echopper4.vxm"), new VoxelSpace("evint.vxm"), Enemy.EnemyKind.Chopper, 5, 50, baseEnemys.Count));
            baseEnemys.Add(new Enemy(Vector3.Zero, new Vector3(0.0f, 0f, 0f), new VoxelSpace("echopper5.vxm"), new VoxelSpace("evint.vxm"), Enemy.EnemyKind.Chopper, 6, 50, baseEnemys.Count));
            baseEnemys.Add(new Enemy(Vector3.Zero, new Vector3(1.6f, 0f, 0.05f), new VoxelSpace("echopper6.vxm"), new VoxelSpace("evint.vxm"), Enemy.EnemyKind.Chopper, 7, 100, baseEnemys.Count));


            // Tank
            baseEnemys.Add(new Enemy(Vector3.Zero, Vector3.Zero, new VoxelSpace("eCannonTop.vxm"), null, Enemy.EnemyKind.BossTank, 999, 200, baseEnemys.Count));

            // Templates built with a null second voxel space, such as the next one, are skipped by
            // Init's height reset.
            baseEnemys.Add(new Enemy(Vector3.Zero, Vector3.Zero, new VoxelSpace("bossPart.vxm"), new VoxelSpace("evint.vxm"), Enemy.EnemyKind.Chopper, 900, 500, baseEnemys.Count));
            baseEnemys.Add(new Enemy(Vector3.Zero, Vector3.Zero, new VoxelSpace("boss1.vxm"), null, Enemy.EnemyKind.Chopper, 998, 1000, baseEnemys.Count));

            #endregion


            // A brown floor as wide as the stage, drawn in both the game and the editor.
            vr.CreateFloor(new Color(148, 84, 0), new Rectangle(-128, 20, 10280, 88));
            // Fourteen steps 12 units apart span 168 units, the distance GameplayUpdate moves a
            // looped object forward. Edge pieces go at Z 32 and Z 100, and the second is mirrored
            // on Z. Steps 0, 3, 6, 9 and 12 use edge1 and the rest edge2. Land is placed at steps
            // 0, 4, 8 and 12. Y is half the mesh height, so each piece rests on the floor.
            for (int c = 0; c <= 13; c++)
            {
                if (c % 4 == 0)
                {
                    AddObject(new GameObject(new Vector3(c * 12 - 12, baseVoxelSpaces[4].meshSize.Y / 2, 32), Vector3.Zero, baseVoxelSpaces[4], GameObject.GameObjectKind.Land1, 4));
                    AddObject(new GameObject(new Vector3(c * 12 - 12, baseVoxelSpaces[4].meshSize.Y / 2, 96), Vector3.Zero, baseVoxelSpaces[4], GameObject.GameObjectKind.Land1, 4));

                    AddObject(new GameObject(new Vector3(c * 12 + 12, baseVoxelSpaces[4].meshSize.Y / 2, 64), Vector3.Zero, baseVoxelSpaces[4], GameObject.GameObjectKind.Land1, 4));
                }
                if (c % 3 == 0)
                {
                    AddObject(new GameObject(new Vector3(c * 12, baseVoxelSpaces[0].meshSize.Y / 2, 32), Vector3.Zero, baseVoxelSpaces[0], GameObject.GameObjectKind.Edge1, 0));
                    AddObject(new GameObject(new Vector3(c * 12, baseVoxelSpaces[0].meshSize.Y / 2, 100), new Vector3(0.0f, 0.0f, 1.0f), baseVoxelSpaces[0], GameObject.GameObjectKind.Edge1, 0));
                }
                else
                {
                    AddObject(new GameObject(new Vector3(c * 12, baseVoxelSpaces[1].meshSize.Y / 2, 32), Vector3.Zero, baseVoxelSpaces[1], GameObject.GameObjectKind.Edge2, 1));
                    AddObject(new GameObject(new Vector3(c * 12, baseVoxelSpaces[1].meshSize.Y / 2, 100), new Vector3(0.0f, 0.0f, 1.0f), baseVoxelSpaces[1], GameObject.GameObjectKind.Edge2, 1));
                }
            }


            // Stage objects and enemies are appended after the strip.
            Load();

            int level = levelNum % 4;

            // The first number is levelNum / 4 + 1 and the second is levelNum % 4, so levelNum 5
            // gives "STAGE 2-1" and levelNum 4 gives "STAGE 2-0".
            levelName = "STAGE " + (levelNum / 4 + 1).ToString() + "-" + level;
        }



        /// <summary>
        /// Meant to run once before play: soundVolume is multiplied each time it is called, so a
        /// second call would scale the volume again.
        /// </summary>
        public void Init()
        {
            // Combines the level volume with the player's sound setting.
            soundVolume *= screenManager.sound;
            foreach (Enemy e in enemysList)
            {
                // Each enemy gets its own generators, seeded from 0–99, so their animations
                // differ.
                e.body.rnd = new Random(rnd.Next(0, 100));
                if (e.vint != null)
                    e.vint.rnd = new Random(rnd.Next(0, 100));

                if (e.vint != null)
                {
                    // Enemies with a second voxel space fly at height 8, except trajectory 6,
                    // which stays at 1.
                    if (e.trajectory != 6)
                        e.position.Y = 8;
                    else
                        e.position.Y = 1;
                }

                // Setting completeCount to 50 shortens the end delay after the last kill from 150
                // frames to 100 on stages that contain this enemy kind.
                if (e.kind == Enemy.EnemyKind.BossTank)
                {
                    e.position.Y = 6;
                    // The negative count gives each of these enemies a random head start.
                    e.count = rnd.Next(-1000, 0);
                    completeCount = 50;
                }
                // Z 10000 is far outside the 44–88 lane, so demo enemies never meet the player.
                if (demoMode)
                    e.position.Z = 10000;

                // SetPosition is called so the voxel models follow the adjusted positions.
                e.SetPosition(e.position);
            }

            foreach (GameObject g in gameObjects)
            {
                if (g.kind == GameObject.GameObjectKind.Prize)
                {
                    g.position.Y += 4;
                    // The speed markers are moved to Z 1000, out of the player's reach, but
                    // GameplayUpdate still triggers them by X alone.
                    if (g.numberInBaseVS == 17 || g.numberInBaseVS == 18)
                    {
                        g.position.Z = 1000;
                        g.voxelSpace.SetPosition(g.position);
                    }
                }
            }
        }
        /// <summary>
        /// Starts nonzero so the level is not counted complete on the first frame, before the enemy
        /// loop has counted anything.
        /// </summary>
        int livedEnemies = 999;
        /// <summary>
        /// Counts down one per frame while the player has no energy.
        /// </summary>
        public int deadCount = 120;

        #region General methods
        /// <summary>
        /// The box is widened by 4 on each side of Y so objects above or below a flat box are still
        /// caught. Looped pieces are never removed, and c-- keeps the index right after each
        /// RemoveAt.
        /// </summary>
        public void RemoveObject(BoundingBox bBox)
        {
            bBox.Max.Y += 4;
            bBox.Min.Y -= 4;
            for (int c = 0; c < gameObjects.Count; c++)
            {
                GameObject go = gameObjects[c];
                if (!go.looped && bBox.Intersects(go.bBox))
                    gameObjects.RemoveAt(c--);
            }

        }

        /// <summary>
        /// Removes every non-looped object whose position is within 6 units of the given point.
        /// </summary>
        public void RemoveObject(Vector3 position)
        {
            for (int c = 0; c < gameObjects.Count; c++)
            {
                GameObject go = gameObjects[c];
                if (!go.looped && Vector3.Distance(position, go.position) < 6)
                    gameObjects.RemoveAt(c--);
            }

        }

        public void AddObject(GameObject gameObject)
        {
            gameObjects.Add(gameObject);
        }

        public void AddEnemy(Enemy enemy)
        {
            enemysList.Add(enemy);
        }

        /// <summary>
        /// Unlike the object removers, this one has no looped check: any enemy within 6 units is
        /// removed.
        /// </summary>
        public void RemoveEnemy(Vector3 position)
        {
            for (int c = 0; c < enemysList.Count; c++)
            {
                Enemy e = enemysList[c];
                if (Vector3.Distance(position, e.position) < 6)
                    enemysList.RemoveAt(c--);
            }
        }
        #endregion

        /// <summary>
        /// Frames since all enemies died; the level completes when it reaches exactly 150.
        /// </summary>
        int completeCount = 0;
        /// <summary>
        /// Frames of play outside demo mode; the first 48 are the fly-in, and it also sets the
        /// phase of the prize bob and spin.
        /// </summary>
        int startCount = 0;
        /// <summary>
        /// Frames since the last player volley, compared with shootDelay.
        /// </summary>
        int shootCount = 0;


        #region GAMEPLAAAAAAAAAAAAAAAAY
        /// <summary>
        /// Each frame runs in a fixed order: completion check, player, shots, enemies, scenery and
        /// prizes, impact sound and damage, death check, then camera. Impacts set the bum and
        /// hitting flags so that one sound and one extra damage call happen at the end of the
        /// frame. Explosion shots are queued and joined to the shot list only after the scenery
        /// loop.
        /// </summary>
        public void GameplayUpdate(GameTime gameTime, KeyboardState pre, KeyboardState now)
        {
            // livedEnemies still holds the count from the previous frame; the enemy loop recounts
            // it below.
            if (livedEnemies == 0)
                completeCount++;

            // Nothing in this method clears isCompleted once it has been set.
            if (completeCount == 150)
                isCompleted = true;


            bool hitting = false;
            bool bum = false;

            #region Chopper state control
            // All player control stops at zero energy; the frame then counts down deadCount.
            if (chopper.energy > 0)
            {
                if (!demoMode)
                    startCount++;

                shootCount++;
                // After the 48-frame fly-in the player has control until the level is complete. Z
                // clamping and the forward push continue after completion, so the player keeps
                // pace with the camera.
                if (startCount > 48 && !demoMode)
                {
                    if (!isCompleted)
                    {
                        // The timers count down only while play is active, and the expiry message
                        // appears once, on the frame a timer reaches 0.
                        if (doubleShootCount > 0)
                        {
                            doubleShootCount--;
                            if (doubleShootCount == 0)
                            {
                                shootDelay = 7;
                                screenManager.AddMessage("SpeedFire Disabled");
                            }
                        }
                        if (tripleShootCount > 0)
                        {
                            tripleShootCount--;
                            if (tripleShootCount == 0)
                                screenManager.AddMessage("TripleGun Disabled");
                        }

                        // shootCount must exceed shootDelay, so a volley goes out every 8 frames
                        // normally and every 5 with speed fire.
                        if (screenManager.IsFireButton() && shootCount > shootDelay)
                        {
                            shootCount = 0;

                            // Normally two parallel shots fire from either side of the nose.
                            // Triple fire adds a center shot and spreads the side shots by 0.35
                            // per frame on Z. Shot speed is 2.5 plus levelSpeed, so shots outrun
                            // the scroll.
                            if (tripleShootCount <= 0)
                            {
                                shots.Add(new Shot(chopper.position + Vector3.Left * 2 + Vector3.Forward * 2 + Vector3.Down * 2,
                                    Vector3.Right * (2.5f + levelSpeed), Color.Yellow, 10));
                                shots.Add(new Shot(chopper.position + Vector3.Left * 2 + Vector3.Backward * 2 + Vector3.Down * 2,
                                    Vector3.Right * (2.5f + levelSpeed), Color.Yellow, 10));
                            }
                            else
                            {
                                shots.Add(new Shot(chopper.position + Vector3.Left * 2  + Vector3.Down * 2,
                                    Vector3.Right * (2.5f + levelSpeed), Color.Yellow, 10));
                                shots.Add(new Shot(chopper.position + Vector3.Left * 2 + Vector3.Forward * 2 + Vector3.Down * 2,
                                    Vector3.Right * (2.5f + levelSpeed) + Vector3.Forward * 0.35f, Color.Yellow, 10));
                                shots.Add(new Shot(chopper.position + Vector3.Left * 2 + Vector3.Backward * 2 + Vector3.Down * 2,
                                    Vector3.Right * (2.5f + levelSpeed) + Vector3.Backward * 0.35f, Color.Yellow, 10));
                            }
                            shotSound.Play(soundVolume, 0.0f, 0.0f);
                        }

                        // Input adds 0.1 per frame to the velocity, building momentum rather than
                        // setting the speed directly.
                        chopper.velocity.X += screenManager.GetInput().X * 0.1f;
                        chopper.velocity.Z -= screenManager.GetInput().Y * 0.1f;

                        // The player is held between 48 units behind and 24 units ahead of the
                        // camera; velocity is zeroed at the edge so it does not build up against
                        // the clamp.
                        if (chopper.position.X < vr.cameraPosition.X - 48 || chopper.position.X > vr.cameraPosition.X + 24)
                            chopper.velocity.X = 0;

                        if (chopper.position.Z < 44 || chopper.position.Z > 88)
                            chopper.velocity.Z = 0;

                        chopper.position.X = MathHelper.Clamp(chopper.position.X, vr.cameraPosition.X - 48, vr.cameraPosition.X + 24);
                        
                    }
                    chopper.position.Z = MathHelper.Clamp(chopper.position.Z, 44, 88);
                    chopper.position.X += levelSpeed;
                }
                else
                    if (!demoMode)
                    {
                        // Fly-in: the step shrinks from 2.38 at startCount 1 to 0.5 at 48 and adds
                        // 69.12 in total. From X -29 that gives about 40, which is 48 behind the
                        // camera's 88 after 48 frames at speed 0.5, exactly the left limit.
                        chopper.position.X += 0.5f;
                        chopper.position.X += 0.04f * (48 - startCount);               
                    }
            }
            else deadCount--;


            chopper.Update(gameTime);
            #endregion

            #region ShotsUpdate
            for (int c = 0; c < shots.Count; c++)
            {
                Shot s = shots[c];
                s.Update(gameTime);

                // Only enemy shots hurt the player; the test uses a fixed 6-unit distance rather
                // than the shot's sphere.
                if (Vector3.Distance(chopper.position, shots[c].position) < 6 && !chopper.isDead && !shots[c].isDead
                    && shots[c].enemyShot)
                {
                    shots[c].isDead = true;
                    bum = true;
                    chopper.Hit(shots[c].power);
                    hitting = true;
                }


                // Shots are culled past 55 units plus twice their radius ahead of the camera or 70
                // behind it, or once marked dead.
                if (s.position.X > vr.cameraPosition.X + 55 + s.bSphere.Radius * 2 || s.isDead || s.position.X < vr.cameraPosition.X - 70)
                    shots.RemoveAt(c--);
            }
            #endregion

            livedEnemies = 0;

            #region EnemyUpdate
            for (int c = 0; c < enemysList.Count; c++)
            {
                Enemy e = enemysList[c];
                if (!e.isDead)
                    livedEnemies++;

                // preDead tracks the previous frame, so the crash sound plays once, on the frame
                // an enemy dies.
                if (e.preDead != e.isDead)
                    chopperCrashSound.Play(soundVolume, 0.0f, 0.0f);
                e.preDead = e.isDead;


                // Enemies leave the list when dead and 80 behind, alive and 80 behind with no
                // forward X velocity, or 80 ahead moving forward after they have started
                // attacking.
                if (e.isDead && e.position.X < vr.cameraPosition.X - 80)
                    enemysList.RemoveAt(c--);

                if (e.position.X < vr.cameraPosition.X - 80 && e.velocity.X <= 0  && !e.isDead)
                    enemysList.RemoveAt(c--);

                if (e.position.X > vr.cameraPosition.X + 80 && e.velocity.X > 0 && e.attackTime > 0)
                    enemysList.RemoveAt(c--);


                // Only enemies within 120 units ahead are simulated; those further ahead are not
                // updated at all.
                if (e.position.X < vr.cameraPosition.X + 120)
                {
                    // Enemies fire only while alive and within 70 units ahead of the camera.
                    if (e.position.X < vr.cameraPosition.X + 70 && !e.isDead)
                    {
                        switch (e.trajectory)
                        {
                            #region Tank attack
                            case 900:
                                // Fires at attackTime 160, 170 … 210, six aimed shots per cycle,
                                // then resets once past 210. At cannonAngle 0 the direction is +X
                                // and at 90 it is -Z.
                                if (e.attackTime > 150 && e.attackTime % 10 == 0)
                                {
                                    Vector3 direction = new Vector3(0.5f * (float)Math.Cos(MathHelper.ToRadians(e.cannonAngle)), 0.0f,
                                        -0.5f * (float)Math.Sin(MathHelper.ToRadians(e.cannonAngle)));
                                    direction.Normalize();
                                    shots.Add(new Shot(e.position, direction * 1.5f, Color.Wheat, 5, true));
                                    shotSound.Play(soundVolume, 1.0f, 0.0f);
                                }
                                if (e.attackTime > 210)
                                    e.attackTime = 0;
                                break;
                            #endregion
                            #region Boss attack
                            case 999:
                                // Same aimed pattern with a shorter wait: eleven shots from 110 to
                                // 210.
                                if (e.attackTime > 100 && e.attackTime % 10 == 0)
                                {
                                    Vector3 direction = new Vector3(0.5f * (float)Math.Cos(MathHelper.ToRadians(e.cannonAngle)), 0.0f,
                                        -0.5f * (float)Math.Sin(MathHelper.ToRadians(e.cannonAngle)));
                                    direction.Normalize();
                                    shots.Add(new Shot(e.position, direction * 1.5f, Color.Wheat, 5, true));
                                    shotSound.Play(soundVolume, 1.0f, 0.0f);
                                }
                                
                                if (e.attackTime > 210)
                                    e.attackTime = 0;
                                break;
                            #endregion
                            // Trajectories 5 and 7 never fire.
                            case 5:
                            case 7:
                                break;

                            #region Chopper attack branch
                            case 0:
                                // One forward shot at attackTime 180, 360, and so on.
                                if (e.attackTime > 80 && e.attackTime % 180 == 0)
                                {
                                    shots.Add(new Shot(e.position + Vector3.Left * 4 + Vector3.Down * 2,
                                        Vector3.Left * 1, Color.Wheat, 5, true));
                                    shotSound.Play(soundVolume, 1.0f, 0.0f);
                                }
                                break;

                            case 1:
                                // Fires one shot whenever attackTime is a multiple of 40,
                                // including 0.
                                if (e.attackTime % 40 == 0)
                                {
                                    shots.Add(new Shot(e.position + Vector3.Left * 4 + Vector3.Down * 2,
                                        Vector3.Left * 1, Color.Wheat, 5, true));
                                    shotSound.Play(soundVolume, 1.0f, 0.0f);
                                }
                                break;

                            case 3:
                                if (e.attackTime % 40 == 0)
                                {
                                    shots.Add(new Shot(e.position + Vector3.Left * 4 + Vector3.Down * 2,
                                        Vector3.Left * 1, Color.Wheat, 5, true));
                                    shotSound.Play(soundVolume, 1.0f, 0.0f);
                                }
                                break;
                            case 4:
                                if (e.attackTime % 40 == 0)
                                {
                                    shots.Add(new Shot(e.position + Vector3.Left * 4 + Vector3.Down * 2,
                                        Vector3.Left * 1, Color.Wheat, 5, true));
                                    shotSound.Play(soundVolume, 1.0f, 0.0f);
                                }
                                break;
                            case 2:
                                // A cross of four shots, one in each direction on X and Z.
                                if (e.attackTime % 40 == 0)
                                {
                                    shots.Add(new Shot(e.position + Vector3.Left * 2 + Vector3.Down * 2,
                                        Vector3.Left * 1, Color.Wheat, 5, true));
                                    shots.Add(new Shot(e.position + Vector3.Right * 2 + Vector3.Down * 2,
                                        Vector3.Right * 1, Color.Wheat, 5, true));
                                    shots.Add(new Shot(e.position + Vector3.Forward * 2 + Vector3.Down * 2,
                                        Vector3.Forward * 1, Color.Wheat, 5, true));
                                    shots.Add(new Shot(e.position + Vector3.Backward * 2 + Vector3.Down * 2,
                                        Vector3.Backward * 1, Color.Wheat, 5, true));
                                    shotSound.Play(soundVolume, 1.0f, 0.0f);
                                }
                                break;
                            case 6:
                                // After 150, every 5 ticks a unit-speed shot goes out at angle
                                // attackTime × 0.1 radians, so successive shots sweep round in a
                                // spiral.
                                if (e.attackTime > 150 && e.attackTime % 5 == 0)
                                {
                                    Vector3 direct = new Vector3((float)Math.Cos(e.attackTime * 0.1f), 0, (float)Math.Sin(e.attackTime * 0.1f));

                                    direct.Normalize();
                                    shots.Add(new Shot(e.position + Vector3.Down * 2,
                                        direct, Color.Wheat, 5, true));
                                    shotSound.Play(soundVolume, 1.0f, 0.0f);
                                }
                                break;
                                #endregion
                        }
                    }

                    // Player shots within 6 units damage the enemy; each shot is marked dead so it
                    // can score only once.
                    for (int k = 0; k < shots.Count; k++)
                    {
                        if (Vector3.Distance(e.position, shots[k].position) < 6 && !e.isDead && !shots[k].isDead
                            && !shots[k].enemyShot)
                        {
                            shots[k].isDead = true;
                            bum = true;
                            e.Hit(shots[k].power, rnd);
                        }
                    }

                    // Ramming costs the player 15 and the enemy 25 and halves both velocities.
                    if (Vector3.Distance(e.position, chopper.position) < 6 && !e.isDead && !chopper.isDead)
                    {
                        chopper.Hit(15);
                        e.Hit(25, rnd);
                        hitting = true;
                        bum = true;
                        chopper.velocity *= 0.5f;
                        e.velocity *= 0.5f;
                    }

                    // The player's position goes to the enemy's own update.
                    e.Update(gameTime, chopper.position);
                }
            }
            #endregion

            // Sums the voxels the player knocks out of scenery this frame; the total is added as
            // damage at the end.
            int bumTime = 0;

            // Explosion shots are queued here so the inner shot loops do not see them until the
            // next frame.
            List<Shot> addShots = new List<Shot>();

            #region GameObjectsUpdate
            for (int c = 0; c < gameObjects.Count; c++)
            {
                GameObject go = gameObjects[c];
                {

                    // A looped piece 84 units behind jumps 168 ahead, the span of the constructor
                    // strip, so -85 becomes +83, and a damaged piece is rebuilt. Other objects are
                    // dropped once 120 behind.
                    if (go.position.X < vr.cameraPosition.X - 84)
                    {
                        if (go.looped)
                        {    
                            go.position.X += 168;
                            if (go.isHitted)
                            {
                                go.Restore();
                            }
                        }
                        else
                        {
                            if (go.position.X < vr.cameraPosition.X - 120)
                                gameObjects.RemoveAt(c--);
                        }
                    }

                    go.Update(gameTime);
                    if (go.kind == GameObject.GameObjectKind.Prize && !go.isHitted)
                    {
                        // Prizes bob 0.5 around height 4 and spin, both driven by startCount.
                        go.position.Y = 4 + 0.5f * (float)Math.Cos(startCount * 0.1f);
                        go.voxelSpace.VirtualRotate(startCount * 0.05f, 0, 0);
                        // While a speed marker is less than 50 ahead, the speed changes by 2% per
                        // frame: mirror.X 0 speeds up and 1 slows down, clamped to 0.5–2.5. Going
                        // from 0.5 to 2.5 takes about 82 frames.
                        if (go.numberInBaseVS == 17 && go.mirror.X == 0 && go.position.X < vr.cameraPosition.X + 50)
                        {
                            levelSpeed *= 1.02f;
                            levelSpeed = MathHelper.Clamp(levelSpeed, 0.5f, 2.5f);
                        }
                        if (go.numberInBaseVS == 17 && go.mirror.X == 1 && go.position.X < vr.cameraPosition.X + 50)
                        {
                            levelSpeed *= 0.98f;
                            levelSpeed = MathHelper.Clamp(levelSpeed, 0.5f, 2.5f);
                        }

                        // The stop marker slows by 2% per frame with no 0.5 floor and snaps to 0
                        // below 0.025; from 0.5 that takes 149 frames.
                        if (go.numberInBaseVS == 18 && go.position.X < vr.cameraPosition.X + 20)
                        {
                            levelSpeed *= 0.98f;
                            if (levelSpeed < 0.025f)
                                levelSpeed = 0;
                        }

                        // Pickup uses a 6-unit distance; the prize is moved to X -1000 so it
                        // cannot be taken twice.
                        if (Vector3.Distance(chopper.position, go.position) < 6)
                        {
                            go.position.X = -1000;
                            prizeSound.Play(soundVolume, 0.0f, 0.0f);
                            if (go.numberInBaseVS == 14)
                            {
                                chopper.energy += 25;
                                chopper.energy = MathHelper.Clamp(chopper.energy, 0, chopper.maxEnergy);
                                screenManager.AddMessage("Energy +25");
                            }
                            // Durations add up, so a second pickup before expiry gives 1000
                            // frames.
                            if (go.numberInBaseVS == 15)
                            {
                                screenManager.AddMessage("SpeedFire Enabled");
                                doubleShootCount += 500;
                                shootDelay = 4;
                            }
                            if (go.numberInBaseVS == 16)
                            {
                                screenManager.AddMessage("TripleGun Enabled");
                                tripleShootCount += 500;
                            }
                        }
                    }

                    // Non-prize objects within 120 of the camera can be carved by shots, the
                    // player and enemies.
                    if (go.position.X > vr.cameraPosition.X - 120 && go.position.X < vr.cameraPosition.X + 120 && go.kind != GameObject.GameObjectKind.Prize)
                    {
                        for (int d = 0; d < shots.Count; d++)
                        {
                            if (go.bBox.Intersects(shots[d].bSphere))
                            {
                                // The voxel count before carving is compared afterwards; any
                                // change means the shot actually hit something.
                                int count = go.voxelSpace.voxels.Count;
                                // A sphere above radius 6 carves one crater 10 units up with its
                                // radius reduced by 6, with a stronger push for cisterns. Smaller
                                // shots carve three spheres of 0.6 × radius at heights -1, 1 and
                                // 5, each jittered from -1.0 to 0.9 on X and Z.
                                if (shots[d].bSphere.Radius > 6)
                                {
                                    if (go.kind == GameObject.GameObjectKind.Cistern)
                                    {
                                        go.SphereHit(shots[d].position + Vector3.Up * 10, shots[d].bSphere.Radius - 6, shots[d].speed * 0.1f, 0.015f);
                                    }
                                    else
                                    {
                                        go.SphereHit(shots[d].position + Vector3.Up * 10, shots[d].bSphere.Radius - 6, shots[d].speed * 0.02f);
                                    }
                                }
                                else
                                {
                                    go.SphereHit(shots[d].position + new Vector3(rnd.Next(-10, 10) * 0.1f, -1, rnd.Next(-10, 10) * 0.1f),
                                        shots[d].bSphere.Radius * 0.6f, shots[d].speed * 0.02f);
                                    go.SphereHit(shots[d].position + new Vector3(rnd.Next(-10, 10) * 0.1f, 1, rnd.Next(-10, 10) * 0.1f),
                                        shots[d].bSphere.Radius * 0.6f, shots[d].speed * 0.02f);
                                    go.SphereHit(shots[d].position + new Vector3(rnd.Next(-10, 10) * 0.1f, 5, rnd.Next(-10, 10) * 0.1f),
                                        shots[d].bSphere.Radius * 0.6f, shots[d].speed * 0.02f);
                                }

                                if (go.voxelSpace.voxels.Count != count)
                                {
                                    // A cistern detonates once: a transparent explosion shot
                                    // carrying the hitting shot's speed is queued.
                                    if (go.kind == GameObject.GameObjectKind.Cistern && !go.isDetonated)
                                    {
                                        go.isDetonated = true;
                                        addShots.Add(new Shot(go.position, shots[d].speed, Color.Transparent, 18, 10));
                                        if (superBumSoundInstance.State == SoundState.Stopped)
                                        {
                                            superBumSoundInstance.Volume = soundVolume;
                                            superBumSoundInstance.Play();
                                        }
                                    }
                                    go.isHitted = true;
                                    go.voxelSpace.BuildMesh();
                                    // A weak object costs the shot 3 power instead of stopping it,
                                    // so a shot with power 10 passes three weak objects (7, 4, 1)
                                    // and dies on the fourth at -2.
                                    if (go.isWeak)
                                    {
                                        shots[d].power -= 3; if (shots[d].power < 0)
                                        {
                                            bum = true;
                                            shots[d].isDead = true;
                                        }
                                    }
                                    else
                                    {
                                        shots[d].isDead = true;
                                        bum = true;
                                    }
                                }
                            }
                        }


                        // The player carves a 5-unit sphere within 16 units; hitting a cistern
                        // costs 30 and detonates it.
                        if (chopper.energy > 0 && Vector3.Distance(chopper.position, go.position) < 16)
                        {
                            int count = go.voxelSpace.voxels.Count;
                            go.SphereHit(chopper.position, 5, chopper.velocity * 0.02f);
                            if (go.voxelSpace.voxels.Count != count)
                            {

                                if (go.kind == GameObject.GameObjectKind.Cistern && !go.isDetonated)
                                {
                                    go.isDetonated = true;
                                    chopper.Hit(30);
                                    addShots.Add(new Shot(go.position, chopper.velocity, Color.Transparent, 18, 10));
                                    if (superBumSoundInstance.State == SoundState.Stopped)
                                    {
                                        superBumSoundInstance.Volume = soundVolume;
                                        superBumSoundInstance.Play();
                                    }
                                }

                                go.voxelSpace.BuildMesh();
                                go.isHitted = true;
                                // Against anything but the Weak kind, the player loses half its
                                // speed and takes one damage per voxel removed, applied later
                                // through bumTime.
                                if (go.kind != GameObject.GameObjectKind.Weak)
                                {
                                    bum = true;
                                    chopper.velocity *= 0.5f;
                                    hitting = true;
                                    bumTime += count - go.voxelSpace.voxels.Count;
                                }
                            }
                        }


                        // Enemies carve scenery the same way and take one damage per voxel they
                        // remove.
                        foreach (Enemy e in enemysList)
                        {
                            if (e.position.X < vr.cameraPosition.X + 120 && Vector3.Distance(e.position, go.position) < 16)
                            {
                                int count = go.voxelSpace.voxels.Count;
                                go.SphereHit(e.position, 5, e.velocity * 0.02f);

                                if (go.voxelSpace.voxels.Count != count)
                                {

                                    if (go.kind == GameObject.GameObjectKind.Cistern && !go.isDetonated)
                                    {
                                        go.isDetonated = true;
                                        e.Hit(30, rnd);
                                        addShots.Add(new Shot(go.position, e.velocity, Color.Transparent, 18, 10));
                                        if (superBumSoundInstance.State == SoundState.Stopped)
                                        {
                                            superBumSoundInstance.Volume = soundVolume;
                                            superBumSoundInstance.Play();
                                        }
                                    }
                                    go.voxelSpace.BuildMesh();
                                    go.isHitted = true;
                                    if (go.kind != GameObject.GameObjectKind.Weak)
                                    {
                                        bum = true;
                                        e.Hit(count - go.voxelSpace.voxels.Count, rnd);
                                    }
                                }
                            }
                        }

                    

                    }
                }
            }

            shots.AddRange(addShots);
            #endregion

            #region Hit Sound
            // The impact sound is restarted with a random pitch from 0.0 to 0.9.
            if  (bum)
            {
                bumInstance.Stop();
                bumInstance.Volume = soundVolume;
                bumInstance.Pitch = rnd.Next(0, 10) * 0.1f;
                bumInstance.Play();
            }

            // bumTime is applied only when something set hitting, so an enemy-shot hit with no
            // scenery contact calls Hit(0).
            if (hitting)
                chopper.Hit(bumTime);
            #endregion

            #region Kill Chopper
            // Kill is called once, on the first frame energy is at or below zero.
            if (chopper.energy <= 0 && !chopper.isDead)
            {
                chopper.Kill();
                chopperCrashSound.Play(soundVolume, 0.0f, 0.0f);
            }
            #endregion

            #region Level speed change
            // Set after the prize logic, so in demo mode the camera always scrolls at 0.25.
            if (demoMode)
                levelSpeed = 0.25f;
            #endregion

            #region Camera update
            // After death or completion, slowCount rises from 1 to 100, so the scroll goes 0.98,
            // 0.97 … of levelSpeed and stops after 99 frames.
            if (!chopper.isDead && !isCompleted)
                vr.CameraTranslate(new Vector3(levelSpeed, 0, 0));
            else
            {
                if (slowCount < 100)
                    slowCount++;
                vr.CameraTranslate(new Vector3((100 - slowCount) * 0.01f * levelSpeed, 0, 0));
            }
            #endregion
        }

#endregion

        #region EDITOOOOOOOOOOOOOOOOOOOOOOOOOORRRRR 
        /// <summary>
        /// The editor camera stays fixed: while an arrow key is held, every object and enemy moves
        /// 4 units and levelPosition records the offset. Left is ignored at position 0.
        /// </summary>
        public void EditorUpdate(GameTime gameTime, KeyboardState pre, KeyboardState now)
        {
            count++;
            if (now.IsKeyDown(Keys.Right))
            {
                levelPosition += 4;
                foreach (GameObject go in gameObjects)
                {
                    // Looped pieces that reach -48 are moved to 144 and then stepped to 140, so
                    // the strip wraps while scrolling right.
                    if (go.looped && go.position.X <= -48)
                        go.position.X = 144;

                    go.position.X -= 4;
                    go.Update(gameTime);
                }

                foreach (Enemy e in enemysList)
                {
                    e.position.X -= 4;
                    e.SetPosition(e.position);
                }
            }
            if (now.IsKeyDown(Keys.Left) && levelPosition > 0)
            {
                levelPosition -= 4;
                foreach (GameObject go in gameObjects)
                {
                    // The mirror of the right-scroll wrap: pieces at 144 or beyond go to -48 and
                    // then step to -44.
                    if (go.looped && go.position.X >= 144)
                        go.position.X = -48;

                    go.position.X += 4;
                    go.Update(gameTime);
                }

                foreach (Enemy e in enemysList)
                {
                    e.position.X += 4;
                    e.SetPosition(e.position);
                }
            }

            if (levelPosition < 0.0f)
                levelPosition = 0.0f;
        }
        /// <summary>
        /// Renders the same two passes as Draw, but culls scenery to a fixed X window of -32 to 196
        /// because objects move and the camera does not. currentObject is the model being placed
        /// and is drawn last in both passes.
        /// </summary>
        public void DrawEditor(VoxelSpace currentObject, string gameMode)
        {
            #region Shadows
            screenManager.GraphicsDevice.Clear(Color.Black);
            screenManager.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            screenManager.GraphicsDevice.BlendState = BlendState.Opaque;
            // The shadow pass renders into the screen manager's render target, which the colour
            // pass then uses through DrawShadowMap.
            vr.BeginShadows();

            foreach (GameObject go in gameObjects)
            {
                if (go.position.X < 196 && go.position.X > -32)
                    go.DrawShadow(vr);
            }

            foreach (Enemy e in enemysList)
            {
                if (e.position.X < vr.cameraPosition.X + 80)
                    e.DrawShadow(vr);
            }
            currentObject.DrawShadow(vr);

            vr.EndShadows(screenManager.gameRtg);
            #endregion

            screenManager.GraphicsDevice.Clear(Color.Black);

            vr.DrawFloor();

            #region DrawVoxels
            vr.DrawShadowMap(screenManager.SpriteBatch);
            foreach (GameObject go in gameObjects)
            {
                if (go.position.X < 196 && go.position.X > -32)
                    go.Draw(vr);
            }
            foreach (Enemy e in enemysList)
            {
                if (e.position.X < vr.cameraPosition.X + 80)
                    e.Draw(vr);
            }
            currentObject.Draw(vr);
            #endregion

            // Text overlay with the editor title, the scroll position and the mode string.
            screenManager.SpriteBatch.Begin();
            screenManager.SpriteBatch.DrawString(screenManager.SmallFont, "Level Editor", new Vector2(10, 5), Color.White);
            screenManager.SpriteBatch.DrawString(screenManager.SmallFont, "Position: " + levelPosition.ToString(), new Vector2(10, 20), Color.Blue);
            screenManager.SpriteBatch.DrawString(screenManager.SmallFont, "Mode: " + gameMode, new Vector2(10, 35), Color.Red);
            screenManager.SpriteBatch.End();
        }
        #endregion


        #region DRAAAAAAAWNIIIIIIIIIIIIINNG
        /// <summary>
        /// Shadow casters must go between BeginShadows and EndShadows before the colour pass.
        /// Scenery is culled to 120 behind through 80 ahead of the camera, enemies only on the
        /// ahead side, and shots and the player are drawn without culling.
        /// </summary>
        public void Draw()
        {

            screenManager.GraphicsDevice.Clear(Color.Black);

            vr.BeginShadows();

            foreach (GameObject go in gameObjects)
            {
                if (go.position.X > vr.cameraPosition.X - 120 && go.position.X < vr.cameraPosition.X + 80)
                    go.DrawShadow(vr);
            }

            foreach (Enemy e in enemysList)
            {
                if (e.position.X < vr.cameraPosition.X + 80)
                    e.DrawShadow(vr);
            }

            foreach (Shot s in shots)
            {
                s.DrawShadow(vr);
            }
            chopper.DrawShadow(vr);


            vr.EndShadows(screenManager.gameRtg);
            screenManager.GraphicsDevice.Clear(Color.Black);

            vr.DrawFloor();

            vr.DrawShadowMap(screenManager.SpriteBatch);

            #region ObjectsDrawingOptimization
            foreach (GameObject go in gameObjects)
            {
                if (go.position.X > vr.cameraPosition.X - 120 && go.position.X < vr.cameraPosition.X + 80)
                    go.Draw(vr);
            }

            foreach (Enemy e in enemysList)
            {
                if (e.position.X < vr.cameraPosition.X + 80)
                    e.Draw(vr);
            }

            foreach (Shot s in shots)
            {
                s.Draw(vr);
            }
            chopper.Draw(vr);
            #endregion 
        }
        #endregion

        /// <summary>
        /// Unloads the assets loaded through this level's own content manager.
        /// </summary>
        public void Dispose()
        {
            content.Unload();
        }


        /// <summary>
        /// Layout: an object count, then for each object position X, Y, Z, mirror X, Y, Z and kind
        /// and catalogue index; then an enemy count, and for each enemy X, Y, Z and template index.
        /// Load reads exactly this order.
        /// </summary>
        public void Save()
        {
            // The path is relative to the working directory and points into the content project,
            // not the deployed Content folder that Load opens.
            BinaryWriter bw = new BinaryWriter(File.Open("../../../../../AirKnight/AirKnightContent/stage"
                + levelNum.ToString()+".stg", FileMode.Create));

            // Only objects that are not looped are counted, so the count matches the records that
            // follow; the looped strip stays in the live list.
            int count = 0;
            for (int c = 0; c < gameObjects.Count; c++)
                if (!gameObjects[c].looped)
                    count++;

            bw.Write(count);
            foreach (GameObject go in gameObjects)
            {
                if (!go.looped)
                {
                    // Adding levelPosition undoes the editor scroll so stored X values are
                    // absolute.
                    bw.Write(go.position.X + levelPosition);
                    bw.Write(go.position.Y);
                    bw.Write(go.position.Z);

                    bw.Write(go.mirror.X);
                    bw.Write(go.mirror.Y);
                    bw.Write(go.mirror.Z);

                    bw.Write((int)go.kind);
                    bw.Write(go.numberInBaseVS);
                }
            }

            // Every enemy is written; unlike objects, there is no looped filter.
            bw.Write(enemysList.Count);
            foreach (Enemy e in enemysList)
            {
                bw.Write(e.position.X + levelPosition);
                bw.Write(e.position.Y);
                bw.Write(e.position.Z);
                bw.Write(e.numberInBaseEnemys);
            }


            bw.Close();
        }
        /// <summary>
        /// Opened through TitleContainer from the deployed content; the catalogues must already be
        /// filled because each record is resolved by index.
        /// </summary>
        public void Load()
        {
            try
            {
                BinaryReader br = new BinaryReader(TitleContainer.OpenStream("Content/stage"
                    + levelNum.ToString() + ".stg"));

                try
                {
                    // Any exception inside this block ends reading quietly, keeping everything
                    // added up to that point.
                    int count = br.ReadInt32();
                    for (int c = 0; c < count; c++)
                    {
                        Vector3 position = new Vector3(br.ReadSingle(), br.ReadSingle(), br.ReadSingle());
                        Vector3 mirror = new Vector3(br.ReadSingle(), br.ReadSingle(), br.ReadSingle());
                        GameObject.GameObjectKind kind = (GameObject.GameObjectKind)br.ReadInt32();
                        int number = br.ReadInt32();
                        AddObject(new GameObject(position, mirror, baseVoxelSpaces[number], kind, number));
                    }

                    count = br.ReadInt32();
                    for (int c = 0; c < count; c++)
                    {
                        Vector3 position = new Vector3(br.ReadSingle(), br.ReadSingle(), br.ReadSingle());
                        int number = br.ReadInt32();
                        // Each placed enemy is built from its template with the stored position.
                        AddEnemy(new Enemy(position, baseEnemys[number]));
                   }
                }
                catch (Exception) { }

                br.Close();

            }
            catch (FileNotFoundException)
            {
                // Only a missing file is reported; the level then has just the constructor strip
                // and no enemies.
                Console.WriteLine("File Not Found");
            }
        }
    }
}
