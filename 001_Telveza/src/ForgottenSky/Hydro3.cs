/*
 * Level script that fills journal text for two entities when it starts. It queues waypoint moves
 * for five job-queue entities and hooks two triggers that queue moves for two more. Each move is a
 * MoveJob built from a waypoint entity's position and appended to that entity's queue in the order
 * written. When the level ends it loads Hydro/Hydro4.
 */
using System;
using Telveza.Gameplay;
using Telveza.Utilities;
using Telveza.Visual;

namespace ForgottenSky
{
    public class Hydro3 : Script
    {
        private Layer gameplay;

        public override void Begin()
        {
            base.Begin();
            // Every lookup below goes through this layer, so a name that doesn't yield a
            // JobQueueEntity makes Begin throw.
            gameplay = Level.GetLayer("Gameplay");
            SetJournalText("Journal1", new string[] {
                "An old defense\nsystem to keep others\nout...",
                "Or to keep us\nin...?" });
            SetJournalText("PortalRef", new string[] {
                "...", "THE CAKE IS A LIE", "..."
            });
            var bElevator = ((JobQueueEntity)gameplay.GetEntity("b1"));
            // Each waypoint's position is read once, as the job is built, so moving the waypoint
            // entity later doesn't change the queued target.
            bElevator.JobQueue.AddLast(new MoveJob(gameplay.GetEntity("b1way1").Position));
            bElevator.JobQueue.AddLast(new MoveJob(gameplay.GetEntity("b1way2").Position));

            bElevator = ((JobQueueEntity)gameplay.GetEntity("b2"));
            bElevator.JobQueue.AddLast(new MoveJob(gameplay.GetEntity("b2way1").Position));
            bElevator.JobQueue.AddLast(new MoveJob(gameplay.GetEntity("b2way2").Position));

            bElevator = ((JobQueueEntity)gameplay.GetEntity("b3"));
            bElevator.JobQueue.AddLast(new MoveJob(gameplay.GetEntity("b3way1").Position));
            bElevator.JobQueue.AddLast(new MoveJob(gameplay.GetEntity("b3way2").Position));

            bElevator = ((JobQueueEntity)gameplay.GetEntity("b4"));
            bElevator.JobQueue.AddLast(new MoveJob(gameplay.GetEntity("b4way1").Position));
            bElevator.JobQueue.AddLast(new MoveJob(gameplay.GetEntity("b4way2").Position));
            // b4 follows ten waypoints, b4way1 through b4way10, where the other elevators get two.
            bElevator.JobQueue.AddLast(new MoveJob(gameplay.GetEntity("b4way3").Position));
            bElevator.JobQueue.AddLast(new MoveJob(gameplay.GetEntity("b4way4").Position));
            bElevator.JobQueue.AddLast(new MoveJob(gameplay.GetEntity("b4way5").Position));
            bElevator.JobQueue.AddLast(new MoveJob(gameplay.GetEntity("b4way6").Position));
            bElevator.JobQueue.AddLast(new MoveJob(gameplay.GetEntity("b4way7").Position));
            bElevator.JobQueue.AddLast(new MoveJob(gameplay.GetEntity("b4way8").Position));
            bElevator.JobQueue.AddLast(new MoveJob(gameplay.GetEntity("b4way9").Position));
            bElevator.JobQueue.AddLast(new MoveJob(gameplay.GetEntity("b4way10").Position));

            bElevator = ((JobQueueEntity)gameplay.GetEntity("b5"));
            bElevator.JobQueue.AddLast(new MoveJob(gameplay.GetEntity("b5way1").Position));
            bElevator.JobQueue.AddLast(new MoveJob(gameplay.GetEntity("b5way2").Position));

            (gameplay.GetEntity("ElevateTrigger") as Trigger).OnTrip += new EventHandler(Elevate);
            (gameplay.GetEntity("SideSideTrigger") as Trigger).OnTrip += new EventHandler(SideSide);
        }

        /// <summary>
        /// Runs when ElevateTrigger trips; each call appends two more jobs to b6's queue, and
        /// nothing here unsubscribes or clears it, so repeated trips stack moves.
        /// </summary>
        public void Elevate(Object sender, EventArgs e)
        {
            var bElevator = ((JobQueueEntity)gameplay.GetEntity("b6"));
            bElevator.JobQueue.AddLast(new MoveJob(gameplay.GetEntity("b6way1").Position));
            bElevator.JobQueue.AddLast(new MoveJob(gameplay.GetEntity("b6way2").Position));
        }

        /// <summary>
        /// Same as Elevate, for b7 when SideSideTrigger trips.
        /// </summary>
        public void SideSide(Object sender, EventArgs e)
        {
            var bElevator = ((JobQueueEntity)gameplay.GetEntity("b7"));
            bElevator.JobQueue.AddLast(new MoveJob(gameplay.GetEntity("b7way1").Position));
            bElevator.JobQueue.AddLast(new MoveJob(gameplay.GetEntity("b7way2").Position));
        }

        /// <summary>
        /// Adds nothing to the base update; DrawCustomText below likewise only calls the base.
        /// </summary>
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
            LoadLevel("Hydro/Hydro4");
        }
    }
}
