/*
 * Drives a crusher head that slides out from a fixed base along its rotation axis and back,
 * steered by a queue of Extend and Contract pose jobs. Each Think measures the head's distance
 * along the axis, runs the job queue so HandleJob can choose a direction, then pins the body to
 * the axis and sets the controller force. Extension ends at maxLength, on contact with a Brush, or
 * when the head stalls. It then optionally queues Contract. With auto-extend outside the editor, a
 * static sensor strip along the path queues Extend when a Player touches it. LoadContent must run
 * before any piston is born or drawn.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Telveza.Utilities;
using Telveza.Visual;
using Telveza.Application;
using Telveza.Audio;

using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Enums;

using Simulation = FarseerGames.FarseerPhysics.PhysicsSimulator;


namespace Telveza.Gameplay
{
    /// <summary>
    /// ...Kicking, stomping, kicking, stomping, -kapow-!
    /// </summary>
    
    [Telveza.Utilities.AutoContentLoader]
    [EntityGroup("Enemies")]
    public class Piston : JobQueueEntity, IRayTraceableEntity, IRopeable
    {
        /// <summary>
        /// Stored in PoseJob as its int value and cast back in HandleJob.
        /// </summary>
        public enum Stance
        {
            Extend,
            Contract
        }

        /// <summary>
        /// Used both as the body mass and as a force multiplier, so pushAccel acts as an
        /// acceleration.
        /// </summary>
        public const float WEIGHT = 500; // This is nominal, not really physically accurate.

        /// <summary>
        /// Shared by all pistons and null until LoadContent runs.
        /// </summary>
        private static Telveza.Visual.AnimatedSprite sprite = null;
        private static Telveza.Visual.AnimatedSprite armSprite = null;

        private const float FRICTION = 1.0f;
        
        /// <summary>
        /// Red at half alpha, multiplied by the tint for the editor's range overlay.
        /// </summary>
        protected static Color SPOTCOLOR = new Color(byte.MaxValue, byte.MinValue, byte.MinValue, 128);
        
        /// <summary>
        /// Loaded only in editor mode, and drawn only under the same check.
        /// </summary>
        protected static Telveza.Visual.AnimatedSprite plainSprite = null;
        
        private SimpleController contrl;

        /// <summary>
        /// Static sensor strip covering the extension path. It stays null unless autoExt is set
        /// outside the editor, which is why OnDeath checks for null.
        /// </summary>
        private Body sbody; // Shadow Body
        private Geom sgeom;  //  Shadow Geom
        
        /// <summary>
        /// Holds (cos rotation, sin rotation). OnBirth and the Angle setter refresh it whenever
        /// rotation changes.
        /// </summary>
        protected Vector2 unitVec; // Cache value.
        /// <summary>
        /// Head offset from the base along the axis. It is recomputed each Think and restored from
        /// "curlen" on load.
        /// </summary>
        protected float len;

        /// <summary>
        /// Set by CollisionHandler on brush contact or by stall detection, and consumed by the
        /// Extend case.
        /// </summary>
        private bool stop;
        /// <summary>
        /// Deferred contract request. Think replaces the queue after ProcessJobs returns, so the
        /// queue is not rewritten while it is being run.
        /// </summary>
        private bool cntrct;
        
        /// <summary>
        /// +1 extends, -1 contracts and 0 holds. It is reset at the start of every Think.
        /// </summary>
        private int mvDir = 0;

        protected float maxLength = 1000;
        private float pushSpeed = 200.0f;
        private float pushAccel = 500.0f;

        /// <summary>
        /// Stall test: every FUDGE_STEPS Extend calls, the head must have gained at least
        /// FUDGE_DIST since the last checkpoint, or it stops.
        /// </summary>
        private const float FUDGE_DIST = 2.0f;
        private const int FUDGE_STEPS = 10;

        private float fudgeLen; // When 'len' changes by FUDGE_DIST, allow it to work.

        protected bool autoExt = true; // Automatically extend.
        private bool autoCnt = true; // Automatically contract.
        private bool docked = true;

        /// <summary>
        /// Stays at -1 until OnBirth sets it to 0. Draw uses fudge &gt;= 0 as the sign that the
        /// body exists. After birth it counts Extend calls between stall checks.
        /// </summary>
        protected int fudge = -1;


        public Piston()
        {
            this.mobile = false;
        }


        public override void Think()
        {
            // If no job sets a direction, the head holds still this frame.
            this.mvDir = 0;

            this.body.AngularVelocity = 0;
            this.body.Rotation = this.rotation;
            // Projects the head offset onto the axis, so any drift off the axis is ignored. For
            // example, base (100,50), rotation 0 and head (160,52) give len 60.
            this.len = Vector2.Dot(this.body.Position - this.position, this.unitVec);

            this.ProcessJobs();

            if (mvDir == 0)
            {
                this.body.LinearVelocity = Vector2.Zero;

                // A docked head snaps back onto the base with len 0. Otherwise it is held at its
                // current length on the axis.
                if (docked)
                {
                    this.len = 0.0f;
                    this.body.Position = position;
                }
                else
                {
                    this.body.Position = this.position + this.len * this.unitVec;
                }

                this.contrl.force = Vector2.Zero;
            }
            else
            {
                // Keeps only the axial part of the velocity and puts the head back on the axis, so
                // the head moves in one dimension only.
                float vel = Vector2.Dot(this.body.LinearVelocity, this.unitVec);
                this.body.LinearVelocity = vel * this.unitVec;
                this.body.Position = this.position + this.len * this.unitVec;

                // Push only while the speed in the move direction is below pushSpeed. With mvDir
                // -1 and pushSpeed 200, a velocity of -250 gives 250 >= 200 and no force. A
                // velocity of -150 gives -1·500·500 = -250000 along the axis.
                this.contrl.force = ((this.mvDir * vel >= this.pushSpeed)) ? Vector2.Zero : 
                    (this.mvDir * this.pushAccel * WEIGHT * this.unitVec);
            }

            if (this.cntrct)
            {                
                this.cntrct = false;

                // Drops every pending job so Contract runs next.
                this.JobQueue.Clear();
                this.JobQueue.AddFirst(new PoseJob((int)Stance.Contract));
            }
        }


        protected override bool HandleJob(Job j)
        {
            // Any job that is not a PoseJob returns true at once.
            if (j is PoseJob)
            {
                PoseJob pj = j as PoseJob;
                Stance p = (Stance)pj.poseID;

                switch (p)
                {
                    case Stance.Extend:
                        // Checks for a stall every 10th call. With fudgeLen 100, a len of 101.5
                        // differs by 1.5, which is under 2, so the head stops. A len of 130
                        // becomes the new checkpoint instead.
                        if ((this.fudge = this.fudge + 1) == FUDGE_STEPS)
                        {
                            this.fudge = 0;

                            if (this.len - this.fudgeLen < Piston.FUDGE_DIST)
                            {
                                this.stop = true;
                            }
                            else
                            {
                                this.fudgeLen = this.len;
                            }
                        }

                        // Ending an extension resets the stall state and finishes the job. Without
                        // autoCnt, the head stays extended and undocked.
                        if (this.stop || this.len >= this.maxLength)
                        {
                            this.stop = false;
                            this.fudge = 0;
                            this.fudgeLen = 0.0f;

                            this.mvDir = 0;

                            if (this.autoCnt)
                            {
                                this.cntrct = true;
                            }

                            return true;
                        }

                        // The sound plays once per extension, on the first step away from the
                        // base.
                        if (this.docked)
                        {
                            this.docked = false;
                            AudioMgr.Instance.PlaySound("piston_start");
                        }

                        this.mvDir = 1;
                        return false;

                    case Stance.Contract:
                        // Docking makes Think snap the head exactly onto the base. Clearing stop
                        // here means a brush contact during contraction does not cut short the
                        // next extension.
                        if (this.len <= 0.0f)
                        {
                            this.stop = false;
                            this.mvDir = 0;

                            this.docked = true;
                            return true;
                        }

                        this.mvDir = -1;
                        return false;
                }
            }

            return true;
        }


        public override void Draw(Renderer renderer, Camera camera, float parallax, Color tint)
        {
            if (this.fudge >= 0)
            {
                // The base sits 40 units behind position along the axis. The arm is drawn midway
                // between base and head and stretched in x by len/armSprite.Width; for example,
                // len 60 with a 6-wide arm gives a scale of 10.
                Vector2 armPos = this.position - 40.0f * this.unitVec;

                renderer.DrawSprite(
                    armSprite, (armPos + this.body.Position) / 2.0f, tint,
                    this.rotation,
                    armSprite.Origin,
                    new Vector2(this.len / armSprite.Width, 1.0f),
                    SpriteEffects.None,
                    0,
                    0,
                    camera, parallax, false
                );

                renderer.DrawSprite(
                    sprite, armPos, tint, this.rotation,
                    sprite.Origin, 1, SpriteEffects.None,
                    0, 0,
                    camera, parallax, false
                );

                // The head follows the body position and rotation and uses the second frame of the
                // body sheet.
                renderer.DrawSprite(
                    sprite, this.body.Position, tint, this.body.Rotation,
                    sprite.Origin, 1.0f, SpriteEffects.None,
                    0, 1, camera, parallax, false
                );

                // Covers the same span as the sensor strip: maxLength long and one sprite tall.
                if (autoExt && ApplicationMgr.Instance.EditorMode)
                {
                    Color col = new Color(SPOTCOLOR.ToVector4() * tint.ToVector4());
                    renderer.DrawSprite(
                        plainSprite,
                        this.position + (this.maxLength + sprite.Width) / 2 * this.unitVec,
                        col, this.rotation,
                        plainSprite.Origin,
                        new Vector2(this.maxLength / plainSprite.Width, sprite.Height / plainSprite.Height),
                        SpriteEffects.None,
                        0,
                        0,
                        camera,
                        parallax,
                        false
                    );
                }
            }
            else
            {
                // Before OnBirth there is no body, so the base uses a fixed x offset and the head
                // is drawn on the position.
                Vector2 armPos = this.position;
                armPos.X -= 40;

                renderer.DrawSprite(sprite, armPos, tint, this.rotation,
                        sprite.Origin, 1.0f, SpriteEffects.None, 0, 0, camera, parallax, false);

                renderer.DrawSprite(
                    sprite, this.position, tint, this.rotation,
                    sprite.Origin, 1.0f, SpriteEffects.None,
                    0, 1, camera, parallax, false
                );
            }
        }

        /// <summary>
        /// Overrides must set both body and geom, since OnBirth configures and registers both.
        /// </summary>
        protected virtual void CreateBodyGeom()
        {
            this.body = BodyFactory.Instance.CreateRectangleBody(sprite.Width, sprite.Height, WEIGHT);
            this.geom = GeomFactory.Instance.CreateRectangleGeom(this.body, sprite.Width, sprite.Height);
        }

        public override void OnBirth()
        {
            this.unitVec.X = (float)Math.Cos(this.rotation);
            this.unitVec.Y = (float)Math.Sin(this.rotation);

            CreateBodyGeom();

            // Placing the head at the restored len lets a loaded piston resume partway out.
            this.body.Position = this.position + this.len * this.unitVec;
            this.body.Rotation = this.rotation;
            // Ignoring gravity leaves only the controller force and contacts to move the head.
            this.body.IgnoreGravity = true;

            this.geom.Tag = this;
            this.geom.FrictionCoefficient = FRICTION;
            this.geom.CollisionCategories = CollisionCategories.Cat4;
            // Cat2 is left out, so the head never collides with its own sensor strip.
            this.geom.CollidesWith = CollisionCategories.Cat1 | CollisionCategories.Cat3
                                   | CollisionCategories.Cat4 | CollisionCategories.Cat5;
            this.geom.CollisionHandler = this.CollisionHandler;

            this.contrl = new SimpleController(this.body);
            
            // The sensor spans from sprite.Width/2 to sprite.Width/2 + maxLength along the axis;
            // for example, width 40 and length 1000 give 20 to 1020. It collides only with Cat3.
            if (this.autoExt && !ApplicationMgr.Instance.EditorMode)
            {
                this.sbody = new Body();
                this.sbody.IsStatic = true;

                this.sgeom = GeomFactory.Instance.CreateRectangleGeom(this.sbody, this.maxLength, sprite.Height);
                this.sgeom.CollisionCategories = CollisionCategories.Cat2;
                this.sgeom.CollidesWith = CollisionCategories.Cat3;
                this.sgeom.CollisionHandler = this.SpotHandler;

                this.sbody.Position = this.position + (sprite.Width + this.maxLength) / 2 * this.unitVec;
                this.sbody.Rotation = this.rotation;
            }

            this.Layer.PhysicsSim.Add(this.body);
            this.Layer.PhysicsSim.Add(this.geom);
            this.Layer.PhysicsSim.Add(this.contrl);

            if (this.sbody != null)
            {
                this.Layer.PhysicsSim.Add(this.sbody);
                this.Layer.PhysicsSim.Add(this.sgeom);
            }

            // Marks the piston as born for Draw.
            fudge = 0;
        }

        public override void OnDeath()
        {
            this.Layer.PhysicsSim.Remove(this.body);
            this.Layer.PhysicsSim.Remove(this.geom);
            this.Layer.PhysicsSim.Remove(this.contrl);

            if (this.sbody != null)
            {
                this.Layer.PhysicsSim.Remove(this.sbody);
                this.Layer.PhysicsSim.Remove(this.sgeom);
            }
        }

        /// <summary>
        /// Keys must match SaveState. unitVec is not restored here because OnBirth recomputes it
        /// from rotation.
        /// </summary>
        public override void LoadState(SerializationInfo info, string prefix)
        {
            base.LoadState(info, prefix);

            this.position = (Vector2)info.GetValue(prefix + "position", typeof(Vector2));
            this.rotation = (float)info.GetValue(prefix + "rotation", typeof(float));

            this.maxLength = (float)info.GetValue(prefix + "maxLength", typeof(float));
            this.pushSpeed = (float)info.GetValue(prefix + "pushSpeed", typeof(float));
            this.pushAccel = (float)info.GetValue(prefix + "pushAccel", typeof(float));

            this.autoExt = (bool)info.GetValue(prefix + "autoExt", typeof(bool));
            this.autoCnt = (bool)info.GetValue(prefix + "autoCnt", typeof(bool));

            this.len = (float)info.GetValue(prefix + "curlen", typeof(float));

            this.docked = (bool)info.GetValue(prefix + "docked", typeof(bool));
        }

        public override void SaveState(SerializationInfo info, string prefix)
        {
            base.SaveState(info, prefix);

            info.AddValue(prefix + "position", this.position);
            info.AddValue(prefix + "rotation", this.rotation);

            info.AddValue(prefix + "maxLength", this.maxLength);
            info.AddValue(prefix + "pushSpeed", this.pushSpeed);
            info.AddValue(prefix + "pushAccel", this.pushAccel);

            info.AddValue(prefix + "autoExt", this.autoExt);
            info.AddValue(prefix + "autoCnt", this.autoCnt);

            info.AddValue(prefix + "curlen", this.len);

            info.AddValue(prefix + "docked", this.docked);
        }

        /// <summary>
        /// Returning true keeps the contact physical. Any brush touch requests a stop, which only
        /// the Extend case reads.
        /// </summary>
        private bool CollisionHandler(Geom geom1, Geom geom2, ContactList contacts)
        {
            if (geom1.Tag is Brush || geom2.Tag is Brush)
            {
                this.stop = true;
            }

            return true;
        }

        /// <summary>
        /// Reacts only while idle or contracting. Returning false cancels the contact response, so
        /// the strip never blocks anything.
        /// </summary>
        private bool SpotHandler(Geom geom1, Geom geom2, ContactList contacts)
        {
            if (this.mvDir <= 0)
            {
                if (geom1.Tag is Player || geom2.Tag is Player)
                {
                    this.JobQueue.Clear();
                    this.JobQueue.AddFirst(new PoseJob((int)Stance.Extend));
                }
            }
            
            return false;
        }


        /// <summary>
        /// Converts between degrees and the radian rotation. For example, 90 gives π/2 and unitVec
        /// (0,1). The setter moves the sensor but not the head.
        /// </summary>
        [EditableProperty]
        public float Angle
        {
            get
            {
                return this.rotation * 180.0f / (float)Math.PI;
            }
            set
            {
                this.rotation = value * (float)Math.PI / 180.0f;
                this.unitVec.X = (float)Math.Cos(this.rotation);
                this.unitVec.Y = (float)Math.Sin(this.rotation);

                if (this.sbody != null)
                {
                    this.sbody.Position = this.position + (this.maxLength + sprite.Width) / 2 * this.unitVec;
                    this.sbody.Rotation = this.rotation;
                }
            }
        }

        /// <summary>
        /// The sensor strip's length is fixed when it is created, so a new value reaches the sensor
        /// only on a later OnBirth.
        /// </summary>
        [EditableProperty]
        public float MaxLength
        {
            get { return this.maxLength; }
            set { this.maxLength = value; }
        }

        [EditableProperty]
        public float PushSpeed
        {
            get { return this.pushSpeed; }
            set { this.pushSpeed = value; }
        }

        [EditableProperty]
        public float PushAcceleration
        {
            get { return this.pushAccel; }
            set { this.pushAccel = value; }
        }

        [EditableProperty]
        public bool AutoExtend
        {
            get { return this.autoExt; }
            set { this.autoExt = value; }
        }

        [EditableProperty]
        public bool AutoContract
        {
            get { return this.autoCnt; }
            set { this.autoCnt = value; }
        }

        public Geom RayTraceGeom { get { return this.geom; } }

        /// <summary>
        /// Ropes attach to the moving head body rather than to the base.
        /// </summary>
        public Body RopeAnchor { get { return this.body; } }


        /// <summary>
        /// Static, and must run before any piston is born or drawn. The frame sizes are 40×198 for
        /// the body sheet and 6×36 for the arm.
        /// </summary>
        public static void LoadContent()
        {
            Texture2D tex = ApplicationMgr.Instance.LoadContent<Texture2D>("Images\\en_crusher_body");
            sprite = new Telveza.Visual.AnimatedSprite(tex, 40, 198);

            Texture2D armTex = ApplicationMgr.Instance.LoadContent<Texture2D>("Images\\en_crusher_arm");
            armSprite = new Telveza.Visual.AnimatedSprite(armTex, 6, 36);

            if (ApplicationMgr.Instance.EditorMode)
            {
                LoadWhite();
            }
        }

        protected static void LoadWhite()
        {
            Texture2D texture = ApplicationMgr.Instance.LoadContent<Texture2D>("Images\\dev_white");
            plainSprite = new Telveza.Visual.AnimatedSprite(texture, 8, 8);
        }
    }
}
