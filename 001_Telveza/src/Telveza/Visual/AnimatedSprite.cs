/*
 * Treats a texture as a grid of equal-sized frames and draws one frame at a time through a
 * SpriteBatch the caller supplies. Every Draw overload asks GetSourceRectangle for that frame's
 * cell and passes it to the matching SpriteBatch.Draw overload. The grid's column and row counts
 * are worked out on the first lookup and cached. Frame numbers run left to right and then down,
 * and they wrap past the last cell.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Telveza.Application;

namespace Telveza.Visual
{
    public class AnimatedSprite
    {
        /// <summary>
        /// Leaves the texture unset and both frame sizes at zero, but GetSourceRectangle needs a
        /// texture and non-zero frame sizes.
        /// </summary>
        public AnimatedSprite()
        {
        }

        public AnimatedSprite(Texture2D texture, int frameSizeX, int frameSizeY)
        {
            this.texture = texture;
            this.frameSizeX = frameSizeX;
            this.frameSizeY = frameSizeY;
        }

        private int frameSizeX, frameSizeY;
        /// <summary>
        /// -1 means the grid has not yet been measured; GetSourceRectangle fills in both counts on
        /// its first call.
        /// </summary>
        private int framesX = -1;
        private int framesY = -1;
        private Texture2D texture;

        public Texture2D Texture { get { return texture; } }

        public int Width { get { return frameSizeX; } }

        public int Height { get { return frameSizeY; } }

        public Vector2 Origin
        {
            // Integer division, so a 33-pixel-wide frame gives an origin x of 16.
            get { return new Vector2(frameSizeX / 2, frameSizeY / 2); }
        }

        /// <summary>
        /// Draws a frame into a destination rectangle.
        /// </summary> 
        public void Draw(SpriteBatch spriteBatch, Rectangle destRect, Color color, int frame)
        {
            // The destination rectangle stretches or shrinks the frame to fill it.
            Rectangle rect = GetSourceRectangle(frame);
            spriteBatch.Draw(texture, destRect, rect, color);
        }

        /// <summary>
        /// Draws a frame into a destination rectangle with rotation, origin, effects and depth.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, Rectangle destRect, Color color, float rotation, Vector2 origin, SpriteEffects effects, float depth, int frame)
        {
            Rectangle rect = GetSourceRectangle(frame);
            spriteBatch.Draw(texture, destRect, rect, color, rotation, origin, effects, depth);
        }

        /// <summary>
        /// This is the overloaded method that draws the sprite with raw vectors
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, Vector2 position, Color color, int frame)
        {
            Rectangle rect = GetSourceRectangle(frame);
            spriteBatch.Draw(texture, position, rect, color);
        }

        /// <summary>
        /// Draws a frame at a position with a uniform scale.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, Vector2 position, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float depth, int frame)
        {
            Rectangle rect = GetSourceRectangle(frame);
            spriteBatch.Draw(texture, position, rect, color, rotation, origin, scale, effects, depth);
        }

        /// <summary>
        /// Draws a frame at a position with a per-axis scale.
        /// </summary>        
        public void Draw(SpriteBatch spriteBatch, Vector2 position, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float depth, int frame)
        {
            Rectangle rect = GetSourceRectangle(frame);
            spriteBatch.Draw(texture, position, rect, color, rotation, origin, scale, effects, depth);
        }

        public Rectangle GetSourceRectangle(int frame)
        {
            if (framesX == -1)
            {
                // Counts whole frames only: a 100-pixel-wide texture with 32-pixel frames gives 3
                // columns, and the leftover 4 pixels are never used. A texture smaller than one
                // frame still counts as one column or row.
                framesX = Math.Max(1, texture.Width / frameSizeX);
                framesY = Math.Max(1, texture.Height / frameSizeY);
            }

            // With 3 columns, 2 rows and 32x32 frames, frame 4 gives column 1, row 1, so (32, 32).
            // Frame 7 wraps: 7 % 3 = 1 and (7 / 3) % 2 = 0, giving (32, 0). A negative frame gives
            // negative offsets, because C# % keeps the sign.
            int spriteX = (frame % framesX) * frameSizeX;
            int spriteY = ((frame / framesX) % framesY) * frameSizeY;
            return new Rectangle(spriteX, spriteY, frameSizeX, frameSizeY);
        }
    }
}
