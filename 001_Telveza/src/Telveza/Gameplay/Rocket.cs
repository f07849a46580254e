/*
 * Homing variant of Bullet. Each Think moves it like a bullet, then turns its heading toward the
 * player through TurretAim and re-aims the velocity at the same speed. It has no lifetime
 * countdown and dies on any contact without attacking the other geom. On death it plays an
 * explosion sound and sets off an Explosion credited to its parent.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Mathematics;
using Telveza.Application;
using Telveza.Audio;
using Telveza.Utilities;
using Telveza.Visual;

namespace Telveza.Gameplay
{
    [AutoContentLoader]
    public class Rocket : Bullet
    {
        Animation animation;

        static AnimatedSprite sprite;

        public Rocket()
        {
            animation = new Animation(2, 2, 2);
        }

        public Rocket(Entity p)
            : base(p)
        {
            animation = new Animation(2, 2, 2);
        }

        /// <summary>
        /// Replaces Bullet.Think without calling it: the rope-breaking steps are repeated but the
        /// cooldown is not, so a rocket lives until it touches something.
        /// </summary>
        public override void Think()
        {
            prevPosition = position;
            position = body.Position;
            rotation = body.Rotation;
            foreach (Rope r in Rope.Instances)
            {
                if(r.Layer == Layer) r.Break(prevPosition, position);
            }
            animation.Update(ApplicationMgr.Instance.DT);

            // The heading starts from the current direction of travel; TurretAim, given a rate of
            // 0.01, then moves it toward the player's direction.
            rotation = (float)Math.Atan2(Velocity.Y, Velocity.X);
            if (Layer.Player != null)
            {
                Vector2 target = Layer.Player.Position - Position;
                target.Normalize();

                float dir = (float)Math.Atan2(target.Y, target.X);
                rotation = AIUtils.TurretAim(dir, rotation, 0.01f);

                // Only the direction changes: a speed of 400 stays 400, split into (400·cos r,
                // 400·sin r) for the new rotation r.
                float vel = Velocity.Length();
                Velocity = vel * new Vector2((float)Math.Cos(rotation), (float)Math.Sin(rotation));
            }
        }

        public override void OnBirth()
        {
            base.OnBirth();

            // Replaces the handler set by base OnBirth, so a contact kills the rocket instead of
            // attacking what it hit.
            geom.CollisionHandler = new Geom.CollisionHandlerDelegate(CollisionHandler);
        }

        private bool CollisionHandler(Geom geom1, Geom geom2, ContactList contacts)
        {
            this.Kill();
            return true;
        }

        protected override void AttackDeathImpl()
        {
            AudioMgr.Instance.PlaySound("explode");
            // The explosion is credited to the parent when there is one, otherwise to the rocket
            // itself.
            Explosion.Explode(parent == null ? this : parent, Layer, position, 100, 1000);
        }

        public override void Draw(Renderer renderer, Camera camera, float parallax, Color tint)
        {
            renderer.DrawSprite(sprite, position, tint, rotation, sprite.Origin, 1.0f, SpriteEffects.FlipHorizontally, 0, animation.Frame, camera, parallax, false);
        }

        public static void LoadContent()
        {
            Texture2D tex = ApplicationMgr.Instance.LoadContent<Texture2D>(@"Images\en_bullets");
            sprite = new AnimatedSprite(tex, 16, 8);
        }
    }
}
