/*
 * Bundles action buttons, D-pad and thumbsticks into one gamepad snapshot.
 */
namespace Telveza.Interface
{
    public struct MyGamePadState
    {
        public MyGamePadButtons Buttons;
        public MyGamePadDPad DPad;
        public MyGamePadThumbSticks Thumbsticks;
    }
}
