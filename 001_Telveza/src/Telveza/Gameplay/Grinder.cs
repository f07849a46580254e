/*
 * Spinning hazard pinned in place. Each Think zeroes its linear velocity, puts the body back at
 * the stored position and sets its spin, and its collision handler attacks whatever attackable
 * entity it touches. Only explosive crates, the boss eye and rocket-firing turrets destroy it,
 * scattering three gibs. LoadContent must have loaded the static sprite before any Grinder is
 * constructed, since the constructor sizes the body and geom from it.
 */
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
    /// <summary>
    /// Grinds the heck out of stuff.
    /// </summary>
    [AutoContentLoader]
    [EntityGroup("Enemies")]
    public class Grinder : PhysicalEntity, IRopeable, IRayTraceableEntity, IAttackable
    {
        private const float WEIGHT = 1000;     // Kg

        // Private members:
        bool clockwise;
        /// <summary>
        /// Magnitude of the angular velocity; clockwise chooses its sign.
        /// </summary>
        float rotrate = 4.0f;
        int variation;

        public Grinder()
        {
            // The body is a rectangle the size of the sprite with mass WEIGHT. The geom is a
            // circle of half the sprite width, 64 for the 128-pixel frames LoadContent uses.
            body = BodyFactory.Instance.CreateRectangleBody(sprite.Width, sprite.Height,WEIGHT);
            geom = GeomFactory.Instance.CreateCircleGeom(body, sprite.Width / 2, 32);
            geom.Tag = this;
            geom.CollisionCategories = CollisionCategories.Cat4;
            geom.CollidesWith = CollisionCategories.Cat1 |
                CollisionCategories.Cat2 |
                CollisionCategories.Cat3 |
                CollisionCategories.Cat4 |
                CollisionCategories.Cat5;
            geom.CollisionHandler = new Geom.CollisionHandlerDelegate(CollisionHandler);
        }

        public override void Think()
        {
            // Reset every tick so collisions can never move the grinder; only the spin survives.
            body.LinearVelocity = Vector2.Zero;
            body.Position = position;
            // clockwise gives a positive angular velocity, otherwise a negative one.
            body.AngularVelocity = clockwise ? rotrate : -rotrate;
        }

        public override void Draw(Renderer renderer, Camera camera, float parallax, Color tint)
        {
            // The drawn rotation comes from the spinning body, not from the rotation field.
            renderer.DrawSprite(sprite, position, tint, body.Rotation, sprite.Origin,
                1, SpriteEffects.None, 0, variation, camera, parallax, false);
        }
        
        public override void OnBirth()
        {
            // The rotation field only seeds the body here; SaveState does not store it.
            body.Position = position;
            body.Rotation = rotation;
            Layer.PhysicsSim.Add(body);
            Layer.PhysicsSim.Add(geom);
            body.IgnoreGravity = true;
        }

        public override void OnDeath()
        {
            Layer.PhysicsSim.Remove(body);
            Layer.PhysicsSim.Remove(geom);
        }

        public override void LoadState(SerializationInfo info, string prefix)
        {
            position = (Vector2)info.GetValue(prefix + "position", typeof(Vector2));
            rotrate = (float)info.GetValue(prefix + "rotrate", typeof(float));
            clockwise = info.GetBoolean(prefix + "clockwise");
            variation = (int)info.GetValue(prefix + "variation", typeof(int));
        }

        public override void SaveState(SerializationInfo info, string prefix)
        {
            // Writes body.Position while LoadState reads it back into position. Think keeps the
            // two equal.
            info.AddValue(prefix + "position", body.Position);
            info.AddValue(prefix + "rotrate", rotrate);
            info.AddValue(prefix + "clockwise", clockwise);
            info.AddValue(prefix + "variation", variation);
        }

        #region IRopeable Members

        public FarseerGames.FarseerPhysics.Dynamics.Body RopeAnchor
        {
            get { return body; }
        }

        #endregion
        #region IRayTraceableEntity Members

        public FarseerGames.FarseerPhysics.Collisions.Geom RayTraceGeom
        {
            get { return geom; }
        }

        #endregion

        #region EditableProperty Members

        [EditableProperty()]
        public float RotationRate
        {
            get
            {
                return rotrate;
            }
            set
            {
                rotrate = value;
            }
        }

        [EditableProperty()]
        public bool IsClockwise
        {
            get
            {
                return clockwise;
            }
            set
            {
                clockwise = value;
            }
        }

        [EditableProperty()]
        public int Variation
        {
            get
            {
                return variation;
            }
            set
            {
                variation = value;
            }
        }

        #endregion

        #region Sprite & Content

        /// <summary>
        /// Preloads sprite information.
        /// </summary>
        static AnimatedSprite sprite;
        public static void LoadContent()
        {
            Texture2D sheet = ApplicationMgr.Instance.LoadContent<Texture2D>("Images\\en_grinder");
            sprite = new AnimatedSprite(sheet, 128, 128);            
        }

        #endregion

        #region IAttackable Members

        public void Attack(Entity attacker)
        {
            if (attacker is ExplosiveCrate || attacker is BossEye ||
                (attacker is Turret && (attacker as Turret).ShootsRockets) ||
                (attacker is RotoTurret && (attacker as RotoTurret).ShootsRockets))
            {
                // i % 3 over 0..2 yields variants 0, 1 and 2 once each. Each gib is offset by the
                // grinder's position and has its velocity scaled by 40.
                for (int i = 0; i < 3; i ++)
                {
                    Gib g = new Gib(GibType.GrinderGibs, i % 3);
                    g.Position += position;
                    g.AttackableBody.LinearVelocity *= 40;
                    Layer.AddEntity(g);
                }

                Kill(attacker);
            }
        }

        #endregion

        /// <summary>
        /// Picks whichever geom is not this grinder and attacks it if it is IAttackable. Returning
        /// true keeps the normal contact response, so things still bump off it.
        /// </summary>
        private bool CollisionHandler(Geom geom1, Geom geom2, ContactList contacts)
        {
            IAttackable attackable = null;
            if (geom1.Tag is IAttackable && geom1.Tag != this)
                attackable = geom1.Tag as IAttackable;
            if (geom2.Tag is IAttackable && geom2.Tag != this)
                attackable = geom2.Tag as IAttackable;
            if (attackable != null)
                attackable.Attack(this);
            return true;
        }

        #region IAttackable Members


        public float MinImpulseToDie
        {
            get { return 0; }
        }

        #endregion
    }

}
