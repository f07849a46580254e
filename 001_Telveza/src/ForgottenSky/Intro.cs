/*
 * Runs the opening sequence. Begin points the camera at the cambegin entity, queues a wait
 * followed by a camera move to camend, and switches to a journal dialog built around the current
 * perspective. Update then drives the queued processes one at a time and loads the Arboretum level
 * once the queue is empty. While the camera move is the active process, DrawCustomText fades the
 * title in, holds it and fades it out according to the move's completed fraction. Near the end of
 * the move it also darkens the screen to black. LoadContent must run before drawing, because the
 * fade uses the static white texture.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Telveza.Interface;
using Telveza.Gameplay;
using Telveza.Visual;
using Telveza.Utilities;
using Telveza.Application;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ForgottenSky
{
	/// <summary>
	/// Basically one big ugly scripted sequence.  Manages intro text
	/// and the camera motion effect.
	/// </summary>
	[AutoContentLoader]
	public class Intro : Script
	{
		//**Constants (for animation timing)**//
		private const float START_TITLE = 0.2f;
		/// <summary>
		/// These thresholds are fractions of the camera move's AmountComplete: the title fades in
		/// over 0.2–0.5, holds until 0.7, fades out until 0.8, and the screen darkens from 0.9.
		/// </summary>
		private const float FADEIN_FINISH = 0.5f;
		private const float FADEOUT_START = 0.7f;
		private const float END_TITLE = 0.8f;
		private const float SCREENFADE_START = 0.9f;
		
		// camera process
		private MoveCameraProcess camMoveProc;
		/// <summary>
		/// Only the head process is updated, so the wait must finish before the camera move starts
		/// advancing.
		/// </summary>
		private Queue<Process> processes = new Queue<Process>();
		/// <summary>
		/// Shared white texture filled by LoadContent and drawn tinted black for the screen fade.
		/// </summary>
		private static Texture2D plain;

		public override void Begin ()
		{
			GamePerspective p = ApplicationMgr.Instance.CurrentPerspective as GamePerspective;
			Camera c = p.Camera;

			Vector2 start = Level.GetLayer("Gameplay").GetEntity("cambegin").Position;
			Vector2 end = Level.GetLayer("Gameplay").GetEntity("camend").Position;

			camMoveProc = new MoveCameraProcess(c, start, end, 20000);
			p.CameraControl = camMoveProc;

			// The camera is placed at the start point up front, so it shows that view during the
			// wait, before the move process runs.
			c.Position = start;

			processes.Enqueue(new WaitProcess(1000));
			processes.Enqueue(camMoveProc);

			ApplicationMgr.Instance.CurrentPerspective = new DialogPerspective(new String[] {
     				"A long, long time ago",
				"people lived in a land\nwhere a sea of blue air",
				"floated majestically\nabove their heads.",
				"... But this is just a\nsilly myth. "
			}, DialogPerspective.Icon.Journal, new Rectangle(256, 32, 512, 192), ApplicationMgr.Instance.CurrentPerspective);
		}

		public override void Update ()
		{
			if (processes.Count == 0) {
				LoadNextLevel ();
				return;
			}

			// The head is dequeued only after it reports IsFinished, so the next process first
			// updates on the following call.
			processes.Peek ().Update ();

			// if the current process has finished, remove it from the stack
			if (processes.Peek ().IsFinished) {
				processes.Dequeue ();
			}
		}

		protected override void DrawCustomText (Renderer r, int w, int h)
		{
			MoveCameraProcess cmp = camMoveProc;
			
			if (processes.Count > 0 && processes.Peek() == camMoveProc) {
				if (cmp.AmountComplete > START_TITLE && cmp.AmountComplete <= FADEIN_FINISH) {
					// Alpha ramps linearly over the fade-in window; for example, at 0.35 complete
					// it is 255 * 0.15 / 0.3 = 127.
					DrawTitle (r, w, h, (byte)(255f * (cmp.AmountComplete - START_TITLE) / (FADEIN_FINISH - START_TITLE)));
				}
				
				else if (cmp.AmountComplete > FADEIN_FINISH && cmp.AmountComplete <= FADEOUT_START) {
					DrawTitle (r, w, h, (byte)(255));
				}
				
				else if (cmp.AmountComplete > FADEOUT_START && cmp.AmountComplete <= END_TITLE)
					DrawTitle (r, w, h, (byte)(255f * (END_TITLE - cmp.AmountComplete) / (END_TITLE-FADEOUT_START)));
			}
			
			// This check does not test which process is active. Math.Min caps the alpha at 255; at
			// 0.95 complete it is 255 * 0.05 / 0.1 = 127.
			if (cmp.AmountComplete > SCREENFADE_START) {
				r.DrawSprite (plain,
				              new Rectangle (0, 0,
				                             ApplicationMgr.Instance.Resolution.ScreenWidth,
				                             ApplicationMgr.Instance.Resolution.ScreenHeight),
				              new Color (0, 0, 0, (byte) (255 * Math.Min (1, (cmp.AmountComplete - SCREENFADE_START) / (1 - SCREENFADE_START)))),
				              ApplicationMgr.Instance.Resolution,
				              false);
			}
		}
		
		/// <summary>
		/// DrawTitle renders the game's title with a drop shadow
		/// at the given opacity
		/// </summary>
		public void DrawTitle (Renderer r, int w, int h, byte alpha)
		{
			// The black copy is drawn first, and the white copy one pixel up and left is drawn
			// over it, leaving a shadow at the lower right.
			r.DrawText ("FORGOTTEN SKY", Renderer.PixelFont,
			            new Vector2 (w / 2, h / 2), true,
			            new Color (0, 0, 0, alpha));

			r.DrawText ("FORGOTTEN SKY", Renderer.PixelFont,
			            new Vector2 (w / 2 - 1, h / 2 - 1), true,
			            new Color (255, 255, 255, alpha));
		}

		protected override void LoadNextLevel()
		{
			LoadLevel("Arboretum/Arboretum");
		}
		
		public static void LoadContent()
		{
			plain = ApplicationMgr.Instance.LoadContent<Texture2D>("Images/dev_white");
		}
	}
}
