using Microsoft.Xna.Framework.Graphics;

namespace Telveza.Visual
{
    /// <summary>
    /// An effect that draws shaded sprites. The renderer batches sprites by shader, so subclasses
    /// override Equals and GetHashCode to let equal shaders share a batch.
    /// </summary>
    public abstract class Shader
    {
        private Resolution resolution;
        private Texture2D postProcessTexture;

        public abstract Effect Effect { get; }

        /// <summary>
        /// Pushes the effect parameters just before a batch is drawn.
        /// </summary>
        public abstract void Setup();

        public void SetResolution(Resolution r)
        {
            resolution = r;
        }

        /// <summary>
        /// The backbuffer as captured at the last post-processed layer.
        /// </summary>
        public void SetPostProcessTexture(Texture2D t)
        {
            postProcessTexture = t;
        }

        protected Resolution Resolution { get { return resolution; } }
        protected Texture2D PostProcessTexture { get { return postProcessTexture; } }
    }
}
