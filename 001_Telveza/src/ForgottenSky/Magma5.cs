/*
 * Level script for one lift stop. Begin looks up the gameplay layer's "TakeLift" trigger and the
 * job queue of the "ExitLift" entity, sets the pages of the "Journal1" entry, and hooks the
 * trigger. When the trigger trips, the script puts a pose job at the front of the lift's queue and
 * starts the elevator ride. When the level finishes, the script loads Hydro/Hydro1.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Telveza.Gameplay;
using Telveza.Visual;
using Telveza.Application;
using Telveza.Audio;
using Telveza.Utilities;

namespace ForgottenSky
{
    public class Magma5: Script
    {
        private Telveza.Gameplay.Layer gameplay;
        private Trigger takeLift;
        private JobQueue liftQ;

        public override void Begin()
        {
            base.Begin();
            gameplay = Level.GetLayer("Gameplay");
            takeLift = (Trigger)gameplay.GetEntity("TakeLift");
            // The cast fails at Begin if "ExitLift" is not a JobQueueEntity, so a misnamed or
            // retyped entity shows up here and not later when the lift is used.
            liftQ = ((JobQueueEntity)gameplay.GetEntity("ExitLift")).JobQueue;

            SetJournalText("Journal1", "Ahead of me,\nbehind me...",
                                       "This rock is all\nI've seen for days.",
                                       "Am I even going\nthe right way?");

            takeLift.OnTrip += takeLift_OnTrip;
        }

        void takeLift_OnTrip(object sender, EventArgs e)
        {
            // The trigger is switched off before anything is queued, so the handler's work is done
            // once and not again for every later trip.
            takeLift.TrigEnabled = false;
            // AddFirst puts the pose ahead of any jobs already waiting on the lift.
            liftQ.AddFirst(new PoseJob(0));
            BeginElevatorRide();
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
            LoadLevel("Hydro/Hydro1");
        }
    }
}
