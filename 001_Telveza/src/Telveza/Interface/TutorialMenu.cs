/*
 * Menu screen that asks whether to play the tutorial, showing a heading line and YES and NO items.
 * Either choice installs a new GamePerspective as current and loads a level: "Tutorial/Tutorial"
 * for YES, "Arboretum/Intro" for NO.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Telveza.Application;
using Telveza.Visual;

namespace Telveza.Interface
{
    class TutorialMenu : MenuPerspective
    {
        public TutorialMenu()
        {
            int itemWidth = 125;
            int itemHeight = 25;
            
            // The horizontal centre comes from the virtual resolution, while the vertical start
            // comes from Resolution.ScreenHeight.
            int centerX = ApplicationMgr.Instance.Resolution.VirtualResolution.ScreenWidth / 2;
            int itemY = ApplicationMgr.Instance.Resolution.ScreenHeight / 2 - 50;
            TextMenuItem item;

            // The heading sits 200 left of centre and 50 above mid-height; the two options go 75
            // below it.
            item = new TextMenuItem("Play Tutorial?", Renderer.PixelFont, new Rectangle(centerX - 200, itemY, itemWidth, itemHeight), Color.White, Color.White, 2);
            AddMenuItem(item);

            itemY += 75;

            item = new TextMenuItem("YES", Renderer.PixelFont, new Rectangle(centerX, itemY, itemWidth, itemHeight), Color.White, Color.Orange);
            item.Selected += new EventHandler(Tutorial_Selected);
            AddMenuItem(item);

            // NO is placed 75 to the right of YES on the same row.
            item = new TextMenuItem("NO", Renderer.PixelFont, new Rectangle(centerX + 75, itemY, itemWidth, itemHeight), Color.White, Color.Orange);
            item.Selected += new EventHandler(NewGame_Selected);
            AddMenuItem(item);
        }

        void Tutorial_Selected(object sender, EventArgs e)
        {
            GamePerspective perspective = new GamePerspective();
            // The new perspective is made current before its level is loaded.
            ApplicationMgr.Instance.CurrentPerspective = perspective;
            perspective.LoadLevel("Tutorial/Tutorial");
        }

        void NewGame_Selected(object sender, EventArgs e)
        {
            GamePerspective perspective = new GamePerspective();
            ApplicationMgr.Instance.CurrentPerspective = perspective;
            perspective.LoadLevel("Arboretum/Intro");
        }
    }
}
