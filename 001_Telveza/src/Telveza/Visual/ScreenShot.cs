/*
 * Holds one screenshot texture and whether it has been captured. The parameterless constructor
 * makes a screen-sized texture for Renderer.TakeScreenShots to fill, and JustTook then marks it as
 * captured. The file constructor loads an image and counts as already taken.
 */
using Microsoft.Xna.Framework.Graphics;
using Telveza.Application;

namespace Telveza.Visual
{
    public class ScreenShot
    {
        private Texture2D texture;

        private bool screenshotTaken;

        public ScreenShot()
        {
            texture = new ResolveTexture2D(ApplicationMgr.Instance.Graphics, ApplicationMgr.Instance.Resolution.ScreenWidth, ApplicationMgr.Instance.Resolution.ScreenHeight, 1, SurfaceFormat.Color);
            screenshotTaken = false;
        }

        public ScreenShot(string file)
        {
            texture = Microsoft.Xna.Framework.Graphics.Texture.FromFile(ApplicationMgr.Instance.Graphics, file) as Texture2D;
            screenshotTaken = true;
        }

        public void JustTook()
        {
            screenshotTaken = true;
        }

        public Texture2D Texture { get { return texture; } }
        public bool ScreenShotTaken { get { return screenshotTaken; } }
    }
}
