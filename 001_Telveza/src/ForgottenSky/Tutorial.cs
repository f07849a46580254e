/*
 * Tutorial level script that shows one hint message at the top of the screen and swaps it as the
 * player crosses named triggers. Begin builds the opening movement hint, then subscribes a handler
 * to each of the listed triggers found on the Gameplay layer, and each handler overwrites the
 * shared text field. Hints that name controls ask the player controller's input device for its
 * bound buttons and format them with GetButtons, or fall back to fixed gamepad wording.
 * DrawCustomText draws the current text, and finishing loads Arboretum/Intro.
 */
using System;
using System.Collections.Generic;
using Telveza.Gameplay;
using Telveza.Application;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace ForgottenSky
{
	public class Tutorial : Script
	{
		/// <summary>
		/// Current hint; every trip handler replaces it outright, so the last trigger crossed
		/// decides what is shown.
		/// </summary>
		private string text;

		public override void Begin()
		{
			base.Begin();

			text = "Move Caelum left and right by pressing\n";

			// Keyboard players see their bound keys; any other controller type gets fixed
			// thumbstick/DPad wording.
			if (ApplicationMgr.Instance.PlayerControl is Telveza.Interface.KeyboardController)
				text += GetButtons(ApplicationMgr.Instance.PlayerControl.InputDevice.Controls.GetLeftButtons()) +
					" and " + GetButtons(ApplicationMgr.Instance.PlayerControl.InputDevice.Controls.GetRightButtons());
			else
				text += "Left/Right on the Left Thumbstick/DPad.";

			// attach to each trigger's event
			Trigger jump = (Trigger)Level.GetLayer("Gameplay").GetEntity("Jump");
			// A trigger that is not found is skipped, so a level lacking some of these entities
			// still runs this script.
			if (jump != null)
				jump.OnTrip += new EventHandler(Jump_Trip);

			Trigger ropeSwing = (Trigger)Level.GetLayer("Gameplay").GetEntity("RopeSwing");
			if (ropeSwing != null)
				ropeSwing.OnTrip += new EventHandler(RopeSwing_Trip);

			Trigger ropeFirst = (Trigger)Level.GetLayer("Gameplay").GetEntity("RopeFirst");
			if (ropeFirst != null)
				ropeFirst.OnTrip += new EventHandler(RopeFirst_Trip);

			Trigger checkpoint = (Trigger)Level.GetLayer("Gameplay").GetEntity("Checkpoint");
			if (checkpoint != null)
				checkpoint.OnTrip += new EventHandler(Checkpoint_Trip);

			Trigger ropeLength = (Trigger)Level.GetLayer("Gameplay").GetEntity("RopeLength");
			if (ropeLength != null)
				ropeLength.OnTrip += new EventHandler(RopeLength_Trip);

			Trigger ropeNoRope = (Trigger)Level.GetLayer("Gameplay").GetEntity("RopeNoRope");
			if (ropeNoRope != null)
				ropeNoRope.OnTrip += new EventHandler(RopeNoRope_Trip);

			Trigger physics = (Trigger)Level.GetLayer("Gameplay").GetEntity("Physics");
			if (physics != null)
				physics.OnTrip += new EventHandler(Physics_Trip);

			Trigger attack = (Trigger)Level.GetLayer("Gameplay").GetEntity("Attack");
			if (attack != null)
				attack.OnTrip += new EventHandler(Attack_Trip);

			Trigger end = (Trigger)Level.GetLayer("Gameplay").GetEntity("End");
			if (end != null)
				end.OnTrip += new EventHandler(End_Trip);
		}

		// text set functions, get called when triggered
		private void End_Trip(object sender, EventArgs e)
		{
			text = "Touch the exit to finish the tutorial.";
		}

		private void Attack_Trip(object sender, EventArgs e)
		{
			text = "Objects may be attacked at close range.\n";
			text += "Press " + GetButtons(ApplicationMgr.Instance.PlayerControl.InputDevice.Controls.GetAttackButtons()) + ".";
		}

		private void Physics_Trip(object sender, EventArgs e)
		{
			text = "Many objects in the game may be pushed\nor pulled with your rope.";
		}

		private void RopeNoRope_Trip(object sender, EventArgs e)
		{
			text = "Your rope will not attach to some surfaces.\n";
			text += "Your aim color indicates if it will attach.";
		}

		private void RopeLength_Trip(object sender, EventArgs e)
		{
			text = "The rope length may be increased and decreased.\n";

			// Keyboard players get their Down and Up bindings listed; other controllers get the
			// fixed stick wording.
			if (ApplicationMgr.Instance.PlayerControl is Telveza.Interface.KeyboardController)
				text += GetButtons(ApplicationMgr.Instance.PlayerControl.InputDevice.Controls.GetDownButtons()) +
					" and " + GetButtons(ApplicationMgr.Instance.PlayerControl.InputDevice.Controls.GetUpButtons()) + ".";
			else
				text += "(Up/Down on the Left Thumbstick/DPad)";
		}

		private void Checkpoint_Trip(object sender, EventArgs e)
		{
			text = "On death you will revive at\nthe last checkpoint crossed.";
		}

		private void RopeFirst_Trip(object sender, EventArgs e)
		{
			text = "Swing across gaps with your rope.\n";
			// Release uses the jump bindings, so the same buttons are listed as in the jump hint.
			text += "Shoot with " + GetButtons(ApplicationMgr.Instance.PlayerControl.InputDevice.Controls.GetRopeButtons()) + ",\n";
			text += "Release with " + GetButtons(ApplicationMgr.Instance.PlayerControl.InputDevice.Controls.GetJumpButtons()) + ".";
		}

		private void RopeSwing_Trip(object sender, EventArgs e)
		{
			text = "Some gaps require multiple swings to cross.\nTry shooting your rope in midair.";
		}

		private void Jump_Trip(object sender, EventArgs e)
		{
			text = "Make Caelum jump by pressing\n" + GetButtons(ApplicationMgr.Instance.PlayerControl.InputDevice.Controls.GetJumpButtons()) + ".";
		}

		/// <summary>
		/// Formats a button list as a parenthesised, comma-separated string, with " Joypad " after
		/// the bracket for gamepads. Example: a keyboard list [A, Left] builds "( A, Left, ", and
		/// removing the character at Length - 2 drops the last comma, giving "( A, Left )".
		/// </summary>
		private string GetButtons(System.Collections.ArrayList controls)
		{
			string ret = "(" + ((ApplicationMgr.Instance.PlayerControl is Telveza.Interface.GamepadController) ? " Joypad " : " ");

			// Each entry is cast to string by the foreach, so a non-string entry throws
			// InvalidCastException.
			foreach (string s in controls)
				ret += s + ", ";

			// remove the trailing comma
			ret = ret.Remove(ret.Length - 2, 1);
			ret += ")";
			return ret;
		}

		public override void Update()
		{
			base.Update();
		}

		protected override void DrawCustomText(Telveza.Visual.Renderer renderer, int w, int h)
		{
			base.DrawCustomText(renderer, w, h);
			// Drawn twice: an orange pass at (w/2, 50) and a yellow pass one pixel up and left on
			// top of it, so the orange shows as a shadow.
			renderer.DrawText(text, Telveza.Visual.Renderer.PixelFont, new Vector2(w / 2, 50.0f), true, Color.Orange, false);
			renderer.DrawText(text, Telveza.Visual.Renderer.PixelFont, new Vector2(w / 2 - 1, 49.0f), true, Color.Yellow, false);
		}

		protected override void LoadNextLevel()
		{
			LoadLevel(string.Format("Arboretum/Intro"));
		}
	}
}
