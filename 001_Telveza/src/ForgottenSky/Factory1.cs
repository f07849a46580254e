/*
 * Level script: on start it fills the Journal1 note, disables player control and looks up the
 * EnableControls trigger on the Gameplay layer. When that trigger trips, the handler switches the
 * trigger off and re-enables control. Finishing loads Factory/Factory2.
 */
using System;
using Telveza.Gameplay;
using Microsoft.Xna.Framework;

namespace ForgottenSky
{
	public class Factory1 : Script
	{
		Trigger ctlTrig;

		public override void Begin()
		{
			base.Begin();
			SetJournalText("Journal1", new string[]
            {
                "I'll leave these notes\nso there will be some\nrecord if I fail."
            });
			Telveza.Application.ApplicationMgr.Instance.PlayerControl.Enabled = false;
			ctlTrig = (Trigger)Level.GetLayer("Gameplay").GetEntity("EnableControls");
			ctlTrig.OnTrip += new EventHandler(ctlTrig_OnTrip);
		}

		void ctlTrig_OnTrip(object sender, EventArgs e)
		{
			ctlTrig.TrigEnabled = false;
			Telveza.Application.ApplicationMgr.Instance.PlayerControl.Enabled = true;
		}

		protected override void LoadNextLevel()
		{
			LoadLevel(string.Format("Factory/Factory2"));
		}
	}
}
