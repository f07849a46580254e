/*
 * Draws a brush through a Shader instead of a plain sprite call, and draws nothing until a shader
 * is assigned. Each Draw passes the camera resolution, the current animation frame and, for
 * shaders that take one, the parallax-scaled world offset to the shader. It then fills the brush's
 * reusable ShadedBrushSprite with the screen rectangle, texture coordinates and tint. Clone copies
 * the brush fields and sets the shader through the property, so a shared shader is re-bound to the
 * copy's sprite.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Telveza.Application;
using Telveza.Utilities;
using Telveza.Visual;

using Simulation = FarseerGames.FarseerPhysics.PhysicsSimulator;


using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Enums;

namespace Telveza.Gameplay
{
    public class ShadedBrush : Brush
    {
        /// <summary>
        /// One per instance, overwritten on every Draw, and created fresh for each clone.
        /// </summary>
        protected ShadedBrushSprite shadedSprite;
        protected Shader shader;
        protected AnimatedSpriteShader animatedSpriteShader;

        public ShadedBrush()
        {
            shadedSprite = new ShadedBrushSprite();
        }

        public ShadedBrush(string textureName, int frameSizeX, int frameSizeY, float frameRate, int startFrame, int numFrames,
            CollisionType collisionType, bool ropeAttachable, float friction) : base(textureName, frameSizeX, frameSizeY,
            frameRate, startFrame, numFrames, collisionType, ropeAttachable, friction)
        {
            shadedSprite = new ShadedBrushSprite();
        }

        public override object Clone()
        {
            ShadedBrush bs = new ShadedBrush();
            bs.sprite = this.sprite;
            bs.animation = this.animation.Clone() as Animation;
            bs.collisionType = this.collisionType;
            bs.ropeAttachable = this.ropeAttachable;
            bs.friction = this.friction;
            bs.position = this.position;
            bs.deadly = this.deadly;
            // The sprite must already be set here, because SetShader hands it to an
            // AnimatedSpriteShader. The shader object itself is shared with the original.
            bs.Shader = shader;

            return bs;
        }

        public override void Draw(Renderer renderer, Camera camera, float parallax, Color tint)
        {
            if (shader == null)
                return;

            // The shader may be shared between brushes, so its resolution and frame are set again
            // just before each draw.
            shader.SetResolution(camera.Resolution);
            if (animatedSpriteShader != null)
                animatedSpriteShader.SetFrame(animation.Frame);

            if (shader is IWorldOffsetShader)
                (shader as IWorldOffsetShader).WorldOffset = camera.Position * parallax;

            Rectangle r = GetBrushRectangle(camera, parallax);
            shadedSprite.SetRectangle(r);
            shadedSprite.SetTexCoords(sprite, animation.Frame);
            shadedSprite.SetColor(tint);
            renderer.DrawShadedSprite(shadedSprite, shader);
        }

        public Shader Shader
        {
            get { return shader; }
            set { SetShader(value); }
        }

        protected void SetShader(Shader shader)
        {
            this.shader = shader;

            if (shader is AnimatedSpriteShader)
            {
                animatedSpriteShader = shader as AnimatedSpriteShader;
                animatedSpriteShader.SetSprite(sprite);
            }
        }
    }
}
