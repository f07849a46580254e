/*
 * Builds one textured, tinted screen-space quad for shaded drawing. SetRectangle, SetColor and
 * SetTexCoords store the destination, tint and UV range, and GetVertices turns them into two
 * triangles.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;


namespace Telveza.Visual {
    public class ShadedBrushSprite : ShadedSprite {

        /// <summary>
        /// Static, so every instance fills and returns the same six-vertex array, and a caller must
        /// use it before another instance calls GetVertices.
        /// </summary>
        protected static VertexPositionColorTexture[] verts = new VertexPositionColorTexture[6];

        private Rectangle screenDest;
        private Vector2 uv0 = new Vector2(0f, 0f);
        private Vector2 uv1 = new Vector2(1f, 1f);
        private Color color = Color.White;


        public void SetRectangle(Rectangle rect) {
            screenDest = rect;
        }

        public void SetColor(Color color) {
            this.color = color;
        }

        public void SetTexCoords(AnimatedSprite sprite, int frame) {
           Rectangle source = sprite.GetSourceRectangle(frame);

            // map the texture using half-pixeling
           uv0 = new Vector2((float)source.Left / (float)sprite.Texture.Width, (float)source.Top / (float)sprite.Texture.Height);
           uv1 = new Vector2((float)source.Right / (float)sprite.Texture.Width, (float)source.Bottom / (float)sprite.Texture.Height);
           // Shifts both corners by half a texel: on a 256-wide texture that is 0.5 / 256, or
           // about 0.00195.
           uv0 += new Vector2(.5f / sprite.Texture.Width, .5f / sprite.Texture.Height);
           uv1 += new Vector2(.5f / sprite.Texture.Width, .5f / sprite.Texture.Height);
        }

        public override VertexPositionColorTexture[] GetVertices() {
            verts[0] = new VertexPositionColorTexture(new Vector3(screenDest.Left, screenDest.Top, 0), color, new Vector2(uv0.X, uv0.Y));
            verts[1] = new VertexPositionColorTexture(new Vector3(screenDest.Right, screenDest.Top, 0), color, new Vector2(uv1.X, uv0.Y));
            verts[2] = new VertexPositionColorTexture(new Vector3(screenDest.Left, screenDest.Bottom, 0), color, new Vector2(uv0.X, uv1.Y));	
			verts[4] = new VertexPositionColorTexture(new Vector3(screenDest.Right, screenDest.Bottom, 0), color, new Vector2(uv1.X, uv1.Y));
			// The second triangle reuses the top-right and bottom-left corners: 0, 1, 2 form one
			// triangle, and 3, 4, 5 are top-right, bottom-right, bottom-left.
			verts[3] = verts[1];
			verts[5] = verts[2];
            return verts;
        }
        
    }
}
