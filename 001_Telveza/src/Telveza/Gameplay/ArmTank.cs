/*
 * Enemy tank whose arm unfolds to raise a turret that tracks and shoots at the player. Each Think
 * syncs position from the physics body, clears the custom force controller, runs queued jobs
 * through HandleJob, then aims, fires, and uses a ground check and a line-of-sight ray to decide
 * whether to deploy. Deploying or folding goes through the Deployed setter, which replaces the
 * whole job queue with one PoseJob; HandleJob steps the arm and gun a little per call, and an
 * AttackJob drives the tank along the ground toward its target. deployed marks the fully unfolded
 * state that allows firing, while deploy_targ records the pose last requested.
 */
#region using statements

using System;
using System.Collections.Generic;
using System.Linq;

using Telveza;
using Telveza.Application;
using Telveza.Utilities;
using Telveza.Visual;
using Telveza.Audio;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Enums;

using Dir = Telveza.Gameplay.Dir4;

#endregion

namespace Telveza.Gameplay
{
    [AutoContentLoader]
    [EntityGroup("Enemies")]
    public class ArmTank : AIEntity, IRayTraceableEntity, IRopeable, IAttackable  
    {
        public enum Poses
        {
            Fold,
            Unfold,
        }

        /// <summary>
        /// Both sprites are cut from the same texture by LoadContent, which must run before Draw.
        /// </summary>
        private static AnimatedSprite sprTreadgun = null;
        private static AnimatedSprite sprArm = null;

        public const float BASE_X = 160;
        public const float BASE_Y = 38;
        public const float BASE_MASS = 500;
        public const float BASE_FRICTION = 1;
        public static Vector2 BASE_ORIGIN = new Vector2(80, 45);

        public const float BASE_ARM_OFFSET = 40;

        public const float ARM_LENGTH = 80;
        public static Vector2 ARM_ORIGIN = new Vector2(64, 96);
        /// <summary>
        /// Pi/3, about 1.0472 rad; at 0.015 rad per call the arm needs about 71 HandleJob calls to
        /// unfold fully.
        /// </summary>
        public const float ARM_MAX_THETA = MathHelper.Pi / 3;
        public const float ARM_FOLD_SPEED = 0.015f;

        public const float GUN_TURN_RATE = 0.05f;
        public static Vector2 GUN_ORIGIN = new Vector2(120, 32);
        public const float GUN_LENGTH = 110;

        public const float MUZZLE_VELOCITY = 400;
        /// <summary>
        /// Counted in Think calls, not seconds.
        /// </summary>
        public const Int32 GUN_COOLDOWN = 120;

        public const float MV_ACCEL = 1000;

        /// <summary>
        /// 0 when folded, -ARM_MAX_THETA when unfolded; never outside that range after a PoseJob
        /// completes.
        /// </summary>
        float armTheta;
        /// <summary>
        /// Pi is the resting gun angle that Fold turns back to.
        /// </summary>
        float gunTheta = MathHelper.Pi;

        // properties
        float maxVel = 150;
        [EditableProperty]
        public bool Deployed { 
            // Returns the requested pose, not whether the arm has finished moving.
            get { return deploy_targ; }
            set 
            {    
                // Clearing drops any pending AttackJob, so the tank stops chasing until Think
                // queues a new one.
                JobQueue.Clear();
                JobQueue.AddLast(new PoseJob(value ? (Int32)Poses.Unfold : (Int32)Poses.Fold));
            }
        }
        [EditableProperty]
        public float MaxSpeed
        {
            get { return maxVel; }
            set { maxVel = value; }
        }

        // deployment phase tracking
        Boolean deployed;
        Boolean deploy_targ;

        // cooldown
        Int32 cooldown;

        // override controllers
        SimpleController fctl;

        /// <summary>
        /// Ground distance from the downward probe in Think, also read by the AttackJob position
        /// clamp.
        /// </summary>
        float gdist;

        public static void LoadContent()
        {
            Texture2D tex = ApplicationMgr.Instance.LoadContent<Texture2D>("Images\\en_tank");
            ArmTank.sprTreadgun = new AnimatedSprite(tex, 160, 64);
            ArmTank.sprArm = new AnimatedSprite(tex, 64, 128);
        }

        public ArmTank()
        {
            // Sight range for deploying, firing range, and the distance inside which the tank
            // stops driving.
            this.aquisitionRadius = 750;
            this.attackRange = 500;
            this.idealAttackRange = 250;
        }

        public override void Think()
        {
            
            this.position = this.body.Position;
            this.rotation = this.body.Rotation;

            // The force is reset every tick, so a push from HandleJob lasts only for the tick it
            // is set.
            fctl.force = Vector2.Zero;

            // Jobs run before the ground probe below, so an AttackJob sees gdist from the previous
            // Think.
            this.ProcessJobs();

            if (this.IAmEnabled)
            {
                // get target position
                Vector2 targPos = new Vector2(this.position.X, this.position.Y);
                // Gun pivot at the arm tip with the arm fully unfolded, used for aim even while
                // folding; with rotation 0 and position (0,0): x = -40 + 40 = 0, y = -9 - 69.28 =
                // -78.28.
                targPos.X -= (BASE_ARM_OFFSET * (float)Math.Cos(this.rotation));
                targPos.Y -= (BASE_ARM_OFFSET * (float)Math.Sin(this.rotation));
                targPos.X += 9 * (float)Math.Sin(this.rotation);
                targPos.Y -= 9 * (float)Math.Cos(this.rotation);
                targPos.X += ARM_LENGTH * (float)Math.Cos(this.rotation - ARM_MAX_THETA);
                targPos.Y += ARM_LENGTH * (float)Math.Sin(this.rotation - ARM_MAX_THETA);

                Entity entcheck;
                this.Layer.Intersect(position, GameUnits.UnitDirs[(Int32)Dir.Down], CollisionCategories.Cat1, 20, out entcheck, out gdist);
                // Grounded only when a Brush is within 20 units below and the tank is tilted less
                // than 1 rad.
                bool grounded = (entcheck is Brush) && Math.Abs(this.rotation) < 1;

                if (cooldown > 0)
                    cooldown--;

                // turret aim at player
                Player p = this.Layer.Player;

                // Only a fully unfolded tank aims and fires.
                if (deployed && p != null)
                {
                    Vector2 dir = p.Position - targPos;
                    float targTheta = (float)Math.Atan2(dir.Y, dir.X);
                    gunTheta = AIUtils.TurretAim(targTheta, gunTheta, ArmTank.GUN_TURN_RATE);

                    // shooky shooky if sighted
                    if (gunTheta == targTheta && cooldown == 0 && dir.LengthSquared() <= attackRange * attackRange)
                    {
                        AudioMgr.Instance.PlaySound("shoot");

                        dir.Normalize();
                        Bullet b = new Bullet(this);
                        // Bullet starts at the muzzle, 110 units along the aim, and moves at 400
                        // along it.
                        b.Position = targPos + ArmTank.GUN_LENGTH * dir;
                        b.Velocity = ArmTank.MUZZLE_VELOCITY * dir;
                        this.Layer.AddEntity(b);

                        cooldown = GUN_COOLDOWN;
                    }

                    // With nothing queued the tank starts an AttackJob on the player, which keeps
                    // it driving toward them.
                    if (JobQueue.PeekFirst() == null)
                    {
                        JobQueue.AddFirst(new AttackJob(p));
                    }
                }

                // determine deployment status. EXPENSIIIIIVE
                Boolean deploy = false;
                if (grounded && this.behavior == Behavior.Killer && p != null)
                {
                    Vector2 aim = p.Position - targPos;
                    aim.Normalize();

                    float dist;
                    // Line of sight from the gun pivot: deploy only when the first Cat1 or Cat3
                    // hit within aquisitionRadius is the player.
                    this.Layer.Intersect(targPos, aim, CollisionCategories.Cat1 | CollisionCategories.Cat3, this.aquisitionRadius, out entcheck, out dist);
                    deploy = entcheck == p;
                }
                
                // Only a change in the wanted state goes through the setter, so the pose job is
                // not restarted every tick.
                if (deploy != deploy_targ)
                    this.Deployed = deploy;
            }
        }

        protected override bool HandleJob(Job j)
        {
            if (j is PoseJob)
            {
                // Both poses return false while still moving and true only after snapping to their
                // end angle.
                Poses poseID = (Poses)((PoseJob)j).poseID;

                switch (poseID)
                {
                    case Poses.Fold:
                        this.deploy_targ = false;
                        // Both flags drop at once, so firing stops before the arm moves.
                        deployed = false;

                        // The gun is turned home to Pi first; the arm starts folding only after it
                        // gets there.
                        if (gunTheta != MathHelper.Pi)
                        {
                            gunTheta = AIUtils.TurretAim(MathHelper.Pi, gunTheta, GUN_TURN_RATE);
                            return false;
                        }

                        if (armTheta < 0)
                        {
                            armTheta += ArmTank.ARM_FOLD_SPEED;
                            return false;
                        }

                        armTheta = 0;
                        return true;


                    case Poses.Unfold:
                        this.deploy_targ = true;

                        if (armTheta > -ArmTank.ARM_MAX_THETA)
                        {
                            armTheta -= ArmTank.ARM_FOLD_SPEED;
                            return false;
                        }

                        armTheta = -ArmTank.ARM_MAX_THETA;
                        // deployed becomes true only here, after the arm reaches -ARM_MAX_THETA.
                        deployed = true;
                        return true;

                    default:
                        return true;
                }
            }
            else if (j is AttackJob)
            {
                Entity targEnt = ((AttackJob)j).target;
                // A dead target ends the job.
                if (!targEnt.IsAlive)
                    return true;

                Vector2 delta = targEnt.Position - position;
                // Outside idealAttackRange (250, squared 62500) the tank drives; closer in it
                // holds still but the job stays active.
                if (delta.LengthSquared() > idealAttackRange * idealAttackRange)
                {
                    Vector2 trace = position;
                    // Probes ground one arm length ahead along world X toward the target, ignoring
                    // the body's rotation, so it does not drive off a ledge.
                    trace.X += delta.X > 0 ? ArmTank.ARM_LENGTH : -ARM_LENGTH;
                    
                    Entity entcheck;
                    float dist;
                    this.Layer.Intersect(trace, GameUnits.UnitDirs[(Int32)Dir.Down], CollisionCategories.Cat1, 20, out entcheck, out dist);

                    if (entcheck is Brush)
                    {
                        
                        // Pushes with BASE_MASS times MV_ACCEL (500000) only while the speed
                        // toward the target is below maxVel.
                        if ((delta.X > 0 ? body.LinearVelocity.X : -body.LinearVelocity.X) < maxVel)
                            fctl.force.X = BASE_MASS * (delta.X > 0 ? MV_ACCEL : -MV_ACCEL);

                        // disgustang position clamping
                        position.Y += (gdist - 19 - .2f);
                        body.Position = position;
                    }
                }
                // Never returns true for a living target, so the job lasts until the target dies
                // or the queue is cleared.
                return false;
            }
            return true;
        }

        public override void Draw(Renderer renderer, Camera camera, float parallax, Color tint)
        {
            // get target position
            Vector2 targpos = new Vector2(this.position.X, this.position.Y);
            // Same arm pivot as in Think, but the gun below uses the current armTheta, so it
            // follows the arm while folding.
            targpos.X -= (BASE_ARM_OFFSET * (float)Math.Cos(this.rotation));
            targpos.Y -= (BASE_ARM_OFFSET * (float)Math.Sin(this.rotation));
            targpos.X += 9 * (float)Math.Sin(this.rotation);
            targpos.Y -= 9 * (float)Math.Cos(this.rotation);

            renderer.DrawSprite(sprArm, targpos, tint, this.rotation + armTheta + MathHelper.Pi * 2 / 3, ARM_ORIGIN, 1.0f, SpriteEffects.None, 0, 3, camera, parallax, false);

            targpos.X += ArmTank.ARM_LENGTH * (float)Math.Cos(this.rotation + armTheta);
            targpos.Y += ArmTank.ARM_LENGTH * (float)Math.Sin(this.rotation + armTheta);

            // Subtracting Pi makes the resting gun angle draw aligned with the body.
            renderer.DrawSprite(sprTreadgun, targpos, tint, this.rotation + gunTheta - MathHelper.Pi, GUN_ORIGIN, 1.0f, SpriteEffects.None, 0, 1, camera, parallax, false);

            renderer.DrawSprite(sprTreadgun, this.position, tint, this.rotation, BASE_ORIGIN, 1.0f, SpriteEffects.None, 0, 0, camera, parallax, false);
        }

        public override void OnBirth()
        {
            // deployed may already be true from LoadState, so the requested pose and arm angle are
            // set to match without running a PoseJob.
            deploy_targ = deployed;
            if (deployed)
                armTheta = -ARM_MAX_THETA;

            // build custom body, geom
            body = BodyFactory.Instance.CreateRectangleBody(BASE_X, BASE_Y, BASE_MASS);
            body.Position = position;
            body.Rotation = rotation;
            // tveloc carries the velocity the entity had before birth.
            body.LinearVelocity = tveloc;

            geom = GeomFactory.Instance.CreateRectangleGeom(body, BASE_X, BASE_Y);
            geom.Tag = this;
            geom.CollisionCategories = CollisionCategories.Cat4;
            geom.CollidesWith = CollisionCategories.Cat1 | CollisionCategories.Cat3 | CollisionCategories.Cat4 | CollisionCategories.Cat5;
            geom.FrictionCoefficient = BASE_FRICTION;

            // custom controller for e f f i c i e n c y
            fctl = new SimpleController(body);

            this.Layer.PhysicsSim.Add(body);
            this.Layer.PhysicsSim.Add(geom);
            // fctl applies the force that Think zeroes and HandleJob sets.
            this.Layer.PhysicsSim.Add(fctl);
        }

        public override void OnDeath()
        {
            this.Layer.PhysicsSim.Remove(body);
            this.Layer.PhysicsSim.Remove(geom);
            this.Layer.PhysicsSim.Remove(fctl);
        }

        public override void LoadState(System.Runtime.Serialization.SerializationInfo info, string prefix)
        {
            base.LoadState(info, prefix);
            
            rotation = (float)info.GetValue(prefix + "rotation", typeof(float));

            deployed = (Boolean)info.GetValue(prefix + "deployed", typeof(Boolean));
            // gunTheta is stored only when deployed; otherwise it keeps its default Pi, the folded
            // resting angle, which matches SaveState.
            if (deployed)
                gunTheta = (float)info.GetValue(prefix + "gunTheta", typeof(float));
            maxVel = (float)info.GetValue(prefix + "maxVel", typeof(float));
            cooldown = (Int32)info.GetValue(prefix + "cooldown", typeof(Int32));
        }

        public override void SaveState(System.Runtime.Serialization.SerializationInfo info, string prefix)
        {
            base.SaveState(info, prefix);

            // Rotation is read from the body, which is the live value between Think calls.
            info.AddValue(prefix + "rotation", body.Rotation);
                        
            info.AddValue(prefix + "deployed", deployed);
            if (deployed)
                info.AddValue(prefix + "gunTheta", gunTheta);
            info.AddValue(prefix + "maxVel", maxVel);
            info.AddValue(prefix + "cooldown", cooldown);
        }

        public void Attack(Entity attacker)
        {
            // Only these attackers kill the tank; any other attack does nothing.
            if (attacker is ExplosiveCrate || attacker is BossEye ||
                attacker is Turret && (attacker as Turret).ShootsRockets ||
                attacker is RotoTurret && (attacker as RotoTurret).ShootsRockets)
            {
                for (Int32 i = 0; i < 3; ++i)
                {
                    // Spawns three gibs with variants 0, 1 and 2, each flung at 40 times its
                    // starting speed.
                    Gib g = new Gib(GibType.GrinderGibs, i % 3);
                    g.Position += position;
                    g.AttackableBody.LinearVelocity *= 40.0f;
                    Layer.AddEntity(g);
                }
                Kill(attacker);
            }
        }

        #region IRayTraceableEntity Members

        public FarseerGames.FarseerPhysics.Collisions.Geom RayTraceGeom
        {
            get { return this.geom; }
        }

        #endregion

        #region IRopeable Members

        public FarseerGames.FarseerPhysics.Dynamics.Body RopeAnchor
        {
            // Always null.
            get { return null; }
        }

        #endregion
    }
}
