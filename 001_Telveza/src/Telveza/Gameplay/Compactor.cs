/*
 * An enemy that patrols sideways: a physics body pushed by a constant horizontal force, with two
 * spinning circular grinders kept at fixed offsets above its ends. Think copies the body position,
 * cancels upward movement, moves the grinders with the body, caps speed, then casts rays ahead for
 * floor and walls to decide when to turn. The static LoadContent must run before any constructor,
 * which sizes bodies from the sprites. OnBirth places everything, creates two Blade entities that
 * expose the grinders, and adds all physics objects to the simulation; OnDeath removes the same
 * set. Grinder contacts attack whatever they touch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Runtime.Serialization;
using Telveza.Utilities;
using Telveza.Visual;

namespace Telveza.Gameplay
{
    [AutoContentLoader]
    [EntityGroup("Enemies")]
    public class Compactor : PhysicalEntity, IRayTraceableEntity, IAttackable, IRopeable
    {
        /// <summary>
        /// Extra reach added to the floor and wall rays in Think, so scenery up to 5 units past the
        /// body's edge still counts as hit.
        /// </summary>
        private const float TRACE_OFFSET = 5f;
        /// <summary>
        /// Invisible stand-alone entity for one grinder. It owns no physics objects. It returns the
        /// grinder body and geom that OnBirth assigns, so the grinder can be ray-traced and roped.
        /// It kills itself once its owning Compactor dies.
        /// </summary>
        private class Blade : Entity, IRayTraceableEntity, IRopeable
        {
            private Compactor parent;
            public Body body;
            public Geom geom;
                        
            public Blade() { }
            public Blade(Compactor p)
            {
                parent = p;
            }

            public override void Think()
            {
                // Checked every tick, so a blade outlives its parent by at most one Think.
                if (!parent.IsAlive)
                    this.Kill();
            }
            /// <summary>
            /// Left empty because the Compactor draws the grinder sprites itself.
            /// </summary>
            public override void Draw(Visual.Renderer renderer, Visual.Camera camera, float parallax, Color tint)
            {
                
            }

            public override void LoadState(System.Runtime.Serialization.SerializationInfo info, string prefix)
            {
                // Resolves the owner from the layer ID that SaveState wrote.
                parent = (Compactor)this.Layer.GetEntity((int)info.GetValue(prefix + "parent", typeof(int)));
            }

            public override void SaveState(System.Runtime.Serialization.SerializationInfo info, string prefix)
            {
                info.AddValue(prefix + "parent", parent.LayerID);
            }

            public Geom RayTraceGeom
            {
                get { return geom; }
            }

            /// <summary>
            /// Ropes attach to the grinder body itself.
            /// </summary>
            public Body RopeAnchor
            {
                get
                {
                    return body;
                }
            }
        }

        /// <summary>
        /// Mass of the main body. BASE_FORCE is the horizontal push that Think gives the controller
        /// every tick.
        /// </summary>
        private const float WEIGHT = 30f;
        private const float BASE_FORCE = 100000f;

        /// <summary>
        /// Added to the sprite height for the collision box. With the 96-tall sprite, the box is
        /// 128 tall.
        /// </summary>
        private const float FLOAT_HEIGHT = 32f;

        private const float GRINDER_WEIGHT = 1000f;

        private const float WHEEL_RADIUS = 24f;
        /// <summary>
        /// Negative Y puts the grinders above the centre, because Think probes for floor with a +Y
        /// ray. GRIND_XOFFSET sets them 72 units either side.
        /// </summary>
        private const float GRIND_HEIGHT = -28f;

        private const float GRIND_XOFFSET = 72f;

        /// <summary>
        /// Shared by all instances and set in LoadContent: height = 96 + 32 = 128 and length = 192.
        /// They size the probe rays and the wheel layout.
        /// </summary>
        private static int height;
        private static int length;

        /// <summary>
        /// Wheels are only drawn; they have no physics bodies.
        /// </summary>
        private const int NUM_WHEELS = 3;
        private const float WHEEL_OFFSET = 12f;

        private bool facingLeft = false;
        private Blade blade1;
        private Blade blade2;
        private Body grindBody1, grindBody2;
        private Geom grindGeom1, grindGeom2;
        /// <summary>
        /// Grinder angular speed. The two grinders spin at +rotrate and -rotrate, in opposite
        /// directions.
        /// </summary>
        private float rotrate = 4f;
        /// <summary>
        /// Upper limit on the body's linear speed, enforced in Think.
        /// </summary>
        private float speed = 100f;

        /// <summary>
        /// Set by OnBirth. Before that, Draw places the grinders at computed offsets, because the
        /// grinder bodies have not been positioned yet.
        /// </summary>
        private bool born = false;

        /// <summary>
        /// Position from the previous tick. It drives wheel rotation and is used to undo upward
        /// motion.
        /// </summary>
        Vector2 previousPosition;
        float wheelRotation = 0;

        /// <summary>
        /// Wraps the main body. Think sets its force each tick, and OnBirth and OnDeath add it to
        /// and remove it from the simulation.
        /// </summary>
        SimpleController controller;

        static AnimatedSprite sprBody;
        static AnimatedSprite sprWheel;
        static AnimatedSprite sprGrind;

        public Compactor()
        {
            // Reads sprBody, so LoadContent must have run first.
            body = BodyFactory.Instance.CreateRectangleBody(sprBody.Width, sprBody.Height+FLOAT_HEIGHT, WEIGHT);
            geom = GeomFactory.Instance.CreateRectangleGeom(body, sprBody.Width, sprBody.Height+FLOAT_HEIGHT);

            controller = new SimpleController(body);

            geom.Tag = this;
            // The main geom touches only scenery. Zero friction lets the constant force slide it
            // along the floor.
            geom.CollisionCategories = Layer.Categories.Enemies;
            geom.CollidesWith = Layer.Categories.Scenery;
            geom.FrictionCoefficient = 0f;

            grindBody1 = BodyFactory.Instance.CreateRectangleBody(sprGrind.Width, sprGrind.Height, GRINDER_WEIGHT);
            // A circle with radius half the grinder width (64), built from 32 edge points, on a
            // rectangular body.
            grindGeom1 = GeomFactory.Instance.CreateCircleGeom(grindBody1, sprGrind.Width / 2, 32);
            grindGeom1.Tag = this;
            grindGeom1.CollisionCategories = Layer.Categories.Env1;
            // Grinders touch players, scenery, blockades, enemies and neutral objects, and route
            // every contact through CollisionHandler.
            grindGeom1.CollidesWith = Layer.Categories.Player | Layer.Categories.Scenery | Layer.Categories.PlaceableBlockade | Layer.Categories.Enemies | Layer.Categories.Neutral;
            grindGeom1.CollisionHandler = CollisionHandler;

            grindBody2 = BodyFactory.Instance.CreateRectangleBody(sprGrind.Width, sprGrind.Height, GRINDER_WEIGHT);
            grindGeom2 = GeomFactory.Instance.CreateCircleGeom(grindBody2, sprGrind.Width / 2, 32);
            grindGeom2.Tag = this;
            grindGeom2.CollisionCategories = Layer.Categories.Env1;
            grindGeom2.CollidesWith = Layer.Categories.Player | Layer.Categories.Scenery | Layer.Categories.PlaceableBlockade | Layer.Categories.Enemies | Layer.Categories.Neutral;
            grindGeom2.CollisionHandler = CollisionHandler;
        }

        public override void Think()
        {
            // The physics body is authoritative; the entity position follows it.
            position = body.Position;
            float off = position.X - previousPosition.X;
            float del_y = position.Y - previousPosition.Y;
            // Rolling distance divided by radius gives radians: moving 24 units right adds 1
            // radian, and moving left turns the wheels back.
            wheelRotation += off / WHEEL_RADIUS;
            // A negative Y change is upward movement. Restoring the old Y lets the body fall but
            // never rise.
            if (del_y < 0)
            {
                position.Y = previousPosition.Y;
                body.Position = position;
            }
            // Stored after any correction, so a cancelled rise is not counted again next tick.
            previousPosition = position;

            // The velocity is copied and then the position is overwritten, so the grinders stay
            // rigidly at their offsets whatever they collide with.
            grindBody1.LinearVelocity = body.LinearVelocity;
            grindBody2.LinearVelocity = body.LinearVelocity;

            grindBody1.Position = position + new Vector2(-GRIND_XOFFSET, GRIND_HEIGHT);
            grindBody2.Position = position + new Vector2(GRIND_XOFFSET, GRIND_HEIGHT);

            // Reassigned every tick, so contacts cannot slow the spin for long.
            grindBody1.AngularVelocity = rotrate;
            grindBody2.AngularVelocity = -rotrate;

            // In the editor the grinders still follow and spin, but the speed cap, force update
            // and turning are skipped.
            if (Telveza.Application.ApplicationMgr.Instance.EditorMode)
                return;

            Vector2 myvel = body.LinearVelocity;
            // Example: a velocity of (300, 400) has length 500, which exceeds 100, so it becomes
            // (0.6, 0.8) × 100 = (60, 80).
            if (myvel.Length() > speed)
            {
                myvel.Normalize();
                myvel *= speed;
                body.LinearVelocity = myvel;
            }

            Vector2 force = Vector2.Zero;
            float multiplier = BASE_FORCE;

            // The push is horizontal only; its sign follows the facing direction.
            force.X = facingLeft ? -multiplier : multiplier;
            controller.force = force;

            Entity intersect;
            float interFrac;
            // If this block turns the body right, the right-hand block below also runs this tick.
            // When both sides fail, it flips back to facing left.
            if (facingLeft)
            {
                Vector2 point = position;
                // The probe point is 96 + 10 = 106 units left of centre, just beyond the leading
                // edge.
                point.X -= length / 2 + 10f;
                // Check for a platform below.
                this.Layer.Intersect(point, new Vector2(0, 1), Layer.Categories.Scenery, height / 2 + TRACE_OFFSET, out intersect, out interFrac);
                // The ray reaches 64 + 5 = 69 units down. "down" is true when the reported value
                // falls within that reach.
                bool down = interFrac <= height / 2 + TRACE_OFFSET;

                // If there's nothing below, or there is an obstacle in the way, head back.
                if (!down)
                {
                    facingLeft = false;
                }

                point = position;
                // The wall ray starts 96/2 − 10 = 38 units below the centre, near the lower part
                // of the sprite.
                point.Y += (sprBody.Height / 2) - 10;
                // Cast from the centre line for 96 + 5 = 101 units, so it reaches 5 units past the
                // left edge.
                this.Layer.Intersect(point, new Vector2(-1, 0), Layer.Categories.Scenery, length / 2 + TRACE_OFFSET, out intersect, out interFrac);
                bool blocked = interFrac <= (length / 2 + TRACE_OFFSET);

                if (blocked)
                {
                    facingLeft = false;
                }
            }

            if (!facingLeft)
            {
                Vector2 point = position;
                // Mirror of the left-hand checks, probing 106 units right of centre.
                point.X += length / 2 + 10f;
                // Check for a platform below.
                this.Layer.Intersect(point, new Vector2(0, 1), Layer.Categories.Scenery, height / 2 + TRACE_OFFSET, out intersect, out interFrac);
                bool down = interFrac <= height / 2 + TRACE_OFFSET;

                // If there's nothing below, or there is an obstacle in the way, head back.
                if (!down)
                {
                    facingLeft = true;
                }

                point = position;
                point.Y += (sprBody.Height / 2) - 10;
                this.Layer.Intersect(point, new Vector2(1, 0), Layer.Categories.Scenery, length / 2 + TRACE_OFFSET, out intersect, out interFrac);
                bool blocked = interFrac <= (length / 2 + TRACE_OFFSET);

                if (blocked)
                {
                    facingLeft = true;
                }
            }
        }

        public override void Draw(Visual.Renderer renderer, Visual.Camera camera, float parallax, Color tint)
        {
            // After birth, the grinders are drawn at their physics positions with their spin.
            // Before birth, they are drawn at fixed offsets with no rotation.
            if (born)
            {
                renderer.DrawSprite(sprGrind, grindBody1.Position, tint, grindBody1.Rotation, sprGrind.Origin, 1f, SpriteEffects.None, 0f, 1, camera, parallax);
                renderer.DrawSprite(sprGrind, grindBody2.Position, tint, grindBody2.Rotation, sprGrind.Origin, 1f, SpriteEffects.None, 0f, 1, camera, parallax);
            }
            else
            {
                renderer.DrawSprite(sprGrind, position + new Vector2(-GRIND_XOFFSET, GRIND_HEIGHT), tint, 0f, sprGrind.Origin, 1f, SpriteEffects.None, 0f, 1, camera, parallax);
                renderer.DrawSprite(sprGrind, position + new Vector2(GRIND_XOFFSET, GRIND_HEIGHT), tint, 0f, sprGrind.Origin, 1f, SpriteEffects.None, 0f, 1, camera, parallax);
            }
            renderer.DrawSprite(sprBody, position, tint, 0f, sprBody.Origin, 1f, SpriteEffects.None, 0f, 0, camera, parallax);
            // 192 − 24 = 168 units are split into 56 per wheel. With the 12-unit start offset, the
            // wheel centres land at −56, 0 and +56 from the body centre, 40 units below it.
            float wheelSpace = length - WHEEL_RADIUS;
            float spacePerWheel = wheelSpace / NUM_WHEELS;
            for (int i = 0; i < NUM_WHEELS; i++)
            {
                float x = Position.X - length / 2 + WHEEL_OFFSET;
                x += (0.5f + i) * spacePerWheel; //It will seem more like they're evenly spaced if we start at 0.5, .5 spaces from either end.
                float y = Position.Y + (height / 2) - WHEEL_RADIUS;
                renderer.DrawSprite(sprWheel, new Vector2(x, y), tint, wheelRotation, sprWheel.Origin, 1f, SpriteEffects.None, 0f, 9, camera, parallax);
            }
        }

        public override void OnBirth()
        {
            this.born = true;
            // Pushes the entity position, from placement or LoadState, into the body.
            body.Position = position;
            // Reset so the first Think sees no jump, which would spin the wheels or look like a
            // rise.
            previousPosition = position;

            grindBody1.Position = position + new Vector2(-GRIND_XOFFSET, GRIND_HEIGHT);
            grindBody2.Position = position + new Vector2(GRIND_XOFFSET, GRIND_HEIGHT);

            // Blades are created only once. After LoadState they are already restored from the
            // layer, so no duplicates are added.
            if (blade1 == null)
            {
                blade1 = new Blade(this);
                blade2 = new Blade(this);
                // Parked at LIMBO with empty names; only their exposed body and geom matter.
                blade1.Position = GameUnits.LIMBO;
                blade2.Position = GameUnits.LIMBO;
                blade1.Name = "";
                blade2.Name = "";
                this.Layer.AddEntity(blade1);
                this.Layer.AddEntity(blade2);
            }

            // Reassigned on every birth, because the grinder objects belong to this instance.
            blade1.body = grindBody1;
            blade1.geom = grindGeom1;
            blade2.body = grindBody2;
            blade2.geom = grindGeom2;

            // These seven objects are exactly the set that OnDeath removes.
            this.Layer.PhysicsSim.Add(body);
            this.Layer.PhysicsSim.Add(geom);
            this.Layer.PhysicsSim.Add(grindBody1);
            this.Layer.PhysicsSim.Add(grindBody2);
            this.Layer.PhysicsSim.Add(grindGeom1);
            this.Layer.PhysicsSim.Add(grindGeom2);
            this.Layer.PhysicsSim.Add(controller);
        }


        public override void OnDeath()
        {
            this.Layer.PhysicsSim.Remove(body);
            this.Layer.PhysicsSim.Remove(geom);
            this.Layer.PhysicsSim.Remove(grindBody1);
            this.Layer.PhysicsSim.Remove(grindBody2);
            this.Layer.PhysicsSim.Remove(grindGeom1);
            this.Layer.PhysicsSim.Remove(grindGeom2);
            this.Layer.PhysicsSim.Remove(controller);
        }


        public override void LoadState(SerializationInfo info, string prefix)
        {
            // Restores the body position that SaveState saved; OnBirth then copies it back into
            // the body.
            this.position = (Vector2)info.GetValue(prefix + "position", typeof(Vector2));
            this.rotrate = (float)info.GetValue(prefix + "rotrate", typeof(float));
            this.speed = info.GetSingle(prefix + "speed");
            // Blades are looked up by the layer IDs saved in SaveState, so they must exist in the
            // same layer.
            this.blade1 = (Blade)this.Layer.GetEntity((int)info.GetValue(prefix+"blade1",typeof(int)));
            this.blade2 = (Blade)this.Layer.GetEntity((int)info.GetValue(prefix + "blade2", typeof(int)));
        }

        public override void SaveState(SerializationInfo info, string prefix)
        {
            info.AddValue(prefix + "position", body.Position);
            info.AddValue(prefix + "rotrate", rotrate);
            info.AddValue(prefix + "speed", speed);
            info.AddValue(prefix + "blade1", blade1.LayerID);
            info.AddValue(prefix + "blade2", blade2.LayerID);
        }

        #region Properties

        public Body RopeAnchor
        {
            get
            {
                // Returns null, so the main body offers no anchor; ropes can attach only to a
                // Blade's grinder body.
                return null;
            }
        }
        public Geom RayTraceGeom
        {
            get { return geom; }
        }
        [EditableProperty]
        public float GrindRate
        {
            get { return rotrate; }
            set { rotrate = value; }
        }
        [EditableProperty]
        public float Speed
        {
            get { return speed; }
            set { speed = value; }
        }
        #endregion

        public static void LoadContent()
        {
            Texture2D compactor = Telveza.Application.ApplicationMgr.Instance.LoadContent<Texture2D>(@"Images\en_compactor");
            Texture2D grinder = Telveza.Application.ApplicationMgr.Instance.LoadContent<Texture2D>(@"Images\en_grinder");

            // The body and the wheels are cut from the same texture, with frame sizes of 192×96
            // and 48×48.
            sprBody = new AnimatedSprite(compactor, 192, 96);
            sprGrind = new AnimatedSprite(grinder, 128, 128);
            sprWheel = new AnimatedSprite(compactor, 48, 48);

            height = sprBody.Height + (int)FLOAT_HEIGHT;
            length = sprBody.Width;
        }

        public void Attack(Entity attacker)
        {
            // Only explosive crates, BossEye, or turrets that shoot rockets destroy it. Any other
            // attacker, including another Compactor's grinder, has no effect.
            if (attacker is ExplosiveCrate || attacker is BossEye
                || (attacker is Turret && (attacker as Turret).ShootsRockets)
                || (attacker is RotoTurret && (attacker as RotoTurret).ShootsRockets)
                )
            {
                for (int i = 0; i < 5; i++)
                {
                    // Five gibs using variants 0, 1, 2, 0, 1, each moved to this position and
                    // flung at 40 times its velocity.
                    Gib gib = new Gib(GibType.GrinderGibs, i % 3);
                    gib.Position += position;
                    gib.AttackableBody.LinearVelocity *= 40f;
                    Layer.AddEntity(gib);
                }
                Kill(attacker);
            }
        }

        //Ignore the obvious fact that they use the same collision handler but have two different meanings when you consider the context outside the class.
        private bool CollisionHandler(Geom mine, Geom otherg, ContactList contacts)
        {
            // Ignores contacts with its own geoms, such as the other grinder.
            if (otherg.Tag == this) return false;
            // Any attackable thing that is touched is attacked with this Compactor as the
            // attacker. Returning true keeps the contact physical.
            if (otherg.Tag is IAttackable)
            {
                ((IAttackable)otherg.Tag).Attack(this);
                return true;
            }
            return true;
        }
    }
}
