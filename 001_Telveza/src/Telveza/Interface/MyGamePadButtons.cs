/*
 * Pressed or released state for the four actions: attack, jump, rope and pause.
 */
using Microsoft.Xna.Framework.Input;

namespace Telveza.Interface
{
    public struct MyGamePadButtons
    {
        public ButtonState Attack;
        public ButtonState Jump;
        public ButtonState Rope;
        public ButtonState Pause;
    }
}
