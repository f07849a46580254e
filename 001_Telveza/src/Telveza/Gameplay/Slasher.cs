/*
 * An enemy that either falls as a free physics body or, when attached, crawls along walls of
 * rope-attachable brushes by ray-casting for the surface on each Think. walldir is an index from 0
 * to 3 into GameUnits.UnitDirs naming the direction pointing away from the wall it clings to, and
 * ccw picks which neighbouring index is forward. Think drives the slasher forward, snaps it to the
 * wall, reverses it at blocking brushes and wraps it round outer corners. CollisionHandler handles
 * attaching, inner corners, deadly brushes and touching other entities. LoadContent must run
 * before OnBirth, which sizes the body from the shared sprite.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FarseerGames.FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Telveza.Visual;
using Telveza.Utilities;
using Telveza.Application;
using Telveza.Audio;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Enums;

namespace Telveza.Gameplay
{
    [EntityGroup("Enemies")]
	[AutoContentLoader]
    public class Slasher : PhysicalEntity, IPlayerAttackable, IAttackable, IRayTraceableEntity, IRopeable
    {
        private const float MASS = 2.5f;
		private const float FRICTION = 1f;
		private const float MV_ACCEL = 1000f;

		/// <summary>
		/// Number of Think calls during which the slasher won't stick to a wall, and won't reverse
		/// again, after touching an entity or being detached.
		/// </summary>
		private const int NO_STICK_COOLDOWN = 20;

		/// <summary>
		/// Index into GameUnits.UnitDirs; the rotation is walldir times a quarter turn.
		/// </summary>
		private int walldir = (int)Dir4.Up;
		private bool ccw;
		private float maxVel = 250f;
        private bool attached;
		private bool attackTouch = true;
		private bool turnOuterCorners = true;
		private bool turnInnerCorners = true;
        Color color = Color.White;
		
        /// <summary>
        /// Counts down by one each Think; zero allows sticking and touch reversal.
        /// </summary>
        private int noStickCooldown;

        // legacy: movement controller for mv accel
		private SimpleController contrl;
        /// <summary>
        /// Shared by every slasher and loaded once by LoadContent.
        /// </summary>
        private static AnimatedSprite sprite;

        public Slasher()
        {
			// Overwritten from walldir in OnBirth.
			this.rotation = -MathHelper.PiOver2;
        }

        private int FwdDir
        {
			// Forward is the neighbouring index, stepping down when ccw and up otherwise, with
			// wrap-around: walldir 0 gives 3 when ccw and 1 otherwise.
			get {
				if(ccw) {
					return (walldir == 0)? 3: walldir-1;
				} else {
					return (walldir == 3)? 0: walldir+1;
				}
			}
        }

        public override void OnBirth()
        {
			this.rotation = walldir * MathHelper.PiOver2;
			// Sprite dimensions size the body, so LoadContent must already have run.
			this.body = BodyFactory.Instance.CreateRectangleBody(sprite.Width, sprite.Height, MASS);
			this.body.Position = this.position;
			this.body.Rotation = this.rotation;
			this.body.LinearVelocity = this.tveloc;
			// Attached or editor-placed slashers float; Detach turns gravity back on.
			this.body.IgnoreGravity = this.attached || ApplicationMgr.Instance.EditorMode;
			this.geom = GeomFactory.Instance.CreateCircleGeom(this.body, sprite.Width/2, 8);
			this.geom = GeomFactory.Instance.CreateRectangleGeom(this.body, sprite.Width, sprite.Height);
			this.geom.FrictionCoefficient = FRICTION;
			this.geom.CollisionCategories = CollisionCategories.Cat4;
			this.geom.CollidesWith = CollisionCategories.Cat1 | CollisionCategories.Cat2 | CollisionCategories.Cat3 | CollisionCategories.Cat4 | CollisionCategories.Cat5;
			// Gives CollisionHandler a say on every contact of this geometry.
			this.geom.CollisionHandler = this.CollisionHandler;
			this.geom.Tag = this;
			this.contrl = new SimpleController(this.body);
			Layer.PhysicsSim.Add(this.body);
			Layer.PhysicsSim.Add(this.geom);
			// The controller applies the crawling force that Think sets.
			Layer.PhysicsSim.Add(contrl);
        }

        public override void OnDeath()
        {
			Layer.PhysicsSim.Remove(this.body);
			Layer.PhysicsSim.Remove(this.geom);
			Layer.PhysicsSim.Remove(contrl);
			// In the editor, or when the slasher is removed while still alive, it only leaves the
			// simulation, with no sound or gibs.
			if(ApplicationMgr.Instance.EditorMode || this.IsAlive) return;
			AudioMgr.Instance.PlaySound("slasher_die");
			// Four gibs are spawned at the slasher, with their initial velocity scaled by 40.
			for(int i = 0; i < 4; i++) {
				Gib g = new Gib(GibType.FungusGibs, i);
				g.Position += this.position;
				g.AttackableBody.LinearVelocity *= 40;
				Layer.AddEntity(g);
			}
        }
		
		public override void LoadState (System.Runtime.Serialization.SerializationInfo info, string prefix)
		{
			base.LoadState (info, prefix);
			
			// Keys must match those written in SaveState.
			walldir = (int)(info.GetValue(prefix + "walldir", typeof(int)));
			ccw = (bool)(info.GetValue(prefix + "ccw", typeof(bool)));
			attached = (bool)(info.GetValue(prefix + "attached", typeof(bool)));
			maxVel = (float)(info.GetValue(prefix + "maxVel", typeof(float)));
			attackTouch = (bool)(info.GetValue(prefix + "attackTouch", typeof(bool)));
			turnOuterCorners = (bool)(info.GetValue(prefix + "outerCs", typeof(bool)));
			turnInnerCorners = (bool)(info.GetValue(prefix + "innerCs", typeof(bool)));
			noStickCooldown = (int)(info.GetValue(prefix + "noStick", typeof(int)));
            color = (Color)info.GetValue(prefix + "color", typeof(Color));
		}

		public override void SaveState (System.Runtime.Serialization.SerializationInfo info, string prefix)
		{
			base.SaveState (info, prefix);

			info.AddValue(prefix + "walldir", walldir);
			info.AddValue(prefix + "ccw", ccw);
			info.AddValue(prefix + "attached", attached);
			info.AddValue(prefix + "maxVel", maxVel);
			info.AddValue(prefix + "attackTouch", attackTouch);
			info.AddValue(prefix + "outerCs", turnOuterCorners);
			info.AddValue(prefix + "innerCs", turnInnerCorners);
			info.AddValue(prefix + "noStick", noStickCooldown);
            info.AddValue(prefix + "color", color);
		}

        public override void Think()
        {
			// The body is authoritative; the entity position follows it each frame.
			this.position = body.Position;
			// In the editor the slasher never moves on its own.
			if(ApplicationMgr.Instance.EditorMode) body.LinearVelocity = Vector2.Zero;
			
			if(attached) {
				int fwdir = FwdDir;
				float midx = sprite.Width / 2;
				float midy = sprite.Height / 2;
				float dist;
				if(!ApplicationMgr.Instance.EditorMode) {
					//legacy acceleration
					float fwdVel = Vector2.Dot(body.LinearVelocity, GameUnits.UnitDirs[fwdir]);
					body.LinearVelocity = fwdVel * GameUnits.UnitDirs[fwdir];
					if(fwdVel < maxVel) {
						// The force is mass times MV_ACCEL, so the acceleration is MV_ACCEL
						// whatever MASS is; the force stops once forward speed reaches maxVel.
						contrl.force = MV_ACCEL * MASS * GameUnits.UnitDirs[fwdir];
					} else { 
						contrl.force = Vector2.Zero;
					}
				}
				Entity intersected;
				// In the editor the search is unlimited, so a placed slasher snaps to the nearest
				// wall behind it however far away it is.
				float searchRange = ApplicationMgr.Instance.EditorMode? float.PositiveInfinity : sprite.Width;
				Layer.Intersect(position, -GameUnits.UnitDirs[walldir], CollisionCategories.Cat1, searchRange, out intersected, out dist);
				if(intersected is Brush && ((Brush)intersected).RopeAttachable) {
					// Moves the centre so it sits half a width plus 0.5 from the wall. Example: a
					// width of 32 and a measured dist of 20 move it 3.5 toward the wall.
					body.Position += ((midx + .5f) - dist) * GameUnits.UnitDirs[walldir];
					position = body.Position;
				} else if(!ApplicationMgr.Instance.EditorMode) {
					Detach();
				}
				if(attached && !ApplicationMgr.Instance.EditorMode) {
					// Probes for the wall half a height ahead; this runs only if the slasher is
					// still attached after the snap.
					Layer.Intersect(position + (midy * GameUnits.UnitDirs[fwdir]), -GameUnits.UnitDirs[walldir], CollisionCategories.Cat1, midx + 1f, out intersected, out dist);
					if(intersected is Brush) {
						// Ahead is a brush it may not cling to, so it reverses and stops.
						if(!((Brush)intersected).RopeAttachable) {
							ccw = !ccw;
							body.LinearVelocity = Vector2.Zero;
						}
					} else {
						// No wall ahead means the slasher has reached an outer corner.
						body.LinearVelocity = Vector2.Zero;
						if(turnOuterCorners) {
							// Casts backward, within one sprite height, from a point ahead of the
							// slasher and past the wall surface, to find the face around the
							// corner.
							Layer.Intersect(position + (midy * GameUnits.UnitDirs[fwdir]) - ((midx + 5f) * GameUnits.UnitDirs[walldir]), -GameUnits.UnitDirs[fwdir], CollisionCategories.Cat1, sprite.Height, out intersected, out dist);
							if(intersected is Brush) {
								body.Position += ((midx + midy - dist) * GameUnits.UnitDirs[fwdir]) + ((midy - midx - 48) * GameUnits.UnitDirs[walldir]);
								position = body.Position;
								// Stepping walldir the same way FwdDir steps makes the old forward
								// direction the new away-from-wall direction.
								if(ccw) walldir = (walldir == 0)? 3: walldir - 1;
								else walldir = (walldir == 3)? 0: walldir + 1;
							} else {
								// No face was found, so it turns back rather than walking off.
								ccw = !ccw;
							}
						} else {
							ccw = !ccw;
						}
					}
				}
				// Reapplies the rotation for a possibly changed walldir and stops any spin.
				UpdateRot();
			} else {
				// Free-falling: rotation follows physics and no crawl force is applied.
				this.rotation = body.Rotation;
				contrl.force = Vector2.Zero;
			}
			if(noStickCooldown > 0) noStickCooldown--;
        }
        
        private bool CollisionHandler(Geom mine, Geom otherg, ContactList contacts)
        {
			if(!(otherg.Tag is Entity)) return false;
			Entity o = (Entity)otherg.Tag;
			if(o is Brush) {
				// Deadly brushes kill on touch.
				if(((Brush)o).Deadly) { 
					Kill();
					return true;
				}
				// Other brushes, and any brush in editor mode, just collide, with no attaching or
				// turning.
				if(!((Brush)o).RopeAttachable) return true;
				if(ApplicationMgr.Instance.EditorMode) return true;

				Vector2 normal = Vector2.Zero;
				foreach(Contact c in contacts) {
					normal += c.Normal;
					// A contact deeper than 0.1 skips the attach and corner logic for this step.
					if(c.Seperation < -.1f) return true;
				}
				// The averaged contact normal decides which face was touched.
				normal /= contacts.Count;

				if(attached) {
					int fwdir = FwdDir;
					// A dot product below -0.9 means the normal points almost straight back along
					// forward: a wall is ahead, an inner corner.
					if(Vector2.Dot(normal, GameUnits.UnitDirs[fwdir]) < -.9f) {
						if(turnInnerCorners) {
							// Shifts the centre by half the height-width difference along forward
							// and away from the old wall, then steps walldir the opposite way from
							// an outer-corner turn.
							this.position += ((sprite.Height - sprite.Width)/2) * (GameUnits.UnitDirs[fwdir] + GameUnits.UnitDirs[walldir]);
							body.Position = this.position;
							if(ccw) walldir = (walldir == 3)? 0: walldir + 1;
							else walldir = (walldir == 0)? 3: walldir - 1;
							UpdateRot();
						} else {
							ccw = !ccw;
						}
					}
				} else if(noStickCooldown == 0) {
					// The dominant axis of the normal picks which Dir4 the slasher clings with.
					if(Math.Abs(normal.X) > Math.Abs(normal.Y)) {
						if(normal.X > 0) walldir = (int)Dir4.Right;
						else walldir = (int)Dir4.Left;
					} else {
						if(normal.Y > 0) walldir = (int)Dir4.Down;
						else walldir = (int)Dir4.Up;
					}
					float dist;
					Entity intersected;
					// Attaches only if a rope-attachable brush is confirmed within one sprite
					// width behind.
					Layer.Intersect(position, -GameUnits.UnitDirs[walldir], CollisionCategories.Cat1, sprite.Width, out intersected, out dist);
					if(intersected is Brush && ((Brush)intersected).RopeAttachable) {
						attached = true;
						body.IgnoreGravity = true;
						// Same snap as in Think: the centre ends half a width plus 0.5 from the
						// wall.
						position += ((sprite.Width / 2) + .5f - dist) * GameUnits.UnitDirs[walldir];
						body.Position = this.position;
						UpdateRot();
					}
				}
				return true;
			} else if(o is Rope) {
				((Rope)o).Break(otherg);
				// After the rope is broken, the contact itself is dropped.
				return false;
			} else if(o is Slasher) {
				return false;
			} else {
				// attack first, it might edit slasher
				if(attackTouch && attached && (o is IAttackable)) {
					((IAttackable)o).Attack(this);
				}
				// Reverses at most once per cooldown, so a lingering contact doesn't flip the
				// direction on every step.
				if(attached && noStickCooldown == 0) {
					this.noStickCooldown = NO_STICK_COOLDOWN;
					ccw = !ccw;
					this.body.LinearVelocity = Vector2.Zero;
				}
				return true;
			}
        }

		private void UpdateRot()
		{
			// Angular velocity is cleared so the physics doesn't rotate the slasher off the wall.
			this.rotation = walldir * MathHelper.PiOver2;
			body.AngularVelocity = 0;
			body.Rotation = this.rotation;
		}

        public override void Draw(Renderer renderer, Camera camera, float parallax, Color tint)
        {
            // The colour is multiplied componentwise by the tint; ccw slashers are drawn flipped
            // vertically.
            renderer.DrawSprite(sprite, this.position, new Color(color.ToVector4() * tint.ToVector4()), this.rotation, sprite.Origin, 1, ccw? SpriteEffects.FlipVertically: SpriteEffects.None, 0, 0, camera, parallax, false);
        }

		public Body AttackableBody { get { return this.body; } }
		public Geom RayTraceGeom { get { return this.geom; } }
		public Body RopeAnchor { get { return null; } }
		public void Attack(Entity attacker)
		{
			// A player's attack knocks it off the wall instead of killing it; any other attacker
			// kills it.
			if(attacker is Player) {
				Detach();
            } else {
                Kill(attacker);
            }
		}
		
		private void Detach()
        {
			// Starts the no-stick cooldown, turns gravity back on and sets a spin of 10.
			this.noStickCooldown = NO_STICK_COOLDOWN;
			this.attached = false;
			this.body.IgnoreGravity = false;
			this.body.AngularVelocity = 10;
        }

		[EditableProperty]
		public Dir4 WallDirection
		{
			get { return (Dir4)walldir; }
			set { 
				// UpdateRot writes to the body straight away, so the body must already exist.
				walldir = (int)value; 
				UpdateRot();
			}
		}

		[EditableProperty]
		public bool CounterCW {
			get { return ccw; }
			set { ccw = value; }
		}

		[EditableProperty]
		public bool AttachedToWall {
			get { return attached; }
			set { attached = value; }
		}

		[EditableProperty]
		public float MaxVelocity {
			get { return maxVel; }
			set { maxVel = value; }
		}

		[EditableProperty]
		public bool AttackOnTouch {
			get { return attackTouch; }
			set { attackTouch = value; }
		}

		[EditableProperty]
		public bool TurnsOuterCorners {
			get { return turnOuterCorners; }
			set { turnOuterCorners = value; }
		}
		
		[EditableProperty]
		public bool TurnsInnerCorners {
			get { return turnInnerCorners; }
			set { turnInnerCorners = value; }
		}

		[EditableProperty]
		public Color Color {
			get { return color; }
			set { color = value; }
		}
		
		public static void LoadContent()
		{
			Texture2D tex = ApplicationMgr.Instance.LoadContent<Texture2D>(@"Images\en_slasher");
			sprite = new AnimatedSprite(tex, tex.Width, tex.Height);
		}
    }
}
