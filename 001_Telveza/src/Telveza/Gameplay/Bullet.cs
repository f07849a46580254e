/*
 * Physics-driven projectile. OnBirth builds a gravity-free rectangular body and a geom loaned from
 * a shared bank, then adds both to the layer's physics simulation. From then on, each Think copies
 * position and rotation back from the body. Before birth, velocity is buffered in tveloc and
 * copied into the body at birth. A collision attacks the struck IAttackable on behalf of the
 * parent entity and kills the bullet; otherwise the cooldown counter kills it after 120 ticks.
 * Save and load store the parent by its layer ID.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using System.Runtime.Serialization;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Enums;
using FarseerGames.FarseerPhysics.Mathematics;
using Telveza.Utilities;
using Telveza.Application;
using Telveza.Visual;
using Telveza.Audio;

namespace Telveza.Gameplay
{
    [AutoContentLoader]
    public class Bullet : Entity, IAttackable, IRayTraceableEntity
    {
        private const float WEIGHT = 1.0f;

        /// <summary>
        /// Lifetime in Think calls, counted down to zero and then the bullet dies; Spark lowers it
        /// to 60.
        /// </summary>
        protected int cooldown = 120;

        protected Entity parent;
        /// <summary>
        /// Holds the velocity until OnBirth creates the body; after that, Velocity reads and writes
        /// the body instead.
        /// </summary>
        private Vector2 tveloc;
        /// <summary>
        /// Frame index into the shared bullet sprite sheet, also exposed as BulletType.
        /// </summary>
        private int bframe;

        protected Vector2 prevPosition;
        protected Body body;
        protected Geom geom;

        /// <summary>
        /// Shared by all bullets and set by the static LoadContent, so content must be loaded
        /// before OnBirth or Draw runs.
        /// </summary>
        private static AnimatedSprite sprite;

        public Bullet()
        {
        }

        public Bullet(Entity p)
        {
            parent = p;
        }
        
        public Vector2 Velocity
        {
            get
            {
                if (body != null) return body.LinearVelocity;
                return tveloc;
            }
            set
            {
                if (body != null) body.LinearVelocity = value;
                else tveloc = value;
            }
        }

        public BulletType BulletType
        {
            get { return (BulletType)bframe; }
            set { bframe = (int)value; }
        }

        public override void Think()
        {
            // Pre-decrement, so with the default of 120 the bullet dies on its 120th Think.
            if(--cooldown == 0) Kill();

            prevPosition = position;
            position = body.Position;
            rotation = body.Rotation;

            // Each rope on the same layer is handed the segment travelled this tick, from
            // prevPosition to position.
            foreach (Rope r in Rope.Instances)
            {
                if(r.Layer == Layer) r.Break(prevPosition, position);
            }
        }

        public void Attack(Entity attacker)
        {
            // Only a BossEye attack destroys a bullet; every other attacker is ignored.
            if (attacker is BossEye)
                this.Kill();
        }
        public override void Draw(Renderer renderer, Camera camera, float parallax, Color tint)
        {
            renderer.DrawSprite(sprite, position, tint, body.Rotation, sprite.Origin, 1.0f, SpriteEffects.None, 0, bframe, camera, parallax, false);
        }

        public override void OnBirth()
        {
            // The body takes its size from the sprite frame, 8 by 8.
            body = BodyFactory.Instance.CreateRectangleBody(sprite.Width, sprite.Height, WEIGHT);
            body.IgnoreGravity = true;
            geom = GeomBank.Instance.LoanRectangularGeom(this, body, sprite.Width, sprite.Height);
            // The tag lets collision handlers, this one and other entities', find the bullet from
            // its geom.
            geom.Tag = this;
 
            // Bullets sit in category 2 and collide with categories 1, 3, 4 and 5.
            geom.CollisionCategories = CollisionCategories.Cat2;
            geom.CollidesWith = CollisionCategories.Cat1 | CollisionCategories.Cat3 | CollisionCategories.Cat4 | CollisionCategories.Cat5;
            geom.CollisionHandler = new Geom.CollisionHandlerDelegate(CollisionHandler);

            // A position and velocity set before the entity is born take effect here.
            body.Position = position;
            body.LinearVelocity = tveloc;

            Layer.PhysicsSim.Add(body);
            Layer.PhysicsSim.Add(geom);
        }

        public override void OnDeath()
        {
            Layer.PhysicsSim.Remove(body);
            Layer.PhysicsSim.Remove(geom);
            // The geom goes back to the bank and is cleared, so a second OnDeath does not return
            // it again.
            if (geom != null)
            {
                GeomBank.Instance.ReturnGeom(geom);
                geom = null;
            }
            
            // Only when IsAlive is false at this point does AttackDeathImpl run; Rocket uses this
            // hook to explode.
            if (!IsAlive)
            {
                AttackDeathImpl();
            }
        }

        protected virtual void AttackDeathImpl()
        {
        }

        public override void LoadState(SerializationInfo info, string prefix)
        {
            position = (Vector2)info.GetValue(prefix + "position", typeof(Vector2));
            tveloc = (Vector2)info.GetValue(prefix + "velocity", typeof(Vector2));
            cooldown = (int)info.GetValue(prefix + "cooldown", typeof(int));
            // Checkpoints saved before the type was kept lack it; those load as normal bullets.
            try
            {
                bframe = info.GetInt32(prefix + "bframe");
            }
            catch (System.Exception) { }

            // The parent is looked up by ID through Layer, so Layer must be set before LoadState
            // runs.
            parent = this.Layer.GetEntity((int)info.GetValue(prefix + "parentID", typeof(int)));
        }

        public override void SaveState(SerializationInfo info, string prefix)
        {
            // The live values come from the body, so the bullet must have been born before it is
            // saved.
            info.AddValue(prefix + "position", body.Position);
            info.AddValue(prefix + "velocity", body.LinearVelocity);
            info.AddValue(prefix + "cooldown", cooldown);
            info.AddValue(prefix + "bframe", bframe);

            // Requires a non-null parent.
            info.AddValue(prefix + "parentID", parent.LayerID);
        }

        public static void LoadContent()
        {
            Texture2D tex = ApplicationMgr.Instance.LoadContent<Texture2D>(@"Images\en_bullets");
            sprite = new AnimatedSprite(tex, 8, 8);
        }

        private bool CollisionHandler(Geom geom1, Geom geom2, ContactList contacts)
        {
            // The tag of geom1 is checked first, then geom2's, skipping the bullet itself; the hit
            // is credited to parent, not to the bullet.
            IAttackable attackable = null;
            if (geom1.Tag != this && geom1.Tag is IAttackable)
            {
                attackable = geom1.Tag as IAttackable;
            }
            else if (geom2.Tag != this && geom2.Tag is IAttackable)
            {
                attackable = geom2.Tag as IAttackable;
            }

            if (attackable != null)
            {
                attackable.Attack(parent);
            }

            // The bullet dies on any contact, attackable or not, and returns true for the contact.
            Kill();
            return true;
        }

        /// <summary>
        /// Null before birth and after death, since the geom is loaned only in between.
        /// </summary>
        public Geom RayTraceGeom { get { return geom; } }
    }
}
