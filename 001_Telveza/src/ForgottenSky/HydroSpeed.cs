/*
 * Level script that wires named triggers in the Gameplay layer to job queues on pistons, lifts and
 * movers. Begin looks up every entity once, stores it in fields, subscribes the trip handlers, and
 * fills the patrol and elevator queues with pairs of MoveJobs. Most handlers disable their own
 * trigger first so they act once, and some enable another trigger, so the order the player trips
 * them matters: PrepFear changes what GetFear does, and SummonLift must run before TakeLift can
 * finish the level. The two static PoseJobs are single shared instances added to several queues.
 */
using System;
using Telveza;
using Telveza.Gameplay;
using Telveza.Visual;
using Telveza.Utilities;

namespace ForgottenSky
{
    public class HydroSpeed : Script
    {
        Layer gameplay;
        Trigger gimmeBoost;
        JobQueue boostQ;
        Trigger getFear;
        Trigger prepFear;
        JobQueue fearQ;
        Trigger thinkFast;
        Entity dropoff;
        JobQueue powSmack1Q;
        JobQueue powSmack2Q;
        Trigger summonLift;
        Trigger takeLift;
        JobQueue exitQ;
        /// <summary>
        /// Pose 0 and pose 1; the same object goes into every queue that receives it, so a PoseJob
        /// must not hold per-entity progress.
        /// </summary>
        static PoseJob EXTEND_JOB = new PoseJob(0);
        static PoseJob CONTRACT_JOB = new PoseJob(1);

        public override void Begin()
        {
            base.Begin();

            this.gameplay = Level.GetLayer("Gameplay");

            #region journal text
            // Each call pairs a key with one or more lines of text.
            this.SetJournalText("LamePortalRef", "The creator of this level\nhopes that piston didn't\nkill you too many times",
                "before you pulled off\nthat awesome jump!",
                "Also, he has not yet\nplayed Portal\n:(");
            this.SetJournalText("GotCut", "This level was originally\nintended to be the final\nHydro level,",
                "but it got cut\n'cause it sucks.");
            #endregion

            this.gimmeBoost = (Trigger)this.gameplay.GetEntity("GimmeBoost");
            this.boostQ = ((JobQueueEntity)this.gameplay.GetEntity("BoostPiston")).JobQueue;
            // Handlers run on trip; Begin must run before any trigger can fire, since the handlers
            // read the fields set here.
            this.gimmeBoost.OnTrip += new EventHandler(gimmeBoost_OnTrip);

            this.getFear = (Trigger)this.gameplay.GetEntity("GetFear");
            this.prepFear = (Trigger)this.gameplay.GetEntity("PrepFear");
            this.fearQ = ((JobQueueEntity)this.gameplay.GetEntity("Fearsome")).JobQueue;
            this.getFear.OnTrip += new EventHandler(getFear_OnTrip);
            this.prepFear.OnTrip += new EventHandler(prepFear_OnTrip);

            this.thinkFast = (Trigger)this.gameplay.GetEntity("ThinkFast");
            this.dropoff = this.gameplay.GetEntity("Dropoff");
            this.powSmack1Q = ((JobQueueEntity)this.gameplay.GetEntity("PowSmack1")).JobQueue;
            this.powSmack2Q = ((JobQueueEntity)this.gameplay.GetEntity("PowSmack2")).JobQueue;
            this.thinkFast.OnTrip += new EventHandler(this.thinkFast_OnTrip);

            this.summonLift = (Trigger)this.gameplay.GetEntity("SummonLift");
            this.takeLift = (Trigger)this.gameplay.GetEntity("TakeLift");
            this.exitQ = ((JobQueueEntity)this.gameplay.GetEntity("ExitLift")).JobQueue;
            this.summonLift.OnTrip += new EventHandler(this.summonLift_OnTrip);
            this.takeLift.OnTrip += new EventHandler(this.takeLift_OnTrip);

            #region patrols
            // Every block below appends two MoveJobs, first point then second, to one entity's
            // queue.
            JobQueue q;

            q = ((JobQueueEntity)this.gameplay.GetEntity("DW1")).JobQueue;
            q.AddLast(new MoveJob(this.gameplay.GetEntity("DW11").Position));
            q.AddLast(new MoveJob(this.gameplay.GetEntity("DW12").Position));

            q = ((JobQueueEntity)this.gameplay.GetEntity("DW2")).JobQueue;
            q.AddLast(new MoveJob(this.gameplay.GetEntity("DW21").Position));
            q.AddLast(new MoveJob(this.gameplay.GetEntity("DW22").Position));

            q = ((JobQueueEntity)this.gameplay.GetEntity("DW3")).JobQueue;
            q.AddLast(new MoveJob(this.gameplay.GetEntity("DW31").Position));
            q.AddLast(new MoveJob(this.gameplay.GetEntity("DW32").Position));

            q = ((JobQueueEntity)this.gameplay.GetEntity("DW4")).JobQueue;
            q.AddLast(new MoveJob(this.gameplay.GetEntity("DW41").Position));
            q.AddLast(new MoveJob(this.gameplay.GetEntity("DW42").Position));

            q = ((JobQueueEntity)this.gameplay.GetEntity("DW5")).JobQueue;
            q.AddLast(new MoveJob(this.gameplay.GetEntity("DW51").Position));
            q.AddLast(new MoveJob(this.gameplay.GetEntity("DW52").Position));

            q = ((JobQueueEntity)this.gameplay.GetEntity("DW6")).JobQueue;
            q.AddLast(new MoveJob(this.gameplay.GetEntity("DW61").Position));
            q.AddLast(new MoveJob(this.gameplay.GetEntity("DW62").Position));

            q = ((JobQueueEntity)this.gameplay.GetEntity("Patrol1")).JobQueue;
            q.AddLast(new MoveJob(this.gameplay.GetEntity("Pt1_1").Position));
            q.AddLast(new MoveJob(this.gameplay.GetEntity("Pt1_2").Position));

            q = ((JobQueueEntity)this.gameplay.GetEntity("Patrol2")).JobQueue;
            q.AddLast(new MoveJob(this.gameplay.GetEntity("Pt2_1").Position));
            q.AddLast(new MoveJob(this.gameplay.GetEntity("Pt2_2").Position));

            q = ((JobQueueEntity)this.gameplay.GetEntity("Patrol3")).JobQueue;
            q.AddLast(new MoveJob(this.gameplay.GetEntity("Pt3_1").Position));
            q.AddLast(new MoveJob(this.gameplay.GetEntity("Pt3_2").Position));
            #endregion

            #region elevators
            q = ((JobQueueEntity)this.gameplay.GetEntity("MegaLift")).JobQueue;
            q.AddLast(new MoveJob(this.gameplay.GetEntity("MegaLift1").Position));
            q.AddLast(new MoveJob(this.gameplay.GetEntity("MegaLift2").Position));
            #endregion
        }
        
        private void thinkFast_OnTrip(object sender, EventArgs e)
        {
            // Disabled first so later trips do nothing; the dropoff entity is removed and both
            // PowSmack queues get pose 0 ahead of any queued jobs.
            this.thinkFast.TrigEnabled = false;
            this.dropoff.Kill();
            this.powSmack1Q.AddFirst(EXTEND_JOB);
            this.powSmack2Q.AddFirst(EXTEND_JOB);
        }
        
        private void gimmeBoost_OnTrip(object sender, EventArgs e)
        {
            this.gimmeBoost.TrigEnabled = false;
            this.boostQ.AddFirst(EXTEND_JOB);
            // Also puts pose 0 at the front of the exit lift queue.
            this.exitQ.AddFirst(EXTEND_JOB);
        }

        private void getFear_OnTrip(object sender, EventArgs e)
        {
            this.getFear.TrigEnabled = false;
            // PrepFear still enabled means it has not been tripped yet, so the mover only gets a
            // jump-ahead move to FearDest; once PrepFear has fired, the queue is wiped and the
            // three launch points are appended in order.
            if (this.prepFear.TrigEnabled)
            {
                this.fearQ.AddFirst(new MoveJob(this.gameplay.GetEntity("FearDest").Position));
            }
            else
            {
                this.fearQ.Clear();

                this.fearQ.AddLast(new MoveJob(this.gameplay.GetEntity("FearLaunch1").Position));
                this.fearQ.AddLast(new MoveJob(this.gameplay.GetEntity("FearLaunch2").Position));
                this.fearQ.AddLast(new MoveJob(this.gameplay.GetEntity("FearLaunch3").Position));
            }
        }

        private void prepFear_OnTrip(object sender, EventArgs e)
        {
            this.prepFear.TrigEnabled = false;
            // Re-enables GetFear, so if GetFear fired earlier through the FearDest branch it can
            // fire again and now take the launch branch.
            this.getFear.TrigEnabled = true;
        }

        private void summonLift_OnTrip(object sender, EventArgs e)
        {
            this.summonLift.TrigEnabled = false;
            // TakeLift only becomes live here, and pose 1 is appended behind whatever the exit
            // lift already has queued.
            this.takeLift.TrigEnabled = true;
            this.exitQ.AddLast(CONTRACT_JOB);
        }

        private void takeLift_OnTrip(object sender, EventArgs e)
        {
            // While the exit lift still has any job queued, including the pose 1 from SummonLift,
            // the trip is ignored and the trigger stays enabled to retry on a later trip.
            if (this.exitQ.Count > 0)
                return;
            this.takeLift.TrigEnabled = false;
            ((Trigger) this.gameplay.GetEntity("EndOfLevel")).TrigEnabled = true;
            this.exitQ.AddFirst(EXTEND_JOB);
        }

        public override void Update()
        {
            base.Update();
        }

        /// <summary>
        /// Draws nothing extra.
        /// </summary>
        protected override void DrawCustomText(Renderer renderer, int w, int h)
        {
        }

        protected override void LoadNextLevel()
        {
            LoadLevel("Shelter/Shelter1");
        }

    }
}
