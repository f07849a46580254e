/*
 * Level script that, when it begins, sets one journal entry, looks up the "TakeLift" trigger and
 * the job queue of the "ExitLift" entity on the Gameplay layer, and subscribes to the trigger.
 * When the trigger trips, a pose job goes to the front of the lift's queue and the elevator ride
 * starts. LoadNextLevel then moves on to "Magma/Magma1".
 */
using System;
using Telveza.Application;
using Telveza.Gameplay;
using Telveza.Visual;
using Telveza.Audio;
using Microsoft.Xna.Framework;
using Telveza.Utilities;

namespace ForgottenSky
{
    public class Factory5 : Script
    {
        Layer gameplay;
        Trigger takeLift;

        JobQueue liftQ;

        override public void Begin()
        {
            base.Begin();

            SetJournalText("Journal1", "The myths of a room\nwith no ceiling\npropel me upwards.");
            gameplay = Level.GetLayer("Gameplay");
            takeLift = (Trigger)gameplay.GetEntity("TakeLift");
            liftQ = ((JobQueueEntity)gameplay.GetEntity("ExitLift")).JobQueue;

            takeLift.OnTrip += new EventHandler(takeLift_OnTrip);
        }

        void takeLift_OnTrip(object sender, EventArgs e)
        {
            // Disabling the trigger first stops a second trip from queueing another pose job and
            // starting the ride again.
            takeLift.TrigEnabled = false;
            liftQ.AddFirst(new PoseJob(0));
            this.BeginElevatorRide();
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
            LoadLevel("Magma/Magma1");
        }
    }
}
