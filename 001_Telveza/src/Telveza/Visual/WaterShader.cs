/*
 * Renders water by combining a post-processed scene image, the sprite texture as a mask, and a
 * distortion texture scrolled by two offsets. The offsets and every effect parameter are static,
 * shared by all instances; UpdateAnimation advances the offsets once per frame. LoadContent binds
 * the effect, its parameters and the distortion texture once. Setup then pushes the current
 * offsets, projection, viewport ratio, textures and this instance's world offset before each draw.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Telveza.Utilities;
using Telveza.Application;

namespace Telveza.Visual
{
    [AutoContentLoader]
    public class WaterShader : AnimatedSpriteShader, IWorldOffsetShader
    {
        Vector2 worldOffset;
        /// <summary>
        /// Static, so every water surface scrolls in step.
        /// </summary>
        static Vector2 textureOffset1;
        static Vector2 textureOffset2;
        static EffectParameter textureOffset1Param;
        static EffectParameter textureOffset2Param;
        static EffectParameter transformParam;
        static EffectParameter postProcessTextureParam;
        static EffectParameter maskTextureParam;
        static EffectParameter viewportMultParam;
        static EffectParameter worldOffsetParam;
        static Effect waterEffect;
        public Vector2 WorldOffset
        {
            get { return worldOffset; }
            set { worldOffset = value; }
        }

        public override Effect Effect
        {
            get
            {
                return waterEffect;
            }
        }

        /// <summary>
        /// Called when the shader is setup.  Sets parameters to their correct state.
        /// </summary>
        public override void Setup()
        {
            // Spans Resolution's screen size, with y = 0 at the top edge.
            Matrix transform = Matrix.CreateOrthographicOffCenter(0, Resolution.ScreenWidth, Resolution.ScreenHeight, 0, -1, 1);
            transformParam.SetValue(transform);

            // Ratio of viewport to back-buffer size, passed as ViewportMult; it is (1, 1) when the
            // viewport fills the back buffer, and (1.0, 0.9) for a 1280x720 viewport in a 1280x800
            // buffer.
            Vector2 viewportAdjustment = new Vector2(
                                             (float)ApplicationMgr.Instance.Graphics.Viewport.Width /
                                             ApplicationMgr.Instance.Graphics.PresentationParameters.BackBufferWidth,
                                             (float)ApplicationMgr.Instance.Graphics.Viewport.Height /
                                             ApplicationMgr.Instance.Graphics.PresentationParameters.BackBufferHeight);

            textureOffset1Param.SetValue(textureOffset1);
            textureOffset2Param.SetValue(textureOffset2);
            viewportMultParam.SetValue(viewportAdjustment);
            maskTextureParam.SetValue(Sprite.Texture);
            postProcessTextureParam.SetValue(PostProcessTexture);
            worldOffsetParam.SetValue(worldOffset);
        }

        /// <summary>
        /// Called when the shader is loaded.  Sets up the effect and parameters array.
        /// </summary>
        public static void LoadContent()
        {
            waterEffect = ApplicationMgr.Instance.LoadContent<Effect>(@"Effects\fx_water");
            Texture2D waterDuDvTexture = ApplicationMgr.Instance.LoadContent<Texture2D>(@"Images\fx_waterdudv");
            // Set once here because every instance uses the same distortion texture, and Setup
            // never changes it.
            waterEffect.Parameters["DuDvTexture"].SetValue(waterDuDvTexture);
            textureOffset1Param = waterEffect.Parameters["TextureOffset1"];
            textureOffset2Param = waterEffect.Parameters["TextureOffset2"];
            transformParam = waterEffect.Parameters["Transform"];
            maskTextureParam = waterEffect.Parameters["MaskTexture"];
            postProcessTextureParam = waterEffect.Parameters["PostProcessTexture"];
            viewportMultParam = waterEffect.Parameters["ViewportMult"];
            worldOffsetParam = waterEffect.Parameters["WorldOffset"];
        }

        public override bool Equals(object obj)
        {
            if (obj is WaterShader)
            {
                WaterShader other = obj as WaterShader;
                // Only the world offset is compared, so two instances with different sprite
                // textures but the same offset are equal.
                return other.worldOffset == this.worldOffset;
            }

            return false;
        }

        public override int GetHashCode()
        {
            return typeof(WaterShader).GetHashCode() + worldOffset.GetHashCode();
        }

        /// <summary>
        /// Scrolls both offsets along Y by velocity times DT / 1000. With DT = 16 the first moves
        /// by -0.034288 and the second by -0.016. The offsets keep growing and are never wrapped.
        /// </summary>
        public static void UpdateAnimation()
        {
            Vector2 vel1 = new Vector2(0, -2.143f);
            Vector2 vel2 = new Vector2(0, -1.0f);

            textureOffset1 += vel1 * ApplicationMgr.Instance.DT / 1000;
            textureOffset2 += vel2 * ApplicationMgr.Instance.DT / 1000;
        }
    }
}
