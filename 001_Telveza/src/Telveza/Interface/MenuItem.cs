/*
 * Menu entries for the interface. The abstract MenuItem holds a screen rectangle, an enabled flag,
 * a free-form tag and a Selected event, and each subclass draws itself given whether it is
 * highlighted. TextMenuItem draws centred text over a one-pixel black shadow, and SpriteMenuItem
 * picks a sprite frame from the highlight. CheckboxMenuItem picks its frame from Toggle and is
 * greyed when disabled.
 */
#region File Description
#endregion

#region Using Statements
using System;
using Telveza.Visual;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace Telveza.Interface
{
    public abstract class MenuItem
    {
        private Rectangle location;
        private bool enabled;
        private object tag;

        public abstract void Draw(Renderer renderer, bool selected);
        public event EventHandler Selected;

        public MenuItem(Rectangle location)
        {
            this.location = location;
            this.enabled = true;
        }

        /// <summary>
        /// Raises Selected whether or not Enabled is set, and handlers receive null rather than
        /// EventArgs.Empty. The null check covers the case where no handler is attached.
        /// </summary>
        public void Select()
        {
            if (Selected != null)
                Selected(this, null);
        }

        public Rectangle Location
        {
            get { return location; }
            set { location = value; }
        }

        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        public object Tag
        {
            get { return tag; }
            set { tag = value; }
        }
    }

    class TextMenuItem : MenuItem
    {
        protected string text;
        protected SpriteFont font;
        protected Color unselectedColor, hoverColor;
        protected float scale, rotation;

        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        public Color UnselectedColor
        {
            get { return unselectedColor; }
            set { unselectedColor = value; }
        }

        public Color HoverColor
        {
            get { return hoverColor; }
            set { hoverColor = value; }
        }

        public TextMenuItem(string text, SpriteFont font, Rectangle location, Color unselectedColor, Color hoverColor) : base(location)
        {
            this.text = text;
            this.font = font;
            this.unselectedColor = unselectedColor;
            this.hoverColor = hoverColor;
            this.scale = 1f;
            this.rotation = 0;
        }

        /// <summary>
        /// Also takes scale and rotation. A call with exactly five arguments binds to the first
        /// constructor, which fixes scale at 1 and rotation at 0.
        /// </summary>
        public TextMenuItem(string text, SpriteFont font, Rectangle location, Color unselectedColor, Color hoverColor, float scale, float rotation = 0) : base(location) {
            this.text = text;
            this.font = font;
            this.unselectedColor = unselectedColor;
            this.hoverColor = hoverColor;
            this.scale = scale;
            this.rotation = rotation;
        }

        public override void Draw(Renderer renderer, bool selected)
        {
            Color c = unselectedColor;
            if (selected) c = hoverColor;

            // Draws the text in black one pixel right and down from the centre, before the
            // coloured copy that sits over it. The centre uses integer division: Left 100 and
            // Width 51 give 125, so the shadow lands at 126.
            renderer.DrawText(text, font, new Vector2(1 + Location.Left + Location.Width / 2, 1 + Location.Top + Location.Height / 2), true, 
                Color.Black, rotation, scale, false);
            renderer.DrawText(text, font, new Vector2(Location.Left + Location.Width / 2, Location.Top + Location.Height / 2), true,
                c, rotation, scale, false);
        }
    }

    class SpriteMenuItem : MenuItem
    {
        private int selectedFrame;
        private int unselectedFrame;
        private AnimatedSprite sprite;

        public SpriteMenuItem(AnimatedSprite sprite, Rectangle location, int unselectedFrame, int selectedFrame) : base(location)
        {
            this.sprite = sprite;
            this.unselectedFrame = unselectedFrame;
            this.selectedFrame = selectedFrame;
        }

        public override void Draw(Renderer renderer, bool selected)
        {
            // The highlight changes only the frame, and the tint is always white.
            int frame = selected ? selectedFrame : unselectedFrame;
            renderer.DrawSprite(sprite, Location, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0f, frame, false);
        }
    }

    class CheckboxMenuItem : MenuItem
    {
        private int selectedFrame;
        private int unselectedFrame;
        private AnimatedSprite sprite;
        private bool toggle;

        public bool Toggle
        {
            get { return toggle; }
            set { toggle = value; }
        }

        public CheckboxMenuItem(AnimatedSprite sprite, Rectangle location, int unselectedFrame, int selectedFrame, bool toggle)
            : base(location)
        {
            this.sprite = sprite;
            this.unselectedFrame = unselectedFrame;
            this.selectedFrame = selectedFrame;
            this.toggle = toggle;
        }

        public override void Draw(Renderer renderer, bool selected)
        {
            // The frame follows Toggle rather than the highlight, so highlighting does not change
            // this item's look.
            int frame = toggle ? selectedFrame : unselectedFrame;
            // A disabled item is tinted DarkGray, and its frame still shows Toggle.
            Color tint = Enabled ? Color.White : Color.DarkGray;
            renderer.DrawSprite(sprite, Location, tint, 0f, Vector2.Zero, SpriteEffects.None, 0f, frame, false);
        }
    }
}
