/*
 * Drives a ridable platform with two triggers: Summon queues a move to the Start entity, then
 * GoGoGo queues a move to End. Each handler disables its own trigger, and Summon enables GoGoGo,
 * so each one fires once and in that order.
 */
using System;
using Telveza.Gameplay;
using Microsoft.Xna.Framework;
using Telveza.Application;
using Telveza.Visual;
using Telveza.Utilities;

namespace ForgottenSky
{
    public class PlatformTestScript : Script
    {
        private Layer gameplay;
        private JobQueue mvQ;

        private Trigger summon;
        private Trigger gogogo;

        public override void Begin()
        {
            base.Begin();

            gameplay = Level.GetLayer("Gameplay");
            // Only the queue is kept; the handlers append jobs to it rather than looking the
            // entity up again.
            mvQ = ((JobQueueEntity)gameplay.GetEntity("RideOn")).JobQueue;

            summon = (Trigger)gameplay.GetEntity("Summon");
            gogogo = (Trigger)gameplay.GetEntity("GoGoGo");

            summon.OnTrip += new EventHandler(summon_OnTrip);
            gogogo.OnTrip += new EventHandler(gogogo_OnTrip);
        }

        void summon_OnTrip(object sender, EventArgs e)
        {
            summon.TrigEnabled = false;
            gogogo.TrigEnabled = true;

            mvQ.AddLast(new MoveJob(gameplay.GetEntity("Start").Position));
        }

        void gogogo_OnTrip(object sender, EventArgs e)
        {
            gogogo.TrigEnabled = false;
            mvQ.AddLast(new MoveJob(gameplay.GetEntity("End").Position));
        }

        protected override void LoadNextLevel()
        {
            LoadLevel("prot_shelter");
        }
    }
}
