/*
 * Pause screen drawn over the game. It remembers the perspective that was current when it was
 * built and draws that perspective underneath. Resume switches back to it, and Main Menu replaces
 * it with a new MainMenu.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Telveza.Visual;
using Telveza.Application;

namespace Telveza.Interface
{
    public class PauseMenu : MenuPerspective
    {
        private MenuItem resumeGame;
        private MenuItem quitGame;

        private GamePerspective underneath;

        public PauseMenu()
        {
            // Must be built while the game perspective is still current; if the current one isn't
            // a GamePerspective, this is null and CustomRender throws.
            underneath = ApplicationMgr.Instance.CurrentPerspective as GamePerspective;

            int centerX = ApplicationMgr.Instance.Resolution.VirtualResolution.ScreenWidth / 2;
            // Items are centered horizontally: with a width of 800, centerX is 400 and each item's
            // left edge is 275. The second item sits 50 below the first, matching the item height.
            int itemWidth = 250, itemHeight = 50;
            resumeGame = new TextMenuItem("Resume Game", Renderer.PixelFont,
               new Rectangle(centerX - (itemWidth / 2), 325, itemWidth, itemHeight), Color.White, Color.Yellow);

            resumeGame.Selected += new EventHandler(resumeGame_Selected);
            AddMenuItem(resumeGame);

            quitGame = new TextMenuItem("Main Menu", Renderer.PixelFont,
                new Rectangle(centerX - (itemWidth / 2), 375, itemWidth, itemHeight), Color.White, Color.Yellow);

            quitGame.Selected += new EventHandler(quitGame_Selected);
            AddMenuItem(quitGame);
        }

        protected override void CustomRender()
        {
            underneath.Draw();
        }

        public void Restore()
        {
            ApplicationMgr.Instance.CurrentPerspective = underneath;
        }

        private void resumeGame_Selected(object sender, EventArgs e)
        {
            Restore();
        }

        private void quitGame_Selected(object sender, EventArgs e)
        {
            ApplicationMgr.Instance.CurrentPerspective = new MainMenu();
        }
    }
}
