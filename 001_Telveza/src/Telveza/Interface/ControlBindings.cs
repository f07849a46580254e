/*
 * Holds the gamepad bindings in a shape XmlSerializer can read and write: one list of button
 * identifiers per action, four axis-inversion flags and a threshold for each stick. Each list is
 * an ArrayList of strings written as Button elements under an action-specific container, and
 * MyGamePad stores the decimal text of button numbers in them. The Clear, Add and Get methods are
 * thin wrappers over those lists.
 */
using System;
using Soopah.Xna.Input;
using Microsoft.Xna.Framework.Input;
using System.Collections;
using System.Xml;
using System.Xml.Serialization;


namespace Telveza.Interface
{
    [XmlRoot("ControlBindings")]
    public class ControlBindings
    {
        /// <summary>
        /// Public because XmlSerializer only writes public fields and properties; the attributes
        /// set the element names used in the XML file.
        /// </summary>
        [XmlArray("AttackButtons")]
        [XmlArrayItem("Button", typeof(String))]
        public ArrayList listAttack;

        [XmlArray("JumpButtons")]
        [XmlArrayItem("Button", typeof(String))]
        public ArrayList listJump;

        [XmlArray("RopeButtons")]
        [XmlArrayItem("Button", typeof(String))]
        public ArrayList listRope;

        [XmlArray("RotateLeftButtons")]
        [XmlArrayItem("Button", typeof(String))]
        public ArrayList listRotateLeft;

        [XmlArray("RotateRightButtons")]
        [XmlArrayItem("Button", typeof(String))]
        public ArrayList listRotateRight;

        [XmlArray("MoveLeftButtons")]
        [XmlArrayItem("Button", typeof(String))]
        public ArrayList listLeft;

        [XmlArray("MoveRightButtons")]
        [XmlArrayItem("Button", typeof(String))]
        public ArrayList listRight;

        [XmlArray("MoveUpButtons")]
        [XmlArrayItem("Button", typeof(String))]
        public ArrayList listUp;

        [XmlArray("MoveDownButtons")]
        [XmlArrayItem("Button", typeof(String))]
        public ArrayList listDown;

        [XmlArray("PauseButtons")]
        [XmlArrayItem("Button", typeof(String))]
        public ArrayList listPause;

        /// <summary>
        /// Backing values for the thresholds; being private, they reach the XML only through the
        /// Leftthresh and Rightthresh properties.
        /// </summary>
        private float leftthresh;
        private float rightthresh;


        /// <summary>
        /// Leaves every list empty, the thresholds at 0 and no axis inverted; XmlSerializer needs a
        /// parameterless constructor like this to create the object before filling it.
        /// </summary>
        public ControlBindings()
        {
            listAttack = new ArrayList();
            listJump = new ArrayList();
            listRope = new ArrayList();
            listRotateLeft = new ArrayList();
            listRotateRight = new ArrayList();
            listUp = new ArrayList();
            listDown = new ArrayList();
            listLeft = new ArrayList();
            listRight = new ArrayList();
            listPause = new ArrayList();

            // Assigned through the properties so the clamp applies here too.
            Leftthresh = Rightthresh = 0;

            invertLeftX = invertLeftY = invertRightY = invertRightX = false;
        }

        [XmlElement("InvertLeftX")]
        public bool invertLeftX;

        [XmlElement("InvertLeftY")]
        public bool invertLeftY;

        [XmlElement("InvertRightX")]
        public bool invertRightX;

        [XmlElement("InvertRightY")]
        public bool invertRightY;

        /// <summary>
        /// Clamped into 0..1 on every set, including when read from XML: 1.5 becomes 1 and -0.2
        /// becomes 0.
        /// </summary>
        [XmlElement("LeftInputThreshold")]
        public float Leftthresh
        {
            get
            {
                return leftthresh;
            }
            set
            {
                leftthresh = Math.Min(Math.Max(value, 0), (float)1.0);
            }
        }

        [XmlElement("RightInputThreshold")]
        public float Rightthresh
        {
            get
            {
                return rightthresh;
            }
            set
            {
                rightthresh = Math.Min(Math.Max(value, 0), (float)1.0);
            }
        }


        /// <summary>
        /// Every action has the same three wrappers. Clear empties the list, Add appends without
        /// checking for duplicates, and Get returns the stored list itself rather than a copy, so a
        /// caller that changes it changes the bindings.
        /// </summary>
        public void ClearAttackButtons()
        {
            listAttack.Clear();
        }

        public void AddAttackButton(String s)
        {
            listAttack.Add(s);
        }

        public ArrayList GetAttackButtons()
        {
            return listAttack;
        }

        public void ClearJumpButtons()
        {
            listJump.Clear();
        }

        public void AddJumpButton(String s)
        {
            listJump.Add(s);
        }

        public ArrayList GetJumpButtons()
        {
            return listJump;
        }

        public void ClearPauseButtons()
        {
            listPause.Clear();
        }

        public void AddPauseButton(String s)
        {
            listPause.Add(s);
        }

        public ArrayList GetPauseButtons()
        {
            return listPause;
        }

        public void ClearRopeButtons()
        {
            listRope.Clear();
        }

        public void AddRopeButton(String s)
        {
            listRope.Add(s);
        }

        public ArrayList GetRopeButtons()
        {
            return listRope;
        }

        public void ClearRotateLeftButtons()
        {
            listRotateLeft.Clear();
        }

        public void AddRotateLeftButton(String s)
        {
            listRotateLeft.Add(s);
        }

        public ArrayList GetRotateLeftButtons()
        {
            return listRotateLeft;
        }

        public void ClearRotateRightButtons()
        {
            listRotateRight.Clear();
        }

        public void AddRotateRightButton(String s)
        {
            listRotateRight.Add(s);
        }

        public ArrayList GetRotateRightButtons()
        {
            return listRotateRight;
        }

        public void ClearUpButtons()
        {
            listUp.Clear();
        }

        public void AddUpButton(String s)
        {
            listUp.Add(s);
        }

        public ArrayList GetUpButtons()
        {
            return listUp;
        }

        public void ClearDownButtons()
        {
            listDown.Clear();
        }

        public void AddDownButton(String s)
        {
            listDown.Add(s);
        }

        public ArrayList GetDownButtons()
        {
            return listDown;
        }

        public void ClearLeftButtons()
        {
            listLeft.Clear();
        }

        public void AddLeftButton(String s)
        {
            listLeft.Add(s);
        }

        public ArrayList GetLeftButtons()
        {
            return listLeft;
        }

        public void ClearRightButtons()
        {
            listRight.Clear();
        }

        public void AddRightButton(String s)
        {
            listRight.Add(s);
        }

        public ArrayList GetRightButtons()
        {
            return listRight;
        }




    }
}
