using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;

namespace Telveza.Interface
{
    /// <summary>
    /// IController subclass for managing the controls of the menu on the PC platform.
    /// </summary>
    public class PCMenuController : IMenuController
    {
        #region Private fields
        private KeyboardState currentKeyboard;
        private KeyboardState oldKeyboard;
        private MouseState currentMouse;
        private MouseState oldMouse;
        private bool hovering;
        #endregion

        #region IMenuController Members

        /// <summary>
        /// Returns true if the controls indicate that a menu item below
        /// the current one should be selected.
        /// </summary>
        public bool MovingDown
        {
            get { return JustBeenPressed(Keys.Down); }
        }

        /// <summary>
        /// Returns true if the controls indicate that a menu item above
        /// the current one should be selected.
        /// </summary>
        public bool MovingUp
        {
            get { return JustBeenPressed(Keys.Up); }
        }

        /// <summary>
        /// Returns true if the controls indicate that the current menu
        /// item should be activated.
        /// </summary>
        public bool Selecting
        {
            get { return JustBeenPressed(Keys.Enter); }
        }

        /// <summary>
        /// Returns true if the controls indicate that the current menu
        /// item should be activated.
        /// </summary>
        public bool CursorSelecting
        {
            // Fires on release, not press: true only the poll after the left button goes up.
            get { return oldMouse.LeftButton == ButtonState.Pressed && currentMouse.LeftButton == ButtonState.Released; }
        }

        /// <summary>
        /// Returns true if the controls indicate that the menu screen
        /// should be dismissed or go back.
        /// </summary>
        public bool Escaping
        {
            get { return JustBeenPressed(Keys.Escape); }
        }

        /// <summary>
        /// Returns true if the controls indicate that the screen
        /// selection has been changed by a mouse hover.
        /// </summary>
        public bool Hovering
        {
            get { return hovering; }
        }

        /// <summary>
        /// Indicates wether a control type supports selection change by hovering
        /// </summary>
        public bool CanHover
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the user's new input.
        /// </summary>
        /// <remarks>
        /// Must be called once per update
        /// </remarks>
        public void Poll()
        {
            // Previous state is kept so edge checks compare this poll with the last one; calling
            // Poll twice per update would lose presses.
            oldMouse = currentMouse;
            oldKeyboard = currentKeyboard;
            currentMouse = Mouse.GetState();
            currentKeyboard = Keyboard.GetState();

            hovering = false;
            // Any mouse movement counts as hovering, even if the cursor leaves all menu items.
            if (currentMouse.X != oldMouse.X
                || currentMouse.Y != oldMouse.Y)
            {
                hovering = true;
            }
        }

        public Vector2 HoverPosition
        {
            get {
                Vector2 hover = new Vector2(currentMouse.X, currentMouse.Y);
                Visual.Resolution res = Application.ApplicationMgr.Instance.Resolution;

                // Scales window pixels to virtual-resolution units; e.g. x 640 in a 1280-wide
                // window with 800 virtual width gives 400.
                hover.X *= (float)res.VirtualResolution.ScreenWidth / (float)res.ScreenWidth;
                hover.Y *= (float)res.VirtualResolution.ScreenHeight / (float)res.ScreenHeight;
                
                return hover;
            }
        }

        /// <summary>
        /// True only on the poll where the key changes from up to down, so holding a key moves the
        /// selection once.
        /// </summary>
        private bool JustBeenPressed(Keys key)
        {
            return (oldKeyboard.IsKeyUp(key) && currentKeyboard.IsKeyDown(key));
        }

        public bool KeysPressed(Keys[] keys)
        {
            // All keys must be held; an empty array gives true.
            bool ret = true;

            // all keys must be pressed
            foreach (Keys key in keys)
                ret = ret && currentKeyboard.IsKeyDown(key);

            return ret;
        }

        #endregion
    }
}
