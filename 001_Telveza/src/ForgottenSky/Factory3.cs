/*
 * Level script that sets the Journal1 text in Begin, passes Update and custom text drawing
 * straight to the base Script, and loads Factory/Factory4 when asked for the next level.
 */
#region File Description
#endregion

#region Using Statements
using Telveza.Gameplay;
using Telveza.Utilities;
using Telveza.Visual;
using Telveza.Application;
#endregion

namespace ForgottenSky
{
    public class Factory3 : Script
    {
        public override void Begin()
        {
            base.Begin();
            SetJournalText("Journal1", "I think the Surface\nis our only chance.");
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
            LoadLevel("Factory/Factory4");
        }
    }
}
