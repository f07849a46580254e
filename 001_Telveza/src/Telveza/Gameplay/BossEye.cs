/*
 * Drives the boss eye through the entity lifecycle. OnBirth builds a gravity-free circular body
 * and geom sized by the shared sprite, then hands movement to a waypoint move controller, which
 * also takes every job that reaches HandleJob. Each Think lets the controller step, pins the
 * body's rotation, runs the job queue and counts the blast cooldown down, exploding when the
 * player is close. A deadly brush, an explosive crate or a rocket turret kills it. OnDeath removes
 * its physics and scatters gibs only for a real death outside the editor.
 */
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Enums;
using Telveza.Application;
using Telveza.Audio;
using Telveza.Utilities;
using Telveza.Visual;

namespace Telveza.Gameplay
{
    /// <summary>
    /// The final boss: a floating eye that patrols its move jobs and sets off a blast around
    /// itself whenever the player comes within attackRange. Explosive crates and rockets kill it.
    /// </summary>
    [AutoContentLoader]
    [EntityGroup("Enemies")]
    public class BossEye : AIEntity, IRayTraceableEntity, IRopeable, IAttackable, IMoveControllable
    {
        private const float MASS = 40f;
        private const float FRICTION = 0.7f;
        /// <summary>
        /// Patrol pull and damping; the eye cruises at FORCE_K / DAMP_K = 150 units per second.
        /// </summary>
        private const float FORCE_K = 15000f;
        private const float DAMP_K = 100f;
        private const int COOLDOWN = 120; // ticks between blasts
        private const float BLAST_IMPULSE = 1000f;

        private static AnimatedSprite sprite;

        private MoveController mvCtl;
        /// <summary>
        /// Starts full, so a new eye waits the whole cooldown before its first blast; LoadState
        /// overwrites it with the saved count, so a reload resumes the same countdown.
        /// </summary>
        private int currentCooldown = COOLDOWN;

        public BossEye()
        {
            // Also sets the blast radius, since Think passes attackRange to Explosion.Explode as
            // well as testing distance with it.
            attackRange = 200;
        }

        /// <summary>
        /// Skips the wait before the first blast.
        /// </summary>
        public void DoStuffNow()
        {
            currentCooldown = 0;
        }

        public override void OnBirth()
        {
            PhysicsSimulator sim = Layer.PhysicsSim;
            // The radius is half the sprite width, so LoadContent must have filled the static
            // sprite before any eye is born.
            body = BodyFactory.Instance.CreateCircleBody(sim, sprite.Width / 2, MASS);
            body.IgnoreGravity = true;
            body.Position = position;
            body.LinearVelocity = tveloc;
            geom = GeomFactory.Instance.CreateCircleGeom(sim, body, sprite.Width / 2, 32);
            geom.CollisionCategories = CollisionCategories.Cat4;
            geom.CollidesWith = CollisionCategories.Cat1 | CollisionCategories.Cat3 | CollisionCategories.Cat4 | CollisionCategories.Cat5;
            geom.FrictionCoefficient = FRICTION;
            geom.CollisionHandler = CollisionHandler;
            geom.Tag = this;

            mvCtl = MoveController.construct(this, MoveControlEnum.WaypointPlatform);
            mvCtl.OnBirth();
        }

        public override void OnDeath()
        {
            Layer.PhysicsSim.Remove(body);
            Layer.PhysicsSim.Remove(geom);
            mvCtl.OnDeath();

            // OnDeath also runs when a still-living eye is removed or unloaded; only a kill during
            // play reaches the sound and gibs below.
            if (ApplicationMgr.Instance.EditorMode || IsAlive)
                return;

            AudioMgr.Instance.PlaySound("explode");
            for (int i = 0; i < 5; i++)
            {
                // i % 3 cycles the gib variants 0, 1, 2, 0, 1; each gib's own offset is shifted to
                // the eye's position and its velocity scaled by 40.
                Gib g = new Gib(GibType.GrinderGibs, i % 3);
                g.Position += position;
                g.AttackableBody.LinearVelocity *= 40.0f;
                Layer.AddEntity(g);
            }
        }

        public override void Think()
        {
            mvCtl.PreJobUpdate();
            // Zeroing spin every tick keeps the eye upright however collisions push it.
            body.AngularVelocity = 0;
            body.Rotation = 0;

            ProcessJobs();

            // Counting down before the test lets a blast fire on the tick the count reaches zero,
            // so blasts come exactly COOLDOWN ticks apart.
            if (currentCooldown > 0)
                --currentCooldown;

            Player target = Layer.Player;
            if (IAmEnabled && behavior == Behavior.Killer && target != null && target.IsAlive && currentCooldown == 0 &&
                (target.Position - position).LengthSquared() < attackRange * attackRange)
            {
                Explosion.Explode(this, Layer, position, attackRange, BLAST_IMPULSE);
                currentCooldown = COOLDOWN;
            }
        }

        protected override bool HandleJob(Job j)
        {
            return mvCtl.HandleJob(j);
        }

        private bool CollisionHandler(Geom mine, Geom otherg, ContactList contacts)
        {
            if (otherg.Tag is Brush && ((Brush)otherg.Tag).Deadly)
                Kill();
            // Returning true lets the contact be resolved as usual.
            return true;
        }

        /// <summary>
        /// Its own blasts reach it too, so only other explosive sources count.
        /// </summary>
        public void Attack(Entity attacker)
        {
            if (attacker is ExplosiveCrate || attacker is Turret && (attacker as Turret).ShootsRockets ||
                attacker is RotoTurret && (attacker as RotoTurret).ShootsRockets)
            {
                Kill(attacker);
            }
        }

        public override void Draw(Renderer renderer, Camera camera, float parallax, Color tint)
        {
            renderer.DrawSprite(sprite, position, tint, rotation, sprite.Origin, 1.0f, SpriteEffects.None, 0, 0, camera, parallax, false);
        }

        public override void LoadState(SerializationInfo info, string prefix)
        {
            base.LoadState(info, prefix);
            currentCooldown = info.GetInt32(prefix + "currCooldown");
        }

        public override void SaveState(SerializationInfo info, string prefix)
        {
            base.SaveState(info, prefix);
            info.AddValue(prefix + "currCooldown", currentCooldown);
        }

        public static void LoadContent()
        {
            Texture2D tex = ApplicationMgr.Instance.LoadContent<Texture2D>(@"Images\en_boss_eye");
            sprite = new AnimatedSprite(tex, 128, 128);
        }

        public Geom RayTraceGeom { get { return geom; } }
        public Body RopeAnchor { get { return body; } }

        #region IMoveControllable Members

        public PhysicsSimulator PSim { get { return Layer.PhysicsSim; } }
        public Body MovingBody { get { return body; } }
        public JobQueueEntity JQEntity { get { return this; } }
        public float ForceConstant { get { return FORCE_K; } }
        public float DampingCoefficient { get { return DAMP_K; } }

        #endregion
    }
}
