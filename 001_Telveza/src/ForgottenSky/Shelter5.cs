/*
 * Level script that only sets the pages of the "Journal1" entry when the level begins and, when
 * the level finishes, sends the player on to Station/BossFight. Update and DrawCustomText do
 * nothing beyond the base Script.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Telveza.Gameplay;
using Telveza.Visual;
using Telveza.Application;
using Telveza.Audio;
using Telveza.Utilities;

namespace ForgottenSky
{
    public class Shelter5: Script
    {
        public override void Begin()
        {
            base.Begin();

            SetJournalText("Journal1", "Caelum...", "...", "Please, forgive\nme...",
                                       "I can't go\non.", "This place shall\nbe my tomb.",
                                       "...if only I\ncould have seen\nthe sky...",
                                       "It must be...\n", "beautiful...");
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
            LoadLevel("Station/BossFight");
        }
    }
}
