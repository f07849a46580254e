using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Enums;
using Telveza.Visual;
using Telveza.Interface;
using Telveza.Application;
using Telveza.Audio;
using Telveza.Utilities;

namespace Telveza.Gameplay
{
    /// <summary>
    /// Player entity: a non-rotating circle body that walks, jumps, swings on a rope and attacks
    /// with a timed sphere.
    /// </summary>
    [EntityGroup("Characters")]
    [AutoContentLoader]
    public class Player : PhysicalEntity, IRopeable, IRayTraceableEntity, IAttackable
    {
        #region Constants
        public static float MAX_ROPE_LENGTH		=	400f;
        public static float PLAYER_WEIGHT		=	5f;
        public static float PLAYER_FRICTION		=	3f;
        public static float PLAYER_SPEED		=	200f;
        public static float PLAYER_ACCEL		=	60f;
        public static float PLAYER_JUMPVEL		=	300f;
        public static float PLAYER_SWING_SPEED	=	2500f;
        public static float PLAYER_AIR_XSPEED	=	150f;
        public static float PLAYER_AIR_XACCEL	=	30f;
        public static float ATTACK_SPHERE_RADIUS=	64f;
        public static float ATTACK_IMPULSE		=   400f;
        public static float ATTACK_COOLDOWN		=	400f;
        /// <summary>
        /// Fraction of the player's walking force pushed back onto a movable platform underfoot.
        /// </summary>
        public static float OPPOSING_FORCE_COEF =	0.8f;
        #endregion

        #region Static Resources
        private static AnimatedSprite sprite = null;
        private static AnimatedSprite attackSprite = null;
        public static void LoadContent()
        {
            Texture2D text = ApplicationMgr.Instance.LoadContent<Texture2D>("Images\\pl_caelum");
            sprite = new AnimatedSprite(text, 32, 32);
            attackSprite = new AnimatedSprite(text, 64, 64);
        }
        #endregion

        #region State Variables
        private bool onGround;
        /// <summary>
        /// Counts down from 4 each tick; the player counts as grounded while it is above zero.
        /// </summary>
        private byte groundTicks;
        private int ropeCooldown;
		private bool facingRight = true;

        private PlayerForce fcntrl;
        #endregion

        #region Animation Variables
        //Geometry
        private FarseerGames.FarseerPhysics.Collisions.Geom attackSphere;
        
        //Rope Variables
        private Rope rope;

        /// <summary>
        /// Milliseconds left in the current attack, scaled by DT; zero means an attack may start.
        /// </summary>
        private float attackCooldown;

        //Animations
        private Animation walkAnimation;
		private Animation idleAnimation;
		private Animation currentAnimation;
        #endregion

        #region Constructor(s)
		public Player() : base()
		{ //XNA required default constructor
			walkAnimation = new Animation(7, 0, 4);
			idleAnimation = new Animation(1, 1, 1);
			currentAnimation = walkAnimation;

            //Geometry
            body = BodyFactory.Instance.CreateCircleBody(sprite.Width / 2, PLAYER_WEIGHT);
            geom = GeomFactory.Instance.CreateCircleGeom(body, sprite.Width / 2, 32);
            geom.CollisionCategories = CollisionCategories.Cat3;
            geom.CollidesWith = CollisionCategories.Cat1 | CollisionCategories.Cat4 | CollisionCategories.Cat5;
			geom.Tag = this;
            geom.CollisionHandler = this.CollisionHandler;
			
			// Attack sphere shares the player's body but is only in the simulation while an attack
			// is running.
			attackSphere = GeomFactory.Instance.CreateCircleGeom(body, ATTACK_SPHERE_RADIUS, 32);
			attackSphere.CollisionCategories = CollisionCategories.Cat2;
			attackSphere.CollidesWith = CollisionCategories.Cat4 | CollisionCategories.Cat5;
			attackSphere.CollisionHandler = this.AttackHandler;
			
            onGround = false;
            groundTicks = 0;
            ropeCooldown = 0;
        }

		public void Attack(Entity killa)
		{
			Kill(killa);
		}
        #endregion

        #region Rope
		/// <summary>
		/// Gets the Entity to which the player's rope is attached, or null if the player isn't currently connected.
		/// </summary>
		public Entity RopeAttachment
		{
			get
			{
				if (rope != null && !rope.Broken)
					return rope.LeftEntity;
				return null;
			}
		}
		#endregion
		
        #region FarseerPhysics CollisionHandler
        /// <summary>
        /// Returns true so the player always collides physically with what it touches.
        /// </summary>
        private bool CollisionHandler(Geom mine, Geom otherg, ContactList contacts)
        {
            Entity other = (Entity)otherg.Tag;
            if (other is CollapsingBrush)
                (other as CollapsingBrush).Nudge();
            if (other is Brush && (other as Brush).Deadly)
                this.Kill(other);
            if (other != null)
			foreach (Contact contact in contacts)
			{
				// A separation deeper than -3 means the player was pushed through a solid, so it
				// is crushed.
				if (contact.Seperation < -3f) //can't just check for completely seperated objects because we may actually penetrate a wall a very small amount
				{ //something is pushing the player SO hard they get squished through the wall hardcore. That's Godly
					Kill();
					return true;
				}
				// A contact normal pointing mostly downward (Y > 0.5) is treated as standing on
				// something, and that body becomes the platform that receives the reaction force.
				if (contact.Normal.Y > 0.5f) //are we hitting something below, ie we're on the ground
				{
					groundTicks = 4; //assume we're on the ground for the next 4 game ticks
                    this.fcntrl.platform = otherg.Body;
                    break;
				}
			}
			return true;
        }
		
		/// <summary>
		/// Returns false so the attack sphere pushes targets through velocity only, never as a
		/// physical collision.
		/// </summary>
		private bool AttackHandler(Geom geom1, Geom geom2, ContactList contacts)
		{
			object other = (geom1 == attackSphere) ? geom2.Tag : geom1.Tag;
			if (other is IPlayerAttackable && (other as Entity).IsAlive)
			{
				Body b = ((IPlayerAttackable)other).AttackableBody;
				Vector2 attack = b.Position - this.position;
				attack.Normalize();
				// Dividing by mass makes this an impulse: lighter bodies are thrown faster. E.g. a
				// mass-4 cube gains 100 units of speed.
				attack *= ATTACK_IMPULSE / b.Mass;
				b.LinearVelocity += attack;
				if (other is IAttackable)
					((IAttackable)other).Attack(this);
			}
			return false;
		}
        #endregion
		
        #region Simulation Methods
        public override void Think()
        {
            currentAnimation.Update(ApplicationMgr.Instance.DT);

            this.position = body.Position;

            //Alright, groundTicks has been setup by the CollisionHandler, but the purpose of it
            //is to prevent the Player from flickering between a grounded and a aerial state when his base is on, or next-to-on the ground.
            if (groundTicks > 0)
            {
                --groundTicks;
                onGround = true;
            }
            else
            {
                onGround = false;
                // Off the ground there is no platform to push back against.
                fcntrl.platform = null;
            }

            //Handle Geometric Friction
            if (onGround)
                geom.FrictionCoefficient = PLAYER_FRICTION;
            else
                geom.FrictionCoefficient = 0;

            //The player should NEVER be spinning.
            body.AngularVelocity = 0;
            body.Rotation = 0;

            float dist;
            Entity hitEntity;
            if (onGround)
            { //this wierd first part of the conditional is because i want to test the amount of room directly under the base, not at an angle, since we'll only raise the base height
                // Casts straight down one unit beyond the radius and snaps the body so it rests
                // 0.4 above the floor, keeping it from sinking in.
                Layer.Intersect(position, GameUnits.UnitDirs[(int)Dir4.Down], geom.CollisionCategories, sprite.Width / 2 + 1, out hitEntity, out dist);

                if (hitEntity != null)
                {
                    position.Y += dist - sprite.Width / 2 + 0.4f; //make sure we dont walk through the floor, but fine-tune it to the sprite's dimensions
                    body.Position = position;
                }
            }

            PlayerController controller = ApplicationMgr.Instance.PlayerControl;
            if (controller == null)
                return;

            //Actual direction
            Vector2 velocVect = controller.GetPlayerMovement();
			
			float xTravel = PLAYER_SPEED * velocVect.X;
			if (xTravel > 0)
				facingRight = true;
			else if (xTravel < 0)
				facingRight = false;
			
			Animation neededAnimation = (velocVect.X != 0) ? walkAnimation : idleAnimation;
			if (neededAnimation != currentAnimation)
			{
				neededAnimation.Reset();
				currentAnimation = neededAnimation;
			}

            Vector2 velocity = body.LinearVelocity;
            // Cleared every tick, so no force persists unless it is set again below.
            fcntrl.force = Vector2.Zero;
            if (onGround)
            {
                float playerVel = velocity.X;
                // Speed is measured relative to a moving platform so walking on one is capped the
                // same way as on the ground.
                if (fcntrl.platform != null && !fcntrl.platform.IsStatic)
                    playerVel -= fcntrl.platform.LinearVelocity.X;

                //Horizontal motions
                Vector2 force = Vector2.Zero;

                //they accelerate horizontally by up to PLAYER_SPEED
                force.X = xTravel * PLAYER_ACCEL;

                // Dividing by the input direction makes the cap apply only to speed along the
                // pressed direction. With no input the result is infinite or NaN, so the
                // comparison fails and no force is applied.
                if (playerVel / velocVect.X < PLAYER_SPEED)
                    fcntrl.force = force;
            }

            //Handle rope synthesis
            if (rope != null && rope.Connected)
            {
                // The rope length follows the vertical input: up calls increaseLength, down calls
                // decreaseLength.
                if (velocVect.Y < 0)
                    rope.increaseLength(-velocVect.Y);
                if (velocVect.Y > 0)
                    rope.decreaseLength(velocVect.Y);

                if (!onGround && xTravel != 0)
                {
                    Vector2 ropedir = rope.RightConnection - rope.LeftConnection;
                    ropedir.Normalize();
                    // A swing push is only applied while the player hangs below the anchor.
                    if (ropedir.Y > 0)
                    {
                        // Rotates the rope direction 90° to get the swing tangent; dist is reused
                        // as a temporary.
                        dist = ropedir.X;
                        ropedir.X = -ropedir.Y;
                        ropedir.Y = dist;
                        if (facingRight)
                            ropedir *= -1;

                        ropedir *= PLAYER_SWING_SPEED;
                        if (ropedir.Y > 0) //we only want to apply a force in the down (or parallel to the surface) direction
                            body.ApplyForce(ropedir);
                    }
                }
            }
            else if (!onGround && velocity.X / velocVect.X < PLAYER_AIR_XSPEED)
            {
                fcntrl.force = new Vector2(velocVect.X * PLAYER_AIR_XSPEED * PLAYER_AIR_XACCEL, 0);
            }

            //Handle jumping
            if (controller.IsJumping())
            {
                if (onGround)
                {
                    AudioMgr.Instance.PlaySound("jump");
                    // Math.Min keeps any faster upward speed already present (negative Y is up).
                    velocity.Y = Math.Min(-PLAYER_JUMPVEL, velocity.Y);
                }
                else if (rope != null && rope.Connected)
                {
                    AudioMgr.Instance.PlaySound("rope_jump");
                    Vector2 ropedir = rope.RightConnection - rope.LeftConnection;
                    ropedir.Normalize();
                    // A rope jump only lifts the player when the rope isn't pointing steeply
                    // upward from the anchor, or when the rope is almost zero length.
                    if (ropedir.Y > -0.25 || this.Rope.Length < 1) //let the player jump while swinging below (tangent to) the rope... but not while going uphill
                    {
                        velocity.Y = Math.Min(-PLAYER_JUMPVEL, velocity.Y);
                    }
                }

                // Jumping always detaches the rope, whether or not it gave any lift.
                if (rope != null)
                {
                    //either way kill our rope cuz we jumpin this mo-fo

                    rope.Kill();
                    rope = null;
                }
            }

            // Red means no valid anchor; it turns white below only when the aimed target has an
            // anchor.
            controller.ReticleColor = Color.Red;

            //Find a rope anchor and make the rope
            if (ropeCooldown == 0)
            {
                Vector2 direction = controller.GetAimDirection();
                if (direction != Vector2.Zero && Layer.Intersect(position, direction, CollisionCategories.Cat1 | CollisionCategories.Cat4 | CollisionCategories.Cat5, MAX_ROPE_LENGTH, out hitEntity, out dist) &&
                    dist < MAX_ROPE_LENGTH && hitEntity != null && hitEntity is IRopeable)
                {
                    if (((IRopeable)hitEntity).RopeAnchor != null)
                        controller.ReticleColor = Color.White;
                    if (controller.IsRoping())
                    {
                        if (rope == null || !rope.Connected) //if we don't already have a rope, attach one
                        {
                            if (rope != null) //if we have a rope, kill it D=
                            {
                                rope.Kill();
                                rope = null;
                            }

                            AudioMgr.Instance.PlaySound("rope_attach");

                            Body anchor = ((IRopeable)hitEntity).RopeAnchor;
                            // The attach offset is the hit point relative to the anchor body, or
                            // to the entity's position when it has none.
                            rope = new Rope(hitEntity, position + dist * direction - (anchor == null ? hitEntity.Position : anchor.Position), this, Vector2.Zero);

                            Layer.AddEntity(rope);
                            if (hitEntity is CollapsingBrush)
                                (hitEntity as CollapsingBrush).Nudge();
                            // Blocks new ropes for 60 ticks.
                            ropeCooldown = 60;
                        }
                    }
                }
            }
            else
                --ropeCooldown;

            // The sphere is removed one tick after it was added, when the cooldown still holds its
            // starting value, so a hit lasts a single physics step.
            if (attackCooldown == ATTACK_COOLDOWN)
                this.Layer.PhysicsSim.Remove(this.attackSphere);
			attackCooldown = Math.Max(0, attackCooldown - ApplicationMgr.Instance.DT);
			
            if (controller.IsAttacking() && this.attackCooldown == 0)
            {
                attackCooldown = ATTACK_COOLDOWN;
                Layer.PhysicsSim.Add(this.attackSphere);
                AudioMgr.Instance.PlaySound("player_attack");
            }

            //Replace our velocity at the very very end
            body.LinearVelocity = velocity;
        }

        public override void Draw(Renderer renderer, Camera camera, float parallax, Color tint)
        {
            SpriteEffects face = facingRight ? SpriteEffects.None : SpriteEffects.FlipHorizontally;

            // Draw player
            if (attackCooldown > 0)
            {
                // Attack progress runs 0 to 4 over the cooldown. Two neighbouring frames are
                // blended: e.g. 2.3 draws frame 6 fully and frame 7 at 30% alpha.
                float attacking = 4 * (1f - attackCooldown / ATTACK_COOLDOWN);
                int nextFrame = (int)Math.Ceiling(attacking);
                int baseFrame = (int)Math.Floor(attacking);
                float interFrame = attacking - baseFrame;
                renderer.DrawSprite(attackSprite, position, new Color(255, 255, 255, 255), 0, attackSprite.Origin + new Vector2(0, sprite.Origin.Y), 1f, face, 0f, 4 + baseFrame, camera, parallax, false);
                renderer.DrawSprite(attackSprite, position, new Color(255, 255, 255, (Byte)(interFrame * 255)), 0, attackSprite.Origin + new Vector2(0, sprite.Origin.Y), 1f, face, 0f, 4 + nextFrame, camera, parallax, false);
            }
            else
                renderer.DrawSprite(sprite, position, tint, body.Rotation, sprite.Origin, 1f, face, 0f, currentAnimation.Frame, camera, parallax, false);
        }
		#endregion

        #region Transience
        public override void OnBirth()
		{
			body.Position = position;
            body.Rotation = 0;
            body.LinearVelocity = tveloc;

            fcntrl = new PlayerForce(body);

			Layer.PhysicsSim.Add(body);
            Layer.PhysicsSim.Add(geom);
            Layer.PhysicsSim.Add(fcntrl);
		}

		public override void OnDeath()
		{
			Layer.PhysicsSim.Remove(body);
			Layer.PhysicsSim.Remove(geom);
            Layer.PhysicsSim.Remove(fcntrl);
            // Cleanup always happens; the sound and gibs only come with a real death outside the
            // editor.
            if (ApplicationMgr.Instance.EditorMode || IsAlive)
                return;

            AudioMgr.Instance.PlaySound("player_die");
            for (int i = 0; i < 5; ++i)
            {
                Gib g = new Gib(GibType.PlayerGibs, i);
                g.Position += position;
                Layer.AddEntity(g);
            }
		}
		
		public override void LoadState(System.Runtime.Serialization.SerializationInfo info, String prefix)
		{
			base.LoadState(info, prefix);
			
			rotation = (float)info.GetValue(prefix+"rotation", typeof(float));
			facingRight = (bool)info.GetValue(prefix+"facingRight", typeof(bool));
			int ropeID = (int)info.GetValue(prefix+"rope", typeof(int));
			// -1 marks no rope, matching SaveState.
			if (ropeID > -1)
				rope = (Rope)Layer.GetEntity(ropeID);
		}

		public override void SaveState(System.Runtime.Serialization.SerializationInfo info, String prefix)
		{
			base.SaveState(info, prefix);

			info.AddValue(prefix+"rotation", body.Rotation);
			info.AddValue(prefix+"facingRight", facingRight);
			// A rope is stored by its layer ID so it can be looked up again on load.
			int ropeID = (rope != null) ? rope.LayerID : -1;
			info.AddValue(prefix+"rope", ropeID);
		}

        public void ChangeMass(float newMass)
        {
            body.Mass = newMass;
        }

        #region Implementing IRopeable
        public Body RopeAnchor
        {
            get { return body; }
        }
        #endregion

        #region IRaytrace Interface Passthrough
        public Geom RayTraceGeom
        {
            get { return geom; }
        }
        #endregion

		public Rope Rope
		{
			get { return rope; }
		}

		public float MinImpulseToDie
		{
			get { return 0; }
		}
		#endregion
		
		#region Definitions
		/// <summary>
		/// Physics controller that applies the walking force each step and pushes the platform back
		/// the opposite way.
		/// </summary>
		class PlayerForce : Controller
		{
			public Body body;
            public Body platform;
            public Vector2 force;

			public PlayerForce(Body b)
			{
				body = b;
				force = Vector2.Zero;
			}

			public override void Update(float dt)
			{
				body.ApplyForce(force);

                //if we're being affected (platform isn't null) and the platform is actually able to be affected, actually
                //affect it accordingly
                if (platform != null && !platform.IsStatic)
                    platform.ApplyForce(-OPPOSING_FORCE_COEF * force);
			}

			public override void Validate()
			{
			}
		}
		#endregion
    }
}
