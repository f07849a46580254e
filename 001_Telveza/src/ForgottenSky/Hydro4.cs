/*
 * Sets up this stage's script: Begin shows a three-page journal entry, queues three move jobs so
 * the roto2 entity travels through its waypoints in order, and subscribes to the roto1trig trigger
 * so roto1 gets its moves only once that trigger trips. Finishing the stage loads
 * Shelter/Shelter2.
 */
using System;

using Microsoft.Xna.Framework;
using Telveza.Gameplay;
using Telveza.Visual;
using Telveza.Utilities;

using Telveza.Application;

namespace ForgottenSky
{
	public class Hydro4 : Script
	{
		private Layer gameplay;

		public override void Begin ()
		{
			base.Begin ();
			
			gameplay = Level.GetLayer ("Gameplay");
			
			SetJournalText("Journal1", "Even though my\npack is near empty,", "it seems heavier\nnow than when I\nbegan.", "My strength is\nstarting to leave\nme...");
			
			//Setup roto2 waypoints
			JobQueueEntity r2 = (JobQueueEntity)gameplay.GetEntity("roto2");
			// The queue runs its head job each tick and drops it once finished, so roto2 reaches
			// roto2way1, then way2, then way3.
			r2.JobQueue.AddLast(new MoveJob(gameplay.GetEntity("roto2way1").Position));
			r2.JobQueue.AddLast(new MoveJob(gameplay.GetEntity("roto2way2").Position));
			r2.JobQueue.AddLast(new MoveJob(gameplay.GetEntity("roto2way3").Position));

			//Setup roto1 trigger
			(gameplay.GetEntity("roto1trig")as Trigger).OnTrip += Roto1Trig;
		}
		
		/// <summary>
		/// Runs on every OnTrip raise, and each run appends two more moves to roto1's queue.
		/// </summary>
		private void Roto1Trig (object sender, EventArgs e)
		{
			JobQueueEntity r1 = (JobQueueEntity)gameplay.GetEntity("roto1");
			r1.JobQueue.AddLast(new MoveJob(gameplay.GetEntity("roto1way1").Position));
			r1.JobQueue.AddLast(new MoveJob(gameplay.GetEntity("roto1way2").Position));
		}

		public override void Update ()
		{
			base.Update ();
		}

		#region Custom hud stuffs
		protected override void DrawCustomText (Renderer renderer, int w, int h)
		{
			base.DrawCustomText (renderer, w, h);
		}
		#endregion

		protected override void LoadNextLevel()
		{
			LoadLevel("Shelter/Shelter2");
		}
	}
}
