/*
 * Draws sprites, text and backgrounds through one SpriteBatch and graphics device, turning virtual
 * coordinates into screen ones through a Camera or Resolution. A layer runs from BeginLayer to
 * EndLayer. Within it, each draw call first sets the blend mode, and the batch restarts with the
 * layer's matrix whenever the mode changes. Shaded sprites are only queued per shader during a
 * layer; they are drawn as triangle lists after the batch ends, using the back buffer copy taken
 * at a post-processed BeginLayer. Device lost and reset events dispose and rebuild the batch and
 * that copy, and queued screenshots resolve the back buffer into their own textures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Telveza.Application;
using Telveza.Utilities;

namespace Telveza.Visual
{
    /// <summary>
    /// The renderer performs all drawing operations, using the specified spritebatch,
    /// graphics device, and effects.  It implicitly manages adding things to post processing.
    /// </summary>
    [AutoContentLoader]
    public class Renderer
    {
        /// <summary>
        /// Replaced on every device reset; AnimatedSprite gets it as an argument on each call and
        /// does not keep it.
        /// </summary>
        private SpriteBatch spriteBatch;
        /// <summary>
        /// Copy of the back buffer, sized to it when the device is reset. It is filled when a
        /// post-processed layer begins and handed to every shader before that shader's queued
        /// sprites are drawn.
        /// </summary>
        private ResolveTexture2D postProcessTexture;
        private GraphicsDevice device;
        /// <summary>
        /// Sprites queued by DrawShadedSprite, with one list per shader, drained at each EndLayer.
        /// A shader whose list is still empty at the next drain is removed, so an entry outlives
        /// its last use by at most one layer.
        /// </summary>
        private Dictionary<Shader, List<ShadedSprite>> shadedSpriteBatches = new Dictionary<Shader, List<ShadedSprite>>();
        
        /// <summary>
        /// Static, so shared by every Renderer; set by LoadContent and null until then.
        /// </summary>
        private static SpriteFont arialFont;
        private static SpriteFont pixelFont;

        /// <summary>
        /// Vertex layout for the shaded-sprite triangles, built once in the constructor;
        /// OnResetDevice does not rebuild it.
        /// </summary>
        private VertexDeclaration shadedSpriteDecl;
        /// <summary>
        /// Scratch vertex list reused across shaders and frames, and cleared before each shader's
        /// sprites are gathered.
        /// </summary>
        private List<VertexPositionColorTexture> vb = new List<VertexPositionColorTexture>();
        /// <summary>
        /// Shaders found idle during DrawShadedSprites. They are removed after the loop, because
        /// the dictionary cannot be changed while it is being enumerated.
        /// </summary>
        private List<Shader> shadersToRemove = new List<Shader>();

        /// <summary>
        /// Blend mode the batch was last begun with. Each BeginLayer sets it to false to match its
        /// AlphaBlend Begin, and SetAdditiveMode compares against it.
        /// </summary>
        private bool additiveMode;
        /// <summary>
        /// The transform the current layer was begun with, kept for the Begin that a blend mode
        /// switch makes.
        /// </summary>
        private Matrix layerMatrix;

        private List<ScreenShot> pendingScreenshots = new List<ScreenShot>();

        /// <summary>
        /// The handlers are attached first, then OnResetDevice is called directly to create the
        /// batch and texture, because no reset event has fired yet.
        /// </summary>
        public Renderer(GraphicsDevice device)
        {
            this.device = device;
            device.DeviceLost += new EventHandler(OnLostDevice);
            device.DeviceReset += new EventHandler(OnResetDevice);

            shadedSpriteDecl = new VertexDeclaration(device, VertexPositionColorTexture.VertexElements);
            OnResetDevice(device, new EventArgs());
        }

        /// <summary>
        /// Starts drawing with sprites and post processing if needed.
        /// </summary>
        /// <param name="postProcess">Enable post processing?</param>
        public void BeginLayer(bool postProcess)
        {
            // The back buffer copy is taken before the batch begins, because RenderToTexture runs
            // its own Begin and End on the same batch.
            if (postProcess)
                RenderToTexture();
            additiveMode = false;
            layerMatrix = Matrix.Identity;
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);
        }

        /// <summary>
        /// Starts drawing with sprites and post processing if needed.
        /// </summary>
        /// <param name="postProcess">Enable post processing?</param>
        /// <param name="matrix">Transform matrix for all sprites.</param>
        public void BeginLayer(bool postProcess, Matrix matrix)
        {
            if (postProcess)
                RenderToTexture();
            additiveMode = false;
            layerMatrix = matrix;
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState, matrix);
        }

        /// <summary>
        /// Renders the backbuffer to a texture.
        /// </summary>
        private void RenderToTexture()
        {
            RenderToTexture(postProcessTexture);
        }

        /// <summary>
        /// Resolves the backbuffer to a texture.
        /// </summary>
        /// <param name="texture">Texture to take a screenshot to.</param>
        private void RenderToTexture(ResolveTexture2D texture)
        {
            // After the resolve, the copy is drawn back over the whole screen at 1:1 with blending
            // off, so the back buffer ends up showing the same image it held.
            device.ResolveBackBuffer(texture);
            Rectangle r = new Rectangle(0, 0, device.PresentationParameters.BackBufferWidth, device.PresentationParameters.BackBufferHeight);

            spriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Deferred, SaveStateMode.SaveState);
            
            spriteBatch.Draw(texture, r, r, Color.White);

            spriteBatch.End();
        }

        /// <summary>
        /// Ends drawing operations and performs post processing.
        /// </summary>
        public void EndLayer()
        {
            // The batch ends first so its sprites reach the back buffer before the shaded sprites
            // are drawn on top directly through the device.
            spriteBatch.End();

            DrawShadedSprites();
        }

        public void OnResetDevice(object sender, EventArgs args)
        {
            // A reset can come without a lost event first, so the old targets are let go here too.
            if (spriteBatch != null)
                OnLostDevice(sender, args);
            spriteBatch = new SpriteBatch(device);
            postProcessTexture = new ResolveTexture2D(device, device.PresentationParameters.BackBufferWidth, device.PresentationParameters.BackBufferHeight, 1, SurfaceFormat.Color);
        }

        public void OnLostDevice(object sender, EventArgs args)
        {
            // Both are rebuilt by OnResetDevice; any draw between a lost and a reset event would
            // use disposed objects.
            spriteBatch.Dispose();
            postProcessTexture.Dispose();
        }

        public void SetAdditiveMode(bool additive)
        {
            // Does nothing when the mode is unchanged, so consecutive draws in one mode stay in
            // one batch. When the mode differs it ends the running batch, so it is only valid
            // between BeginLayer and EndLayer.
            if (additiveMode == additive)
                return;

            // Flush geometry drawn.
            spriteBatch.End();

            // The restart reuses layerMatrix, so a layer begun with a transform keeps it after a
            // blend switch.
            if (additive == true)
                spriteBatch.Begin(SpriteBlendMode.Additive, SpriteSortMode.Deferred, SaveStateMode.SaveState, layerMatrix);
            else
                spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState, layerMatrix);

            additiveMode = additive;
        }

        public void DrawSprite(Texture2D texture, Rectangle rect, Color color, Resolution resolution, bool additive = false)
        {
            SetAdditiveMode(additive);

            // Position and size are both multiplied by the resolution scale and truncated to int,
            // so at scale 1.5 a rect at x 3 lands at x 4.
            float scale = resolution.Scale;
            rect = new Rectangle((int)(scale * rect.X), (int)(scale * rect.Y), (int)(scale * rect.Width), (int)(scale * rect.Height));
            spriteBatch.Draw(texture, rect, color);
        }

        public void DrawSprite(AnimatedSprite sprite, int frame, Rectangle rect, Color color, Resolution resolution, bool additive)
        {
            SetAdditiveMode(additive);

            float scale = resolution.Scale;
            rect = new Rectangle((int)(scale * rect.X), (int)(scale * rect.Y), (int)(scale * rect.Width), (int)(scale * rect.Height));
            sprite.Draw(spriteBatch, rect, color, frame);
        }

        public void DrawSprite(Texture2D texture, Vector2 position, Color color, Camera camera, float parallax, bool additive)
        {
            SetAdditiveMode(additive);

            position = camera.VirtualToScreen(position, parallax);
            // The call without arguments gives the camera's scale factor, while the call with
            // parallax maps the point to the screen.
            float scale = camera.VirtualToScreen();

            spriteBatch.Draw(texture, position, null, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Screen-space draw with no camera: scale 1 and the origin at the top-left corner.
        /// </summary>
        public void DrawSprite(Texture2D texture, Vector2 position, Color color, bool additive)
        {
            SetAdditiveMode(additive);

            spriteBatch.Draw(texture, position, null, color, 0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0f);
        }

        public void DrawSprite(Texture2D texture, Vector2 position, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float depth, Camera camera, float parallax, bool additive)
        {
            SetAdditiveMode(additive);

            position = camera.VirtualToScreen(position, parallax);
            // The caller's scale is multiplied by the camera's, so a scale of 2 with a camera
            // factor of 0.5 draws at 1.
            scale *= camera.VirtualToScreen();

            spriteBatch.Draw(texture, position, null, color, rotation, origin, scale, effects, depth);
        }

        public void DrawSprite(Texture2D texture, Vector2 position, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float depth, Camera camera, float parallax, bool additive)
        {
            SetAdditiveMode(additive);

            position = camera.VirtualToScreen(position, parallax);
            // Each axis of the per-axis scale is multiplied by the same camera factor.
            scale *= camera.VirtualToScreen();

            spriteBatch.Draw(texture, position, null, color, rotation, origin, scale, effects, depth);
        }

        public void DrawSprite(AnimatedSprite sprite, Vector2 position, Color color, int frame, Camera camera, float parallax, bool additive)
        {
            SetAdditiveMode(additive);

            position = camera.VirtualToScreen(position, parallax);
            float scale = camera.VirtualToScreen();

            // With a zero origin, the mapped position is the frame's top-left corner.
            sprite.Draw(spriteBatch, position, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f, frame);
        }

        public void DrawSprite(AnimatedSprite sprite, Vector2 position, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float depth, int frame, Camera camera, float parallax, bool additive = false)
        {
            SetAdditiveMode(additive);

            position = camera.VirtualToScreen(position, parallax);
            scale *= camera.VirtualToScreen();

            sprite.Draw(spriteBatch, position, color, rotation, origin, scale, effects, depth, frame);
        }

        public void DrawSprite(AnimatedSprite sprite, Vector2 position, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float depth, int frame, Camera camera, float parallax, bool additive = false)
        {
            SetAdditiveMode(additive);

            position = camera.VirtualToScreen(position, parallax);
            scale *= camera.VirtualToScreen();

            sprite.Draw(spriteBatch, position, color, rotation, origin, scale, effects, depth, frame);
        }

        /// <summary>
        /// No camera or resolution is applied; destRect is used exactly as given.
        /// </summary>
        public void DrawSprite(AnimatedSprite sprite, Rectangle destRect, Color color, float rotation, Vector2 origin, SpriteEffects effects, float depth, int frame, bool additive)
        {
            SetAdditiveMode(additive);

            sprite.Draw(spriteBatch, destRect, color, rotation, origin, effects, depth, frame);
        }

        /// <summary>
        /// Stretches the texture over the whole screen and always tints it white; the additive flag
        /// only chooses the blend mode.
        /// </summary>
        public void DrawBackground(Texture2D texture, Resolution resolution, bool additive)
        {
            SetAdditiveMode(additive);

            Rectangle r = new Rectangle(0, 0, resolution.ScreenWidth, resolution.ScreenHeight);
            spriteBatch.Draw(texture, r, Color.White);
        }

        public void DrawText(string text, SpriteFont font, Vector2 position, bool center, Color tint, bool additive = false)
        {
            SetAdditiveMode(additive);
            // Centring subtracts half the measured string, so the position marks the text's
            // middle.
            if (center)
                position -= font.MeasureString(text) / 2f;
            spriteBatch.DrawString(font, text, position, tint);
        }

        public void DrawText(string text, SpriteFont font, Vector2 position, bool center, Color tint, float rotation, float scale, bool additive)
        {
            SetAdditiveMode(additive);
            // The measured size is scaled before halving, so centring matches the drawn size.
            // Rotation turns about the shifted top-left point, not the text's centre.
            if (center)
                position -= font.MeasureString(text) * scale / 2f;
            spriteBatch.DrawString(font, text, position, tint, rotation, Vector2.Zero, scale, SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Only queues the sprite; nothing is drawn until EndLayer. A shader seen for the first
        /// time gets its own list.
        /// </summary>
        public void DrawShadedSprite(ShadedSprite sprite, Shader shader)
        {
            List<ShadedSprite> list;
            if (!shadedSpriteBatches.ContainsKey(shader))
            {
                list = new List<ShadedSprite>();
                shadedSpriteBatches.Add(shader, list);
            }
            else
                list = shadedSpriteBatches[shader];

            list.Add(sprite);
        }

        private void DrawShadedSprites()
        {
            // Runs after the sprite batch has ended, so it sets the vertex declaration on the
            // device itself.
            device.VertexDeclaration = shadedSpriteDecl;
            shadersToRemove.Clear();
            foreach (KeyValuePair<Shader, List<ShadedSprite>> pair in shadedSpriteBatches)
            {
                Shader shader = pair.Key;
                List<ShadedSprite> list = pair.Value;
                if (list.Count == 0)
                {
                    shadersToRemove.Add(shader);
                    continue;
                }
                // All sprites for one shader are merged into one array, so each effect pass draws
                // them in a single call.
                vb.Clear();
                foreach (ShadedSprite sprite in list)
                    vb.AddRange(sprite.GetVertices());

                // A shader whose sprites produced no vertices is skipped, but it stays in the
                // dictionary because its list was not empty.
                if (vb.Count > 0)
                {
                    // The shader gets the back buffer copy from the most recent post-processed
                    // BeginLayer, whenever that was.
                    shader.SetPostProcessTexture(postProcessTexture);
                    shader.Setup();
                    shader.Effect.Begin(SaveStateMode.SaveState);
                    foreach (EffectPass pass in shader.Effect.CurrentTechnique.Passes)
                    {
                        pass.Begin();
                        // The primitive count assumes three vertices per triangle; vertices left
                        // over beyond a multiple of three are not drawn.
                        device.DrawUserPrimitives(PrimitiveType.TriangleList, vb.ToArray(), 0, vb.Count / 3);
                        pass.End();
                    }
                    shader.Effect.End();
                }
                // The list is cleared after drawing so it can be reused, and a shader left unused
                // is then seen as empty at the next EndLayer.
                list.Clear();
            }

            foreach (Shader shader in shadersToRemove)
                shadedSpriteBatches.Remove(shader);
        }

        /// <summary>
        /// Only queues the screenshot; the capture happens at the next TakeScreenShots.
        /// </summary>
        public void PendScreenshot(ScreenShot screenShot)
        {
            pendingScreenshots.Add(screenShot);
        }

        /// <summary>
        /// Takes screenshots of the current rendering.
        /// </summary>
        public void TakeScreenShots()
        {
            // Must run outside a layer, because RenderToTexture begins and ends the batch itself.
            // Every capture also redraws the copy onto the back buffer.
            foreach (ScreenShot screenShot in pendingScreenshots)
            {
                RenderToTexture(screenShot.Texture as ResolveTexture2D);
                screenShot.JustTook();
            }
            // Clearing the queue means each queued screenshot is captured once.
            pendingScreenshots.Clear();
        }

        #region Content
        /// <summary>
        /// The fonts are static, so loading them once serves every Renderer; the font accessors
        /// return null until this has run.
        /// </summary>
        public static void LoadContent()
        {
            arialFont = ApplicationMgr.Instance.LoadContent<SpriteFont>("Fonts\\ft_arial");
            pixelFont = ApplicationMgr.Instance.LoadContent<SpriteFont>("Fonts\\ft_04b_03");
        }
        #endregion

        #region Accessors
        public static SpriteFont ArialFont { get { return Renderer.arialFont; } }
        public static SpriteFont PixelFont { get { return Renderer.pixelFont; } }
        #endregion
    }
}
