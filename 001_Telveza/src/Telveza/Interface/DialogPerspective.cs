/*
 * A dialog box drawn over another perspective that types out its text one letter every
 * FRAMES_PER_LETTER updates. The array constructor builds a chain: each box holds the first string
 * and a next box for the rest, and the chain ends at the underneath perspective. Attack, rope or
 * jump input first completes the typing, then makes next the application's current perspective. A
 * transparent box passes updates to underneath and never advances itself. The sprites are static
 * and come from LoadContent.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Soopah.Xna.Input;
using Telveza.Application;
using Telveza.Visual;
using Telveza.Utilities;

namespace Telveza.Interface
{
    [AutoContentLoader]
    public class DialogPerspective : Perspective
    {
        #region Constants

        private const int FRAMES_PER_LETTER = 3;
        private const int UL_CORNER = 0;
        private const int UR_CORNER = 2;
        private const int BL_CORNER = 8;
        private const int BR_CORNER = 10;
        private const int U_EDGE = 1;
        private const int L_EDGE = 4;
        private const int R_EDGE = 6;
        private const int B_EDGE = 9;
        private const int CENTER = 5;
        private const int ICON_FRAME = 3;

        #endregion

        #region Enum Icons
        public enum Icon
        {
            Journal,
            Player,
        }
        #endregion

        #region Sizers

        private static AnimatedSprite icons;
        private static AnimatedSprite spriteParts;
        private static Texture2D background;

        #endregion

        private bool transparent;
        
        private String dialog;
        private Icon icon;
        private Perspective underneath;
        private Perspective next;
        private Rectangle location;

        private int lettersToShow;
        private int framesTillNextLetter;

        public DialogPerspective(String[] text, Icon icon, Rectangle location, Perspective underneath)
            : base()
        {
            // The array must have at least one string; an empty array fails here.
            this.dialog = text[0];
            this.icon = icon;
            this.location = location;
            this.underneath = underneath;
            this.transparent = false;

            // Example: {"A", "B", "C"} gives box A, whose next is box B, whose next is box C,
            // whose next is underneath. The recursion goes as deep as the array is long.
            if (text.Length == 1)
            {
                this.next = underneath;
            }
            else
            {
                String[] newText = new String[text.Length - 1];
                for (int c = 1; c < text.Length; c++)
                {
                    newText[c - 1] = text[c];
                }
                this.next = new DialogPerspective(newText, icon, location, underneath);
            }

            this.lettersToShow = 0;
            // The first letter appears after three updates.
            this.framesTillNextLetter = FRAMES_PER_LETTER;
        }

        public DialogPerspective(String text, Icon icon, Rectangle location, Perspective underneath, bool transparent)
            : this(new String[] { text }, icon, location, underneath)
        {
            this.transparent = transparent;
        }

        public void Update(float dt)
        {
            // When the countdown hits 0 it restarts and one more letter is shown, never more than
            // the text length. After a skip it is set to 0, so the next decrement goes below zero
            // and this check stops firing; by then all letters are shown.
            framesTillNextLetter--;

            if (framesTillNextLetter == 0)
            {
                framesTillNextLetter = FRAMES_PER_LETTER;
                lettersToShow = Math.Min(lettersToShow + 1, dialog.Length);
            }

            // Typing still advances, but player input is ignored and underneath gets the update.
            // This box therefore never moves on to next by itself.
            if (transparent && underneath != null)
            {
                underneath.Update(dt);
                return;
            }

            PlayerController pCtrl = ApplicationMgr.Instance.PlayerControl;
            bool allowToAdvance = pCtrl.IsAttacking() || pCtrl.IsRoping() || pCtrl.IsJumping();

            // The first press with text still typing shows all of it. A press once everything is
            // shown moves on.
            if (allowToAdvance && lettersToShow < dialog.Length)
            {
                lettersToShow = dialog.Length;
                framesTillNextLetter = 0;
            }
            else if (allowToAdvance)
            {
                // For the last box, next is underneath, so control returns to the perspective the
                // dialog covered.
                ApplicationMgr.Instance.CurrentPerspective = next;
            }
        }

        public void Draw()
        {
            // Underneath is drawn first so the box lies on top of it.
            underneath.Draw();

            Renderer renderer = ApplicationMgr.Instance.Renderer;
            renderer.BeginLayer(false);

            Resolution res = ApplicationMgr.Instance.Resolution;
            Rectangle dest = new Rectangle(location.X, location.Y, location.Width, location.Height);

            renderer.DrawSprite(background, dest, Color.White, res, false);
            // The text is drawn twice, one pixel apart and both in black, giving a bolder stroke.
            // It is inset from the box's top-left by one sprite-part frame in each direction.
            renderer.DrawText(dialog.Substring(0, lettersToShow), Renderer.PixelFont, new Vector2(location.X + spriteParts.Width + 1, location.Y + spriteParts.Height + 1), false, Color.Black, false);
            renderer.DrawText(dialog.Substring(0, lettersToShow), Renderer.PixelFont, new Vector2(location.X + spriteParts.Width, location.Y + spriteParts.Height), false, Color.Black, false);

            renderer.EndLayer();
        }

        public static void LoadContent()
        {
            Texture2D tex = ApplicationMgr.Instance.LoadContent<Texture2D>(@"Images\dg_parts");
            background = ApplicationMgr.Instance.LoadContent<Texture2D>(@"Images\dg_background");
            spriteParts = new AnimatedSprite(tex, 64, 64);
            tex = ApplicationMgr.Instance.LoadContent<Texture2D>(@"Images\dg_icons");
            icons = new AnimatedSprite(tex, 64, 64);
        }
    }
}
