namespace Telveza.Visual
{
    /// <summary>
    /// A shader drawn over an animated sprite, which it may sample.
    /// </summary>
    public abstract class AnimatedSpriteShader : Shader
    {
        private AnimatedSprite sprite;
        private int frame;

        public void SetSprite(AnimatedSprite sprite)
        {
            this.sprite = sprite;
        }

        public void SetFrame(int frame)
        {
            this.frame = frame;
        }

        protected AnimatedSprite Sprite { get { return sprite; } }
    }
}
