/*
 * Defines a floating enemy that hovers without gravity and hands its movement to a pluggable move
 * controller. It attacks anything attackable it touches and throws randomly aimed sparks while the
 * player is near. OnBirth builds the physics body and the controller from the saved or edited
 * settings, Think runs the controller and job queue each tick and rerolls the lightning frames,
 * and OnDeath tears the physics down and scatters gibs. All instances share one static sprite, so
 * LoadContent has to run before any ball is born or drawn.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Telveza.Visual;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerPhysics;
using Telveza.Utilities;
using Microsoft.Xna.Framework;
using Telveza.Application;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Enums;
using Microsoft.Xna.Framework.Content;
using Telveza.Audio;

namespace Telveza.Gameplay
{
    [AutoContentLoader]
    [EntityGroup("Enemies")]
    public sealed class ElecBall : JobQueueEntity, IRayTraceableEntity, IRopeable, IAttackable, IPlayerAttackable, IMoveControllable
    {
        private const float FRICTION = 0.7f;
        /// <summary>
        /// Used three ways: the number of arc frames drawn over the body, the tick interval between
        /// arc rerolls and spark attempts, and the number of gibs dropped on death.
        /// </summary>
        private const int NUM_ARCS = 3;
        /// <summary>
        /// Arc cycles to wait between sparks; at 1 a spark is fired on every arc cycle, that is
        /// every third tick while the player is in range.
        /// </summary>
        private const int SPARK_COUNTDOWN = 1;

        /// <summary>
        /// Read only in OnBirth for the body's mass, so changing it after birth does not affect a
        /// body that already exists.
        /// </summary>
        private float massK = 40.0f;
        private float forceK = 250.0f;
        private float dampK = 100.0f;

        /// <summary>
        /// When false, Think never spawns sparks, but arcs are still rerolled.
        /// </summary>
        private bool sparky = true;
        private float sparkVel = 120.0f;

        public MoveController mvCtl;
        /// <summary>
        /// Chooses which controller MoveController.construct builds in OnBirth; saved and loaded
        /// with the entity.
        /// </summary>
        private MoveControlEnum mvType;

        private bool sparksKill;

        private static AnimatedSprite sprite;   // All elecballs share the same sprite/animations/texture

        private Animation baseAnim = new Animation(8.0f,0,4);
        /// <summary>
        /// Counts ticks from 0 up to NUM_ARCS and wraps back to 0 after each reroll.
        /// </summary>
        private int arcCount;
        /// <summary>
        /// Sprite frame indices for the lightning arcs, filled by SetArcs with values from 4 to 15.
        /// </summary>
        private int[] arcList = new int[NUM_ARCS];
        private int sparkCountdown = SPARK_COUNTDOWN;

        public override void OnBirth()
        {
            PhysicsSimulator sim = Layer.PhysicsSim;

            // The body matches the shared sprite's pixel size, so LoadContent must already have
            // run; massK and mvType are read here, so settings from LoadState or the editor must
            // be applied before birth.
            body = BodyFactory.Instance.CreateRectangleBody(sim, sprite.Width, sprite.Height, massK);
            // Gravity is off so the ball stays put unless its move controller or collisions move
            // it.
            body.IgnoreGravity = true;
            body.Position = this.position;

            geom = GeomFactory.Instance.CreateRectangleGeom(sim, body, sprite.Width, sprite.Height);

            // The ball sits in category 4 and only makes contacts with categories 1, 3, 4 and 5,
            // which includes other balls through category 4.
            geom.CollisionCategories = CollisionCategories.Cat4;
            geom.CollidesWith = CollisionCategories.Cat1 | CollisionCategories.Cat3 | CollisionCategories.Cat4 | CollisionCategories.Cat5;
            geom.FrictionCoefficient = FRICTION;
            geom.CollisionHandler = CollisionHandler;

            // Lets collision handlers, like the one in this class, recover the entity from the
            // geometry they were handed.
            geom.Tag = this;

            // Built after the body and geometry so anything the controller reads from this entity,
            // such as MovingBody, is already set.
            mvCtl = MoveController.construct(this, mvType);
            mvCtl.OnBirth();

            // Seeds the arc frames so the first frames drawn are already in the 4 to 15 range.
            SetArcs();
        }

        public override void OnDeath()
        {
            // Physics objects are removed before the editor check, so they are released whether or
            // not gibs follow.
            Layer.PhysicsSim.Remove(body);
            Layer.PhysicsSim.Remove(geom);
            mvCtl.OnDeath();

            // In editor mode removal stops here, with no sound and no gibs.
            if (ApplicationMgr.Instance.EditorMode)
            {
                return;
            }

            if (!IsAlive)
            {
                // Spawn gibs

                if (Killer == null)
                {
                    // The explosion sound plays only when no killer is recorded.
                    AudioMgr.Instance.PlaySound("explode");
                }

                for (int i = 0; i < NUM_ARCS; ++i)           // Drop 3 "gibs"
                {
                    // i % 3 cycles the gib variant through 0, 1 and 2, all drawn from the
                    // GrinderGibs set.
                    Gib newGib = new Gib(GibType.GrinderGibs, i % 3);                // Elec balls have no gibs of their own.

                    newGib.Position = newGib.Position + this.position;
                    // Multiplies whatever velocity the gib starts with by 40 so the pieces scatter
                    // quickly.
                    newGib.AttackableBody.LinearVelocity = newGib.AttackableBody.LinearVelocity * 40.0f;    //magic   send gibs flying wildly

                    this.Layer.AddEntity(newGib);
                }
            }
           
        }

        

        public override void Think()
        {
            mvCtl.PreJobUpdate();

            // Spin and angle are forced to zero every tick so the ball never rotates, whatever
            // collisions do.
            body.AngularVelocity = 0.0f;
            body.Rotation = 0.0f;

            // Each queued job goes through HandleJob, which defers entirely to the move
            // controller.
            ProcessJobs();

            baseAnim.Update(ApplicationMgr.Instance.DT);

            // The pre-increment makes this fire on every third call: counts 1, 2, then 3 trigger a
            // reroll and a reset to 0.
            if (++arcCount == NUM_ARCS)                  // Change the arcs to lightning effects every NUM_ARCS ticks
            {
                arcCount = 0;
                SetArcs();

                Player player = Layer.Player;

                if (sparky && player != null && !ApplicationMgr.Instance.EditorMode)
                {
                    // Squared lengths avoid a square root: the player must be within 1500 units,
                    // compared as 2,250,000.
                    if ((position - player.Position).LengthSquared() <= (1500 * 1500))		//magic number
                    {
                        if (--sparkCountdown == 0)
                        {
                            sparkCountdown = SPARK_COUNTDOWN;

                            Spark newSpark = new Spark(this, sparksKill);
                            newSpark.Position = position;

                            //	Determine a random velocity vector with length <= sparkvel
                            Vector2 spv = Vector2.Zero;
                            // Rejection sampling picks each component uniformly in [-sparkVel,
                            // sparkVel] and retries points outside the circle. With sparkVel 120,
                            // (100, 90) has squared length 18100 > 14400 and is rejected, while
                            // (60, -80) at 10000 is kept. A sparkVel of 0 exits on the first pass.
                            do
                            {
                                spv.X = sparkVel * (2.0f * (float)ApplicationMgr.Instance.Random.NextDouble() - 1.0f);
                                spv.Y = sparkVel * (2.0f * (float)ApplicationMgr.Instance.Random.NextDouble() - 1.0f);
                            }
                            while (spv.LengthSquared() > sparkVel * sparkVel);

                            newSpark.Velocity = spv;

                            this.Layer.AddEntity(newSpark);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keys are the prefix plus the field name and must match SaveState exactly; the base state
        /// is read first.
        /// </summary>
        public override void LoadState(System.Runtime.Serialization.SerializationInfo info, string prefix)
        {
            base.LoadState(info, prefix);

            this.massK = (float)info.GetValue(prefix + "massK", typeof(float));
            this.forceK = (float)info.GetValue(prefix + "forceK", typeof(float));
            this.dampK = (float)info.GetValue(prefix + "dampK", typeof(float));
            this.mvType = (MoveControlEnum)info.GetValue(prefix + "mvType", typeof(MoveControlEnum));
            this.sparky = (bool)info.GetValue(prefix + "sparky", typeof(bool));
            this.sparksKill = (bool)info.GetValue(prefix + "sparksKill", typeof(bool));
            this.sparkVel = (float)info.GetValue(prefix + "sparkVel", typeof(float));

        }

        public override void SaveState(SerializationInfo info, string prefix)
        {
            base.SaveState(info, prefix);

            info.AddValue(prefix + "massK", this.massK);
            info.AddValue(prefix + "forceK", this.forceK);
            info.AddValue(prefix + "dampK", this.dampK);

            info.AddValue(prefix + "mvType", this.mvType);

            info.AddValue(prefix + "sparky", this.sparky);
            info.AddValue(prefix + "sparksKill", this.sparksKill);
            info.AddValue(prefix + "sparkVel", this.sparkVel);

        }
        
        protected override bool HandleJob(Job j)
        {
            return mvCtl.HandleJob(j);
        }
        /// <summary>
        /// Returning true keeps the contact, so the ball still collides physically after attacking.
        /// </summary>
        private bool CollisionHandler(Geom mine, Geom otherg, ContactList contacts)
        {
            // A touched attackable is attacked with this ball as the attacker, and a deadly brush
            // destroys the ball instead; other tags are ignored.
            if (otherg.Tag is IAttackable)                                   // We can't attack nonattackable AABs
            {
                ((IAttackable)(otherg.Tag)).Attack(this);
            }
            else if (otherg.Tag is Brush && ((Brush)otherg.Tag).Deadly)
            {
                Kill();
            }
           
            return true;
        }


        #region Editor stuff

        /// <summary>
        /// Editor wrappers over the fields saved in SaveState. Mass and MovementController only
        /// take effect if set before OnBirth runs.
        /// </summary>
        [EditableProperty]
        public float Mass
        {
            get
            {
                return massK;
            }
            set
            {
                massK = value;
            }
        }

        [EditableProperty]
        public MoveControlEnum MovementController
        {
            get
            {
                return mvType;
            }
            set
            {
                mvType = value;
            }
        }

        [EditableProperty]
        public float ForceConstant
        {
            get
            {
                return forceK;
            }
            set
            {
                forceK = value;
            }
        }

        [EditableProperty]
        public float DampingCoefficient
        {
            get
            {
                return dampK;
            }
            set
            {
                dampK = value;
            }
        }

        [EditableProperty]
        public bool Sparky
        {
            get
            {
                return sparky;
            }
            set
            {
                sparky = value;
            }
        }

        [EditableProperty]
        public bool SparksAttack
        {
            get
            {
                return sparksKill;
            }
            set
            {
                sparksKill = value;
            }
        }

        [EditableProperty]
        public float SparkSpeed
        {
            get
            {
                return sparkVel;
            }
            set
            {
                sparkVel = value;
            }
        }
        #endregion

        private void SetArcs()
        {
            for (int i = 0; i < NUM_ARCS; ++i)
            {
                /*  Allow only arcs between 4 & 15 */
                int r = Telveza.Application.ApplicationMgr.Instance.Random.Next(16);
                // Next(16) returns 0 to 15 and values 0 to 3 are moved up by 4, so results fall in
                // 4 to 15, with 4 through 7 coming up twice as often as 8 through 15.
                if (r < 4)
                    r += 4;
                arcList[i] = r;
            }
        }

        public override void Draw(Renderer renderer, Camera camera, float parallax, Color tint)
        {
            // The body frame is drawn first and the three arc frames on top of it, all at the same
            // position, rotation and tint.
            renderer.DrawSprite(sprite, position, tint, rotation, sprite.Origin, 1.0f, SpriteEffects.None, 0.0f, baseAnim.Frame, camera, parallax, false);
            for(int i=0; i<NUM_ARCS; ++i)
                renderer.DrawSprite(sprite, position, tint, rotation, sprite.Origin, 1.0f, SpriteEffects.None, 0.0f, arcList[i], camera, parallax, false);
        }

        #region IRopeable Members

        /// <summary>
        /// Rope, player attacks, ray tracing and movement all act on this one body and geometry.
        /// </summary>
        public Body RopeAnchor
        {
            get { return body; }
        }

        #endregion


        /// <summary>
        /// Must run before any ball is born, since OnBirth sizes the body from this sprite; the
        /// texture is cut into 64 by 64 frames.
        /// </summary>
        public static void LoadContent()
        {
            Texture2D tex = ApplicationMgr.Instance.LoadContent<Texture2D>("images\\en_elec_ball");      // all elecballs share the same image file

            sprite = new AnimatedSprite(tex, 64, 64);
        }



        #region IAttackable Members

        public void Attack(Entity attacker)
        {
            // Only an explosive crate, or a turret or roto-turret that shoots rockets, can kill
            // the ball. && binds tighter than ||, so the test reads as these three alternatives,
            // and any other attacker is ignored.
            if ((attacker is ExplosiveCrate) || 
                ((attacker is Turret) && ((Turret)attacker).ShootsRockets || 
                ((attacker is RotoTurret) && ((RotoTurret)attacker).ShootsRockets)))
            {
                this.Kill(attacker);
            }
        }

        #endregion

        #region IPlayerAttackable Members

        public Body AttackableBody
        {
            get { return body; }
        }

        #endregion


        #region IRayTraceableEntity Members

        public Geom RayTraceGeom
        {
            get { return geom; }
        }

        public PhysicsSimulator PSim
        {
            get { return this.Layer.PhysicsSim; }
        }
        #endregion


        #region IMoveControllable Members

        public Body MovingBody
        {
            get { return body; }
        }

        public JobQueueEntity JQEntity
        {
            get { return this; }
        }

        #endregion
    }    
}
