/*
 * Defines what one input source must provide: it owns a ControlBindings set and can load, save or
 * reset it. It rebinds single actions from whatever is held during a capture call, and answers
 * per-frame queries for movement, aim position and action presses. The four directional capture
 * methods return false unless a subclass overrides them.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Telveza.Interface
{
    public abstract class InputDevice
    {
        /// <summary>
        /// Shared with subclasses, which read and edit it in place; the Controls property can swap
        /// in a whole new set.
        /// </summary>
        protected ControlBindings controls;

        public abstract bool LoadControls();
        public abstract void SaveControls();
        public abstract void SetDefaultControls();

        /*
         * All capture function return true if the button has been changed,
         * false otherwise.
         */
        public abstract bool CaptureNewAttackButton();
        public abstract bool CaptureNewJumpButton();
        public abstract bool CaptureNewRopeButton();
        public abstract bool CaptureNewRotateLeftButton();
        public abstract bool CaptureNewRotateRightButton();
        public abstract bool CaptureNewPauseButton();

        public virtual bool CaptureNewLeftButton()
        {
            return false;
        }

        public virtual bool CaptureNewUpButton()
        {
            return false;
        }

        public virtual bool CaptureNewRightButton()
        {
            return false;
        }

        public virtual bool CaptureNewDownButton()
        {
            return false;
        }

        public abstract Vector2 GetMovement();
        public abstract Vector2 GetAimPointer();

        public abstract bool IsAttackPressed();
        public abstract bool IsJumpPressed();
        public abstract bool IsRopePressed();
        public abstract bool IsRotateLeftPressed();
        public abstract bool IsRotateRightPressed();
        public abstract bool IsPausePressed();

        public ControlBindings Controls
        {
            get { return controls; }
            set { controls = value; }
        }
    }
}
