using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Telveza.Visual;
using Telveza.Gameplay;

namespace LevelEditor
{
    /// <summary>
    /// Provides alignment for level editing purposes.
    /// </summary>
    public class GridGuide
    {
        private static VertexDeclaration decl;
        private static BasicEffect effect;
        private static Texture2D gridTexture;
        public int GridUnit = 48;

        /// <summary>
        /// Initializes the editor grid.
        /// </summary>
        /// <param name="device">Graphics device to use.</param>
        public static void Initialize(GraphicsDevice device, ContentManager content)
        {
            // Load the grid texture.
            gridTexture = content.Load<Texture2D>("Images\\gridsquare");

            // Create a basic effect to use.
            effect = new BasicEffect(device, null);
            // Identity matrices let the quad's corners at plus and minus one fill the whole
            // viewport directly.
            effect.World = effect.View = effect.Projection = Matrix.Identity;
            effect.Texture = gridTexture;
            effect.TextureEnabled = true;
            effect.LightingEnabled = false;

            // Create a vertex declaration.
            decl = new VertexDeclaration(device, VertexPositionTexture.VertexElements);
        }

        public void Draw(GraphicsDevice device, Camera camera, float parallax)
        {
            // Get weird props out of the camera.
            Vector2 pos = camera.Position;
            Resolution res = camera.Resolution;
            float scale = res.Scale, zoom = camera.Zoom;

            // Calculate the area that needs to be covered by the grid.
            float left = ((parallax * pos.X - res.ScreenWidth / (2f * scale * zoom)) / GridUnit);
            float right = ((parallax * pos.X + res.ScreenWidth / (2f * scale * zoom)) / GridUnit);
            float top = ((parallax * pos.Y - res.ScreenHeight / (2f * scale * zoom)) / GridUnit);
            float bottom = ((parallax * pos.Y + res.ScreenHeight / (2f * scale * zoom)) / GridUnit);

            // Set up a quad.
            VertexPositionTexture[] vertices = new VertexPositionTexture[4];
            vertices[0] = new VertexPositionTexture(new Vector3(-1, 1, 0), new Vector2(left, top));
            vertices[1] = new VertexPositionTexture(new Vector3(1, 1, 0), new Vector2(right, top));
            vertices[2] = new VertexPositionTexture(new Vector3(1, -1, 0), new Vector2(right, bottom));
            vertices[3] = new VertexPositionTexture(new Vector3(-1, -1, 0), new Vector2(left, bottom));

            // Draw the grid.
            device.VertexDeclaration = decl;
            // Culling is turned off so the quad draws whatever its winding order.
            device.RenderState.CullMode = CullMode.None;
            effect.Begin();
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Begin();
                // A fan of four vertices makes two triangles that cover the screen.
                device.DrawUserPrimitives<VertexPositionTexture>(PrimitiveType.TriangleFan, vertices, 0, 2);
                pass.End();
            }
            effect.End();
        }

        public void Snap(Brush brush)
        {
            // Snaps the brush's top-left corner rather than its centre, so brushes of any size
            // line up with grid lines.
            Vector2 v = (brush.Position - brush.Origin);

            v /= GridUnit;
            v = new Vector2((float)Math.Round(v.X), (float)Math.Round(v.Y));
            v *= GridUnit;

            brush.Position = v + brush.Origin;
        }

        public Vector2 Snap(Vector2 point)
        {
            point /= GridUnit;
            // Flooring snaps to the grid line at or below the point, so any point inside a cell or
            // on its line maps to that cell's top-left corner. Example with GridUnit 48: 70 becomes
            // 70/48 = 1.46, which floors to 1, giving 48.
            point = new Vector2((float)Math.Floor(point.X), (float)Math.Floor(point.Y));
            point *= GridUnit;
            return point;
        }
    }
}
