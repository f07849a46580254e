/*
 * Level-select menu. The default constructor lists the areas. Arboretum and Boss start a level
 * directly; the other areas open a second LoadStageMenu built from parallel arrays of labels and
 * level paths, with each item carrying its path in Tag. Choosing a level creates a
 * GamePerspective, makes it current, and then loads the level into it. Back always goes to a new
 * main menu, even from a sub-menu.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Telveza.Visual;
using Telveza.Audio;
using Telveza.Application;
using Telveza.Gameplay;
using Telveza.Utilities;

namespace Telveza.Interface
{
    class LoadStageMenu : MenuPerspective
    {
        public LoadStageMenu()
        {
            // Set the background
            this.Background = ApplicationMgr.Instance.LoadContent<Texture2D>(@"Images\mu_background");

            Resolution res = ApplicationMgr.Instance.Resolution;
            // Items are 250 by 50 and centred on the virtual width; for a virtual width of 1280,
            // center is 640 and each item's left edge is 515.
            int center = res.VirtualResolution.ScreenWidth / 2;
            int width = 250;
            int height = 50;

            // Rows start at y 325 and are 50 apart, down to Back at 625.
            MenuItem item = new TextMenuItem("Arboretum", Renderer.PixelFont, new Rectangle(center - width / 2, 325, width, height), Color.White, Color.Yellow);
            item.Selected += arboretum_Selected;
            AddMenuItem(item);

            item = new TextMenuItem("Factory", Renderer.PixelFont, new Rectangle(center - width / 2, 375, width, height), Color.White, Color.Yellow);
            item.Selected += factory_Selected;
            AddMenuItem(item);

            item = new TextMenuItem("Magma", Renderer.PixelFont, new Rectangle(center - width / 2, 425, width, height), Color.White, Color.Yellow);
            item.Selected += magma_Selected;
            AddMenuItem(item);

            item = new TextMenuItem("Hydro", Renderer.PixelFont, new Rectangle(center - width / 2, 475, width, height), Color.White, Color.Yellow);
            item.Selected += hydro_Selected;
            AddMenuItem(item);

            item = new TextMenuItem("Shelter", Renderer.PixelFont, new Rectangle(center - width / 2, 525, width, height), Color.White, Color.Yellow);
            item.Selected += shelter_Selected;
            AddMenuItem(item);

            item = new TextMenuItem("Boss", Renderer.PixelFont, new Rectangle(center - width / 2, 575, width, height), Color.White, Color.Yellow);
            item.Selected += boss_Selected;
            AddMenuItem(item);

            // Back
            item = new TextMenuItem("Back", Renderer.PixelFont, new Rectangle(center - width / 2, 625, width, height), Color.White, Color.Yellow);
            item.Selected += back_Selected;
            AddMenuItem(item);
        }

        /// <summary>
        /// Names and levels are parallel arrays. Levels needs at least as many entries as names, or
        /// levels[i] throws; extra levels are ignored. Empty names gives a menu with only Back, at
        /// 325.
        /// </summary>
        public LoadStageMenu(string[] names, string[] levels)
        {
            // Set the background
            this.Background = ApplicationMgr.Instance.LoadContent<Texture2D>(@"Images\mu_background");

            Resolution res = ApplicationMgr.Instance.Resolution;
            int center = res.VirtualResolution.ScreenWidth / 2;
            int width = 250;
            int height = 50;
            int yVal = 325;

            MenuItem item;

            for (int i = 0; i < names.Length; i++)
            {
                item = new TextMenuItem(names[i], Renderer.PixelFont, new Rectangle(center - width / 2, yVal, width, height), Color.White, Color.Yellow);
                item.Tag = levels[i];
                item.Selected += item_Selected;
                AddMenuItem(item);
                // Each row moves Back down 50; five names fill 325 to 525, and Back lands at 575.
                yVal += 50;
            }

            // Back
            item = new TextMenuItem("Back", Renderer.PixelFont, new Rectangle(center - width / 2, yVal, width, height), Color.White, Color.Yellow);
            item.Selected += back_Selected;
            AddMenuItem(item);
        }

        private void item_Selected(object sender, EventArgs e)
        {
            // The level path comes from the Tag set on the item in the list constructor.
            MenuItem theItem = sender as MenuItem;
            GamePerspective gameP = new GamePerspective();

            // The new game perspective is made current before the level is loaded into it.
            ApplicationMgr.Instance.CurrentPerspective = gameP;


            gameP.LoadLevel(theItem.Tag as string, true);
        }

        private void back_Selected(object sender, EventArgs e)
        {
            // A new main menu rather than the area list, so Back in a sub-menu skips the area list
            // entirely.
            ApplicationMgr.Instance.CurrentPerspective = new MainMenu();
        }

        private void boss_Selected(object sender, EventArgs e)
        {
            GamePerspective gameP = new GamePerspective();
            ApplicationMgr.Instance.CurrentPerspective = gameP;
            gameP.LoadLevel("Station/BossFight", true);
        }

        private void shelter_Selected(object sender, EventArgs e)
        {
            // Label i goes with path i, so both arrays must change together.
            ApplicationMgr.Instance.CurrentPerspective = new LoadStageMenu(new string[] {"MachineTurret (1)", "RocketTurret (2)", "ShelterChallenge (3)"}, 
                                                                                         new string[] {"Shelter/Shelter2", "Shelter/Shelter4", "Shelter/Shelter5"});
        }

        private void hydro_Selected(object sender, EventArgs e)
        {
            // Four Hydro stages, with labels and paths in matching order.
            ApplicationMgr.Instance.CurrentPerspective = new LoadStageMenu(new string[] {"GrinderFling (1)", "SpreadFungus (2)", "ElectricBalls (3)", "RotoTurret (4)"}, 
                                                                                         new string[] {"Hydro/Hydro1", "Hydro/Hydro2", "Hydro/Hydro3", "Hydro/Hydro4"});
        }

        private void magma_Selected(object sender, EventArgs e)
        {
            // Five Magma stages, with labels and paths in matching order.
            ApplicationMgr.Instance.CurrentPerspective = new LoadStageMenu(new string[] {"MagmaIntro (1)", "Fireballs (2)", "CollapsingBrushes (3)", 
                                                                                         "Slashers (4)", "MagmaChallenge (5)"}, 
                                                                           new string[] {"Magma/Magma1", "Magma/Magma2", "Magma/Magma3", 
                                                                                         "Magma/Magma4", "Magma/Magma5"});
        }

        private void factory_Selected(object sender, EventArgs e)
        {
            // Five Factory stages, with labels and paths in matching order.
            ApplicationMgr.Instance.CurrentPerspective = new LoadStageMenu(new string[] {"FactoryIntro (1)", "Grinders (2)", "Compactors (3)", "Pistons (4)", 
                                                                                         "FactoryChallenge (5)"}, 
                                                                           new string[] {"Factory/Factory1", "Factory/Factory2", "Factory/Factory3", 
                                                                                         "Factory/Factory4", "Factory/Factory5"});
        }

        private void arboretum_Selected(object sender, EventArgs e)
        {
            // Arboretum has a single level, so it starts at once with no sub-menu.
            GamePerspective gameP = new GamePerspective();
            ApplicationMgr.Instance.CurrentPerspective = gameP;
            gameP.LoadLevel(@"Arboretum/Arboretum", true);
        }
    }
}
