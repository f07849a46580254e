/*
 * A crate that, when an attack kills it, plays an explode sound, throws four gibs from its
 * position and sets off a blast of radius 200 and impulse 1000 centered on itself.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Telveza.Visual;

namespace Telveza.Gameplay
{
    [EntityGroup("Physics Props")]
    public class ExplosiveCrate : Crate
    {
        public ExplosiveCrate()
        {
            volatility = -2.0f;
        }

        public override void Draw(Renderer renderer, Camera camera, float parallax, Color tint)
        {
            renderer.DrawSprite(crateSprite, position, tint, rotation, new Vector2(crateSprite.Width / 2, crateSprite.Height / 2), 1.0f, SpriteEffects.None, 0.0f, 1, camera, parallax);
        }

        protected override void AttackDeathImpl()
        {
            Audio.AudioMgr.Instance.PlaySound("explode");
            
            for (int i = 0; i < 4; i++)
            {
                var gib = new Gib(GibType.ExplosiveCrateGibs, i);
                // The crate's position is added to each gib's starting position, and the gib's
                // velocity is then scaled twentyfold.
                gib.Position += this.position;
                gib.AttackableBody.LinearVelocity *= 20.0f;
                this.Layer.AddEntity(gib);
            }

            Explosion.Explode(this, this.Layer, position, 200, 1000);
        }
    }
}
