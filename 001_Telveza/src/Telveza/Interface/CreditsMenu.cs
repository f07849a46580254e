using Telveza.Application;

namespace Telveza.Interface
{
	public class CreditsMenu : MenuPerspective
    {
        private float percent_scrolled;
        private Microsoft.Xna.Framework.Graphics.Texture2D credits1, credits2, credits3, credits4;
        int yscroll = 0;

		public CreditsMenu() : base()
		{
            // The game's content is unloaded before the credit images load.
            GamePerspective.Unload();
            credits1 = ApplicationMgr.Instance.LoadContent<Microsoft.Xna.Framework.Graphics.Texture2D>(@"Images\mu_credits1");
            credits2 = ApplicationMgr.Instance.LoadContent<Microsoft.Xna.Framework.Graphics.Texture2D>(@"Images\mu_credits2");
            credits3 = ApplicationMgr.Instance.LoadContent<Microsoft.Xna.Framework.Graphics.Texture2D>(@"Images\mu_credits3");
            credits4 = ApplicationMgr.Instance.LoadContent<Microsoft.Xna.Framework.Graphics.Texture2D>(@"Images\mu_credits4");
            percent_scrolled = 0f;
		}

        public override void Draw()
        {
            renderer.BeginLayer(false);
            // The four images are stacked 768 pixels apart, starting one screen height below the
            // top, so the first scrolls in from the bottom.
            renderer.DrawSprite(credits1, new Microsoft.Xna.Framework.Vector2(0, 768 - yscroll), Microsoft.Xna.Framework.Graphics.Color.White, false);
            renderer.DrawSprite(credits2, new Microsoft.Xna.Framework.Vector2(0, 1536 - yscroll), Microsoft.Xna.Framework.Graphics.Color.White, false);
            renderer.DrawSprite(credits3, new Microsoft.Xna.Framework.Vector2(0, 2304 - yscroll), Microsoft.Xna.Framework.Graphics.Color.White, false);
            renderer.DrawSprite(credits4, new Microsoft.Xna.Framework.Vector2(0, 3072 - yscroll), Microsoft.Xna.Framework.Graphics.Color.White, false);
            renderer.EndLayer();
        }

        public override void Update(float dt)
        {
            // No base.Update: the credits hold no items, and stepping through none would divide by
            // zero.
            // The offset comes from progress rather than being counted up; at the end 4000 pixels
            // have scrolled, which takes the last image (placed at 3072) past the top.
            yscroll = (int)(4000f * percent_scrolled);
            // Progress grows by a fixed amount per update regardless of dt, so the screen closes
            // after 2500 updates.
            percent_scrolled += 0.000400f;
            if (percent_scrolled >= 1f)
            {
                ApplicationMgr.Instance.CurrentPerspective = new MainMenu();
            }
        }
	}
}
