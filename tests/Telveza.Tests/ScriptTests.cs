/*
 * Runs single levels built by EngineTests with a ForgottenSky script attached, and checks what the
 * scripts do: the journal pages they fill in, the level they load at the end and the checkpoint
 * they restore on death. Play attaches the script, serializes the level and loads it into a new
 * current GamePerspective. NextPerspective steps that game until the application swaps in another.
 * xUnit makes a new instance for each test, so the constructor restarts the engine every time.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Telveza.Application;
using Telveza.Gameplay;
using Telveza.Interface;
using Xunit;

namespace Telveza.Tests
{
    /// <summary>
    /// Levels run with their ForgottenSky scripts, the script assembly loaded by path as the game
    /// does it.
    /// </summary>
    public class ScriptTests
    {
        public ScriptTests()
        {
            TestEngine.Start();
        }

        private static GamePerspective Play(Level level, string script, bool createCheckpoint)
        {
            level.Script = Script.Load(script);
            GamePerspective perspective = new GamePerspective();
            ApplicationMgr.Instance.CurrentPerspective = perspective;
            // The level is loaded from its serialized bytes, so the script attached above must
            // survive saving and loading.
            perspective.LoadLevel(EngineTests.Save(level), createCheckpoint);
            return perspective;
        }

        /// <summary>
        /// Updates the current game until it is replaced, then returns the new one.
        /// </summary>
        private static GamePerspective NextPerspective()
        {
            Perspective current = ApplicationMgr.Instance.CurrentPerspective;
            for (int i = 0; i < 120 && ApplicationMgr.Instance.CurrentPerspective == current; i++)
                ((GamePerspective)current).Update(1 / 60f);
            Assert.NotSame(current, ApplicationMgr.Instance.CurrentPerspective);
            // The cast means the replacement must be a game view, not a menu.
            return (GamePerspective)ApplicationMgr.Instance.CurrentPerspective;
        }

        [Fact]
        public void Shelter2BeginsWithItsJournalPages()
        {
            GamePerspective game = Play(EngineTests.BuildLevel(new JournalTrigger { Name = "Journal1", Position = new Vector2(0, -300) }),
                                        "ForgottenSky.Shelter2", false);

            Assert.Equal("ForgottenSky.Shelter2", game.Level.Script.GetType().FullName);
            JournalTrigger journal = (JournalTrigger)game.Level.GetLayer("Gameplay").GetEntity("Journal1");
            // The pages sit in the trigger's private ArrayList field "text", read by reflection
            // since the trigger offers no other way to them.
            ArrayList pages = (ArrayList)typeof(JournalTrigger).GetField("text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(journal);
            Assert.Equal(new[] { "Brother, will you\nforgive me?", "Life must have\nbeen hard after\nI left..." }, pages.ToArray());
        }

        [Fact]
        public void ReachingEndOfLevelLoadsTheNextLevel()
        {
            Level shelter4 = EngineTests.BuildLevel();
            shelter4.Script = Script.Load("ForgottenSky.Shelter4");
            byte[] data = EngineTests.Save(shelter4);
            // A content root of its own holds this level; textures are already loaded.
            TestEngine.Content.RootDirectory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string file = Path.Combine(TestEngine.Content.RootDirectory, "Levels", "Shelter", "Shelter4.bin");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using (BinaryWriter writer = new BinaryWriter(File.Create(file)))
            {
                // The level file is an int length followed by that many bytes of level data.
                writer.Write(data.Length);
                writer.Write(data);
            }
            // Shelter2's end sends the player to Shelter4, which is why that file was written
            // first.
            Play(EngineTests.BuildLevel(new Trigger { Name = "EndOfLevel", Position = new Vector2(-72, -40) }), "ForgottenSky.Shelter2", false);

            Assert.Equal("ForgottenSky.Shelter4", NextPerspective().Level.Script.GetType().FullName);
        }

        [Fact]
        public void PlayerDeathBringsBackTheLastCheckpoint()
        {
            GamePerspective game = Play(EngineTests.BuildLevel(new Waypoint { Name = "Mark", Position = new Vector2(0, -300) }),
                                        "ForgottenSky.Shelter2", true);
            game.Update(1 / 60f);
            // The waypoint is moved after the level starts, so its position tells a new checkpoint
            // apart from the level as first loaded.
            game.Level.GetLayer("Gameplay").GetEntity("Mark").Position = new Vector2(123, -456);
            CheckpointRepository.Instance.AddCheckpoint();
            game.Update(1 / 60f);

            game.Level.Player.Kill();

            GamePerspective revived = NextPerspective();
            Assert.True(revived.Level.Player.IsAlive);
            // The waypoint keeps its moved position, so the revived level came from the checkpoint
            // added above.
            Assert.Equal(new Vector2(123, -456), revived.Level.GetLayer("Gameplay").GetEntity("Mark").Position);
        }
    }
}
