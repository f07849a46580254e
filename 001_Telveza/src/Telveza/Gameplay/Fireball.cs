/*
 * Editor-placed spawner that launches a physics fireball in a random direction inside an upward
 * cone, once every coolLim+1 Think calls while the player is within 1500 units. The nested F class
 * is the projectile. Its OnBirth builds a circular Farseer body and geom plus a 25-particle trail
 * that uses F itself as emitter and updater, and each Think copies the body position back. Its
 * collision handler breaks ropes, attacks attackable entities in the spawner's name, and otherwise
 * bounces or dies. Saved state keeps the spawner's settings but not its live cooldown.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Interfaces;
using FarseerGames.FarseerPhysics.Enums;
using Telveza.Application;
using Telveza.Visual;
using Telveza.Utilities;

namespace Telveza.Gameplay
{
    [AutoContentLoader()]
    [EntityGroup("Enemies")]
    public class Fireball : Entity
    {
        /// <summary>
        /// Used only for the editor marker, multiplied by the draw tint.
        /// </summary>
        static Color SPOTCOLOR = new Color(255, 255, 0, 128);
        static Texture2D texture = null;
        static AnimatedSprite plainSprite = null;

        public static void LoadContent()
        {
            // texture sets the scale of the editor marker and is also used for the fireball sprite
            // and its particles. plainSprite is loaded only in editor mode, which is the only mode
            // in which the spawner draws.
            texture = ApplicationMgr.Instance.LoadContent<Texture2D>("Images\\fx_explosion");
            if(ApplicationMgr.Instance.EditorMode)
            {
                Texture2D dev_white = ApplicationMgr.Instance.LoadContent<Texture2D>("Images\\dev_white");
                plainSprite = new AnimatedSprite(dev_white, 8, 8);
            }
        }

        float fireVel = 400;
        /// <summary>
        /// Stored in radians; 45 degrees is about 0.785. The editor sees it in degrees through
        /// SpreadAngle.
        /// </summary>
        double spread = (45*Math.PI/180.0);
        /// <summary>
        /// coolLim is the reset value and cooldown is the live countdown. With coolLim 100, shots
        /// come 101 Think calls apart, because the firing tick itself sets the count to 100.
        /// </summary>
        int coolLim = 100;
        int cooldown = 0;

        /// <summary>
        /// cooldown is not restored, so after a load it is 0 and the spawner fires on its first
        /// Think with the player in range.
        /// </summary>
        public override void LoadState(SerializationInfo info, string prefix)
        {
            position = (Vector2)info.GetValue(prefix + "position", typeof(Vector2));
            fireVel = (float)info.GetValue(prefix + "fireVel", typeof(float));
            spread = (double)info.GetValue(prefix + "spread", typeof(double));
            coolLim = (int)info.GetValue(prefix + "coolLim", typeof(int));
        }

        public override void SaveState(SerializationInfo info, string prefix)
        {
            info.AddValue(prefix + "position", position);
            info.AddValue(prefix + "fireVel", fireVel);
            info.AddValue(prefix + "spread", spread);
            info.AddValue(prefix + "coolLim", coolLim);
        }

        public override void Think()
        {
            if (ApplicationMgr.Instance.EditorMode) return;

            Player player = Layer.Player;
            // Compares squared distance to avoid a square root; the limit is 1500 units.
            if (player == null || (position - player.Position).LengthSquared() > (1500 * 1500)) return;

            if (cooldown == 0)
            {
                cooldown = coolLim;
                F f = new F(this);
                f.Position = position;
                // NextDouble is in [0,1), so the angle falls in [-pi/2 - spread/2, -pi/2 +
                // spread/2). With 45 degrees that is -112.5 to -67.5 degrees, a cone around -90
                // degrees, which points up because F's bounce code treats positive Y as downward.
                double angle = spread * ApplicationMgr.Instance.Random.NextDouble() - (spread / 2 + Math.PI / 2);
                Vector2 velocity;
                velocity.X = fireVel * (float)Math.Cos(angle);
                velocity.Y = fireVel * (float)Math.Sin(angle);
                // The Velocity setter only stores tveloc; F's OnBirth copies it into the body, so
                // it must be set before the entity is born.
                f.Velocity = velocity;
                Layer.AddEntity(f);
            }
            else cooldown -= 1;
        }

        #region EditableProperty

        [EditableProperty()]
        public float FireVelocity
        {
            get
            {
                return fireVel;
            }
            set
            {
                fireVel = value;
            }
        }

        [EditableProperty()]
        public double SpreadAngle
        {
            get
            {
                // Converts between the stored radians and the degrees shown in the editor, e.g. 45
                // becomes about 0.785 and back.
                return spread * 180 / Math.PI;
            }
            set
            {
                spread = value * Math.PI / 180;
            }
        }

        [EditableProperty()]
        public int Cooldown
        {
            get
            {
                return coolLim;
            }
            set
            {
                coolLim = value;
            }
        }

        #endregion

        public override void Draw(Renderer renderer, Camera camera, float parallax, Color tint)
        {
            // Outside editor mode the spawner draws nothing; only its fireballs are visible.
            if (ApplicationMgr.Instance.EditorMode)
            {
                Color spotColor = new Color(SPOTCOLOR.ToVector4() * tint.ToVector4());
                // Scales the marker by the fireball texture's size over the marker sprite's size,
                // so it covers about one fireball's footprint.
                renderer.DrawSprite(plainSprite, position, spotColor,
                    rotation, plainSprite.Origin,
                    new Vector2((float)(texture.Width / plainSprite.Width),
                                (float)(texture.Height / plainSprite.Height)),
                    SpriteEffects.None, 0, 0, camera, parallax,
                    false);
            }
        }

        /// <summary>
        /// Projectile spawned by Fireball. p is the spawning Fireball; it is passed as the attacker
        /// when this hits something and is saved by its layer ID.
        /// </summary>
        class F : PhysicalEntity, IRayTraceableEntity, IAttackable, IPlayerAttackable, IParticleEmitter, IParticleUpdater
        {
            private const float MILLIS_PER_PARTICLE = 100;
            private const int NPARTICLES = 25;
            private const float WEIGHT = 7;     // Kg
            private const float MAX_LIFE = 1000; // Millis
            private const float BIRTH_SPEED = 0.04f; // Meters per second
            private const float BIRTH_ANGVEL = 0.01f; // radians per second
            ParticleSystem particleSystem = null;
            float timeTillEmit = 0;
            private const float RADIUS = 32f;
            Fireball p;

            public F()
            {
            }

            public F(Fireball parent)
            {
                p = parent;
            }

            /// <summary>
            /// The parent is resolved through the layer by its saved ID. That Fireball must
            /// therefore be present in this layer under the same ID when this runs.
            /// </summary>
            public override void LoadState(SerializationInfo info, string prefix)
            {
                base.LoadState(info, prefix);
                p = (Fireball)Layer.GetEntity((int)info.GetValue(prefix + "parent", typeof(int)));
            }

            public override void SaveState(SerializationInfo info, string prefix)
            {
                base.SaveState(info, prefix);
                info.AddValue(prefix + "parent", p.LayerID);

            }

            public override void Think()
            {
                // Keeps position in step with where Farseer moved the body, for Draw and Emit.
                // particleSystem only exists after OnBirth, so Think and Draw depend on it having
                // run.
                position = body.Position;
                particleSystem.Update(ApplicationMgr.Instance.DT);
            }

            public override void Draw(Renderer renderer, Camera camera, float parallax, Color tint)
            {
                // A scale of RADIUS*2/texture.Width makes the sprite 64 units wide, the diameter
                // of the collision circle.
                renderer.DrawSprite(texture, Position, tint,
                    rotation, new Vector2(texture.Width / 2, texture.Height / 2),
                    RADIUS * 2.0f / texture.Width,
                    SpriteEffects.None, 0, camera, parallax,
                    false);
                particleSystem.Draw(renderer, camera, parallax);
            }

            #region IParticleEmitter Members

            /// <summary>
            /// Inside this method the parameter p is the particle and hides the parent field p.
            /// Each emitted particle spends 100 from the timeTillEmit accumulator.
            /// </summary>
            public void Emit(ref Particle p)
            {
                Random rand = ApplicationMgr.Instance.Random;
                p.pos = Position;
                p.rot = (float)(2.0 * Math.PI * rand.NextDouble());
                p.angvel = BIRTH_ANGVEL * (float)(2.0 * rand.NextDouble() - 1.0);
                p.vel = BIRTH_SPEED * new Vector2(2.0f * (float)rand.NextDouble() - 1.0f, 2.0f * (float)rand.NextDouble() - 1.0f);
                p.color = Color.White;
                p.size = RADIUS * 2f;
                p.mass = 1;
                timeTillEmit -= MILLIS_PER_PARTICLE;
            }

            public Vector2 Velocity
            {
                set
                {
                    tveloc = value;
                }
            }

            public bool CanEmit
            {
                get
                {
                    // Update adds DT and each Emit subtracts 100, so emission is paced at one
                    // particle per 100 of accumulated DT. Any remainder carries over to the next
                    // frame.
                    return timeTillEmit >= MILLIS_PER_PARTICLE;
                }
            }

            #endregion

            #region IParticleUpdater Members

            public void UpdateParticle(ref Particle p)
            {
                // Alpha fades linearly with life, e.g. life 250 gives 255*0.75, which is byte 191.
                // Past 1000 the particle is marked dead.
                if (p.life > MAX_LIFE)
                    p.alive = false;
                p.color = new Color(
                    255,
                    255,
                    255,
                    (byte)(255f * ((MAX_LIFE - p.life) / MAX_LIFE)));
            }

            public void Update(float dtMillis)
            {
                timeTillEmit += ApplicationMgr.Instance.DT;
            }

            #endregion

            public override void OnBirth()
            {
                // Physics objects are built here rather than in the constructor, so the position
                // and Velocity the spawner set beforehand are the ones applied.
                body = BodyFactory.Instance.CreateCircleBody(RADIUS, 5);
                body.Position = position;
                body.LinearVelocity = tveloc;
                geom = GeomFactory.Instance.CreateCircleGeom(body, RADIUS, 20);
                geom.CollisionCategories = CollisionCategories.Cat4;
                geom.CollidesWith = CollisionCategories.Cat1 |
                    CollisionCategories.Cat2 |
                    CollisionCategories.Cat3 |
                    CollisionCategories.Cat4 |
                    CollisionCategories.Cat5;
                geom.CollisionHandler = new Geom.CollisionHandlerDelegate(CollisionHandler);
                geom.Tag = this;
                particleSystem = new ParticleSystem(NPARTICLES);
                particleSystem.Emitters.Add(this);
                particleSystem.Updaters.Add(this);
                particleSystem.Texture = texture;
                // Particles draw with additive blending using the same explosion texture.
                particleSystem.Additive = true;
                Layer.PhysicsSim.Add(body);
                Layer.PhysicsSim.Add(geom);
            }

            public override void OnDeath()
            {
                Layer.PhysicsSim.Remove(body);
                Layer.PhysicsSim.Remove(geom);
            }

            #region IRayTraceableEntity Members

            public Body RopeAnchor
            {
                get { return body; }
            }

            public Geom RayTraceGeom
            {
                get { return geom; }
            }

            #endregion

            private bool CollisionHandler(Geom geom1, Geom geom2, ContactList contacts)
            {
                // Treats geom2 as the other party and casts its Tag to Entity.
                Entity entity = (Entity)geom2.Tag;

                // Ropes are broken and ignored. Attackables are attacked with the parent Fireball
                // as attacker; another fireball ignores that, see Attack. Anything else takes the
                // bounce logic below.
                if(entity is Rope)
                {
                    ((Rope)entity).Break(geom2);
                    // Returning false makes Farseer skip this contact, so the ball passes through
                    // the rope it just broke.
                    return false;
                }
                else if (entity is IAttackable)
                {
                    (entity as IAttackable).Attack(p);
                }
                else
                {
                    // Only downward motion (Y >= 0) is handled here; upward contacts get the
                    // normal physics response. Against a Brush with downward speed under 100 the
                    // ball dies. Otherwise Y is flipped and scaled by 0.8, e.g. 300 becomes -240.
                    Vector2 velocity = body.LinearVelocity;

                    // Downward:
                    if (velocity.Y >= 0)
                    {
                        // If the ball has lost enough juice, kill it:
                        if ((velocity.Y < 100) && (entity is Brush))
                            Kill();

                        // If not, then bounce it away:
                        else
                        {
                            velocity.Y = velocity.Y * -0.8f;
                            body.LinearVelocity = velocity;
                        }
                    }
                }
                return true;
            }

            #region IAttackable Members

            public Body AttackableBody
            {
                get { return body; }
            }

            public void Attack(Entity killa)
            {
                // Attacks from a Fireball or a Grinder are ignored, so fireballs survive touching
                // each other and grinders. Any other attacker kills this fireball.
                if (killa is Fireball || killa is Grinder)
                    return;
                Kill(killa);
            }

            #endregion
        }
    }
}
