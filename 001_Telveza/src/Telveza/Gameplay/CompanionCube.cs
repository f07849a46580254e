/*
 * A rectangular physics prop whose body, collision shape and sprite are all sized by one shared
 * texture, so LoadContent must run before CreatePhysics. Its one body is both the rope anchor and
 * what a player attack pushes.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Enums;
using Telveza.Visual;
using Telveza.Application;
using Telveza.Utilities;

namespace Telveza.Gameplay
{
	[EntityGroup("Physics Props")]
    [AutoContentLoader]
    public sealed class CompanionCube : PhysicsProp, IRopeable, IPlayerAttackable
    {
        private static Texture2D cubeTexture;
		
		/// <summary>
		/// At mass 4, the player's attack impulse of 400 changes the cube's velocity by 100 per
		/// hit.
		/// </summary>
		private const float MASS = 4f;
		private const float FRICTION = 0.7f;

        protected override void CreatePhysics(FarseerGames.FarseerPhysics.PhysicsSimulator sim)
        {
			body = BodyFactory.Instance.CreateRectangleBody(sim, cubeTexture.Width, cubeTexture.Height, MASS);
            geom = GeomFactory.Instance.CreateRectangleGeom(sim, body, cubeTexture.Width, cubeTexture.Height);
			// Category 5 is among those the player's rope aim ray tests.
			geom.CollisionCategories = CollisionCategories.Cat5;
			geom.CollidesWith = CollisionCategories.Cat5 | CollisionCategories.Cat1 | CollisionCategories.Cat4 | CollisionCategories.Cat3;
			geom.FrictionCoefficient = FRICTION;
			// Lets collision handlers map the geom back to this cube.
			geom.Tag = this;
        }

        public override void Draw(Renderer renderer, Camera camera, float parallax, Color tint)
        {
            // The origin is the texture centre, halved with integer division, so the sprite
            // rotates about its middle.
            renderer.DrawSprite(cubeTexture, position, tint, rotation, new Vector2(cubeTexture.Width / 2, cubeTexture.Height / 2), 1f, SpriteEffects.None, 0, camera, parallax, false);
        }
		
		#region Implementing IRopeable
		public Body RopeAnchor
		{
			get { return this.body;  }
		}
		#endregion

        public static void LoadContent()
        {
            cubeTexture = ApplicationMgr.Instance.LoadContent<Texture2D>("images\\pr_companion");
        }
		
		#region IPlayerAttackable
		public Body AttackableBody
		{ 
			get { return body; }
		}
		#endregion
    }
}
