using Microsoft.Xna.Framework;
using Telveza.Gameplay;
using FarseerGames.FarseerPhysics.Collisions;
using Soopah.Xna.Input;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Telveza.Utilities;
using Telveza.Application;
using Telveza.Visual;
using Microsoft.Xna.Framework.Content;

namespace Telveza.Interface
{
    /// <summary>
    /// Handles input from the player and translates it into action.
    /// </summary>
    [AutoContentLoader]
    public abstract class PlayerController
    {
        // The size of the circle that we'll aim within
        public const int AIMING_RADIUS = 90;

        // The camera, used for transforming vectors
        private Camera camera;

        // The color of the reticle
        private Color reticleColor;

        /// <summary>
        /// The input controls attached to this controller.
        /// </summary>
        protected InputDevice controls;

        // Remember input state
        protected bool attackDown;
        protected bool jumpDown;
        protected bool ropeDown;
        protected bool pauseDown;

        /// <summary>
        /// Whether the player is allowed to control.
        /// </summary>
        public bool Enabled = true;

        // The rotation of our reticle
        protected int rotation;

        // Graphics utilities
        protected static Texture2D target;
        /// <summary>
        /// This is assigned only by LoadContent.
        /// </summary>
        protected static SpriteBatch batch;
        protected static Game gameEngine;

        /// <summary>
        /// Retrieves aim direction.  Unit vector, with positive being right.
        /// </summary>
        /// <returns></returns>
        public abstract Vector2 GetAimDirection();

        /// <summary>
        /// Retrieves the aiming pointer, which points to the location of the
        /// user's mouse.  This is different from the aim direction vector
        /// in that it is not normalized. 
        /// </summary>
        public abstract Vector2 GetAimPointer();

        /// <summary>
        /// Detects player movement
        /// </summary>
        /// <returns></returns>
        public virtual Vector2 GetPlayerMovement()
        {
            // Control if enabled
            if (this.Enabled){
                // Only movement checks Enabled. The press checks below still read and update their
                // stored state while disabled. controls must be set through InputDevice first,
                // because it is used here without a null check.
                return controls.GetMovement();
            }
            return Vector2.Zero;
        }

        /// <summary>
        /// Whether the user has excited the jump command.
        /// </summary>
        /// <returns>True if so, false if not.</returns>
        public virtual bool IsJumping()
        {
            bool jump = false;
            bool currentState = controls.IsJumpPressed();
            
            // This reports only the press edge, when the button was up on the previous call and is
            // down now. Each call overwrites the stored state, so a second call in the same frame
            // returns false. Attack, rope and pause work the same way.
            if (jumpDown == false)
            {
                if (currentState)
                {
                    jump = true;
                }
            }

            jumpDown = currentState;

            return jump;
        }

        /// <summary>
        /// Checks if the user has pressed the attack button.
        /// </summary>
        /// <returns></returns>
        public virtual bool IsAttacking()
        {
            bool attack = false;
            bool currentState = controls.IsAttackPressed();

            if (attackDown == false)
            {
                if (currentState)
                {
                    attack = true;
                }
            }

            attackDown = currentState;

            return attack;
        }

        /// <summary>
        /// Checks if the user has pressed the rope button.
        /// </summary>
        /// <returns>True if so, false otherwise.</returns>
        public virtual bool IsRoping()
        {
            bool rope = false;
            bool currentState = controls.IsRopePressed();

            if (ropeDown == false)
            {
                if (currentState)
                {
                    rope = true;
                }
            }

            ropeDown = currentState;

            return rope;
        }

        /// <summary>
        /// Checks if the user has pressed the pause button.
        /// </summary>
        /// <returns>True if so, false otherwise.</returns>
        public virtual bool IsPausing()
        {
            bool pause = false;
            bool currentState = controls.IsPausePressed();

            if (pauseDown == false)
            {
                if (currentState)
                {
                    pause = true;
                }
            }

            pauseDown = currentState;

            return pause;
        }

        /// <summary>
        /// Sets the camera for the controller to use when converting points.
        /// </summary>
        /// <param name="cam">The camera to use.</param>
        public void SetCamera(Camera cam)
        {
            camera = cam;
        }

        /// <summary>
        /// The camera being used by this perspective.
        /// </summary>
        protected Camera Camera
        {
            get { return camera; }
        }

        /// <summary>
        /// The color of the reticle.
        /// </summary>
        public Color ReticleColor
        {
            get { return reticleColor; }
            set { reticleColor = value; }
        }

        /// <summary>
        /// Draws the player's reticle.
        /// </summary>
        /// <param name="controlled">The entity being controlled.</param>
        public virtual void Draw(Entity controlled)
        {
            // Get the screen coordinates of the player object
            Vector2 center = Camera.VirtualToScreen(controlled.Position, controlled.Layer.Parallax);

            // Get the aim pointer
            Vector2 aim = GetAimPointer();

            // Do the rotations
            rotation += 2;
            // The equality test only resets because the step of 2 divides 360 evenly. A step that
            // doesn't divide 360 would skip past 360 and never wrap.
            if (rotation == 360)
            {
                rotation = 0;
            }

            // Draw the reticle
            batch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);
            // The texture is read as a 2x2 grid of square cells, each Width/2 on a side. The
            // top-left cell is drawn still, the top-right turns with rotation and the bottom-left
            // turns the opposite way. The origin of (Width/4, Height/4) is the cell centre only
            // when the texture is square. For example, a 128-pixel texture gives 64-pixel cells,
            // an origin of (32, 32) and a drawn size of 32 pixels after the 0.5 scale.
            batch.Draw(target, center + aim, new Rectangle(0, 0, target.Width / 2, target.Width / 2), ReticleColor, 0f, new Vector2(target.Width, target.Height) / 4, 0.5f, SpriteEffects.None, 0);
            batch.Draw(target, center + aim, new Rectangle(target.Width / 2, 0, target.Width / 2, target.Width / 2), ReticleColor, MathHelper.ToRadians(rotation), new Vector2(target.Width, target.Height) / 4, 0.5f, SpriteEffects.None, 0);
            batch.Draw(target, center + aim, new Rectangle(0, target.Width / 2, target.Width / 2, target.Width / 2), ReticleColor, MathHelper.ToRadians(360 - rotation), new Vector2(target.Width, target.Height) / 4, 0.5f, SpriteEffects.None, 0);
            batch.End();
        }

        /// <summary>
        /// Loads the textures for drawing the player's reticle.
        /// </summary>
        public static void LoadContent()
        {
            // Load the target texture
            target = ApplicationMgr.Instance.LoadContent<Texture2D>("Images\\target");
            // These statics are shared by every controller and must be loaded before any Draw
            // call.
            batch = new SpriteBatch(ApplicationMgr.Instance.Graphics);
        }

        /// <summary>
        /// Poll the input device for pause events.
        /// </summary>
        public virtual void Poll()
        {
            // Read the pause button once per poll
            bool pausing = IsPausing();

            // Check for Esc key
            KeyboardState state = Keyboard.GetState();
            // Esc is read as held, not as a press edge. In gameplay either Esc or a pause press
            // opens the pause menu. The return stops the same pause press from also restoring the
            // game below.
            if (state.IsKeyDown(Keys.Escape) || pausing)
            {
                // If we're not already in the pause menu, return to it.
                // This saves a step and allows the user to always
                // hit escape to get out.
                if (ApplicationMgr.Instance.CurrentPerspective is GamePerspective)
                {
                    ApplicationMgr.Instance.CurrentPerspective = new PauseMenu(); 
                    return;
                }
            }

            // If we're already paused, return to the main game.
            if (pausing && ApplicationMgr.Instance.CurrentPerspective is PauseMenu)
            {
                (ApplicationMgr.Instance.CurrentPerspective as PauseMenu).Restore();
                // Only the pause button leaves the pause menu. Holding Esc there does nothing,
                // because the main-menu check excludes PauseMenu.
                return;
            }

            // Check for Esc key
            if (Keyboard.GetState().IsKeyDown(Keys.Escape))
            {
                // If we're not already in the menu, return to it.
                // This saves a step and allows the user to always
                // hit escape to get out.
                if (!(ApplicationMgr.Instance.CurrentPerspective is GamePerspective) &&
                    !(ApplicationMgr.Instance.CurrentPerspective is PauseMenu))
                {
                    // This runs on every poll while Esc is held and the current perspective is
                    // neither gameplay nor paused.
                    ApplicationMgr.Instance.CurrentPerspective = new MainMenu();
                }
            }
        }

        /// <summary>
        /// The input device
        /// </summary>
        public InputDevice InputDevice
        {
            get
            {
                return controls;
            }
            set
            {
                controls = value;
            }
        }
    }
}
