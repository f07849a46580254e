/*
 * A flying enemy turret. It has a gravity-free circular body that a MoveController drives through
 * queued jobs, and a gun that turns toward the player and fires bullets or rockets. OnBirth builds
 * the body, geom and controller, which Think, OnDeath, SaveState and the interface properties all
 * rely on, so OnBirth must run before them. Each tick, Think flips the rotor animation, lets the
 * controller and job queue move the body, keeps the body upright, slews the gun, counts down the
 * cooldown and then aims and fires. Draw stacks the gun, base and rotor sprites and uses the
 * cooldown to show muzzle flash and recoil. The sprites are static and must be loaded once by
 * LoadContent.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Enums;
using FarseerGames.FarseerPhysics;
using System;
using System.Runtime.Serialization;
using Soopah.Xna.Input;
using Telveza.Application;
using Telveza.Utilities;
using Telveza.Visual;
using Telveza.Audio;

namespace Telveza.Gameplay
{
    [AutoContentLoader]
    [EntityGroup("Enemies")]
    public sealed class RotoTurret : AIEntity, IRayTraceableEntity, IRopeable, IAttackable, IPlayerAttackable, 
                                     IMoveControllable
    {
        #region Constants

        private const int BASE_FRAME = 6;
        private const float FRICTION = 0.7f;
        /// <summary>
        /// Distance from the centre to the rotor sprite, measured along the body's up direction in
        /// Draw.
        /// </summary>
        private const float ROTO_HEIGHT = 24f;

        #endregion

        #region Attributes

        //Rotating
        private float gunRotation = MathHelper.Pi;
        /// <summary>
        /// Pi is the rest angle: cos(Pi) = -1 and sin(Pi) = 0, so the gun points along negative X
        /// whenever there is no target.
        /// </summary>
        private float goalGunRotation = MathHelper.Pi;
        /// <summary>
        /// Ticks left before the gun may fire again; 0 means ready. Think counts it down and Draw
        /// reads it for the flash and recoil.
        /// </summary>
        private int currentCooldown = 0;
        /// <summary>
        /// Ticks between shots; currentCooldown is reset to this on each shot.
        /// </summary>
        private int cooldown = 60;

        //Type
        private bool shootsRockets = false;

        // Physics
        private Bullet curShot;
        public MoveController mvCtl;
        private MoveControlEnum mvType;
        /// <summary>
        /// Passed as the body mass when OnBirth creates the circle body.
        /// </summary>
        private float massK = 4f;
        private float forceK = 12.0f;
        private float dampK = 10.0f;

        // Visual
        private int rotoFrame = 0;
        private static AnimatedSprite baseSprite;
        private static AnimatedSprite gunSprite;
        private static AnimatedSprite rotoSprite;

        #endregion

        #region Entity

        public override void OnBirth()
        {
            PhysicsSimulator psim = Layer.PhysicsSim;
            // The radius is half the base sprite's width, so baseSprite must already be set by
            // LoadContent.
            this.body = BodyFactory.Instance.CreateCircleBody(psim, baseSprite.Width / 2, massK);
            // Gravity is ignored so the turret hovers; all motion comes from the move controller.
            this.body.IgnoreGravity = true;
            this.body.Position = this.position;
            this.body.Rotation = this.rotation;
            this.geom = GeomFactory.Instance.CreateCircleGeom(psim, body, baseSprite.Width / 2, 20);
            this.geom.CollisionCategories = CollisionCategories.Cat5;
            // Cat5 is included so turrets collide with each other as well as with the world.
            this.geom.CollidesWith = CollisionCategories.Cat1 | CollisionCategories.Cat3 | 
                                     CollisionCategories.Cat4 | CollisionCategories.Cat5;
            this.geom.FrictionCoefficient = FRICTION;
            // The handler kills the turret on contact with a deadly brush.
            this.geom.CollisionHandler = CollisionHandler;
            // The tag lets collision code get from a geom back to its entity, in the same way
            // CollisionHandler reads Brush from the other geom's Tag.
            this.geom.Tag = this;

            // The controller type comes from mvType, so LoadState or the MovementController
            // property must set it before OnBirth.
            this.mvCtl = MoveController.construct(this, mvType);
            this.mvCtl.OnBirth();
        }

        public override void OnDeath()
        {
            // Body and geom are removed from the simulation in every case, before the early return
            // below.
            Layer.PhysicsSim.Remove(body);
            Layer.PhysicsSim.Remove(geom);
            this.mvCtl.OnDeath();
            
            //Death FX

            if ((ApplicationMgr.Instance.EditorMode == true) || (IsAlive == true))
            {
                // Effects are only for a real kill during play; removal in the editor or an
                // OnDeath while the turret is still alive ends quietly here.
                return;
            }
            

            // The explosion sound is only played when no killer is recorded.
            if (Killer == null)
            {
                AudioMgr.Instance.PlaySound("explode");
            }

            // Three gibs, with i % 3 giving variants 0, 1 and 2. Each gib is moved from its own
            // position to the turret's and has its starting speed multiplied by 40.
            for (int i = 0; i < 3; i++)
            {
                Gib g = new Gib(GibType.GrinderGibs, i % 3);
                g.Position = g.Position + position;
                g.AttackableBody.LinearVelocity = g.AttackableBody.LinearVelocity * 40.0f;
                Layer.AddEntity(g);
            }
        }

        public override void Think()
        {
            // Toggles 0, 1, 0, 1 each tick; Draw turns this into rotor frame 13 or 15.
            rotoFrame = (rotoFrame + 1) % 2;

            // The controller's pre-job step runs before the jobs. Rotation is then forced to 0 on
            // both the body and the entity, so the turret stays upright whatever torque the
            // physics applied.
            mvCtl.PreJobUpdate();
            body.Rotation = 0f;
            rotation = 0f;

            //Process Jobs
            ProcessJobs();

            // The gun only turns while ready to fire, so after a shot the gun holds its aim until
            // the cooldown expires.
            if (currentCooldown == 0)
            {
                gunRotation = AIUtils.TurretAim(goalGunRotation, this.gunRotation, Turret.GUN_ROTATION_SPEED);
            }

            // Clamped so the count stays at 0 rather than going negative.
            currentCooldown = Math.Max(currentCooldown - 1, 0);

            //Target the Player
            Player target = Layer.Player;
            // A disabled turret snaps its gun straight back to the rest angle instead of slewing.
            if (IAmEnabled)
            {
                if (behavior == Behavior.Killer && target != null)
                {

                    Vector2 shootPos = this.position;
                    Vector2 sightPos = target.Position - shootPos;
                    // Unit vector from the turret toward the player, used for the line-of-sight
                    // ray.
                    sightPos.Normalize();

                    Entity e;
                    float dist;
                    // First ray, in Cat1 and Cat3 only and limited to the acquisition radius. It
                    // finds what is first in the way on the line to the player.
                    Layer.Intersect(shootPos, sightPos, CollisionCategories.Cat1 | CollisionCategories.Cat3, this.aquisitionRadius,
                                     out e, out dist);

                    // The gun only takes a new goal when the player is the first thing hit.
                    // Otherwise it heads back to Pi.
                    if (e == target)
                    {
                        // Atan2(y, x) gives the aim angle; a player straight below, direction (0,
                        // 1), gives Pi/2.
                        goalGunRotation = (float)Math.Atan2(sightPos.Y, sightPos.X);
                    }
                    else
                    {
                        goalGunRotation = MathHelper.Pi;
                    }

                    if (currentCooldown == 0)
                    {

                        // Second ray, along where the gun points now rather than along the goal.
                        // The turret fires only once the slewing gun has actually reached the
                        // player.
                        sightPos = new Vector2((float)Math.Cos(gunRotation), (float)Math.Sin(gunRotation));
                        Layer.Intersect(shootPos, sightPos, CollisionCategories.Cat1 | CollisionCategories.Cat3,
                                        this.aquisitionRadius, out e, out dist);

                        // Rocket turrets also need the previous rocket to be gone. Bullet turrets
                        // are limited only by the cooldown.
                        if (e == target && dist < aquisitionRadius &&
                            (shootsRockets == false || curShot == null || curShot.IsAlive == false))
                        {
                            if (shootsRockets == true)
                            {
                            AudioMgr.Instance.PlaySound("rocket_shoot");
                            }
                            else
                            {
                            AudioMgr.Instance.PlaySound("shoot");
                            }

                            sightPos.X = (float)Math.Cos(gunRotation);
                            sightPos.Y = (float)Math.Sin(gunRotation);

                            curShot = shootsRockets ? new Rocket(this) : new Bullet(this);
                            // The shot spawns at the muzzle: half the gun sprite's width plus
                            // GUN_ORIGIN out along the gun's direction.
                            curShot.Position = shootPos + (gunSprite.Width / 2 +  Turret.GUN_ORIGIN) * sightPos;
                            curShot.Velocity = (shootsRockets ? Turret.MUZZLE_VELOCITY_ROCKETS : Turret.MUZZLE_VELOCITY) * sightPos;
                            Layer.AddEntity(curShot);

                            // Restarting the cooldown also starts the muzzle-flash and recoil
                            // shown by Draw.
                            this.currentCooldown = this.cooldown;
                        }
                    }
                }
                else
                {
                    goalGunRotation = MathHelper.Pi;
                }
            }
            else
            {
                gunRotation = goalGunRotation = MathHelper.Pi;
            }
        }

        bool CollisionHandler(Geom mine, Geom otherg, ContactList contacts)
        {
            // Only deadly brushes kill. Returning true lets the contact be handled normally in
            // every case.
            if (otherg.Tag is Brush && ((Brush)(otherg.Tag)).Deadly == true)
            {
                Kill();
            }

            return true;
        }

        public override void LoadState(SerializationInfo info, string prefix)
        {
            base.LoadState(info, prefix);

            // The value read here is the one SaveState stored from body.Rotation. OnBirth then
            // copies rotation into the new body, so LoadState must come first. Every key here must
            // match a key in SaveState.
            rotation = (float)info.GetValue(prefix + "rotation", typeof(float));

            massK = (float)info.GetValue(prefix + "massK", typeof(float));
            forceK = (float)info.GetValue(prefix + "forceK", typeof(float));
            dampK = (float)info.GetValue(prefix + "dampK", typeof(float));
            this.mvType = (MoveControlEnum)info.GetValue(prefix + "mvType", typeof(MoveControlEnum));
            // Only gunRotation is restored. goalGunRotation starts at Pi and is worked out again
            // by Think.
            gunRotation = info.GetSingle(prefix + "gunRotation");
            shootsRockets = info.GetBoolean(prefix + "shootsRockets");
            cooldown = info.GetInt32(prefix + "cooldown");

            this.currentCooldown = info.GetInt32(prefix + "currCooldown");
        }

        public override void SaveState(SerializationInfo info, string prefix)
        {
            base.SaveState(info, prefix);
            // Reads body.Rotation, so the turret must have been born before it is saved.
            info.AddValue(prefix + "rotation", body.Rotation);
            info.AddValue(prefix + "massK", massK);
            info.AddValue(prefix + "forceK", forceK);
            info.AddValue(prefix + "dampK", dampK);
            info.AddValue(prefix + "mvType", this.mvType);
            info.AddValue(prefix + "gunRotation", gunRotation);
            info.AddValue(prefix + "shootsRockets", shootsRockets);
            info.AddValue(prefix + "cooldown", cooldown);

            info.AddValue(prefix + "currCooldown", this.currentCooldown);
        }

        #endregion

        #region JobQueueEntity

        protected override bool HandleJob(Job j)
        {

            // Every job goes to the move controller, and its answer says whether the job was
            // handled.
            return mvCtl.HandleJob(j);
        }

        //Move Controller
            
        [EditableProperty]
        public float Mass
        {
            get { return massK; }
            set { massK = value; }
        }

        [EditableProperty]
        public MoveControlEnum MovementController
        {
            get { return mvType; }
            set { mvType = value; }
        }

        [EditableProperty]
        public float ForceConstant
        {
            get { return forceK; }
            set { forceK = value; }
        }

        [EditableProperty]
        public float DampingCoefficient
        {
            get { return dampK; }
            set { dampK = value; }
        }

        #endregion

        #region Drawable

        public override void Draw(Renderer renderer, Camera camera, float parallax, Color tint)
        {
            // Frame 3 shows for the first MUZZLE_FLASH_TICKS ticks after a shot, while
            // currentCooldown is still above cooldown - MUZZLE_FLASH_TICKS; after that frame 2
            // shows. Rocket turrets add ROCKET_FRAME_OFFSET to either frame.
            int frame = (currentCooldown > (cooldown - Turret.MUZZLE_FLASH_TICKS)) ? 3 : 2; //Firing guy
            // Recoil: t = currentCooldown / (cooldown - MUZZLE_FLASH_TICKS), capped at 1. Just
            // after a shot t = 1, so the offset is GUN_ORIGIN_MIN, and it slides back to
            // GUN_ORIGIN as the count reaches 0. If that span is 50 ticks and 25 remain, t = 0.5
            // and the offset is halfway.
            float afterKick = MathHelper.Lerp(Turret.GUN_ORIGIN, Turret.GUN_ORIGIN_MIN, Math.Min(1, (float)currentCooldown / (cooldown - Turret.MUZZLE_FLASH_TICKS)));
            renderer.DrawSprite(gunSprite, this.position, tint, gunRotation,
                                gunSprite.Origin - new Vector2(afterKick, 0), 1f,
                                SpriteEffects.None, 0, frame + (shootsRockets ? Turret.ROCKET_FRAME_OFFSET : 0), camera, parallax, false);

            renderer.DrawSprite(baseSprite, this.position, tint, rotation,
                                baseSprite.Origin, 1f, SpriteEffects.None, 0, BASE_FRAME, camera, parallax, false);

            // The rotor alternates between frames 13 and 15 each tick, using the toggle set in
            // Think.
            frame = (rotoFrame == 0) ? 13 : 15;
            // Offset along the body's up vector (sin r, -cos r) times ROTO_HEIGHT. Since Think
            // keeps rotation at 0, this is (0, -24), straight above the centre.
            Vector2 rotor = new Vector2((float)Math.Sin(rotation) * ROTO_HEIGHT,
                                        -(float)Math.Cos(rotation) * ROTO_HEIGHT);
            renderer.DrawSprite(rotoSprite, this.position + rotor, tint, rotation,
                                rotoSprite.Origin, 1f, SpriteEffects.None, 0, frame, camera, parallax, false);
        }

        #endregion

        #region IRopeable Implementation

        public Body RopeAnchor
        {
            get { return body; }
        }

        #endregion

        #region Content Loading Stuff

        public static void LoadContent()
        {
            // All three sprites are cut from the same texture with different frame sizes.
            Texture2D tex = ApplicationMgr.Instance.LoadContent<Texture2D>(@"Images\en_turrets");
            gunSprite = new AnimatedSprite(tex, 128, 32);
            baseSprite = new AnimatedSprite(tex, 64, 64);
            rotoSprite = new AnimatedSprite(tex, 64, 32);
        }

        #endregion

        #region Type

        [EditableProperty]
        public bool ShootsRockets
        {
            get { return this.shootsRockets; }
            set { this.shootsRockets = value; }
        }

        [EditableProperty]
        public int Cooldown
        {
            get { return this.cooldown; }
            set { this.cooldown = value; }
        }

        #endregion

        #region IAttackable

        /// <summary>
        /// Only explosive crates, the boss eye, and rocket-firing Turrets or RotoTurrets kill this
        /// turret; any other attacker has no effect. Because &amp;&amp; binds tighter than ||, each
        /// type test is paired with its own ShootsRockets check.
        /// </summary>
        public void Attack(Entity attacker)
        {
            //Special cases
            if (attacker is ExplosiveCrate || attacker is BossEye || attacker is Turret && ((Turret)attacker).ShootsRockets ||
                attacker is RotoTurret && ((RotoTurret)attacker).ShootsRockets)
            {
                    Kill(attacker);
            }

        }

        public Body AttackableBody
        {
            get { return body; }
        }

        #endregion

        #region IRayTraceableEntity Implementation

        public Geom RayTraceGeom
        {
            get { return geom; }
        }

        public PhysicsSimulator PSim
        {
            get { return Layer.PhysicsSim; }
        }

        #endregion

        #region IMoveControllable Implementation

        public Body MovingBody
        {
            get { return body; }
        }

        public JobQueueEntity JQEntity
        {
            // The turret is its own job-queue entity, so the controller works on this turret's
            // jobs.
            get { return this; }
        }

        #endregion
    }
}
