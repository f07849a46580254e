/*
 * Drives an animated magma effect for sprites. LoadContent loads the effect, binds its glow and
 * distortion textures once and caches its parameter handles. Setup pushes a screen-space
 * projection, the current animation values, the sprite texture and this instance's world offset
 * into the effect. The glow level and two texture scroll offsets are static, so every magma sprite
 * animates in step, and MagmaUpdater advances them once per game update. LoadContent must run
 * before Setup, since the parameter handles are null until then.
 */
using System;
using Telveza.Visual;
using Microsoft.Xna.Framework.Graphics;
using Telveza.Application;
using Microsoft.Xna.Framework;
using Telveza.Utilities;

namespace Telveza.Visual
{
    [AutoContentLoader]
    public class MagmaShader : AnimatedSpriteShader, IWorldOffsetShader
    {
        #region animation
        /// <summary>
        /// Frame time accumulated and shared by all instances; the glow phase is derived from it.
        /// </summary>
        private static float time = 0.0f;
        #endregion

        #region shaderparameters
        Vector2 worldOffset;
        public Vector2 WorldOffset { get { return this.worldOffset; } set { this.worldOffset = value; } }
        static float glowAmount = 0.0f;
        static Vector2 textureOffset1 = new Vector2(0.0f, 0.0f), textureOffset2 = new Vector2(0.0f, 0.0f);
        #endregion

        #region effectparameters
        static EffectParameter textureOffset1Param, textureOffset2Param, glowParam, transformParam, textureParam, worldOffsetParam;
        static Effect magmaEffect;
        #endregion

        public override Effect Effect
        {
            get { return magmaEffect; }
        }

        public override void Setup()
        {
            // Maps pixel coordinates to clip space with the origin at the top left and y
            // increasing downward, sized to the screen resolution.
            Matrix orthoProjection = Matrix.CreateOrthographicOffCenter(0, Resolution.ScreenWidth, Resolution.ScreenHeight, 0, -1, 1);
            transformParam.SetValue(orthoProjection);

            Viewport viewport = ApplicationMgr.Instance.Graphics.Viewport;

            // This value scales the texture coordinates uniformly. 
            // In full screen mode (viewport and back buffer are the same resolution), the value should be (1,1)
            // In windowed mode, the value should be (viewport.Width/BackBuffer.Width, viewport.Height/BackBuffer.Height)
            Vector2 ratio = new Vector2((float)viewport.Width / (float)ApplicationMgr.Instance.Graphics.PresentationParameters.BackBufferWidth,
                (float)ApplicationMgr.Instance.Graphics.Viewport.Height / (float)ApplicationMgr.Instance.Graphics.PresentationParameters.BackBufferHeight);

            textureOffset1Param.SetValue(textureOffset1);
            textureOffset2Param.SetValue(textureOffset2);
            glowParam.SetValue(glowAmount);
            textureParam.SetValue(this.Sprite.Texture);
            worldOffsetParam.SetValue(worldOffset);
        }

        public static void LoadContent()
        {
            magmaEffect = ApplicationMgr.Instance.LoadContent<Effect>("Effects\\fx_magma");
            Texture2D textureGlow = ApplicationMgr.Instance.LoadContent<Texture2D>("Images\\fx_magmaglow");
            magmaEffect.Parameters["GlowTexture"].SetValue(textureGlow);

            Texture2D textureDuDv = ApplicationMgr.Instance.LoadContent<Texture2D>("Images\\fx_waterdudv");
            magmaEffect.Parameters["DuDvTexture"].SetValue(textureDuDv);
            textureOffset1Param = magmaEffect.Parameters["TextureOffset1"];
            textureOffset2Param = magmaEffect.Parameters["TextureOffset2"];
            glowParam = magmaEffect.Parameters["GlowParam"];
            transformParam = magmaEffect.Parameters["Transform"];
            textureParam = magmaEffect.Parameters["MagmaTexture"];
            worldOffsetParam = magmaEffect.Parameters["WorldOffset"];
        }

        #region OverrideObject
        /// <summary>
        /// Equality depends only on worldOffset, so two magma shaders with the same offset compare
        /// equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is MagmaShader)
            {
                MagmaShader that = (MagmaShader)obj;
                return that.worldOffset == this.worldOffset;
            }
            return false;
        }

        public override int GetHashCode()
        {
            return (typeof(WaterShader).GetHashCode() + this.worldOffset.GetHashCode());
        }
        #endregion

        /// <summary>
        /// Updates the glow and uv's
        /// </summary>
        public static void UpdateAnimation()
        {
            // Glow follows 0.5·sin(time/500)+0.5, staying within 0..1 and repeating every 2π·500,
            // about 3142 time units.
            time += ApplicationMgr.Instance.DT;

            // sine from 0..1
            glowAmount = (float)(0.5 * Math.Sin(time / 500.0f) + 0.5);

            // Fixed scroll velocities for the two texture layers, pointing in different directions
            // so the layers drift against each other.
            Vector2 vel1 = new Vector2(-0.4143f, 0.3942f);
            Vector2 vel2 = new Vector2(-0.2f, -0.2f);

            // Advance the texture UVs
            textureOffset1 += (vel1 * ApplicationMgr.Instance.DT / 1000.0f);
            // Offsets advance by velocity times DT/1000; with a DT of 16 the first layer moves by
            // about (-0.0066, 0.0063).
            textureOffset2 += (vel2 * ApplicationMgr.Instance.DT / 1000.0f);
        }
    }
    
    /// <summary>
    /// Class that hooks in to the main game update loop to update the magma animation effect.
    /// </summary>
    public class MagmaUpdater : AutoUpdater
    {
        #region Update Members

        /// <summary>
        /// Ignores the dt argument; UpdateAnimation reads the frame time from ApplicationMgr
        /// instead.
        /// </summary>
        public override void Update(float dt)
        {
            MagmaShader.UpdateAnimation();
        }

        #endregion
    }

}
