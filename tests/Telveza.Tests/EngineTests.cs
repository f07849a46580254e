/*
 * Tests the level model on its own: levels are built in code, round-tripped through
 * BinaryFormatter, and stepped with Level.Update. BuildLevel, Save, SaveAndLoad and Contents are
 * the shared helpers, and the first two are internal so that other test classes can reuse them.
 * Beyond saving and loading, the tests cover ray tracing through the brush tree, explosions, and
 * platforms that work through MoveJob queues.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using FarseerGames.FarseerPhysics.Enums;
using Microsoft.Xna.Framework;
using Telveza.Gameplay;
using Telveza.Interface;
using Telveza.Utilities;
using Xunit;

namespace Telveza.Tests
{
    public class EngineTests
    {
        public EngineTests()
        {
            // xUnit builds a new instance for each test, so this runs before every one.
            TestEngine.Start();
        }

        /// <summary>
        /// A "Gameplay" layer with a floor of metal brushes from x = -96 to 96 (top at y = -24), the
        /// player standing on it and the named entities placed above.
        /// </summary>
        internal static Level BuildLevel(params Entity[] entities)
        {
            Level level = new Level();
            Layer layer = new Layer("Gameplay");
            level.Layers.Add(layer);
            // Brush centres at -96, -48, 0, 48 and 96, giving five 48-wide tiles.
            for (int x = -96; x <= 96; x += 48)
            {
                Brush brush = new Brush(@"Images\br_metal", 48, 48, 0, 0, 1, Brush.CollisionType.Rectangle, true, 1);
                brush.Position = new Vector2(x, 0);
                layer.AddEntity(brush);
            }
            // Named "Player" so that a test can compare loaded.Player with the layer's entity of
            // that name.
            layer.AddEntity(new Player { Name = "Player", Position = new Vector2(-72, -40) });
            foreach (Entity entity in entities)
                layer.AddEntity(entity);
            return level;
        }

        /// <summary>
        /// Returns the bytes as an array, the form that GamePerspective.LoadLevel takes.
        /// </summary>
        internal static byte[] Save(Level level)
        {
            MemoryStream stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, level);
            return stream.ToArray();
        }

        private static Level SaveAndLoad(Level level)
        {
            return (Level)new BinaryFormatter().Deserialize(new MemoryStream(Save(level)));
        }

        private static object[] Contents(Layer layer)
        {
            // Each non-brush entity becomes a (type, name, position) tuple and each brush becomes
            // its position. Assert.Equal compares these arrays element by element, so the order
            // must survive the round trip as well as the values.
            return layer.NonBrushEntities.Select(e => (object)Tuple.Create(e.GetType(), e.Name, e.Position))
                .Concat(layer.Brushes.Select(b => (object)b.Position)).ToArray();
        }

        [Fact]
        public void SavedLevelLoadsWithTheSameEntities()
        {
            Level level = BuildLevel(new Crate { Name = "Box", Position = new Vector2(48, -200) },
                                     new Trigger { Name = "Exit", Position = new Vector2(96, -80) });

            Level loaded = SaveAndLoad(level);

            Assert.Equal("Gameplay", loaded.Layers.Single().Name);
            Assert.Equal(Contents(level.Layers[0]), Contents(loaded.Layers[0]));
            // BinaryFormatter keeps object identity within one graph. This checks that the level's
            // Player reference comes back as the same object that is in the layer, not a separate
            // copy.
            Assert.Same(loaded.Layers[0].GetEntity("Player"), loaded.Player);
        }

        [Fact]
        public void LevelDataHoldingAnotherTypeIsRefused()
        {
            MemoryStream stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, new Version(1, 2));

            // The bytes are well-formed serialized data of the wrong type. The loader must throw
            // rather than build a level from them.
            Assert.Throws<SerializationException>(() => new GamePerspective().LoadLevel(stream.ToArray(), false));
        }

        [Fact]
        public void TwoLayersWithEntitiesSaveAndLoad()
        {
            Level level = new Level();
            foreach (string name in new[] { "Back", "Front" })
            {
                Layer layer = new Layer(name);
                // X is the name's length, 4 for "Back" and 5 for "Front", so the two layers'
                // entities differ.
                layer.AddEntity(new Waypoint { Name = name + "Mark", Position = new Vector2(name.Length, -300) });
                level.Layers.Add(layer);
            }

            Level loaded = SaveAndLoad(level);

            Assert.Equal(new[] { "Back", "Front" }, loaded.Layers.Select(l => l.Name));
            Assert.Equal(Contents(level.Layers[0]), Contents(loaded.Layers[0]));
            Assert.Equal(Contents(level.Layers[1]), Contents(loaded.Layers[1]));
        }

        [Fact]
        public void DroppedCrateComesToRestOnTheBrushes()
        {
            Crate crate = new Crate { Name = "Box", Position = new Vector2(24, -200) };
            Level level = BuildLevel(crate);

            // 240 steps of 1/60 s is four simulated seconds, enough for the crate to fall from y =
            // -200 and settle.
            for (int i = 0; i < 240; i++)
                level.Update(null, 1 / 60f);

            Assert.True(crate.IsAlive);
            // The floor top is at -24. The range brackets y = -48, about 24 above that top, which
            // allows ±2.
            Assert.InRange(crate.Position.Y, -50f, -46f);
            Assert.InRange(crate.Position.X, 20f, 28f);
        }

        [Fact]
        public void RayTraceThroughTheBrushTreeFindsTheNearestBrushPastTheSplit()
        {
            // 40 brushes in a row make the tree split the x axis at 848.7, through the brush at
            // 864, which goes to both sides. The one above it at 880 lies past the split only.
            Level level = new Level();
            Layer layer = new Layer("Gameplay");
            level.Layers.Add(layer);
            foreach (Vector2 position in Enumerable.Range(0, 40).Select(i => new Vector2(48 * i, 0)).Concat(new[] { new Vector2(880, -60) }))
            {
                Brush brush = new Brush(@"Images\br_metal", 48, 48, 0, 0, 1, Brush.CollisionType.Rectangle, true, 1);
                brush.Position = position;
                layer.AddEntity(brush);
            }
            Layer loaded = SaveAndLoad(level).Layers[0];

            // Down from left of the split: it crosses the split, then meets the upper brush first.
            Entity hit;
            float t;
            // At t = 116 the ray is at (845 + 0.15 × 116, -200 + 116) = (862.4, -84). That is the
            // top face of the brush at (880, -60), which spans x 856 to 904 and y -84 to -36. So t
            // counts multiples of the direction as passed, not a normalized length.
            Assert.True(loaded.Intersect(new Vector2(845, -200), new Vector2(0.15f, 1), CollisionCategories.All, 1000, out hit, out t));
            Assert.Equal(new Vector2(880, -60), hit.Position);
            Assert.Equal(116f, t, 3);
        }

        [Fact]
        public void ExplosionOnAWallSurfaceStillReachesEntitiesInTheOpen()
        {
            Crate crate = new Crate { Name = "Box", Position = new Vector2(0, -48) };
            Level level = BuildLevel(crate);
            // One step first, so the bodies exist before the blast.
            level.Update(null, 1 / 60f);

            // On the top face of the floor, as where a rocket hits it.
            Explosion.Explode(null, level.Layers[0], new Vector2(40, -24), 200, 1000);

            // The blast point is on the floor's top face, and the crate's centre is about √(40² +
            // 24²) ≈ 46.6 away from it.
            Assert.False(crate.IsAlive);
        }

        [Fact]
        public void PlatformSpawnedOnItsOnlyWaypointStaysThere()
        {
            Level level = new Level();
            Layer layer = new Layer("Gameplay");
            level.Layers.Add(layer);
            MovingPlatform platform = new MovingPlatform { Name = "Lift", Position = new Vector2(300, 0) };
            layer.AddEntity(platform);
            // The only destination is the spot where the platform starts, so its distance to the
            // target is zero from the first step.
            platform.JobQueue.AddLast(new MoveJob(new Vector2(300, 0)));

            for (int i = 0; i < 60; i++)
                level.Update(null, 1 / 60f);

            // Exact equality is required, so not even a small drift is allowed.
            Assert.Equal(new Vector2(300, 0), platform.Position);
        }

        [Fact]
        public void JobQueueEntityWorksThroughItsMoveJobs()
        {
            Level level = new Level();
            Layer layer = new Layer("Gameplay");
            level.Layers.Add(layer);
            MovingPlatform platform = new MovingPlatform { Name = "Lift" };
            layer.AddEntity(platform);
            Vector2 first = new Vector2(300, 0), second = new Vector2(300, -300);
            platform.JobQueue.AddLast(new MoveJob(first));
            platform.JobQueue.AddLast(new MoveJob(second));

            int reachedFirst = -1, reachedSecond = -1;
            // At most 600 steps (ten seconds). The loop stops as soon as the second point is
            // reached, and that point only counts once the first has been.
            for (int i = 0; i < 600 && reachedSecond < 0; i++)
            {
                level.Update(null, 1 / 60f);
                if (reachedFirst < 0 && (platform.Position - first).Length() < 50)
                    reachedFirst = i;
                if (reachedFirst >= 0 && (platform.Position - second).Length() < 50)
                    reachedSecond = i;
            }

            Assert.True(reachedFirst >= 0 && reachedSecond > reachedFirst);
            // Reached moves go back to the end of the queue, so the platform patrols.
            Assert.Equal(first, ((MoveJob)platform.JobQueue.PeekFirst()).destination);
        }
    }
}
