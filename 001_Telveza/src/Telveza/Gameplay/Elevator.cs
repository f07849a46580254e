/*
 * An elevator prop built on Piston: the arm is drawn stretched from the base toward the moving
 * physics body, and a separate cage entity follows that body. In play, OnBirth adds one Slave to
 * the layer; the Slave copies the body's position each Think and kills itself once the elevator
 * dies. The saved noslave flag keeps a reloaded level from adding a second cage. In the editor,
 * Think snaps the base onto the brush below it and to a 48-unit grid, and Draw shows the cage
 * itself.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Enums;
using System.Runtime.Serialization;
using Telveza.Audio;
using Telveza.Visual;
using Telveza.Application;
using Telveza.Utilities;

namespace Telveza.Gameplay
{
	[AutoContentLoader]
	[EntityGroup("Physics Props")]
    public class Elevator : Piston
	{
        /// <summary>
        /// The cage, kept as its own layer entity, so Layer draws and culls it apart from the
        /// elevator while it always sits on the elevator's body.
        /// </summary>
        class Slave : Entity
        {
            Elevator parent;
            public Slave() { }
            public Slave(Elevator p)
            {
                parent = p;
            }
            public override void Think()
            {
                if (!parent.IsAlive)
                {
                    Kill();
                    return;
                }
                this.position = parent.body.Position;
            }
            public override void Draw(Renderer renderer, Camera camera, float parallax, Color tint)
            {
                renderer.DrawSprite(sprite, position, tint, parent.body.Rotation, CAGE_ORIGIN, 1.0f, SpriteEffects.None, 0.0f, 0, camera, parallax);
            }
            public override void LoadState(SerializationInfo info, string prefix)
            {
                // The parent is found by layer ID, and Layer.LoadState assigns every ID before any
                // LoadState call, so this works even when the elevator is restored after its cage.
                parent = (Elevator)this.Layer.GetEntity((int)info.GetValue(prefix + "parent", typeof(int)));
            }
            public override void SaveState(SerializationInfo info, string prefix)
            {
                info.AddValue(prefix + "parent", parent.LayerID);
            }
            public override void OnBirth()
            {
                position = parent.body.Position;
            }
        }

        private static Vector2 CAGE_ORIGIN = new Vector2(2, 48);
        private static AnimatedSprite sprite = null;
        private static AnimatedSprite armSprite = null;

        private float extra;

        /// <summary>
        /// Stays true until a cage is spawned. Editor mode never spawns one, so levels saved from
        /// the editor still get a cage when played.
        /// </summary>
        bool noslave = true;

        public Elevator()
            : base()
        {
            rotation = -(float)Math.PI / 2.0f;
        }

        protected override void CreateBodyGeom()
        {
            // Sized from the cage sprite, so LoadContent must have run first; otherwise sprite is
            // null and this throws.
            body = BodyFactory.Instance.CreateRectangleBody(4, sprite.Height - 1, WEIGHT);
            geom = GeomFactory.Instance.CreateRectangleGeom(body, 4, sprite.Height - 1);
        }

        public override void OnBirth()
        {
            base.OnBirth();
            geom.FrictionCoefficient = 5;
            geom.CollisionCategories = CollisionCategories.Cat5;

            // Runs on every birth, including after LoadState, so the saved flag is what prevents a
            // duplicate cage.
            if (noslave && !ApplicationMgr.Instance.EditorMode)
            {
                Layer.AddEntity(new Slave(this));
                noslave = false;
            }
        }

        public override void LoadState(SerializationInfo info, string prefix)
        {
            base.LoadState(info, prefix);
            noslave = (bool)info.GetValue(prefix + "noslave", typeof(bool));
            extra = (float)info.GetValue(prefix + "extra", typeof(float));
        }

        public override void SaveState(SerializationInfo info, string prefix)
        {
            base.SaveState(info, prefix);
            info.AddValue(prefix + "noslave", noslave);
            info.AddValue(prefix + "extra", extra);
        }

        public override void Think()
        {
            fudge = 0;
            base.Think();

            if (ApplicationMgr.Instance.EditorMode)
            {
                Entity pe; float t;
                // Casts a ray in the +Y direction against scenery to find the brush under the
                // base.
                Layer.Intersect(position, new Vector2(0, 1), CollisionCategories.Cat1, float.PositiveInfinity, out pe, out t);
                if (pe is Brush)
                {
                    // Leaves the base half its 4-unit width plus 0.1 from the hit point; e.g. t =
                    // 50 moves Y by 47.9.
                    position.Y += t - (4 / 2 + 0.1f);
                }
                // Snaps X to the nearest multiple of 48; e.g. 70 / 48 ≈ 1.46, which rounds to 1,
                // giving 48.
                position.X = (float)Math.Round(position.X / 48.0f) * 48.0f;
            }
        }

        [EditableProperty]
        public float ExtraArmLength
        {
            get { return extra; }
            set { extra = value; }
        }

        public override void Draw(Renderer renderer, Camera camera, float parallax, Microsoft.Xna.Framework.Graphics.Color tint)
        {
            if (fudge >= 0)
            {
                // The arm is centred midway between a point 4 + extra behind the base along
                // unitVec and the body, then stretched horizontally to len + extra pixels; e.g.
                // len 100 and extra 10 over the 24-pixel arm scale it by about 4.58.
                renderer.DrawSprite(armSprite,
                    (position - (4 + extra) * unitVec + body.Position) / 2,
                    tint,
                    rotation,
                    armSprite.Origin,
                    new Vector2((len + extra) / armSprite.Width, 1),
                    SpriteEffects.None,
                    0.0f, 0, camera, parallax);

                if (ApplicationMgr.Instance.EditorMode)
                {
                    renderer.DrawSprite(sprite, body.Position, tint, body.Rotation, CAGE_ORIGIN, 1.0f, SpriteEffects.None, 0.0f, 0, camera, parallax);
                    if (autoExt)
                    {
                        Color spotcolor = new Color(Vector4.Multiply(SPOTCOLOR.ToVector4(), tint.ToVector4()));

                        renderer.DrawSprite(Piston.plainSprite, position + (maxLength / 2 + 2) * unitVec, spotcolor, rotation, plainSprite.Origin, new Vector2(maxLength / (float)plainSprite.Width, sprite.Height / plainSprite.Height), SpriteEffects.None, 0.0f, 0, camera, parallax);
                    }
                }
            }
            else
            {
                // In this branch only the cage is drawn, at the base position and rotation rather
                // than at the body.
                renderer.DrawSprite(sprite, position, tint, rotation, CAGE_ORIGIN, 1.0f, SpriteEffects.None, 0.0f, 0, camera, parallax);
            }
        }

        public static void LoadContent()
        {
            Texture2D texture = ApplicationMgr.Instance.LoadContent<Texture2D>(@"Images\pr_elevator_body");
            sprite = new AnimatedSprite(texture, 96, 96);

            Texture2D armTexture = ApplicationMgr.Instance.LoadContent<Texture2D>(@"Images\pr_elevator_arm");
            armSprite = new AnimatedSprite(armTexture, 24, 14);

            if (ApplicationMgr.Instance.EditorMode)
            {
                LoadWhite();
            }
        }
	}
}
