/*
 * Runs the whole game for end-to-end tests. GameDriver points the working directory at the test
 * folder, resets the static keyboard and mouse state and the ApplicationMgr shutdown flag,
 * initializes TelvezaGame, and advances it one Update and one Draw per frame. Input is set through
 * the static Keyboard.HeldKeys set and the Mouse fields, and only the frames that follow see it,
 * so every input helper runs frames around each change. Menu helpers read MenuPerspective's
 * private menuItems list by reflection to get item texts and screen rectangles. The tests cover
 * menus, key rebinding saved to Config/KeypadControls.xml, credits, stage loading, and checkpoints
 * kept across a restart.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Telveza.Application;
using Telveza.Audio;
using Telveza.Gameplay;
using Telveza.Interface;
using Xunit;

namespace Telveza.Tests
{
    /// <summary>
    /// Runs the game through its executable's own start-up code on the stand-in device, in the
    /// test folder (which holds the game's Content, CustomLevels and ForgottenSky.dll), and feeds
    /// it keys and the mouse frame by frame.
    /// </summary>
    public class GameDriver
    {
        /// <summary>
        /// Elapsed real and game time are 1/60 s. The totals stay at zero on every frame because
        /// the same instance is reused.
        /// </summary>
        static readonly GameTime Tick = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1 / 60.0), TimeSpan.Zero, TimeSpan.FromSeconds(1 / 60.0));

        public readonly TelvezaGame.TelvezaGame Game = new TelvezaGame.TelvezaGame();

        public GameDriver()
        {
            // Relative paths such as Config/KeypadControls.xml and Checkpoints resolve against
            // this folder.
            Environment.CurrentDirectory = TestEngine.Folder;
            // Input state is static and shared between tests, so keys or buttons left by an
            // earlier test are cleared here.
            Keyboard.HeldKeys.Clear();
            Mouse.X = Mouse.Y = 0;
            Mouse.LeftButton = Mouse.RightButton = ButtonState.Released;
            // A fresh process: nothing is shut down yet.
            Set(typeof(ApplicationMgr), ApplicationMgr.Instance, "shuttingDown", false);
            Game.Initialize();
            // One frame so the first screen is up before a test inspects it.
            Frames(1);
        }

        public static void Set(Type type, object target, string field, object value)
        {
            // Looks up static and instance fields alike. For a static field the target is null, as
            // the checkpoint test passes to reset CheckpointRepository.
            type.GetField(field, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).SetValue(target, value);
        }

        public Perspective Screen { get { return ApplicationMgr.Instance.CurrentPerspective; } }

        /// <summary>
        /// Only valid while a level is being played.
        /// </summary>
        public Player Player { get { return GamePerspective.Current.Level.Player; } }

        public List<MenuItem> MenuItems
        {
            // Only valid while the current screen is a MenuPerspective; on any other screen
            // GetValue throws.
            get { return (List<MenuItem>)typeof(MenuPerspective).GetField("menuItems", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Screen); }
        }

        public string[] Items { get { return MenuItems.Select(TextOf).Where(t => t != null).ToArray(); } }

        static string TextOf(MenuItem item)
        {
            PropertyInfo text = item.GetType().GetProperty("Text");
            // Items without a Text property give null. Items leaves them out, but Point still
            // searches the full list.
            return text == null ? null : (string)text.GetValue(item, null);
        }

        public void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Game.Update(Tick);
                Game.Draw(Tick);
            }
        }

        public void Hold(params Keys[] keys) { foreach (Keys key in keys) Keyboard.HeldKeys.Add(key); }

        public void Release(params Keys[] keys) { foreach (Keys key in keys) Keyboard.HeldKeys.Remove(key); }

        /// <summary>
        /// Keys are down for one frame and up for the next, so the game sees both a press and a
        /// release.
        /// </summary>
        public void Press(params Keys[] keys)
        {
            Hold(keys);
            Frames(1);
            Release(keys);
            Frames(1);
        }

        /// <summary>Moves the mouse over the item with this text, and clicks it when asked.</summary>
        public void Point(string text, bool click = true)
        {
            // First throws if no item has this text.
            Rectangle r = MenuItems.First(i => TextOf(i) == text).Location;
            // Hover follows mouse movement only, so it leaves the last spot first.
            Mouse.X = Mouse.Y = 0;
            Frames(1);
            // Aims at the centre of the item's rectangle.
            Mouse.X = r.X + r.Width / 2;
            Mouse.Y = r.Y + r.Height / 2;
            Frames(1);
            if (!click) return;
            // The button is down for one frame and up for the next, so a click finishes before the
            // method returns.
            Mouse.LeftButton = ButtonState.Pressed;
            Frames(1);
            Mouse.LeftButton = ButtonState.Released;
            Frames(1);
        }

        /// <summary>Plays a level from the Load Stage menu, which the I+L+M cheat adds.</summary>
        public void LoadStage(params string[] path)
        {
            // All three keys are held in the same frame.
            Press(Keys.I, Keys.L, Keys.M);
            Point("Load Stage");
            // Null entries are skipped.
            foreach (string item in path) if (item != null) Point(item);
        }
    }

    public class GameTests
    {
        [Fact]
        public void StartShowsMainMenuWithMusicAndKeysAndMouseSelect()
        {
            GameDriver game = new GameDriver();

            Assert.IsType<MainMenu>(game.Screen);
            Assert.Equal(new[] { "New Game", "Load Game", "Custom Level", "Options", "Credits", "Quit Game" }, game.Items);
            // Reads the audio manager's private name of the current track.
            Assert.Equal("LabMonkeyMusic", typeof(AudioMgr).GetField("currentMusicStr", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(AudioMgr.Instance));

            // Selection starts on "New Game", so three presses of Down reach "Options" at index 3,
            // and Enter opens ControlsMenu.
            game.Press(Keys.Down);
            game.Press(Keys.Down);
            game.Press(Keys.Down);
            game.Press(Keys.Enter);
            Assert.IsType<ControlsMenu>(game.Screen);

            game.Press(Keys.Escape);
            Assert.IsType<MainMenu>(game.Screen);
            game.Point("Credits");
            Assert.IsType<CreditsMenu>(game.Screen);
        }

        [Fact]
        public void OptionsRebindAKeyRestoreDefaultsAndKeepThemForTheNextStart()
        {
            GameDriver game = new GameDriver();
            // Restoring defaults first means a binding file left by an earlier run does not change
            // what is expected.
            game.Point("Options");
            game.Point("Defaults");

            // Chosen with Enter, held a few frames as a hand does; it must not become the binding.
            game.Point("Jump", false);
            game.Hold(Keys.Enter);
            game.Frames(3);
            game.Release(Keys.Enter);
            game.Press(Keys.K);
            // K is added after the two default jump keys. The Enter held to choose the item did
            // not become a binding.
            Assert.Equal(new object[] { "Space", "X", "K" }, ApplicationMgr.Instance.PlayerControl.InputDevice.Controls.listJump.ToArray());
            // The binding file is written when the key is bound, not only at shutdown.
            Assert.Contains("<Button>K</Button>", File.ReadAllText("Config/KeypadControls.xml"));

            // A new driver reads the configuration again, as the next start of the game would.
            game = new GameDriver();
            Assert.Contains("K", ApplicationMgr.Instance.PlayerControl.InputDevice.Controls.listJump.ToArray());

            game.Point("Options");
            game.Point("Defaults");
            Assert.Equal(new object[] { "Space", "X" }, ApplicationMgr.Instance.PlayerControl.InputDevice.Controls.listJump.ToArray());
            // Defaults rewrite the file as well as the bindings held in memory.
            Assert.DoesNotContain("<Button>K</Button>", File.ReadAllText("Config/KeypadControls.xml"));

            // A key pressed while a mouse button is held binds the key alone. Defaults go back
            // before the check, so a wrong binding is not left for the other tests.
            game.Point("Attack", false);
            game.Press(Keys.Enter);
            // The right button stays held across both frames of the Q press.
            Mouse.RightButton = ButtonState.Pressed;
            game.Press(Keys.Q);
            Mouse.RightButton = ButtonState.Released;
            // The newly bound key is the last one in the attack list.
            object bound = ApplicationMgr.Instance.PlayerControl.InputDevice.Controls.listAttack.Cast<object>().Last();
            game.Point("Defaults");
            Assert.Equal("Q", bound);
        }

        [Fact]
        public void CreditsScrollBackToTheMainMenuAndIgnoreUpAndDown()
        {
            GameDriver game = new GameDriver();
            game.Point("Credits");
            // Up and Down must not leave the credits screen.
            game.Press(Keys.Up);
            game.Press(Keys.Down);
            Assert.IsType<CreditsMenu>(game.Screen);

            // 2500 frames is about 41.7 simulated seconds of scrolling.
            game.Frames(2500);
            Assert.IsType<MainMenu>(game.Screen);
        }

        [Fact]
        public void LoadGameCustomLevelAndLoadStageListTheirItemsAndBackReturns()
        {
            GameDriver game = new GameDriver();

            game.Point("Load Game");
            Assert.IsType<LoadGameMenu>(game.Screen);
            // Shows one "Checkpoint" item for each saved game in the repository.
            Assert.Equal(CheckpointRepository.Instance.SaveGameCount, game.Items.Count(i => i == "Checkpoint"));
            game.Point("Back");

            game.Point("Custom Level");
            // A level found in the test folder's CustomLevels directory.
            Assert.Contains("Sample", game.Items);
            game.Point("Back");

            // Load Stage appears only after the I+L+M cheat.
            Assert.DoesNotContain("Load Stage", game.Items);
            game.Press(Keys.I, Keys.L, Keys.M);
            game.Point("Load Stage");
            Assert.Equal(new[] { "Arboretum", "Factory", "Magma", "Hydro", "Shelter", "Boss", "Back" }, game.Items);
            game.Point("Back");
            Assert.IsType<MainMenu>(game.Screen);
        }

        [Fact]
        public void QuitSavesTheCheckpointsThatTheNextStartLists()
        {
            GameDriver game = new GameDriver();
            // Removes checkpoints saved earlier and nulls the repository's static instance field,
            // so the quit below is the only source of checkpoints.
            if (Directory.Exists("Checkpoints")) Directory.Delete("Checkpoints", true);
            GameDriver.Set(typeof(CheckpointRepository), null, "instance", null);
            game.LoadStage("Arboretum");
            game.Frames(2);
            // Escape during play opens a menu that offers "Main Menu".
            game.Press(Keys.Escape);
            game.Point("Main Menu");

            game.Point("Quit Game");
            Assert.True(ApplicationMgr.Instance.ShuttingDown);
            // Quitting writes the checkpoint reached in Arboretum as the first file.
            Assert.True(File.Exists("Checkpoints/checkpoint0"));

            // The next start reads them back.
            GameDriver.Set(typeof(CheckpointRepository), null, "instance", null);
            game = new GameDriver();
            game.Point("Load Game");
            // Exactly one saved checkpoint is listed, followed by Back.
            Assert.Equal(new[] { "Checkpoint", "Back" }, game.Items);
        }
    }
}
