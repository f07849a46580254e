/*
 * Reads a keyboard and mouse as an InputDevice whose bindings are lists of strings, each either a
 * Keys name such as "Space" or one of "LeftMouse", "MiddleMouse" and "RightMouse". The constructor
 * fills the bindings from Config/KeypadControls.xml through XmlSerializer, or builds and writes
 * the defaults. Capture methods take the single input held right now and append it to one action's
 * list. Press queries and GetMovement poll Mouse and Keyboard afresh on each call and match them
 * against those lists, so the string format written by the defaults and by capture must be one
 * Enum.Parse can read back.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Collections;
using Telveza.Application;

namespace Telveza.Interface
{
    public class MyKeyboardMouse : InputDevice
    {
        private enum MouseButtons { LeftButton, MiddleButton, RightButton }

        public MyKeyboardMouse()
        {
            // Must exist before LoadControls runs, because the fallback path calls
            // SetDefaultControls, which clears and fills this instance when deserialization has
            // not replaced it.
            controls = new ControlBindings();

            // LoadControls returns false only when the Config/ directory is absent; SaveControls
            // then creates it. A missing or unreadable file inside an existing directory is
            // handled inside LoadControls itself.
            if (LoadControls() == false)
            {
                SetDefaultControls();
                SaveControls();
            }
        }

        public override bool LoadControls()
        {
            //Check if configuration directory exists
            if (Directory.Exists("Config/"))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(ControlBindings));

                TextReader textReader = null;

                try
                {
                    // Throws if the file is missing, leaving textReader null for the catch block
                    // below.
                    textReader = new StreamReader("Config/KeypadControls.xml");
                    XmlReaderSettings settings = new XmlReaderSettings();
                    // DTD processing is refused and no external resources are resolved while the
                    // bindings file is read.
                    settings.ProhibitDtd = true;
                    settings.XmlResolver = null;
                    // On success the deserialized object replaces the constructor's instance
                    // outright.
                    controls = (ControlBindings)serializer.Deserialize(XmlReader.Create(textReader, settings));
                    textReader.Close();
                }
                catch
                {
                    if (textReader != null)
                    {
                        textReader.Close();
                    }
                    // Any read or parse failure falls back to the defaults and overwrites the
                    // file, so a corrupt file is replaced on the next start.
                    SetDefaultControls();
                    SaveControls();
                }
                // True in both branches, since controls now hold either the loaded or the default
                // bindings.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Creates Config/ if needed and overwrites KeypadControls.xml with the current bindings;
        /// exceptions from the writer or serializer propagate to the caller.
        /// </summary>
        public override void SaveControls()
        {
            if (!Directory.Exists("Config/"))
            {
                Directory.CreateDirectory("Config/");
            }

            XmlSerializer serializer = new XmlSerializer(typeof(ControlBindings));
            TextWriter textWriter = new StreamWriter("Config/KeypadControls.xml");

            serializer.Serialize(textWriter, controls);
            textWriter.Close();
        }

        /// <summary>
        /// Clears every list first, so the defaults replace the current bindings instead of adding
        /// to them. RotateLeft and RotateRight are cleared but get no defaults, so those actions
        /// stay unbound unless a loaded file lists them.
        /// </summary>
        public override void SetDefaultControls()
        {
            //Clear all button lists
            controls.ClearAttackButtons();
            controls.ClearJumpButtons();
            controls.ClearRopeButtons();
            controls.ClearRotateLeftButtons();
            controls.ClearRotateRightButtons();
            controls.ClearLeftButtons();
            controls.ClearRightButtons();
            controls.ClearUpButtons();
            controls.ClearDownButtons();
            controls.ClearPauseButtons();

            // Stick inversion flags and thresholds are stored with the bindings; this class itself
            // never reads them.
            controls.invertLeftX = false;
            controls.invertLeftY = false;
            controls.invertRightX = false;
            controls.invertRightY = false;
            controls.Leftthresh = 0.4f;
            controls.Rightthresh = 0.6f;

            //Default Controls
            //Attack Right Ctrl, Z or right mouse button
            controls.AddAttackButton(Enum.GetName(typeof(Keys), Keys.RightControl));
            controls.AddAttackButton(Enum.GetName(typeof(Keys), Keys.Z));
            controls.AddAttackButton("RightMouse");

            //Jump Space or X
            controls.AddJumpButton(Enum.GetName(typeof(Keys), Keys.Space));
            controls.AddJumpButton(Enum.GetName(typeof(Keys), Keys.X));

            //Rope C, Left Alt or left mouse button
            controls.AddRopeButton(Enum.GetName(typeof(Keys), Keys.C));
            controls.AddRopeButton(Enum.GetName(typeof(Keys), Keys.LeftAlt));
            controls.AddRopeButton("LeftMouse");

            //Left Arrow or A
            controls.AddLeftButton("" + Keys.Left);
            controls.AddLeftButton("" + Keys.A);

            //Right Arrow or D
            controls.AddRightButton("" + Keys.Right);
            controls.AddRightButton("" + Keys.D);

            //Up Arrow or W
            controls.AddUpButton("" + Keys.Up);
            controls.AddUpButton("" + Keys.W);

            //Down Arrow or S
            controls.AddDownButton("" + Keys.S);
            controls.AddDownButton("" + Keys.Down);

            //Pause Button
            controls.AddPauseButton("" + Keys.P);
        }

        /// <summary>
        /// Returns false while nothing is held, so a caller can poll it each frame until a press
        /// arrives. A list with three or more entries is emptied before the new input is added:
        /// with ["P", "Escape", "Q"] bound, pressing Enter leaves just ["Enter"].
        /// </summary>
        public override bool CaptureNewPauseButton()
        {
            MouseState newState = Mouse.GetState();
            string button = CheckForPress();

            if (button != "")
            {
                if (controls.listPause.Count >= 3)
                {
                    controls.ClearPauseButtons();
                }
                controls.AddPauseButton(button);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same capture rule as the pause binding: nothing held gives false, and a fourth capture
        /// starts a fresh list.
        /// </summary>
        public override bool CaptureNewAttackButton()
        {
            MouseState newState = Mouse.GetState();
            string button = CheckForPress();

            if (button != "")
            {
                if (controls.listAttack.Count >= 3)
                {
                    controls.ClearAttackButtons();
                }
                controls.AddAttackButton(button);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same capture rule as the pause binding, applied to the jump list.
        /// </summary>
        public override bool CaptureNewJumpButton()
        {
            MouseState newState = Mouse.GetState();
            string button = CheckForPress();

            if (button != "")
            {
                if (controls.listJump.Count >= 3)
                {
                    controls.ClearJumpButtons();
                }
                controls.AddJumpButton(button);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same capture rule as the pause binding, applied to the rope list.
        /// </summary>
        public override bool CaptureNewRopeButton()
        {
            MouseState newState = Mouse.GetState();
            string button = CheckForPress();

            if (button != "")
            {
                if (controls.listRope.Count >= 3)
                {
                    controls.ClearRopeButtons();
                }
                controls.AddRopeButton(button);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Rotation cannot be rebound from this device, so its bindings come only from a loaded
        /// file.
        /// </summary>
        public override bool CaptureNewRotateLeftButton()
        {
            return false;
        }

        public override bool CaptureNewRotateRightButton()
        {
            return false;
        }

        /// <summary>
        /// Same capture rule as the pause binding, applied to the left-movement list.
        /// </summary>
        public override bool CaptureNewLeftButton()
        {
            MouseState newState = Mouse.GetState();

            string button = CheckForPress();

            if (button != "")
            {
                if (controls.listLeft.Count >= 3)
                {
                    controls.ClearLeftButtons();
                }
                controls.AddLeftButton(button);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same capture rule as the pause binding, applied to the right-movement list.
        /// </summary>
        public override bool CaptureNewRightButton()
        {
            MouseState newState = Mouse.GetState();
            string button = CheckForPress();

            if (button != "")
            {
                if (controls.listRight.Count >= 3)
                {
                    controls.ClearRightButtons();
                }
                controls.AddRightButton(button);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same capture rule as the pause binding, applied to the up-movement list.
        /// </summary>
        public override bool CaptureNewUpButton()
        {
            string button = CheckForPress();

            if (button != "")
            {
                if (controls.listUp.Count >= 3)
                {
                    controls.ClearUpButtons();
                }
                controls.AddUpButton(button);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same capture rule as the pause binding, applied to the down-movement list.
        /// </summary>
        public override bool CaptureNewDownButton()
        {
            string button = CheckForPress();

            if (button != "")
            {
                if (controls.listDown.Count >= 3)
                {
                    controls.ClearDownButtons();
                }
                controls.AddDownButton(button);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reports one current input as a binding string, or "" when nothing is down. Right beats
        /// middle, which beats left mouse, because later checks overwrite earlier ones, and the
        /// first pressed key beats them all.
        /// </summary>
        private string CheckForPress()
        {
            MouseState newMouseState = Mouse.GetState();
            string returnString = "";

            if (newMouseState.LeftButton == ButtonState.Pressed)
            {
                returnString = "LeftMouse";
            }
            if (newMouseState.MiddleButton == ButtonState.Pressed)
            {
                returnString = "MiddleMouse";
            }
            if (newMouseState.RightButton == ButtonState.Pressed)
            {
                returnString = "RightMouse";
            }

            KeyboardState newState = Keyboard.GetState();
            Keys[] pressedKeys = newState.GetPressedKeys();
            foreach (Keys key in pressedKeys)
            {
                returnString = key.ToString();
                break;
            }

            return returnString;
        }

        /// <summary>
        /// Walks the bound names in list order and returns the first one currently held, or "" when
        /// none is held or the list is empty. The result is only compared with "" by the
        /// Is...Pressed methods.
        /// </summary>
        private string CheckForPress(ArrayList buttonList)
        {
            MouseState newMouseState = Mouse.GetState();
            KeyboardState newState = Keyboard.GetState();
            foreach (string button in buttonList)
            {
                if (button == "LeftMouse")
                {
                    if (newMouseState.LeftButton == ButtonState.Pressed)
                    {
                        return button;
                    }
                }
                else if (button == "MiddleMouse")
                {
                    if (newMouseState.MiddleButton == ButtonState.Pressed)
                    {
                        return button;
                    }
                }
                else if (button == "RightMouse")
                {
                    if (newMouseState.RightButton == ButtonState.Pressed)
                    {
                        return button;
                    }
                }
                else
                {
                    // Any name other than the three mouse strings must be an exact Keys member
                    // name, since Enum.Parse throws ArgumentException for text it cannot match.
                    if (newState.IsKeyDown((Keys)Enum.Parse(typeof(Keys), button)))
                    {
                        return button;
                    }
                }
            }

            return "";
        }

        /// <summary>
        /// True on every frame the binding is held, not only on the frame it goes down; the other
        /// Is...Pressed methods behave the same way for their own lists.
        /// </summary>
        public override bool IsAttackPressed()
        {
            if (CheckForPress(controls.GetAttackButtons()) != "")
                return true;
            return false;
        }

        public override bool IsJumpPressed()
        {
            if (CheckForPress(controls.GetJumpButtons()) != "")
                return true;
            return false;
        }

        public override bool IsRopePressed()
        {
            if (CheckForPress(controls.GetRopeButtons()) != "")
                return true;
            return false;
        }

        public override bool IsRotateLeftPressed()
        {
            if (CheckForPress(controls.GetRotateLeftButtons()) != "")
                return true;
            return false;
        }

        public override bool IsRotateRightPressed()
        {
            if (CheckForPress(controls.GetRotateRightButtons()) != "")
                return true;
            return false;
        }

        public override bool IsPausePressed()
        {
            if (CheckForPress(controls.GetPauseButtons()) != "")
                return true;
            return false;
        }

        /// <summary>
        /// Each direction adds at most one unit, because the loop breaks at the first held binding.
        /// Holding A and Left gives X = -1, not -2, and holding A and D gives X = 0. Up adds to Y
        /// and down subtracts, so Y is positive upward. The vector is not normalized, so a diagonal
        /// such as (1, 1) has length about 1.414.
        /// </summary>
        public override Vector2 GetMovement()
        {
            KeyboardState newKeyboardState = Keyboard.GetState();
            MouseState newMouseState = Mouse.GetState();

            Vector2 move = Vector2.Zero;

            Keys[] key = newKeyboardState.GetPressedKeys();

            foreach (string button in controls.GetLeftButtons())
            {
                if (button == "LeftMouse")
                {
                    if (newMouseState.LeftButton == ButtonState.Pressed)
                    {
                        move.X -= 1.0f;
                        break;
                    }
                }
                else if (button == "MiddleMouse")
                {
                    if (newMouseState.MiddleButton == ButtonState.Pressed)
                    {
                        move.X -= 1.0f;
                        break;
                    }
                }
                else if (button == "RightMouse")
                {
                    if (newMouseState.RightButton == ButtonState.Pressed)
                    {
                        move.X -= 1.0f;
                        break;
                    }
                }
                else
                {
                    if (newKeyboardState.IsKeyDown((Keys)Enum.Parse(typeof(Keys), button)))
                    {
                        move.X -= 1.0f;
                        break;
                    }
                }
            }

            foreach (string button in controls.GetRightButtons())
            {
                if (button == "LeftMouse")
                {
                    if (newMouseState.LeftButton == ButtonState.Pressed)
                    {
                        move.X += 1.0f;
                        break;
                    }
                }
                else if (button == "MiddleMouse")
                {
                    if (newMouseState.MiddleButton == ButtonState.Pressed)
                    {
                        move.X += 1.0f;
                        break;
                    }
                }
                else if (button == "RightMouse")
                {
                    if (newMouseState.RightButton == ButtonState.Pressed)
                    {
                        move.X += 1.0f;
                        break;
                    }
                }
                else
                {
                    if (newKeyboardState.IsKeyDown((Keys)Enum.Parse(typeof(Keys), button)))
                    {
                        move.X += 1.0f;
                        break;
                    }
                }
            }

            foreach (string button in controls.GetUpButtons())
            {
                if (button == "LeftMouse")
                {
                    if (newMouseState.LeftButton == ButtonState.Pressed)
                    {
                        move.Y += 1.0f;
                        break;
                    }
                }
                else if (button == "MiddleMouse")
                {
                    if (newMouseState.MiddleButton == ButtonState.Pressed)
                    {
                        move.Y += 1.0f;
                        break;
                    }
                }
                else if (button == "RightMouse")
                {
                    if (newMouseState.RightButton == ButtonState.Pressed)
                    {
                        move.Y += 1.0f;
                        break;
                    }
                }
                else
                {
                    if (newKeyboardState.IsKeyDown((Keys)Enum.Parse(typeof(Keys), button)))
                    {
                        move.Y += 1.0f;
                        break;
                    }
                }
            }

            foreach (string button in controls.GetDownButtons())
            {
                if (button == "LeftMouse")
                {
                    if (newMouseState.LeftButton == ButtonState.Pressed)
                    {
                        move.Y -= 1.0f;
                        break;
                    }
                }
                else if (button == "MiddleMouse")
                {
                    if (newMouseState.MiddleButton == ButtonState.Pressed)
                    {
                        move.Y -= 1.0f;
                        break;
                    }
                }
                else if (button == "RightMouse")
                {
                    if (newMouseState.RightButton == ButtonState.Pressed)
                    {
                        move.Y -= 1.0f;
                        break;
                    }
                }
                else
                {
                    if (newKeyboardState.IsKeyDown((Keys)Enum.Parse(typeof(Keys), button)))
                    {
                        move.Y -= 1.0f;
                        break;
                    }
                }
            }
            return move;
        }

        /// <summary>
        /// Mouse position measured from the screen centre, with Y growing downward, unlike
        /// GetMovement. On a 1280x720 screen a cursor at (800, 200) gives (160, -160).
        /// </summary>
        public override Vector2 GetAimPointer()
        {
            MouseState newState = Mouse.GetState();
            return new Vector2(newState.X - (ApplicationMgr.Instance.Resolution.ScreenWidth / 2), newState.Y - (ApplicationMgr.Instance.Resolution.ScreenHeight / 2));
        }
    }
}
