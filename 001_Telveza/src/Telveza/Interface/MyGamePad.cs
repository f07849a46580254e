/*
 * Reads the first DirectInput gamepad and turns its buttons and sticks into game actions, using a
 * ControlBindings set kept as XML under Config. The constructor loads the bindings, and when the
 * Config directory is missing it writes defaults, which creates the directory. The Capture methods
 * record the first pressed button for an action during rebinding, and the Is...Pressed methods
 * test whether any bound button is down. GetMovement merges the left stick and the D-pad, and
 * GetAimPointer keeps a lasting aim direction that the rotate buttons or the right stick update.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;
using Soopah.Xna.Input;
using Microsoft.Xna.Framework;
using System.Xml.Serialization;
using System.IO;
using System.Collections;

namespace Telveza.Interface
{
    public class MyGamePad : InputDevice
    {
        /// <summary>
        /// Last aim direction, starting at +X; kept between calls so the aim holds when the right
        /// stick is released.
        /// </summary>
        private Vector3 previousAim;
        public MyGamePad() : base()
        {
            controls = new ControlBindings();
            previousAim = new Vector3(1, 0, 0);

            if (!(LoadControls()))
            {
                SetDefaultControls();
                SaveControls();
            }
        }

        public override bool LoadControls()
        {

            // Returns false only when Config is missing. When the directory exists it returns true
            // even if reading failed and defaults were written instead.
            if (Directory.Exists("Config/"))
            {
                XmlSerializer s = new XmlSerializer(typeof(ControlBindings));
                TextReader r = null;
                try
                {
                    r = new StreamReader("Config/GamepadControls.xml");
                    controls = (ControlBindings)s.Deserialize(r);
                    r.Close();
                }
                catch
                {
                    // The reader is closed before SaveControls rewrites the same file.
                    if (r != null)
                    {
                        r.Close();
                    }

                    SetDefaultControls();
                    SaveControls();
                }
                return (true);
            }

            return (false);
        }

        public override void SaveControls()
        {
            if (!(Directory.Exists("Config/")))
            {
                Directory.CreateDirectory("Config/");
            }

            XmlSerializer s = new XmlSerializer(typeof(ControlBindings));
            // Overwrites any existing GamepadControls.xml with the current bindings.
            TextWriter w = new StreamWriter("Config/GamepadControls.xml");
            s.Serialize(w, controls);
            w.Close();

        }

        public override void SetDefaultControls()
        {


            // Every list is cleared first so the defaults replace the existing bindings rather
            // than adding to them.
            controls.ClearAttackButtons();
            controls.ClearJumpButtons();
            controls.ClearRopeButtons();
            controls.ClearRotateLeftButtons();
            controls.ClearRotateRightButtons();

            controls.ClearUpButtons();
            controls.ClearDownButtons();
            controls.ClearLeftButtons();
            controls.ClearRightButtons();

            controls.ClearPauseButtons();

            controls.invertLeftX = false;
            controls.invertLeftY = false;
            controls.invertRightX = false;
            controls.invertRightY = false;

            // Threshold 0.4 for the movement stick and 0.6 for the aim stick; ControlBindings
            // clamps both to 0..1.
            SetStickThreshold((float)0.4, (float)0.6);


            // Default controls

            controls.AddAttackButton("" + (int)Buttons.CROSS);

            // Buttons are stored as the decimal text of their enum values, which CheckForPress
            // parses back; jump and rope each get two buttons.
            controls.AddJumpButton("" + (int)Buttons.CIRCLE);
            controls.AddJumpButton("" + (int)Buttons.R2);

            controls.AddRopeButton("" + (int)Buttons.SQUARE);
            controls.AddRopeButton("" + (int)Buttons.L2);

            controls.AddRotateLeftButton("" + (int)Buttons.R1);
            controls.AddRotateRightButton("" + (int)Buttons.L1);

            controls.AddPauseButton("" + (int)Buttons.START);

        }

       
        public void SetStickThreshold(float left, float right)
        {
            controls.Leftthresh = left;
            controls.Rightthresh = right;
        }


        public override bool CaptureNewAttackButton()
        {
            int button = -1;
            // Enum.GetValues yields values in ascending order, so when several buttons are down
            // the lowest-numbered one is captured.
            foreach (int x in Enum.GetValues(typeof(Buttons)))
            {
                if (DirectInputGamepad.Gamepads[0].Buttons.List[x] == ButtonState.Pressed)
                {
                    button = x;
                    break;
                }

            }
            // Returns false when nothing is pressed, leaving the bindings unchanged, so a caller
            // can keep polling.
            if (button >= 0)
            {
                // A list that already holds more than three entries is emptied first. The fifth
                // capture therefore restarts the list with only the new button, while earlier
                // captures accumulate.
                if (controls.listAttack.Count > 3)
                    controls.ClearAttackButtons();

                controls.AddAttackButton("" + button);

                return true;
            }
            return false;
        }

        public override bool CaptureNewPauseButton()
        {
            // Same capture rule as attack: the lowest pressed button wins, and the list is reset
            // once it holds more than three entries.
            int button = -1;
            foreach (int x in Enum.GetValues(typeof(Buttons)))
            {
                if (DirectInputGamepad.Gamepads[0].Buttons.List[x] == ButtonState.Pressed)
                {
                    button = x;
                    break;
                }

            }
            if (button >= 0)
            {

                if (controls.listPause.Count > 3)
                    controls.ClearPauseButtons();

                controls.AddPauseButton("" + button);

                return true;
            }
            return false;
        }

        public override bool CaptureNewJumpButton()
        {
            int button = -1;
            foreach (int x in Enum.GetValues(typeof(Buttons)))
            {
                if (DirectInputGamepad.Gamepads[0].Buttons.List[x] == ButtonState.Pressed)
                {
                    button = x;
                    break;
                }

            }
            if (button >= 0)
            {
                if (controls.listJump.Count > 3)
                    controls.ClearJumpButtons();

                controls.AddJumpButton("" + button);

                return true;
            }
            return false;
        }

        public override bool CaptureNewRopeButton()
        {
            int button = -1;
            foreach (int x in Enum.GetValues(typeof(Buttons)))
            {
                if (DirectInputGamepad.Gamepads[0].Buttons.List[x] == ButtonState.Pressed)
                {
                    button = x;
                    break;
                }

            }
            if (button >= 0)
            {
                if (controls.listRope.Count > 3)
                    controls.ClearRopeButtons();

                controls.AddRopeButton("" + button);
                return true;
            }
            return false;
        }

        public override bool CaptureNewRotateLeftButton()
        {
            int button = -1;
            foreach (int x in Enum.GetValues(typeof(Buttons)))
            {
                if (DirectInputGamepad.Gamepads[0].Buttons.List[x] == ButtonState.Pressed)
                {
                    button = x;
                    break;
                }

            }
            if (button >= 0)
            {
                if (controls.listRotateLeft.Count > 3)
                    controls.ClearRotateLeftButtons();

                controls.AddRotateLeftButton("" + button);
                return true;
            }
            return false;
        }

        public override bool CaptureNewRotateRightButton()
        {
            int button = -1;
            foreach (int x in Enum.GetValues(typeof(Buttons)))
            {
                if (DirectInputGamepad.Gamepads[0].Buttons.List[x] == ButtonState.Pressed)
                {
                    button = x;
                    break;
                }

            }
            if (button >= 0)
            {
                if (controls.listRotateRight.Count > 3)
                    controls.ClearRotateRightButtons();

                controls.AddRotateRightButton("" + button);
                return true;
            }
            return false;
        }

        /// <summary>
        /// True if any bound button is down, and false for an empty list. Entries go through
        /// Int16.Parse, so a non-numeric entry in the XML throws FormatException here.
        /// </summary>
        private bool CheckForPress(ArrayList buttonList)
        {
            foreach (string s in buttonList)
            {
                if (DirectInputGamepad.Gamepads[0].Buttons.List[Int16.Parse(s)] == ButtonState.Pressed)
                {
                    return true;
                }
            }
            return false;
        }

        public override bool IsAttackPressed()
        {
            return CheckForPress(controls.GetAttackButtons());
        }


        public override bool IsJumpPressed()
        {
            return CheckForPress(controls.GetJumpButtons());
        }

        public override bool IsRopePressed()
        {
            return CheckForPress(controls.GetRopeButtons());
        }


        public override bool IsPausePressed()
        {
            return CheckForPress(controls.GetPauseButtons());
        }

        public override bool IsRotateLeftPressed()
        {
            return CheckForPress(controls.GetRotateLeftButtons());
        }


        public override bool IsRotateRightPressed()
        {
            return CheckForPress(controls.GetRotateRightButtons());
        }


        public override Vector2 GetMovement()
        {
            Vector2 dirVector = DirectInputGamepad.Gamepads[0].ThumbSticks.Left;
            dirVector.Y *= -1;          // The y-component is flipped on the controller.

            // The dead zone is applied to the whole stick vector, then to each axis. With
            // Leftthresh 0.4, a reading of (0.5, 0.3) has length about 0.58 and passes, then
            // becomes (0.5, 0) because 0.3 is within the threshold. Inversion comes after the dead
            // zone.
            if (dirVector.Length() < controls.Leftthresh)
            {
                dirVector = Vector2.Zero;
            }
            else
            {
                dirVector.X = (Math.Abs(dirVector.X) <= controls.Leftthresh) ? 0 : dirVector.X;
                dirVector.Y = (Math.Abs(dirVector.Y) <= controls.Leftthresh) ? 0 : dirVector.Y;
                dirVector.X = (controls.invertLeftX) ? -dirVector.X : dirVector.X;
                dirVector.Y = (controls.invertLeftY) ? -dirVector.Y : dirVector.Y;

            }

            // D-pad presses add ±1 per axis on top of the stick without clamping, so the two can
            // combine past 1: a stick X of 0.9 plus Right gives 1.9.
            if (DirectInputGamepad.Gamepads[0].DPad.Down == ButtonState.Pressed)
                dirVector.Y -= 1;
            if (DirectInputGamepad.Gamepads[0].DPad.Up == ButtonState.Pressed)
                dirVector.Y += 1;

            if (DirectInputGamepad.Gamepads[0].DPad.Left == ButtonState.Pressed)
                dirVector.X -= 1;
            if (DirectInputGamepad.Gamepads[0].DPad.Right == ButtonState.Pressed)
                dirVector.X += 1;
            return dirVector;
        }


        public override Vector2 GetAimPointer()
        {
            // Rotate buttons take priority over the stick and turn the stored aim by 0.5 radians
            // about Z on each call they are held, so the turn rate depends on how often this is
            // polled.
            if (IsRotateLeftPressed())
            {
                previousAim = Vector3.Transform(previousAim, Matrix.CreateRotationZ(-0.5f));
                return new Vector2(previousAim.X, previousAim.Y);
            }
            else if (IsRotateRightPressed())
            {
                previousAim = Vector3.Transform(previousAim, Matrix.CreateRotationZ(0.5f));
                return new Vector2(previousAim.X, previousAim.Y);

            }

            Vector2 normalizedAimVector = DirectInputGamepad.Gamepads[0].ThumbSticks.Right;
            normalizedAimVector.X = (controls.invertRightX) ? -normalizedAimVector.X : normalizedAimVector.X;
            normalizedAimVector.Y = (controls.invertRightY) ? -normalizedAimVector.Y : normalizedAimVector.Y;

            // Only a stick pushed at least Rightthresh far replaces the stored aim; smaller
            // readings return the previous aim unchanged.
            if (controls.Rightthresh <= normalizedAimVector.Length())
            {
                normalizedAimVector.Normalize();
                previousAim.Y = normalizedAimVector.X;
                previousAim.X = normalizedAimVector.Y;
            }
            return new Vector2(previousAim.X, previousAim.Y);
        }

    }
}
