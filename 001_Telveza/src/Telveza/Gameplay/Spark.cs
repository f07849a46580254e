/*
 * Short-lived bullet variant that lives 60 ticks, spins, and collides only with categories 3 and
 * 5. Its handler returns false, so Farseer does not resolve the contact and the spark is not
 * stopped. A lethal spark attacks the IAttackable on geom2; a non-lethal one only differs in
 * colour, aqua versus orange. The lethal flag is saved and loaded with the base bullet state.
 */
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Enums;
using FarseerGames.FarseerPhysics.Mathematics;
using Telveza.Application;
using Telveza.Audio;
using Telveza.Utilities;
using Telveza.Visual;

namespace Telveza.Gameplay
{
    [AutoContentLoader]
    public class Spark : Bullet
    {
        bool lethal;

        static AnimatedSprite sparkSprite;

        public Spark()
        {
            cooldown = 60;
        }
        public Spark(Entity p, bool l)
            : base(p)
        {
            cooldown = 60;
            lethal = l;
        }

        public override void OnBirth()
        {
            base.OnBirth();

            geom.CollidesWith = CollisionCategories.Cat3 | CollisionCategories.Cat5;
            geom.CollisionHandler = new Geom.CollisionHandlerDelegate(CollisionHandler);
            // With a null tag, handlers that read geom tags, Bullet's included, find nothing to
            // attack on this geom.
            geom.Tag = null;
        }

        public override void LoadState(SerializationInfo info, string prefix)
        {
            base.LoadState(info, prefix);

            // Unlike bframe, this key has no fallback, so the saved data must contain it.
            lethal = (bool)info.GetValue(prefix + "lethal", typeof(bool));
        }

        public override void SaveState(SerializationInfo info, string prefix)
        {
            base.SaveState(info, prefix);

            info.AddValue(prefix + "lethal", lethal);
        }


        public override void Think()
        {
            // Unlike Bullet.Think, rope breaking and prevPosition are skipped.
            if (--cooldown == 0) this.Kill();

            position = body.Position;
            rotation += 0.2f;
        }

        private bool CollisionHandler(Geom geom1, Geom geom2, ContactList contacts)
        {
            // Only geom2's tag is examined.
            if(lethal && geom2.Tag is IAttackable)
                ((IAttackable)geom2.Tag).Attack(parent);
            return false;
        }

        public override void Draw(Renderer renderer, Camera camera, float parallax, Color tint)
        {
            // The base colour is multiplied component-wise by the tint, so a white tint leaves
            // orange as orange.
            Color c = new Color((lethal ? Color.Aqua : Color.Orange).ToVector4() * tint.ToVector4());
            // Drawn at half scale, always frame 0.
            renderer.DrawSprite(sparkSprite, position, c, rotation, sparkSprite.Origin, 0.5f, SpriteEffects.None, 0, 0, camera, parallax, false);
        }

        public static void LoadContent()
        {
            Texture2D tex = ApplicationMgr.Instance.LoadContent<Texture2D>(@"Images\spark");
            sparkSprite = new AnimatedSprite(tex, 64, 64);
        }
    }
}
