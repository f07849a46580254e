/*
 * Builds small scenes of brushes, crates, players and ropes in one layer per test (xUnit makes a
 * new instance each time) and advances them a fixed number of Layer.Update calls. AddBrush makes
 * 48 × 48 metal rectangle brushes with a chosen friction, Add positions and adds any entity, and
 * Run treats 60 calls as one simulated second. The checks cover resting, sliding to a stop under
 * friction, how the player tells floor from wall, crushing, rope attach points and collision
 * masks, and rope climbing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Telveza.Gameplay;
using Xunit;

namespace Telveza.Tests
{
    /// <summary>
    /// The physics replacement as the engine drives it: brushes, crates, the player and ropes in
    /// a layer stepped by Layer.Update.
    /// </summary>
    public class PhysicsTests
    {
        private readonly Layer layer = new Layer("Gameplay");

        public PhysicsTests()
        {
            TestEngine.Start();
        }

        private Brush AddBrush(float x, float y, float friction)
        {
            // Friction is the last argument. The tests vary it between 0, 0.5 and 1.
            Brush brush = new Brush(@"Images\br_metal", 48, 48, 1, 0, 1, Brush.CollisionType.Rectangle, true, friction);
            brush.Position = new Vector2(x, y);
            layer.AddEntity(brush);
            return brush;
        }

        private T Add<T>(T entity, float x, float y) where T : Entity
        {
            entity.Position = new Vector2(x, y);
            layer.AddEntity(entity);
            return entity;
        }

        private void Run(float seconds)
        {
            // The time passed is 0. The step count, seconds × 60 compared as a float, is what sets
            // how long a run lasts.
            for (int i = 0; i < seconds * 60; ++i)
                layer.Update(null, 0);
        }

        [Fact]
        public void CrateDroppedOnBrushesComesToRestOnTopAndStays()
        {
            for (int x = -48; x <= 48; x += 48)
                AddBrush(x, 0, 1);
            // The brush tops are at y = -24, so a resting crate centre near -48 is 24 above them.
            Crate crate = Add(new Crate(), 10, -150);

            Run(2);
            Assert.InRange(crate.Position.Y, -48.5f, -47.5f);
            Vector2 rest = crate.Position;
            Run(3);
            // Three more seconds at rest may move the crate by at most 0.2.
            Assert.InRange((crate.Position - rest).Length(), 0, 0.2f);
        }

        [Fact]
        public void ControllerForceSlidesCrateAlongFloorUntilFrictionStopsIt()
        {
            for (int x = -48; x <= 240; x += 48)
                AddBrush(x, 0, 0.5f);
            Crate crate = Add(new Crate(), 0, -48);
            SimpleController push = new SimpleController(crate.AttackableBody);
            push.force = new Vector2(2500, 0);
            // The controller pushes only while it is in the simulation; it is removed after half a
            // second.
            layer.PhysicsSim.Add(push);

            Run(0.5f);
            float pushedTo = crate.Position.X;
            layer.PhysicsSim.Remove(push);
            Run(1);
            float stoppedAt = crate.Position.X;
            Run(1);

            Assert.InRange(pushedTo, 15, 40);
            // Once the push ends, the crate coasts 5 to 30 units in one second, then must not move
            // by more than 0.1.
            Assert.InRange(stoppedAt - pushedTo, 5, 30);
            Assert.InRange(crate.Position.X - stoppedAt, -0.1f, 0.1f);
            Assert.InRange(crate.Position.Y, -48.5f, -47.5f);
        }

        [Fact]
        public void PlayerHandlerTakesFloorBelowAsGroundButNotAWall()
        {
            // Made before the brushes, as Layer.LoadState does, so contact normals run from it.
            Player player = new Player();
            for (int x = 0; x <= 96; x += 48)
                AddBrush(x, 0, 1);
            // The wall tile centred at (96, -96) spans x 72 to 120, so its left face is at x = 72.
            AddBrush(96, -96, 1);
            // One pixel into the left face of the wall tile, in the air.
            Add(player, 57, -96);

            Run(0.05f);
            // Touching only the wall in the air, the player does not count it as ground, so
            // friction stays 0.
            Assert.Equal(0f, player.RayTraceGeom.FrictionCoefficient);
            // Pushed out of the wall by about one pixel, from x = 57 to about 56.
            Assert.InRange(player.RopeAnchor.Position.X, 55.5f, 56.1f);

            Run(1);
            // After a second the player has landed on the floor, and the ground friction is
            // applied.
            Assert.Equal(Player.PLAYER_FRICTION, player.RayTraceGeom.FrictionCoefficient);
            Assert.True(player.IsAlive);
        }

        [Fact]
        public void PlayerPushedDeepIntoABrushIsCrushed()
        {
            Player player = new Player();
            AddBrush(0, 0, 1);
            // Starts 11 above the brush centre at y = 0, well inside the tile, so a single step
            // must kill the player.
            Add(player, 0, -35);

            Run(1 / 60f);

            Assert.False(player.IsAlive);
        }

        [Fact]
        public void PlayerSteeringInTheAirAfterJumpingOffACrateLeavesTheCrateAlone()
        {
            Player player = new Player();
            // A frictionless floor would let any sideways push from the player move the crate, so
            // the check below would see it.
            for (int x = -96; x <= 96; x += 48)
                AddBrush(x, 0, 0);
            Crate crate = Add(new Crate(), 0, -48);
            // Placed just above the crate, whose top is at -72.
            Add(player, 0, -90);
            Run(0.5f);
            float crateX = crate.Position.X;

            // The finally block clears the static key set even if a step throws, so later tests do
            // not start with Space or D held.
            try
            {
                Keyboard.HeldKeys.Add(Keys.Space);
                Run(0.2f);
                Keyboard.HeldKeys.Add(Keys.D);
                Run(0.2f);
            }
            finally
            {
                Keyboard.HeldKeys.Clear();
            }

            // Still well above the crate after jumping and steering, with the crate moved by less
            // than half a unit.
            Assert.True(player.Position.Y < -100);
            Assert.InRange(crate.Position.X - crateX, -0.5f, 0.5f);
        }

        [Fact]
        public void RopeLeftConnectionIsItsAttachPointOnTheAnchor()
        {
            Brush left = AddBrush(-96, -200, 1);
            Brush right = AddBrush(96, -200, 1);
            // Offsets are relative to each brush: -96 + 24 = -72 and 96 - 24 = 72. The connections
            // are these world points.
            Rope rope = new Rope(left, new Vector2(24, 0), right, new Vector2(-24, 0));
            layer.AddEntity(rope);

            Assert.Equal(new Vector2(-72, -200), rope.LeftConnection);
            Assert.Equal(new Vector2(72, -200), rope.RightConnection);
        }

        [Fact]
        public void CrateFallsThroughRopeWhoseMaskExcludesIt()
        {
            for (int x = -48; x <= 48; x += 48)
                AddBrush(x, 0, 1);
            Brush left = AddBrush(-96, -200, 1);
            Brush right = AddBrush(96, -200, 1);
            // The crate starts at y = -300, above the rope's height, and still ends up resting on
            // the floor.
            layer.AddEntity(new Rope(left, new Vector2(-72, -200), right, new Vector2(72, -200)));
            Crate crate = Add(new Crate(), 0, -300);

            Run(2);

            Assert.InRange(crate.Position.Y, -48.5f, -47.5f);
        }

        [Fact]
        public void RopeHoldsHangingCrateAtItsLengthWhileClimbing()
        {
            Brush ceiling = AddBrush(0, -400, 1);
            // The ceiling brush's bottom face, 24 below its centre at -400, is where the rope is
            // anchored.
            Vector2 anchor = new Vector2(0, -376);
            Crate crate = Add(new Crate(), 0, -76);
            Rope rope = new Rope(ceiling, anchor, crate, Vector2.Zero);
            layer.AddEntity(rope);

            Run(3);
            float hanging = (crate.Position - anchor).Length();
            // Hanging starts at a distance of 300 and may stretch up to 315.
            Assert.InRange(hanging, 300, 315);

            // A second of climbing takes 60 * 0.085 off each of the 19 inner links.
            for (int i = 0; i < 60; ++i)
            {
                // 5.1 taken off each of 19 links comes to about 96.9 in total, which the range
                // hanging - 100 to hanging - 94 allows for.
                rope.decreaseLength(1);
                Run(1 / 60f);
            }
            Run(3);
            Assert.InRange((crate.Position - anchor).Length(), hanging - 100, hanging - 94);
        }
    }
}
