/*
 * Pushable, ropeable crate that breaks into four gibs. CreatePhysics sizes a rectangle body and
 * geom from the shared 48x48 sprite and tags the geom with the crate so the collision handler can
 * find it. A deadly brush routes through the virtual Attack, and any contact with a tagged entity
 * whose separation is below volatility kills the crate directly. OnDeath spawns the gibs through
 * AttackDeathImpl outside editor mode. ToughCrate disables contact breaking, accepts only attacks
 * from explosive crates or rocket-firing turrets, and uses its own sound, gibs and sprite frame.
 */
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Enums;
using Telveza.Application;
using Telveza.Audio;
using Telveza.Visual;
using Telveza.Utilities;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Telveza.Gameplay
{
	/// <summary>
	/// A crate that can be pushed around, tied to ropes and broken
	/// into gibs
	/// </summary>
	[EntityGroup("Physics Props")]
	[AutoContentLoader]
	public class Crate : PhysicsProp, IRopeable, IAttackable, IPlayerAttackable
	{
		private const float MASS = 5f;
		private const float FRICTION = 1f;

		/// <summary>
		/// Loaded once by LoadContent and shared by every crate. It must be loaded before
		/// CreatePhysics, which takes the body size from it.
		/// </summary>
		protected static AnimatedSprite crateSprite;

		/// <summary>
		/// Contact separation below which the crate breaks
		/// </summary>
		protected float volatility = -3f;

		public float MinImpulseToDie
		{
			get { return 0f; }
		}

		protected override void CreatePhysics(PhysicsSimulator sim)
		{
			body = BodyFactory.Instance.CreateRectangleBody(sim, crateSprite.Width, crateSprite.Height, MASS);
			geom = GeomFactory.Instance.CreateRectangleGeom(sim, body, crateSprite.Width, crateSprite.Height);
			geom.CollisionCategories = CollisionCategories.Cat5;
			geom.CollidesWith = CollisionCategories.Cat1 | CollisionCategories.Cat3 |
			                    CollisionCategories.Cat4 | CollisionCategories.Cat5;
			geom.FrictionCoefficient = FRICTION;
			// The handler reads the other geom's Tag to find the entity it hit, so crates need
			// their own Tag set too.
			geom.Tag = this;
			geom.CollisionHandler = new Geom.CollisionHandlerDelegate(CollisionHandler);
		}

		public override void Draw(Renderer renderer, Camera camera,
			float parallax, Color tint)
		{
			renderer.DrawSprite(crateSprite, position, tint, rotation,
			                    new Vector2(crateSprite.Width / 2, crateSprite.Height / 2),
			                    1.0f, SpriteEffects.None, 0, 0, camera, parallax);
		}

		/// <summary>
		/// Breaks the crate on deadly brushes or on hard enough contacts
		/// </summary>
		private bool CollisionHandler(Geom geom1, Geom geom2, ContactList contacts)
		{
			Entity other = (Entity)(geom1 == geom ? geom2.Tag : geom1.Tag);

			if (other is Brush && ((Brush)other).Deadly)
			{
				// Going through the virtual Attack lets subclasses decide. For a ToughCrate,
				// Attack(null) matches none of its cases, so a deadly brush leaves it intact.
				Attack(null);
				return true;
			}

			if (other != null)
			{
				foreach (Contact contact in contacts)
				{
					// With a volatility of -3, a contact at separation -4 kills the crate while
					// one at -2 does not. Untagged geoms never reach this check.
					if (contact.Seperation < volatility)
					{
						Kill();
						return true;
					}
				}
			}

			// Every path returns true, including the two kill paths.
			return true;
		}

		public Body RopeAnchor
		{
			get { return body; }
		}

		/// <summary>
		/// Loads the sprite shared by all crates
		/// </summary>
		public static void LoadContent()
		{
			Texture2D tex = ApplicationMgr.Instance.LoadContent<Texture2D>
				("images\\pr_crates");

			crateSprite = new AnimatedSprite(tex, 48, 48);
		}

		public override void OnDeath()
		{
			// Gibs and sound only appear outside editor mode and only when the crate is actually
			// dead.
			if (!ApplicationMgr.Instance.EditorMode && !IsAlive)
				AttackDeathImpl();

			base.OnDeath();
		}

		/// <summary>
		/// Plays the break sound and spawns the crate's gibs
		/// </summary>
		protected virtual void AttackDeathImpl()
		{
			AudioMgr.Instance.PlaySound("crate_break");

			// Four gibs use frames 0–3 of the gib sheet. Each gib's constructor gives it a small
			// offset around the origin, and adding the crate's position places that offset around
			// the crate.
			for (int i = 0; i < 4; i++)
			{
				Gib gib = new Gib(GibType.CrateGibs, i);
				gib.Position = gib.Position + position;
				Layer.AddEntity(gib);
			}
		}

		public Body AttackableBody
		{
			get { return body; }
		}

		public virtual void Attack(Entity killa)
		{
			Kill(killa);
		}
	}

	/// <summary>
	/// A crate that only breaks from explosions and rockets
	/// </summary>
	[EntityGroup("Physics Props")]
	public class ToughCrate : Crate
	{
		public ToughCrate()
		{
			// No separation can be below negative infinity, so contacts never break a tough crate.
			volatility = float.NegativeInfinity;
		}

		public override void Attack(Entity killa)
		{
			// && binds tighter than ||, so this is: an explosive crate, or a rocket-firing Turret,
			// or a rocket-firing RotoTurret. Any other attacker, including null, is ignored.
			if (killa is ExplosiveCrate ||
			    (killa is Turret && (killa as Turret).ShootsRockets ||
			     killa is RotoTurret && (killa as RotoTurret).ShootsRockets))
			{
				Kill(killa);
			}
		}

		protected override void AttackDeathImpl()
		{
			AudioMgr.Instance.PlaySound("toughcrate_break");

			for (int i = 0; i < 4; i++)
			{
				Gib gib = new Gib(GibType.ExplosiveCrateGibs, i);
				gib.Position = gib.Position + position;
				Layer.AddEntity(gib);
			}
		}

		public override void Draw(Renderer renderer, Camera camera,
			float parallax, Color tint)
		{
			// Same shared sheet as Crate, but frame index 2 where Crate draws frame 0.
			renderer.DrawSprite(Crate.crateSprite, position, tint, rotation,
			                    new Vector2(Crate.crateSprite.Width / 2, Crate.crateSprite.Height / 2),
			                    1.0f, SpriteEffects.None, 0, 2, camera, parallax);
		}
	}
}
