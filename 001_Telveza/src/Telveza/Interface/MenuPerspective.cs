/*
 * Base class for menu screens. It keeps a list of items and a hover index. Update reads the menu
 * controller to select items and move the hover, then raises HoverItemChanged. Draw renders the
 * background, a subclass hook, the items and a cursor. The static LoadContent must load the cursor
 * before any Draw that shows it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Telveza.Visual;
using Telveza.Utilities;

namespace Telveza.Interface
{
    [AutoContentLoader]
    public abstract class MenuPerspective : Perspective
    {
        static Texture2D cursor = null;

        protected Renderer renderer;
        private List<MenuItem> menuItems;
        /// <summary>
        /// Starts at the first item. It may be out of range when the list is empty, which HoverItem
        /// reports as null.
        /// </summary>
        int hoverIndex = 0;
        Texture2D background;

        protected event EventHandler HoverItemChanged;

        public MenuPerspective()
        {
            this.renderer = Telveza.Application.ApplicationMgr.Instance.Renderer;
            menuItems = new List<MenuItem>();
        }

        public Texture2D Background
        {
            get { return background; }
            set { background = value; }
        }



        protected Renderer Renderer
        {
            get { return renderer; }
        }

        protected void AddMenuItem(MenuItem item)
        {
            this.menuItems.Add(item);
        }

        public virtual void Draw()
        {
            float scale = Telveza.Application.ApplicationMgr.Instance.Resolution.Scale;
            int offset = Telveza.Application.ApplicationMgr.Instance.Resolution.XOffset;
            // Scales virtual coordinates to the screen, then shifts them by the horizontal offset.
            Matrix transform = Matrix.CreateScale(scale) * Matrix.CreateTranslation(offset, 0, 0);

            this.renderer.BeginLayer(false, transform);
            if (this.background != null)
            {
                renderer.DrawBackground(this.background, Application.ApplicationMgr.Instance.Resolution.VirtualResolution, false);
            }
            this.renderer.EndLayer();

            CustomRender();

            this.renderer.BeginLayer(false, transform);
            for (int i = 0; i < menuItems.Count; i++)
            {
                // Only the item at hoverIndex is drawn as highlighted.
                menuItems[i].Draw(renderer, i == hoverIndex);
            }
            this.renderer.EndLayer();

            IMenuController hard = Application.ApplicationMgr.Instance.MenuControl;
            if (hard.CanHover)
            {
                // Drawn without the menu transform, at native resolution, because the cursor
                // position is already in screen coordinates.
                this.renderer.BeginLayer(false);
                this.renderer.DrawSprite(cursor, new Rectangle((int)hard.HoverPosition.X, (int)hard.HoverPosition.Y, cursor.Width, cursor.Height), Color.White, Resolution.Native);
                this.renderer.EndLayer();
            }
        }

        protected virtual void CustomRender() { }

        protected MenuItem HoverItem
        {
            get
            {
                if (hoverIndex < 0 || hoverIndex >= menuItems.Count)
                    return null;
                return menuItems[hoverIndex];
            }
        }

        public virtual void Update(float dt)
        {
            IMenuController hard = Telveza.Application.ApplicationMgr.Instance.MenuControl;
            Vector2 cursorPosition = hard.HoverPosition;

            // Selection runs before hover movement, so it acts on the item hovered at the end of
            // the previous update.
            if (hard.Selecting)
            {
                if (hoverIndex >= 0 && hoverIndex < menuItems.Count)
                {
                    menuItems[hoverIndex].Select();
                }
            }
            else if (hard.CursorSelecting) {
                if (hoverIndex >= 0 && hoverIndex < menuItems.Count)
                {
                    Rectangle rect = menuItems[hoverIndex].Location;
                    // A cursor click selects only when the cursor is inside the hovered item's
                    // rectangle.
                    if (rect.Contains(new Point((int)cursorPosition.X, (int)cursorPosition.Y)) && hard.CanHover)
                    {
                        menuItems[hoverIndex].Select();
                    }
                }
            }

            MenuItem previous = HoverItem;
            //Is the MenuController giving absolute physical coordinates?
            if (hard.Hovering)
            {
                // Disabled items are skipped. If rectangles overlap, the later item wins. If the
                // cursor is over nothing, the hover stays put.
                for (int i = 0; i < menuItems.Count; i++)
                {
                    if (menuItems[i].Enabled)
                    {
                        if (menuItems[i].Location.Contains(new Point((int)cursorPosition.X, (int)cursorPosition.Y)))
                        {
                            hoverIndex = i;
                        }
                    }
                }
            }
            else if (hard.MovingUp)
            {
                // Steps up and wraps to the bottom. Example with three items, hover at 0 and item
                // 2 disabled: it tries 2, then stops at 1. After Count tries it stops even if
                // nothing is enabled.
                int numLooked = 0;
                do
                {
                    numLooked++;
                    hoverIndex--;
                    if (hoverIndex == -1)
                        hoverIndex = menuItems.Count - 1;
                    if (menuItems[hoverIndex].Enabled) break;
                } while (numLooked < menuItems.Count);
            }
            else if (hard.MovingDown)
            {
                int numLooked = 0;
                do
                {
                    numLooked++;
                    // Steps down with modulo wrap, and skips disabled items within Count tries.
                    hoverIndex = (hoverIndex + 1) % menuItems.Count;
                } while (!menuItems[hoverIndex].Enabled && numLooked < menuItems.Count);
            }

            // Fires only when the hovered item reference changes. The new item, possibly null, is
            // sent as the sender.
            if (HoverItemChanged != null && previous != this.HoverItem)
            {
                HoverItemChanged(this.HoverItem, null);
            }
        }

        public static void LoadContent()
        {
            cursor = Application.ApplicationMgr.Instance.LoadContent<Texture2D>(@"Images\mu_cursor");
        }
    }
}
