/*
 * Level script for one stage. At Begin it registers two keyed groups of text, "Journal1" and
 * "PortalRef", with the base Script. Its override of LoadNextLevel loads "Magma/Magma3". Update
 * and DrawCustomText only call through to the base.
 */
using Telveza.Visual;

namespace ForgottenSky
{
    public class Magma2 : Telveza.Gameplay.Script
    {
        public override void Begin()
        {
            base.Begin();

            // Base setup in Begin runs first, and the texts are registered after it.
            SetJournalText("Journal1", new string[]
            {
                "I've had to fashion\na makeshift mask\nfrom me sleeve.",
                "The air is so thick\nwith ash...",
            });

            SetJournalText("PortalRef", new string[]
            {
                "You're not even\ngoing the right way.",
                "Where do you think\nyou're going?",
                "Because I don't think\nyou're going where\nyou think you're going.",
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
            base.LoadLevel("Magma/Magma3");
        }
    }
}
