/*
 * Adapts gamepad input to the player controller: aim and movement come straight from the pad
 * wrapper, and the aim pointer is the aim direction scaled to the aiming radius.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Telveza.Interface
{
    public class GamepadController : PlayerController
    {
        public GamepadController(Game engine)
        {
            gameEngine = engine;
            controls = new MyGamePad();
            this.ReticleColor = Color.White;
            attackDown = false;
            ropeDown = false;
            jumpDown = false;
            pauseDown = false;
        }

        public override Vector2 GetAimDirection()
        {
            return controls.GetAimPointer();
        }

        public override Vector2 GetAimPointer()
        {
            // A direction of length 0.5 puts the pointer halfway out to the radius.
            return GetAimDirection() * AIMING_RADIUS;
        }

        public override Vector2 GetPlayerMovement()
        {
            return controls.GetMovement();
        }
    }
}
