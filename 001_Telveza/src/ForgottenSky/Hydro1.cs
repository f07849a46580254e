/*
 * Level script that sets the text of the "Journal1" journal entry to two strings when the level
 * starts, and loads "Hydro/Hydro2" when the next level is requested; update and custom text
 * drawing just run the base script.
 */
using FarseerGames.FarseerPhysics.Collisions;
using Microsoft.Xna.Framework;
using Telveza.Gameplay;
using Telveza.Visual;
using Telveza.Utilities;
using FarseerGames.FarseerPhysics.Dynamics;

namespace ForgottenSky
{
    public class Hydro1 : Script
    {
        #region Script members
        public override void Begin()
        {
            base.Begin();
            SetJournalText("Journal1", "And so fire gives\nway to water.", "The legends were\ntrue...");
        }
        public override void Update()
        {
            base.Update();
        }

        protected override void DrawCustomText(Telveza.Visual.Renderer renderer, int w, int h)
        {
            base.DrawCustomText(renderer, w, h);
        }

        protected override void LoadNextLevel()
        {
            // The path is relative and has no extension, so the loader resolves it.
            this.LoadLevel("Hydro/Hydro2");
        }
        #endregion
    }
}
