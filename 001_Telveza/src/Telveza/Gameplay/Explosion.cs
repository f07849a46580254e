/*
 * Blast logic plus its visual effect. Explode pushes and attacks each live entity inside the
 * radius that has an unblocked line back to the origin, then adds an Explosion entity there. That
 * entity is its own particle emitter and updater: it emits up to MAX_EMISSION particles as frame
 * time accumulates, fades each over MAX_LIFE, and kills itself once all are emitted and none
 * remain. LoadContent must run first, because the constructor and Emit read the static sprite and
 * random.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Telveza.Visual;
using Telveza.Application;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Enums;

using System.Runtime.Serialization;
using Telveza.Utilities;

namespace Telveza.Gameplay
{
    [AutoContentLoader]
    public class Explosion : Entity, IParticleEmitter, IParticleUpdater
    {
        protected const int MAX_EMISSION = 20;
        protected const float MAX_LIFE = 400.0f;
        protected const float BIRTH_SPEED = 0.2f;
        protected const float BIRTH_ANGVEL = 0.01f;
        protected const float MS_PER_EMIT = 1.0f;

        protected int emitted = 0;
        protected float msPassed = 0.0f;

        protected ParticleSystem particleSystem;

        protected static Texture2D sprite;
        protected static Random random;

        public static void Explode(Entity exploder, Layer layer, Vector2 origin, float radius, float impulse)
        {
            float rSq = radius * radius;

            // The loop runs over a copy, so entities added or removed during Attack don't
            // invalidate the enumeration.
            List<Entity> entities = new List<Entity>(layer.NonBrushEntities);
            foreach (Entity ent in entities)
            {
                Vector2 diff = ent.Position - origin;
                // Squared distances reject far entities without a square root; an entity exactly
                // at the radius is excluded.
                if (!ent.IsAlive || diff.LengthSquared() >= rSq)
                    continue;

                // Force falls linearly from impulse at the origin to zero at the radius; with
                // radius 200 and impulse 1000, an entity 50 away gets 750.
                float force = MathHelper.Lerp(impulse, 0.0f, diff.Length() / radius);
                float dist = diff.Length();
                diff.Normalize();

                // check line of sight with the explosion.
                Entity blocked;
                float hitDist;
                // A ray cast back from the entity toward the origin; a hit more than one unit short
                // of the origin means the blast is blocked, while a wall the origin lies on is not.
                if (dist > 0.0f && layer.Intersect(ent.Position, -diff, CollisionCategories.Cat1, dist, out blocked, out hitDist)
                    && hitDist < dist - 1.0f)
                    continue;

                // An entity exactly on the origin has no direction, so it skips both the ray test
                // and the push but is still attacked.
                if (dist > 0.0f && ent is PhysicalEntity)
                {
                    PhysicalEntity physEnt = ent as PhysicalEntity;
                    // The push changes velocity by force divided by mass, so heavier bodies move
                    // less; entities without a grab body get no push.
                    if (physEnt.GrabBody != null)
                        physEnt.GrabBody.LinearVelocity += diff * force / (physEnt.GrabBody.Mass);
                }

               if (ent is IAttackable)
                    (ent as IAttackable).Attack(exploder);
            }

            Explosion exp = new Explosion();
            exp.Position = origin;
            layer.AddEntity(exp);
        }

        public Explosion()
        {
            particleSystem = new ParticleSystem(MAX_EMISSION);
            particleSystem.Emitters.Add(this);
            particleSystem.Updaters.Add(this);
            particleSystem.Texture = sprite;
            particleSystem.Additive = false;
        }

        public override void OnBirth()
        {
        }

        public override void OnDeath()
        {
        }

        public override void LoadState(SerializationInfo info, string prefix)
        {
        }

        public override void SaveState(SerializationInfo info, string prefix)
        {
        }

        public override void Draw(Renderer renderer, Camera camera, float parallax, Color tint)
        {
            this.particleSystem.Draw(renderer, camera, parallax);
        }

        public override void Think()
        {
            particleSystem.Update(ApplicationMgr.Instance.DT);

            // The effect lives until every particle has been emitted and every particle has died.
            if (emitted >= MAX_EMISSION && particleSystem.ParticleCount == 0)
                Kill();
        }

        public static void LoadContent()
        {
            sprite = ApplicationMgr.Instance.LoadContent<Texture2D>("Images/fx_explosion");
            random = new Random();
        }

        #region IParticleEmitter Members

        public bool CanEmit
        {
            // More than MS_PER_EMIT must have accumulated, and no more than MAX_EMISSION particles
            // are ever emitted.
            get { return msPassed > MS_PER_EMIT && emitted < MAX_EMISSION; }
        }

        public void Emit(ref Telveza.Visual.Particle p)
        {
            p.pos = this.Position;
            // Rotation is uniform over a full turn, angular velocity lies within ±BIRTH_ANGVEL,
            // and each velocity component lies within ±BIRTH_SPEED.
            p.rot = (float)(Math.PI * 2 * random.NextDouble());
            p.angvel = BIRTH_ANGVEL * (float)(2 * random.NextDouble() - 1);
            p.vel = BIRTH_SPEED * new Vector2((float)random.NextDouble() * 2 - 1, (float)random.NextDouble() * 2 - 1);
            p.color = Color.White;
            p.size = sprite.Width;
            p.mass = 1.0f;

            // Subtracting instead of zeroing keeps leftover time for the next emission.
            msPassed -= MS_PER_EMIT;
            emitted++;
        }

        #endregion

        #region IParticleUpdater Members

        public void UpdateParticle(ref Telveza.Visual.Particle p)
        {
            // Alpha falls linearly with life; at life 200 it is 255 × 200 / 400 = 127.5, stored as
            // 127.
            if (p.life > MAX_LIFE)
                p.alive = false;

            // fade the explosion away
            p.color = new Color((byte)255, (byte)255, (byte)255, (byte)(255 * (MAX_LIFE - p.life) / MAX_LIFE));
        }

        #endregion

        #region IParticleEmitter Members

        public void Update(float dtMillis)
        {
            // Accumulates the application's frame time into msPassed, which CanEmit checks and
            // Emit consumes.
            msPassed += ApplicationMgr.Instance.DT;
        }

        #endregion
    }
}
