/*
 * Paged menu of custom levels. On first construction it caches every .level file found under
 * CustomLevels/ and its subfolders, and that static list is reused afterwards. Each instance shows
 * one page of five entries between optional Previous and Next items, followed by Back. Previous
 * and Next switch to a new menu for the adjacent page rather than updating this one. Each level
 * item stores its array index in Tag, and selecting it makes a new GamePerspective current before
 * loading that file into it.
 */
using System;
using Telveza.Application;
using Telveza.Visual;
using Telveza.Utilities;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using System.IO;

namespace Telveza.Interface
{
	/// <summary>
	/// A paged menu that lists the levels found in the custom
	/// levels folder and starts the chosen one.
	/// </summary>
    public class CustomLevelLoadMenu : MenuPerspective
    {
        private const int ENTRIES_PER_PAGE = 5;

        /// <summary>
        /// Static cache that persists across menu instances; files added after the first scan are
        /// not listed.
        /// </summary>
        private static string[] customLevels;

        private int page;

        public CustomLevelLoadMenu() : this(0) { }

        public CustomLevelLoadMenu(int page)
        {
            this.page = page;

            Resolution r = ApplicationMgr.Instance.Resolution;

            // The folder is scanned only while the cache is still null, so it is scanned once per
            // run.
            if (customLevels == null)
                GetCustomLevelNames();

            //create the menu items
            int x = r.VirtualResolution.ScreenWidth / 2;
            int width = 250;
            int height = 50;

            // Items stack downward from y = 325, each 50 below the previous, centred on the screen
            // midline.
            int currY = 325;

            //load background
            Background = ApplicationMgr.Instance.LoadContent<Texture2D>("Images\\mu_background");

            //"Previous" option
            if (page > 0)
            {
                TextMenuItem prev = new TextMenuItem("Previous", Renderer.PixelFont,
                    new Rectangle(x - (width / 2), currY, width, height),
                    Color.White, Color.Tomato);
                prev.Selected += new EventHandler(prev_Selected);
                AddMenuItem(prev);

                currY += 50;
            }

            //add the levels
            for (int i = page * ENTRIES_PER_PAGE; i < Math.Min(customLevels.Length, (page + 1) * ENTRIES_PER_PAGE); i++)
            {
                // Removes the folder prefix and cuts at the first ".level". A file in a subfolder
                // keeps its subfolder part in the displayed name.
                string name = customLevels[i].Substring("CustomLevels/".Length);
                name = name.Substring(0, name.IndexOf(".level"));

                //new game options
                TextMenuItem item = new TextMenuItem(name, Renderer.PixelFont,
                    new Rectangle(x - (width / 2), currY, width, height),
                    Color.White, Color.Tomato);
                item.Selected += new EventHandler(item_Selected);
                // The index into customLevels is what item_Selected reads back from the sender.
                item.Tag = i;
                AddMenuItem(item);

                currY += 50;
            }

            //compute pages
            int pages = customLevels.Length / ENTRIES_PER_PAGE;
            if (pages * ENTRIES_PER_PAGE < customLevels.Length)
                pages++;

            //"Next" option
            if (page < pages - 1)
            {
                TextMenuItem next = new TextMenuItem("Next", Renderer.PixelFont,
                    new Rectangle(x - (width / 2), currY, width, height),
                    Color.White, Color.Tomato);
                next.Selected += new EventHandler(next_Selected);
                AddMenuItem(next);

                currY += 50;
            }

            TextMenuItem back = new TextMenuItem("Back", Renderer.PixelFont,
                new Rectangle(x - (width / 2), currY, width, height),
                Color.White, Color.Tomato);
            back.Selected += new EventHandler(back_Selected);
            AddMenuItem(back);

        }

        
        private void next_Selected(Object sender, EventArgs e)
        {
            ApplicationMgr.Instance.CurrentPerspective = new CustomLevelLoadMenu(page + 1);
        }

        private void back_Selected(Object sender, EventArgs e)
        {
            ApplicationMgr.Instance.CurrentPerspective = new MainMenu();
        }

        private void prev_Selected(Object sender, EventArgs e)
        {
            ApplicationMgr.Instance.CurrentPerspective = new CustomLevelLoadMenu(page - 1);
        }

        private void item_Selected(Object sender, EventArgs e)
        {
            GamePerspective gameScreen = new GamePerspective();
            ApplicationMgr.Instance.CurrentPerspective = gameScreen;
            // The new perspective is made current first; the level file is loaded into it
            // afterwards.
            gameScreen.LoadCustomLevel(customLevels[(int)((MenuItem)sender).Tag],true);
        }

        /// <summary>
        /// Puts all the files that end in ".level" inside this directory,
        /// and every subdirectory inside this directory, into an array for us.
        /// </summary>
        private static void GetCustomLevelNames()
        {
            // The relative path is resolved against the process's working directory, and
            // Directory.GetFiles throws if that folder does not exist.
            customLevels = Directory.GetFiles("CustomLevels/", "*.level", SearchOption.AllDirectories);
        }

    }

}
