using System;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using Telveza.Application;
using Telveza.Visual;
using Telveza.Utilities;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Runtime.Serialization;

namespace Telveza.Gameplay
{
	/// <summary>
	/// Flying debris from whatever exploded (the two types are differentiated
	/// for easy load and storage
	/// </summary>
	[AutoContentLoader]
    [EntityGroup("Physics Props")]
    public class Gib : Entity, IPlayerAttackable
	{
		/// <summary>
		/// Just the weight
		/// </summary>
		private static int 	GIB_WEIGHT = 1;
		
		/// <summary>
		/// The maximum number a gib can spin
		/// </summary>
		private static float GIB_MAX_ANGULARVEL = 3.141f;
		
		/// <summary>
		/// How fast the gibs can be
		/// </summary>
		private static float GIB_MAX_LINEARVEL = 80;
		
		/// <summary>
		/// How many game updates to live (used if the gibs don't leave
		/// a decal burnmark, so that there an unlimited amount of gibs can't
		/// be flingd into the screen)
		/// </summary>
		private static int DEFAULT_GIB_LIFE = 300;
		
		private Body body;
		private Geom geom;
		
		/// <summary>
		/// The animation frame of this gib(what it looks like)
		/// </summary>
		private int frame;
		
		private GibType type;

		/// <summary>
		/// The sprite used to draw all the explosions
		/// i.e. this class's abstracted sprite.
		/// </summary>
		private static AnimatedSprite sprite = null;
		
		private static Random random = null;
		
		/// <summary>
		/// How long this gib has been alive
		/// </summary>
		private int life = DEFAULT_GIB_LIFE;

		[EditableProperty]
		public GibType GibType
		{
			get { return type; }
			set { type = value; }
		}

		[EditableProperty]
		public int Frame
		{
			get { return frame; }
			set { frame = value; }
		}
		
		[EditableProperty]
		public int Life
		{
			get { return life; }
			set { life = value; }
		}
		
		[EditableProperty]
		public bool FadesAway
		{
			get { return fades; }
			set { fades = value; }
		}
		private bool fades = true;

		/// <summary>
		/// Default constructor; doesn't do much, so don't use it.
		/// </summary>
		public Gib ()
		{
			// Reads the static sprite, so LoadContent must have run before any gib is constructed
			// or this throws.
			body = BodyFactory.Instance.CreateCircleBody (
				sprite.Width / 4, GIB_WEIGHT
			);
			
			geom = GeomFactory.Instance.CreateCircleGeom (
				body, sprite.Width / 4, 5
			);
			
			geom.Tag = this;
			geom.FrictionCoefficient = 0.4f;
		}
		
		/// <summary>
		/// The main constructor.  Sets type, frame, the body's angular
		/// velocity and other stuff
		/// </summary>
		/// <param name="type">
		/// A <see cref="GibType"/>
		/// </param>
		/// <param name="frame">
		/// A <see cref="System.Int32"/>
		/// </param>
		public Gib (GibType type, int frame) : this ()
		{
			this.type = type;
			this.frame = frame;

			// Spin is uniform in [-GIB_MAX_ANGULARVEL, GIB_MAX_ANGULARVEL].
			body.AngularVelocity = (float) (2* random.NextDouble () - 1) * GIB_MAX_ANGULARVEL;

			Vector2 v = new Vector2((float)random.NextDouble(),
			                   (float)random.NextDouble());

			// Maps both components from [0,1) to [-1,1) so the direction can point into any
			// quadrant.
			v = 2*v - new Vector2(1, 1);

			// If both random values come out exactly 0.5 the vector is zero and normalizing it
			// gives NaN components.
			v.Normalize();
			
			// This is an offset of half the sprite width from the origin; callers add the spawn
			// point afterwards.
			body.Position = position = ((float) sprite.Width)*v/2;

			v *= GIB_MAX_LINEARVEL;
			
			body.LinearVelocity = v;
		}
		
		public override void Think ()
		{
			//Simply update body position
			position = body.Position;
			rotation = body.Rotation;
			
			if (ApplicationMgr.Instance.EditorMode)
				return;
			
			if (!fades)
				return;
			
			// Life counts updates, not time, so it depends on the update rate; it only decreases
			// when fading is on and the editor is off.
			life--;
			
			if (life <= 0)
				Kill ();
		}
		
		public override void Draw(Renderer renderer, Camera camera,
			float parallax, Color tint)
		{
			// Over the last 60 updates alpha is lerped toward 0; at life 30 the blend factor is
			// 0.5.
			if (life < 60)
				tint = new Color(
					Vector4.Lerp(tint.ToVector4(),
					             new Vector4(tint.R / 255f, tint.G / 255f, tint.B / 255f, 0),
					             (60 - life) / 60f));
			
			renderer.DrawSprite (sprite, position, tint, rotation,
			                     sprite.Origin, 1.0f, SpriteEffects.None,
			                     0, (int) type + frame, camera, parallax);
		}
		
		//Load variables from a save file
		public override void LoadState (SerializationInfo info, string prefix)
		{
			// Only the position is restored; velocity and rotation are not saved, and OnBirth
			// copies the position into the body.
			position = (Vector2) info.GetValue (prefix + "position", typeof(Vector2));
			life = info.GetInt32 (prefix + "life");
			frame = info.GetInt32 (prefix + "frame");
			type = (GibType) info.GetValue (prefix + "type", typeof(GibType));
			fades = info.GetBoolean (prefix + "fades");
		}
		
		//Save variables to a save file
		public override void SaveState (SerializationInfo info, string prefix)
		{
			// Saves the body position, which can differ from the cached position field until the
			// next Think.
			info.AddValue (prefix + "position", body.Position);
			info.AddValue (prefix + "life", life);
			info.AddValue (prefix + "frame", frame);
			info.AddValue (prefix + "type", type);
			info.AddValue (prefix + "fades", fades);
		}
		
		
		public override void OnBirth ()
		{
			body.Position = position;
			body.Rotation = rotation;
			
			Layer.PhysicsSim.Add (body);
			Layer.PhysicsSim.Add (geom);
		}
		
		public override void OnDeath ()
		{
			Layer.PhysicsSim.Remove (body);
			Layer.PhysicsSim.Remove (geom);
		}
		
		/// <summary>
		/// Loads the content needed by all gibs; should be called once
		/// at application startup
		/// </summary>
		public static void LoadContent()
		{
			Texture2D tex = ApplicationMgr.Instance.LoadContent<Texture2D>
				("Images\\pr_gibs");
			
			sprite = new AnimatedSprite (tex,24,24);
			random = new Random ();
		}

		public Body AttackableBody
		{
			get { return body;	}
		}
	}
}
