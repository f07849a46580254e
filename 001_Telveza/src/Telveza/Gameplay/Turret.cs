/*
 * Wall-mounted enemy gun. Each Think runs queued jobs, turns the gun toward a goal angle while not
 * cooling down, and pulls the turret onto a wall brush behind it. When enabled with Killer
 * behaviour it traces toward the player to choose the goal angle and fires a bullet or rocket once
 * a trace along the barrel hits the player. Only ExplosiveCrate, BossEye and rocket-firing Turret
 * or RotoTurret attackers destroy it. Wall side, gun angle, rocket mode and cooldowns are saved by
 * name; the sprites are shared statics.
 */
using System;
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Telveza.Utilities;
using Telveza.Visual;
using Telveza.Audio;
using Telveza.Application;

namespace Telveza.Gameplay
{
    [EntityGroup("Enemies")]
    [AutoContentLoader]
    public class Turret : AIEntity, IAttackable
    {
        #region Constants

        private const float GUN_OFFSET = -8;
        public const float GUN_ROTATION_SPEED = 0.025f;
        public const int ROCKET_FRAME_OFFSET = 2;
        public const int MUZZLE_FLASH_TICKS = 10;
        public const int GUN_ORIGIN = 60;
        public const int GUN_ORIGIN_MIN = 40;
        public const float MUZZLE_VELOCITY = 400.0f;
        public const float MUZZLE_VELOCITY_ROCKETS = 200.0f;

        #endregion

        #region Fields

        private int cooldown = 60; // ticks between shots
        private int currentCooldown;
        private int walldir = (int)Dir4.Up; // wall turret is mounted to.

        private static AnimatedSprite baseSprite;
        private static AnimatedSprite gunSprite;
        private float gunRotation;
        private float goalGunRotation;
        private bool shootsRockets;

        private Bullet curShot;

        #endregion

        #region Creation and Save/Load

        public Turret() { }

        public override void LoadState(SerializationInfo info, string prefix)
        {
            base.LoadState(info, prefix);
            walldir = (int)info.GetValue(prefix + "walldir", typeof(int));
            this.gunRotation = info.GetSingle(prefix + "gunRotation");
            this.shootsRockets = info.GetBoolean(prefix + "shootsRockets");
            this.cooldown = info.GetInt32(prefix + "cooldown");
            this.currentCooldown = info.GetInt32(prefix + "currCooldown");
        }

        public override void SaveState(SerializationInfo info, string prefix)
        {
            base.SaveState(info, prefix);
            info.AddValue(prefix + "walldir", walldir);
            info.AddValue(prefix + "gunRotation", gunRotation);
            info.AddValue(prefix + "shootsRockets", shootsRockets);
            info.AddValue(prefix + "cooldown", cooldown);
            info.AddValue(prefix + "currCooldown", currentCooldown);
        }

        #endregion

        #region Behavior

        public override void Think()
        {
            ProcessJobs();

            // The gun only turns while not cooling down, so it holds still for the cooldown after
            // each shot.
            if (currentCooldown == 0)
                gunRotation = AIUtils.TurretAim(goalGunRotation, gunRotation, GUN_ROTATION_SPEED);

            // Counts down one per tick and stops at 0; 0 means ready to aim and fire.
            currentCooldown = Math.Max(0, currentCooldown - 1);
            // Base rotation is (walldir + 1) quarter turns, e.g. walldir 0 gives PI/2; the idle
            // gun angle used below is this minus PI/2, i.e. walldir * PI/2.
            rotation = (walldir + 1) * (float)(Math.PI / 2);

            // make sure the turret is always attached to the wall it is on
            float d = baseSprite.Height / 2;
            // In editor mode the wall search reaches any distance; in play it is limited to 0.625
            // of the base sprite height.
            float len = ApplicationMgr.Instance.EditorMode ? float.PositiveInfinity : (0.625f * baseSprite.Height);
            Entity wall;
            float depth;
            this.Layer.Intersect(position, -GameUnits.UnitDirs[walldir], FarseerGames.FarseerPhysics.Enums.CollisionCategories.Cat1, len, out wall, out depth);
            if (wall is Brush)
            {
                // Shifts along the ray so the wall ends half a base height from position: hit
                // depth 40 with height 64 moves the turret 8 units toward the wall.
                depth -= d;
                position -= depth * GameUnits.UnitDirs[walldir];
            }

            // look for player
            Player player = this.Layer.Player;
            if (IAmEnabled)
            {
                if (behavior == Behavior.Killer && player != null)
                {
                    Vector2 p = position + GUN_OFFSET * GameUnits.UnitDirs[walldir];
                    Entity trace;
                    Vector2 dir = player.Position - p;
                    dir.Normalize();
                    // Line of sight against Cat1 and Cat3 geometry up to aquisitionRadius; only a
                    // direct hit on the player aims at them, otherwise the gun returns to the idle
                    // angle.
                    this.Layer.Intersect(p, dir, FarseerGames.FarseerPhysics.Enums.CollisionCategories.Cat1 | FarseerGames.FarseerPhysics.Enums.CollisionCategories.Cat3, aquisitionRadius, out trace, out depth);
                    if (trace == player)
                    {
                        goalGunRotation = (float)Math.Atan2(dir.Y, dir.X);
                    }
                    else
                    {
                        goalGunRotation = rotation - (float)Math.PI / 2;
                    }
                    if (currentCooldown == 0)
                    {
                        dir = new Vector2((float)Math.Cos(gunRotation), (float)Math.Sin(gunRotation));
                        // A second trace along the gun's current angle, not the goal angle, so it
                        // fires only once the barrel has swung onto the player.
                        this.Layer.Intersect(p, dir, FarseerGames.FarseerPhysics.Enums.CollisionCategories.Cat1 | FarseerGames.FarseerPhysics.Enums.CollisionCategories.Cat3, aquisitionRadius, out trace, out depth);
                        // Rocket turrets keep one rocket in flight: they wait until the previous
                        // shot is null or no longer alive; bullet turrets have no such limit.
                        if (trace == player && depth < aquisitionRadius && (!shootsRockets || curShot == null || !curShot.IsAlive))
                        {
                            if (shootsRockets)
                                AudioMgr.Instance.PlaySound("rocket_shoot");
                            else
                                AudioMgr.Instance.PlaySound("shoot");

                            dir.X = (float)Math.Cos(gunRotation);
                            dir.Y = (float)Math.Sin(gunRotation);

                            this.curShot = shootsRockets ? new Rocket(this) : new Bullet(this);
                            // Spawns past the barrel tip: half the gun sprite width plus
                            // GUN_ORIGIN, e.g. 64 + 60 = 124 units from the pivot for a 128-wide
                            // gun frame.
                            this.curShot.Position = p + (gunSprite.Width / 2 + GUN_ORIGIN) * dir;
                            this.curShot.Velocity = (shootsRockets ? MUZZLE_VELOCITY_ROCKETS : MUZZLE_VELOCITY) * dir;
                            this.Layer.AddEntity(this.curShot);
                            this.currentCooldown = this.cooldown;
                        }
                    }
                }
                else
                {
                    goalGunRotation = rotation - (float)Math.PI / 2;
                }
            }
            else
            {
                // Disabled turrets set both angles to the idle one, so they resume from there
                // without turning.
                this.gunRotation = this.goalGunRotation = rotation - (float)Math.PI / 2;
            }
        }

        public void Attack(Entity attacker)
        {
            if (attacker is ExplosiveCrate
                || attacker is BossEye
                || (attacker is Turret && (attacker as Turret).ShootsRockets)
                || (attacker is RotoTurret && (attacker as RotoTurret).ShootsRockets))
            {
                // shatter it into 3 pieces.
                for (int i = 0; i < 3; i++)
                {
                    Gib g = new Gib(GibType.GrinderGibs, i % 3);
                    g.Position += position;
                    g.AttackableBody.LinearVelocity *= 40.0f;
                    this.Layer.AddEntity(g);
                }
                Kill(attacker);
            }
        }

        public override void Draw(Renderer renderer, Camera camera, float parallax, Color tint)
        {
            // Frame 3 for the first MUZZLE_FLASH_TICKS after a shot, frame 2 otherwise; rocket
            // turrets add ROCKET_FRAME_OFFSET, using frames 5 and 4.
            int st = (currentCooldown > cooldown - MUZZLE_FLASH_TICKS) ? 3 : 2;
            // Recoil: the pivot offset goes from GUN_ORIGIN_MIN right after firing back to
            // GUN_ORIGIN as cooldown runs out. With cooldown 60, currentCooldown 25 gives t = 25 /
            // 50 = 0.5 and moveBack 50; Max(1, ...) keeps the divisor from reaching zero.
            float moveBack = MathHelper.Lerp(GUN_ORIGIN, GUN_ORIGIN_MIN,
                Math.Min(1.0f, (float)currentCooldown / Math.Max(1, cooldown - MUZZLE_FLASH_TICKS)));
            renderer.DrawSprite(gunSprite, position + GUN_OFFSET * GameUnits.UnitDirs[walldir],
                tint, gunRotation, gunSprite.Origin - new Vector2(moveBack, 0), 1.0f, SpriteEffects.None, 0, st + (shootsRockets ? ROCKET_FRAME_OFFSET : 0), camera, parallax, false);
            renderer.DrawSprite(baseSprite, position + GUN_OFFSET * GameUnits.UnitDirs[walldir],
                tint, rotation, baseSprite.Origin, 1.0f, SpriteEffects.None, 0, 0, camera, parallax, false);
        }

        #endregion

        #region IAttackable Members

        public FarseerGames.FarseerPhysics.Dynamics.Body AttackableBody
        { get { return body; } }

        #endregion

        #region EditableProperty Members

        [EditableProperty]
        public Dir4 WallDirection
        {
            get { return (Dir4)walldir; }
            set
            {
                this.walldir = (int)value;
            }
        }

        [EditableProperty]
        public bool ShootsRockets
        {
            get { return this.shootsRockets; }
            set { this.shootsRockets = value; }
        }

        [EditableProperty]
        public int Cooldown
        {
            get { return cooldown; }
            set {
                cooldown = value;
            }
        }

        #endregion

        #region Content Management

        public static void LoadContent()
        {
            Texture2D tex = ApplicationMgr.Instance.LoadContent<Texture2D>(@"Images\en_turrets");
            gunSprite = new AnimatedSprite(tex, 128, 32);
            baseSprite = new AnimatedSprite(tex, 128, 64);
        }

        #endregion 
    }
}
