/*
 * Drives the whole game through menus, key presses and frame steps with a GameDriver, and checks
 * where each path leads by the screen type, the player's position and the running level script.
 * ScriptName and WalkRightUntil are the shared probes: one names the current level's script and
 * the other walks the player right through any journal dialogs. Every test builds its own
 * GameDriver, and most return to the main menu with Escape and "Main Menu" before loading another
 * stage.
 */
using System;
using Microsoft.Xna.Framework.Input;
using Telveza.Application;
using Telveza.Gameplay;
using Telveza.Interface;
using Xunit;

namespace Telveza.Tests
{
    public class PlayTests
    {
        /// <summary>
        /// Gives the full type name of the current level's script, such as "ForgottenSky.Factory3",
        /// or null when the level has no script, so a test can compare it with plain strings.
        /// </summary>
        static string ScriptName()
        {
            Script script = GamePerspective.Current.Level.Script;
            return script == null ? null : script.GetType().FullName;
        }

        /// <summary>
        /// Walks right, reading every journal page on the way, until done or time runs out.
        /// Returns whether a journal opened.
        /// </summary>
        static bool WalkRightUntil(GameDriver game, Func<bool> done)
        {
            bool journal = false;
            // The loop stops after 3000 passes even if done never turns true, and a pass spent
            // paging a journal counts toward that limit.
            for (int i = 0; i < 3000 && !done(); i++)
            {
                if (game.Screen is DialogPerspective)
                {
                    journal = true;
                    // D is let go while a dialog is up, and the next walking pass holds it again.
                    game.Release(Keys.D);
                    game.Press(Keys.Space);
                }
                else
                {
                    game.Hold(Keys.D);
                    game.Frames(1);
                }
            }
            // Done may turn true while D is held, so it is let go here and the caller starts with
            // no key down.
            game.Release(Keys.D);
            return journal;
        }

        [Fact]
        public void NewGameYesPlaysTheTutorialAndNoTheIntroThenTheArboretum()
        {
            GameDriver game = new GameDriver();
            game.Point("New Game");
            Assert.Equal("TutorialMenu", game.Screen.GetType().Name);
            game.Point("YES");
            Assert.IsType<GamePerspective>(game.Screen);
            Assert.Equal("ForgottenSky.Tutorial", ScriptName());

            // Escape opens the pause menu, whose "Main Menu" item leads back to where "New Game"
            // can be chosen again.
            game.Press(Keys.Escape);
            game.Point("Main Menu");
            game.Point("New Game");
            game.Point("NO");
            Assert.Equal("ForgottenSky.Intro", ScriptName());
            Assert.IsType<DialogPerspective>(game.Screen);
            while (game.Screen is DialogPerspective) game.Press(Keys.Space);

            // A second's wait and the 20 second camera pan, then the Arboretum.
            game.Frames(1300);
            Assert.Equal("ForgottenSky.Arboretum", ScriptName());
        }

        [Fact]
        public void PlayerWalksJumpsRopesAndAttacksInTheCustomLevelAsTheCameraFollows()
        {
            GameDriver game = new GameDriver();
            game.Point("Custom Level");
            game.Point("Sample");
            Assert.IsType<GamePerspective>(game.Screen);
            game.Frames(30);
            Player player = game.Player;
            // Floor and start are read after 30 frames so the player has settled on the ground.
            float floor = player.Position.Y;
            float start = player.Position.X;
            Entity crate = GamePerspective.Current.Level.GetLayer("Gameplay").GetEntity("Crate");

            // Aim at the crate to the right and fire the rope, then change its length.
            Mouse.X = 512 + 80;
            // The back buffer is 1024 by 768, so this aims 80 pixels right of the screen centre at
            // its mid height.
            Mouse.Y = 384;
            game.Press(Keys.C);
            Assert.NotNull(player.Rope);
            // The fired rope must end on the crate, which the rope calls its LeftEntity.
            Assert.Same(crate, player.Rope.LeftEntity);
            float length = player.Rope.Length;
            game.Hold(Keys.S);
            game.Frames(10);
            game.Release(Keys.S);
            // Holding S for 10 frames must change the rope length; only a change is checked, not
            // its direction.
            Assert.NotEqual(length, player.Rope.Length);

            // Jumping lets go of the rope.
            game.Press(Keys.Space);
            game.Frames(3);
            // Smaller Y is higher here: three frames after the jump the player is more than 5
            // units above the floor.
            Assert.True(player.Position.Y < floor - 5);
            Assert.Null(player.Rope);
            game.Frames(60);
            // Sixty frames later the player must be back within 2 units of the floor.
            Assert.InRange(player.Position.Y, floor - 2, floor + 2);

            game.Hold(Keys.D);
            game.Frames(30);
            game.Release(Keys.D);
            Assert.True(player.Position.X > start + 50);
            Assert.InRange(player.Position.Y, floor - 2, floor + 2);
            // The camera must follow, ending more than 25 units right of where the player began.
            Assert.True(GamePerspective.Current.Camera.Position.X > start + 25);

            // Walks on until the crate is less than 60 units ahead, close enough for the attack on
            // Z to destroy it.
            WalkRightUntil(game, () => crate.Position.X - player.Position.X < 60);
            game.Press(Keys.Z);
            game.Frames(2);
            Assert.False(crate.IsAlive);
        }

        [Fact]
        public void PauseResumesOrReturnsToTheMainMenu()
        {
            GameDriver game = new GameDriver();
            game.LoadStage("Arboretum");
            GamePerspective playing = GamePerspective.Current;

            game.Press(Keys.Escape);
            Assert.IsType<PauseMenu>(game.Screen);
            game.Point("Resume Game");
            // Resuming must give back the very same GamePerspective, not a new one.
            Assert.Same(playing, game.Screen);

            game.Press(Keys.P);
            Assert.IsType<PauseMenu>(game.Screen);
            game.Press(Keys.P);
            Assert.Same(playing, game.Screen);

            game.Press(Keys.Escape);
            game.Point("Main Menu");
            Assert.IsType<MainMenu>(game.Screen);
        }

        [Fact]
        public void DeathRevivesAtTheLastCheckpointAndLoadGameRestoresOne()
        {
            GameDriver game = new GameDriver();
            game.LoadStage("Arboretum");
            game.Frames(2);
            float start = game.Player.Position.X;
            game.Hold(Keys.D);
            game.Frames(30);
            game.Release(Keys.D);
            Assert.True(game.Player.Position.X > start + 50);

            game.Player.Kill();
            game.Frames(70);
            Assert.True(game.Player.IsAlive);
            // The player revives within 5 units of where the stage began, even though they had
            // walked more than 50 units right.
            Assert.InRange(game.Player.Position.X, start - 5, start + 5);

            game.Press(Keys.Escape);
            game.Point("Main Menu");
            game.Point("Load Game");
            game.Point("Checkpoint"); // the newest, listed first
            Assert.IsType<GamePerspective>(game.Screen);
            Assert.NotNull(game.Player);
        }

        [Fact]
        public void EndOfLevelLoadsTheNextLevelAndTheBossLevelEndsInTheCredits()
        {
            GameDriver game = new GameDriver();
            game.LoadStage("Factory", "Compactors (3)");
            Assert.Equal("ForgottenSky.Factory3", ScriptName());
            // The walk returns true only if a journal dialog came up on the way, so Factory3 must
            // show one before it ends.
            Assert.True(WalkRightUntil(game, () => ScriptName() != "ForgottenSky.Factory3"));
            Assert.Equal("ForgottenSky.Factory4", ScriptName());

            game.Press(Keys.Escape);
            game.Point("Main Menu");
            game.LoadStage("Boss");
            WalkRightUntil(game, () => game.Screen is CreditsMenu);
            Assert.IsType<CreditsMenu>(game.Screen);
        }

        [Fact]
        public void EachLoadStageItemPlaysItsLevel()
        {
            // Each row is an area, then the menu item inside it when the area has several, then
            // the expected script name; a null script means that level runs with no script.
            string[][] stages = {
                new[] { "Arboretum", "Arboretum" },
                new[] { "Factory", "FactoryIntro (1)", "Factory1" }, new[] { "Factory", "Grinders (2)", "Factory2" },
                new[] { "Factory", "Compactors (3)", "Factory3" }, new[] { "Factory", "Pistons (4)", "Factory4" },
                new[] { "Factory", "FactoryChallenge (5)", "Factory5" },
                new[] { "Magma", "MagmaIntro (1)", "Magma1" }, new[] { "Magma", "Fireballs (2)", "Magma2" },
                new[] { "Magma", "CollapsingBrushes (3)", "Magma3" }, new[] { "Magma", "Slashers (4)", "Magma4" },
                new[] { "Magma", "MagmaChallenge (5)", "Magma5" },
                new[] { "Hydro", "GrinderFling (1)", "Hydro1" }, new[] { "Hydro", "SpreadFungus (2)", null },
                new[] { "Hydro", "ElectricBalls (3)", "Hydro3" }, new[] { "Hydro", "RotoTurret (4)", "Hydro4" },
                new[] { "Shelter", "MachineTurret (1)", "Shelter2" }, new[] { "Shelter", "RocketTurret (2)", "Shelter4" },
                new[] { "Shelter", "ShelterChallenge (3)", "Shelter5" },
                new[] { "Boss", "BossFight" },
            };
            GameDriver game = new GameDriver();
            foreach (string[] stage in stages)
            {
                // Two-item rows load the area directly by passing null for the item.
                game.LoadStage(stage[0], stage.Length == 3 ? stage[1] : null);
                string script = stage[stage.Length - 1];
                Assert.Equal(script == null ? null : "ForgottenSky." + script, ScriptName());
                game.Frames(60);
                // Sixty frames of play must not kill the player in any of these levels.
                Assert.True(game.Player.IsAlive);
                if (script == "Hydro4")
                {
                    // The roto turret follows the waypoints its script queued.
                    Entity turret = GamePerspective.Current.Level.GetLayer("Gameplay").GetEntity("roto2");
                    Microsoft.Xna.Framework.Vector2 before = turret.Position;
                    game.Frames(60);
                    Assert.NotEqual(before, turret.Position);
                }
                // Each stage returns to the main menu so the next LoadStage starts from there on
                // the same driver.
                game.Press(Keys.Escape);
                game.Point("Main Menu");
            }
        }
    }
}
