/*
 * A brush that falls away once nudged: Nudge or the Nudged setter marks it, and Think then
 * advances its animation each tick while nudged. When the animation sits on its last frame, the
 * brush drops its collision geometry from the layer's physics sim and breaks the player's rope if
 * the rope's left end is this brush. Clone copies sprite, animation, flags and position into a new
 * instance.
 */
using System.Collections.Generic;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Telveza.Visual;
using Telveza.Utilities;
using Telveza.Application;
using Telveza.Audio;
using FarseerGames.FarseerPhysics.Factories;

namespace Telveza.Gameplay
{
    public class CollapsingBrush : Brush
    {
        protected bool nudged;
        #region Creation

        public CollapsingBrush(string textureName, int frameSizeX, int frameSizeY, float frameRate, int startFrame,
            int numFrames, Brush.CollisionType collisionType, bool ropeAttachable, float friction)
            : base(textureName, frameSizeX, frameSizeY, frameRate, startFrame, numFrames, collisionType, ropeAttachable, friction)
        {
            animation = new Animation(frameRate, startFrame, numFrames, 0);
        }

        #endregion

        #region Properties

        public bool Nudged
        {
            get { return nudged; }
            set
            {
                nudged = value;
                // Setting true also calls Reset with the last frame index (StartFrame + NumFrames
                // - 1), the same frame Think checks before removing physics; Nudge only sets the
                // flag.
                if (nudged)
                    animation.Reset(animation.StartFrame + animation.NumFrames - 1);
            }
        }

        #endregion

        /// <summary>
        /// When this gets nudged, the brush starts collapsing
        /// and drops into the abyss.
        /// </summary>
        public void Nudge()
        {
            nudged = true;
        }

        public override void Think()
        {
            if (nudged)
                animation.Update(ApplicationMgr.Instance.DT);

            // Example: StartFrame 4 and NumFrames 3 make frame 6 the collapse frame. The check
            // runs every tick, nudged or not; RemovePhysics does nothing once geom is null.
            if (animation.Frame == animation.StartFrame + animation.NumFrames - 1)
            {
                /* The brush is removed from the sim and the rope
                       * connected to it is removed too */
                RemovePhysics();
            }
        }

        public override object Clone()
        {
            CollapsingBrush brush = new CollapsingBrush();
            brush.sprite = this.sprite;
            brush.animation = (Animation)this.animation.Clone();
            brush.collisionType = this.collisionType;
            brush.ropeAttachable = this.ropeAttachable;
            brush.friction = this.friction;
            brush.nudged = this.nudged;
            brush.position = this.position;

            return brush;
        }

        protected void RemovePhysics()
        {
            if (this.geom != null)
            {
                this.Layer.PhysicsSim.Remove(this.geom);
                Rope rope = this.Layer.Player.Rope;
                if (rope != null && rope.LeftEntity == this)
                {
                    rope.Break();
                }
                this.geom = null;
            }
        }

        private CollapsingBrush() { }
    }
}
