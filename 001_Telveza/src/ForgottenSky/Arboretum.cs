/*
 * Level script for this area. On start it passes page arrays for four journal entities to
 * SetJournalText, finds the "TakeLift" trigger and the "ExitLift" job queue on the Gameplay layer,
 * and subscribes to the trigger. When the player trips it, the trigger is disabled, PoseJob(0)
 * goes to the front of the lift's queue and BeginElevatorRide is called. The next level is
 * Factory/Factory1.
 */
using Telveza.Gameplay;
using Telveza.Visual;
using Telveza.Utilities;
using Telveza.Interface;

namespace ForgottenSky
{
    public class Arboretum : Script
    {
        Layer gameplay;
        Trigger takeLift;
        JobQueue liftQ;

        public override void Begin()
        {
            base.Begin();
            SetJournalText("Journal1", new string[] {
                
                "Dear Caelum,\nI have embarked on\na journey","from which I may\nnot return.","There is something\nwrong with..." });
            SetJournalText("Journal2", new string[] { 
                "I must reach the\nSurface.","I know it exists and\nthe answer is there." });
            SetJournalText("Journal3", new string[] {
                
                "The skills from our\ntime in the garden","should allow me to\nsurvive.","Have faith, brother." });
            SetJournalText("Journal4",new string[]{
                "These elevatrors were\nsealed years ago,","but I suspect they\nstill function."}); 
            
            
            gameplay = Level.GetLayer("Gameplay");
            takeLift = (Trigger)gameplay.GetEntity("TakeLift");
            liftQ = ((JobQueueEntity)gameplay.GetEntity("ExitLift")).JobQueue;
            takeLift.OnTrip += new System.EventHandler(takeLift_OnTrip);

            
        }

        void takeLift_OnTrip(object sender, System.EventArgs e)
        {
            // Trigger raises OnTrip on every player contact while it is enabled, so it is switched
            // off first. That way the ride starts only once.
            takeLift.TrigEnabled = false;
            // AddFirst puts the pose ahead of any jobs already waiting in the lift's queue.
            liftQ.AddFirst(new PoseJob(0));
            BeginElevatorRide();
        }

        public override void Update()
        {
            base.Update();
        }

        protected override void DrawCustomText(Renderer renderer, int w, int h)
        {
        }

        protected override void LoadNextLevel()
        {
            LoadLevel("Factory/Factory1");
        }
    }
}
