/*
 * Runs the boss level. At start it queues three waypoints for the boss eye, retracts the exit
 * piston and hooks handlers to four triggers, all found by entity name. The triggers take player
 * control away and give it back around the final flight elevator, seal the way back and wake the
 * boss, and start the end fade. Update opens the exit piston once the boss is dead and counts the
 * fade down. DrawCustomText darkens the screen over the same count, and then the credits menu is
 * shown.
 */
using System;
using Telveza.Gameplay;
using Telveza.Application;
using Telveza.Utilities;
using Telveza.Visual;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ForgottenSky
{
  [AutoContentLoader]
  public class BossFight : Script
  {
    private Layer gameplay;
    private BossEye bossEye;
    private Elevator finalFlight;
    private Piston noReturnPiston;
    private Piston exitPiston;
    private Trigger endOfGame;

    /// <summary>
    /// Frames left in the end fade. -1 means no fade has begun. The count starts at 180 when the
    /// end trigger trips, and 0 means the fade is done.
    /// </summary>
    private int fadeTicks = -1;

    /// <summary>
    /// Shared by all instances and set only by LoadContent, which must run before a fade is drawn.
    /// </summary>
    private static Texture2D plain;

    public override void Begin()
    {
      base.Begin();

      SetJournalText("Journal1", new string[] { "Pressing I-L-M\ntogether at the\nmain menu.", "will provide\nnew options to you." });

      gameplay = Level.GetLayer("Gameplay");
      // Each lookup casts with as, so a missing or differently typed entity leaves a null that
      // throws on its first use below.
      bossEye = gameplay.GetEntity("BossEye") as BossEye;

      // Give the boss a bunch of places to go right after starting.
      bossEye.JobQueue.AddLast(new MoveJob(gameplay.GetEntity("eyeway1").Position));
      bossEye.JobQueue.AddLast(new MoveJob(gameplay.GetEntity("eyeway2").Position));
      bossEye.JobQueue.AddLast(new MoveJob(gameplay.GetEntity("eyeway3").Position));

      finalFlight = gameplay.GetEntity("FinalFlight") as Elevator;
      Trigger startTrig = gameplay.GetEntity("FinalFlightTrigger") as Trigger;
      Trigger endTrig = gameplay.GetEntity("FinalFlightRestoreMotionTrigger") as Trigger;
      startTrig.OnTrip += new EventHandler(startTrig_OnTrip);
      endTrig.OnTrip += new EventHandler(endTrig_OnTrip);

      noReturnPiston = gameplay.GetEntity("NoReturnPiston") as Piston;
      exitPiston = gameplay.GetEntity("ExitPiston") as Piston;
      exitPiston.JobQueue.AddFirst(new PoseJob(0)); // start retracted

      Trigger noReturn = gameplay.GetEntity("PointOfNoReturn") as Trigger;
      noReturn.OnTrip += new EventHandler(noReturn_OnTrip);

      endOfGame = gameplay.GetEntity("EndOfGame") as Trigger;
      endOfGame.OnTrip += new EventHandler(endOfGame_OnTrip);
    }

    void endOfGame_OnTrip(object sender, EventArgs e)
    {
      fadeTicks = 180; // Start fading down
      // Control is taken away so the player stays put while the screen darkens.
      ApplicationMgr.Instance.PlayerControl.Enabled = false;
      endOfGame.Kill(); // will only work once
    }

    void noReturn_OnTrip(object sender, EventArgs e)
    {
      // No return today, my friend.
      noReturnPiston.JobQueue.AddFirst(new PoseJob(0));
      // The boss only starts acting on its own once the player passes this trigger, and DoStuffNow
      // is called straight after enabling it.
      bossEye.AIEnabled = true;
      bossEye.DoStuffNow();
    }

    void endTrig_OnTrip(object sender, EventArgs e)
    {
      // Player's controls are restored
      ApplicationMgr.Instance.PlayerControl.Enabled = true;
    }

    void startTrig_OnTrip(object sender, EventArgs e)
    {
      // Control stays off for the ride until the restore trigger turns it back on.
      ApplicationMgr.Instance.PlayerControl.Enabled = false;
      finalFlight.JobQueue.AddFirst(new PoseJob(0));
    }

    public override void Update()
    {
      base.Update();

      // Checking for an empty queue keeps a new pose job from being queued every frame while one
      // is still pending.
      if (!bossEye.IsAlive && exitPiston.JobQueue.Count == 0)
      {
        exitPiston.JobQueue.AddFirst(new PoseJob(1));
      }

      // The count stops at 0 and stays there, so the check below also holds on every later frame.
      if (fadeTicks > 0) { --fadeTicks; }
      if (fadeTicks == 0)
      {
        LoadNextLevel();
      }
    }

    protected override void DrawCustomText(Renderer renderer, int w, int h)
    {
      base.DrawCustomText(renderer, w, h);

      // Alpha is 255 × (1 − fadeTicks/180): 0 at 180 ticks, (byte)127.5 = 127 at 90, and 255 at 0.
      // The quad is drawn from the moment a fade starts, including at 0, so the screen ends fully
      // black.
      if (fadeTicks >= 0)
      {
        renderer.DrawSprite(plain, new Rectangle(0, 0, ApplicationMgr.Instance.Resolution.ScreenWidth, ApplicationMgr.Instance.Resolution.ScreenHeight),
          new Color(0,0,0,(byte)(255f * (1f-((float)fadeTicks / 180f)))), ApplicationMgr.Instance.Resolution, false);
      }
    }

    protected override void LoadNextLevel()
    {
      // The last level hands over to the credits menu instead of loading another level.
      ApplicationMgr.Instance.CurrentPerspective = new Telveza.Interface.CreditsMenu();
    }

    public static void LoadContent()
    {
      plain = ApplicationMgr.Instance.LoadContent<Texture2D>("Images/dev_white");
    }

  }
}
