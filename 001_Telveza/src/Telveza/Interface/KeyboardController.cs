/*
 * Adapts mouse input to the player controller. The aim pointer is the mouse offset clamped to the
 * aiming radius, and the aim direction used for rope aiming is that pointer at unit length.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Telveza.Application;

namespace Telveza.Interface
{
    public class KeyboardController : PlayerController
    {
        public KeyboardController(Game engine)
        {
            PlayerController.gameEngine = engine;
            this.controls = new MyKeyboardMouse();
            this.attackDown = false;
            this.ropeDown = false;
            this.jumpDown = false;
            this.pauseDown = false;
            this.ReticleColor = Color.White;
        }

        public override Vector2 GetAimPointer()
        {
            Vector2 aim = controls.GetAimPointer();
            // Clamping also warps the real cursor back onto the circle around screen centre, so
            // the mouse cannot drift farther out.
            if (aim.Length() > AIMING_RADIUS)
            {
                aim.Normalize();
                aim *= AIMING_RADIUS;
                // The cursor is only warped while the game window has focus.
                if (gameEngine.IsActive)
                {
                    Visual.Resolution rez = ApplicationMgr.Instance.Resolution;
                    Mouse.SetPosition((int)(rez.ScreenWidth / 2 + aim.X), (int)(ApplicationMgr.Instance.Resolution.ScreenHeight / 2 + aim.Y));
                }
            }
            return aim;
        }

        public override Vector2 GetAimDirection()
        {
            Vector2 aim = GetAimPointer();
            // A zero offset stays zero, because normalizing it would divide by zero, and the
            // player treats zero as no aim.
            if (aim.Length() > 0)
                aim.Normalize();
            return aim;
        }
    }
}
