/*
 * Level script that fills four journal entries with text when the level begins and names the next
 * level to load. Update and DrawCustomText only defer to the base script.
 */
using Telveza.Gameplay;
using Telveza.Application;
using Telveza.Visual;
using Microsoft.Xna.Framework;

namespace ForgottenSky
{
    public class Magma3 : Script
    {
        override public void Begin()
        {
            base.Begin();
            // SetJournalText takes the entry name followed by one or more strings, and "\n" puts a
            // line break inside a single string.
            SetJournalText("Journal1",
                "This was a great city\nonce...",
                "Now it's nothing\nbut ruins..."
                );
            SetJournalText("Journal2",
                "The rock above\nwill not hold\nmy weight for long.",
                "...have to be careful."
                );

            // This entry gets five strings, the most of any entry in this level.
            SetJournalText("PortalReference", "Note that we have\nadded a consequence\nfor failure.", "Any contact with the\nchamber floor will...", "...result in an\nunsatisfactory mark on\nyour official record...", "...followed by death.", "Good luck!");

            SetJournalText("Journal3",
                "The purple creature ",
                "Likes the taste of\nwoven hemp",
                "But scares easily");
        }

        override public void Update()
        {
            base.Update();
        }

        override protected void DrawCustomText(Renderer renderer, int w, int h)
        {
            base.DrawCustomText(renderer, w, h);
        }

        protected override void LoadNextLevel()
        {
            // The next level in the magma sequence, given as a folder-relative path like
            // Factory5's "Magma/Magma1".
            LoadLevel("Magma/Magma4");
        }
    }

}
