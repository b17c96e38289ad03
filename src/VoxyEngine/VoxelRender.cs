using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace VoxyEngine
{
    /// <summary>
    /// Draws voxel meshes with a BasicEffect and vertex colours, a floor, and ground shadows. Between
    /// BeginShadows and EndShadows each DrawShadow draws its mesh flattened onto the ground in a dark
    /// colour into an off-screen image, which DrawShadowMap lays over the frame.
    /// </summary>
    public class VoxelRender
    {
        // Until SetCameraPosition is called the camera looks at the middle of the playfield from higher
        // up than a level's camera. The level editor unprojects the mouse through such a fresh renderer
        // and then adds its own offset, which together put its cursor under the mouse.
        public Vector3 cameraPosition = new Vector3(64f, 150f, 111f);
        Vector3 cameraTarget = new Vector3(64f, 0f, 68f);

        GraphicsDevice graphicsDevice;
        BasicEffect effect;
        VertexPositionColor[] floor = new VertexPositionColor[0];
        // A 45 degree view over the 800x480 screen shows about 68 units each side of the camera's X.
        Matrix projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, 800f / 480f, 1f, 1000f);
        // Shadows fall from a light above, a little behind and to the left of the scene.
        static readonly Matrix flatten = Matrix.CreateShadow(new Vector3(-0.3f, 1f, -0.3f), new Plane(Vector3.Up, 0));
        static RenderTarget2D shadowTarget;

        public VoxelRender(GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            effect = new BasicEffect(graphicsDevice);
        }

        public void SetCameraPosition(Vector3 position, Vector3 target)
        {
            cameraPosition = position;
            cameraTarget = target;
        }

        public void CameraTranslate(Vector3 move)
        {
            cameraPosition += move;
            cameraTarget += move;
        }

        public Matrix GetViewMatrix()
        {
            return Matrix.CreateLookAt(cameraPosition, cameraTarget, Vector3.Up);
        }

        public Matrix GetProjectionMatrix()
        {
            return projection;
        }

        /// <summary>
        /// A flat quad at Y = 0: X from area.X and Z from area.Y, area.Width by area.Height.
        /// </summary>
        public void CreateFloor(Color color, Rectangle area)
        {
            List<VertexPositionColor> vertices = new List<VertexPositionColor>();
            VoxelSpace.AddFace(vertices, new Vector3(area.Center.X, 0, area.Center.Y), Vector3.Up, area.Width / 2f, area.Height / 2f, color);
            floor = vertices.ToArray();
        }

        public void DrawFloor()
        {
            DrawMesh(floor, Matrix.Identity, false);
        }

        public void BeginShadows()
        {
            if (shadowTarget == null)
                shadowTarget = new RenderTarget2D(graphicsDevice, 800, 480);
            graphicsDevice.SetRenderTarget(shadowTarget);
            graphicsDevice.Clear(Color.Transparent);
        }

        public void EndShadows(RenderTarget2D target)
        {
            graphicsDevice.SetRenderTarget(target);
        }

        public void DrawShadowMap(SpriteBatch spriteBatch)
        {
            spriteBatch.Begin();
            spriteBatch.Draw(shadowTarget, Vector2.Zero, Color.White * 0.5f);
            spriteBatch.End();
        }

        /// <summary>
        /// Draws a mesh placed by world, or its dark ground shadow. The states are set on each call,
        /// since SpriteBatch leaves its own behind.
        /// </summary>
        internal void DrawMesh(VertexPositionColor[] mesh, Matrix world, bool shadow)
        {
            if (mesh.Length == 0)
                return;
            graphicsDevice.DepthStencilState = shadow ? DepthStencilState.None : DepthStencilState.Default;
            graphicsDevice.BlendState = BlendState.Opaque;
            graphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
            effect.World = shadow ? world * flatten : world;
            effect.View = GetViewMatrix();
            effect.Projection = projection;
            effect.VertexColorEnabled = !shadow;
            effect.DiffuseColor = shadow ? Vector3.Zero : Vector3.One;
            effect.CurrentTechnique.Passes[0].Apply();
            graphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleList, mesh, 0, mesh.Length / 3);
        }
    }
}
