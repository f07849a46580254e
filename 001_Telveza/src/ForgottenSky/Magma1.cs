/*
 * Level script that starts with player control switched off and gives it back when the
 * EnableControls trigger in the Gameplay layer trips. It also sets three Journal1 strings and
 * loads Magma/Magma2 as the next level.
 */
#region File Description
#endregion

#region Using Statements
using System;
using System.Linq;
using Telveza.Gameplay;
using Telveza.Utilities;
using Telveza.Visual;
using Telveza.Application;
using Microsoft.Xna.Framework;
#endregion


namespace ForgottenSky
{
    public class Magma1 : Script
    {
        Layer gameplay;
        Trigger ctlTrig;
        JobQueue liftQ;

        public override void Begin()
        {
            base.Begin();
            SetJournalText("Journal1", 
                "So tales of a\nsuspended city were\ntrue.",
                "Why do we continue\nour migrations?",
                "What are we\nrunning from?");

            gameplay = Level.GetLayer("Gameplay");

            ctlTrig = (Trigger)gameplay.GetEntity("EnableControls");
            liftQ = ((JobQueueEntity)gameplay.GetEntity("OldLift")).JobQueue;

            ctlTrig.OnTrip += new EventHandler(ctlTrig_OnTrip);

            // Control is switched off after the handler is attached, and only ctlTrig_OnTrip turns
            // it back on, so the player cannot move until that trigger trips.
            ApplicationMgr.Instance.PlayerControl.Enabled = false;
        }

        private void ctlTrig_OnTrip(object sender, EventArgs e)
        {
            // Clears TrigEnabled on the trip before giving control back, in the same way
            // Checkpoint does.
            ctlTrig.TrigEnabled = false;
            ApplicationMgr.Instance.PlayerControl.Enabled = true;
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
            LoadLevel("Magma/Magma2");
        }
    }
}
