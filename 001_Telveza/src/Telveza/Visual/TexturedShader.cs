/*
 * Draws with one texture through a single effect that every instance shares, so the static
 * LoadContent must have run before any Setup call. Setup pushes this instance's texture and a
 * projection over the virtual resolution into the shared parameters just before drawing. Two
 * instances holding the same texture object compare equal and hash alike.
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
    public class TexturedShader : Shader
    {
        Texture texture;
        static EffectParameter transformParam;
        static EffectParameter textureParam;
        static Effect effect;

        public TexturedShader(Texture texture)
            : base()
        {
            this.texture = texture;
        }

        /// <summary>
        /// Called when the shader is setup.  Sets parameters to their correct state.
        /// </summary>
        public override void Setup()
        {
            // Passing bottom = height and top = 0 makes y = 0 the top edge, so virtual-resolution
            // pixel coordinates map straight to clip space with y down.
            Matrix transform = Matrix.CreateOrthographicOffCenter(0, Resolution.VirtualResolution.ScreenWidth, Resolution.VirtualResolution.ScreenHeight, 0, -1, 1);

            // Parameters are static, so each draw must call Setup to overwrite whatever texture
            // the previous instance set.
            textureParam.SetValue(texture);
            transformParam.SetValue(transform);
        }

        /// <summary>
        /// Called when the shader is loaded.  Sets up the effect and parameters array.
        /// </summary>
        public static void LoadContent()
        {
            effect = ApplicationMgr.Instance.LoadContent<Effect>(@"Effects\fx_textured");
            transformParam = effect.Parameters["Transform"];
            textureParam = effect.Parameters["TheTexture"];
        }

        public override Effect Effect
        {
            get
            {
                return effect;
            }
        }

        public override bool Equals(object obj)
        {
            if (obj is TexturedShader)
            {
                TexturedShader other = obj as TexturedShader;
                return (other.texture == this.texture);
            }

            return false;
        }

        public override int GetHashCode()
        {
            // Consistent with Equals, since equal instances share both type and texture.
            return texture.GetHashCode() + GetType().GetHashCode();
        }
    }
}
