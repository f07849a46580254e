/*
 * Level script for one stage. At Begin, after the base setup, it passes three keyed groups of text
 * to the base Script's SetJournalText: "Journal1", "Journal2" and "PortalQuote". When the base
 * asks for the next level, it loads "Factory/Factory5". Update and DrawCustomText only call
 * through to the base.
 */
using Telveza.Visual;

namespace ForgottenSky
{
    public class Factory4 : Telveza.Gameplay.Script
    {
        public override void Begin()
        {
            base.Begin();

            // Each array element is a separate string, and the \n characters inside it split it
            // into lines.
            SetJournalText("Journal1", new string[]
            {
                "The noise of this\nancient machinery is\nnear deafening...",
                "How can it still\nbe running?",
            });
            SetJournalText("Journal2", new string[]
            {
                "The centuries\nunderground have",
                "affected our crops.\nWithout change,",
                "They will die.",
            });
            SetJournalText("PortalQuote", new string[]
            {
                "Because I could not stop\nfor Death,",
                "He kindly stopped for me.",
                "The cube had food\nand maybe ammo", 
                "And immortality.",
            });
        }

        public override void Update()
        {
            base.Update();

        }

        protected override void DrawCustomText(Renderer renderer, int w, int h)
        {
            base.DrawCustomText(renderer, w, h);


        }

        protected override void LoadNextLevel()
        {
            // LoadNextLevel is an override, so the base decides when it runs; this method only
            // supplies the path of the following level.
            base.LoadLevel("Factory/Factory5");
        }
    }
}
