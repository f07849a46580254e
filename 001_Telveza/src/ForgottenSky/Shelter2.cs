/*
 * Level script for one stage. At Begin it registers a single "Journal1" text group with the base
 * Script, and when the base asks for the next level it loads "Shelter/Shelter4". Its other
 * overrides only call the base.
 */
using Telveza.Visual;

namespace ForgottenSky
{
    public class Shelter2 : Telveza.Gameplay.Script
    {
        public override void Begin()
        {
            base.Begin();

            SetJournalText("Journal1", new string[]
            {
                "Brother, will you\nforgive me?",
                "Life must have\nbeen hard after\nI left...",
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
            base.LoadLevel("Shelter/Shelter4");
        }
    }
}
