/*
 * Sets up the level's journal text and lets a trigger send a pose job to the MegaJump entity's job
 * queue, then names Magma/Magma5 as the next level.
 */
using System;
using Telveza.Gameplay;
using Telveza.Application;
using Telveza.Utilities;

namespace ForgottenSky
{
  public class Magma4 : Script
  {
    private const int TIP_COOLDOWN = 60;

    /// <summary>
    /// This one static job instance is queued every time the trigger fires and is shared by all
    /// instances of this script.
    /// </summary>
    private static PoseJob CONTRACT_JOB = new PoseJob(1);

    private Layer gameplay;
    private Trigger pistRecall;
    private JobQueue megaJumpQ;

    public override void Begin()
    {
      base.Begin();

      gameplay = Level.GetLayer("Gameplay");
      pistRecall = gameplay.GetEntity("PistRecall") as Trigger;
      megaJumpQ = (gameplay.GetEntity("MegaJump") as JobQueueEntity).JobQueue;

      pistRecall.OnTrip += new EventHandler(pistRecall_OnTrip);

      SetJournalText("Journal1", new string[] { "Does the surface\neven exist?", "...what if I'm\nwrong?" });
    }

    void pistRecall_OnTrip(object sender, EventArgs e)
    {
      // The job is only queued when the queue is empty, so repeated trips while a job is pending
      // add nothing.
      if (megaJumpQ.Count == 0)
      {
        megaJumpQ.AddFirst(CONTRACT_JOB);
      }
    }

    protected override void LoadNextLevel()
    {
      LoadLevel("Magma/Magma5");
    }
  }
}
