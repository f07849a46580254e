/*
 * Menu with one "Checkpoint" entry per saved game plus "Back". Hovering an entry previews that
 * save's screenshot, and selecting it loads the checkpoint. Items are built in the constructor,
 * and the base class raises the hover event.
 */
using System;

namespace Telveza.Interface
{
    public class LoadGameMenu : MenuPerspective
    {
        private Microsoft.Xna.Framework.Graphics.Texture2D screenShot = null;
        public LoadGameMenu()
        {
            int x = Telveza.Application.ApplicationMgr.Instance.Resolution.XOffset + 10, width = 125;
            int h = 25;

            this.Background = Telveza.Application.ApplicationMgr.Instance.LoadContent<Microsoft.Xna.Framework.Graphics.Texture2D>(@"Images\mu_background");
            int start = 325;
            // Runs from the highest save index down, so the highest index is at the top. Rows
            // start at y 325 and are 50 apart, and each item's Tag holds its index. With no saves,
            // only Back is listed.
            for (int i = Gameplay.CheckpointRepository.Instance.SaveGameCount - 1; i >= 0; i--)
            {
                // The rectangle's left edge is x + width / 2.
                TextMenuItem item = new TextMenuItem("Checkpoint", Telveza.Visual.Renderer.PixelFont, new Microsoft.Xna.Framework.Rectangle(x + width / 2, start, width, h), Microsoft.Xna.Framework.Graphics.Color.White, Microsoft.Xna.Framework.Graphics.Color.Tomato);
                item.Selected += item_Selected;
                item.Tag = i;
                // Preloads the first listed save's screenshot, so a preview shows before any hover
                // change.
                if (screenShot == null)
                    screenShot = Gameplay.CheckpointRepository.Instance.GetScreenShot(i);
                this.AddMenuItem(item);
                start += 50;
            }
            TextMenuItem back = new TextMenuItem("Back", Visual.Renderer.PixelFont, new Microsoft.Xna.Framework.Rectangle(x + width / 2, start, width, h), Microsoft.Xna.Framework.Graphics.Color.White, Microsoft.Xna.Framework.Graphics.Color.Tomato);
            back.Selected += back_Selected;
            this.AddMenuItem(back);

            this.HoverItemChanged += new EventHandler(LoadGameMenu_HoverItemChanged);
        }

        void item_Selected(object sender, EventArgs e)
        {
            MenuItem item = (sender as MenuItem);
            screenShot = null;
            // Back has no int Tag, so only checkpoint items load.
            if (item.Tag is int)
            {
                Gameplay.CheckpointRepository.Instance.LoadCheckpoint((int)item.Tag);
            }
        }

        void back_Selected(object sender, EventArgs e)
        {
            Telveza.Application.ApplicationMgr.Instance.CurrentPerspective = new MainMenu();
        }

        void LoadGameMenu_HoverItemChanged(object sender, EventArgs e)
        {
            // MenuPerspective passes the newly hovered item as the sender. Hovering Back clears
            // the preview.
            MenuItem item = (sender as MenuItem);
            screenShot = null;
            if (item.Tag is int)
            {
                screenShot  = Gameplay.CheckpointRepository.Instance.GetScreenShot((int)item.Tag);
            }   
        }

        protected override void CustomRender()
        {
            if (screenShot != null)
            {
                Renderer.BeginLayer(false);
                // The base Draw calls this between the background and the items, so the screenshot
                // sits above the background but below the item text.
                Renderer.DrawSprite(screenShot, new Microsoft.Xna.Framework.Rectangle(400, 300, 512, 384), Microsoft.Xna.Framework.Graphics.Color.White, Telveza.Application.ApplicationMgr.Instance.Resolution);
                Renderer.EndLayer();
            }
        }
    }
}
