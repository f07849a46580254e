/*
 * Test script: the first time the player trips the "Doit" trigger on the Gameplay layer, the
 * trigger is disabled and PoseJob(0) is pushed to the front of the "RacePiston" job queue. Its
 * next level is Factory/Factory1.
 */
using Telveza.Gameplay;
using Telveza.Visual;
using Telveza.Utilities;
using Telveza.Interface;

namespace ForgottenSky
{
    public class TempS : Script
    {
        private Trigger doit;
        public override void Begin()
        {
            base.Begin();
            doit = (Trigger)Level.GetLayer("Gameplay").GetEntity("Doit");
            doit.OnTrip += new System.EventHandler(doit_OnTrip);
        }

        void doit_OnTrip(object sender, System.EventArgs e)
        {
            // Disabled before queuing so that continued contact does not queue more jobs.
            doit.TrigEnabled = false;
            ((JobQueueEntity)Level.GetLayer("Gameplay").GetEntity("RacePiston")).JobQueue.AddFirst(new PoseJob(0));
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
            LoadLevel("Factory/Factory1");
        }
    }
}
