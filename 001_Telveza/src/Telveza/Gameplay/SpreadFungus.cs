/*
 * Wall-mounted enemy that snaps itself against its wall each tick and, whenever its cooldown runs
 * out, fires bullets in the three directions other than into that wall. A static field tracks
 * which fungus is nearest the player, so only that one plays the shoot sound, and only within 1000
 * units. Explosive crates, the boss eye and rocket-firing turrets kill it and spawn four gibs;
 * every other attacker is ignored. Position, wall direction and both cooldown counters are saved
 * and restored.
 */
using System;
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Enums;
using FarseerGames.FarseerPhysics.Mathematics;
using Telveza.Application;
using Telveza.Utilities;
using Telveza.Audio;
using Telveza.Visual;

namespace Telveza.Gameplay
{
    [AutoContentLoader]
    [EntityGroup("Enemies")]
    public class SpreadFungus : Entity, IAttackable
    {
        public const float MUZZLE_VELOCITY = 400f;
        public const float SHOOT_ORIGIN_OFFSET = 5.0f;
        public const float SHOOT_OFFSET = 22;

        /// <summary>
        /// Shared by all fungi; a fungus takes it over when it is closer to the player than the
        /// current holder, and the holder clears it when it dies.
        /// </summary>
        private static SpreadFungus closestFungus;

        /// <summary>
        /// Ticks between volleys, editable; currentCooldown counts down from it to zero.
        /// </summary>
        int cooldown = 120;
        int currentCooldown;
        /// <summary>
        /// Index into GameUnits.UnitDirs; the wall is searched for along the negated direction.
        /// </summary>
        int walldir = (int)Dir4.Up;

        static AnimatedSprite sprite;

        public SpreadFungus()
        {
        }

        public override void LoadState(SerializationInfo info, string prefix)
        {
            position = (Vector2)info.GetValue(prefix + "position", typeof(Vector2));

            walldir = (int)info.GetValue(prefix + "walldir", typeof(int));
            cooldown = info.GetInt32(prefix + "cooldown");
            currentCooldown = info.GetInt32(prefix + "currCooldown");
        }

        public override void SaveState(SerializationInfo info, string prefix)
        {
            info.AddValue(prefix + "position", position);

            info.AddValue(prefix + "walldir", walldir);
            info.AddValue(prefix + "cooldown", cooldown);
            info.AddValue(prefix + "currCooldown", currentCooldown);
        }

        public override void Think()
        {
            // Clamped so the counter stops at zero instead of going negative.
            currentCooldown = Math.Max(0, currentCooldown - 1);
            // For example, walldir 0 gives a rotation of π/2.
            rotation = (walldir + 1) * MathHelper.PiOver2;

            Entity intersection;
            float dist;

            int halfHeight = sprite.Height / 2;
            const float SIZE_FUDGE = 0.625f;
            // In the editor the ray has no range limit, so a fungus placed anywhere snaps to a
            // wall; in play it searches 0.625 of the sprite height, which is 40 units for the
            // 64-unit sprite.
            float searchRange = ApplicationMgr.Instance.EditorMode ? float.PositiveInfinity : SIZE_FUDGE * sprite.Height;

            Layer.Intersect(position, -GameUnits.UnitDirs[walldir], CollisionCategories.Cat1, searchRange, out intersection, out dist);
            if (intersection is Brush)
            {
                // Leaves the centre half a sprite height from the hit point: a hit at 40 with a
                // half height of 32 moves the fungus 8 units toward the wall.
                dist = dist - halfHeight;
                position = position - dist * GameUnits.UnitDirs[walldir];
            }

            Player p = this.Layer.Player;
            float distToPlayer = float.PositiveInfinity;
            if (p != null)
            {
                distToPlayer = (p.Position - Position).Length();
                // Each fungus compares itself with the current holder in its own Think.
                float distToClosest = closestFungus == null ? float.PositiveInfinity : (p.Position - closestFungus.Position).Length();
                if (distToPlayer < distToClosest) closestFungus = this;
            }

            // No shooting in editor mode, without a player, or while cooling down.
            if (!ApplicationMgr.Instance.EditorMode && p != null && currentCooldown == 0)
            {
                if (distToPlayer < 1000 && this == closestFungus)
                    AudioMgr.Instance.PlaySound("fungus_shoot");

                // Of the four directions, the one with (i + 2) % 4 equal to walldir is skipped;
                // walldir 1 skips i = 3, leaving three bullets.
                for (int i = 0; i <= 3; ++i)
                {
                    if ((i + 2) % 4 != walldir)
                    {
                        // Origin is 5 units below the centre, then 22 units along the firing
                        // direction.
                        Vector2 origin = Position + Vector2.UnitY * SHOOT_ORIGIN_OFFSET;
                        origin += GameUnits.UnitDirs[i] * SHOOT_OFFSET;

                        Bullet b = new Bullet(this);
                        b.Position = origin;
                        b.Velocity = GameUnits.UnitDirs[i] * MUZZLE_VELOCITY;
                        b.BulletType = BulletType.FungusBullet;

                        Layer.AddEntity(b);
                        // Reset inside the loop to the same value each time, which restarts the
                        // countdown after the volley.
                        currentCooldown = cooldown;
                    }
                }
            }
        }

        public void Attack(Entity attacker)
        {
            // For turrets, only rocket-firing ones count.
            if (attacker is ExplosiveCrate || attacker is BossEye || (attacker is Turret && ((Turret)attacker).ShootsRockets) || (attacker is RotoTurret && ((RotoTurret)attacker).ShootsRockets))
            {
                // spawn gibs
                for (int i = 0; i < 4; ++i)
                {
                    Gib g = new Gib(GibType.FungusGibs, i);
                    g.Position += position;
                    // Each gib's velocity from its constructor is scaled by 40.
                    g.AttackableBody.LinearVelocity *= 40.0f;
                    this.Layer.AddEntity(g);
                }

                this.Kill(attacker);
            }
        }

        public override void Draw(Renderer renderer, Camera camera, float parallax, Color tint)
        {
            // With cooldown 120, frame 1 shows once currentCooldown drops to 59 or below, and
            // frame 0 before that.
            int loaded = currentCooldown < (cooldown / 2) ? 1 : 0;

            renderer.DrawSprite(sprite, position, tint, (walldir+1) * MathHelper.PiOver2, sprite.Origin, 1.0f, SpriteEffects.None, 0, loaded, camera, parallax, false);
        }

        public override void OnDeath()
        {
            // Clearing lets another fungus take over on its next Think.
            if (this == closestFungus)
            {
                closestFungus = null;
            }
        }

		[EditableProperty]
        public Dir4 WallDirection
        {
            get { return (Dir4)walldir; }
            set { walldir = (int)value; }
        }

		[EditableProperty]
        public int Cooldown
        {
            get { return cooldown; }
            set { cooldown = value; }
        }

        public static void LoadContent()
        {
            Texture2D tex = ApplicationMgr.Instance.LoadContent<Texture2D>(@"Images\en_fungus");
            sprite = new AnimatedSprite(tex, 64, 64);
        }
    }
}
