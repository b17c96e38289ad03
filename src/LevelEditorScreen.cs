/*
 * Lets the user place and remove level objects and enemies with the mouse. LoadContent builds a
 * palette of template GameObjects from the level's base voxel spaces, and level.baseEnemys serves
 * as the enemy palette. Each Update projects the cursor onto the ground plane, snaps it to whole X
 * and Z units and moves the selected template there. It then handles mouse edges: the middle
 * button switches mode, the wheel changes the selection, left click adds a copy and a held right
 * button removes. Escape saves the level and exits. Drawing is handed to level.DrawEditor together
 * with the preview model and the mode name.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using VoxyEngine;

namespace AirKnight
{
    class LevelEditorScreen : Screen
    {
        enum EditorMode
        {
            ObjectsMode,
            EnemiesMode
        }
        List<GameObject> baseObjects = new List<GameObject>();
        ContentManager content;
        Level level;
        int levelNum;
        EditorMode editorMode = EditorMode.ObjectsMode;
        /// <summary>
        /// Keyboard and mouse states from this frame and the previous one, used for press-edge
        /// checks and passed on to level.EditorUpdate.
        /// </summary>
        KeyboardState now;
        KeyboardState pre;
        VoxelRender vr;
        GameObject currentObject; 
        Enemy currentEnemy;
        int current;
        int currentEn;
        /// <summary>
        /// The plane y = 0, which the cursor ray is intersected with.
        /// </summary>
        Plane ground = new Plane(0, 1, 0, 0);
        MouseState nowMouse;
        MouseState preMouse;
        public LevelEditorScreen(int levelNum)
        {
            this.levelNum = levelNum;                    
        }
        public override void Unload()
        {
            content.Unload();
        }
        public override void LoadContent()
        {
            // Created only once, so a repeated LoadContent reuses the same ContentManager.
            if (content == null)
                content = new ContentManager(ScreenManager.Game.Services, "Content");
            this.level = new Level(ScreenManager, levelNum);
            vr = new VoxelRender(ScreenManager.GraphicsDevice);
            // Palette of 25 templates; some voxel spaces appear more than once with a different
            // second vector. The indices used need baseVoxelSpaces to reach at least 19, and the
            // enemy palette needs at least one entry.
            baseObjects.Add(new GameObject(Vector3.Zero, Vector3.Zero, level.baseVoxelSpaces[2], GameObject.GameObjectKind.Bridge, 2));
            baseObjects.Add(new GameObject(Vector3.Zero, Vector3.Zero, level.baseVoxelSpaces[3], GameObject.GameObjectKind.Bridge, 3));
            baseObjects.Add(new GameObject(Vector3.Zero, new Vector3(0, 0, 1), level.baseVoxelSpaces[3], GameObject.GameObjectKind.Bridge, 3));
            baseObjects.Add(new GameObject(Vector3.Zero, Vector3.Zero, level.baseVoxelSpaces[5], GameObject.GameObjectKind.Hill, 5));
            baseObjects.Add(new GameObject(Vector3.Zero, new Vector3(0, 0, 1), level.baseVoxelSpaces[5], GameObject.GameObjectKind.Hill, 5));
            baseObjects.Add(new GameObject(Vector3.Zero, Vector3.Zero, level.baseVoxelSpaces[6], GameObject.GameObjectKind.Hill, 6));
            baseObjects.Add(new GameObject(Vector3.Zero, new Vector3(0, 0, 1), level.baseVoxelSpaces[6], GameObject.GameObjectKind.Hill, 6));
            baseObjects.Add(new GameObject(Vector3.Zero, new Vector3(1, 0, 0), level.baseVoxelSpaces[6], GameObject.GameObjectKind.Hill, 6));
            baseObjects.Add(new GameObject(Vector3.Zero, new Vector3(1, 0, 1), level.baseVoxelSpaces[6], GameObject.GameObjectKind.Hill, 6));
            baseObjects.Add(new GameObject(Vector3.Zero, Vector3.Zero, level.baseVoxelSpaces[7], GameObject.GameObjectKind.Cistern, 7));
            baseObjects.Add(new GameObject(Vector3.Zero, Vector3.Zero, level.baseVoxelSpaces[8], GameObject.GameObjectKind.Weak, 8));
            baseObjects.Add(new GameObject(Vector3.Zero, Vector3.Zero, level.baseVoxelSpaces[9], GameObject.GameObjectKind.Weak, 9));
            baseObjects.Add(new GameObject(Vector3.Zero, Vector3.Zero, level.baseVoxelSpaces[10], GameObject.GameObjectKind.Hill, 10));
            baseObjects.Add(new GameObject(Vector3.Zero, Vector3.Zero, level.baseVoxelSpaces[11], GameObject.GameObjectKind.Hill, 11));
            baseObjects.Add(new GameObject(Vector3.Zero, Vector3.Zero, level.baseVoxelSpaces[12], GameObject.GameObjectKind.Hill, 12));
            baseObjects.Add(new GameObject(Vector3.Zero, new Vector3(0, 0, 1), level.baseVoxelSpaces[12], GameObject.GameObjectKind.Hill, 12));
            baseObjects.Add(new GameObject(Vector3.Zero, Vector3.Zero, level.baseVoxelSpaces[13], GameObject.GameObjectKind.Weak, 13));
            baseObjects.Add(new GameObject(Vector3.Zero, new Vector3(1, 0, 0), level.baseVoxelSpaces[13], GameObject.GameObjectKind.Weak, 13));
            baseObjects.Add(new GameObject(Vector3.Zero, Vector3.Zero, level.baseVoxelSpaces[14], GameObject.GameObjectKind.Prize, 14));
            baseObjects.Add(new GameObject(Vector3.Zero, Vector3.Zero, level.baseVoxelSpaces[15], GameObject.GameObjectKind.Prize, 15));
            baseObjects.Add(new GameObject(Vector3.Zero, Vector3.Zero, level.baseVoxelSpaces[16], GameObject.GameObjectKind.Prize, 16));
            baseObjects.Add(new GameObject(Vector3.Zero, Vector3.Zero, level.baseVoxelSpaces[17], GameObject.GameObjectKind.Prize, 17));
            baseObjects.Add(new GameObject(Vector3.Zero, new Vector3(1, 0, 0), level.baseVoxelSpaces[17], GameObject.GameObjectKind.Prize, 17));
            baseObjects.Add(new GameObject(Vector3.Zero, Vector3.Zero, level.baseVoxelSpaces[18], GameObject.GameObjectKind.Prize, 18));
            baseObjects.Add(new GameObject(Vector3.Zero, Vector3.Zero, level.baseVoxelSpaces[19], GameObject.GameObjectKind.Hill, 19));
            currentObject = baseObjects[current];            
            currentEnemy = level.baseEnemys[0];
            // Resets XNA's elapsed time so the time spent loading is not treated as lag.
            ScreenManager.Game.ResetElapsedTime();
        }
        public override void Update(GameTime gameTime)
        {      
            // Shifted before reading, so on the first frame pre holds the default state with no
            // keys down.
            pre = now;
            now = Keyboard.GetState();
            preMouse = nowMouse;
            nowMouse = Mouse.GetState();
            if (now.IsKeyDown(Keys.Escape))
            {
                level.Save();
                ScreenManager.Game.Exit();
            }
            Vector3 point = CalculateMouse3DPosition();
            // The casts truncate toward zero, e.g. 5.9 → 5 and -3.7 → -3, which snaps the previews
            // to whole units.
            point.X = (int)point.X;
            point.Z = (int)point.Z;
            if (nowMouse.MiddleButton == ButtonState.Pressed&&preMouse.MiddleButton==ButtonState.Released)
            {
                // Cycles 0 → 1 → 0, i.e. ObjectsMode → EnemiesMode → ObjectsMode.
                if ((int)editorMode < 1) editorMode ++;
                else
                    editorMode = EditorMode.ObjectsMode;
            }
            // Only the direction of the change in the cumulative wheel value matters, so each
            // frame moves the selection by at most one. It stops at either end of the list rather
            // than wrapping.
            if (nowMouse.ScrollWheelValue > preMouse.ScrollWheelValue)
            {
                if (editorMode == EditorMode.ObjectsMode&&current<baseObjects.Count-1)
                {
                    current++;
                    currentObject = baseObjects[current];
                }
                if (editorMode == EditorMode.EnemiesMode&&currentEn<level.baseEnemys.Count-1)
                {
                    currentEn++;
                    currentEnemy = level.baseEnemys[currentEn];
                }
            }
            if (nowMouse.ScrollWheelValue < preMouse.ScrollWheelValue)
            {
                if (editorMode == EditorMode.ObjectsMode&&current>0)
                {
                    current--;
                    currentObject = baseObjects[current];
                }
                if (editorMode == EditorMode.EnemiesMode&&currentEn>0)
                {
                    currentEn--;
                    currentEnemy = level.baseEnemys[currentEn];
                }
            }
            if (nowMouse.LeftButton == ButtonState.Pressed && preMouse.LeftButton == ButtonState.Released)
            {
                if (editorMode == EditorMode.ObjectsMode)
                {
                    // Copies the template at the position set by the previous Update, since the
                    // preview is moved only further down.
                    level.AddObject(new GameObject(currentObject.position, currentObject));
                }
                if (editorMode == EditorMode.EnemiesMode)
                {
                    level.AddEnemy(new Enemy(currentEnemy.position, currentEnemy));
                }
            }
            // Checked every frame while the button is held, not just on the press.
            if (nowMouse.RightButton == ButtonState.Pressed)
            {
                if (editorMode == EditorMode.ObjectsMode)
                {
                    level.RemoveObject(currentObject.position);
                }
                if (editorMode == EditorMode.EnemiesMode)
                {
                    level.RemoveEnemy(currentEnemy.position);
                }
            }
            // Y is half the mesh height.
            currentObject.position = new Vector3(point.X, currentObject.voxelSpace.meshSize.Y / 2, point.Z);
            currentObject.Update(gameTime);
            // The enemy preview gets the same spot and height as the object preview. The field is
            // set for the copy constructor, and SetPosition moves the voxel spaces, because
            // Enemy.SetPosition does not update the field.
            currentEnemy.position = new Vector3(point.X, currentObject.voxelSpace.meshSize.Y / 2, point.Z);
            currentEnemy.SetPosition(new Vector3(point.X, currentObject.voxelSpace.meshSize.Y / 2, point.Z));
            level.EditorUpdate(gameTime, pre, now);
        }
        public override void Draw(GameTime gameTime)
        {
            ScreenManager.GraphicsDevice.Clear(Color.Black);
            if (editorMode == EditorMode.ObjectsMode)
            {
                level.DrawEditor(currentObject.voxelSpace, editorMode.ToString());
            }
            if (editorMode == EditorMode.EnemiesMode)
            {
                level.DrawEditor(currentEnemy.body, editorMode.ToString());
            }
        }
        Vector3 CalculateMouse3DPosition()
        {
            // Reads the mouse again instead of using nowMouse.
            int mouseX = Mouse.GetState().X;
            int mouseY = Mouse.GetState().Y;
            Vector3 near = new Vector3(mouseX, mouseY, 0);
            Vector3 far = new Vector3(mouseX, mouseY, 1);
            Matrix world = Matrix.Identity;
            // Unprojects the cursor at depth 0 and depth 1 to get two world points along the view
            // ray.
            Vector3 p1 = this.ScreenManager.GraphicsDevice.Viewport.Unproject(near, vr.GetProjectionMatrix(), vr.GetViewMatrix(), world);
            Vector3 p2 = this.ScreenManager.GraphicsDevice.Viewport.Unproject(far, vr.GetProjectionMatrix(), vr.GetViewMatrix(), world);
            Vector3 dir = p2 - p1;
            dir.Normalize();
            Ray ray = new Ray(p1, dir);
            float? d = ray.Intersects(ground);
            if (d != null)
            {
                // Adds an offset of 0.1 units per pixel of distance from screen point (400, 240);
                // e.g. mouseX 500 shifts X by -10. A ray that misses the plane yields the origin.
                return ray.Position + ray.Direction * d.Value + new Vector3((400-mouseX) * 0.1f, 0, (240-mouseY) * 0.1f);
            }
            else
            {
                return Vector3.Zero;
            }
        }
    }
}
