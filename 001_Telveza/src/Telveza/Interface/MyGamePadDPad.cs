/*
 * Pressed or released state for each of the four D-pad directions.
 */
using Microsoft.Xna.Framework.Input;

namespace Telveza.Interface
{
    public struct MyGamePadDPad
    {
        public ButtonState Left;
        public ButtonState Right;
        public ButtonState Up;
        public ButtonState Down;
    }
}
